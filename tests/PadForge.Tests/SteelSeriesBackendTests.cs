/*
 * Drives the direct-lighting backend against MemorySteelSeries, a channel that logs every write
 * and read and queues canned answers, and checks which frames the backend sends and in what order.
 * Each test registers its own family rows through FamiliesForTest, links a device row to the unit
 * through PeripheralOutputs, starts the backend and rescans one collection. The backend writes
 * from its own thread, so the tests poll the log until the expected frames appear. Reset clears
 * the static output, light-map and learned-key stores before each test and again in its finally
 * block, so no link or colour carries over from one test to the next.
 */
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;

namespace PadForge.Tests;

/// <summary>
/// The SteelSeries direct backend over an in-memory unit. The family row is the test's own: its
/// frames are marked by a command byte (0x10 claim, 0x20 colour, 0x30 hand-back) so the test can
/// follow them, and stand for no real product's bytes.
/// </summary>
[Collection("PeripheralOutputs")]
public sealed class SteelSeriesBackendTests
{
    /// <summary>
    /// Product id that the family rows are registered under and that Collection reports by default;
    /// the Apex test swaps in its own id with a record copy.
    /// </summary>
    private const ushort Rival100 = 0x1702;
    /// <summary>
    /// Each command byte sits at index 1 of its frame, which is the byte Log and Written read, so a
    /// log entry such as "output 10" names the claim.
    /// </summary>
    private const byte ClaimCommand = 0x10, ColourCommand = 0x20, HandBackCommand = 0x30;

    /// <summary>A SteelSeries unit in memory: every write kept with its kind, answers queued as input reports.</summary>
    private sealed class MemorySteelSeries : IHidReportChannel
    {
        /// <summary>
        /// Every write and read in arrival order, guarded by its own lock because the backend
        /// writes from its thread while the test reads the log from another.
        /// </summary>
        private readonly List<(string Kind, byte[] Report)> _log = new();
        /// <summary>
        /// Answers waiting to be read: ReadInput hands them out first in, first out and returns 0
        /// once the queue is empty.
        /// </summary>
        private readonly Queue<byte[]> _input = new();

        /// <summary>What the unit answers a frame with; null answers nothing.</summary>
        public Func<byte[], byte[]?> Answer { get; init; } = _ => null;

        /// <summary>Whether an output write goes through.</summary>
        public Func<byte[], bool> Accepts { get; set; } = _ => true;

        /// <summary>
        /// Set by Dispose on the backend's side and polled from the test thread, hence volatile.
        /// </summary>
        public volatile bool Disposed;

        public string Path => "steelseries";
        public bool FeatureOnly => false;
        public int InputReportLength { get; init; }
        public int OutputReportLength => 65;
        public int FeatureReportLength => 65;

        /// <summary>
        /// Both kinds of write go through Take, so a refused feature write is logged as "refused
        /// feature" and returns false to the backend.
        /// </summary>
        public bool SetFeature(byte[] report) => Take("feature", report, Accepts(report));
        public bool GetFeature(byte reportId, byte[] buffer) => false;
        public bool WriteOutput(byte[] report, int timeoutMs = 1000) => Take("output", report, Accepts(report));

        /// <summary>
        /// Logs a copy of the report, so a caller that reuses its buffer cannot change the log
        /// afterwards; only an accepted write queues an answer, so a refused frame is never
        /// answered.
        /// </summary>
        private bool Take(string kind, byte[] report, bool ok)
        {
            lock (_log)
            {
                _log.Add((ok ? kind : "refused " + kind, (byte[])report.Clone()));
                if (ok && Answer(report) is { } answer) _input.Enqueue(answer);
            }
            return ok;
        }

        /// <summary>
        /// Copies the next queued answer to the start of the buffer and logs it as "read" under the
        /// answer's own byte 1, so an echoed claim shows as "read 10".
        /// </summary>
        public int ReadInput(byte[] buffer, int timeoutMs)
        {
            lock (_log)
            {
                if (!_input.TryDequeue(out var answer)) return 0;
                answer.CopyTo(buffer, 0);
                _log.Add(("read", answer));
                return answer.Length;
            }
        }

