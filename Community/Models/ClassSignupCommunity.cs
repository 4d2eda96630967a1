namespace Community.Models
{
    /// <summary>
    /// Community row with int id, for Signup's community picker.
    /// </summary>
    public class ClassSignupCommunity
    {
        public int communityid { get; set; }
        public string communityname { get; set; }
        public string communityalias { get; set; }
    }
}
