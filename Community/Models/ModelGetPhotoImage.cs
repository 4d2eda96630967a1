using System;
using System.IO;
using Xamarin.Forms;

namespace Community.Models
{
    /// <summary>
    /// A member's stored photo (base64) by person id.
    /// </summary>
    public class ModelGetPhotoImage
    {
        public int personid { get; set; }
        public string photoimage { get; set; }
        public ImageSource pImg
        {
            get
            {
                return ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(photoimage)));
            }
        }
    }
}
