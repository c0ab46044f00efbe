/*
 * Runs RazerDirectBackend over MemoryRazer, an in-memory device that records every feature write
 * and answers each read from the last write. StartOn first resets the shared PeripheralOutputs and
 * LearnedKeyMaps state. It then links a new row to the device's path and lights the row orange.
 * Next it starts the backend with injected open, wait, guard and slot functions, and passes in the
 * device's collection through Rescan. Tests then poll the recorded frames or the backend's
 * counters with WaitFor instead of checking right after Rescan. Each test ends by stopping the
 * backend and resetting PeripheralOutputs, so the next test starts clean.
 */
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;

namespace PadForge.Tests;

/// <summary>The Razer direct backend over an in-memory Razer mouse.</summary>
[Collection("PeripheralOutputs")]
public sealed class RazerDirectBackendTests
{
    /// <summary>A Razer device in memory: each feature write is answered with its own report marked done.</summary>
    internal sealed class MemoryRazer : IHidReportChannel
    {
        /// <summary>
        /// _written holds every report set, in order, while _last holds only the most recent one,
        /// which GetFeature echoes. Both store clones, so later changes to a caller's buffer don't
        /// reach them, and both are touched only under the lock on _written.
        /// </summary>
        private readonly List<byte[]> _written = new();
        private byte[]? _last;

        public string Path { get; init; } = "";
        public bool FeatureOnly => true;
        public int InputReportLength => 0;
        public int OutputReportLength => 0;
        /// <summary>
        /// The default of 91 matches the FeatureReportLength that StartOn gives the collection; the
        /// ARGB test overrides it for its second interface.
        /// </summary>
        public int FeatureReportLength { get; init; } = 91;

        /// <summary>The brightness every read other than a stored-effect read answers.</summary>
        public byte Brightness { get; init; } = 0xFF;

        public bool SetFeature(byte[] report)
        {
            // Always returns true, so the backend never sees a failed write from this device.
            lock (_written) { _written.Add((byte[])report.Clone()); _last = (byte[])report.Clone(); }
            return true;
        }

        /// <summary>The effect the device holds of its own: static green on every led.</summary>
        public static readonly byte[] HeldEffect = { 0x01, 0x00, 0x00, 0x01, 0x00, 0xFF, 0x00 };

        /// <summary>
        /// A read before any write returns false. Otherwise the reply is the last request copied up
        /// to the shorter of the two lengths and marked StatusSuccess, with its argument bytes from
        /// the third on overwritten.
        /// </summary>
        public bool GetFeature(byte reportId, byte[] buffer)
        {
            lock (_written)
            {
                if (_last is null) return false;
                // Copying the request first gives the reply the request's command byte, so Check
                // doesn't treat it as the answer to some other request, which would be Early.
                _last.AsSpan(0, Math.Min(_last.Length, buffer.Length)).CopyTo(buffer);
                buffer[RazerDirectProtocol.StatusAt] = RazerDirectProtocol.StatusSuccess;
                // A stored-effect read (0x0F 0x82) answers the held effect, every other read the brightness.
                if (_last[RazerDirectProtocol.ClassAt] == 0x0F && _last[RazerDirectProtocol.CommandAt] == 0x82)
                    HeldEffect.CopyTo(buffer, RazerDirectProtocol.ArgumentsAt + 2);
                else
                    buffer[RazerDirectProtocol.ArgumentsAt + 2] = Brightness;
                return true;
            }
        }

        /// <summary>
        /// Only feature reports are used here; the output and input calls do nothing and report
        /// failure or zero bytes.
        /// </summary>
        public bool WriteOutput(byte[] report, int timeoutMs = 1000) => false;
        public int ReadInput(byte[] buffer, int timeoutMs) => 0;
        public void Dispose() { }
        /// <summary>
        /// Returns an array copied under the lock, so a test can scan it while writes keep
        /// arriving.
        /// </summary>
        public byte[][] Frames() { lock (_written) return _written.ToArray(); }
    }

    /// <summary>
    /// Grants every Take at once, so the backend is never kept waiting on the guard or refused by
    /// it.
    /// </summary>
    internal sealed class OpenGuard : IRazerGuard
    {
        public bool Take(int waitMs) => true;
        public void Release() { }
        public void Dispose() { }
    }

    /// <summary>
    /// Reuses TouchSenseTests' polling helper, with a default limit of 5000 ms.
    /// </summary>
    private static bool WaitFor(Func<bool> done, int ms = 5000) => TouchSenseTests.WaitFor(done, ms);

