/*
 * These tests drive a HID lighting backend over an in-memory device and check the frames it
 * writes: the first paint, a repaint after a colour change, and the profile it hands back on stop.
 * They also check a session that throws during hand-back, and how the peripheral executor orders
 * start, rescan and shutdown across backends and merges their snapshots. Other tests cover how
 * hand-backs pass between worker runs and how vendor programs are detected from process image
 * names. The rest cover how the output hub picks a colour per path and how keyboard profile
 * backups are saved, loaded and marked persisted. Tests that touch the static hub or backup stores
 * reset them first, and most reset again at the end.
 */
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;

namespace PadForge.Tests;

/// <summary>
/// HID lighting through the real backend and family over an in-memory device, the output hub's
/// colour resolution, and what a keyboard held before the program took it over.
/// </summary>
[Collection("PeripheralOutputs")]
public sealed class PeripheralLightingTests
{
    /// <summary>A HID collection held in memory: it answers feature reads from a table and records every write.</summary>
    internal sealed class MemoryChannel : IHidReportChannel
    {
        /// <summary>
        /// Canned feature replies keyed by report ID; a read for any ID missing from this table
        /// fails.
        /// </summary>
        public readonly Dictionary<byte, byte[]> Answers = new();
        /// <summary>
        /// Every feature write in the order received; guarded by its own lock because the backend
        /// writes while the test thread reads.
        /// </summary>
        public readonly List<byte[]> Written = new();
        public bool Disposed;

        public string Path { get; init; } = "";
        public bool FeatureOnly => false;
        public int InputReportLength => 0;
        public int OutputReportLength => 0;
        public int FeatureReportLength { get; init; }

        /// <summary>
        /// Stores a clone, so a buffer the backend reuses for the next report cannot change a frame
        /// that is already recorded.
        /// </summary>
        public bool SetFeature(byte[] report) { lock (Written) Written.Add((byte[])report.Clone()); return true; }

        public bool GetFeature(byte reportId, byte[] buffer)
        {
            if (!Answers.TryGetValue(reportId, out var answer)) return false;
            // The whole buffer is zeroed before the answer is copied in. A 6-byte answer read into
            // a 154-byte buffer therefore leaves bytes 6 to 153 at zero, and a longer answer is
            // cut to the buffer's length.
            Array.Clear(buffer);
            answer.AsSpan(0, Math.Min(answer.Length, buffer.Length)).CopyTo(buffer);
            return true;
        }

        public bool WriteOutput(byte[] report, int timeoutMs = 1000) => false;
        public int ReadInput(byte[] buffer, int timeoutMs) => 0;
        public void Dispose() => Disposed = true;

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while writes continue.
        /// </summary>
        public byte[][] Frames() { lock (Written) return Written.ToArray(); }
    }

    /// <summary>
    /// Polls with the shared helper and a default limit of 5000 ms, since the backend paints on its
    /// own schedule.
    /// </summary>
    private static bool WaitFor(Func<bool> done, int ms = 5000) => TouchSenseTests.WaitFor(done, ms);

    /// <summary>A HID lighting backend of the one family over <paramref name="device"/>, whose light a
    /// new row links and lights 0xFF8000.</summary>
    private static HidLightingBackend LitBackend(IHidLightingFamily family, MemoryChannel device, out Guid row)
    {
        // The path is copied into a local so the open and query delegates compare against a fixed
        // string.
        string path = device.Path;
        row = Guid.NewGuid();
        // The link table gives the new row a single lighting path, a HID lighting unit at the
        // device's path. The colour set on the next line therefore resolves for that unit.
        PeripheralOutputs.SetLinks(new LinkTable(new[]
        {
            new DeviceLinks { Device = row, Lighting = new[] { new OutputPath(OutputFamily.HidLightingUnit, path) } },
        }));
        PeripheralOutputs.SetLight(row, new PeripheralOutputs.RowLight(0xFF8000));
        // Both open and query hand out the in-memory device only for its own path, and null for
        // any other. Every unit sits in the empty container, and both one-shot write seams report
        // failure. Waits are capped at 5 ms so that retries and idle ticks stay short.
        return new HidLightingBackend(new IHidLightingFamily[] { family },
            open: p => p == path ? device : null, containerOf: _ => Guid.Empty, ticks: null,
            setFeatureOnce: (_, _, _) => false, writeOutputOnce: (_, _, _) => false,
            wait: ms => Thread.Sleep(Math.Min(ms, 5)), idleTickMs: 10, query: p => p == path ? device : null);
    }

