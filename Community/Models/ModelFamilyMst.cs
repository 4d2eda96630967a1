/*
 * Pairs a family id with a member name; plain properties, no logic.
 */
namespace Community.Models
{
    public class ModelFamilyMst
    {
        public int familyid { get; set; }
        public string membername { get; set; }
    }
}