    /// <summary>Each test its own device instance, so no test finds another's hand-back record.</summary>
    private static string PathOf(string instance, ushort product = 0x0067, int mi = 0)
        => $@"\\?\hid#vid_1532&pid_{product:x4}&mi_{mi:d2}&col02#7&{instance}&0&0001#{{4d1e55b2-f16f-11cf-88cb-001111000030}}";

    /// <summary>
    /// Looked up once for the class. FrameOf builds every expected colour frame from this row of
    /// product 0x0067 with led 0, so tests on other products build their own frames.
    /// </summary>
    private static readonly RazerDirectRow NagaTrinity = RazerDirectTable.Find(0x0067)!;

    /// <summary>The colour frame the Naga Trinity (led 0, transaction 0x1F) gets for a colour.</summary>
    private static byte[] FrameOf(int rgb) => RazerDirectProtocol.Paint(NagaTrinity, 0x1F, new byte[] { 0 }, rgb)[0];

    /// <summary>A backend over one in-memory Naga Trinity whose row is linked and lit orange.</summary>
    private static RazerDirectBackend StartOn(MemoryRazer device, out Guid row, ushort product = 0x0067, int mi = 0)
    {
        string path = device.Path;
        // Both resets run first because PeripheralOutputs and LearnedKeyMaps hold shared state;
        // the class's collection attribute keeps tests that use them from running side by side.
        PeripheralOutputs.ResetForTest();
        LearnedKeyMaps.ResetForTest();
        var collection = new HidCollectionInfo
        {
            Path = path, VendorId = 0x1532, ProductId = product, UsagePage = 0x0001, Usage = 0x02,
            InterfaceNumber = mi, FeatureReportLength = 91,
        };
        // A new row guid for each start, passed back through row so a test can change that row's
        // light later.
        row = Guid.NewGuid();
        PeripheralOutputs.SetLinks(new LinkTable(new[]
        {
            new DeviceLinks { Device = row, Lighting = new[] { new OutputPath(OutputFamily.RazerUnit, path) } },
        }));
        // 0xFF8000 is the colour that every test waits to see, built through FrameOf or Paint.
        PeripheralOutputs.SetLight(row, new PeripheralOutputs.RowLight(0xFF8000));
        var container = Guid.NewGuid();
        // open returns this device only for its own path. The other arguments inject one container
        // for every path, a 1 ms wait and an always-open guard. They also give a one-shot feature
        // write that always returns false, no devices on any slot, and a 10 ms idle tick.
        var backend = new RazerDirectBackend(open: p => p == path ? device : null, containerOf: _ => container,
            wait: _ => Thread.Sleep(1), guard: new OpenGuard(), setFeatureOnce: (_, _, _) => false,
            devicesOnSlot: _ => new HashSet<Guid>(), slotNumber: s => s + 1, idleTickMs: 10);
        // Start runs before Rescan, so the backend is already running when it is given the one
        // collection to open.
        backend.Start();
        backend.Rescan(new[] { collection });
        return backend;
    }

    [Fact]
    public void Razer_IsProbed_AndGetsItsColourFrame()
    {
        var device = new MemoryRazer { Path = PathOf("1a2b3c41") };
        var backend = StartOn(device, out _);
        var probe = RazerDirectProtocol.ProbeRead(NagaTrinity, 0x1F)!;
        var frame = FrameOf(0xFF8000);
        try
        {
            // The test waits for the colour frame first, then checks the order in the recorded
            // writes: the probe's index must be lower than the first colour frame's index.
            Assert.True(WaitFor(() => device.Frames().Any(f => f.SequenceEqual(frame))), "colour frame");
            var frames = device.Frames();
            int probed = Array.FindIndex(frames, f => f.SequenceEqual(probe));
            Assert.True(probed >= 0 && probed < Array.FindIndex(frames, f => f.SequenceEqual(frame)), "probed first");
            // The snapshot listing is polled on its own rather than assumed once the frames are
            // written.
            Assert.True(WaitFor(() => backend.Snapshot.Units.Any(u => u.ProductId == 0x0067)), "listed");
        }
        finally { backend.Stop(); PeripheralOutputs.ResetForTest(); }
    }

