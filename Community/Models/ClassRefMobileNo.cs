namespace Community.Models
{
    /// <summary>
    /// The member found by a reference mobile number.
    /// </summary>
    public class ClassRefMobileNo
    {
        public int personid { get; set; }
        public int nativeid { get; set; }
    }
}
