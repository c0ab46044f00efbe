/*
 * Tests how LampArray attribute and lamp reports become a light map, and how lamp colours become
 * multi-update or range reports, first through LampArrayProtocol directly and then through a
 * running LampArrayBackend. MemoryLampArray keeps a copy of every feature write. Feature report 1
 * answers with the attributes, and report 3 answers with the lamps in order, starting at the id
 * named by the last report-2 write. The backend test resets the shared statics and links a device
 * row to the lamp path. It then waits for a report-5 write, checks the map and the frames, stops
 * the backend and waits for the hand-back. Attributes and Lamp build reports byte by byte at fixed
 * little-endian offsets.
 */
using System.Buffers.Binary;
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;

namespace PadForge.Tests;

/// <summary>
/// The LampArray protocol (HID page 0x59): the attributes and lamp reports read into a light
/// map, and a frame sent as a multi-update.
/// </summary>
[Collection("PeripheralOutputs")]
public sealed class LampArrayTests
{
    /// <summary>A LampArray device in memory: attributes, lamps answered in turn from the last request, every write kept.</summary>
    internal sealed class MemoryLampArray : IHidReportChannel
    {
        /// <summary>
        /// Lamp description reports indexed by lamp id; GetFeature for report 3 hands them out one
        /// after another.
        /// </summary>
        public readonly byte[][] Lamps;
        public readonly byte[] AttributesReport;
        /// <summary>
        /// Index of the next lamp report to answer; a report-2 write sets it, each report-3 read
        /// advances it, and reads past the last lamp fail.
        /// </summary>
        private int _next;
        /// <summary>
        /// Every feature write in order, locked because the backend writes from its own thread
        /// while the test reads through Frames.
        /// </summary>
        public readonly List<byte[]> Written = new();

        public MemoryLampArray(byte[] attributes, byte[][] lamps) { AttributesReport = attributes; Lamps = lamps; }

        public string Path => "lamp";
        public bool FeatureOnly => false;
        public int InputReportLength => 0;
        public int OutputReportLength => 0;
        public int FeatureReportLength => 64;

        public bool SetFeature(byte[] report)
        {
            // The report is cloned so that later reuse of the caller's buffer cannot change what
            // was recorded.
            lock (Written) Written.Add((byte[])report.Clone());
            // Bytes 1 and 2 hold a 16-bit little-endian lamp id, so the write [2, 1, 0] sets _next
            // to 1 and the next report-3 read returns Lamps[1].
            if (report[0] == 2) _next = report[1] | report[2] << 8; // a lamp attributes request
            return true;
        }

        public bool GetFeature(byte reportId, byte[] buffer)
        {
            // Cleared first so that a shorter answer leaves zeros behind it rather than bytes from
            // an earlier read.
            Array.Clear(buffer);
            // Any report id other than 1 or 3, or a lamp read after the list is used up, gives
            // null and so a failed read.
            var answer = reportId switch { 1 => AttributesReport, 3 => _next < Lamps.Length ? Lamps[_next++] : null, _ => null };
            if (answer == null) return false;
            answer.CopyTo(buffer, 0);
            return true;
        }

        /// <summary>
        /// The device has no input or output reports, matching the zero lengths above: writes fail
        /// and reads return nothing.
        /// </summary>
        public bool WriteOutput(byte[] report, int timeoutMs = 1000) => false;
        public int ReadInput(byte[] buffer, int timeoutMs) => 0;
        public void Dispose() { }
        /// <summary>
        /// Returns a snapshot taken under the lock, so the test can scan it while the backend keeps
        /// writing.
        /// </summary>
        public byte[][] Frames() { lock (Written) return Written.ToArray(); }
    }

    /// <summary>What hid.dll would say of the device: its report ids, eight multi-update slots.</summary>
    internal sealed class Descriptors : ILampArrayDescriptors
    {
        /// <summary>
        /// The ids match what MemoryLampArray answers and what the test checks: 1 for attributes, 2
        /// for the lamp request, 3 for the lamp answer, 5 for the multi-update and 6 for the
        /// autonomous-mode write, with eight multi-update slots; rejection stays null.
        /// </summary>
        public LampArrayLayout? Read(string path, out string? rejection)
        {
            rejection = null;
            return new LampArrayLayout(1, 2, 3, 4, 6, true, 64)
            {
                MultiUpdateSlots = 8, MultiId = 5, InputBindingBits = 8, DescribesLamps = true,
            };
        }

