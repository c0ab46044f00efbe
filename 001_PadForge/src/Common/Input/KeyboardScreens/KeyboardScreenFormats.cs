namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>What the keyboard screens take and give, kept apart from the USB transports so the
/// layouts can be checked on data rather than on a keyboard.</summary>
internal static class KeyboardScreenFormats
{
    /// <summary>The monochrome display.</summary>
    public const int MonoWidth = 160;

    public const int MonoHeight = 43;

    /// <summary>The colour display.</summary>
    public const int ColorWidth = 320;
    public const int ColorHeight = 240;

    /// <summary>The Arx screen.</summary>
    public const int ArxWidth = 480;
    public const int ArxHeight = 320;

    /// <summary>The Strike 7 screen.</summary>
    public const int Strike7Width = 480;
    public const int Strike7Height = 320;

    /// <summary>The side of the square canvas the overlay renders into.</summary>
    public const int OverlayFrameSide = 800;

    /// <summary>The G15 report: its length, the report id in byte 0, and where the packed pixels
    /// start.</summary>
    public const int G15ReportLength = 992;
    public const byte G15ReportId = 3;
    public const int G15PixelOffset = 32;

    /// <summary>The G19 header before the pixels.</summary>
    public const int G19HeaderLength = 512;

    /// <summary>The G19 frame, 320x240 RGB565 on the wire after the header.</summary>
    public const int G19FrameLength = 512 + ColorWidth * ColorHeight * 2;

    /// <summary>The most keys one screen carries, as buttons 0 to 7.</summary>
    public const int MaxKeys = 8;

    /// <summary>The first monochrome key.</summary>
    public const int MonoKey1 = 0;

    /// <summary>The monochrome screen's fifth key.</summary>
    public const int MonoAppletKey = 4;

    public const int MonoKeyCount = 5;

    /// <summary>The colour screen's buttons.</summary>
    public const int G19Left = 0;
    public const int G19Right = 1;
    public const int G19Ok = 2;
    public const int G19Cancel = 3;
    public const int G19Up = 4;
    public const int G19Down = 5;
    public const int G19Menu = 6;
    public const int G19Settings = 7;
    public const int G19KeyCount = 8;

    /// <summary>
    /// Strike7 and any other kind fall to the default, which is the Arx size. Both are 480x320.
    /// </summary>
    public static (int Width, int Height) SizeOf(KeyboardScreenKind kind) => kind switch
    {
        KeyboardScreenKind.Monochrome => (MonoWidth, MonoHeight),
        KeyboardScreenKind.Color => (ColorWidth, ColorHeight),
        KeyboardScreenKind.Overlay => (OverlayFrameSide, OverlayFrameSide),
        _ => (ArxWidth, ArxHeight),
    };

    /// <summary>Whether a kind is the one-bit display rather than a colour one.</summary>
    public static bool IsMonochrome(KeyboardScreenKind kind) => kind == KeyboardScreenKind.Monochrome;

    public static bool IsDark(ReadOnlySpan<byte> bgra, int pixel)
    {
        int i = pixel * 4;
        // This is luma with weights 299/587/114 per thousand over R, G, B at offsets 2, 1, 0. Grey
        // 127 is dark, 128 is not.
        return (bgra[i + 2] * 299 + bgra[i + 1] * 587 + bgra[i] * 114) / 1000 < 128;
    }

    /// <summary>The 160x43 image as one byte per pixel, 0xFF where the pixel is dark.</summary>
    public static byte[] ToLgsMono(ReadOnlySpan<byte> bgra)
    {
        // bgra must hold at least 160x43x4 = 27520 bytes. Pixels are read in place and not scaled.
        const int width = 160;
        const int height = 43;
        var scaled = new byte[width * height];
        for (int i = 0; i < scaled.Length; i++)
        {
            if (IsDark(bgra, i))
            {
                scaled[i] = 0xFF;
            }
        }

        return scaled;
    }

