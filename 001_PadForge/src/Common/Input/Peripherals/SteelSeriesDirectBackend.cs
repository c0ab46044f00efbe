using Microsoft.Win32;
using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Drives SteelSeries lighting directly over HID while neither SteelSeries GG nor OpenRGB holds the unit:
/// output reports or feature reports depending on the family, with echoes awaited where the family
/// answers, and a generation query for the gated families.
///
/// One worker thread serves every unit. It claims a unit when a link puts light on it, paints single
/// colours or per-key frames from the learned light maps, and hands the lighting back when the light
/// is no longer wanted, when the unit fails, or when the worker stops.
/// </summary>
internal sealed class SteelSeriesDirectBackend : IDirectUnitBackend, System.IDisposable {
    /// <summary>The tick while a unit is being answered or painted.</summary>
    internal const int ActiveTickMs = 10;

    /// <summary>
    /// ReadLimit caps the reports one non-blocking read takes in a pass, so a chatty unit cannot
    /// hold the worker; all times are milliseconds on the _ticks clock.
    /// </summary>
    internal const int IdleTickMs = 100, PredecessorJoinMs = 5000, StopJoinMs = 3000, PanicJoinMs = 250,
                       WriteTimeoutMs = 200, OneShotMs = 200, EchoTimeoutMs = 250, QuietMs = 1000,
                       QueryTimeoutMs = 100, RetryMs = 5000, ContainerRetryMs = 1000, ReadLimit = 32;

    // A reply starting 40 ff: the unit is not listening.
    internal const byte MouseOffReply = 0x40, MouseOffFlag = 0xFF;

    /// <summary>
    /// A packed colour is never negative, so -1 never matches a wanted colour and marks nothing
    /// sent.
    /// </summary>
    private const int NoColor = -1;

    // The commands that ask a keyboard for its region and for its serial.
    private const byte RegionCommand = 0xF5, SerialCommand = 0xFF;

    private readonly System.Func<string, IHidReportChannel> _open;
    private readonly System.Func<string, System.Guid> _containerOf;
    private readonly System.Func<long> _ticks;
    private readonly System.Func<string, byte[], int, bool> _writeOnce;
    private readonly int _activeTickMs, _idleTickMs, _predecessorJoinMs, _stopJoinMs;
    /// <summary>
    /// Static, so the succession spans every instance: a worker of a new back end enters after one
    /// of an old back end.
    /// </summary>
    private static readonly WorkerSuccession s_workers = new();
    private System.Collections.Generic.IReadOnlyList<HidCollectionInfo> _present; // reference swap
    private System.Threading.Thread _thread;
    private System.Threading.Thread _worker;
    private volatile WorkerRun _run; // per worker, so a race cannot hand one generation's run to another
    private int _disposed;
    private int _passes, _waitMs;

    public SteelSeriesDirectBackend() : this(null, null, null, null,
        ActiveTickMs, IdleTickMs, PredecessorJoinMs, StopJoinMs, powerEvents: true) { }

    private readonly bool _powerEvents;
    private int _resumed;

    // The hand-back frames of every unit painted, for ReleaseClaimedNow to send when the worker cannot.
    private (string path, byte[][] frames)[] _recorded = System.Array.Empty<(string, byte[][])>();

    /// <summary>
    /// A null delegate falls back to the real HID, container lookup or clock; power events default
    /// off, so only the public constructor hooks SystemEvents.
    /// </summary>
    internal SteelSeriesDirectBackend(
        System.Func<string, IHidReportChannel> open,
        System.Func<string, System.Guid> containerOf,
        System.Func<long> ticks,
        System.Func<string, byte[], int, bool> writeOnce,
        int activeTickMs,
        int idleTickMs,
        int predecessorJoinMs = PredecessorJoinMs,
        int stopJoinMs = StopJoinMs,
        bool powerEvents = false) {
        _open = open ?? HidReportChannel.Open;
        _containerOf = containerOf ?? AudioPassthroughService.DevicePathContainerId;
        _ticks = ticks ?? (() => System.Environment.TickCount64);
        _writeOnce = writeOnce ?? HidReportChannel.WriteOutputOnce;
        _activeTickMs = activeTickMs;
        _idleTickMs = idleTickMs;
        _predecessorJoinMs = predecessorJoinMs;
        _stopJoinMs = stopJoinMs;
        _powerEvents = powerEvents;
    }

    public OutputFamily Family => OutputFamily.SteelSeriesUnit;

    private readonly System.Threading.AutoResetEvent _wake = new(false);
    private DirectBackendSnapshot _snapshot = DirectBackendSnapshot.NotScanned;

    public DirectBackendSnapshot Snapshot => System.Threading.Volatile.Read(ref _snapshot);
    public event System.Action SnapshotChanged;
    public event System.Action RescanRequested;

    internal int PassCount => System.Threading.Volatile.Read(ref _passes);
    internal int WaitMs => System.Threading.Volatile.Read(ref _waitMs);
    internal bool WorkerAlive => System.Threading.Volatile.Read(ref _worker)?.IsAlive == true;
    internal (string path, byte[][] frames)[] Recorded => System.Threading.Volatile.Read(ref _recorded);

    public void Start() {
        if (System.Threading.Volatile.Read(ref _disposed) != 0 || _thread != null) return;
        // The run is created before the thread and captured by it, so the worker keeps its own run
        // even after _run moves on.
        var run = new WorkerRun();
        _run = run;
        // The list is cleared so the new worker scans nothing until the next Rescan.
        System.Threading.Volatile.Write(ref _present, null);
        System.Threading.Volatile.Write(ref _snapshot, DirectBackendSnapshot.NotScanned);
        _thread = new System.Threading.Thread(() => Worker(run)) { IsBackground = true, Name = "PeripheralSteelSeries" };
        System.Threading.Volatile.Write(ref _worker, _thread);
        _thread.Start();
        PeripheralOutputs.LightingChanged += Wake;
        PeripheralOutputs.LinksChanged += Wake;
        LearnedKeyMaps.Changed += OnLearned;
        if (_powerEvents) SystemEvents.PowerModeChanged += OnPowerMode;
    }