        /// <summary>
        /// Always agrees, so the backend's attribute cross-check never turns the device away.
        /// </summary>
        public bool? AttributesAgree(string path, LampArrayLayout layout, byte[] report, LampArrayAttributes parsed) => true;
        public string? ProductName(string path) => "Test lamps";
    }

    private static bool WaitFor(Func<bool> done, int ms = 5000) => TouchSenseTests.WaitFor(done, ms);

    [Fact]
    public void Backend_ReadsTheLamps_PaintsALinkedKeyboardWithAMultiUpdate_AndHandsItBack()
    {
        // The statics are shared with other tests; the collection keeps those tests from running
        // in parallel, and each one resets the state it uses.
        PeripheralOutputs.ResetForTest();
        PeripheralLightMaps.ResetForTest();
        LearnedKeyMaps.ResetForTest();
        // Three lamps: usage 0x04 (A), usage 0x16 (S) and an unbound branding lamp.
        var device = new MemoryLampArray(Attributes(3, 1_000, LampArrayProtocol.KindKeyboard), new[]
        {
            Lamp(0, 1000, LampArrayProtocol.PurposeControl, 0x04),
            Lamp(1, 2000, LampArrayProtocol.PurposeControl, 0x16),
            Lamp(2, 3000, LampArrayProtocol.PurposeBranding, 0),
        });
        var path = new OutputPath(OutputFamily.LampArrayUnit, "lamp");
        var row = Guid.NewGuid();
        // Links the row's lighting to the lamp path, so the light set on the row below reaches
        // this device.
        PeripheralOutputs.SetLinks(new LinkTable(new[] { new DeviceLinks { Device = row, Lighting = new[] { path } } }));
        // The row's base colour is green, and its key frame paints usage 0x04 red.
        PeripheralOutputs.SetLight(row, new PeripheralOutputs.RowLight(0x00FF00,
            new KeyFrame(new Dictionary<ushort, int> { [0x04] = 0xFF0000 }, null, null, null)));

        // Both opens return the same memory device; Pause is capped at 5 ms so the backend's waits
        // stay short under test.
        var backend = new LampArrayBackend(new LampArrayBackend.Seams
        {
            Descriptors = new Descriptors(), OpenQuery = _ => device, OpenClaim = _ => device,
            ContainerOf = _ => Guid.Empty, WindowsLit = _ => false, SetFeatureOnce = (_, _, _) => false,
            Pause = ms => Thread.Sleep(Math.Min(ms, 5)), IdleTickMs = 10,
        });
        try
        {
            backend.Start();
            // Usage page 0x59, usage 1 is the LampArray collection the backend looks for.
            backend.Rescan(new[] { new HidCollectionInfo { Path = "lamp", VendorId = 0x1234, ProductId = 0x5678, UsagePage = 0x59, Usage = 0x01 } });

            // A report-5 write can only come after the lamps were read and painted, so this wait
            // covers the whole start-up.
            Assert.True(WaitFor(() => device.Frames().Any(f => f[0] == 5)), "multi-update");
            var map = PeripheralLightMaps.For(path);
            Assert.NotNull(map);
            // The two control lamps become keys and the branding lamp becomes a logo.
            Assert.Equal(new[] { LightKind.Key, LightKind.Key, LightKind.Logo }, map!.Lights.Select(l => l.Kind));
            Assert.Equal(new byte[] { 6, 0 }, device.Frames().First(f => f[0] == 6)); // taken from autonomous mode first

            // The A key red, the rest the row's green: three lamps in one report.
            var multi = device.Frames().First(f => f[0] == 5);
            // Byte 1 is the number of lamps the report carries.
            Assert.Equal(3, multi[1]);
            // The lamp ids 0, 1 and 2 as 16-bit little-endian values.
            Assert.Equal(new byte[] { 0, 0, 1, 0, 2, 0 }, multi[3..9]);
            // With eight slots the ids fill bytes 3 to 18, so the red plane (one byte per slot)
            // starts at 19; only lamp 0, the A key, has red.
            Assert.Equal(new byte[] { 0xFF, 0, 0 }, multi[19..22]);      // red
            // The green plane starts eight bytes later at 27: lamp 0 has none, and lamps 1 and 2
            // take the row's green.
            Assert.Equal(new byte[] { 0, 0xFF, 0xFF }, multi[27..30]);   // green
        }
        finally { backend.Stop(); }

        // The check is on the last frame, so nothing may be written after the device is handed
        // back with report 6 value 1.
        Assert.True(WaitFor(() => device.Frames()[^1].SequenceEqual(new byte[] { 6, 1 })), "back to autonomous");
        // Reset again so that later tests in the collection start clean.
        PeripheralOutputs.ResetForTest();
        PeripheralLightMaps.ResetForTest();
    }

