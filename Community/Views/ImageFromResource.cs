using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    /// <summary>
    /// An image embedded in this assembly, by its resource name (Community.Images.x.png).
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageFromResource : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Source == null ? null : ImageSource.FromResource(Source, typeof(ImageFromResource).Assembly);
        }
    }
}
