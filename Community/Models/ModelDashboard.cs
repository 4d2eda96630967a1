/*
 * One dashboard tile, with computed binding properties for its background colour and its embedded
 * icon.
 */
using Xamarin.Forms;

namespace Community.Models
{
    /// <summary>
    /// One dashboard tile; id chooses what the tile opens.
    /// </summary>
    public class ModelDashboard
    {
        public int id { get; set; }
        public string title { get; set; }
        public string icon { get; set; }
        public string backcolor { get; set; }
        public Color BackGrdClr
        {
            get
            {
                // A missing colour gives a transparent background. Otherwise the hex text is
                // parsed, so "#FF0000" gives red.
                return string.IsNullOrEmpty(backcolor) ? Color.Transparent : Color.FromHex(backcolor);
            }
        }
        public ImageSource _iconfile
        {
            get
            {
                // Builds the embedded resource name from the assembly prefix. For example, icon
                // "home.png" becomes "Community.Images.home.png".
                return ImageSource.FromResource(InitData.AppAsemblyName + "Images." + icon);
            }
        }
    }
}