        public void Dispose() => Disposed = true;

        /// <summary>Each write or read as its kind and command byte, e.g. "output 10".</summary>
        public string[] Log() { lock (_log) return _log.Select(e => $"{e.Kind} {e.Report[1]:X2}").ToArray(); }

        /// <summary>
        /// Only accepted writes count here: reads and refused writes are left out, so an empty
        /// Written(HandBackCommand) means no hand-back went through.
        /// </summary>
        public byte[][] Written(byte command) { lock (_log) return _log.Where(e => e.Kind is "output" or "feature" && e.Report[1] == command).Select(e => e.Report).ToArray(); }
    }

    /// <summary>
    /// Builds a 65-byte frame in which byte 0 stays zero, the command sits at index 1 and the data
    /// starts at index 2, so the colour channels of a OneColor frame land at [2..5].
    /// </summary>
    private static SteelSeriesFrame Frame(SteelSeriesReport report, byte command, params byte[] data)
    {
        var buffer = new byte[65];
        buffer[1] = command;
        data.CopyTo(buffer, 2);
        return new SteelSeriesFrame(report, buffer);
    }

    /// <summary>A mouse family on interface 0 of the vendor page: claim and hand-back on output reports, colours on features.</summary>
    private static SteelSeriesFamilyInfo Family(bool echoes = false) => new()
    {
        Family = SteelSeriesFamily.Mouse,
        Interface = 0,
        Report = SteelSeriesReport.Output,
        AltReport = SteelSeriesReport.Feature,
        GapMs = 0,
        RepaintMs = 0,
        HoldMs = 0,
        ReassertMs = 0,
        Echoes = echoes,
        Claim = _ => new[] { Frame(SteelSeriesReport.Output, ClaimCommand) },
        OneColor = (report, _, r, g, b) => new[] { Frame(report, ColourCommand, r, g, b) },
        HandBack = _ => new[] { Frame(SteelSeriesReport.Output, HandBackCommand) },
    };

    /// <summary>
    /// The defaults fit the Family() row, interface 0 on the vendor page, so TryPlan finds that row
    /// unless a test changes the vendor, the interface or the page.
    /// </summary>
    private static HidCollectionInfo Collection(ushort vendorId = SwitchDevice.SteelSeriesVid, int interfaceNumber = 0, ushort usagePage = 0xFFC0) => new()
    {
        Path = "steelseries", VendorId = vendorId, ProductId = Rival100, InterfaceNumber = interfaceNumber,
        UsagePage = usagePage, Usage = 1, InputReportLength = 65, OutputReportLength = 65, FeatureReportLength = 65,
    };

    /// <summary>Links a device row to the unit and gives it a colour.</summary>
    private static void Light(int rgb)
    {
        // A fresh row on each call, and SetLinks replaces the whole table, so only this row is
        // linked to the unit's path.
        var row = Guid.NewGuid();
        PeripheralOutputs.SetLinks(new LinkTable(new[]
        {
            new DeviceLinks { Device = row, Lighting = new[] { new OutputPath(OutputFamily.SteelSeriesUnit, "steelseries") } },
        }));
        PeripheralOutputs.SetLight(row, new PeripheralOutputs.RowLight(rgb));
    }

    private static void Reset()
    {
        PeripheralOutputs.ResetForTest();
        PeripheralLightMaps.ResetForTest();
        LearnedKeyMaps.ResetForTest();
    }

