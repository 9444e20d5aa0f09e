/*
 * Computes a reflected CRC-32 checksum over byte arrays, spans or streams. Each public entry seeds
 * the running value with all ones, passes bytes to Update, which does one table lookup per byte,
 * then inverts the result. The 256-entry table is built lazily once and shared.
 */
namespace VelviNex.BuildTool.Core;

using System.Buffers;

public static class Crc32
{
    const uint Polynomial = 0xedb88320;

    static Lazy<uint[]> CrcTable { get; } = new Lazy<uint[]>(() => {
        var table = new uint[256];

        for (uint i = 0; i < table.Length; ++i)
        {
            var crc = i;

            for (int j = 0; j < 8; ++j)
            {
                // Low bit set means XOR the polynomial after the shift; eight rounds cover one
                // byte.
                if ((crc & 1) == 1)
                    crc = Polynomial ^ (crc >> 1);
                else
                    crc >>= 1;
            }

            table[i] = crc;
        }

        return table;
    });

    /******************************************/

    private static uint Update(uint crc, byte[] buf, int len)
    {
        uint c = crc;

        var crcs = CrcTable.Value;
        // len may be less than buf.Length to hash only a prefix.
        for (int n = 0; n < len; n++)
            c = crcs[(c ^ buf[n]) & 0xff] ^ (c >> 8);

        return c;
    }

    private static uint Update(uint crc, ReadOnlySpan<byte> buf)
    {
        uint c = crc;

        var crcs = CrcTable.Value;
        for (int n = 0; n < buf.Length; n++)
            c = crcs[(c ^ buf[n]) & 0xff] ^ (c >> 8);

        return c;
    }

    /******************************************/

    public static uint Calculate(byte[] buf)
    {
        return Crc32.Calculate(buf, buf.Length);
    }

    public static uint Calculate(byte[] buf, int len)
    {
        uint crc = 0xffffffff;
        crc = Crc32.Update(crc, buf, len);
        // Inverting undoes the all-ones seed, so empty input gives 0.
        return crc ^ 0xffffffff;
    }

    public static uint Calculate(ReadOnlySpan<byte> buf)
    {
        uint crc = 0xffffffff;
        crc = Crc32.Update(crc, buf);
        return crc ^ 0xffffffff;
    }

    public static async Task<uint> CalculateAsync(Stream stream, CancellationToken cancellationToken = default)
    {
        uint crc = 0xffffffff;

        using var rented = MemoryPool<byte>.Shared.Rent();
        var memory = rented.Memory;
        int len;

        // Only the len bytes just read are hashed; the rest of the rented block may hold stale
        // data.
        while ((len = await stream.ReadAsync(memory, cancellationToken).ConfigureAwait(false)) > 0)
            crc = Crc32.Update(crc, memory.Span.Slice(0, len));

        return crc ^ 0xffffffff;
    }

    /******************************************/
}
