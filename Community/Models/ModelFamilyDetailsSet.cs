/*
 * Carries one family member's record as a flat set of auto-properties with no logic of their own.
 * It holds the person's own details, their contact fields and an optional business block together,
 * so a single JSON object carries everything the save needs. Values are sent exactly as they were
 * set, with no checks or conversions made here.
 */
namespace Community.Models
{
    /// <summary>
    /// A member record as posted (JSON) to familydetails and familydetails/saveimage; personid 0 adds.
    /// </summary>
    public class ModelFamilyDetailsSet
    {
        /// <summary>
        /// A new instance holds 0 for each int, false for each bool and null for each string, so
        /// any field left unset is sent with that default.
        /// </summary>
        public int personid { get; set; }
        public int familyid { get; set; }
        public string fname { get; set; }
        public string mname { get; set; }
        public string lname { get; set; }
        public string membername { get; set; }
        public string relation { get; set; }
        public int relation_id { get; set; }
        public string maternalhome { get; set; }
        /// <summary>
        /// Date of birth and birth time are plain strings, so no parsing or format check happens
        /// here and whoever fills the record decides their format.
        /// </summary>
        public string dob { get; set; }
        public string birthtime { get; set; }
        public string birthplace { get; set; }
        public int gender { get; set; }
        public int matstatus { get; set; }
        public string inlaw_native { get; set; }
        public string husbandname { get; set; }
        public string height { get; set; }
        public string weight { get; set; }
        public string education_type { get; set; }
        public string education { get; set; }
        public string occupation { get; set; }
        public int occupation_id { get; set; }
        public string jobcompany { get; set; }
        public string jobdesignation { get; set; }
        public string nativearea { get; set; }
        public string peraddr { get; set; }
        public string perarea { get; set; }
        public int percityid { get; set; }
        public string perpin { get; set; }
        public int residentid { get; set; }
        public string bloodgroup { get; set; }
        public string notes { get; set; }
        public string mobileno { get; set; }
        public string alternateno { get; set; }
        public string emailid { get; set; }
        public int update_by { get; set; }
        public bool deletelock { get; set; }
        public string preferredcountry { get; set; }
        public string preferredcommunity { get; set; }
        public bool donateblood { get; set; }
        /// <summary>
        /// Both default to 0 when never set, which the receiver cannot tell apart from a real
        /// position at 0, 0.
        /// </summary>
        public double latitude { get; set; }
        public double longitude { get; set; }
        public string communitylanguage { get; set; }
        public string lang { get; set; }
        /// <summary>
        /// The business fields from here on travel in the same record as the person's own fields.
        /// </summary>
        public bool isbusiness { get; set; }
        public int categoryid { get; set; }
        public string businessname { get; set; }
        public string description { get; set; }
        public string businessaddress { get; set; }
        public int businesscityid { get; set; }
        public string businessarea { get; set; }
        public string gstno { get; set; }
        public string sellingarea { get; set; }
        public string photoimage { get; set; }
    }
}