    [Fact]
    public void SteelSeries_IsPlanned_Claimed_Coloured_AndHandedBack()
    {
        Reset();
        var device = new MemorySteelSeries();
        using var families = SteelSeriesDirectProtocol.FamiliesForTest((Rival100, Family()));
        // The third argument is null here; the sleep test passes a clock in that place so it can
        // step time itself.
        var backend = new SteelSeriesDirectBackend(_ => device, _ => Guid.Empty, null, (_, _, _) => false, 10, 10);
        // The pass that paints a new unit lists it only after its writes: the listing is waited on by its event.
        using var listed = new ManualResetEventSlim();
        backend.SnapshotChanged += listed.Set;
        try
        {
            Light(0x123456);
            backend.Start();
            backend.Rescan(new[] { Collection() });

            // The test waits first for the colour frame and then for the listing event, and only
            // then compares the log in full, so the comparison sees the whole pass.
            Assert.True(TouchSenseTests.WaitFor(() => device.Written(ColourCommand).Length > 0), "colour frame");
            Assert.True(listed.Wait(5000), "unit listed");
            // The claim goes first on the family's report; the colour on the plan's, with its channels in order.
            Assert.Equal(new[] { "output 10", "feature 20" }, device.Log());
            // Worked trace: 0x123456 splits into red 0x12, green 0x34 and blue 0x56, which Frame
            // places at indices 2, 3 and 4.
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56 }, device.Written(ColourCommand)[0][2..5]);
            var unit = Assert.Single(backend.Snapshot.Units);
            Assert.Equal("SteelSeries Rival 100", unit.Name);
            Assert.Equal((SwitchDevice.SteelSeriesVid, Rival100), (unit.VendorId, unit.ProductId));