    /// <summary>
    /// Handlers come off first so no more wakes arrive; a thread still running after the join keeps
    /// its run with the stop flag set.
    /// </summary>
    public void Stop() {
        PeripheralOutputs.LightingChanged -= Wake;
        PeripheralOutputs.LinksChanged -= Wake;
        LearnedKeyMaps.Changed -= OnLearned;
        if (_powerEvents) SystemEvents.PowerModeChanged -= OnPowerMode;
        if (_thread == null) return;
        _run.Stop = true;
        Wake();
        try { _thread.Join(_stopJoinMs); }
        catch { }
        _thread = null;
        _run = null;
    }

    public void Rescan(System.Collections.Generic.IReadOnlyList<HidCollectionInfo> present) {
        if (present == null) return; // the enumeration failed and says so with null
        System.Threading.Volatile.Write(ref _present, present);
        Wake();
    }

    public void SignalStop() {
        var run = _run;
        if (run != null) run.Stop = true;
        Wake();
    }

    public void ReleaseClaimedNow(long deadline) {
        var run = _run;
        if (run != null) run.Stop = true;
        Wake();
        var remaining = deadline - _ticks();
        // The worker gets up to 250 ms, or what is left of the deadline if less, to hand back
        // itself before the recorded frames are written here.
        if (remaining > 0)
            try { _thread?.Join((int)System.Math.Min(remaining, PanicJoinMs)); } catch { }
        // The records are taken in one exchange, so this path sends each set at most once.
        foreach (var (path, frames) in System.Threading.Interlocked.Exchange(ref _recorded, System.Array.Empty<(string, byte[][])>())) {
            if (LeftToVendorProgram(new OutputPath(OutputFamily.SteelSeriesUnit, path))) continue;
            foreach (var frame in frames) {
                remaining = deadline - _ticks();
                if (remaining <= 0) return;
                // Each write's timeout is cut to what remains of the deadline, and writing stops
                // once it has passed.
                try { _writeOnce(path, frame, (int)System.Math.Min(remaining, WriteTimeoutMs)); }
                catch { }
            }
        }
    }

    private void OnPowerMode(object sender, PowerModeChangedEventArgs e) {
        if (e.Mode == PowerModes.Resume) NoteResume();
    }

    private void OnLearned(object sender, System.EventArgs e) => Wake();

    /// <summary>The units lose their lighting with the machine and report nothing about it, so after a resume every open unit claims and paints again.</summary>
    internal void NoteResume() {
        System.Threading.Interlocked.Exchange(ref _resumed, 1);
        Wake();
    }

    /// <summary>Dispose closes the event, and a back end lives to process exit, so a late publication gets swallowed here.</summary>
    internal void Wake() {
        try { _wake.Set(); }
        catch (System.ObjectDisposedException) { }
    }

    private void Worker(WorkerRun run) {
        s_workers.Enter(run, _predecessorJoinMs, "SteelSeries");
        var units = new System.Collections.Generic.List<Unit>();
        try {
            System.Collections.Generic.IReadOnlyList<HidCollectionInfo> last = null;
            while (!run.Stop) {
                var now = _ticks();
                var changed = false;
                var failed = false;
                var due = long.MaxValue;
                var present = System.Threading.Volatile.Read(ref _present);
                // Lists are compared by reference: Rescan must hand over a new list to be noticed.
                if (present != null && !ReferenceEquals(present, last)) {
                    // The first list always publishes, even an empty one, so the snapshot leaves
                    // NotScanned.
                    changed = Scan(units, present, now) || last == null;
                    last = present;
                }
                if (changed || LearnedKeyMaps.Version != _mapsVersion) SyncMaps(units);
                var links = PeripheralOutputs.Links;
                // A resume makes every open unit claim and paint again, on the first pass after it.
                var wakes = System.Threading.Interlocked.Exchange(ref _resumed, 0) != 0;
                foreach (var unit in units) {
                    if (run.Stop) break;
                    if (wakes && unit.Io != null) unit.Reassert = true;
                    // The clock is read per unit, because serving an earlier unit can block on
                    // writes.
                    Serve(run, unit, links, _ticks(), ref changed, ref failed, ref due);
                }
                if (changed) Publish(units);
                // A failed unit asks for a rescan so the device list catches up with a unit that
                // dropped.
                if (failed) {
                    try { RescanRequested?.Invoke(); } catch { }
                }
                // Sleep is the idle tick with nothing due, else the time to the earliest due
                // clamped to 1..idle: due in 3 ms sleeps 3, overdue sleeps 1 so the loop never
                // spins at 0, due in 500 ms sleeps 100.
                var sleep = due == long.MaxValue ? _idleTickMs : (int)System.Math.Clamp(due - _ticks(), 1, _idleTickMs);
                System.Threading.Volatile.Write(ref _waitMs, sleep);
                System.Threading.Interlocked.Increment(ref _passes);
                try { _wake.WaitOne(sleep); }
                catch (System.ObjectDisposedException) when (run.Stop) { break; } // Stop closed the handle
            }
        } catch (System.Exception e) {
            SdlDiagLog.WriteLine("PERIPHERAL SteelSeries worker fault: " + e.GetType().Name);
        } finally {
            // The worker has no later pass, so the hand-back here blocks; left only takes the
            // wake-up times Release would set.
            foreach (var unit in units) if (unit.Io != null) {
                var left = long.MaxValue;
                // A successor that has claimed this node is not disturbed by our hand-back;
                // only closing our own channel remains.
                if (s_workers.MayReach(unit.Path, run)) {
                    try { Release(unit, new OutputPath(OutputFamily.SteelSeriesUnit, unit.Path), _ticks(), true, ref left, out _); }
                    catch { }
                }
                Close(unit);
            }
            // Owed hand-backs are written one-shot, without opening a channel, unless a successor
            // has the node or a vendor program holds it.
            foreach (var unit in units) if (unit.Owed != null) {
                if (s_workers.MayReach(unit.Path, run) && !LeftToVendorProgram(new OutputPath(OutputFamily.SteelSeriesUnit, unit.Path)))
                    foreach (var frame in unit.Owed) try { _writeOnce(unit.Path, frame.Buffer, WriteTimeoutMs); } catch { }
                ClearOwed(unit);
            }
            // Only a worker still holding the succession clears the shared records, snapshot and
            // published maps, so one superseded does not wipe its successor's.
            if (s_workers.Holds(run)) {
                System.Threading.Volatile.Write(ref _recorded, System.Array.Empty<(string, byte[][])>());
                System.Threading.Volatile.Write(ref _snapshot, DirectBackendSnapshot.NotScanned);
                // The published light maps go, so the next worker publishes its own.
                foreach (var path in _maps.Keys) PeripheralLightMaps.Remove(new OutputPath(OutputFamily.SteelSeriesUnit, path));
                _maps.Clear();
                _mapsVersion = -1;
            }
        }
    }

