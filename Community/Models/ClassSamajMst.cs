/*
 * Carries one community record: id, names, appsid, custcareno, defaultlang, dispname and eulalink.
 */
namespace Community.Models
{
    class ClassSamajMst  
    {
        public decimal communityid { get; set; }        
        public string communityname { get; set; }
        public string communityalias { get; set; }
        /// <summary>
        /// Joins name and alias with a comma, so "A" and "B" give "A, B", and a null alias leaves
        /// "A, ".
        /// </summary>
        public string fullname
        {
            get
            {
                return communityname + ", " + communityalias;
            }
        }
        public string appsid { get; set; }
        public string custcareno { get; set; }
        public string defaultlang { get; set; }
        public string dispname { get; set; }
        public string eulalink { get; set; }
    }
}