    [Fact]
    public void HidLighting_MatchesTheFamily_PaintsRepaintsOnAChange_AndHandsBackOnStop()
    {
        // Both static stores are cleared first, so links or learnt keys left by another test
        // cannot change which colour resolves.
        PeripheralOutputs.ResetForTest();
        LearnedKeyMaps.ResetForTest();
        const string path = @"\\?\hid#vid_046d&pid_c24a&mi_01#7&1a2b3c4d&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        var collection = new HidCollectionInfo
        {
            Path = path, VendorId = 0x046D, ProductId = 0xC24A, UsagePage = 0xFF80, Usage = 0x80,
            InterfaceNumber = 1, FeatureReportLength = 154,
        };
        var device = new MemoryChannel { Path = path, FeatureReportLength = 154 };
        // The backend reads reports 0xF0 and 0xF4 from this table before it paints. The bytes of
        // the 0xF4 reply come back in the hand-back frame.
        device.Answers[0xF0] = new byte[] { 0xF0, 0x10 };                              // profile 1 is active
        device.Answers[0xF4] = new byte[] { 0xF4, 0x11, 0x22, 0x33, 0x01, 0x02 };      // and shows this
        var backend = LitBackend(LogitechG600Lighting.Instance, device, out var row);
        try
        {
            // The backend is started before it is given the collections; Rescan is what makes it
            // match the family and open the device.
            backend.Start();
            backend.Rescan(new[] { collection });

            // The row's colour 0xFF8000 is expected as the bytes FF, 80, 00 after the leading
            // 0xF1, zero-padded to eight bytes.
            var first = new byte[] { 0xF1, 0xFF, 0x80, 0x00, 0, 0, 0, 0 };
            Assert.True(WaitFor(() => device.Frames().Any(f => f.SequenceEqual(first))), "first paint");
            Assert.True(WaitFor(() => backend.Snapshot.Units.Any(u => u.VendorId == 0x046D && u.ProductId == 0xC24A)), "listed");

            // Changing only the row's colour, with no rescan, has to be enough to trigger a
            // repaint: 0x0000FF becomes 00, 00, FF.
            PeripheralOutputs.SetLight(row, new PeripheralOutputs.RowLight(0x0000FF));
            var second = new byte[] { 0xF1, 0x00, 0x00, 0xFF, 0, 0, 0, 0 };
            Assert.True(WaitFor(() => device.Frames().Any(f => f.SequenceEqual(second))), "repaint");
        }
        finally { backend.Stop(); }

        // The profile the mouse showed goes back once the program lets go.
        var handBack = new byte[] { 0xF1, 0x11, 0x22, 0x33, 0x01, 0x02, 0, 0 };
        // Only the last frame counts, so the hand-back must come after every paint. It repeats the
        // 0xF4 reply's bytes 11 22 33 01 02 under 0xF1, padded to eight bytes.
        Assert.True(WaitFor(() => device.Frames().Length > 0 && device.Frames()[^1].SequenceEqual(handBack)), "hand back");
        PeripheralOutputs.ResetForTest();
    }

    /// <summary>A family whose session hands nothing back, and then throws when asked what it owes.</summary>
    private sealed class UnsettledFamily : IHidLightingFamily
    {
        /// <summary>
        /// Volatile, because the backend's thread sets it while the test thread polls it.
        /// </summary>
        public volatile bool Painted;
        public string Name => "Unsettled";
        /// <summary>
        /// Matches any collection with a single-zone map, so every collection offered gets a
        /// session.
        /// </summary>
        public HidLightingModel Match(HidCollectionInfo collection) => new()
        {
            Family = this, Map = new LightMap(new[] { new LightInfo(0, LightKind.Zone, 0, LightKeySource.None) }, "Unsettled"),
            Begin = (_, _) => new Session(this),
        };

