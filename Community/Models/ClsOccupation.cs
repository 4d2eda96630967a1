/*
 * An occupation id and name, plus a flag telling whether it is a business.
 */
namespace Community.Models
{
    public class ClsOccupation
    {
        public int occuid { get; set; }
        public string occupation { get; set; }
        public bool isbusiness { get; set; }
    }
}