            // Unlinked, the unit gets its lighting back and the channel closes.
            PeripheralOutputs.SetLinks(new LinkTable(Array.Empty<DeviceLinks>()));
            // The log is checked right after Disposed is seen, so the hand-back must be written
            // before the channel closes.
            Assert.True(TouchSenseTests.WaitFor(() => device.Disposed), "channel closed");
            Assert.Equal(new[] { "output 10", "feature 20", "output 30" }, device.Log());
        }
        finally { backend.Stop(); Reset(); }
    }

    [Fact]
    public void Plan_NeedsTheVendorInterfaceAndPage_OfARow_AndTakesTheFirstRowThatFits()
    {
        // Three rows under the same product id, tried in this order; vendorPage leaves UsagePage
        // unset, anyPage sets it to null, and the last two cases show that only the null one
        // accepts a page other than the vendor page.
        var first = Family();
        var vendorPage = new SteelSeriesFamilyInfo
        {
            Family = SteelSeriesFamily.Mouse, Interface = 3, Report = SteelSeriesReport.Output,
            GapMs = 0, RepaintMs = 0, HoldMs = 0, ReassertMs = 0,
        };
        var anyPage = new SteelSeriesFamilyInfo
        {
            Family = SteelSeriesFamily.ApexKeyboard, Interface = 3, UsagePage = null, Report = SteelSeriesReport.Output,
            GapMs = 0, RepaintMs = 0, HoldMs = 0, ReassertMs = 0,
        };
        using var families = SteelSeriesDirectProtocol.FamiliesForTest((Rival100, first), (Rival100, vendorPage), (Rival100, anyPage));

        // Interface 0 on the vendor page fits only the first row, since both other rows ask for
        // interface 3.
        Assert.True(SteelSeriesDirectProtocol.TryPlan(Collection(), out var plan));
        Assert.Same(first, plan.Info);
        Assert.Equal(SteelSeriesReport.Feature, plan.ColorReport); // the alternative report carries the colours

        // Interface 3 on the vendor page fits both later rows; vendorPage comes first and wins,
        // and because it has no AltReport its colours stay on the output report.
        Assert.True(SteelSeriesDirectProtocol.TryPlan(Collection(interfaceNumber: 3), out plan));
        Assert.Same(vendorPage, plan.Info);
        Assert.Equal(SteelSeriesReport.Output, plan.ColorReport);

        // Off the vendor page only the row that checks no page fits.
        Assert.True(SteelSeriesDirectProtocol.TryPlan(Collection(interfaceNumber: 3, usagePage: 0x0001), out plan));
        Assert.Same(anyPage, plan.Info);

        // No row names interface 1, and the same collection under another vendor id is refused
        // too, so the vendor id is part of the fit.
        Assert.False(SteelSeriesDirectProtocol.TryPlan(Collection(interfaceNumber: 1), out _));
        Assert.False(SteelSeriesDirectProtocol.TryPlan(Collection(vendorId: 0x1532), out _));
    }

    [Fact]
    public void EchoingUnit_GetsEachFrameAfterTheLastOneIsEchoed_AndNoHandBackOnceItSaysItIsOff()
    {
        Reset();
        // The claim is echoed under its command byte; the colour is answered 40 ff, the unit is off.
        var device = new MemorySteelSeries
        {
            InputReportLength = 65,
            Answer = frame => frame[1] == ClaimCommand
                ? new byte[] { 0, ClaimCommand }
                : new byte[] { 0, SteelSeriesDirectBackend.MouseOffReply, SteelSeriesDirectBackend.MouseOffFlag },
        };
        // With echoes on, the backend reads an answer after each frame before it sends the next,
        // which the "read 10" between the claim and the colour in the log shows.
        using var families = SteelSeriesDirectProtocol.FamiliesForTest((Rival100, Family(echoes: true)));
        var backend = new SteelSeriesDirectBackend(_ => device, _ => Guid.Empty, null, (_, _, _) => false, 10, 10);
        try
        {
            Light(0xFF0000);
            backend.Start();
            backend.Rescan(new[] { Collection() });

            // Waits until the off reply has been read, then compares only the first four entries,
            // so any later entries are not checked.
            Assert.True(TouchSenseTests.WaitFor(() => device.Log().Contains("read 40")), "the unit said it is off");
            Assert.Equal(new[] { "output 10", "read 10", "feature 20", "read 40" }, device.Log()[..4]);

            PeripheralOutputs.SetLinks(new LinkTable(Array.Empty<DeviceLinks>()));
            Assert.True(TouchSenseTests.WaitFor(() => device.Disposed), "channel closed");
            // The colour was answered with the off reply, so the unlink closes the channel without
            // sending any hand-back frame.
            Assert.Empty(device.Written(HandBackCommand));
        }
        finally { backend.Stop(); Reset(); }
    }

    [Fact]
    public void UnitThatFailsAWrite_IsListedAsleep_AndTakesItsOwedHandBackWhenItOpensAgain()
    {
        Reset();
        // Accepts the claim but refuses every colour frame, so the first paint fails.
        var first = new MemorySteelSeries { Accepts = frame => frame[1] != ColourCommand };
        var second = new MemorySteelSeries();
        // Counts opens: the first open gets the refusing channel, and every later open gets the
        // accepting second one.
        var opened = 0;
        // The backend's clock, stepped by the test through Interlocked so the backend thread
        // always reads a whole value.
        long now = 1_000;
        using var families = SteelSeriesDirectProtocol.FamiliesForTest((Rival100, Family()));
        var backend = new SteelSeriesDirectBackend(_ => Interlocked.Increment(ref opened) == 1 ? first : second,
            _ => Guid.Empty, () => Interlocked.Read(ref now), (_, _, _) => false, 10, 10);
        try
        {
            Light(0x00FF00);
            backend.Start();
            backend.Rescan(new[] { Collection() });

            Assert.True(TouchSenseTests.WaitFor(() => backend.Snapshot.Units.Any(u => u.Asleep)), "listed asleep");
            // By the time the unit is listed asleep, the failed channel has already been closed.
            Assert.True(first.Disposed);
            Assert.Equal(new[] { "output 10", "refused feature 20" }, first.Log());

            // Past the retry the unit opens again and first takes the hand-back it is owed.
            PeripheralOutputs.SetLinks(new LinkTable(Array.Empty<DeviceLinks>()));
            // The clock has not moved since the failure, so adding RetryMs puts it exactly one
            // retry period past that failure.
            Interlocked.Add(ref now, SteelSeriesDirectBackend.RetryMs);
            backend.Wake();
            Assert.True(TouchSenseTests.WaitFor(() => backend.Snapshot.Units.Any(u => !u.Asleep)), "awake again");
            // The link is already gone, so the reopened unit is not claimed or coloured again; its
            // only frame is the hand-back still owed from the first open.
            Assert.Equal(new[] { "output 30" }, second.Log());
        }
        finally { backend.Stop(); Reset(); }
    }
    [Fact]
    public void ApexKeyboard_NamesItsSku_AndIsPaintedKeyByKeyOnItsLayout()
    {
        Reset();
        const ushort apexProTklGen3 = 0x1642; // asks its region
        // Region config 0x0A: the German board.
        var device = new MemorySteelSeries
        {
            InputReportLength = 65,
            Answer = frame => frame[1] == 0xF5 ? new byte[] { 0, 0xF5, 0x00, 0x0A } : null,
        };
        var keyboard = new SteelSeriesFamilyInfo
        {
            Family = SteelSeriesFamily.ApexKeyboard, Interface = 0, Report = SteelSeriesReport.Output,
            AltReport = SteelSeriesReport.Feature, GapMs = 0, RepaintMs = 0, HoldMs = 0, ReassertMs = 0, PerKey = true,
            Claim = _ => new[] { Frame(SteelSeriesReport.Output, ClaimCommand) },
            // The test's frame: the light count, then the A key's colour.
            Paint = (report, _, lights, colors, _) =>
            {
                // Finds the position of address 0x04 in the family's light list and reads the
                // colour at the same index, so the frame carries the colour the backend chose for
                // that key.
                var a = colors[lights.Select(l => l.Address).ToList().IndexOf(0x04)];
                // Splits the 24-bit colour into red, green and blue bytes by shifting 16 and 8;
                // for example, 0xFF0000 gives FF 00 00.
                return new[] { Frame(report, ColourCommand, (byte)lights.Count, (byte)(a >> 16), (byte)(a >> 8), (byte)a) };
            },
            HandBack = _ => new[] { Frame(SteelSeriesReport.Output, HandBackCommand) },
        };
        using var families = SteelSeriesDirectProtocol.FamiliesForTest((apexProTklGen3, keyboard));
        var backend = new SteelSeriesDirectBackend(_ => device, _ => Guid.Empty, null, (_, _, _) => false, 10, 10);
        try
        {
            var row = Guid.NewGuid();
            var path = new OutputPath(OutputFamily.SteelSeriesUnit, "steelseries");
            PeripheralOutputs.SetLinks(new LinkTable(new[] { new DeviceLinks { Device = row, Lighting = new[] { path } } }));
            // The row colour is green and the key frame overrides key 0x04 with red, so every
            // other light keeps the row colour.
            PeripheralOutputs.SetLight(row, new PeripheralOutputs.RowLight(0x00FF00,
                new KeyFrame(new Dictionary<ushort, int> { [0x04] = 0xFF0000 }, null, null, null)));
            backend.Start();
            backend.Rescan(new[] { Collection() with { ProductId = apexProTklGen3 } });

            Assert.True(TouchSenseTests.WaitFor(() => device.Written(ColourCommand).Length > 0), "colour frame");
            // The region query and its answer come before the claim, and the per-key frame comes
            // only after the claim.
            Assert.Equal(new[] { "feature F5", "read F5", "output 10", "feature 20" }, device.Log());
            var map = PeripheralLightMaps.For(path);
            Assert.NotNull(map);
            Assert.Equal("OpenRGB SteelSeriesApexRegions.h, SKU 64742", map!.Source);
            var colour = device.Written(ColourCommand)[0];
            // The frame's first data byte must equal the number of lights in the map stored for
            // this path, which shows the paint used that map's layout.
            Assert.Equal(map.Lights.Count, colour[2]);
            Assert.Equal(new byte[] { 0xFF, 0, 0 }, colour[3..6]); // the A key red over the green board
        }
        finally { backend.Stop(); Reset(); }
    }
}
