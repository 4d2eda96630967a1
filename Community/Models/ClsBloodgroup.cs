/*
 * A single-field row holding one blood group name as text.
 */
namespace Community.Models
{
    public class ClsBloodgroup
    {
        public string bloodgroup { get; set; }
    }
}
