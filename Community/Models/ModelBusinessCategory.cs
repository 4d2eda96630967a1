/*
 * Pairs a business category id with its name.
 */
namespace Community.Models
{
    public class ModelBusinessCategory
    {
        public int categoryid { get; set; }
        public string categoryname { get; set; }
    }
}
