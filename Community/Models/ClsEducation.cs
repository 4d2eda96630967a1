/*
 * A single-field row holding one education type as text.
 */
namespace Community.Models
{
    public class ClsEducation
    {
        public string edutype { get; set; }
    }
}
