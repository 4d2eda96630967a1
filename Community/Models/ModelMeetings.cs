/*
 * Holds one meeting as plain properties plus two read-only display strings: the start as date and
 * time, the end as time only.
 */
using System;

namespace Community.Models
{
    /// <summary>
    /// A meeting as Meeting/get returns it; the flags say what the viewer may edit or show.
    /// </summary>
    public class ModelMeetings
    {
        public string meetingid { get; set; }
        public int meetingtype { get; set; }
        public string meetingname { get; set; }
        public DateTime startdate { get; set; }
        public DateTime enddate { get; set; }
        public string place { get; set; }
        public string agenda { get; set; }
        public string minutesinfo { get; set; }
        public int present { get; set; }
        public bool agendaedit { get; set; }
        public bool minutesinfoedit { get; set; }
        public bool showqrcode { get; set; }

        public string _meetingdate
        {
            get
            {
                // MMM is the month's abbreviated name in the current culture; a 14:30 start ends
                // in 02:30 PM.
                return startdate.ToString("dd-MMM-yyyy hh:mm tt");
            }
        }
        public string _enddate
        {
            get
            {
                // Only the end's clock time is formatted; its date is left out of this text.
                return enddate.ToString("hh:mm tt");
            }
        }
    }
}