    /// <summary>The one-byte-per-pixel image packed into the G15 report: each byte is a column of
    /// eight rows, the top row in the low bit.</summary>
    public static byte[] ToG15Report(ReadOnlySpan<byte> lgsMono)
    {
        var report = new byte[G15ReportLength];
        report[0] = G15ReportId;

        // Six bands of eight rows cover rows 0 to 47. In the last band only rows 40 to 42 exist,
        // so its top five bits stay 0.
        for (int row8 = 0; row8 < 6; row8++)
        {
            for (int x = 0; x < MonoWidth; x++)
            {
                int value = 0;
                for (int bit = 0; bit < 8; bit++)
                {
                    int y = row8 * 8 + bit;
                    if (y < MonoHeight && lgsMono[y * MonoWidth + x] >= 128)
                    {
                        value |= 1 << bit;
                    }
                }

                // The pixels take 6 x 160 = 960 bytes from offset 32, ending exactly at the
                // 992-byte report length.
                report[G15PixelOffset + row8 * MonoWidth + x] = (byte)value;
            }
        }

        return report;
    }

    // The fixed start of the G19 header; the rest of it holds each byte's own offset.
    private static readonly byte[] G19HeaderStart =
    {
        0x10, 0x0F, 0x00, 0x58, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x3F, 0x01, 0xEF, 0x00, 0x0F,
    };

    /// <summary>Every kind of screen.</summary>
    public static readonly KeyboardScreenKind[] Kinds =
    {
        KeyboardScreenKind.Monochrome, KeyboardScreenKind.Color, KeyboardScreenKind.Arx, KeyboardScreenKind.Strike7,
    };

    /// <summary>The 320x240 image as the G19 frame: the header, then each pixel in little-endian
    /// RGB565, column by column.</summary>
    public static byte[] ToG19Frame(ReadOnlySpan<byte> bgra)
    {
        var frame = new byte[G19FrameLength];
        G19HeaderStart.CopyTo(frame, 0);
        for (int i = G19HeaderStart.Length; i < G19HeaderLength; i++)
        {
            frame[i] = (byte)i;
        }

        int o = G19HeaderLength;
        for (int x = 0; x < ColorWidth; x++)
        {
            for (int y = 0; y < ColorHeight; y++)
            {
                int p = (y * ColorWidth + x) * 4;
                int r = bgra[p + 2];
                // Green is cut to six bits before packing. Pure red gives 0x00 0xF8, pure green
                // gives 0xE0 0x07, and pure blue gives 0x1F 0x00.
                int g = bgra[p + 1] >> 2;
                int b = bgra[p];
                frame[o++] = (byte)(((g & 7) << 5) | (b >> 3));
                frame[o++] = (byte)((r & 0xF8) | (g >> 3));
            }
        }

        return frame;
    }

    /// <summary>The keys one device carries, 0 when it has none mapped.</summary>
    public static int KeyCountOf(KeyboardScreenKind kind) => kind switch
    {
        KeyboardScreenKind.Monochrome => MonoKeyCount,
        KeyboardScreenKind.Color => G19KeyCount,
        _ => 0,
    };

    /// <summary>Bits 2 to 16 of a byte as buttons 0 to 3.</summary>
    private static int FourKeysFromBit1(byte value) => Bit(value, 0x02, 0) | Bit(value, 0x04, 1)
        | Bit(value, 0x08, 2) | Bit(value, 0x10, 3);

    private static int Bit(byte value, int mask, int button) => (value & mask) != 0 ? 1 << button : 0;

    /// <summary>A monochrome screen's key report, by product id; -1 when it is not a key report.</summary>
    public static int DecodeMonoKeys(ushort productId, ReadOnlySpan<byte> report) => productId switch
    {
        KeyboardScreenDevices.Z10 or KeyboardScreenDevices.G15 or KeyboardScreenDevices.GamePanel => report.Length < 9 || report[0] != 2 ? -1
            : Bit(report[2], 0x80, 0) | Bit(report[3], 0x80, 1) | Bit(report[4], 0x80, 2)
            | Bit(report[5], 0x80, 3) | Bit(report[8], 0x80, 4),

        KeyboardScreenDevices.G15V2 => report.Length < 5 || report[0] != 2 ? -1
            : FourKeysFromBit1(report[2]) | Bit(report[2], 0x80, 4),

        KeyboardScreenDevices.G510 or KeyboardScreenDevices.G510Audio => report.Length < 5 || report[0] != 3 ? -1
            : FourKeysFromBit1(report[4]) | Bit(report[4], 0x01, 4),

        KeyboardScreenDevices.G13 => report.Length < 8 || report[0] != 1 ? -1 : FourKeysFromBit1(report[6]) | Bit(report[6], 0x01, 4),

        _ => -1,
    };