    /// <summary>
    /// Units are matched by path, ignoring case; a unit with an open channel keeps its plan, so the
    /// plan never changes under a live session.
    /// </summary>
    private bool Scan(System.Collections.Generic.List<Unit> units, System.Collections.Generic.IReadOnlyList<HidCollectionInfo> present, long now) {
        var changed = false;
        foreach (var collection in present) {
            if (collection?.Path == null || !SteelSeriesDirectProtocol.TryPlan(collection, out var plan)) continue;
            Unit unit = null;
            foreach (var u in units) if (string.Equals(u.Path, collection.Path, System.StringComparison.OrdinalIgnoreCase)) { unit = u; break; }
            if (unit == null) {
                unit = new Unit { Path = collection.Path, ProductId = collection.ProductId, Plan = plan };
                LookUpContainer(unit, now);
                units.Add(unit);
                changed = true;
                SdlDiagLog.WriteLine($"PERIPHERAL SteelSeries found {unit.ProductId:X4} {plan.Info.Family} interface={plan.Info.Interface} color={plan.ColorReport}");
            } else if (unit.Io == null) unit.Plan = plan;
            unit.Seen = true;
        }
        // Walked backwards so RemoveAt skips nothing; a unit gone from the list loses any owed
        // hand-back and is closed without one.
        for (var i = units.Count - 1; i >= 0; i--) {
            var unit = units[i];
            if (unit.Seen) unit.Seen = false;
            else { ClearOwed(unit); Close(unit); units.RemoveAt(i); changed = true; }
        }
        return changed;
    }

    /// <summary>Looks up the unit's container; an unknown one is tried again a second later.</summary>
    private bool LookUpContainer(Unit unit, long now) {
        System.Guid container;
        // A lookup that throws counts as unknown; the retry time is set either way.
        try { container = _containerOf(unit.Path); } catch { container = System.Guid.Empty; }
        unit.Container = container;
        unit.ContainerRetryAt = now + ContainerRetryMs;
        return container != System.Guid.Empty;
    }

    private void Publish(System.Collections.Generic.List<Unit> units) {
        var snapshot = new DirectUnit[units.Count];
        for (var i = 0; i < snapshot.Length; i++) {
            var unit = units[i];
            snapshot[i] = new DirectUnit(OutputFamily.SteelSeriesUnit, unit.Path, unit.Container,
                SwitchDevice.SteelSeriesVid, unit.ProductId) {
                Name = SteelSeriesDirectProtocol.NameOf(unit.ProductId),
                Asleep = unit.Asleep,
                SteadyColorsOnly = unit.Plan.Info.HoldMs > 0,
            };
        }
        System.Threading.Volatile.Write(ref _snapshot, new DirectBackendSnapshot(snapshot, true));
        // A handler's exception is swallowed so the worker carries on.
        try { SnapshotChanged?.Invoke(); } catch { }
    }

    /// <summary>Moves the worker's wake-up earlier when a unit must be served sooner.</summary>
    private static void Soonest(ref long due, long at) { if (at < due) due = at; }

    private void Serve(WorkerRun run, Unit unit, LinkTable links, long now, ref bool changed, ref bool failed, ref long due) {
        if (unit.Container == System.Guid.Empty && now >= unit.ContainerRetryAt && LookUpContainer(unit, now)) changed = true;
        if (unit.Container == System.Guid.Empty) Soonest(ref due, unit.ContainerRetryAt);
        var unitPath = new OutputPath(OutputFamily.SteelSeriesUnit, unit.Path);
        if (unit.Asleep) {
            // The unit went back to vendor software; the wire is not ours any more.
            if (unit.Owed != null && LeftToVendorProgram(unitPath)) ClearOwed(unit);
            if (now >= unit.RetryAt) {
                // A unit owing a hand-back proves it is back only by taking that hand-back;
                // otherwise opening is enough.
                if (unit.Owed != null ? PayBack(unit) : Answers(unit)) {
                    unit.Asleep = false;
                    changed = true;
                    SdlDiagLog.WriteLine($"PERIPHERAL SteelSeries {unit.ProductId:X4} answers again");
                } else unit.RetryAt = now + RetryMs;
            }
            if (unit.Asleep) { Soonest(ref due, unit.RetryAt); return; }
        }
        var rgb = 0;
        PeripheralOutputs.Claimant claimant = default;
        // Light is wanted only when a link names the unit and a colour resolves for it.
        var wants = links.ByPath.ContainsKey(unitPath) && PeripheralOutputs.TryResolveColor(unitPath, out rgb, out claimant);
        if (!wants) {
            // A lost hand-back goes through Fail so it is kept owed; a finished one closes the
            // channel.
            if (unit.Io != null && Release(unit, unitPath, now, false, ref due, out var lost)) {
                if (lost) Fail(unit, now, "hand-back failed", ref changed, ref failed, ref due);
                else Close(unit);
            }
            return;
        }
        // After a stop nothing is opened or painted; the hand-back is left to the worker's exit.
        if (run.Stop) return;
        if (unit.Io == null) {
            if (!Open(unit, now)) { Fail(unit, now, "did not open for read and write", ref changed, ref failed, ref due); return; }
            // The node is claimed right after opening, before any write, so an earlier worker's
            // cleanup stops reaching it.
            s_workers.Claim(unit.Path, run); // the node is this worker's from here on
            if (!AskVersion(unit, now)) { Fail(unit, now, "write failed", ref changed, ref failed, ref due); return; }
        }
        if (!Paint(run,unit, rgb, claimant.Keys, claimant.KeepsChanging, now, ref due)) Fail(unit, now, "write failed", ref changed, ref failed, ref due);
    }

