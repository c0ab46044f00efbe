/*
 * Exercises the plugin-device lighting family two ways: end to end through HidLightingBackend, and
 * directly through the model and session that Match and Begin return. Both use an in-memory HID
 * channel that records each report written to it. In the end-to-end test, a link table and a row
 * colour are set in the static PeripheralOutputs. A rescan then lets the backend list and paint
 * the collection, and stopping the backend sends the hand-back reports. The direct tests cover
 * interface matching, how strip rows split their leds into output reports before and after sizing,
 * and what a session owes before and after a failed start.
 */
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;

namespace PadForge.Tests;

/// <summary>
/// The plugin-device family: a device it lists is matched, started, painted and handed back
/// through the HID lighting backend and an in-memory device; strip rows size their strips.
/// </summary>
[Collection("PeripheralOutputs")]
public sealed class PluginDeviceLightingTests
{
    /// <summary>A HID collection in memory that records every report written to it.</summary>
    private sealed class MemoryChannel : IHidReportChannel
    {
        /// <summary>
        /// Each entry records whether the report went out as a feature or an output report; the
        /// list is locked because the backend writes from its own thread while the test reads
        /// through Frames.
        /// </summary>
        public readonly List<(bool Feature, byte[] Bytes)> Written = new();
        /// <summary>
        /// Writes past this count fail and are not recorded, so a value of 0 makes every write
        /// fail.
        /// </summary>
        public int FailAfter = int.MaxValue;

        public string Path { get; init; } = "";
        public bool FeatureOnly => false;
        public int InputReportLength => 0;
        public int OutputReportLength { get; init; }
        public int FeatureReportLength { get; init; }

        /// <summary>
        /// The clone keeps the recorded bytes as they were at the write, even if the caller's
        /// buffer changes later.
        /// </summary>
        private bool Note(bool feature, byte[] report)
        {
            lock (Written)
            {
                if (Written.Count >= FailAfter) return false;
                Written.Add((feature, (byte[])report.Clone()));
                return true;
            }
        }

        public bool SetFeature(byte[] report) => Note(true, report);
        public bool GetFeature(byte reportId, byte[] buffer) => false;
        public bool WriteOutput(byte[] report, int timeoutMs = 1000) => Note(false, report);
        public int ReadInput(byte[] buffer, int timeoutMs) => 0;
        public void Dispose() { }

        public (bool Feature, byte[] Bytes)[] Frames() { lock (Written) return Written.ToArray(); }
    }

    /// <summary>
    /// Uses the polling wait from TouchSenseTests, with a default limit of 5000 ms.
    /// </summary>
    private static bool WaitFor(Func<bool> done, int ms = 5000) => TouchSenseTests.WaitFor(done, ms);

    /// <summary>
    /// Builds a zero-filled report with only the listed offsets set; for example Report(4, (1, 7))
    /// gives 00 07 00 00.
    /// </summary>
    private static byte[] Report(int length, params (int At, byte Value)[] bytes)
    {
        var report = new byte[length];
        foreach (var (at, value) in bytes) report[at] = value;
        return report;
    }

    private const string GloriousPath = @"\\?\hid#vid_258a&pid_2024&mi_02#7&2b3c4d5e&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";

    /// <summary>
    /// The interface number defaults to 2, the one the family accepts, so
    /// Match_WantsTheRowsInterface can pass 0 to see the collection refused.
    /// </summary>
    private static HidCollectionInfo Glorious(int interfaceNumber = 2) => new()
    {
        Path = GloriousPath, VendorId = 0x258A, ProductId = 0x2024, UsagePage = 0xFF00, Usage = 1,
        InterfaceNumber = interfaceNumber, FeatureReportLength = 65,
    };

