// PNG encoding and decoding for the ZXing.Net.Mobile.Forms stand-in (StbImageWriteSharp / StbImageSharp).
using System.IO;

namespace ZXing.Net.Mobile.Forms
{
    internal static class Png
    {
        /// <summary>PNG of 32-bit pixels in ZXing.Net's PixelData order (blue, green, red, alpha).</summary>
        public static byte[] FromBgra(byte[] bgra, int width, int height)
        {
            var rgba = new byte[bgra.Length];
            for (int i = 0; i + 3 < bgra.Length; i += 4)
            {
                rgba[i] = bgra[i + 2];
                rgba[i + 1] = bgra[i + 1];
                rgba[i + 2] = bgra[i];
                rgba[i + 3] = bgra[i + 3];
            }
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        /// <summary>The pixels of a PNG file as red, green, blue, alpha bytes.</summary>
        public static (byte[] Rgba, int Width, int Height) ReadRgba(string path)
        {
            var image = StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(path), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            return (image.Data, image.Width, image.Height);
        }
    }
}