        private sealed class Session(UnsettledFamily family) : HidLightingSession
        {
            /// <summary>
            /// Once HandBack has run, this flag makes CrashFrames throw. Any read of CrashFrames
            /// after the hand-back therefore fails.
            /// </summary>
            private volatile bool _askedBack;
            public override bool Feature => true;
            public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
            { family.Painted = true; return HidLightingPaint.Sent; }
            /// <summary>
            /// Returns false, meaning nothing was handed back.
            /// </summary>
            public override bool HandBack(IHidReportChannel io, Action<int> wait) { _askedBack = true; return false; }
            public override byte[][] CrashFrames => _askedBack ? throw new InvalidOperationException() : [];
        }
    }

    [Fact]
    public void HidLighting_ASessionThatThrowsAtTheHandBack_StillHasItsDeviceClosedOnStop()
    {
        PeripheralOutputs.ResetForTest();
        const string path = @"\\?\hid#vid_1234&pid_5678#7&1a2b3c4d&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        // FeatureReportLength is left at zero, since this family's session never reads from the
        // device.
        var device = new MemoryChannel { Path = path };
        var family = new UnsettledFamily();
        var backend = LitBackend(family, device, out _);
        try
        {
            backend.Start();
            backend.Rescan(new[] { new HidCollectionInfo { Path = path, VendorId = 0x1234, ProductId = 0x5678 } });
            // The test waits for a paint so that a session is open before Stop runs.
            Assert.True(WaitFor(() => family.Painted), "painted");
        }
        finally { backend.Stop(); }

        // Stop has to close the device even though the session's CrashFrames threw after the
        // hand-back.
        Assert.True(WaitFor(() => device.Disposed), "closed");
        PeripheralOutputs.ResetForTest();
    }

    /// <summary>A backend that records what the executor asks of it.</summary>
    private sealed class RecordingBackend : IDirectUnitBackend
    {
        /// <summary>
        /// Shared between the two recording backends, so one list shows the order of calls across
        /// both.
        /// </summary>
        private readonly List<string> _log;
        public RecordingBackend(OutputFamily family, List<string> log) { Family = family; _log = log; }
        public OutputFamily Family { get; }
        public DirectBackendSnapshot Snapshot { get; set; } = DirectBackendSnapshot.NotScanned;
        public event Action? SnapshotChanged;
        public event Action? RescanRequested;
        /// <summary>
        /// Sets the snapshot and then raises SnapshotChanged, which is how the executor learns of a
        /// new scan result.
        /// </summary>
        public void Report(DirectBackendSnapshot snapshot) { Snapshot = snapshot; SnapshotChanged?.Invoke(); }
        public void AskRescan() => RescanRequested?.Invoke();
        /// <summary>
        /// Each entry is the family name followed by the call, so the expected sequences below can
        /// spell out the order.
        /// </summary>
        private void Note(string what) { lock (_log) _log.Add(Family + " " + what); }
        public void Start() => Note("start");
        public void Stop() => Note("stop");
        public void Rescan(IReadOnlyList<HidCollectionInfo> present) => Note("rescan " + present.Count);
        public void SignalStop() => Note("signal");
        public void ReleaseClaimedNow(long deadline) => Note("release " + deadline);
        public void Dispose() => Note("dispose");
    }

