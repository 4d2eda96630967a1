/*
 * A single-field row holding one community area name.
 */
namespace Community.Models
{
    public class ClsCommunityArea
    {
        public string communityarea { get; set; }
    }
}
