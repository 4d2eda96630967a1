/*
 * Pairs a resident type id with its display name.
 */
namespace Community.Models
{
    public class ClsResident
    {
        public int residentid { get; set; }
        public string residenttype { get; set; }
    }
}
