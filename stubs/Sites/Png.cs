// Stands in for the images of the stand-in servers (the sites' photos, logos and covers, the cloud's random avatar):
// a tiny PNG writer drawing a symmetric block pattern whose colours and shape come from a hash of the name.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace Sites;

internal static class Png
{
    private static readonly uint[] Crc = [.. Enumerable.Range(0, 256).Select(n =>
    {
        uint c = (uint)n;
        for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
        return c;
    })];

    /// <summary>
    /// Every image is a block pattern, mirrored left to right, whose colours and cells come from
    /// the SHA-256 of the name, so the same name always gives the same picture instead of a real
    /// photo or logo.
    /// </summary>
    public static byte[] Pattern(string name, int width, int height)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(name));
        byte[] fg = [hash[0], hash[1], hash[2]], bg = [(byte)(200 + hash[3] % 56), (byte)(200 + hash[4] % 56), (byte)(200 + hash[5] % 56)];
        int cell = height / 5, columns = (width + cell - 1) / cell;
        var raw = new byte[height * (width * 3 + 1)];
        for (int y = 0, i = 0; y < height; y++)
        {
            raw[i++] = 0;
            for (int x = 0; x < width; x++)
            {
                int cx = x / cell, cy = Math.Min(y / cell, 4), mirrored = Math.Min(cx, columns - 1 - cx);
                int bit = (mirrored * 5 + cy) % 64;
                var color = ((hash[8 + bit / 8] >> (bit % 8)) & 1) != 0 ? fg : bg;
                raw[i++] = color[0]; raw[i++] = color[1]; raw[i++] = color[2];
            }
        }
        using var packed = new MemoryStream();
        using (var z = new ZLibStream(packed, CompressionLevel.Optimal)) z.Write(raw);
        using var png = new MemoryStream();
        png.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
        var header = new byte[13];
        WriteInt(header, 0, width); WriteInt(header, 4, height);
        header[8] = 8; header[9] = 2; // 8 位 RGB
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", packed.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    private static void Chunk(Stream s, string type, byte[] data)
    {
        var buffer = new byte[data.Length + 12];
        WriteInt(buffer, 0, data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, buffer, 4);
        data.CopyTo(buffer, 8);
        uint c = 0xFFFFFFFF;
        for (int i = 4; i < data.Length + 8; i++) c = Crc[(c ^ buffer[i]) & 0xFF] ^ (c >> 8);
        WriteInt(buffer, data.Length + 8, (int)~c);
        s.Write(buffer);
    }

    private static void WriteInt(byte[] b, int at, int v)
    {
        b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
    }
}
