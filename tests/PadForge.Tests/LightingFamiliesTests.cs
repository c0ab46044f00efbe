using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Tests;

/// <summary>
/// The HID lighting families built from their own helpers, found through the registered list as
/// the backend finds them: each matches its device and writes its colour as its reports say.
/// </summary>
public sealed class LightingFamiliesTests
{
    /// <summary>A HID collection in memory: it records every report written and answers each output request with the reports queued for it.</summary>
    private sealed class ScriptedChannel : IHidReportChannel
    {
        public readonly List<byte[]> Written = new();
        public readonly Dictionary<byte, byte[][]> Answers = new();
        private readonly Queue<byte[]> _waiting = new();
        public string Path => "scripted";
        public bool FeatureOnly => false;
        public int InputReportLength => 65;
        public int OutputReportLength => 65;
        public int FeatureReportLength => 65;
        public bool SetFeature(byte[] report) { Written.Add((byte[])report.Clone()); return true; }
        public bool GetFeature(byte reportId, byte[] buffer) => false;
        public bool WriteOutput(byte[] report, int timeoutMs = 1000)
        {
            Written.Add((byte[])report.Clone());
            foreach (var answer in Answers.GetValueOrDefault(report[2], [])) _waiting.Enqueue(answer);
            return true;
        }
        public int ReadInput(byte[] buffer, int timeoutMs)
        {
            if (!_waiting.TryDequeue(out var report)) return 0;
            Array.Clear(buffer);
            report.CopyTo(buffer, 0);
            return report.Length;
        }
        public void Dispose() { }
    }

    private static HidCollectionInfo Collection(ushort vid, ushort pid, int iface, ushort page, ushort usage) => new()
    {
        Path = $"hid#vid_{vid:x4}&pid_{pid:x4}", VendorId = vid, ProductId = pid, InterfaceNumber = iface,
        UsagePage = page, Usage = usage, FeatureReportLength = 65, OutputReportLength = 65, InputReportLength = 65,
    };

    /// <summary>The reports the family the registered list matches writes for one colour over all its lights.</summary>
    private static List<byte[]> Paint(HidCollectionInfo collection, int rgb)
    {
        var model = HidLightingFamilies.Match(collection);
        Assert.NotNull(model);
        var io = new ScriptedChannel();
        var session = model!.Begin(io, _ => { });
        Assert.NotNull(session);
        Assert.Equal(HidLightingPaint.Sent, session!.Paint(io, _ => { }, model.Map.Lights, model.Map.Lights.Select(_ => rgb).ToArray()));
        return io.Written;
    }

    [Fact]
    public void TheOneZoneMiceAndTheStreak65_WriteTheirColourFrame()
    {
        // Areson: report 8, static mode, the colour, full brightness, 85 less those as checksum, 0x4A.
        Assert.Equal(new byte[] { 8, 7, 0, 0, 160, 7, 2, 0x11, 0x22, 0x33, 0, 255, unchecked((byte)(85 - 2 - 0x11 - 0x22 - 0x33 - 255)), 0, 0, 0, 0x4A },
            Assert.Single(Paint(Collection(0x25A7, 0xFA40, 1, 0xFF02, 0x02), 0x112233)));
        Assert.Equal(new byte[] { 0x07, 0x0A, 0x00, 0x11, 0x22, 0x33, 0, 0 },
            Assert.Single(Paint(Collection(0x04D9, 0xA070, 1, 0xFF00, 0x02), 0x112233)));

        var streak65 = Assert.Single(Paint(Collection(0x2F0E, 0x0105, 1, 0xFF00, 0x01), 0x112233));
        Assert.Equal((byte)0x0F, streak65[0]);
        Assert.Equal(new byte[] { 0x11, 0x22, 0x33 }, streak65[25..28]);
        // The full and Mini boards wait for their LED names.
        Assert.Null(HidLightingFamilies.Match(Collection(0x2F0E, 0x0102, 1, 0xFF00, 0x01)));

        // The Cougar mouse: each zone's red, green and blue, then its brightness, at its own addresses.
        var cougar = Paint(Collection(0x12CF, 0x0412, 0, 0x0001, 0x02), 0x112233);
        Assert.Equal(3 + 12, cougar.Count);
        Assert.Equal(new byte[] { 0, 0xC4, 0x0F, 0, 0x79, 1, 0x11, 0, 0 }, cougar[3]);
        Assert.Equal(new byte[] { 0, 0xC4, 0x0F, 0, 0xE8 + 2, 0, 0x33, 0, 0 }, cougar[^2]);
    }