    /// <summary>Asleep units, which hold nothing over the wire: opening is all the proof there is.</summary>
    private bool Answers(Unit unit) {
        IHidReportChannel io = null;
        try { io = _open(unit.Path); } catch { }
        // A feature-only channel counts as not answering, since painting cannot go through it.
        var alive = io != null && !io.FeatureOnly;
        try { io?.Dispose(); } catch { }
        return alive;
    }

    private bool PayBack(Unit unit) {
        IHidReportChannel io = null;
        try { io = _open(unit.Path); } catch { }
        var succeeded = io != null && !io.FeatureOnly;
        if (succeeded) {
            // The && stops the remaining sends after the first failure, and the owed frames are
            // kept for the next try.
            foreach (var frame in unit.Owed) succeeded = succeeded && Send(io, frame);
            var info = unit.Plan.Info;
            // The next session waits out the gap, or the echo timeout where the family echoes,
            // after the hand-back.
            unit.NextAt = _ticks() + (info.Echoes ? System.Math.Max(info.GapMs, EchoTimeoutMs) : info.GapMs);
        }
        try { io?.Dispose(); } catch { }
        if (!succeeded) return false;
        ClearOwed(unit);
        SdlDiagLog.WriteLine($"PERIPHERAL SteelSeries {unit.ProductId:X4} lighting handed back, owed since it failed");
        return true;
    }

    private bool Open(Unit unit, long now) {
        IHidReportChannel io = null;
        try { io = _open(unit.Path); } catch { }
        // A channel that only takes feature reports cannot be painted through.
        if (io == null || io.FeatureOnly) { try { io?.Dispose(); } catch { } return false; }
        unit.Io = io;
        unit.Querying = false;
        unit.Gen3 = false;
        unit.Recorded = false;
        unit.Lit = false;
        unit.ClaimSent = false;
        unit.Reassert = false;
        unit.Announced = false;
        unit.Queue = null;
        unit.Holding = false;
        // A later NextAt left by a hand-back still holds, so a fresh session does not write into
        // the gap.
        unit.NextAt = System.Math.Max(unit.NextAt, now);
        unit.SentRgb = NoColor;
        unit.SentColors = null;
        unit.SentMap = null;
        unit.QueueColors = null;
        unit.QueueMap = null;
        // Answers owed to an earlier session are not waited on.
        unit.AskingSku = false;
        unit.Awaiting = false;
        unit.MouseOff = false;
        unit.QuietUntil = now;
        return true;
    }

    /// <summary>Asks a gated family for its generation; a family that need not be asked is done at once.</summary>
    private bool AskVersion(Unit unit, long now) {
        // A unit without input reports cannot answer, so it is not asked and stays on the older
        // generation.
        if (!unit.Plan.Info.Gated || unit.Io.InputReportLength <= 0) return true;
        // A stale reply is drained so it cannot pass for the answer.
        Drain(unit);
        if (!Send(unit, SteelSeriesDirectProtocol.VersionQuery())) return false;
        unit.Querying = true;
        unit.QueryUntil = now + QueryTimeoutMs;
        return true;
    }

    private bool Paint(WorkerRun run, Unit unit, int rgb, KeyFrame keys, bool keepsChanging, long now, ref long due) {
        var info = unit.Plan.Info;
        if (unit.Querying) {
            ReadVersion(unit, now);
            if (unit.Querying) {
                Soonest(ref due, now + _activeTickMs); // scanned at the movement tick, it must not sit for the repaint gap
                return true;
            }
        }
        // SkuAsked is not reset when a channel opens, so a keyboard's SKU is asked once while the
        // unit stays listed.
        if (info.PerKey && !unit.SkuAsked && !unit.AskingSku && !AskSku(unit, now)) return false;
        if (unit.AskingSku) ReadSku(unit, now);
        if (unit.AskingSku) {
            Soonest(ref due, now + _activeTickMs); // scanned at the movement tick, it must not sit for the repaint gap
            return true;
        }
        // The drawing needs a light per painted key; a device without such a map stays on the single-colour paths.
        var map = MapOf(unit);
        int[] colors = null;
        var fill = rgb;
        if (map != null && keys != null && !keys.IsEmpty) { colors = LightRenderer.Render(map, rgb, keys); fill = LightRenderer.Fill(rgb, keys); }
        if (unit.Awaiting) {
            switch (ReadEcho(unit, now)) {
                case Echo.Failed: return false;
                case Echo.Waiting:
                    Soonest(ref due, now + _activeTickMs);
                    return true;
                case Echo.Answered:
                    unit.Awaiting = false;
                    unit.MouseOff = false;
                    unit.NextAt = now + info.GapMs;
                    // The sent colours are recorded only once the whole queue is out.
                    if (unit.Queue != null && unit.Next == unit.Queue.Length) Finish(unit);
                    break;
                case Echo.MouseOff: NotListening(unit, now, mouseOff: true); break;
                default: NotListening(unit, now, mouseOff: false); break;
            }
        }
        // A unit that said it is not listening is left alone for its quiet second.
        if (now < unit.QuietUntil) {
            Soonest(ref due, unit.QuietUntil);
            return true;
        }
        if (unit.Queue == null) {
            // The held frame is decided before the start is computed: StartAt reads it.
            NoteHeld(unit, info, rgb, map, colors, fill, now);
            var startAt = StartAt(unit, info, rgb, map, colors, fill, keepsChanging, now);
            if (now < startAt) {
                Soonest(ref due, startAt);
                return true;
            }
            // A resume or an expired claim sends the claim again.
            if (unit.Reassert || (unit.ClaimSent && info.ReassertMs > 0 && now - unit.ClaimAt >= info.ReassertMs)) unit.ClaimSent = false;
            unit.Reassert = false;
            var claim = unit.ClaimSent ? SteelSeriesDirectProtocol.NoFrames : info.Claim(unit.Gen3);
            // The claim, when owed, goes ahead of the colour frames.
            var hold = colors == null ? info.Color(unit.Plan.ColorReport, unit.Gen3, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb) :
                info.Paint(unit.Plan.ColorReport, unit.Gen3, map.Lights, colors, fill);
            // The queue holds the claim frames, then the colour frames; rgb is read as 0xRRGGBB,
            // so 0xFF8000 gives red 255, green 128 and blue 0.
            var queue = new SteelSeriesFrame[claim.Length + hold.Length];
            claim.CopyTo(queue, 0);
            hold.CopyTo(queue, claim.Length);
            unit.Queue = queue;
            unit.Next = 0;
            unit.ClaimFrames = claim.Length;
            unit.QueueRgb = rgb;
            unit.QueueColors = colors;
            unit.QueueMap = map;
            unit.QueueFill = fill;
        }
        // Without echoes one frame goes per GapMs: with a GapMs of 20, a queue of three frames
        // takes about 40 ms across passes, and a GapMs of 0 sends them all in one pass.
        while (unit.Queue != null && !unit.Awaiting && unit.Next < unit.Queue.Length && now >= unit.NextAt) {
            if (run.Stop) return true;
            var frame = unit.Queue[unit.Next];
            // The hand-back frames are recorded before the first frame goes out, so
            // ReleaseClaimedNow has them even if the worker never reaches its own hand-back.
            if (!unit.Recorded) Record(unit);
            // Old reports are drained first so a leftover reply is not taken for this frame's
            // echo.
            if (info.Echoes && !Drain(unit)) return false;
            if (run.Stop) return true;
            // Lit is set before the write, so a write that fails still owes the hand-back through
            // Fail.
            unit.Lit = true;
            if (!Send(unit, frame)) return false;
            // PaintAt marks the first colour frame after any claim frames; the repaint gap and the
            // reassert interval count from it.
            if (unit.Next == unit.ClaimFrames) unit.PaintAt = now;
            unit.Next++;
            // With no claim owed, ClaimFrames is 0 and Next is never 0 after the increment, so
            // ClaimSent and ClaimAt stay as the earlier claim left them, and PaintAt is set on the
            // first frame.
            if (unit.Next == unit.ClaimFrames) { unit.ClaimSent = true; unit.ClaimAt = now; }
            if (info.Echoes) {
                // What was sent answers under its own command byte; leftovers are ignored until then.
                unit.Awaiting = true;
                unit.AwaitCommand = frame.Command;
                unit.AwaitUntil = now + EchoTimeoutMs;
                unit.NextAt = unit.AwaitUntil;
                // A timeout falls through here with Awaiting still set; the next pass reads
                // TimedOut again and the default case there treats the unit as not listening.
                switch (ReadEcho(unit, now)) {
                    case Echo.Failed: return false;
                    case Echo.Answered: unit.Awaiting = false; unit.MouseOff = false; unit.NextAt = now + info.GapMs; if (unit.Next == unit.Queue.Length) Finish(unit); break;
                    case Echo.MouseOff: NotListening(unit, now, mouseOff: true); break;
                }
            } else {
                unit.NextAt = now + info.GapMs;
                if (unit.Next == unit.Queue.Length) Finish(unit);
            }
        }
        if (now < unit.QuietUntil) Soonest(ref due, unit.QuietUntil);
        else if (unit.Awaiting) Soonest(ref due, now + _activeTickMs);
        else if (unit.Queue != null) Soonest(ref due, unit.NextAt);
        else Soonest(ref due, StartAt(unit, info, rgb, map, colors, fill, keepsChanging, now));
        return true;
    }

