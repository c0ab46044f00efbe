using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Drives <see cref="OutputFamily.LampArrayUnit"/> units: HID collections that
/// present the standard LampArray usages (usage page 0x59, usage 0x01).
///
/// <para><b>The lamps.</b> A unit is described by its attributes report, and
/// each lamp by the answer to a lamp request. Both are Feature transactions,
/// so every one of them goes through
/// <see cref="IHidReportChannel.GetFeature"/> and
/// <see cref="IHidReportChannel.SetFeature"/>.</para>
///
/// <para><b>The painting.</b> A unit has a minimum update interval that its
/// writes must respect. Once a complete update has landed the lamps hold it
/// on their own, so PadForge restates them only when the colors change or
/// every <see cref="ReassertMs"/>.</para>
/// </summary>
internal sealed class LampArrayBackend : IDirectUnitBackend, IDisposable
{
    // How often a claimed unit's claim and colors are restated.
    internal const int ReassertMs = 4000;

    /// <summary>
    /// How often Windows' Dynamic Lighting state is polled.
    /// </summary>
    internal const int LitReadMs = 1000;
    // Reads that get no answer before the lamp or unit is given up on.
    internal const int ReadAttempts = 8;
    /// <summary>
    /// Retry waits grow by this step with each attempt.
    /// </summary>
    internal const int ReadRetryStepMs = 50;
    // The most lamp descriptions read in one pass, so one pass stays short.
    internal const int LampsPerPass = 32;
    /// <summary>
    /// Bounds of the retry wait after a miss or a sleep.
    /// </summary>
    internal const int FirstRetryMs = 5000,
        MaxRetryMs = 15000;
    /// <summary>
    /// The longest the worker waits between passes.
    /// </summary>
    internal const int IdleTickMs = 100;
    // How long a new worker waits for the one it follows.
    internal const int PredecessorJoinMs = 5000,
        StopJoinMs = 3000,
        PanicJoinMs = 250,
        OneShotMs = 200;

    /// <summary>
    /// Auto-reset, so one Set wakes a single pending wait.
    /// </summary>
    private readonly AutoResetEvent _wake = new(false);

    private readonly ILampArrayDescriptors _descriptors;
    private readonly Func<string, IHidReportChannel> _openQuery;
    private readonly Func<string, IHidReportChannel> _openClaim;
    private readonly Func<string, Guid> _containerOf;
    private readonly Func<string, bool> _windowsLit;
    private readonly Func<long> _ticks;
    private readonly Func<long> _deadlineTicks;
    private readonly Func<string, byte[], int, bool> _setFeatureOnce;
    private readonly Action<int> _pause;
    private readonly Func<Thread, int, bool> _join;
    private readonly int _idleTickMs;
    private readonly int _predecessorJoinMs;
    private readonly int _stopJoinMs;

    // The latest discovery walk, and how many walks there have been: the
    // worker applies a walk when the count has moved past what it last saw.
    private IReadOnlyList<HidCollectionInfo> _present;
    /// <summary>
    /// Moves with each Rescan; the worker compares it with the last count it applied.
    /// </summary>
    private int _walks;

    // Claimed paths with the frame that hands each back, for the stop path.
    private (string Path, byte[] Frame)[] _claimed = NoClaims;

    private Thread _thread;
    /// <summary>
    /// Volatile, so stop signals and InCharge checks read the current run from any thread.
    /// </summary>
    private volatile WorkerRun _run;
    private int _disposed;
    private DirectBackendSnapshot _snapshot = DirectBackendSnapshot.NotScanned;
    private int _passes;

    public LampArrayBackend() : this(null) { }

    internal LampArrayBackend(Seams seams)
    {
        seams ??= new Seams();
        _descriptors = seams.Descriptors ?? new LampArrayDescriptors();
        _openQuery = seams.OpenQuery ?? HidReportChannel.OpenFeatureOnly;
        _openClaim = seams.OpenClaim ?? HidReportChannel.Open;
        _containerOf = seams.ContainerOf ?? LampArrayContainers.For;
        _windowsLit = seams.WindowsLit ?? new WindowsLightingState().Lights;
        // The worker's clock: milliseconds since the type was loaded, so tick values start near
        // zero.
        _ticks = seams.Ticks ?? (() => (long)Stopwatch.GetElapsedTime(s_clockStart).TotalMilliseconds);
        // This clock is Environment.TickCount64 unless a Ticks seam is given, so a deadline handed
        // to ReleaseClaimedNow must be on that scale, not the worker's Stopwatch milliseconds.
        _deadlineTicks = seams.Ticks ?? (() => Environment.TickCount64);
        _setFeatureOnce = seams.SetFeatureOnce ?? HidReportChannel.SetFeatureOnce;
        _pause = seams.Pause ?? Thread.Sleep;
        _join = seams.Join ?? ((thread, ms) => thread.Join(ms));
        _idleTickMs = Math.Max(1, seams.IdleTickMs);
        _predecessorJoinMs = seams.PredecessorJoinMs;
        _stopJoinMs = seams.StopJoinMs;
    }

    public OutputFamily Family => OutputFamily.LampArrayUnit;

    public DirectBackendSnapshot Snapshot => Volatile.Read(ref _snapshot);

    public event Action SnapshotChanged;
    public event Action RescanRequested;

    internal int PassCount => Volatile.Read(ref _passes);
    internal bool WorkerAlive => _thread?.IsAlive ?? false;
    /// <summary>
    /// A copy, so callers never hold the claimed array.
    /// </summary>
    internal IReadOnlyList<string> ClaimedPaths
    {
        get
        {
            var claimed = Volatile.Read(ref _claimed);
            var paths = new string[claimed.Length];
            for (var i = 0; i < claimed.Length; i++) paths[i] = claimed[i].Path;
            return paths;
        }
    }

    public void Start()
    {
        // Does nothing after Dispose or while a worker exists.
        if (Volatile.Read(ref _disposed) != 0 || _thread is not null) return;
        var run = new WorkerRun();
        var walks = Volatile.Read(ref _walks);
        // A walk delivered before this start is not reused; the worker waits for the next Rescan.
        Volatile.Write(ref _present, null);
        Volatile.Write(ref _snapshot, DirectBackendSnapshot.NotScanned);
        // A worker acts on shared state only while _run is still its own run. A worker that
        // outlives Stop's join therefore publishes nothing more.
        _run = run;
        _thread = new Thread(() => Worker(run, walks))
        {
            IsBackground = true,
            Name = "PeripheralLampArray",
        };
        _thread.Start();
        PeripheralOutputs.LightingChanged += Wake;
        LearnedKeyMaps.Changed += OnLearned;
    }

    public void Stop()
    {
        PeripheralOutputs.LightingChanged -= Wake;
        LearnedKeyMaps.Changed -= OnLearned;
        var thread = _thread;
        if (thread is null) return;
        var run = _run;
        if (run is not null) run.Stop = true;
        Wake();

        try
        {
            // The join is bounded. The fields are cleared even if the worker is still running.
            thread.Join(_stopJoinMs);
        }
        catch { }

        _thread = null;
        _run = null;
        Volatile.Write(ref _snapshot, DirectBackendSnapshot.NotScanned);
    }