    [Fact]
    public void TheSagaris_ClearsWhatWaits_AndReadsItsModeAndPaletteBeforeItIsPainted()
    {
        var collection = Collection(0x0B05, 0x1835, 1, 0xFF02, 0x02);
        var model = HidLightingFamilies.Match(collection);
        Assert.Equal("ASUS Sagaris GK1100", model!.Name);
        var io = new ScriptedChannel();
        // A stale report waits before the first request and is cleared away; the mode answer
        // carries mode 4, brightness 2, speed 1 and slot 3, each palette answer its slot's colour.
        io.Answers[0x03] = [[6, 0x0B, 0x03, 4, 2, 1, 3]];
        io.Answers[0x05] = Enumerable.Range(0, 7).Select(i => new byte[] { 6, 0x0B, 0x05, 0, (byte)i, (byte)(i + 1), (byte)(i + 2) }).ToArray();
        io.Answers[0xEE] = [[6, 0xEE]];
        io.WriteOutput([6, 0, 0xEE]);

        var session = Assert.IsType<AsusLegacyUsbLighting.SagarisSession>(model.Begin(io, _ => { }));
        Assert.Equal((4, 2, 1, 3), ((int)session.State.Mode, (int)session.State.Brightness, (int)session.State.Speed, (int)session.State.ColorIndex));
        Assert.Equal(new byte[] { 6, 7, 8 }, session.State.Palette[6]);
    }

    [Fact]
    public void TheLightingNode_SendsEachColourPlaneAtFullValue()
    {
        // An LT100 answers its firmware request; every direct frame carries its plane's byte unchanged.
        var model = HidLightingFamilies.Match(Collection(0x1B1C, 0x0C23, 0, 0xFF42, 0x01));
        Assert.Equal("Corsair LT100", model!.Name);
        var io = new ScriptedChannel();
        io.Answers[0x00] = [[0, 0x02, 0x00, 0x0A]];
        var session = model.Begin(io, _ => { });
        Assert.Equal(HidLightingPaint.Sent, session!.Paint(io, _ => { }, model.Map.Lights, model.Map.Lights.Select(_ => 0xFF8040).ToArray()));
        var direct = io.Written.Where(f => f[1] == 0x32).ToList();
        Assert.Equal(9, direct.Count);
        Assert.All(direct, f => Assert.Equal(new byte[] { 0xFF, 0x80, 0x40 }[f[5]], f[6 + f[4] - 1]));
    }

    [Fact]
    public void AQmkOpenRgbKeyboard_IsSwitchedToTheDirectModeItLists()
    {
        // Revision B, one LED, and modes 2, 1 (direct) and 3 enabled: the mode set is direct's id, 1.
        var io = new ScriptedChannel();
        io.Answers[0x00] = [[0, 0x01, 0x0B], [0, 0x03, 1, 1], [0, 0x04, 2, 1, 10, 20, 30], [0, 0x06, 2, 1, 3], [0, 0x05, 4, 5, 0x04, 0, 0, 0, 7]];
        var session = QmkRawHidLighting.Begin(io, _ => { }, "qmk:FEED:0001");
        Assert.Equal(HidLightingPaint.Sent, session!.Paint(io, _ => { }, session.Map.Lights, [0x112233]));
        Assert.Equal(QmkRawHidLighting.OpenRgbProtocolSession.SetMode(0, 0xFF, 0xFF, 1, 0x7F), io.Written[5]);
    }
}