    /// <summary>
    /// When the next paint may start: at once for the first and after a resume, after the repaint gap
    /// (and any hold) for a frame not yet shown, and at the reassert interval for one already shown.
    /// MAX_VALUE for a changing scene on a family that shows only steady colours, or nothing left to do.
    /// </summary>
    private static long StartAt(Unit unit, SteelSeriesFamilyInfo info, int rgb, LightMap map, int[] colors, int fill, bool keepsChanging, long now) {
        // A family with a hold never chases a changing scene; it only paints colours that stay
        // put.
        if (info.HoldMs > 0 & keepsChanging) return long.MaxValue;
        long due;
        // Example: PaintAt 1000, RepaintMs 50, HoldMs 300 and a hold armed at 1200 make the next
        // paint due at the larger of 1050 and 1500, so 1500, and never before NextAt.
        if (unit.SentRgb == NoColor || unit.Reassert) due = now;
        else if (!Showing(unit, rgb, map, colors, fill)) due = System.Math.Max(unit.PaintAt + info.RepaintMs,
            unit.Holding ? unit.HeldSince + info.HoldMs : 0);
        else due = info.ReassertMs > 0 ? unit.PaintAt + info.ReassertMs : long.MaxValue;
        return due == long.MaxValue ? due : System.Math.Max(due, unit.NextAt);
    }

    /// <summary>A colour not yet shown arms its hold; one already shown waits for nothing.</summary>
    private static void NoteHeld(Unit unit, SteelSeriesFamilyInfo info, int rgb, LightMap map, int[] colors, int fill, long now) {
        if (info.HoldMs <= 0) return;
        if (Showing(unit, rgb, map, colors, fill)) { unit.Holding = false; return; }
        // The hold restarts only when the wanted colour or frame differs from the one already
        // held, so a colour kept steady ripens after HoldMs.
        if (unit.Holding && (colors == null
                ? unit.HeldColors == null && rgb == unit.HeldRgb
                : unit.HeldColors != null && ReferenceEquals(unit.HeldMap, map) && fill == unit.HeldFill && LightRenderer.Same(colors, unit.HeldColors))) return;
        unit.Holding = true;
        unit.HeldRgb = rgb;
        unit.HeldColors = colors;
        unit.HeldMap = map;
        unit.HeldFill = fill;
        unit.HeldSince = now;
    }

    /// <summary>
    /// Maps are compared by reference: a relearned map makes the frame count as not shown, even
    /// with the same colours.
    /// </summary>
    private static bool Showing(Unit unit, int rgb, LightMap map, int[] colors, int fill) => colors != null
        ? unit.SentColors != null && ReferenceEquals(unit.SentMap, map) && fill == unit.SentFill && LightRenderer.Same(colors, unit.SentColors)
        : unit.SentColors == null && rgb == unit.SentRgb;

    private static void Finish(Unit unit) {
        unit.SentRgb = unit.QueueRgb;
        unit.SentColors = unit.QueueColors;
        unit.SentMap = unit.QueueMap;
        unit.SentFill = unit.QueueFill;
        unit.Queue = null;
        if (unit.Announced) return;
        unit.Announced = true;
        SdlDiagLog.WriteLine($"PERIPHERAL SteelSeries {unit.ProductId:X4} {unit.Plan.Info.Family} lit gen3={unit.Gen3}");
    }

