/*
 * Groups a person id, a code, two phone numbers and two mail-related fields; no logic.
 */
namespace Community.Models
{
    public class OTPModel
    {
        public decimal personid { get; set; }
        public string otp { get; set; }
        public string mobileno { get; set; }
        public string alternateno { get; set; }
        public string smsemail { get; set; }
        public string emailid { get; set; }
    }
}
