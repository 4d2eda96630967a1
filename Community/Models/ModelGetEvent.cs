namespace Community.Models
{
    /// <summary>
    /// An event the family can attend; presentid 0 means not yet answered.
    /// </summary>
    public class ModelGetEvent
    {
        public decimal presentid { get; set; }
        public decimal eventid { get; set; }
        public string eventname { get; set; }
        public int persons { get; set; }
        public double amountperpax { get; set; }
        public string notes { get; set; }
    }
}