    /// <summary>The unit did not take the frame: it goes again after a quiet second.</summary>
    private void NotListening(Unit unit, long now, bool mouseOff) {
        unit.Awaiting = false;
        unit.Queue = null;
        unit.SentRgb = NoColor;
        unit.SentColors = null;
        unit.NextAt = now; // the quiet window carries the wait from here
        unit.QuietUntil = now + QuietMs;
        unit.MouseOff = mouseOff;
        // The record goes too: a unit that is not listening gets no hand-back.
        if (mouseOff) Unrecord(unit);
    }

    /// <summary>Reads the replies already waiting, without blocking: whatever is not its version answer is not its business.</summary>
    private void ReadVersion(Unit unit, long now) {
        for (var reads = 0; reads < ReadLimit; reads++) {
            var read = unit.Io.ReadInput(unit.Input, 0);
            if (read <= 0) break;
            // A timed-out query leaves Gen3 false.
            var reply = unit.Input.AsSpan(1, read - 1); // byte 0 is the report number, not part of the answer
            if (SteelSeriesDirectProtocol.IsVersionReply(reply)) {
                unit.Gen3 = SteelSeriesDirectProtocol.IsGen3(reply);
                unit.Querying = false;
                return;
            }
        }
        // A unit that does not answer in time is taken for the older generation.
        if (now < unit.QueryUntil) return;
        unit.Gen3 = false;
        unit.Querying = false;
    }

    /// <summary>
    /// Asks which keyboard this is, by region or by serial, where the product says the answer picks the
    /// layout; otherwise the product's fixed SKU is taken.
    /// </summary>
    private bool AskSku(Unit unit, long now) {
        var info = unit.Plan.Info;
        var id = unit.ProductId;
        var command = SteelSeriesApexLayouts.AsksRegion(id) ? RegionCommand
            : SteelSeriesApexLayouts.AsksSerial(id) && !(info.Gated && unit.Gen3) ? SerialCommand
            : (byte)0;
        // With no command to ask, or no input reports to hear the reply, the fixed SKU is taken at
        // once.
        if (command == 0 || unit.Io.InputReportLength <= 0) {
            Learned(unit, SteelSeriesApexLayouts.FixedSku(id) ?? (info.Gated && unit.Gen3 ? "64865" : null));
            return true;
        }
        Drain(unit);
        if (!Send(unit, SteelSeriesDirectProtocol.SkuQuery(command))) return false;
        unit.AskingSku = true;
        unit.SkuCommand = command;
        unit.SkuUntil = now + QueryTimeoutMs;
        return true;
    }

    private void ReadSku(Unit unit, long now) {
        for (var reads = 0; reads < ReadLimit; reads++) {
            var read = unit.Io.ReadInput(unit.Input, 0);
            if (read <= 0) break;
            var reply = unit.Input.AsSpan(1, read - 1); // byte 0 is the report number, not part of the answer
            if (unit.SkuCommand == RegionCommand) {
                // A region reply counts only when it starts with the region command byte; other
                // reports are skipped.
                if (reply.Length > 0 && reply[0] == RegionCommand) { Learned(unit, SteelSeriesApexLayouts.SkuOfRegion(reply)); return; }
            } else {
                var found = SteelSeriesApexLayouts.SkuOfSerial(reply);
                if (found != null) { Learned(unit, found); return; }
            }
        }
        if (now < unit.SkuUntil) return;
        Learned(unit, null); // the keyboard did not speak its model, so its layout is the default
    }

    private void Learned(Unit unit, string sku) {
        unit.AskingSku = false;
        unit.SkuAsked = true;
        unit.Sku = sku;
        // Maps of units with no lights of their own are dropped here, since SyncMap returns false
        // for them.
        SyncMap(unit, relearn: false); // a keyboard's keys may differ from its SKU's default, and no change event may come
        SdlDiagLog.WriteLine($"PERIPHERAL SteelSeries {unit.ProductId:X4} keys of SKU {sku ?? "none"}" +
            (SteelSeriesApexLayouts.Knows(sku) ? "" : $", {SteelSeriesApexLayouts.FormOf(unit.ProductId)} layout"));
    }

    /// <summary>The unit's learned light map where it has a light of its own per key; null paints single colours.</summary>
    private LightMap MapOf(Unit unit) => _maps.TryGetValue(unit.Path, out var entry) && entry.rendered.PerLight ? entry.rendered : null;

    /// <summary>Brings every unit's map up to date and drops the maps of units that are gone.</summary>
    private void SyncMaps(System.Collections.Generic.List<Unit> units) {
        var version = LearnedKeyMaps.Version;
        var relearn = version != _mapsVersion;
        _mapsVersion = version;
        var seen = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        foreach (var unit in units) if (SyncMap(unit, relearn)) seen.Add(unit.Path);
        System.Collections.Generic.List<string> dropped = null;
        foreach (var path in _maps.Keys) if (!seen.Contains(path)) (dropped ??= new()).Add(path);
        if (dropped == null) return;
        foreach (var path in dropped) {
            _maps.Remove(path);
            PeripheralLightMaps.Remove(new OutputPath(OutputFamily.SteelSeriesUnit, path));
        }
    }

    private readonly System.Collections.Generic.Dictionary<string, (LightMap raw, LightMap rendered)> _maps =
        new(System.StringComparer.OrdinalIgnoreCase);
    private int _mapsVersion = -1;

    /// <summary>The device's light keymap under the learned relocations, re-read only when it changes or a relearn names it, and published only when what it gives the devices above changes; the key matchers read it back.</summary>
    private bool SyncMap(Unit unit, bool relearn) {
        var raw = LightsOf(unit);
        if (raw == null) return false;
        var owner = new OutputPath(OutputFamily.SteelSeriesUnit, unit.Path);
        // Same lights: republished only when a relearn changes what they render to; new lights:
        // rendered and published at once.
        if (_maps.TryGetValue(unit.Path, out var entry) && SameLights(entry.raw, raw)) {
            if (!relearn) return true;
            var learned = LearnedKeyMaps.Apply(entry.raw);
            if (SameLights(learned, entry.rendered)) return true;
            _maps[unit.Path] = (entry.raw, learned);
            PeripheralLightMaps.Publish(owner, learned);
            return true;
        }
        var rendered = LearnedKeyMaps.Apply(raw);
        _maps[unit.Path] = (raw, rendered);
        PeripheralLightMaps.Publish(owner, rendered);
        return true;
    }

