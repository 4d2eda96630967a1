// Stand-in for the app's backend: turns a stored PNG photo by 90, 180 or 270 degrees clockwise
// (FamilyDetails/RotateImage) with no image package: the IDAT data is inflated with ZLibStream,
// its rows unfiltered, the pixels turned, and the rows written back with filter 0 under chunks
// whose CRC32 is computed here.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;

namespace Community.Server;

public static class PngRotate
{
    static readonly byte[] Signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

    /// <summary>The PNG turned clockwise by angle; null for an angle other than 90/180/270 or a PNG
    /// it does not read (interlaced, or under 8 bits a sample).</summary>
    public static byte[] Rotate(byte[] png, int angle)
    {
        angle = (angle % 360 + 360) % 360;
        if (angle == 0 || angle % 90 != 0 || png.Length < 8 || !png.AsSpan(0, 8).SequenceEqual(Signature)) return null;
        var chunks = new List<(string Type, byte[] Data)>();
        using var idat = new MemoryStream();
        for (int pos = 8; pos + 12 <= png.Length;)
        {
            int len = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(pos));
            string type = Encoding.ASCII.GetString(png, pos + 4, 4);
            var data = png.AsSpan(pos + 8, len).ToArray();
            pos += 12 + len;
            if (type == "IEND") break;
            if (type == "IDAT") idat.Write(data);
            else chunks.Add((type, data));
        }
        var ihdr = chunks.FirstOrDefault(c => c.Type == "IHDR").Data;
        if (ihdr == null) return null;
        int w = BinaryPrimitives.ReadInt32BigEndian(ihdr), h = BinaryPrimitives.ReadInt32BigEndian(ihdr.AsSpan(4));
        int channels = ihdr[9] switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
        if (ihdr[8] < 8 || channels == 0 || ihdr[12] != 0) return null;
        int bpp = channels * ihdr[8] / 8, stride = w * bpp;
        var pixels = Unfilter(Inflate(idat.ToArray()), h, stride, bpp);

        int nw = angle == 180 ? w : h, nh = angle == 180 ? h : w, nstride = nw * bpp + 1;
        var raw = new byte[nh * nstride];
        for (int y = 0; y < nh; y++)
            for (int x = 0; x < nw; x++)
            {
                var (sx, sy) = angle switch { 90 => (y, h - 1 - x), 180 => (w - 1 - x, h - 1 - y), _ => (w - 1 - y, x) };
                Array.Copy(pixels, sy * stride + sx * bpp, raw, y * nstride + 1 + x * bpp, bpp);
            }
        BinaryPrimitives.WriteInt32BigEndian(ihdr, nw);
        BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), nh);

        using var output = new MemoryStream();
        output.Write(Signature);
        foreach (var c in chunks) WriteChunk(output, c.Type, c.Data);
        WriteChunk(output, "IDAT", Deflate(raw));
        WriteChunk(output, "IEND", Array.Empty<byte>());
        return output.ToArray();
    }

    /// <summary>Undoes the row filters (None, Sub, Up, Average, Paeth) of the inflated image data.</summary>
    static byte[] Unfilter(byte[] data, int h, int stride, int bpp)
    {
        var pixels = new byte[h * stride];
        for (int y = 0; y < h; y++)
        {
            int filter = data[y * (stride + 1)], src = y * (stride + 1) + 1, row = y * stride;
            for (int i = 0; i < stride; i++)
            {
                int a = i >= bpp ? pixels[row + i - bpp] : 0, b = y > 0 ? pixels[row - stride + i] : 0;
                int c = i >= bpp && y > 0 ? pixels[row - stride + i - bpp] : 0;
                int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                int pred = filter switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => pa <= pb && pa <= pc ? a : pb <= pc ? b : c, _ => 0 };
                pixels[row + i] = (byte)(data[src + i] + pred);
            }
        }
        return pixels;
    }

    static byte[] Inflate(byte[] z)
    {
        using var s = new ZLibStream(new MemoryStream(z), CompressionMode.Decompress);
        using var m = new MemoryStream();
        s.CopyTo(m);
        return m.ToArray();
    }

    static byte[] Deflate(byte[] raw)
    {
        using var m = new MemoryStream();
        using (var s = new ZLibStream(m, CompressionLevel.Optimal)) s.Write(raw);
        return m.ToArray();
    }

    static void WriteChunk(Stream s, string type, byte[] data)
    {
        var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        var word = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(word, data.Length);
        s.Write(word);
        s.Write(typed);
        BinaryPrimitives.WriteUInt32BigEndian(word, Crc32(typed));
        s.Write(word);
    }

    static uint Crc32(byte[] bytes)
    {
        uint crc = 0xFFFFFFFF;
        foreach (var b in bytes)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        return ~crc;
    }
}
