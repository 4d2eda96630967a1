/*
 * Pairs a relation id with its display name.
 */
namespace Community.Models
{
    public class ClsRelation
    {
        public int relationid { get; set; }
        public string relation { get; set; }
    }
}
