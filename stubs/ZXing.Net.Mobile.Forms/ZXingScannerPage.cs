// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerPage and ZXingDefaultOverlay: the camera page
// that scans barcodes. There is no camera here: its frames are what the head's screen loop gives
// Scan (`scan <text>`): a PNG file, decoded with ZXing.Net, or else the text of the code itself.
using System;
using System.IO;
using DeviceStandIn;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerPage), true);

        public static readonly BindableProperty IsTorchOnProperty =
            BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerPage), false);

        public static readonly BindableProperty HasTorchProperty =
            BindableProperty.Create(nameof(HasTorch), typeof(bool), typeof(ZXingScannerPage), false);

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            Options = options ?? MobileBarcodeScanningOptions.Default;
            Content = customOverlay ?? new ZXingDefaultOverlay();
        }

        /// <summary>Raised with each code read while the page scans.</summary>
        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; }

        /// <summary>The camera runs; true from the start (the page starts it as it appears) until set false.</summary>
        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        public bool HasTorch
        {
            get => (bool)GetValue(HasTorchProperty);
            set => SetValue(HasTorchProperty, value);
        }

        public void ToggleTorch()
        {
            IsTorchOn = !IsTorchOn;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// Called by the head's screen loop: the camera sees textOrPngPath. An existing .png file is
        /// decoded with ZXing.Net; anything else is taken as the text of the code. OnScanResult is
        /// raised with the code read; nothing is raised while the page is not scanning,
        /// or when the image holds no readable code (recorded on the device as "scan: ...").
        /// </summary>
        public void Scan(string textOrPngPath)
        {
            if (!IsScanning)
            {
                Handset.Record("scan: the scanner is not scanning");
                return;
            }

            Result result;
            if (textOrPngPath != null
                && textOrPngPath.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
                && File.Exists(textOrPngPath))
            {
                result = Decode(textOrPngPath);
                if (result == null)
                {
                    Handset.Record("scan: no code read from " + textOrPngPath);
                    return;
                }
            }
            else
            {
                result = new Result(textOrPngPath ?? "", null, new ResultPoint[0], BarcodeFormat.QR_CODE);
            }

            OnScanResult?.Invoke(result);
        }

        private Result Decode(string pngPath)
        {
            var (rgba, width, height) = Png.ReadRgba(pngPath);
            var reader = new BarcodeReaderGeneric
            {
                AutoRotate = Options.AutoRotate ?? true,
                Options = new DecodingOptions { TryHarder = Options.TryHarder ?? true },
            };
            return reader.Decode(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32);
        }
    }

    public delegate void FlashButtonClickedDelegate(Button sender, EventArgs e);

    /// <summary>
    /// The scanner's overlay: a top and a bottom text and a flash button. Its labels bind to
    /// TopText and BottomText of its BindingContext (callers set it to the overlay itself).
    /// </summary>
    public class ZXingDefaultOverlay : Grid
    {
        public static readonly BindableProperty TopTextProperty =
            BindableProperty.Create(nameof(TopText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty);

        public static readonly BindableProperty BottomTextProperty =
            BindableProperty.Create(nameof(BottomText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty);

        public static readonly BindableProperty ShowFlashButtonProperty =
            BindableProperty.Create(nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false);

        public ZXingDefaultOverlay()
        {
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var top = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };
            top.SetBinding(Label.TextProperty, nameof(TopText));
            Children.Add(top, 0, 0);

            var bottom = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };
            bottom.SetBinding(Label.TextProperty, nameof(BottomText));
            Children.Add(bottom, 0, 2);

            var flash = new Button { Text = "Flash", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start };
            flash.SetBinding(IsVisibleProperty, nameof(ShowFlashButton));
            flash.Clicked += (s, e) => FlashButtonClicked?.Invoke(flash, e);
            Children.Add(flash, 0, 0);
        }

        public event FlashButtonClickedDelegate FlashButtonClicked;

        public string TopText
        {
            get => (string)GetValue(TopTextProperty);
            set => SetValue(TopTextProperty, value);
        }

        public string BottomText
        {
            get => (string)GetValue(BottomTextProperty);
            set => SetValue(BottomTextProperty, value);
        }

        public bool ShowFlashButton
        {
            get => (bool)GetValue(ShowFlashButtonProperty);
            set => SetValue(ShowFlashButtonProperty, value);
        }
    }
}