    public void Rescan(IReadOnlyList<HidCollectionInfo> present)
    {
        // Walks are ignored before Start or after Dispose.
        if (present is null || _run is null || Volatile.Read(ref _disposed) != 0) return;
        // The list is written before the count moves, so a worker that sees the new count also
        // sees this list.
        Volatile.Write(ref _present, present);
        Interlocked.Increment(ref _walks);
        Wake();
    }

    public void SignalStop()
    {
        var run = _run;
        if (run is not null) run.Stop = true;
        Wake();
    }

    /// <summary>
    /// The stop path's last word: signals the worker, gives it a short join
    /// within the deadline, then hands back every claimed unit with a bounded
    /// one-shot write while the deadline allows.
    /// </summary>
    public void ReleaseClaimedNow(long deadline)
    {
        SignalStop();
        // Both the deadline and this reading use the deadline clock.
        var remaining = deadline - _deadlineTicks();
        var thread = _thread;
        if (remaining > 0 && thread is not null)
        {
            try
            {
                // The cast is within range because the value is at most PanicJoinMs.
                _join(thread, (int)Math.Min(PanicJoinMs, remaining));
            }
            catch { }
        }

        // Exchange empties the list as it takes it, so a second call finds nothing left to hand
        // back.
        foreach (var unit in Interlocked.Exchange(ref _claimed, NoClaims))
        {
            remaining = deadline - _deadlineTicks();
            if (remaining <= 0) break;
            // Units lit by Windows or taken by OpenRGB are left to them.
            if (LitNow(unit.Path) || PeripheralOutputs.TakenByOpenRgb(
                    new OutputPath(OutputFamily.LampArrayUnit, unit.Path)))
                continue;
            try
            {
                _setFeatureOnce(unit.Path, unit.Frame, (int)Math.Min(OneShotMs, remaining));
            }
            catch { }
        }
    }

    public void Dispose()
    {
        // A second Dispose does nothing.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        Stop();
        // Disposed after Stop. A late Wake from an event or Rescan then meets
        // ObjectDisposedException, which Wake absorbs.
        _wake.Dispose();
    }

    private void Wake()
    {
        try { _wake.Set(); }
        catch (ObjectDisposedException) { }
    }

    private void OnLearned(object sender, EventArgs e) => Wake();

    /// <summary>
    /// Only the worker whose run is current may publish.
    /// </summary>
    private bool InCharge(WorkerRun run) => ReferenceEquals(_run, run);

    // The worker's state for one LampArray collection, keyed by its path.
    private sealed class Lamp
    {
        public string Path;
        public ushort VendorId, ProductId;
        public LampArrayUnit Unit;
        public bool Rejected;
        public bool Asleep, WindowsLit;

        // The description's stages: the query handle first, then the claim
        // handle if the query handle did not answer.
        public LampArrayLayout Layout;
        /// <summary>
        /// Stage 0 also means no probe is in flight.
        /// </summary>
        public int Stage; // 0 none, 1 query answer, 2 claim answer
        public int Attempt;
        public long NextAt;
        public IHidReportChannel ProbeIo;

        public int Misses;
        public long RetryAt;
        public bool MissNamed;

        public IHidReportChannel Io;
        public Phase Phase; // Idle until claimed
        public bool LampsRead;
        public List<LampDescription> Descriptions;
        /// <summary>
        /// A null Shown means the last paint was uniform.
        /// </summary>
        public int[] Shown; // per lamp; -1 until it has taken a color
        public int LampAttempt;
        public bool Rerequested;
        public long LampNextAt;

        public long ClaimedAt, SettleUntil;
        public bool Sent;
        public int SentRgb; // the uniform fallback's color
        public long SentAt;
        public int PaintFrom, WindowReports;
        public bool Unclosed;
        public long WindowAt;
        public long[] LampSentAt; // per lamp, for the per-light case

        // A hand-back is still owed to the device.
        public bool Owed;

        public bool Claimed => Phase is Phase.Settling or Phase.Lit;
        /// <summary>
        /// Counted as settled after one miss, so the first scanned snapshot is not held up by a
        /// silent device.
        /// </summary>
        public bool Settled => Unit is not null || Rejected || Misses > 0;

        public string Label => string.IsNullOrWhiteSpace(Unit?.Name)
            ? $"{VendorId:X4}:{ProductId:X4}"
            : $"'{Unit.Name}'";
    }

    private enum Phase { Idle, Reading, Settling, Lit }

    private struct Pass
    {
        public long Now, Due;
        public bool Units, Claims, Failed;

        public void DueAt(long when)
        {
            if (when < Due) Due = when;
        }
    }

    // ---- The worker.

    private static readonly (string Path, byte[] Frame)[] NoClaims = [];
    private static readonly WorkerSuccession s_workers = new();
    private static readonly long s_clockStart = Stopwatch.GetTimestamp();

    // Only the worker does HID I/O and only the worker owns the lamps. Other
    // threads read the published snapshot and claimed paths.
    private void Worker(WorkerRun run, int walksAtStart)
    {
        // The succession is shared by every instance. A new worker waits up to PredecessorJoinMs
        // for the previous one.
        s_workers.Enter(run, _predecessorJoinMs, "LampArray");
        // Paths compare without case, as in the walk.
        var lamps = new Dictionary<string, Lamp>(StringComparer.OrdinalIgnoreCase);
        try
        {
            var seen = walksAtStart;
            var learned = LearnedKeyMaps.Version;
            var anyPresent = false;   // the discovery walk has delivered at least once
            var reconciled = false;   // and every lamp has settled since
            var nextSampleAt = long.MinValue;

            while (!run.Stop)
            {
                // Due starts one idle tick away, and each step below can only bring it earlier.
                var pass = new Pass { Now = _ticks() };
                pass.Due = pass.Now + _idleTickMs;

                var walks = Volatile.Read(ref _walks);
                var present = Volatile.Read(ref _present);
                if (walks != seen && present is not null)
                {
                    seen = walks;
                    anyPresent = true;
                    ApplyWalk(lamps, present, ref pass);
                }

                foreach (var lamp in lamps.Values)
                    Describe(run, lamp, ref pass);

                var version = LearnedKeyMaps.Version;
                if (version != learned)
                {
                    learned = version;
                    Relearn(lamps);
                }

                // Windows' Dynamic Lighting state has no push form, so it is
                // polled every LitReadMs.
                if (pass.Now >= nextSampleAt && AnyUnit(lamps))
                {
                    ReadWindowsLit(lamps, ref pass);
                    nextSampleAt = pass.Now + LitReadMs;
                }
                // The wait is kept short enough to wake for the next sample.
                if (AnyUnit(lamps)) pass.DueAt(nextSampleAt);
                var links = PeripheralOutputs.Links;
                foreach (var lamp in lamps.Values)
                {
                    if (lamp.Unit is null) continue;
                    if (!lamp.Asleep)
                        Paint(run, lamp, links, ref pass);
                    else if (lamp.Owed && links.TakenByOpenRgb.Contains(
                                 new OutputPath(OutputFamily.LampArrayUnit, lamp.Unit.Path)))
                    {
                        lamp.Owed = false;
                        pass.Claims = true;
                    }
                }

                // This happens once: the first scanned snapshot.
                if (!reconciled && anyPresent && AllSettled(lamps))
                {
                    reconciled = true;
                    pass.Units = true;
                }

                if (pass.Claims) PublishClaimed(run, lamps);
                if (pass.Units) Publish(run, lamps, reconciled);
                if (pass.Failed)
                {
                    try { RescanRequested?.Invoke(); }
                    catch { }
                }

                Interlocked.Increment(ref _passes);
                // Due work in the past gives a 1 ms wait. The wait never exceeds one idle tick.
                var wait = (int)Math.Clamp(pass.Due - pass.Now, 1, _idleTickMs);
                try { _wake.WaitOne(wait); }
                catch (ObjectDisposedException) when (run.Stop) { break; }
            }
        }
        catch (Exception ex)
        {
            SdlDiagLog.WriteLine("PERIPHERAL LampArray worker fault: " + ex.GetType().Name);
        }
        finally
        {
            foreach (var lamp in lamps.Values)
            {
                // The hand-back runs before the handles are closed, because it writes through
                // lamp.Io.
                try { HandBackOnStop(run, lamp); } catch { }
                Dispose(ref lamp.Io);
                Dispose(ref lamp.ProbeIo);
            }
            // Light maps are taken down only while this worker still holds
            // the succession.
            if (s_workers.Holds(run))
                foreach (var lamp in lamps.Values)
                    PeripheralLightMaps.Remove(new OutputPath(OutputFamily.LampArrayUnit, lamp.Path));
            // Only the worker still in charge clears the published state.
            if (InCharge(run))
            {
                Volatile.Write(ref _claimed, NoClaims);
                Volatile.Write(ref _snapshot, DirectBackendSnapshot.NotScanned);
            }
        }
    }

