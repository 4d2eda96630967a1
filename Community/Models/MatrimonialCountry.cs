/*
 * A single-field row holding one country name.
 */
namespace Community.Models
{
    public class MatrimonialCountry
    {
        public string country { get; set; }
    }
}
