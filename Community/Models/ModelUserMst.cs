using System;

namespace Community.Models
{
    /// <summary>
    /// An app user as appusers/GetUsers returns it; loginas and logout say which swipe actions the
    /// viewer may use on the row.
    /// </summary>
    public class ModelUserMst
    {
        public int personid { get; set; }
        public int communityid { get; set; }
        public int familyid { get; set; }
        public string membername { get; set; }
        public string nativename { get; set; }
        public string cityname { get; set; }
        public decimal usertype { get; set; }
        public string usertypename { get; set; }
        public string fullmobileno { get; set; }
        public string notification_id { get; set; }
        public DateTime logintime { get; set; }
        public string deviceinfo { get; set; }
        public bool fullview { get; set; }
        public bool loginas { get; set; }
        public bool logout { get; set; }

        public string _membername
        {
            get
            {
                return membername;
            }
        }
    }
}
