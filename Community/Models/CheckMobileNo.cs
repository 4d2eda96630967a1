/*
 * A single-field model holding a person's id.
 */
namespace Community.Models
{
    public class CheckMobileNo
    {
        public int personid { get; set; }
    }
}
