/*
 * One business entry, appearing as ModelFamilyDetails.businessdata. It links to a category and a
 * city by int id and carries name, description, address, area, GST number and selling area.
 */
namespace Community.Models
{
    public class ModelBusinessData
    {
        public int categoryid { get; set; }
        public string businessname { get; set; }
        public string description { get; set; }
        public string businessaddress { get; set; }
        public string businessarea { get; set; }
        public int cityid { get; set; }
        public string gstno { get; set; }
        public string sellingarea { get; set; }
    }
}
