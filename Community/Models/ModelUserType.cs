namespace Community.Models
{
    /// <summary>
    /// A user type (rights level) from GetUserTypeMst.
    /// </summary>
    public class ModelUserType
    {
        public decimal usertype { get; set; }
        public string usertypename { get; set; }
    }
}