    [Fact]
    public void Executor_HandsEachBackendThePresentCollections_AndReleasesAllBeforeStoppingAny()
    {
        var log = new List<string>();
        var lamp = new RecordingBackend(OutputFamily.LampArrayUnit, log);
        var hid = new RecordingBackend(OutputFamily.HidLightingUnit, log);
        var walks = 0;
        var present = new[] { new HidCollectionInfo { Path = "a" }, new HidCollectionInfo { Path = "b" } };
        // The second delegate walks the present HID collections and counts how often it runs. The
        // clock always returns 100.
        var executor = new PeripheralExecutor(() => new IDirectUnitBackend[] { lamp, hid },
            () => { Interlocked.Increment(ref walks); return present; }, () => 100);

        executor.Start();
        // All backends start first, in list order, and only then does each get the same walk of
        // two collections.
        Assert.Equal(new[] { "LampArrayUnit start", "HidLightingUnit start", "LampArrayUnit rescan 2", "HidLightingUnit rescan 2" }, log);

        hid.Report(new DirectBackendSnapshot(new[] { new DirectUnit(OutputFamily.HidLightingUnit, "a", Guid.Empty, 1, 2) }));
        Assert.False(executor.Snapshot.Scanned); // the LampArray backend has not scanned yet
        lamp.Report(new DirectBackendSnapshot(Array.Empty<DirectUnit>()));
        Assert.True(executor.Snapshot.Scanned);
        // The merged snapshot holds the units of every backend; here only the HID backend lists
        // one, at path "a".
        Assert.Equal("a", Assert.Single(executor.Snapshot.Units).Key);

        // A rescan request from any one backend triggers a new walk and hands the result to every
        // backend, the lamp backend included.
        hid.AskRescan();
        Assert.True(WaitFor(() => Volatile.Read(ref walks) == 2));
        Assert.True(WaitFor(() => { lock (log) return log.Count(l => l == "LampArrayUnit rescan 2") == 2; }));

        lock (log) log.Clear();
        executor.Stop();
        // Every backend is signalled, then every backend releases, and only then is each stopped
        // and disposed in turn. The deadline 2100 is the clock's 100 plus 2000.
        Assert.Equal(new[]
        {
            "LampArrayUnit signal", "HidLightingUnit signal",
            "LampArrayUnit release 2100", "HidLightingUnit release 2100",
            "LampArrayUnit stop", "LampArrayUnit dispose", "HidLightingUnit stop", "HidLightingUnit dispose",
        }, log);
        // After stop, the merged snapshot has no units.
        Assert.Empty(executor.Snapshot.Units);
    }

    [Fact]
    public void Executor_BeforeAnyBackendReports_HasNotScanned()
    {
        var lamp = new RecordingBackend(OutputFamily.LampArrayUnit, new List<string>());
        // The lamp backend never calls Report, so Scanned stays false even after Start has run a
        // rescan.
        var executor = new PeripheralExecutor(() => new IDirectUnitBackend[] { lamp }, () => Array.Empty<HidCollectionInfo>(), () => 0);

        executor.Start();
        try { Assert.False(executor.Snapshot.Scanned); }
        finally { executor.Stop(); }
    }

    [Fact]
    public void Succession_ARunThatExited_LeavesItsHandBackToTheNextRun()
    {
        var workers = new WorkerSuccession();
        var first = new WorkerRun();
        // The first run notes its hand-back on a thread that has exited by the time of the Join.
        var worker = new Thread(() => { workers.Enter(first, 1000, "Test"); workers.NoteHandBack("dev", first, "colours"); });
        worker.Start();
        worker.Join();

        var next = new WorkerRun();
        workers.Enter(next, 1000, "Test");

        // The next run to enter under the same name takes over the hand-back that the first run
        // left for "dev".
        Assert.True(workers.TakeHandBack<string>("dev", next, out var back));
        Assert.Equal("colours", back);
    }

    [Fact]
    public void DirectBackends_ABackendThatCannotBeMade_IsLeftOut_AndTheRestKeepTheirOrder()
    {
        var log = new List<string>();
        var backends = new List<IDirectUnitBackend>();

        DirectBackends.Add(backends, OutputFamily.LampArrayUnit, () => new RecordingBackend(OutputFamily.LampArrayUnit, log));
        // A factory that throws, and one that returns null, both leave their family out of the
        // list.
        DirectBackends.Add(backends, OutputFamily.RazerUnit, () => throw new DllNotFoundException());
        DirectBackends.Add(backends, OutputFamily.IcueDevice, () => null!);
        DirectBackends.Add(backends, OutputFamily.HidLightingUnit, () => new RecordingBackend(OutputFamily.HidLightingUnit, log));

        Assert.Equal(new[] { OutputFamily.LampArrayUnit, OutputFamily.HidLightingUnit }, backends.Select(b => b.Family));
    }