    // A learned corrections mask changes a lamp's map; the new map is
    // published for its painters.
    private static void Relearn(Dictionary<string, Lamp> lamps)
    {
        foreach (var lamp in lamps.Values)
        {
            var unit = lamp.Unit;
            if (unit?.DeviceMap is null) continue;
            var map = LearnedKeyMaps.Apply(unit.DeviceMap);
            // When Apply yields the very map already held, nothing is republished.
            if (ReferenceEquals(map, unit.Map)) continue;
            lamp.Unit = unit with { Map = map };
            PeripheralLightMaps.Publish(new OutputPath(OutputFamily.LampArrayUnit, unit.Path), map);
        }
    }

    private static bool AnyUnit(Dictionary<string, Lamp> lamps)
    {
        foreach (var lamp in lamps.Values)
            if (lamp.Unit is not null) return true;
        return false;
    }

    // The first scanned snapshot waits for every lamp to have been described,
    // rejected or missed once.
    private static bool AllSettled(Dictionary<string, Lamp> lamps)
    {
        foreach (var lamp in lamps.Values)
            if (!lamp.Settled) return false;
        return true;
    }

    // Adds the LampArray collections the walk found, drops those it no
    // longer finds, and fills in container ids still missing.
    private void ApplyWalk(Dictionary<string, Lamp> lamps,
        IReadOnlyList<HidCollectionInfo> present, ref Pass pass)
    {
        var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var info in present)
        {
            if (info is null || string.IsNullOrEmpty(info.Path)
                || info.UsagePage != 0x59
                || info.Usage != 0x01)
                continue;
            paths.Add(info.Path);
            // An existing lamp keeps its state across walks.
            if (!lamps.ContainsKey(info.Path))
                lamps[info.Path] = new Lamp
                {
                    Path = info.Path,
                    VendorId = info.VendorId,
                    ProductId = info.ProductId,
                    RetryAt = pass.Now,
                };
        }

        // The paths are collected first because the dictionary cannot change while it is
        // enumerated.
        List<string> gone = null;
        foreach (var path in lamps.Keys)
            if (!paths.Contains(path))
                (gone ??= []).Add(path);
        if (gone is not null)
            foreach (var path in gone)
            {
                var lamp = lamps[path];
                lamps.Remove(path);
                PeripheralLightMaps.Remove(new OutputPath(OutputFamily.LampArrayUnit, path));
                // The claimed list is republished so it drops this path.
                if (lamp.Claimed || lamp.Owed) pass.Claims = true;
                Dispose(ref lamp.Io);
                Dispose(ref lamp.ProbeIo);
                if (lamp.Unit is not null)
                {
                    pass.Units = true;
                    SdlDiagLog.WriteLine($"PERIPHERAL LampArray {lamp.Label} left");
                }
            }

