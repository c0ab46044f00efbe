using System.Buffers.Binary;
using PadForge.Common.Input.Peripherals;

namespace PadForge.Tests;

/// <summary>
/// The LampArray protocol (HID page 0x59): the attributes and lamp reports read into a light
/// map, and a frame sent as a multi-update.
/// </summary>
public sealed class LampArrayTests
{
    private static byte[] Attributes(int lamps, uint minUpdateUs, uint kind)
    {
        var report = new byte[LampArrayProtocol.AttributesLength];
        report[0] = 1;
        BinaryPrimitives.WriteUInt16LittleEndian(report.AsSpan(1), (ushort)lamps);
        BinaryPrimitives.WriteUInt32LittleEndian(report.AsSpan(3), 400_000);  // width
        BinaryPrimitives.WriteUInt32LittleEndian(report.AsSpan(7), 150_000);  // height
        BinaryPrimitives.WriteUInt32LittleEndian(report.AsSpan(11), 30_000);  // depth
        BinaryPrimitives.WriteUInt32LittleEndian(report.AsSpan(15), minUpdateUs);
        BinaryPrimitives.WriteUInt32LittleEndian(report.AsSpan(19), kind);
        return report;
    }

    private static byte[] Lamp(int id, uint x, uint purposes, byte binding)
    {
        var report = new byte[LampArrayProtocol.ResponseLength];
        report[0] = 3;
        BinaryPrimitives.WriteUInt16LittleEndian(report.AsSpan(1), (ushort)id);
        BinaryPrimitives.WriteUInt32LittleEndian(report.AsSpan(3), x);
        BinaryPrimitives.WriteUInt32LittleEndian(report.AsSpan(15), purposes);
        report[23] = 255; report[24] = 255; report[25] = 255; report[26] = 1; // levels
        report[27] = 1; // programmable
        report[28] = binding;
        return report;
    }

    [Fact]
    public void Keyboard_IsReadIntoALightMap_AndAFrameGoesOutAsOneMultiUpdate()
    {
        Assert.True(LampArrayProtocol.TryParseAttributes(
            Attributes(3, 8_000, LampArrayProtocol.KindKeyboard), out var attributes));
        Assert.Equal(3, attributes.LampCount);
        Assert.Equal(400_000u, attributes.WidthUm);
        Assert.Equal(8_000u, attributes.MinUpdateIntervalUs);

        var reports = new[]
        {
            Lamp(0, 1000, LampArrayProtocol.PurposeControl, 0x04),   // the A key
            Lamp(1, 2000, LampArrayProtocol.PurposeBranding, 0),
            Lamp(2, 3000, LampArrayProtocol.PurposeAccent, 0),
        };
        var lamps = new List<LampDescription>();
        foreach (var report in reports)
        {
            Assert.True(LampArrayProtocol.TryParseLampDescription(report, 8, out var lamp));
            lamps.Add(lamp);
        }
        var map = LampArrayProtocol.LightMapOf(lamps, (int)attributes.Kind);
        Assert.Equal(new[] { LightKind.Key, LightKind.Logo, LightKind.Edge }, map.Lights.Select(l => l.Kind));
        Assert.Equal((ushort)0x04, map.Lights[0].Usage);
        Assert.Equal(LightKeySource.Device, map.Lights[0].KeySource);
        Assert.Equal(2000f, map.Lights[1].X);

        var unit = new LampArrayUnit("lamp", 0x1234, 0x5678)
        {
            LampCount = 3, RangeId = 4, MultiId = 5, MultiUpdateSlots = 4,
            LampLevels = lamps.Select(l => l.Levels).ToArray(),
        };
        var sent = LampArrayProtocol.LampReports(unit, new[] { 0xFF0000, 0x00FF00, 0x0000FF }, new[] { 0, 1, 2 });

        var multi = Assert.Single(sent);
        Assert.Equal(3, multi.Lamps);
        Assert.Equal(new byte[]
        {
            5, 3, 0,                      // report, lamps carried, not yet complete
            0, 0, 1, 0, 2, 0, 0, 0,       // lamp ids, one slot empty
            0xFF, 0, 0, 0,                // red
            0, 0xFF, 0, 0,                // green
            0, 0, 0xFF, 0,                // blue
            1, 1, 1, 0,                   // intensity
        }, multi.Frame);

        LampArrayProtocol.MarkComplete(unit, multi.Frame);
        Assert.Equal(LampArrayProtocol.LampUpdateComplete, multi.Frame[2]);
    }

    [Fact]
    public void Lamps_OfOneColour_GoOutAsOneRangeUpdate()
    {
        var levels = new LampLevels(true, 255, 255, 255, 1);
        var unit = new LampArrayUnit("lamp", 1, 2)
        {
            LampCount = 3, RangeId = 4, MultiId = 5, MultiUpdateSlots = 2,
            LampLevels = new[] { levels, levels, levels },
        };

        var sent = LampArrayProtocol.LampReports(unit, new[] { 0x102030, 0x102030, 0x102030 }, new[] { 0, 1, 2 });

        var range = Assert.Single(sent);
        Assert.Equal(new byte[] { 4, 0, 0, 0, 2, 0, 0x10, 0x20, 0x30, 1 }, range.Frame);
    }

    [Fact]
    public void Attributes_ShorterThanTheReport_AreRefused()
    {
        Assert.False(LampArrayProtocol.TryParseAttributes(new byte[LampArrayProtocol.AttributesLength - 1], out _));
    }
}
