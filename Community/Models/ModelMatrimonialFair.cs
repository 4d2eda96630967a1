/*
 * Holds one fair as plain properties; only the three read-only strings compute anything, and each
 * reads the current culture.
 */
using System;

namespace Community.Models
{
    /// <summary>
    /// A matrimonial fair; the _ properties format its dates for display.
    /// </summary>
    public class ModelMatrimonialFair
    {
        public int fairid { get; set; }
        public string communityname { get; set; }
        public DateTime fairdate { get; set; }
        public DateTime enddate { get; set; }
        public string address { get; set; }
        public decimal femaleamount { get; set; }
        public decimal maleamount { get; set; }
        public string remarks { get; set; }
        public string _fairdate
        {
            get
            {
                // Two-digit day and month, then a four-digit year: day 5 of month 3 gives 05-03-
                // followed by the year.
                return fairdate.ToString("dd-MM-yyyy");
            }
        }
        public string _fairtime
        {
            get
            {
                // hh is the 12-hour clock, so 14:05 shows as 02:05 followed by the culture's
                // designator (PM in English).
                return fairdate.ToString("hh:mm tt");
            }
        }
        public string _enddate
        {
            get
            {
                return enddate.ToString("dd-MM-yyyy");
            }
        }
    }
}