        // A unit still without a container id is asked for one again.
        foreach (var lamp in lamps.Values)
        {
            if (lamp.Unit is null || lamp.Unit.ContainerId != Guid.Empty) continue;
            var container = ContainerOf(lamp.Path);
            if (container == Guid.Empty) continue;
            lamp.Unit = lamp.Unit with { ContainerId = container };
            pass.Units = true;
        }
    }

    // ---- Reading what each unit is: its descriptor, then its attributes
    // report, asked through the query handle first and through the claim
    // handle when the query handle does not answer.
    private void Describe(WorkerRun run, Lamp lamp, ref Pass pass)
    {
        // A rejected lamp is never described again. A described lamp is described again only after
        // it has gone to sleep.
        if (lamp.Rejected || (lamp.Unit is not null && !lamp.Asleep)) return;
        if (run.Stop) return;

        if (lamp.Stage == 0)
        {
            if (pass.Now < lamp.RetryAt)
            {
                pass.DueAt(lamp.RetryAt);
                return;
            }
            LampArrayLayout layout;
            string why;
            try { layout = _descriptors.Read(lamp.Path, out why); }
            catch { layout = null; why = null; }
            if (layout is null)
            {
                // A reason means the layout cannot be used, so the lamp is rejected for good.
                if (why is not null) { Reject(lamp, why, ref pass); return; }
                // A device that has only just arrived may not have a readable
                // descriptor yet, so it is asked again later.
                Miss(lamp, "its descriptor could not be read", ref pass);
                return;
            }
            lamp.Layout = layout;
            lamp.Stage = 1;
            lamp.Attempt = 0;
            lamp.NextAt = pass.Now;
        }

        while (lamp.Stage != 0)
        {
            if (run.Stop) return;
            if (pass.Now < lamp.NextAt)
            {
                pass.DueAt(lamp.NextAt);
                return;
            }
            // Stage 1 opens the query handle, stage 2 the claim handle.
            lamp.ProbeIo ??= Open(lamp.Stage == 1 ? _openQuery : _openClaim, lamp.Path);
            byte[] report = null;
            var answered = false;
            if (lamp.ProbeIo is not null)
            {
                // At least 23 bytes, the length the attributes parse needs.
                report = new byte[Math.Max(lamp.Layout.FeatureLength, 23)];
                answered = Get(lamp.ProbeIo, lamp.Layout.AttributesId, report);
            }
            if (answered)
            {
                EndProbe(lamp);
                if (run.Stop) return;
                Described(lamp, report, ref pass);
                return;
            }
            // Each stage gets ReadAttempts reads with a linearly growing wait: 50, 100, ... 350
            // ms, about 1400 ms in all. If the handle could not be opened, the stage moves on at
            // once.
            if (lamp.ProbeIo is not null && ++lamp.Attempt < ReadAttempts)
            {
                // Taken from the clock again because the read itself took time.
                lamp.NextAt = _ticks() + ReadRetryStepMs * lamp.Attempt;
                pass.DueAt(lamp.NextAt);
                return;
            }
            Dispose(ref lamp.ProbeIo);
            // The claim handle is tried at once, in the same pass.
            if (lamp.Stage == 1)
            {
                lamp.Stage = 2;
                lamp.Attempt = 0;
                lamp.NextAt = pass.Now;
                continue;
            }
            EndProbe(lamp);
            Miss(lamp, "it did not answer its attributes read", ref pass);
            return;
        }
    }

    private void Described(Lamp lamp, byte[] report, ref Pass pass)
    {
        var layout = lamp.Layout;
        if (!LampArrayProtocol.TryParseAttributes(report, out var attributes))
        {
            Reject(lamp, "its attributes report is shorter than 23 bytes", ref pass);
            return;
        }
        // What Windows parses from the same report must agree with what was
        // parsed here; an unreadable descriptor is asked again later.
        bool? agreed;
        try { agreed = _descriptors.AttributesAgree(lamp.Path, layout, report, attributes); }
        catch { agreed = null; }
        if (agreed == null)
        {
            Miss(lamp, "its descriptor could not be read", ref pass);
            return;
        }
        if (agreed == false)
        {
            Reject(lamp, "Windows reads its attributes report otherwise than the LampArray layout does: " + LampArrayProtocol.Hex(report, 23), ref pass);
            return;
        }
        // A unit with no lamps or more than 4096 is not used.
        if (attributes.LampCount <= 0 || attributes.LampCount > 4096)
        {
            Reject(lamp, $"it declares {attributes.LampCount} lamps", ref pass);
            return;
        }

        // A unit asleep and described again keeps its name and container id.
        var reconnected = lamp.Unit is not null;
        var name = lamp.Unit?.Name;
        if (name is null)
        {
            try { name = _descriptors.ProductName(lamp.Path); }
            catch { name = null; }
        }
        var container = lamp.Unit?.ContainerId ?? Guid.Empty;
        if (container == Guid.Empty) container = ContainerOf(lamp.Path);
        var windowsLit = LitNow(lamp.Path);
        lamp.Unit = new LampArrayUnit(lamp.Path, lamp.VendorId, lamp.ProductId)
        {
            ContainerId = container,
            Name = name,
            Kind = attributes.Kind > int.MaxValue ? int.MaxValue : (int)attributes.Kind,
            LampCount = attributes.LampCount,
            MinUpdateIntervalUs = attributes.MinUpdateIntervalUs,
            AttributesId = layout.AttributesId,
            RequestId = layout.RequestId,
            ResponseId = layout.ResponseId,
            RangeId = layout.RangeId,
            ControlId = layout.ControlId,
            HasControl = layout.HasControl,
            FeatureLength = layout.FeatureLength,
            MultiUpdateSlots = layout.MultiUpdateSlots,
            MultiId = layout.MultiId,
            InputBindingBits = layout.InputBindingBits,
            DescribesLamps = layout.DescribesLamps,
            WindowsLit = windowsLit,
        };
        lamp.WindowsLit = windowsLit;
        lamp.Asleep = false;
        lamp.MissNamed = false;
        // The lamp descriptions are read again for the unit just described.
        lamp.LampsRead = false;
        pass.Units = true;
        SdlDiagLog.WriteLine(reconnected
            ? $"PERIPHERAL LampArray {lamp.Label} answers again"
            : $"PERIPHERAL LampArray found {lamp.Label} {lamp.VendorId:X4}:{lamp.ProductId:X4} "
              + $"lamps={attributes.LampCount} kind={attributes.Kind} interval={attributes.MinUpdateIntervalUs}us "
              + $"ids={layout.AttributesId:X2}/{layout.RequestId:X2}/{layout.ResponseId:X2}/{layout.RangeId:X2}/"
              + $"{(layout.HasControl ? layout.ControlId.ToString("X2") : "--")} "
              + $"windowsLit={windowsLit}");
    }

    private void Reject(Lamp lamp, string why, ref Pass pass)
    {
        // A unit once described is never rejected; it is only asked again later.
        if (lamp.Unit is not null)
        {
            Miss(lamp, why, ref pass);
            return;
        }
        EndProbe(lamp);
        lamp.Rejected = true;
        SdlDiagLog.WriteLine($"PERIPHERAL LampArray {lamp.VendorId:X4}:{lamp.ProductId:X4} not used: {why}");
    }

    private void Miss(Lamp lamp, string why, ref Pass pass)
    {
        EndProbe(lamp);
        lamp.RetryAt = pass.Now + Backoff(lamp);
        pass.DueAt(lamp.RetryAt);
        // The reason is logged once per run of misses; Described resets this.
        if (lamp.MissNamed) return;
        lamp.MissNamed = true;
        SdlDiagLog.WriteLine($"PERIPHERAL LampArray {lamp.Label} is asked again later: {why}");
    }

    /// <summary>
    /// Grows with each miss: Misses 0 gives 5000 ms, 1 gives 10000 ms, 2 and later are capped at
    /// 15000 ms. The shift is capped at 4, so it cannot overflow.
    /// </summary>
    private static long Backoff(Lamp lamp)
        => Math.Min(FirstRetryMs << Math.Min(lamp.Misses++, 4), MaxRetryMs);

    private static void EndProbe(Lamp lamp)
    {
        Dispose(ref lamp.ProbeIo);
        lamp.Stage = 0;
        lamp.Attempt = 0;
    }

    // Reads whether Windows Dynamic Lighting is lighting each described unit.
    private void ReadWindowsLit(Dictionary<string, Lamp> lamps, ref Pass pass)
    {
        foreach (var lamp in lamps.Values)
        {
            if (lamp.Unit is null) continue;
            SetWindowsLit(lamp, LitNow(lamp.Path), ref pass);
        }
    }

    // Records a change in Windows' lighting of a unit and publishes it.
    private static void SetWindowsLit(Lamp lamp, bool lit, ref Pass pass)
    {
        if (lit == lamp.WindowsLit) return;
        lamp.WindowsLit = lit;
        lamp.Unit = lamp.Unit with { WindowsLit = lit };
        pass.Units = true;
        SdlDiagLog.WriteLine(lit
            ? $"PERIPHERAL LampArray {lamp.Label} is lit by Windows Dynamic Lighting"
            : $"PERIPHERAL LampArray {lamp.Label} is no longer lit by Windows Dynamic Lighting");
    }

    // A read that fails counts as lit by Windows, so PadForge stays off the
    // device.
    private bool LitNow(string path)
    {
        // A read that fails counts as lit.
        try { return _windowsLit(path); } catch { return true; }
    }

    private Guid ContainerOf(string path)
    {
        try { return _containerOf(path); } catch { return Guid.Empty; }
    }

    private void Paint(WorkerRun run, Lamp lamp, LinkTable links, ref Pass pass)
    {
        var unit = lamp.Unit;
        var path = new OutputPath(OutputFamily.LampArrayUnit, unit.Path);
        var rgb = 0;
        PeripheralOutputs.Claimant claimant = default;
        // The unit is wanted only when it is linked and a color resolves for it.
        var wanted = links.ByPath.ContainsKey(path)
            && PeripheralOutputs.TryResolveColor(path, out rgb, out claimant);
        // The OpenRGB check comes first, but a unit Windows lights falls through to the Windows
        // branch instead. Either way an owed hand-back is dropped and nothing is written.
        if (links.TakenByOpenRgb.Contains(path) && !lamp.WindowsLit)
        {
            if (lamp.Owed) { lamp.Owed = false; pass.Claims = true; }
            if (lamp.Phase == Phase.Idle) return;
            if (lamp.Claimed) SdlDiagLog.WriteLine($"PERIPHERAL LampArray {lamp.Label} lighting left to OpenRGB");
            Release(lamp, ref pass);
            return;
        }
        // Windows Dynamic Lighting on the unit always wins: PadForge lets go
        // of it without writing anything.
        if (lamp.WindowsLit)
        {
            if (lamp.Owed) { lamp.Owed = false; pass.Claims = true; }
            if (lamp.Phase == Phase.Idle) return;
            if (lamp.Claimed) SdlDiagLog.WriteLine($"PERIPHERAL LampArray {lamp.Label} lighting left to Windows Dynamic Lighting");
            Release(lamp, ref pass);
            return;
        }

        if (!wanted)
        {
            if (lamp.Phase == Phase.Idle)
            {
                // While stopping, an owed hand-back is left to the stop path.
                if (lamp.Owed && !run.Stop) PayBack(lamp, ref pass);
                return;
            }
            // A false HandBack either waits for the interval, leaving the unit claimed for the
            // next pass, or has already put the unit to sleep.
            if (lamp.Claimed && !HandBack(lamp, ref pass)) return;
            Release(lamp, ref pass);
            return;
        }
        if (run.Stop) return; // the shutdown is already taking the device back
        var framed = claimant.Keys;

        if (lamp.Phase == Phase.Idle)
        {
            lamp.Io = Open(_openClaim, unit.Path);
            if (lamp.Io is null)
            {
                Sleep(lamp, "it could not be opened", ref pass);
                return;
            }
            if (!lamp.LampsRead)
            {
                // The request for the first lamp begins the reads.
                if (!Set(lamp, LampArrayProtocol.AttributesRequest(unit.RequestId, 0)))
                {
                    Sleep(lamp, "its lamp request failed", ref pass);
                    return;
                }
                lamp.Descriptions = new List<LampDescription>(unit.LampCount);
                lamp.LampAttempt = 0;
                lamp.Rerequested = false;
                lamp.LampNextAt = pass.Now;
            }
            lamp.Phase = Phase.Reading;
        }

        if (lamp.Phase == Phase.Reading)
        {
            // A false result means more lamps are still to be read, so the phase stays Reading.
            if (!lamp.LampsRead && !ReadLamps(run, lamp, ref pass)) return;
            if (run.Stop) return;
            // ReadLamps replaces lamp.Unit, so the fresh copy is taken.
            unit = lamp.Unit;

            // The claim is recorded before the control write. A failed claim write therefore
            // passes claimSent, so the unit is still owed a hand-back.
            NoteClaimed(unit);
            s_workers.Claim(unit.Path, run);
            pass.Claims = true;
            // Control with false ends the device's autonomous mode, which takes the claim; true
            // hands it back.
            if (unit.HasControl && !Set(lamp, LampArrayProtocol.Control(unit.ControlId, false)))
            {
                Sleep(lamp, "its claim failed", ref pass, claimSent: true);
                return;
            }
            lamp.ClaimedAt = _ticks();
            // The unit gets SettleMs after the claim before the first paint.
            lamp.SettleUntil = lamp.ClaimedAt + unit.SettleMs;
            lamp.Sent = false;
            lamp.PaintFrom = 0;
            lamp.Unclosed = false;
            lamp.WindowReports = 0;
            lamp.Phase = Phase.Settling;
            lamp.Owed = false;
            SdlDiagLog.WriteLine($"PERIPHERAL LampArray {lamp.Label} lighting claimed");
        }

        if (lamp.Phase == Phase.Settling)
        {
            if (pass.Now < lamp.SettleUntil)
            {
                pass.DueAt(lamp.SettleUntil);
                return;
            }
            // Paint may write only part of the update; the Lit phase finishes it through Unclosed.
            if (!Paint(lamp, rgb, framed, full: true, ref pass)) return;
            lamp.Phase = Phase.Lit;
            lamp.Misses = 0;
            pass.DueAt(lamp.ClaimedAt + ReassertMs);
            return;
        }

        // Lit. A complete update holds on its own, so the lamps are written
        // again only when their colors change, while an update is left
        // unclosed, and once every ReassertMs.
        var frameFree = Math.Max(lamp.SentAt + unit.PaintIntervalMs,
            LampsFreeAt(lamp, unit.PaintIntervalMs));
        // A renewal falls due ReassertMs after the claim or the last renewal, since ClaimedAt
        // moves forward at each renewal.
        var due = pass.Now - lamp.ClaimedAt >= ReassertMs;
        if (!due && !lamp.Unclosed && Showing(lamp, rgb, framed))
        {
            pass.DueAt(lamp.ClaimedAt + ReassertMs);
            return;
        }
        if (pass.Now < frameFree)
        {
            // A renewal or a uniform color waits for the interval to pass;
            // per-lamp writes are paced lamp by lamp in the paint itself.
            if (due || LampColors(unit, rgb, framed) is null)
            {
                pass.DueAt(frameFree);
                return;
            }
        }
        if (due)
        {
            // The claim is restated with the renewal.
            if (unit.HasControl && !Set(lamp, LampArrayProtocol.Control(unit.ControlId, false)))
            {
                Sleep(lamp, "its claim failed", ref pass);
                return;
            }
            lamp.ClaimedAt = _ticks();
        }
        // A renewal repaints every lamp, not just the changed ones.
        if (!Paint(lamp, rgb, framed, full: due, ref pass)) return;
        if (!lamp.Unclosed && Showing(lamp, rgb, framed))
            pass.DueAt(lamp.ClaimedAt + ReassertMs);
    }

    // The per-lamp colors to show, or null when one uniform color is used:
    // no key frame, no per-light map, or lamp levels that have not been read
    // or do not match the map.
    private static int[] LampColors(LampArrayUnit unit, int rgb, KeyFrame keys)
    {
        // The level count must match the map's light count for per-lamp colors.
        if (keys is null || keys.IsEmpty || unit.Map is not { PerLight: true }
            || unit.LampLevels is null
            || unit.Map.Lights.Count != unit.LampLevels.Count)
            return null;
        return LightRenderer.Render(unit.Map, rgb, keys);
    }

    // Whether the lamps already show what the renderer would have them show.
    private static bool Showing(Lamp lamp, int rgb, KeyFrame keys)
    {
        var colors = LampColors(lamp.Unit, rgb, keys);
        // The uniform case matches only when the last paint was uniform and had the same color.
        return colors is null ? lamp.Shown is null && rgb == lamp.SentRgb
            : LightRenderer.Same(colors, lamp.Shown);
    }

    private bool Paint(Lamp lamp, int rgb, KeyFrame keys, bool full, ref Pass pass)
    {
        var unit = lamp.Unit;
        var colors = LampColors(unit, rgb, keys);
        if (colors is null)
        {
            // One color for the whole unit.
            if (!Send(lamp, rgb, ref pass)) return false;
            lamp.Shown = null;
            lamp.Unclosed = false;
            return true;
        }

        var count = colors.Length;
        var shown = lamp.Shown;
        // The first per-lamp paint is always full.
        if (shown is null) { shown = new int[count]; full = true; lamp.Shown = shown; /* nothing on it: paint everything */ }
        // A full paint resets every lamp to -1, the not-yet-shown mark, so each lamp is compared
        // as unpainted.
        if (full) Array.Fill(shown, -1);
        var changed = new List<int>(count);
        // Starting where the last write stopped, so every lamp gets its turn
        // instead of the same ones being restated.
        for (var i = 0; i < count; i++)
        {
            // The rotation order, for example with 10 lamps and PaintFrom 7: 7, 8, 9, 0, 1, ... 6.
            var lampIndex = (lamp.PaintFrom + i) % count;
            if (shown[lampIndex] != colors[lampIndex]) changed.Add(lampIndex);
        }
        if (changed.Count == 0)
        {
            // Nothing changed, but an unclosed update still needs its close:
            // the last lamp written is written again to close it.
            if (!lamp.Unclosed) return true;
            // PaintFrom sits one past the last lamp written, so this picks that lamp again. With
            // PaintFrom 0 and 10 lamps it is lamp 9.
            changed.Add((lamp.PaintFrom + count - 1) % count);
        }
        var reports = LampArrayProtocol.LampReports(unit, colors, changed);
        var interval = unit.PaintIntervalMs;
        var backToBack = LampArrayProtocol.BackToBack(unit);
        var now = _ticks();
        var offset = 0;
        if (lamp.LampSentAt?.Length != count)
        {
            lamp.LampSentAt = new long[count];
            // All lamps start far in the past so they are free at once. Half of long.MinValue
            // leaves room to add the interval without wrapping.
            Array.Fill(lamp.LampSentAt, long.MinValue / 2);
        }
        for (var i = 0; i < reports.Count; i++)
        {
            var tick = _ticks();
            // At most BackToBack reports go out per interval window. The window restarts once an
            // interval has passed since it opened.
            if (tick - lamp.WindowAt >= interval)
            {
                lamp.WindowAt = tick;
                lamp.WindowReports = 0;
            }
            if (lamp.WindowReports >= backToBack)
            {
                pass.DueAt(lamp.WindowAt + interval);
                return true;
            }
            var gate = long.MinValue;
            // A report waits until every lamp it carries has had a full interval since that lamp
            // was last written.
            for (var l = 0; l < reports[i].Lamps; l++)
                gate = Math.Max(gate, lamp.LampSentAt[changed[offset + l]] + interval);
            if (tick < gate)
            {
                pass.DueAt(gate);
                return true;
            }
            var refilled = tick - lamp.SentAt >= interval;
            var last = i == reports.Count - 1;
            // The last report waits until it may close the update, so the final write of a list
            // never leaves the update open.
            if (last && !refilled)
            {
                pass.DueAt(lamp.SentAt + interval);
                return true;
            }
            // A report is marked as completing the update when the interval
            // since the last complete update has passed and it is the last
            // report, the pass has run an interval long, or the window of
            // back-to-back reports is full.
            var close = refilled && (last || tick - now >= interval
                || lamp.WindowReports + 1 >= backToBack);
            var write = reports[i];
            if (close) LampArrayProtocol.MarkComplete(unit, write.Frame);
            if (!Set(lamp, write.Frame))
            {
                Sleep(lamp, "a color write failed", ref pass);
                return false;
            }
            lamp.WindowReports++;
            lamp.Sent = true;
            lamp.SentRgb = -1;
            lamp.Unclosed = !close;
            for (var l = 0; l < write.Lamps; l++)
            {
                shown[changed[offset + l]] = colors[changed[offset + l]];
                lamp.LampSentAt[changed[offset + l]] = tick;
            }
            offset += write.Lamps;
            // The next paint starts after the last lamp this report carried.
            lamp.PaintFrom = (changed[offset - 1] + 1) % count;
            if (close)
            {
                lamp.SentAt = _ticks();
                // Later changes go out on the next passes.
                if (!last) pass.DueAt(pass.Now); // the next write; the loop's waits bound the rate
                return true;
            }
        }
        return true;
    }

    // Reads every lamp's description, a bounded number per pass, retrying
    // an unanswered read with a growing wait. Once all are read, the lamp
    // levels, the update runs and the light map are built.
    private bool ReadLamps(WorkerRun run, Lamp lamp, ref Pass pass)
    {
        var unit = lamp.Unit;
        if (pass.Now < lamp.LampNextAt)
        {
            // Still waiting for the retry: not counted as a failed read.
            pass.DueAt(lamp.LampNextAt);
            return false;
        }
        var buffer = new byte[Math.Max(unit.FeatureLength, 29)];
        var fetched = 0;
        while (lamp.Descriptions.Count < unit.LampCount)
        {
            if (run.Stop) return false;
            // Bounds one pass: 100 lamps take four passes of 32, 32, 32 and 4.
            if (fetched == LampsPerPass)
            {
                pass.DueAt(pass.Now);
                return false;
            }
            var wanted = lamp.Descriptions.Count;
            if (!Get(lamp.Io, unit.ResponseId, buffer))
            {
                // LampAttempt resets after each answer, so every lamp gets ReadAttempts tries.
                // Giving up returns true, so the claim goes ahead with uniform painting.
                if (++lamp.LampAttempt >= ReadAttempts)
                {
                    Blind(lamp, $"lamp {wanted} did not answer");
                    return true;
                }
                lamp.LampNextAt = _ticks() + ReadRetryStepMs * lamp.LampAttempt;
                pass.DueAt(lamp.LampNextAt);
                return false;
            }
            lamp.LampAttempt = 0;
            if (!LampArrayProtocol.TryParseLampDescription(buffer, unit.InputBindingBits, out var description))
            {
                Blind(lamp, "its lamp response is shorter than 29 bytes");
                return true;
            }
            var lampId = description.LampId;
            // An answer for another lamp than the one expected: the expected
            // lamp is requested again, once.
            if (lampId != wanted)
            {
                if (lamp.Rerequested)
                {
                    Blind(lamp, $"lamp {wanted} answered as lamp {lampId} twice");
                    return true;
                }
                lamp.Rerequested = true;
                // The re-request comes back through the loop without advancing the expected lamp.
                if (!Set(lamp, LampArrayProtocol.AttributesRequest(unit.RequestId, wanted)))
                {
                    Sleep(lamp, "its lamp request failed", ref pass);
                    return false;
                }
                // A re-request is not counted against LampsPerPass.
                continue;
            }
            lamp.Rerequested = false;
            lamp.Descriptions.Add(description);
            fetched++;
        }
        // The levels are in lamp-id order, because only the expected id is ever added.
        var levels = lamp.Descriptions.Select(d => d.Levels).ToArray();
        var runs = LampArrayProtocol.BuildRuns(levels, unit.MultiUpdateSlots);
        // A device map only when the unit describes its lamps; it is copied
        // with the unit's product attached.
        var described = unit.DescribesLamps ? LampArrayProtocol.LightMapOf(lamp.Descriptions, unit.Kind) : null;
        var device = described is not null
            ? new LightMap(described.Lights, described.Source) { Product = unit.Product }
            : null;
        var map = LearnedKeyMaps.Apply(device);
        lamp.Unit = unit with { Runs = runs, LampLevels = levels, Map = map, DeviceMap = device };
        lamp.Descriptions = null;
        lamp.LampsRead = true;
        // Published before the first paint, so it already fits the lamps.
        if (map is not null)
            PeripheralLightMaps.Publish(new OutputPath(OutputFamily.LampArrayUnit, unit.Path), map);
        SdlDiagLog.WriteLine($"PERIPHERAL LampArray {lamp.Label} lamps read: {unit.LampCount},"
                             + $" painted as {LampArrayProtocol.DescribeRuns(runs)}");
        return true;
    }

    private static void Blind(Lamp lamp, string why)
    {
        // Without the lamp descriptions there is no per-lamp map.
        PeripheralLightMaps.Remove(new OutputPath(OutputFamily.LampArrayUnit, lamp.Unit.Path));
        lamp.Unit = lamp.Unit with { Runs = null, LampLevels = null, Map = null, DeviceMap = null };
        lamp.Descriptions = null;
        // Marked read so the claim can go ahead without the descriptions.
        lamp.LampsRead = true;
        SdlDiagLog.WriteLine($"PERIPHERAL LampArray {lamp.Label} lamps could not be read ({why}), painting without their level counts");
    }

    // Writes one uniform color to the whole unit.
    private bool Send(Lamp lamp, int rgb, ref Pass pass)
    {
        var frames = LampArrayProtocol.Frames(lamp.Unit, rgb);
        // The window and the per-lamp times use the moment before the first frame; SentAt uses the
        // moment after the last.
        var now = _ticks();
        foreach (var frame in frames)
            if (!Set(lamp, frame))
            {
                Sleep(lamp, "a color write failed", ref pass);
                return false;
            }
        lamp.SentRgb = rgb;
        lamp.SentAt = _ticks();
        lamp.Sent = true;
        var lampCount = lamp.Unit.LampCount;
        if (lampCount > 0)
        {
            if (lamp.LampSentAt?.Length != lampCount) lamp.LampSentAt = new long[lampCount];
            // A uniform write counts as a write of every lamp for per-lamp pacing.
            Array.Fill(lamp.LampSentAt, now);
        }
        // The frames are counted against the window that was open when the
        // first of them was written.
        if (now - lamp.WindowAt >= lamp.Unit.PaintIntervalMs)
        {
            lamp.WindowAt = now;
            lamp.WindowReports = 0;
        }
        lamp.WindowReports += frames.Length;
        return true;
    }

    // When every lamp's interval has passed since it was last written.
    private static long LampsFreeAt(Lamp lamp, int interval)
    {
        var sentAt = lamp.LampSentAt;
        // No per-lamp record means the lamps are free now.
        if (sentAt is not { Length: > 0 }) return long.MinValue;
        var last = long.MinValue;
        foreach (var at in sentAt)
            last = Math.Max(last, at);
        return last + interval;
    }

    // Hands a claimed unit back: nothing is written when Windows already
    // lights it; otherwise autonomous mode when the unit has a control
    // report, else all lamps off once the interval allows.
    private bool HandBack(Lamp lamp, ref Pass pass)
    {
        var unit = lamp.Unit;
        if (LitNow(unit.Path))
        {
            SetWindowsLit(lamp, true, ref pass);
            SdlDiagLog.WriteLine($"PERIPHERAL LampArray {lamp.Label} lighting left to Windows Dynamic Lighting");
            return true;
        }
        bool ok;
        if (unit.HasControl)
        {
            ok = Set(lamp, LampArrayProtocol.Control(unit.ControlId, true));
        }
        else
        {
            // A unit without a control report that was never written needs no all-off.
            if (!lamp.Sent) return true; // nothing on the device to take off
            var free = Math.Max(lamp.SentAt + unit.PaintIntervalMs,
                LampsFreeAt(lamp, unit.PaintIntervalMs));
            // False keeps the unit claimed, and the hand-back is tried again when the interval
            // allows.
            if (pass.Now < free) { pass.DueAt(free); return false; }
            ok = Set(lamp, LampArrayProtocol.AllOff(unit));
        }
        if (ok)
        {
            SdlDiagLog.WriteLine($"PERIPHERAL LampArray {lamp.Label} lighting handed back");
            return true;
        }
        Sleep(lamp, "its hand-back failed", ref pass);
        return false;
    }

    // Pays a hand-back still owed to an unclaimed unit: opens it, writes the
    // hand-back frame and closes it again, unless Windows lights it now.
    private void PayBack(Lamp lamp, ref Pass pass)
    {
        var unit = lamp.Unit;
        if (LitNow(unit.Path))
        {
            SetWindowsLit(lamp, true, ref pass);
            lamp.Owed = false;
            pass.Claims = true;
            return;
        }
        lamp.Io = Open(_openClaim, unit.Path);
        if (lamp.Io is null)
        {
            Sleep(lamp, "it could not be opened", ref pass);
            return;
        }
        if (!Set(lamp, HandBackFrame(unit)))
        {
            Sleep(lamp, "its hand-back failed", ref pass);
            return;
        }
        Dispose(ref lamp.Io);
        lamp.Owed = false;
        lamp.Misses = 0;
        pass.Claims = true;
        SdlDiagLog.WriteLine($"PERIPHERAL LampArray {lamp.Label} lighting handed back");
    }

    // The worker's hand-back on stop. Units taken by OpenRGB, units another
    // worker may reach, and units lit by Windows are left alone.
    private void HandBackOnStop(WorkerRun run, Lamp lamp)
    {
        var unit = lamp.Unit;
        // A unit another worker may reach is left to that worker.
        if (unit is not null &&
            (PeripheralOutputs.TakenByOpenRgb(new OutputPath(OutputFamily.LampArrayUnit, unit.Path))
             || !s_workers.MayReach(unit.Path, run)))
            return;
        // An owed hand-back goes out as a bounded one-shot write.
        if (lamp.Owed && unit is not null)
        {
            // An owed hand-back is skipped while Windows lights the unit.
            if (lamp.WindowsLit || LitNow(unit.Path)) return;
            try { _setFeatureOnce(unit.Path, HandBackFrame(unit), OneShotMs); }
            catch { }
            return;
        }
        if (!lamp.Claimed || lamp.Io is null || lamp.Asleep ||
            // Windows lights the unit, so nothing is written.
            lamp.WindowsLit || LitNow(unit.Path))
            return;

        var unitNow = lamp.Unit;
        if (unitNow.HasControl)
        {
            // Autonomous mode gives the lighting back to the device.
            Set(lamp, LampArrayProtocol.Control(unitNow.ControlId, true));
            return;
        }
        if (!lamp.Sent) return;
        var free = Math.Max(lamp.SentAt + unitNow.PaintIntervalMs,
            LampsFreeAt(lamp, unitNow.PaintIntervalMs));
        var wait = free - _ticks();
        // The wait is capped at one second so a stop is not held long.
        if (wait > 0) _pause((int)Math.Min(wait, 1000));
        // The result is ignored; this is the last attempt.
        Set(lamp, LampArrayProtocol.AllOff(unitNow));
    }

    // Lets go of a unit: closes its handle and forgets what was painted.
    private static void Release(Lamp lamp, ref Pass pass)
    {
        if (lamp.Claimed) pass.Claims = true;
        Dispose(ref lamp.Io);
        lamp.Phase = Phase.Idle;
        lamp.Descriptions = null;
        lamp.Shown = null;
        lamp.Sent = false;
        lamp.Unclosed = false;
        lamp.PaintFrom = 0;
        lamp.LampSentAt = null;
    }

    // A write or open failed: the unit is released and put to sleep until
    // it is described again, and a rescan is requested. A unit that was
    // claimed, or whose claim was sent, is still owed a hand-back.
    private void Sleep(Lamp lamp, string why, ref Pass pass, bool claimSent = false)
    {
        if (lamp.Claimed | claimSent)
        {
            lamp.Owed = true;
            pass.Claims = true;
        }
        Release(lamp, ref pass);
        lamp.Asleep = true;
        lamp.LampsRead = false;
        // Only the update runs are dropped. The map and levels stay until the lamps are read
        // again.
        lamp.Unit = lamp.Unit with { Runs = null };
        EndProbe(lamp);
        // An asleep unit is described again from RetryAt.
        lamp.RetryAt = pass.Now + Backoff(lamp);
        pass.DueAt(lamp.RetryAt);
        pass.Units = true;
        pass.Failed = true;
        SdlDiagLog.WriteLine($"PERIPHERAL LampArray {lamp.Label} is asleep: {why}");
    }

    private static IHidReportChannel Open(Func<string, IHidReportChannel> open, string path)
    {
        try { return open(path); }
        catch { return null; }
    }

    private static bool Set(Lamp lamp, byte[] frame)
    {
        // A missing handle counts as a failed write.
        try { return lamp.Io is not null && lamp.Io.SetFeature(frame); }
        catch { return false; }
    }

    private static bool Get(IHidReportChannel io, byte reportId, byte[] buffer)
    {
        try { return io is not null && io.GetFeature(reportId, buffer); }
        catch { return false; }
    }

    private static void Dispose(ref IHidReportChannel io)
    {
        // The field is cleared before disposing, so the channel cannot be disposed twice through
        // it even if Dispose throws.
        var channel = io;
        io = null;
        if (channel is null) return;
        try { channel.Dispose(); }
        catch { }
    }

    // What hands a unit back: autonomous mode when it has a control report,
    // all lamps off otherwise.
    private static byte[] HandBackFrame(LampArrayUnit unit)
        => unit.HasControl
            ? LampArrayProtocol.Control(unit.ControlId, true)
            : LampArrayProtocol.AllOff(unit);

    // ---- Published state. The unit list is sorted by key so its order is
    // stable across passes.

    // Recorded before the report that claims the device, so a stop arriving
    // between the two still hands it back. The entries are immutable, so a
    // reader needs no lock.
    private void NoteClaimed(LampArrayUnit unit)
    {
        var claimed = Volatile.Read(ref _claimed);
        // A path already recorded is not recorded twice.
        foreach (var (entry, _) in claimed)
        {
            if (string.Equals(entry, unit.Path, StringComparison.OrdinalIgnoreCase)) return;
        }
        // A new array is built instead of changing the old one, so readers holding the old array
        // never see it half-written.
        var grown = new (string Path, byte[] Frame)[claimed.Length + 1];
        claimed.CopyTo(grown, 0);
        grown[claimed.Length] = (unit.Path, HandBackFrame(unit));
        Volatile.Write(ref _claimed, grown);
    }

    private void PublishClaimed(WorkerRun run, Dictionary<string, Lamp> lamps)
    {
        if (!InCharge(run)) return;
        var list = new List<(string Path, byte[] Frame)>();
        foreach (var lamp in lamps.Values)
            if (lamp.Claimed || lamp.Owed)
                list.Add((lamp.Path, HandBackFrame(lamp.Unit)));
        // Rebuilt from the lamps, this replaces whatever NoteClaimed added.
        Volatile.Write(ref _claimed, list.Count == 0 ? NoClaims : list.ToArray());
    }

    private void Publish(WorkerRun run, Dictionary<string, Lamp> lamps, bool scanned)
    {
        if (!InCharge(run)) return;
        var list = new List<DirectUnit>();
        foreach (var lamp in lamps.Values)
        {
            if (lamp.Unit is null) continue;
            list.Add(new DirectUnit(OutputFamily.LampArrayUnit, lamp.Unit.Path, lamp.Unit.ContainerId,
                lamp.Unit.VendorId, lamp.Unit.ProductId)
            {
                Name = lamp.Unit.Name,
                Kind = lamp.Unit.Kind,
                WindowsLit = lamp.WindowsLit,
                Asleep = lamp.Asleep,
            });
        }
        // Sorted by key, so the order stays the same from pass to pass.
        list.Sort((a, b) => string.Compare(a.Key, b.Key, StringComparison.OrdinalIgnoreCase));
        Volatile.Write(ref _snapshot, new DirectBackendSnapshot(list.ToArray(), scanned));
        try { SnapshotChanged?.Invoke(); }
        catch { }
    }

    // The injection points; each defaults in the constructor.
    internal sealed class Seams
    {
        public ILampArrayDescriptors Descriptors { get; init; }
        public Func<string, IHidReportChannel> OpenQuery { get; init; }
        public Func<string, IHidReportChannel> OpenClaim { get; init; }
        public Func<string, Guid> ContainerOf { get; init; }
        public Func<string, bool> WindowsLit { get; init; }
        public Func<long> Ticks { get; init; }
        public Func<string, byte[], int, bool> SetFeatureOnce { get; init; }
        public Action<int> Pause { get; init; }
        public Func<Thread, int, bool> Join { get; init; }
        /// <summary>
        /// The constructor raises this to at least 1 ms.
        /// </summary>
        public int IdleTickMs { get; init; } = LampArrayBackend.IdleTickMs;
        public int PredecessorJoinMs { get; init; } = LampArrayBackend.PredecessorJoinMs;
        public int StopJoinMs { get; init; } = LampArrayBackend.StopJoinMs;
    }
}
