/*
 * A matrimonial profile row. Beside its plain fields, it exposes computed properties for binding:
 * a photo built from base64 text, read-only copies of some fields, the view count as text, and an
 * icon shown when viewfrom is set.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace Community.Models
{
    public class ClsMatriMonial
    {
        public int personid { get; set; }
        public int familyid { get; set; }
        public string profileid { get; set; }
        public string membername { get; set; }
        public string photoimage { get; set; }
        public ImageSource pImg
        {
            get
            {
                if (photoimage != null)
                {
                    // Decoding happens inside the lambda, so it runs each time the stream is
                    // opened. Invalid base64 throws at that point.
                    return ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(photoimage)));
                }
                else
                {
                    // A null photo falls back to the male icon file through the
                    // string-to-ImageSource conversion.
                    return "icon_male.png";
                }
            }
        }
        public string education { get; set; }
        public string dob_age { get; set; }
        public string height { get; set; }
        public string weight { get; set; }
        public string nativename { get; set; }
        public string maternalhome { get; set; }
        public string cityname { get; set; }
        public int viewcounts { get; set; }
        public string viewfrom { get; set; }
        public bool isvisible { get; set; }
        public bool _isVisible { get { return isvisible; } }
        public string _nativename { get { return nativename; } }
        public string _maternalhome { get { return maternalhome; } }
        /// <summary>
        /// The view count as text, for example 12 becomes "12".
        /// </summary>
        public string _viewcounts { get { return viewcounts.ToString(); } }
        /// <summary>
        /// Shows the icon only when viewfrom is non-empty; null or "" give no image.
        /// </summary>
        public ImageSource _viewfrom { get { return string.IsNullOrEmpty(viewfrom) ? null : (ImageSource)"icon_doubletrue.png"; } }
    }
}
