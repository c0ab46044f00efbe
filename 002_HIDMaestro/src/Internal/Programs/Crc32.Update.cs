namespace HIDMaestro.Internal.Programs;

internal static partial class Crc32
{
    /// <summary>
    /// Folds <paramref name="length"/> bytes at <paramref name="p"/> into a running CRC-32 (no
    /// initial or final XOR here): sixteen bytes a step through the sixteen tables, then the
    /// rest a byte at a time.
    /// </summary>
    public static unsafe uint Update(uint crc, byte* p, int length)
    {
        uint[] t = s_table;
        while (length >= 16)
        {
            uint a = Le32(p) ^ crc, b = Le32(p + 4), c = Le32(p + 8), d = Le32(p + 12);
            crc = t[15 * 256 + (a & 0xFF)] ^ t[14 * 256 + ((a >> 8) & 0xFF)] ^ t[13 * 256 + ((a >> 16) & 0xFF)] ^ t[12 * 256 + (a >> 24)]
                ^ t[11 * 256 + (b & 0xFF)] ^ t[10 * 256 + ((b >> 8) & 0xFF)] ^ t[9 * 256 + ((b >> 16) & 0xFF)] ^ t[8 * 256 + (b >> 24)]
                ^ t[7 * 256 + (c & 0xFF)] ^ t[6 * 256 + ((c >> 8) & 0xFF)] ^ t[5 * 256 + ((c >> 16) & 0xFF)] ^ t[4 * 256 + (c >> 24)]
                ^ t[3 * 256 + (d & 0xFF)] ^ t[2 * 256 + ((d >> 8) & 0xFF)] ^ t[1 * 256 + ((d >> 16) & 0xFF)] ^ t[d >> 24];
            p += 16;
            length -= 16;
        }
        while (length-- > 0)
            crc = (crc >> 8) ^ t[(crc ^ *p++) & 0xFF];
        return crc;
    }
}