    private static LightMap LightsOf(Unit unit) {
        var info = unit.Plan.Info;
        var product = $"steelseries:{SwitchDevice.SteelSeriesVid:X4}:{unit.ProductId:X4}";
        if (info.PerKey) {
            var sku = unit.Sku ?? SteelSeriesApexLayouts.FixedSku(unit.ProductId);
            var form = SteelSeriesApexLayouts.FormOf(unit.ProductId);
            var lights = SteelSeriesApexLayouts.Lights(SteelSeriesApexLayouts.Grid(sku, form));
            var source = SteelSeriesApexLayouts.Knows(sku) ? "OpenRGB SteelSeriesApexRegions.h, SKU " + sku
                                                           : "OpenRGB SteelSeriesApexRegions.h, " + form + " layout";
            return new LightMap(lights, source) { Product = product };
        }
        var zones = info.Lights;
        // One zone or none paints single colours, so no map.
        return zones == null || zones.Count <= 1 ? null : new LightMap(zones, "rivalcfg and OpenRGB SteelSeriesController") { Product = product };
    }

    private static bool SameLights(LightMap a, LightMap b) {
        if (ReferenceEquals(a, b)) return true;
        if (a == null || b == null || a.Product != b.Product || a.Lights.Count != b.Lights.Count) return false;
        for (var i = 0; i < a.Lights.Count; i++) if (a.Lights[i] != b.Lights[i]) return false;
        return true;
    }

    /// <summary>What a look for the echo of a sent frame found.</summary>
    private enum Echo { Waiting, Answered, MouseOff, TimedOut, Failed }

    /// <summary>Reads what the unit has said, without blocking: whatever has not come yet is not an answer.</summary>
    private Echo ReadEcho(Unit unit, long now) {
        for (var reads = 0; reads < ReadLimit; reads++) {
            var read = unit.Io.ReadInput(unit.Input, 0);
            if (read < 0) return Echo.Failed;
            if (read == 0) break;
            if (read >= 2) {
                if (unit.Input[1] == unit.AwaitCommand) return Echo.Answered;
                if (SaysMouseOff(unit, read)) return Echo.MouseOff;
            }
        }
        return now >= unit.AwaitUntil ? Echo.TimedOut : Echo.Waiting;
    }

    /// <summary>The "not listening" reply, a report whose answer starts 40 ff.</summary>
    private static bool SaysMouseOff(Unit unit, int read) => read >= 3
        && unit.Input[1] == MouseOffReply && unit.Input[2] == MouseOffFlag;

    /// <summary>Empties up to ReadLimit reports already waiting to be read; false when the read fails.</summary>
    private static bool Drain(Unit unit) {
        for (var reads = 0; reads < ReadLimit; reads++) {
            var read = unit.Io.ReadInput(unit.Input, 0);
            if (read < 0) return false;
            if (read == 0) break;
        }
        return true;
    }

    private static bool Send(Unit unit, SteelSeriesFrame frame)  => Send(unit.Io, frame);

    /// <summary>
    /// Frames carrying a report number go as feature reports, others as output reports bounded by
    /// WriteTimeoutMs.
    /// </summary>
    private static bool Send(IHidReportChannel io, SteelSeriesFrame frame) => frame.Report != default
        ? io.SetFeature(frame.Buffer)
        : io.WriteOutput(frame.Buffer, WriteTimeoutMs);

    /// <summary>Returns whether the unit is done with, and otherwise why not; lost tells a hand-back that did not reach the unit.</summary>
    private bool Release(Unit unit, OutputPath path, long now, bool blocking, ref long due, out bool lost) {
        lost = false;
        var info = unit.Plan.Info;
        // The queue and the sent colour are cleared first, so whatever follows, the next paint
        // starts from nothing.
        unit.Queue = null;
        unit.SentRgb = NoColor; // the next paint starts over
        unit.SentColors = null;
        if (LeftToVendorProgram(path)) {
            SdlDiagLog.WriteLine(PeripheralOutputs.TakenByOpenRgb(path)
                ? $"PERIPHERAL SteelSeries {unit.ProductId:X4} left to OpenRGB"
                : $"PERIPHERAL SteelSeries {unit.ProductId:X4} left to SteelSeries GG, which started");
            return true;
        }
        // Nothing it was shown means nothing to hand back: a device that only ever answered has nothing to reset.
        var hand = unit.Lit ? info.HandBack(unit.Gen3) : SteelSeriesDirectProtocol.NoFrames;
        if (hand.Length == 0) return true;
        // An echo still outstanding is settled before the hand-back, so the hand-back's frames are
        // not mistaken for the answer to the paint.
        if (unit.Awaiting) {
            var echo = blocking ? WaitEcho(unit, now) : ReadEcho(unit, now);
            if (echo == Echo.Waiting) {
                Soonest(ref due, now + _activeTickMs);
                return false;
            }
            unit.Awaiting = false;
            if (echo == Echo.Failed) { lost = true; return true; }
            if (echo == Echo.MouseOff) unit.MouseOff = true;
            else if (echo == Echo.Answered) unit.MouseOff = false;
            unit.NextAt = echo == Echo.Answered ? now + info.GapMs : now;
        }
        // A unit that said it is not listening gets no hand-back; it would not take it.
        if (unit.MouseOff) return true;
        if (now < unit.NextAt) {
            if (!blocking) {
                Soonest(ref due, unit.NextAt);
                return false;
            }
            // The blocking wait sleeps at most one GapMs: with NextAt 250 ms away and a GapMs of
            // 20, it sleeps 20 ms and then sends.
            System.Threading.Thread.Sleep((int)System.Math.Min(unit.NextAt - now, info.GapMs));
        }
        var ok = true;
        foreach (var frame in hand) {
            if (!Send(unit, frame)) { ok = false; break; }
        }
        // The session that takes over must not see this channel busy.
        unit.NextAt = _ticks() + (info.Echoes ? System.Math.Max(info.GapMs, EchoTimeoutMs) : info.GapMs);
        lost = !ok;
        if (ok) SdlDiagLog.WriteLine($"PERIPHERAL SteelSeries {unit.ProductId:X4} lighting handed back");
        return true;
    }

