namespace Community.Models
{
    /// <summary>
    /// Community group row as Signup reads it (communitygrouptitle, helpurl).
    /// </summary>
    public class ClassCommunityGroup : ClsCommunityGroup
    {
    }
}
