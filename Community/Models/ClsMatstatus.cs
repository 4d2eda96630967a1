/*
 * Pairs a marital status id with its display name.
 */
namespace Community.Models
{
    public class ClsMatstatus
    {
        public int statusid { get; set; }
        public string statusname { get; set; }
    }
}
