// Stand-in for ZXing.Net.Mobile (namespace ZXing.Mobile): the options of the camera scanner.
namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? AutoRotate { get; set; }

        public bool? UseFrontCameraIfAvailable { get; set; }

        public bool? TryHarder { get; set; }

        public static MobileBarcodeScanningOptions Default => new MobileBarcodeScanningOptions();
    }
}
