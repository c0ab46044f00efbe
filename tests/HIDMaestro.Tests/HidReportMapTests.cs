/*
 * Parses HID report descriptors with HidReportMap and checks the layout it derives. Bit offsets
 * and sizes are counted from the first data byte after the id. Each usage is formed with the page
 * in the high 16 bits and the usage in the low 16. The packer tests' combined descriptor supplies
 * the larger case, and each byte array after it isolates one parsing rule.
 */
using HIDMaestro.Internal;

namespace HIDMaestro.Tests;

public class HidReportMapTests
{
    [Fact]
    public void ParsesCollectionsReportsAndFieldOffsets()
    {
        var map = HidReportMap.Parse(KeyboardMousePackerTests.Descriptor);

        Assert.True(map.UsesReportIds);
        Assert.Equal(3, map.Collections.Count);
        Assert.True(map.Collections[1].Is(0x01, 0x02));

        var keyboard = map.Find(HidReportKind.Input, 1)!;
        Assert.Equal(9, keyboard.FrameBytes);
        var keys = keyboard.Fields[2];
        // The modifiers and the reserved byte take the first 16 bits, so the six 8-bit key slots
        // start at bit 16. With a usage minimum of 0, array index 4 gives usage 0x0004 on page
        // 0x07.
        Assert.Equal((16, 8, 6), (keys.BitOffset, keys.BitSize, keys.Count));
        Assert.False(keys.Variable);
        Assert.Equal(0x00070004u, keys.UsageAt(4));

        var leds = map.Find(HidReportKind.Output, 1)!;
        Assert.Equal(1, leds.DataBytes);
        Assert.Equal(0x00080002u, leds.Fields[0].UsageAt(1));

        var mouse = map.ReportsOf(map.Collections[1], HidReportKind.Input).Single();
        var axes = mouse.Fields[2];
        Assert.True(axes.Relative);
        Assert.Equal((-127, 127), (axes.LogicalMin, axes.LogicalMax));
        Assert.Equal(0x00010038u, axes.UsageAt(2));

        // The consumer maximum 0x03FF is a two-byte item, read as signed 1023.
        var consumer = map.Find(HidReportKind.Input, 3)!.Fields[0];
        Assert.Equal(1023, consumer.LogicalMax);
        Assert.Null(map.Find(HidReportKind.Feature, 1));
    }

    [Fact]
    public void WriteAndReadDataPlaceBitsAfterTheReportId()
    {
        var map = HidReportMap.Parse(KeyboardMousePackerTests.Descriptor);
        var axes = map.Find(HidReportKind.Input, 2)!.Fields[2];
        var frame = new byte[5];
        // Index 1 is the second axis. Write counts from frame byte 0, the id, so that axis's byte,
        // data byte 2, lands in frame byte 3 as 0xFE.
        HidReportMap.Write(frame, axes, 1, -2);
        Assert.Equal(new byte[] { 0, 0, 0, 0xFE, 0 }, frame);
        // The body carries no id, and a field with a negative minimum sign-extends.
        Assert.Equal(-2, HidReportMap.ReadData(frame.AsSpan(1), axes, 1));
    }

    [Fact]
    public void ALogicalMaximumBelowANonNegativeMinimumIsUnsigned()
    {
        // Logical 0..0xFF written as a one-byte item, which reads as -1 signed.
        byte[] d = [0x05, 0x01, 0x09, 0x04, 0xA1, 0x01, 0x09, 0x30, 0x15, 0x00, 0x25, 0xFF, 0x75, 0x08, 0x95, 0x01, 0x81, 0x02, 0xC0];
        var f = HidReportMap.Parse(d).Find(HidReportKind.Input, 0)!.Fields[0];
        Assert.Equal(255, f.LogicalMax);
        // The same rule makes a stored 0xFF come back as 255 rather than -1.
        Assert.Equal(0xFF, HidReportMap.ReadData([0xFF], f, 0));
    }

    [Fact]
    public void PushAndPopRestoreTheGlobalsAndATruncatedItemEndsTheParse()
    {
        byte[] d =
        [
            0x05, 0x01, 0x09, 0x05, 0xA1, 0x01, 0x75, 0x08, 0x95, 0x01, 0x15, 0x00, 0x25, 0x01,
            0xA4, 0x75, 0x10, 0x09, 0x30, 0x81, 0x02, 0xB4,
            0x09, 0x31, 0x81, 0x02,
            0x26, 0xFF,
        ];
        var r = HidReportMap.Parse(d).Find(HidReportKind.Input, 0)!;
        Assert.Equal(2, r.Fields.Count);
        // The pushed size of 16 bits applies to the first field only. The pop restores 8, so the
        // second field is 8 bits wide and follows at bit 16. The closing item claims two data
        // bytes but carries one, so parsing stops there and keeps the two fields already found.
        Assert.Equal(16, r.Fields[0].BitSize);
        Assert.Equal((16, 8), (r.Fields[1].BitOffset, r.Fields[1].BitSize));
    }

    [Fact]
    public void AUsagePageAfterShortUsagesAppliesToThem()
    {
        byte[] d = [0x09, 0x01, 0xA1, 0x01, 0x09, 0x30, 0x05, 0x02, 0x75, 0x08, 0x95, 0x01, 0x81, 0x02, 0xC0];
        var f = HidReportMap.Parse(d).Find(HidReportKind.Input, 0)!.Fields[0];
        // The usage is combined with the page in force when the main item is reached, not the page
        // at the time the usage was given.
        Assert.Equal(0x00020030u, f.UsageAt(0));
    }
}
