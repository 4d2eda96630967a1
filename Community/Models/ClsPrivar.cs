/*
 * A person's profile as a flat data class. Its ids are decimals, unlike the int ids in the other
 * models. Computed read-only properties serve binding: photoImg decodes the base64 photoimage or
 * falls back to a profile icon, pImg repeats photoImg, and the underscore properties return their
 * plain counterparts. The remaining boolean fields are values set on the object; this class
 * computes none of them.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace Community.Models
{
    /// <summary>
    /// A person's profile from FamilyDetails/Person; businessinfo and familypersons arrive as JSON
    /// strings (familypersons holds rows of this same class).
    /// </summary>
    public class ClsPrivar
    {
        public decimal personid { get; set; }
        public decimal communityid { get; set; }
        public decimal familyid { get; set; }
        public decimal usertype { get; set; }
        public string communityname { get; set; }
        public string membername { get; set; }
        public string relation { get; set; }
        public string profileid { get; set; }
        public string photoimage { get; set; }
        public ImageSource photoImg
        {
            get
            {
                if (photoimage != null)
                {
                    // The base64 text is decoded on each stream open. Only null falls back to the
                    // icon here, unlike ModelFamilyDetails, which also treats an empty string as
                    // missing.
                    return ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(photoimage)));
                }
                else
                {
                    return "icon_profile.png";
                }
            }
        }
        /// <summary>
        /// Same image as photoImg, under the name other models use for their photo.
        /// </summary>
        public ImageSource pImg { get { return photoImg; } }
        public string notes { get; set; }
        public string peraddr_0 { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public string mapcountrycode { get; set; }
        public string nativename { get; set; }
        /// <summary>
        /// Underscore properties are read-only mirrors of the field just above them.
        /// </summary>
        public string _nativename { get { return nativename; } }
        public string nativearea { get; set; }
        public string cityname { get; set; }
        public string maternalhome { get; set; }
        public string _maternalhome { get { return maternalhome; } }
        public string gendername { get; set; }
        public string _gendername { get { return gendername; } }
        public string inlaw_native { get; set; }
        public string husbandname { get; set; }
        public bool view_inlaw_native { get; set; }
        public string residenttype { get; set; }
        public string countrycoderesi { get; set; }
        public string view_dob { get; set; }
        public int matstatus { get; set; }
        public string statusname { get; set; }
        public string _statusname { get { return statusname; } }
        public bool matrimonialhide { get; set; }
        public string height { get; set; }
        public string weight { get; set; }
        public string education { get; set; }
        public string occupation { get; set; }
        public string jobcompany { get; set; }
        public string jobdesignation { get; set; }
        public string bloodgroup { get; set; }
        public string profilenotes { get; set; }
        public string emailid { get; set; }
        public string callingurl { get; set; }
        public string callingurl2 { get; set; }
        public bool hidecontacts { get; set; }
        /// <summary>
        /// Nullable, so an absent date stays null instead of DateTime.MinValue.
        /// </summary>
        public DateTime? update_dt { get; set; }
        public string updateby { get; set; }
        public bool updateinfo { get; set; }
        public DateTime? logintime { get; set; }
        public string deviceinfo { get; set; }
        public int viewcounts { get; set; }
        public bool isfavorite { get; set; }
        public bool isedit { get; set; }
        public bool viewprofile { get; set; }
        public bool btnsettings { get; set; }
        public bool btnqrcode { get; set; }
        public bool btnchangecommunity { get; set; }
        public bool btnaddcommittee { get; set; }
        public bool btnchangerights { get; set; }
        /// <summary>
        /// Held as raw text; turning it into objects needs a separate JSON deserialization.
        /// </summary>
        public string businessinfo { get; set; }
        public string familypersons { get; set; }
    }
}
