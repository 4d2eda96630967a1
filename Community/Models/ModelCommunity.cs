/*
 * A community record bundling payment and store settings, a default language, a video link, and
 * the list of dashboard tiles.
 */
using System.Collections.Generic;

namespace Community.Models
{
    /// <summary>
    /// Community record with its settings and dashboard tiles.
    /// </summary>
    public class ModelCommunity
    {
        public int communityid { get; set; }
        public string communityname { get; set; }
        public string communityalias { get; set; }
        /// <summary>
        /// InitData has static fields with the same names, such as storeurl and merchantid; this
        /// class copies nothing into them.
        /// </summary>
        public string storeurl { get; set; }
        public string merchantid { get; set; }
        public string merchantkey { get; set; }
        public string transactionstatusurl { get; set; }
        public string transactionwebsite { get; set; }
        public bool getdonation { get; set; }
        public string defaultlang { get; set; }
        public string youtubelink { get; set; }
        /// <summary>
        /// Each entry is one ModelDashboard tile.
        /// </summary>
        public List<ModelDashboard> dashboard { get; set; }
    }
}