    /// <summary>
    /// Lays out report 1: the lamp count as u16 at 1, width, height and depth as u32 at 3, 7 and 11
    /// (micrometres, per WidthUm), the minimum update interval at 15 and the kind at 19.
    /// </summary>
    internal static byte[] Attributes(int lamps, uint minUpdateUs, uint kind)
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

    /// <summary>
    /// Lays out report 3: the lamp id as u16 at 1, x at 3, the purposes at 15, levels at 23 to 26,
    /// the programmable flag at 27 and the key binding at 28; y and z stay zero.
    /// </summary>
    internal static byte[] Lamp(int id, uint x, uint purposes, byte binding)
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
        // The interval passed in (8000 µs) comes back as MinUpdateIntervalUs.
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
        // The lamp purposes pick the kind of each light: control becomes Key, branding Logo and
        // accent Edge.
        var map = LampArrayProtocol.LightMapOf(lamps, (int)attributes.Kind);
        Assert.Equal(new[] { LightKind.Key, LightKind.Logo, LightKind.Edge }, map.Lights.Select(l => l.Kind));
        Assert.Equal((ushort)0x04, map.Lights[0].Usage);
        Assert.Equal(LightKeySource.Device, map.Lights[0].KeySource);
        // The light's X is the lamp's x as written, 2000.
        Assert.Equal(2000f, map.Lights[1].X);

        // Four slots for three lamps leaves one slot empty, so a single multi-update carries them
        // all.
        var unit = new LampArrayUnit("lamp", 0x1234, 0x5678)
        {
            LampCount = 3, RangeId = 4, MultiId = 5, MultiUpdateSlots = 4,
            LampLevels = lamps.Select(l => l.Levels).ToArray(),
        };
        // Three different colours; the next test shows that one shared colour gives a range update
        // instead.
        var sent = LampArrayProtocol.LampReports(unit, new[] { 0xFF0000, 0x00FF00, 0x0000FF }, new[] { 0, 1, 2 });

        var multi = Assert.Single(sent);
        Assert.Equal(3, multi.Lamps);
        // The colours are planar, one byte per slot in each plane. Red, green and blue on lamps 0,
        // 1 and 2 therefore read FF 0 0 0, 0 FF 0 0 and 0 0 FF 0, and the empty fourth slot is
        // zero in every plane.
        Assert.Equal(new byte[]
        {
            5, 3, 0,                      // report, lamps carried, not yet complete
            0, 0, 1, 0, 2, 0, 0, 0,       // lamp ids, one slot empty
            0xFF, 0, 0, 0,                // red
            0, 0xFF, 0, 0,                // green
            0, 0, 0xFF, 0,                // blue
            1, 1, 1, 0,                   // intensity
        }, multi.Frame);

        // The frame is built with byte 2 clear; MarkComplete sets the completion flag in that same
        // array.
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

        // All three lamps share one colour, so they go out as one range.
        var sent = LampArrayProtocol.LampReports(unit, new[] { 0x102030, 0x102030, 0x102030 }, new[] { 0, 1, 2 });

        var range = Assert.Single(sent);
        // Report 4, a zero flag byte, first id 0 and last id 2 as u16, the colour 10 20 30 and
        // intensity 1.
        Assert.Equal(new byte[] { 4, 0, 0, 0, 2, 0, 0x10, 0x20, 0x30, 1 }, range.Frame);
    }

    [Fact]
    public void Attributes_ShorterThanTheReport_AreRefused()
    {
        // One byte short of AttributesLength is refused outright.
        Assert.False(LampArrayProtocol.TryParseAttributes(new byte[LampArrayProtocol.AttributesLength - 1], out _));
    }
}