    private Echo WaitEcho(Unit unit, long now) {
        // Each stray report halves the wait, so strays cannot stretch it past the echo timeout.
        for (var wait = (int)System.Math.Clamp(unit.AwaitUntil - now, 0, EchoTimeoutMs); wait > 0; wait /= 2) {
            var read = unit.Io.ReadInput(unit.Input, wait);
            if (read < 0) return Echo.Failed;
            if (read == 0) break;
            if (read >= 2 && unit.Input[1] == unit.AwaitCommand) return Echo.Answered;
            if (SaysMouseOff(unit, read)) return Echo.MouseOff;
        }
        return Echo.TimedOut;
    }

    /// <summary>Whether the unit is left to SteelSeries GG or OpenRGB; never while a link still puts light on it.</summary>
    private static bool LeftToVendorProgram(OutputPath path) {
        // A link that still lights the unit keeps it here even while SteelSeries GG runs.
        var links = PeripheralOutputs.Links;
        if (links.ByPath.TryGetValue(path, out var owners))
            foreach (var owner in owners) {
                var row = links.For(owner);
                if (row != null && System.Array.IndexOf(row.Lighting, path) >= 0) return false;
            }
        return PeripheralOutputs.Presence.SteelSeriesGGRunning || PeripheralOutputs.TakenByOpenRgb(path);
    }

    private void Fail(Unit unit, long now, string why, ref bool changed, ref bool failed, ref long due) {
        // The hand-back is owed to the unit until it answers again.
        var hand = unit.Lit && !unit.MouseOff ? unit.Plan.Info.HandBack(unit.Gen3) : SteelSeriesDirectProtocol.NoFrames;
        if (hand.Length > 0) unit.Owed = hand;
        Close(unit);
        unit.Asleep = true;
        unit.RetryAt = now + RetryMs;
        changed = true;
        failed = true;
        Soonest(ref due, unit.RetryAt);
        SdlDiagLog.WriteLine($"PERIPHERAL SteelSeries {unit.ProductId:X4} {why}, listed asleep");
    }

    /// <summary>Drops an owed hand-back together with its record.</summary>
    private void ClearOwed(Unit unit) { if (unit.Owed != null) { unit.Owed = null; Unrecord(unit); } }

    /// <summary>Every caller but a lost hand-back is about to leave the wire, so its record comes off here; recorded frames live from the first paint to the hand-back that sent them.</summary>
    private void Close(Unit unit) {
        if (unit.Owed == null) Unrecord(unit);
        var io = unit.Io;
        unit.Io = null;
        unit.Queue = null;
        unit.Querying = false;
        unit.AskingSku = false;
        unit.Awaiting = false;
        unit.Lit = false;
        unit.SentRgb = NoColor;
        unit.SentColors = null;
        try { io?.Dispose(); } catch { }
    }

    private void Record(Unit unit) {
        var hand = unit.Plan.Info.HandBack(unit.Gen3);
        if (hand.Length == 0) return;
        var frames = new byte[hand.Length][];
        for (var i = 0; i < frames.Length; i++) frames[i] = hand[i].Buffer;
        var snapshot = System.Threading.Volatile.Read(ref _recorded);
        var next = new (string, byte[][])[snapshot.Length + 1];
        snapshot.CopyTo(next, 0);
        next[snapshot.Length] = (unit.Path, frames);
        // Copy-on-write, so ReleaseClaimedNow on another thread always reads a whole array.
        System.Threading.Volatile.Write(ref _recorded, next);
        unit.Recorded = true;
        unit.RecordedFrames = frames;
    }

    private void Unrecord(Unit unit) {
        if (!unit.Recorded) return;
        unit.Recorded = false;
        var frames = unit.RecordedFrames;
        unit.RecordedFrames = null;
        var snapshot = System.Threading.Volatile.Read(ref _recorded);
        var kept = new System.Collections.Generic.List<(string, byte[][])>(snapshot.Length);
        // Entries are matched by their frames array, so records of the same path cannot remove
        // each other.
        foreach (var entry in snapshot) if (!ReferenceEquals(entry.Item2, frames)) kept.Add(entry);
        System.Threading.Volatile.Write(ref _recorded, kept.ToArray());
    }

    public void Dispose() {
        if (System.Threading.Interlocked.Exchange(ref _disposed, 1) != 0) return;
        // Stop runs before the event closes; a late Wake finds it closed and is ignored.
        Stop();
        _wake.Dispose();
    }

    private sealed class Unit {
        public string Path;
        public ushort ProductId;
        public SteelSeriesPlan Plan;
        public System.Guid Container;
        public long ContainerRetryAt;
        public bool Seen;
        public bool Asleep;
        public long RetryAt;
        public SteelSeriesFrame[] Owed; // a hand-back that lost its device, not yet on the wire
        public IHidReportChannel Io;
        public bool Querying;
        public long QueryUntil;
        public bool Gen3;
        public bool Recorded;
        public byte[][] RecordedFrames;
        public bool Lit;
        public bool ClaimSent;
        public long ClaimAt;
        public bool Reassert;
        public bool Announced;
        public SteelSeriesFrame[] Queue;
        public int Next;
        public int ClaimFrames;
        public int QueueRgb;
        public long NextAt;
        public long PaintAt;
        // The per-light colours of the queued, sent and held frames.
        public int[] QueueColors;
        public LightMap QueueMap;
        public int QueueFill;
        public int[] SentColors;
        public LightMap SentMap;
        public int SentFill;
        public bool Holding;
        public int HeldRgb;
        public int[] HeldColors;
        public LightMap HeldMap;
        public int HeldFill;
        public long HeldSince;
        // Which keyboard it is, once asked; null on the layouts with nothing to tell apart.
        public string Sku;
        public bool SkuAsked;
        public bool AskingSku;
        public byte SkuCommand;
        public long SkuUntil;
        public bool Awaiting;
        public byte AwaitCommand;
        public long AwaitUntil;
        public bool MouseOff;
        public long QuietUntil;
        public int SentRgb = NoColor;
        public readonly byte[] Input = new byte[65]; // a feature report answers in the same 65 bytes it was asked in
    }
}
