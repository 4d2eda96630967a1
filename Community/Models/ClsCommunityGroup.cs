/*
 * Holds a group title and help URL; ClassCommunityGroup derives from it unchanged.
 */
namespace Community.Models
{
    public class ClsCommunityGroup
    {
        public string communitygrouptitle { get; set; }
        public string helpurl { get; set; }
    }
}
