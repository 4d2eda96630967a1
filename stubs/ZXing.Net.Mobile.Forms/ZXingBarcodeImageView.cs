// Stand-in for ZXing.Net.Mobile.Forms' ZXingBarcodeImageView: an Image showing a barcode. Whenever
// its value, format or options change it encodes the value with ZXing.Net and shows the result
// as a PNG file in the device folder, which the screen names and the scanner can read.
using System.IO;
using DeviceStandIn;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// In the library a platform renderer draws the barcode; this stub encodes it itself and sets
    /// Source to a PNG file that it writes in the device folder, named after a per-view counter.
    /// </summary>
    public class ZXingBarcodeImageView : Image
    {
        private const int DefaultSize = 300;
        private static int drawn;
        private readonly int number = System.Threading.Interlocked.Increment(ref drawn);

        public static readonly BindableProperty BarcodeFormatProperty =
            BindableProperty.Create(nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE,
                propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());

        public static readonly BindableProperty BarcodeValueProperty =
            BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), string.Empty,
                propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());

        public static readonly BindableProperty BarcodeOptionsProperty =
            BindableProperty.Create(nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView), default(EncodingOptions),
                propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());

        public BarcodeFormat BarcodeFormat
        {
            get => (BarcodeFormat)GetValue(BarcodeFormatProperty);
            set => SetValue(BarcodeFormatProperty, value);
        }

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }

        public EncodingOptions BarcodeOptions
        {
            get => (EncodingOptions)GetValue(BarcodeOptionsProperty);
            set => SetValue(BarcodeOptionsProperty, value);
        }

        private void Regenerate()
        {
            var value = BarcodeValue;
            if (string.IsNullOrEmpty(value))
            {
                Source = null;
                return;
            }

            var options = BarcodeOptions ?? new EncodingOptions();
            if (options.Width <= 0 || options.Height <= 0)
            {
                var copy = new EncodingOptions
                {
                    Width = options.Width > 0 ? options.Width : SizeOr(WidthRequest),
                    Height = options.Height > 0 ? options.Height : SizeOr(HeightRequest),
                };
                foreach (var hint in options.Hints)
                {
                    if (!copy.Hints.ContainsKey(hint.Key))
                    {
                        copy.Hints[hint.Key] = hint.Value;
                    }
                }
                options = copy;
            }

            try
            {
                var writer = new BarcodeWriterPixelData { Format = BarcodeFormat, Options = options };
                var pixelData = writer.Write(value);
                var png = Png.FromBgra(pixelData.Pixels, pixelData.Width, pixelData.Height);
                // the drawn code is a file of this view in the device folder: the screen names it and the scanner reads it
                Directory.CreateDirectory(Handset.DataDir);
                var path = Path.Combine(Handset.DataDir, "barcode-" + number + ".png");
                File.WriteAllBytes(path, png);
                Source = ImageSource.FromFile(path);
            }
            catch (System.Exception)
            {
                Source = null;
            }
        }

        private static int SizeOr(double request)
        {
            return request > 0 ? (int)request : DefaultSize;
        }
    }
}
