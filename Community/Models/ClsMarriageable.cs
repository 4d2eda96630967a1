/*
 * A plain data row describing a person in marriageable listings: name, gender, age, age range with
 * min and max, marital status, preferred country and area. It has no logic.
 */
namespace Community.Models
{
    public class ClsMarriageable
    {
        public int personid { get; set; }
        public string membername { get; set; }
        public int gender { get; set; }
        public int age { get; set; }
        public int agerange { get; set; }
        public int minage { get; set; }
        public int maxage { get; set; }
        public int matstatus { get; set; }
        public string preferredcountry { get; set; }
        public string communityarea { get; set; }
    }
}
