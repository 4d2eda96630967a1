// Stand-in for the Xam.Plugin.Screenshot package (CrossScreenshot): a capture of the phone's screen.
// There is no renderer here, so the capture is a blank (white) PNG of the device's screen size
// (Handset.ScreenWidth x Handset.ScreenHeight).
using System;
using System.IO;
using System.Threading.Tasks;
using DeviceStandIn;
using StbImageWriteSharp;

namespace Plugin.Screenshot
{
    public interface IScreenshot
    {
        Task<byte[]> CaptureAsync();
        Task<string> CaptureAndSaveAsync();
    }

    public static class CrossScreenshot
    {
        public static IScreenshot Current { get; } = new DeviceScreenshot();
    }

    internal class DeviceScreenshot : IScreenshot
    {
        /// <summary>The screen as PNG bytes.</summary>
        public Task<byte[]> CaptureAsync()
        {
            int width = Math.Max(1, Handset.ScreenWidth);
            int height = Math.Max(1, Handset.ScreenHeight);
            var pixels = new byte[width * height * 3];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = 255;
            }

            using (var png = new MemoryStream())
            {
                new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlue, png);
                return Task.FromResult(png.ToArray());
            }
        }

        /// <summary>Saves the capture as a PNG in the device's folder and gives its path.</summary>
        public async Task<string> CaptureAndSaveAsync()
        {
            var bytes = await CaptureAsync();
            Directory.CreateDirectory(Handset.DataDir);
            var path = Path.Combine(Handset.DataDir, "Screenshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png");
            File.WriteAllBytes(path, bytes);
            return path;
        }
    }
}