    // The buttons of an LGS key mask: the monochrome keys in the low nibble, the colour screen's from bit 8.
    public static readonly (int Mask, KeyboardScreenKind Kind, int Button)[] LgsButtons =
    {
        (0x0001, KeyboardScreenKind.Monochrome, MonoKey1),
        (0x0002, KeyboardScreenKind.Monochrome, 1),
        (0x0004, KeyboardScreenKind.Monochrome, 2),
        (0x0008, KeyboardScreenKind.Monochrome, 3),
        (0x0100, KeyboardScreenKind.Color, G19Left),
        (0x0200, KeyboardScreenKind.Color, G19Right),
        (0x0400, KeyboardScreenKind.Color, G19Ok),
        (0x0800, KeyboardScreenKind.Color, G19Cancel),
        (0x1000, KeyboardScreenKind.Color, G19Up),
        (0x2000, KeyboardScreenKind.Color, G19Down),
        (0x4000, KeyboardScreenKind.Color, G19Menu),
    };

    /// <summary>
    /// The key report must be exactly two bytes, the second being 0x80. For example, 0x28 0x80 sets
    /// G19Left and G19Ok, giving 0b101 = 5.
    /// </summary>
    public static int DecodeG19Keys(ReadOnlySpan<byte> report)
    {
        if (report.Length != 2 || report[1] != 0x80)
        {
            return -1;
        }

        byte value = report[0];
        return Bit(value, 0x01, G19Settings) | Bit(value, 0x02, G19Cancel) | Bit(value, 0x04, G19Menu)
            | Bit(value, 0x08, G19Ok) | Bit(value, 0x10, G19Right) | Bit(value, 0x20, G19Left)
            | Bit(value, 0x40, G19Down) | Bit(value, 0x80, G19Up);
    }
}

/// <summary>The USB identities of the keyboard screens.</summary>
internal static class KeyboardScreenDevices
{
    public const ushort LogitechVid = 0x046D;

    /// <summary>The G15.</summary>
    public const ushort G15 = 0xC222;

    /// <summary>The G15 v2.</summary>
    public const ushort G15V2 = 0xC227;

    /// <summary>The G510.</summary>
    public const ushort G510 = 0xC22D;

    /// <summary>The G510's audio identity.</summary>
    public const ushort G510Audio = 0xC22E;

    /// <summary>The G13.</summary>
    public const ushort G13 = 0xC21C;

    /// <summary>The Z-10 and the GamePanel.</summary>
    public const ushort Z10 = 0x0A07;
    public const ushort GamePanel = 0xC251;

    /// <summary>The G19.</summary>
    public const ushort G19 = 0xC229;

    // The Strike 7's Mad Catz identity.
    public const ushort MadCatzVid = 0x0738;
    public const ushort Strike7 = 0xA109;

    public static bool IsMonochrome(ushort vid, ushort pid) => vid == LogitechVid && MonochromePids.Contains(pid);

    /// <summary>Every monochrome screen.</summary>
    public static readonly ushort[] MonochromePids =
    {
        G15, G15V2, G510, G510Audio, G13, Z10, GamePanel,
    };

    /// <summary>A screen's name by product id.</summary>
    public static string NameOf(ushort pid) => pid switch
    {
        G15 => "G15",
        G15V2 => "G15 v2",
        G510 or G510Audio => "G510",
        G13 => "G13",
        Z10 => "Z-10",
        GamePanel => "GamePanel",
        G19 => "G19",
        _ => $"Logitech {pid:X4}",
    };
}
