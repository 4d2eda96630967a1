/*
 * Groups mobile number, country code, email, family id and opt-out code; no logic.
 */
namespace Community.Models
{
    public class OptOutModel
    {
        public string mobileno { get; set; }
        public string optoutcode { get; set; }
        public int familyid { get; set; }
        public string countrycode { get; set; }
        public string emailid { get; set; }
    }
}