    [Fact]
    public void Presence_KnowsTheVendorProgramsFromImageNames_AndAFailedSnapshotKeepsTheLast()
    {
        var installed = new PeripheralPresence { CorsairIcueSdk = true };
        // Image names match regardless of case, so the all-capitals name still counts as running.
        // The installed flag carries over from the first argument.
        var seen = PeripheralPresence.WithSnapshot(installed, new[] { "explorer.exe", "RAZERAPPENGINE.EXE", "OpenRGB.exe" }, null);

        Assert.True(seen.RazerSoftwareRunning);
        Assert.False(seen.SteelSeriesGGRunning);
        Assert.True(seen.CorsairIcueSdk);
        // The first of the family's own list that runs, in the list's order.
        Assert.Same(VendorPrograms.OpenRgb, seen.Programs.FirstOf(new[] { VendorPrograms.SteelSeriesGG, VendorPrograms.OpenRgb }));
        Assert.Null(seen.Programs.FirstOf(VendorPrograms.Logitech));

        // A null snapshot keeps the previous presence, while an empty one means nothing is
        // running.
        var failed = PeripheralPresence.WithSnapshot(installed, null, seen);
        Assert.True(failed.RazerSoftwareRunning);
        var gone = PeripheralPresence.WithSnapshot(installed, Array.Empty<string>(), seen);
        Assert.False(gone.RazerSoftwareRunning);
    }

    [Fact]
    public void Hub_ResolvesThePathsFirstLitRow_AndAProbeOverridesIt()
    {
        PeripheralOutputs.ResetForTest();
        var path = new OutputPath(OutputFamily.HidLightingUnit, "p");
        Guid first = Guid.NewGuid(), second = Guid.NewGuid();
        // Both rows link the same path, so the row listed first wins whenever it is lit.
        PeripheralOutputs.SetLinks(new LinkTable(new[]
        {
            new DeviceLinks { Device = first, Lighting = new[] { path } },
            new DeviceLinks { Device = second, Lighting = new[] { path } },
        }));
        PeripheralOutputs.SetLight(second, new PeripheralOutputs.RowLight(0x123456));

        Assert.True(PeripheralOutputs.TryResolveColor(path, out var rgb, out var claimant));
        // With only the second row lit, that row supplies the colour.
        Assert.Equal((0x123456, second), (rgb, claimant.Device));

        PeripheralOutputs.SetLight(first, new PeripheralOutputs.RowLight(0x00FF00));
        Assert.True(PeripheralOutputs.TryResolveColor(path, out rgb, out claimant));
        Assert.Equal((0x00FF00, first), (rgb, claimant.Device));

        // A probe on the path wins over every lit row. The claimant then carries the probe's key
        // frame, with colour 0 and the empty device.
        var probe = new KeyFrame(null, null, new Dictionary<int, int> { [4] = 0xFFFFFF }, 0);
        PeripheralOutputs.SetProbe(path, probe);
        Assert.True(PeripheralOutputs.TryResolveColor(path, out rgb, out claimant));
        Assert.Equal((0, Guid.Empty), (rgb, claimant.Device));
        Assert.Same(probe, claimant.Keys);

        PeripheralOutputs.SetProbe(path, null);
        PeripheralOutputs.SetLight(first, null);
        PeripheralOutputs.SetLight(second, null);
        // With no probe and neither row lit, the path resolves to nothing.
        Assert.False(PeripheralOutputs.TryResolveColor(path, out _, out _));
        PeripheralOutputs.ResetForTest();
    }