    [Fact]
    public void Razer_GetsTheEffectItHeldBack_WhenTheBackendStops()
    {
        var device = new MemoryRazer { Path = PathOf("1a2b3c42") };
        var backend = StartOn(device, out _);
        // The expected hand-back is built from the same bytes as MemoryRazer.HeldEffect, which the
        // device gives in answer to the stored-effect read.
        var held = RazerDirectProtocol.ExtendedEffect(0x1F, 0x00, 0x01, 0x00, 0x00, new byte[] { 0x00, 0xFF, 0x00 });
        try
        {
            Assert.True(WaitFor(() => device.Frames().Any(f => f.SequenceEqual(FrameOf(0xFF8000)))), "colour frame");
            Assert.NotEmpty(backend.Claimed);
        }
        finally { backend.Stop(); PeripheralOutputs.ResetForTest(); }

        // This is checked after Stop: the last frame written must be the held effect, so nothing
        // is painted after the hand-back.
        Assert.True(WaitFor(() => device.Frames()[^1].SequenceEqual(held)), "handed back last");
        Assert.True(WaitFor(() => backend.Claimed.Count == 0), "claim released");
    }

    [Fact]
    public void Razer_IsLeftToRazersProgram_AndWrittenNothingMore_WhileItRuns()
    {
        var device = new MemoryRazer { Path = PathOf("1a2b3c43") };
        var backend = StartOn(device, out var row);
        try
        {
            Assert.True(WaitFor(() => device.Frames().Any(f => f.SequenceEqual(FrameOf(0xFF8000)))), "colour frame");
            // A presence snapshot that lists this process name makes the backend let go of the
            // device; the test waits for Claimed to empty before counting frames.
            PeripheralOutputs.SetPresence(PeripheralPresence.WithSnapshot(PeripheralPresence.None, new[] { "RazerAppEngine" }, null));
            Assert.True(WaitFor(() => backend.Claimed.Count == 0), "let go");
            int written = device.Frames().Length;
            PeripheralOutputs.SetLight(row, new PeripheralOutputs.RowLight(0x0000FF));
            // PassCount shows the backend kept running its passes, so an unchanged frame count
            // means it chose not to write rather than that it stalled.
            int passes = backend.PassCount;
            Assert.True(WaitFor(() => backend.PassCount > passes + 5), "passes run");
            backend.Stop();
            // The count is compared after Stop, so even stopping adds no hand-back frame once the
            // device has been let go.
            Assert.Equal(written, device.Frames().Length);
        }
        finally { backend.Stop(); PeripheralOutputs.ResetForTest(); }
    }

    [Fact]
    public void RazerKeyboard_IsReadForItsLayout_AndLitRowByRow_OverItsWholeMatrix()
    {
        // The BlackWidow Chroma names a layout recipe; with no recipe data its key picture is the
        // bare 6 x 22 matrix, every cell lit by address.
        var device = new MemoryRazer { Path = PathOf("1a2b3c44", 0x0203, 2) };
        // Product 0x0203 on interface 2 gives a keyboard row, while the linked row and the orange
        // light are set up just as for the mouse.
        var backend = StartOn(device, out _, 0x0203, 2);
        var keyboard = RazerDirectTable.Find(0x0203)!;
        byte id = RazerDirectProtocol.ProbeIds(keyboard)[0];
        var layoutRead = RazerDirectProtocol.KeyboardInfoRead(id);
        // For a keyboard, Paint returns several reports; FindRun looks for them written one after
        // another in the same order.
        var frame = RazerDirectProtocol.Paint(keyboard, id, keyboard.Leds, 0xFF8000);
        try
        {
            Assert.True(WaitFor(() => FindRun(device.Frames(), frame) >= 0), "rows then show");
            var frames = device.Frames();
            int read = Array.FindIndex(frames, f => f.SequenceEqual(layoutRead));
            Assert.True(read >= 0 && read < FindRun(frames, frame), "layout read first");
            var path = new OutputPath(OutputFamily.RazerUnit, device.Path);
            // The light map for the path appears once the layout has been read; 6 * 22 = 132
            // entries means one light for every cell of the matrix.
            Assert.True(WaitFor(() => PeripheralLightMaps.For(path)?.Lights.Count == 6 * 22), "whole matrix mapped");
        }
        finally { backend.Stop(); PeripheralOutputs.ResetForTest(); }
    }

    /// <summary>Where the reports of <paramref name="run"/> were written one after another, or -1.</summary>
    private static int FindRun(byte[][] frames, List<byte[]> run)
    {
        // Tries each start at which the whole run still fits. For example, 10 frames and a run of
        // 6 try starts 0 to 4, and a run longer than frames tries none.
        for (int at = 0; at + run.Count <= frames.Length; at++)
        {
            int i = 0;
            while (i < run.Count && frames[at + i].SequenceEqual(run[i])) i++;
            // i reaches run.Count only when every report matched, so the first such start is
            // returned.
            if (i == run.Count) return at;
        }
        return -1;
    }
}