    [Fact]
    public void PluginDevice_IsMatchedPaintedAndHandedBack_ThroughTheBackend()
    {
        // These tables are static, so the test clears them first and again at the end, and the
        // collection attribute keeps other tests that use them from running at the same time.
        PeripheralOutputs.ResetForTest();
        LearnedKeyMaps.ResetForTest();
        var device = new MemoryChannel { Path = GloriousPath, FeatureReportLength = 65 };
        var row = Guid.NewGuid();
        // The link ties a fresh row to this lighting path, and the row's colour 0x102030 is what
        // the painted report carries as bytes 0x10, 0x20, 0x30 at offsets 12 to 14.
        PeripheralOutputs.SetLinks(new LinkTable(new[]
        {
            new DeviceLinks { Device = row, Lighting = new[] { new OutputPath(OutputFamily.HidLightingUnit, GloriousPath) } },
        }));
        PeripheralOutputs.SetLight(row, new PeripheralOutputs.RowLight(0x102030));

        // Only this family is offered, open and query hand out the memory device for this one
        // path, and waits are capped at 5 ms to keep the test quick.
        var backend = new HidLightingBackend(new IHidLightingFamily[] { PluginDeviceLighting.Instance },
            open: p => p == GloriousPath ? device : null, containerOf: _ => Guid.Empty, ticks: null,
            setFeatureOnce: (_, _, _) => false, writeOutputOnce: (_, _, _) => false,
            wait: ms => Thread.Sleep(Math.Min(ms, 5)), idleTickMs: 10, query: p => p == GloriousPath ? device : null);
        // The lighting report: mode 2/8 with the colour at byte 12.
        var painted = Report(65, (3, 2), (4, 8), (5, 2), (7, 1), (8, 0xFF), (9, 4), (11, 9), (12, 0x10), (13, 0x20), (14, 0x30));
        try
        {
            backend.Start();
            // The rescan with this one collection is what lets the family find and take the
            // device.
            backend.Rescan(new[] { Glorious() });
            Assert.True(WaitFor(() => device.Frames().Any(f => f.Feature && f.Bytes.SequenceEqual(painted))), "painted");
            Assert.True(WaitFor(() => backend.Snapshot.Units.Any(u => u.VendorId == 0x258A && u.ProductId == 0x2024)), "listed");
        }
        finally { backend.Stop(); }

        // The wireless mouse goes back to its own profile: three feature reports, the last ending direct mode.
        var last = Report(65, (3, 2), (4, 2), (5, 2), (6, 2), (7, 0), (8, 0xFF));
        // Only the final frame is compared, so the earlier paint frames do not affect the check.
        Assert.True(WaitFor(() => device.Frames().Length > 0 && device.Frames()[^1].Bytes.SequenceEqual(last)), "handed back");
        PeripheralOutputs.ResetForTest();
    }

    [Fact]
    public void Match_WantsTheRowsInterface()
    {
        // The vendor and product match in both calls; only the interface number differs.
        Assert.Null(PluginDeviceLighting.Instance.Match(Glorious(interfaceNumber: 0)));
        Assert.Equal("Glorious Model O Wireless", PluginDeviceLighting.Instance.Match(Glorious())!.Name);
    }

    private const string PicoPath = @"\\?\hid#vid_16d0&pid_1123&mi_02#7&3c4d5e6f&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";

    /// <summary>
    /// Matches a collection that has 65-byte output reports and no feature length, then begins a
    /// session with a no-op log callback.
    /// </summary>
    private static (HidLightingModel Model, HidLightingSession Session, MemoryChannel Device) Pico()
    {
        var collection = new HidCollectionInfo
        {
            Path = PicoPath, VendorId = 0x16D0, ProductId = 0x1123, UsagePage = 0xFF00, Usage = 1,
            InterfaceNumber = 2, OutputReportLength = 65,
        };
        var model = PluginDeviceLighting.Instance.Match(collection)!;
        var device = new MemoryChannel { Path = PicoPath, OutputReportLength = 65 };
        return (model, model.Begin!(device, _ => { })!, device);
    }

