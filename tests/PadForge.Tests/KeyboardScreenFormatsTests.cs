using PadForge.Common.Input.KeyboardScreens;
using F = PadForge.Common.Input.KeyboardScreens.KeyboardScreenFormats;

namespace PadForge.Tests;

public class KeyboardScreenFormatsTests
{
    private static byte[] Bgra(int width, int height, Func<int, int, (byte R, byte G, byte B)> pixel)
    {
        var bgra = new byte[width * height * 4];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                var (r, g, b) = pixel(x, y);
                int p = (y * width + x) * 4;
                (bgra[p], bgra[p + 1], bgra[p + 2], bgra[p + 3]) = (b, g, r, 0xFF);
            }
        return bgra;
    }

    [Fact]
    public void ABgraFrameBecomesTheG15Report()
    {
        // Dark pixels: the whole first column, the bottom row, and one dark red point at (5, 9).
        // Mid grey 128 stays light.
        var bgra = Bgra(F.MonoWidth, F.MonoHeight, (x, y) =>
            x == 0 || y == F.MonoHeight - 1 ? ((byte)0, (byte)0, (byte)0)
            : (x, y) == (5, 9) ? ((byte)200, (byte)0, (byte)0)
            : ((byte)128, (byte)128, (byte)128));

        var report = F.ToG15Report(F.ToLgsMono(bgra));

        Assert.Equal(F.G15ReportLength, report.Length);
        Assert.Equal(F.G15ReportId, report[0]);
        Assert.All(report[1..F.G15PixelOffset], b => Assert.Equal(0, b));
        byte Column(int band, int x) => report[F.G15PixelOffset + band * F.MonoWidth + x];
        // Column 0 is dark on all 43 rows: five full bands and rows 40–42 of the last.
        for (int band = 0; band < 5; band++) Assert.Equal(0xFF, Column(band, 0));
        Assert.Equal(0b111, Column(5, 0));
        // Row 9 is bit 1 of the second band; row 42 is bit 2 of the last.
        Assert.Equal(0b10, Column(1, 5));
        Assert.Equal(0b100, Column(5, 5));
        Assert.Equal(0, Column(0, 5));
    }

    [Fact]
    public void ABgraFrameBecomesTheG19Rgb565Frame()
    {
        var bgra = Bgra(F.ColorWidth, F.ColorHeight, (x, y) => (x, y) switch
        {
            (0, 0) => ((byte)255, (byte)0, (byte)0),
            (0, 1) => ((byte)0, (byte)255, (byte)0),
            (1, 0) => ((byte)0, (byte)0, (byte)255),
            (2, 3) => ((byte)0x84, (byte)0x4C, (byte)0x2A),
            _ => ((byte)0, (byte)0, (byte)0),
        });

        var frame = F.ToG19Frame(bgra);

        Assert.Equal(F.G19FrameLength, frame.Length);
        Assert.Equal([0x10, 0x0F, 0x00, 0x58, 0x02], frame[..5]);
        Assert.Equal(0x40, frame[0x40]);
        // Pixels go column by column, each little-endian RGB565.
        ushort Pixel(int x, int y) => (ushort)(frame[F.G19HeaderLength + (x * F.ColorHeight + y) * 2]
            | frame[F.G19HeaderLength + (x * F.ColorHeight + y) * 2 + 1] << 8);
        Assert.Equal(0xF800, Pixel(0, 0));
        Assert.Equal(0x07E0, Pixel(0, 1));
        Assert.Equal(0x001F, Pixel(1, 0));
        Assert.Equal((0x84 >> 3) << 11 | (0x4C >> 2) << 5 | 0x2A >> 3, Pixel(2, 3));
        Assert.Equal(0, Pixel(319, 239));
    }

    [Fact]
    public void KeyReportsDecodeToScreenButtons()
    {
        Assert.Equal(1 << F.G19Left | 1 << F.G19Ok, F.DecodeG19Keys([0x28, 0x80]));
        Assert.Equal(-1, F.DecodeG19Keys([0x28, 0x00]));
        // G15: keys 1 and 5 on the high bits of bytes 2 and 8 of report 2.
        Assert.Equal(0b10001, F.DecodeMonoKeys(KeyboardScreenDevices.G15, [2, 0, 0x80, 0, 0, 0, 0, 0, 0x80]));
        Assert.Equal(-1, F.DecodeMonoKeys(KeyboardScreenDevices.G15, [3, 0, 0x80, 0, 0, 0, 0, 0, 0x80]));
        // G510: keys 2 and 5 from report 3, byte 4.
        Assert.Equal(0b10010, F.DecodeMonoKeys(KeyboardScreenDevices.G510, [3, 0, 0, 0, 0x05]));
    }
}
