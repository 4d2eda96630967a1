/*
 * Holds the session values as plain properties with no logic; ids and flags fall back to 0 or
 * false when absent.
 */
namespace Community.Models
{
    /// <summary>
    /// The signed-in person's session, from Login/LoginInfo.
    /// </summary>
    public class ModelLoginInfo
    {
        public int personid { get; set; }
        public string membername { get; set; }
        public string nativename { get; set; }
        public string countrycode { get; set; }
        public string mobileno { get; set; }
        public int communityid { get; set; }
        public string communityname { get; set; }
        public string communityalias { get; set; }
        public int familyid { get; set; }
        public int usertype { get; set; }
        public string communityarea { get; set; }
        public int communitygroup { get; set; }
        public bool fullview { get; set; }
        public bool allrelation { get; set; }
        public string sharelinktitle { get; set; }
        public string industrytype { get; set; }
        public string transactionurl { get; set; }
        /// <summary>
        /// Held as a decimal, so two versions compare numerically rather than as text: 2.10 equals
        /// 2.1.
        /// </summary>
        public decimal appsversion { get; set; }
    }
}
