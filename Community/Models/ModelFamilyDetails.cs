/*
 * One family member's full record. It holds personal, marital, education, job, address and contact
 * fields, a list of businesses, and flags. The underscore properties are read-only mirrors, and
 * pImg turns the base64 photo into an image or falls back to an embedded profile icon.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace Community.Models
{
    /// <summary>
    /// One member of a family as FamilyDetails/GetFamilyDetails returns it.
    /// </summary>
    public class ModelFamilyDetails
    {
        public int personid { get; set; }
        public int familyid { get; set; }
        public string membername { get; set; }
        public string relation { get; set; }
        public string maternalhome { get; set; }
        /// <summary>
        /// The dates are non-nullable, so a missing value becomes DateTime.MinValue.
        /// </summary>
        public DateTime dob { get; set; }
        public DateTime birthtime { get; set; }
        public string birthplace { get; set; }
        public int gender { get; set; }
        public string gendername { get; set; }
        public int matstatus { get; set; }
        public string statusname { get; set; }
        public string inlaw_native { get; set; }
        public string husbandname { get; set; }
        public string height { get; set; }
        public string weight { get; set; }
        public string education_type { get; set; }
        public string education { get; set; }
        public int occupation_id { get; set; }
        public string jobcompany { get; set; }
        public string jobdesignation { get; set; }
        public string nativearea { get; set; }
        public string peraddr { get; set; }
        public string perarea { get; set; }
        /// <summary>
        /// The city id is a decimal here, while ModelBusinessData.cityid is an int.
        /// </summary>
        public decimal percityid { get; set; }
        public string cityname { get; set; }
        public string perpin { get; set; }
        public int residentid { get; set; }
        public string mobileno { get; set; }
        public string alternateno { get; set; }
        public string emailid { get; set; }
        public string bloodgroup { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public string notes { get; set; }
        public string preferredcountry { get; set; }
        public string preferredcommunity { get; set; }
        public bool donateblood { get; set; }
        public string translateservice { get; set; }
        public string communitylanguage { get; set; }
        /// <summary>
        /// Holds this member's businesses as ModelBusinessData rows.
        /// </summary>
        public List<ModelBusinessData> businessdata { get; set; }
        public string photoimage { get; set; }
        public bool ismain { get; set; }
        public bool deletelock { get; set; }
        public bool btndelete { get; set; }
        public bool issetmain { get; set; }
        public bool ismove { get; set; }
        public bool isseperate { get; set; }
        public bool addinfair { get; set; }
        public bool fullview { get; set; }

        /// <summary>
        /// _gendername, _statusname and _mobileno return their plain fields unchanged.
        /// </summary>
        public string _gendername
        {
            get
            {
                return gendername;
            }
        }
        public string _statusname
        {
            get
            {
                return statusname;
            }
        }
        public string _mobileno
        {
            get
            {
                return mobileno;
            }
        }
        /// <summary>
        /// The base64 photo, or the default profile icon when the member has none.
        /// </summary>
        public ImageSource pImg
        {
            get
            {
                // Both null and empty photoimage count as missing.
                if (string.IsNullOrEmpty(photoimage))
                {
                    // Loads by full resource name from this model's own assembly, so the result
                    // does not depend on InitData.AppAsemblyName.
                    return ImageSource.FromResource("Community.Images.icon_profile.png", typeof(ModelFamilyDetails).Assembly);
                }
                // The base64 decoding runs inside the lambda, on each stream open. Invalid text
                // throws there, not when pImg is read.
                return ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(photoimage)));
            }
        }
    }
}
