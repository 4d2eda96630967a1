/*
 * Pairs a member name with a relation, both text; no logic.
 */
namespace Community.Models
{
    public class ModelPendingRelation
    {
        public string membername { get; set; }
        public string relation { get; set; }
    }
}