    [Fact]
    public void Hub_ChromaMacro_PlaysUntilItsLapse()
    {
        PeripheralOutputs.ResetForTest();
        // The macro's end time is exclusive: it still plays at 999 and has lapsed at 1000.
        PeripheralOutputs.SetChromaMacro(3, 0xABCDEF, until: 1000);

        Assert.True(PeripheralOutputs.TryGetChromaMacro(3, 999, out var rgb));
        Assert.Equal(0xABCDEF, rgb);
        Assert.Equal(1000, PeripheralOutputs.NextChromaMacroLapse(500));
        Assert.False(PeripheralOutputs.AnyChromaMacro(1000));
        // Once no macro is pending, the next lapse is long.MaxValue.
        Assert.Equal(long.MaxValue, PeripheralOutputs.NextChromaMacroLapse(1000));
        PeripheralOutputs.ResetForTest();
    }

    [Fact]
    public void Backup_IsSavedAndLoaded_AndCountsAsPersistedOnlyOnceSaved()
    {
        KeyboardProfileBackups.ResetForTest();
        var contents = new byte[] { 0x01, 0x02, 0x03, 0xFF };
        // Take copies the contents, so the change on the next line leaves the saved bytes 01 02 03
        // FF intact.
        KeyboardProfileBackups.Take("kbd:1", 2, contents);
        contents[0] = 0x55; // later writes to the caller's array do not reach the backup

        Assert.False(KeyboardProfileBackups.IsPersisted("kbd:1"));
        // SaveRegistry returns each entry as its key, its profile and its contents in upper-case
        // hex. A backup counts as persisted only after Persisted is called with the version from
        // that save.
        var saved = KeyboardProfileBackups.SaveRegistry(out var version);
        KeyboardProfileBackups.Persisted(version);
        Assert.True(KeyboardProfileBackups.IsPersisted("kbd:1"));
        Assert.Equal(("kbd:1", 2, "010203FF"), Assert.Single(saved));

        KeyboardProfileBackups.ResetForTest();
        Assert.Null(KeyboardProfileBackups.Get("kbd:1"));
        // A load rebuilds backups from saved entries and marks them as persisted.
        KeyboardProfileBackups.LoadRegistry(saved);

        var backup = KeyboardProfileBackups.Get("kbd:1");
        Assert.NotNull(backup);
        Assert.Equal((byte)2, backup!.Value.Profile);
        Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0xFF }, backup.Value.Contents);
        Assert.True(KeyboardProfileBackups.IsPersisted("kbd:1"));
    }

    [Fact]
    public void Load_SkipsEntriesThatAreNotBackups()
    {
        KeyboardProfileBackups.ResetForTest();

        // Entries with fewer than three bytes, an odd number of hex digits, or a profile above 255
        // are skipped. Keys are trimmed and looked up regardless of case, so " good " is found as
        // "GOOD".
        KeyboardProfileBackups.LoadRegistry(new[]
        {
            ("short", 1, "0102"),      // under three bytes
            ("odd", 1, "010203F"),     // not whole bytes
            ("profile", 256, "010203"), // profile beyond a byte
            (" good ", 3, "0A0B0C"),
        });

        Assert.Null(KeyboardProfileBackups.Get("short"));
        Assert.Null(KeyboardProfileBackups.Get("odd"));
        Assert.Null(KeyboardProfileBackups.Get("profile"));
        Assert.Equal((byte)3, KeyboardProfileBackups.Get("GOOD")!.Value.Profile);
    }

    [Fact]
    public void Persisted_ANewerChange_IsNotMarkedSavedByAnOlderSave()
    {
        KeyboardProfileBackups.ResetForTest();
        KeyboardProfileBackups.Take("a", 1, new byte[] { 1, 2, 3 });
        KeyboardProfileBackups.SaveRegistry(out var older);
        // This second Take is a newer change, made after the save that produced the older version.
        KeyboardProfileBackups.Take("a", 1, new byte[] { 4, 5, 6 });

        // Confirming the older save must not mark the newer contents as persisted.
        KeyboardProfileBackups.Persisted(older);

        Assert.False(KeyboardProfileBackups.IsPersisted("a"));
    }
}
