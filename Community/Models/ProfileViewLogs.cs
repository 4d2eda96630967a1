using System;

namespace Community.Models
{
    /// <summary>
    /// One family's views of a profile, from Matrimonial/ViewLogs.
    /// </summary>
    public class ProfileViewLogs
    {
        public int familyid { get; set; }
        public string viewby_membername { get; set; }
        public string communityfullname { get; set; }
        public string nativename { get; set; }
        public string cityname { get; set; }
        public DateTime lastview { get; set; }
        public int viewcounts { get; set; }
    }
}
