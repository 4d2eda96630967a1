/*
 * Holds one attendee row; _presenttime renders the DateTime as day, abbreviated month, year and
 * 12-hour time, e.g. 09:15 AM.
 */
using System;

namespace Community.Models
{
    /// <summary>
    /// A member marked present at a meeting (Meeting/GetMeetingsPresent).
    /// </summary>
    public class ModelPresent
    {
        public int personid { get; set; }
        public string membername { get; set; }
        public string nativename { get; set; }
        public string cityname { get; set; }
        public DateTime presenttime { get; set; }

        public string _presenttime
        {
            get
            {
                return presenttime.ToString("dd-MMM-yyyy hh:mm tt");
            }
        }
    }
}
