namespace Community.Models
{
    /// <summary>
    /// A meeting type from meeting/meetingtype.
    /// </summary>
    public class ModelMeetingType
    {
        public int meetingtype { get; set; }
        public string meetingname { get; set; }
    }
}
