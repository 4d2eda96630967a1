/*
 * Pairs a numeric gender id with its display text.
 */
namespace Community.Models
{
    public class ClsGender
    {
        public int genderid { get; set; }
        public string gender { get; set; }
    }
}
