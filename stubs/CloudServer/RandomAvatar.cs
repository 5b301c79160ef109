// Stands in for the vendor cloud's random avatar: a new 5×5 mirrored pattern in a random colour each call, as a PNG.
using System.Buffers.Binary;
using System.IO.Compression;
using System.IO.Hashing;

namespace CloudServer;

public static class RandomAvatar
{
    private const int Cell = 40, Size = Cell * 5;

    public static byte[] Create()
    {
        var bits = Random.Shared.Next();
        var colour = new[] { (byte)Random.Shared.Next(40, 200), (byte)Random.Shared.Next(40, 200), (byte)Random.Shared.Next(40, 200) };
        var pixels = new MemoryStream();
        for (var y = 0; y < Size; y++)
        {
            pixels.WriteByte(0); // filter: none
            for (var x = 0; x < Size; x++)
            {
                var (column, row) = (Math.Min(x / Cell, 4 - x / Cell), y / Cell);
                pixels.Write((bits >> (column * 5 + row) & 1) == 1 ? colour : [240, 240, 240]);
            }
        }
        var png = new MemoryStream();
        png.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]);
        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, Size);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), Size);
        header[8] = 8; // bit depth
        header[9] = 2; // RGB
        Chunk(png, "IHDR", header);
        var compressed = new MemoryStream();
        using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true)) pixels.WriteTo(zlib);
        Chunk(png, "IDAT", compressed.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    private static void Chunk(Stream png, string type, byte[] data)
    {
        Span<byte> number = stackalloc byte[4];
        BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
        png.Write(number);
        var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        png.Write(body);
        BinaryPrimitives.WriteUInt32BigEndian(number, Crc32.HashToUInt32(body));
        png.Write(number);
    }
}