    [Fact]
    public void StripRow_UnsizedStripsShowTheirZoneColourOnTheDefaultLength()
    {
        var (model, session, device) = Pico();
        Assert.Equal(2, model.Map!.Strips.Count);
        // Two lights for two strips, so Paint takes exactly two colours: red for strip 1 and blue
        // for strip 2.
        Assert.Equal(2, model.Map.Lights.Count); // one zone light per strip until sized

        Assert.Equal(HidLightingPaint.Sent, session.Paint(device, _ => { }, model.Map.Lights, new[] { 0xFF0000, 0x0000FF }));

        // The start report, then 90 leds a strip in reports of 20: five reports each.
        var frames = device.Frames().Select(f => f.Bytes).ToArray();
        Assert.Equal(new byte[] { 0, 0, 1 }, frames[0][..3]);
        // Byte 4 of each strip report names the strip it paints.
        var strip1 = frames.Skip(1).Where(f => f[4] == 1).ToArray();
        var strip2 = frames.Skip(1).Where(f => f[4] == 2).ToArray();
        // At the default length of 90 leds and 20 leds a report, each strip takes 5 reports.
        Assert.Equal(5, strip1.Length);
        Assert.Equal(5, strip2.Length);
        // Leds begin at byte 5 with three bytes each, so the ten leds fill bytes 5 to 34.
        Assert.Equal(new byte[] { 0xFF, 0, 0, 0xFF, 0, 0 }, strip1[4][5..11]); // the last report holds leds 80 to 89
        // Byte 35 onward stays zero because this report holds no led past the tenth.
        Assert.Equal(new byte[] { 0, 0, 0, }, strip1[4][35..38]);
        Assert.Equal(new byte[] { 0, 0, 0xFF }, strip2[0][5..8]);
    }

    [Fact]
    public void StripRow_SizedStripsPaintEachLed_AndTheStartGoesOutOnce()
    {
        var (model, session, device) = Pico();
        // 600 is above the strip's limit, yet SizeStrips still returns true after clamping it.
        Assert.True(session.SizeStrips(device, _ => { }, new[] { 3, 600 }));
        var map = session.Map!;
        Assert.Equal(new[] { 3, 512 }, map.Strips.Select(s => s.Leds)); // clamped to the strip's most
        // Zone 1 lights get 0x010203 times their index plus one, giving 01 02 03, then 02 04 06,
        // then 03 06 09; zone 2 lights all get 0x0A0B0C.
        var colors = map.Lights.Select((l, i) => l.Zone == 1 ? 0x010203 * (i + 1) : 0x0A0B0C).ToArray();

        Assert.Equal(HidLightingPaint.Sent, session.Paint(device, _ => { }, map.Lights, colors));
        // The second paint checks that the start report is not sent again.
        Assert.Equal(HidLightingPaint.Sent, session.Paint(device, _ => { }, map.Lights, colors));

        var frames = device.Frames().Select(f => f.Bytes).ToArray();
        // The start report has 0 at byte 1 and 1 at byte 2, while strip reports carry 1 at byte 1.
        Assert.Single(frames, f => f[1] == 0 && f[2] == 1); // the start report
        var strip1 = frames.First(f => f[4] == 1 && f[1] == 1);
        // Byte 3 holds the number of reports the strip is split into.
        Assert.Equal(1, strip1[3]); // one report for three leds
        // The three sized leds fill bytes 5 to 13, and the zero at byte 14 shows that no fourth
        // led follows.
        Assert.Equal(new byte[] { 1, 2, 3, 2, 4, 6, 3, 6, 9, 0 }, strip1[5..15]);
        // 512 leds at 20 a report is 25.6, rounded up to 26.
        Assert.Equal(26, frames.First(f => f[4] == 2)[3]); // 512 leds in 26 reports
    }

    [Fact]
    public void Session_OwesNothingBeforeItStarts_AndAFailedStartFailsThePaint()
    {
        var model = PluginDeviceLighting.Instance.Match(Glorious())!;
        // With FailAfter at 0, the session's very first write fails.
        var device = new MemoryChannel { Path = GloriousPath, FeatureReportLength = 65, FailAfter = 0 };
        var session = model.Begin!(device, _ => { })!;

        // A session that never started has no crash frames, and its hand-back succeeds without
        // writing anything.
        Assert.Empty(session.CrashFrames);
        Assert.True(session.HandBack(device, _ => { }));
        Assert.Empty(device.Frames());

        // The paint reports Failed because the start write failed.
        Assert.Equal(HidLightingPaint.Failed, session.Paint(device, _ => { }, model.Map!.Lights, new[] { 0x112233 }));
        // Once it tried to take the device, its hand-back is owed.
        Assert.Equal(3, session.CrashFrames.Length);
        // Feature confirms this session writes feature reports for this collection.
        Assert.True(session.Feature);
    }
}
