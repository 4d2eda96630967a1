/*
 * Carries one sign-up record with no behaviour: three name parts, mobile and email, decimal ids
 * for signup, samajid, native city, city, family and person, an isactivate flag, community fields
 * such as custcareno, name, alias, defaultlang, countrycode, area and group, plus refmobileno.
 */
namespace Community.Models
{
    class ClassSignUp
    {
        public decimal signupid { get; set; }
        public decimal samajid { get; set; }
        public string fname { get; set; }
        public string mname { get; set; }
        public string lname { get; set; }
        public string mobileno { get; set; }
        public string emailid { get; set; }
        public decimal nativeid { get; set; }
        public decimal cityid { get; set; }
        public decimal familyid { get; set; }
        public bool isactivate { get; set; }
        public decimal personid { get; set; }
        public string custcareno { get; set; }
        public string communityname { get; set; }
        public string communityalias { get; set; }
        public string defaultlang { get; set; }
        public string countrycode { get; set; }
        public string communityarea { get; set; }
        public string communitygroup { get; set; }
        public string refmobileno { get; set; }
    }
}
