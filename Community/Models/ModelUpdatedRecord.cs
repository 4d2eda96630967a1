using System;
using Xamarin.Forms;

namespace Community.Models
{
    /// <summary>
    /// A person updated on or after the searched date (FamilyDetails/UpdatedRecords): the family
    /// member's fields plus its name in the local language, who updated it and when; isedit shows
    /// the Edit swipe.
    /// </summary>
    public class ModelUpdatedRecord : ModelFamilyDetails
    {
        public int communityid { get; set; }
        public string localname { get; set; }
        public string nativename { get; set; }
        public bool view_inlaw_native { get; set; }
        public DateTime update_dt { get; set; }
        public string updateby { get; set; }
        public bool isedit { get; set; }
        /// <summary>
        /// Row colour, alternated by the page as it loads the rows.
        /// </summary>
        public Color BackClr { get; set; }

        public string _nativename
        {
            get
            {
                return nativename;
            }
        }
    }
}
