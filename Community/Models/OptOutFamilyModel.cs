namespace Community.Models
{
    /// <summary>
    /// A member of the family that opted out.
    /// </summary>
    public class OptOutFamilyModel
    {
        public int familyid { get; set; }
        public int personid { get; set; }
        public string membername { get; set; }
    }
}
