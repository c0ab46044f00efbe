using System;
using System.Collections.Generic;
using System.Threading;
using PadForge.Engine;
using PadForge.Services;

namespace PadForge.Common.Input.Peripherals;

// iCUE over its own SDK (docs/UNIT_PLUMBING.md item 4; docs/ICUE_API.md §3). The SDK turns the
// whole rig into LED zones, which is the one shape asked of iCUE: every device at once. A
// Direct backend like OpenRGB, but drawing by value rather than addressing LED by LED: each
// device keeps its own LED count and its layouts (docs/UNIT_PLUMBING.md item 8), and iCUE demands
// exactly that count and refuses a skew outright.
internal sealed class IcueBackend : IDirectUnitBackend, IDisposable
{
    /// <summary>
    /// All values are in milliseconds.
    /// </summary>
    internal const int IdleTickMs = 100, StopJoinMs = 3000, PanicJoinMs = 250, RetryMs = 5000,
        StatePollMs = 100, DeviceReadMs = 5000, RepaintMs = 33;

    // The refusal shown while iCUE refuses the SDK's connection.
    static readonly ProgramRefusal SdkOff = new(null, SettingOff: true);

    // The process's one CorsairConnect is handed from worker to worker: a replacement worker
    // waits for its predecessor, and only the worker still in charge may reach the SDK's state.
    static readonly WorkerSuccession s_workers = new();
    const string SdkKey = "sdk";

    // The session whose `Connect` went through. SDK state is global and one only (item 9's note
    // about it), so `End` may end the connection only for the session that opened it.
    static Session? s_sdkOwner;
    static readonly object s_sdkGate = new();

    readonly Func<IIcueNative> _native;
    readonly Func<long> _ticks;
    readonly int _idleTickMs, _stopJoinMs;

    Thread? _thread;
    volatile WorkerRun? _run;
    readonly AutoResetEvent _wake = new(false);
    int _disposed;
    int _passes, _waitMs;

    public IcueBackend() : this(null, null, IdleTickMs, StopJoinMs) { }

    internal IcueBackend(Func<IIcueNative>? native, Func<long>? ticks, int idleTickMs,
        int stopJoinMs = StopJoinMs)
    {
        _native = native ?? (() => new IcueSdkNative());
        _ticks = ticks ?? (() => Environment.TickCount64);
        _idleTickMs = idleTickMs;
        _stopJoinMs = stopJoinMs;
    }

    public OutputFamily Family => OutputFamily.IcueDevice;

    // Nothing is claimed and there is no worker to win back (docs/UNIT_PLUMBING.md item 5), so
    // whether there is a snapshot to retract is not a question this backend holds.
    public DirectBackendSnapshot Snapshot { get; } = new(Array.Empty<DirectUnit>(), scanned: true);
    /// <summary>
    /// Handlers are neither stored nor raised.
    /// </summary>
    public event Action? SnapshotChanged { add { } remove { } }
    public event Action? RescanRequested { add { } remove { } }

    internal int PassCount => Volatile.Read(ref _passes);
    internal int WaitMs => Volatile.Read(ref _waitMs);
    internal bool WorkerAlive => _thread?.IsAlive == true;

    public void Start()
    {
        // Start does nothing after Dispose or while a worker thread is held.
        if (Volatile.Read(ref _disposed) != 0 || _thread != null) return;
        var run = new WorkerRun();
        // Written before the thread exists, and `Pass` reads its own run, never this field: the
        // predecessor's field value is never where a decision is read from.
        _run = run;
        _thread = new Thread(() => Worker(run)) { IsBackground = true, Name = "PeripheralIcue" };
        _thread.Start();
        PeripheralOutputs.LightingChanged += Wake;
        PeripheralOutputs.LinksChanged += Wake;
        LearnedKeyMaps.Changed += OnLearned;
    }

    // `_stopJoinMs` is the longest a swap may hold up the new worker (item 5's ONE Worker rule),
    // and the longest the app's close waits. A worker that ignores even that is left running
    // (the fakes wedge here by design).
    public void Stop()
    {
        PeripheralOutputs.LightingChanged -= Wake;
        PeripheralOutputs.LinksChanged -= Wake;
        LearnedKeyMaps.Changed -= OnLearned;
        if (_thread == null) return;
        // The worker reads this same run object. Clearing `_run` below does not hide the stop from
        // it.
        _run!.Stop = true;
        Wake();
        try { _thread.Join(_stopJoinMs); } catch { }
        // Cleared even if the join timed out, so a later Start can begin a new worker. That worker
        // waits in `s_workers.Enter` for this one.
        _thread = null;
        _run = null;
    }

    // The backend list is absorbed (HID_COLLECTOR_CONTRACT.md §3). The worker reads the SDK's own
    // list, so it does not move for a packet-config change and has nothing to answer with.
    public void Rescan(IReadOnlyList<HidCollectionInfo> present) { }

    public void SignalStop() { var run = _run; if (run != null) run.Stop = true; Wake(); }

    // The bounded lights-off for a shutdown: the worker is told to stop and is waited for, at
    // most until the deadline or PanicJoinMs, whichever comes first.
    public void ReleaseClaimedNow(long deadline)
    {
        var run = _run;
        if (run != null) run.Stop = true;
        Wake();
        long left = deadline - _ticks();
        // If the deadline has already passed, the stop is signalled and nothing is waited for.
        if (left <= 0) return;
        // The cast cannot overflow, since the value is at most PanicJoinMs.
        try { _thread?.Join((int)Math.Min(left, PanicJoinMs)); } catch { }
    }

    internal void Wake()
    {
        // SignalStop or ReleaseClaimedNow may run after Dispose has disposed the event. The signal
        // is then dropped.
        try { _wake.Set(); } catch (ObjectDisposedException) { }
    }

    void OnLearned(object? sender, EventArgs e) => Wake();

    // A iCUE device's color set, with the key the snapshot and the pass both name it by, only for
    // a device whose name is chosen (OutputFamily.IcueDevice's contract).
    internal static bool Wanted(string key, LinkTable links, out int rgb, out KeyFrame? keys)
    {
        rgb = 0;
        keys = null;
        var path = new OutputPath(OutputFamily.IcueDevice, key);
        // False whenever the path has no link or no colour resolves. In that case rgb is 0 and
        // keys is null.
        if (!links.ByPath.ContainsKey(path) || !PeripheralOutputs.TryResolveColor(path, out rgb, out var claimant))
            return false;
        keys = claimant.Keys;
        return true;
    }

    static bool AnyWanted(LinkTable links)
    {
        foreach (var (key, _) in IcueRoute.Types)
            if (Wanted(key, links, out _, out _)) return true;
        return false;
    }

    void Worker(WorkerRun run)
    {
        s_workers.Enter(run, _stopJoinMs, "iCUE");
        var session = new Session(this, run);
        try
        {
            while (!run.Stop)
            {
                var now = _ticks();
                var due = long.MaxValue;

                var links = PeripheralOutputs.Links;
                if (!AnyWanted(links))
                {
                    // No LED is wanted: the SDK is not even open, so there is nothing to hand
                    // back and nothing is claimed. `End` on a session that never connected does
                    // nothing, which is what makes this free for the common case of a rig with no
                    // iCUE unit in it.
                    if (session.Open) session.End();
                    // The next time a LED is wanted, the load is tried at once instead of waiting
                    // out an earlier backoff.
                    session.Retry = 0;
                    PeripheralOutputs.SetProgramRefusal(OutputFamily.IcueDevice, null);
                    PeripheralOutputs.SetBackendState(OutputFamily.IcueDevice, BackendState.Idle);
                }
                else
                {
                    // Nothing blocks between two facts, so the wait below is the whole rhythm.
                    s_workers.Claim(SdkKey, run);
                    session.Pass(run, links, now, ref due);
                }

                // The wait counts from after the pass, so time spent in the pass is not waited
                // twice. It is clamped to 1.._idleTickMs. With an idle tick of 100: a deadline 30
                // ms away waits 30, a deadline already past waits 1, and one 5000 ms away waits
                // 100.
                int wait = due == long.MaxValue ? _idleTickMs : (int)Math.Clamp(due - _ticks(), 1L, _idleTickMs);
                Volatile.Write(ref _waitMs, wait);
                Interlocked.Increment(ref _passes);
                // Dispose may have disposed the event under a worker that outlived its join. That
                // ends the loop only once the run was told to stop; otherwise the exception
                // reaches the fault log below.
                try { _wake.WaitOne(wait); } catch (ObjectDisposedException) when (run.Stop) { break; }
            }
        }
        catch (Exception e)
        {
            // Contract item 7: reduced to a type name, never logged raw.
            SdlDiagLog.WriteLine("PERIPHERAL iCUE worker fault: " + e.GetType().Name);
        }
        finally
        {
            // Only the worker still in charge may touch results or the SDK (HID_STATE_CONTRACT.md
            // section 4; docs/UNIT_PLUMBING.md item 5): a replaced worker only unloads its own
            // native surface.
            if (s_workers.MayReach(SdkKey, run))
            {
                // Swallowed so that the refusal and state below are always reset.
                try { session.End(); } catch { }
                PeripheralOutputs.SetProgramRefusal(OutputFamily.IcueDevice, null);
                PeripheralOutputs.SetBackendState(OutputFamily.IcueDevice, BackendState.Idle);
            }
            else
            {
                // Only the dll is unloaded. No SDK call, and no refusal, state or map change.
                try { session.Abandon(); } catch { }
            }
        }
    }

    sealed class Device
    {
        public IcueDeviceInfo Info = default!;
        public string Key = default!;
        public IReadOnlyList<IcueLedPosition> Leds = default!;

        // The last set shown, compared per LED: an unchanged set costs nothing.
        public IcueLedColor[]? Shown;
    }

    // Everything one session holds. A session ends when the selection empties or when the
    // worker ends.
    sealed class Session(IcueBackend owner, WorkerRun run)
    {
        readonly IcueBackend _owner = owner;
        readonly WorkerRun _run = run;
        readonly List<Device> _devices = new();
        readonly Dictionary<string, (LightMap Output, LightMap Shown)> _maps = new();
        int _mapsVersion = -1;
        readonly Dictionary<string, long> _sentAt = new();

        // The native surface this session loaded and, if `_connected`, connected through.
        IIcueNative? _native;
        bool _loaded;
        bool _connected;
        bool _listed;
        long _nextList;
        string? _loadFailure;
        public long Retry;

        public bool Open => _loaded;

        public void Pass(WorkerRun run, LinkTable links, long now, ref long due)
        {
            if (!_loaded)
            {
                // Until Retry the session does nothing. The idle tick still wakes the worker, but
                // no SDK call is made.
                if (now < Retry) { Soonest(ref due, Retry); return; }
                if (!Load(now)) { Soonest(ref due, Retry); return; }
            }
            if (run.Stop) return; // a STALE worker runs no SDK call (HID_STATE_CONTRACT.md §4)

            var state = _native!.State;
            if (state != (int)IcueNative.SessionState.Connected)
            {
                // The SDK left the session (§1): every device goes at once, so what was shown is
                // dropped before a second device listed here would read against a gone first one.
                if (_listed) Forget();
                // ConnectionRefused shows SdkOff and ConflictingSoftware refuses everything. Any
                // other state that is not Connected shows no refusal, and only the state is polled
                // again after StatePollMs.
                PeripheralOutputs.SetProgramRefusal(OutputFamily.IcueDevice,
                    state == (int)IcueNative.SessionState.ConnectionRefused ? SdkOff
                    : state == (int)IcueNative.SessionState.ConflictingSoftware ? ProgramRefusal.Everything
                    : null);
                PeripheralOutputs.SetBackendState(OutputFamily.IcueDevice, BackendState.Waiting);
                Soonest(ref due, now + StatePollMs);
                return;
            }
            PeripheralOutputs.SetProgramRefusal(OutputFamily.IcueDevice, null);

            bool healthy = true;
            if (!_listed || now >= _nextList)
            {
                // A failed listing leaves the backend state as the previous pass set it.
                if (!List(now)) return; // the SDK left mid-listing (§8)
            }
            else if (LearnedKeyMaps.Version != _mapsVersion)
            {
                Publish(); // only a typed name changes what a device's keys resolve to
            }
            Soonest(ref due, _nextList);

            foreach (var (key, _) in IcueRoute.Types)
            {
                // After the first loss the remaining names are skipped, since `Forget` has emptied
                // the devices.
                if (run.Stop || !healthy) break;
                if (IcueBackend.Wanted(key, links, out int rgb, out var keys))
                {
                    healthy = Paint(key, rgb, keys, now, ref due);
                }
                else
                {
                    healthy = Clear(key);
                }
            }
            PeripheralOutputs.SetBackendState(OutputFamily.IcueDevice,
                healthy ? BackendState.Idle : BackendState.Waiting);
        }

        static void Soonest(ref long due, long at) { if (at < due) due = at; }

        bool Load(long now)
        {
            // A fresh native surface for every load. The previous one was unloaded on failure or
            // by `End`.
            _native = _owner._native();
            bool loaded; string? why;
            // A throwing TryLoad counts as a failed load, with the exception's type name as the
            // reason.
            try { loaded = _native.TryLoad(out why); }
            catch (Exception e) { loaded = false; why = e.GetType().Name; }
            if (!loaded)
            {
                // Logged only when the reason changes, so the same failure every RetryMs is
                // written once.
                if (why != _loadFailure) { _loadFailure = why; SdlDiagLog.WriteLine("PERIPHERAL iCUE SDK not loaded: " + why); }
                Unload();
                Retry = now + RetryMs;
                PeripheralOutputs.SetProgramRefusal(OutputFamily.IcueDevice, ProgramRefusal.Everything);
                PeripheralOutputs.SetBackendState(OutputFamily.IcueDevice, BackendState.Waiting);
                return false;
            }
            _loadFailure = null;
            // Set before Connect, so a refused Connect still goes through `Unload`, which clears
            // it.
            _loaded = true;
            int status;
            // Exactly one Connect at a time in the process, and the one that goes through owns the
            // connection (`s_sdkOwner`, above). A second CorsairConnect against a live session is
            // answered by disconnecting and connecting once more.
            lock (s_sdkGate)
            {
                status = _native.Connect();
                // Only one retry: the second Connect's result is final.
                if (status == (int)IcueNative.ErrResult.AlreadyConnected) { _native.Disconnect(); status = _native.Connect(); }
                if (status == (int)IcueNative.ErrResult.Success) s_sdkOwner = this;
            }
            if (status != (int)IcueNative.ErrResult.Success)
            {
                SdlDiagLog.WriteLine("PERIPHERAL iCUE CorsairConnect refused: " + status);
                Unload();
                Retry = now + RetryMs;
                PeripheralOutputs.SetProgramRefusal(OutputFamily.IcueDevice, ProgramRefusal.Everything);
                PeripheralOutputs.SetBackendState(OutputFamily.IcueDevice, BackendState.Waiting);
                return false;
            }
            // Success only starts the connection. `Pass` polls `State` until it reads Connected.
            _connected = true;
            SdlDiagLog.WriteLine("PERIPHERAL iCUE SDK connecting"); // §2: it may pop a consent dialog
            return true;
        }

        // Every LED-bearing device of the links-wanted types (§7). The SDK's own list is the
        // truth.
        bool List(long now)
        {
            // Set before the call, so any failure other than NotConnected waits DeviceReadMs (5000
            // ms). `Forget` sets it back to 0 for an immediate listing.
            _nextList = now + DeviceReadMs;
            int status = _native!.GetDevices(IcueRoute.TypeMask, out var all);
            if (status != (int)IcueNative.ErrResult.Success || all == null)
            {
                // §8: only NotConnected means the SDK left; any other failure waits for the
                // next listing.
                if (status == (int)IcueNative.ErrResult.NotConnected) Forget();
                return false;
            }

            var found = new List<Device>();
            foreach (var info in all)
            {
                string? key = IcueRoute.KeyOf(info?.Type ?? 0);
                if (key == null || string.IsNullOrWhiteSpace(info!.Id)) continue;
                // Matched by Id, a known device keeps its `Shown`, its LED list and its control
                // request. Its LEDs are not read again.
                var reused = _devices.Find(d => d.Info.Id == info.Id); // §7: keep the lock

                if (reused == null)
                {
                    // A device whose positions fail or come back empty is skipped now and tried
                    // again at the next listing.
                    if (_native.GetLedPositions(info.Id, out var leds) != 0 || leds == null || leds.Count == 0)
                        continue;
                    // Exclusive control is the ask (§7); a refusal still leaves shared control.
                    _native.RequestControl(info.Id, 0);
                    reused = new Device { Info = info, Key = key, Leds = leds };
                    SdlDiagLog.WriteLine($"PERIPHERAL iCUE lists '{info.Model}', {key}, {leds.Count} LEDs");
                }

                found.Add(reused);
            }
            // A device missing from the new list drops out with no clear sent to it.
            _devices.Clear();
            _devices.AddRange(found);
            _listed = true;
            Publish();
            return true;
        }

        // Every wanted name's light map, for the icon pane (§7). A vanished name withdraws its
        // map.
        void Publish()
        {
            int version = LearnedKeyMaps.Version;
            // The first call always counts as typed, because `_mapsVersion` starts at -1.
            bool typed = version != _mapsVersion;
            _mapsVersion = version;

            foreach (var (key, _) in IcueRoute.Types)
            {
                var geometries = new List<IReadOnlyList<IcueLedPosition>>();
                foreach (var d in _devices) if (d.Key == key) geometries.Add(d.Leds);
                var built = IcueRoute.Map(key, geometries);
                var path = new OutputPath(OutputFamily.IcueDevice, key);
                // Withdrawn only when a map had been published for this name.
                if (built == null) { if (_maps.Remove(key)) PeripheralLightMaps.Remove(path); continue; }

                // A refresh that built the same diagram publishes nothing new (§7). A typed name
                // re-resolves against what was built, which is still in hand.
                if (_maps.TryGetValue(key, out var current) && SameLights(current.Output, built))
                {
                    if (typed)
                    {
                        var shown = LearnedKeyMaps.Apply(current.Output);
                        if (!SameLights(shown, current.Shown)) { _maps[key] = (current.Output, shown); PeripheralLightMaps.Publish(path, shown); }
                    }
                    continue;
                }

                var map = LearnedKeyMaps.Apply(built);
                _maps[key] = (built, map);
                PeripheralLightMaps.Publish(path, map);
                // A null `Shown` never equals the new colours, so each device of this name is sent
                // again on the next paint.
                foreach (var d in _devices) if (d.Key == key) d.Shown = null; // a new diagram, repaint
            }
        }

        static bool SameLights(LightMap a, LightMap b)
        {
            if (a.Lights.Count != b.Lights.Count) return false;
            for (int i = 0; i < a.Lights.Count; i++) if (a.Lights[i] != b.Lights[i]) return false;
            return true;
        }

        // The name's device set, handed its set. False when iCUE was lost meanwhile (§8).
        bool Paint(string key, int rgb, KeyFrame? keys, long now, ref long due)
        {
            // A name with no built map paints nothing and still counts as healthy.
            if (!_maps.TryGetValue(key, out var entry)) return true;
            var map = entry.Shown;

            // Per LED, once per name (docs/ACCESSORY_HANDS.md section 13).
            var passColors = LightRenderer.Render(map, rgb, keys);
            int passFill = LightRenderer.Fill(rgb, keys);

            bool changed = false;
            var ready = new List<(Device Device, IcueLedColor[] Colors)>();
            foreach (var device in _devices)
            {
                if (device.Key != key) continue;
                var colors = IcueRoute.Colors(device.Leds, map, passColors, passFill);
                // Compared per device, so only the devices whose colours changed are sent.
                if (device.Shown != null && device.Shown.AsSpan().SequenceEqual(colors)) continue;
                ready.Add((device, colors));
                changed = true;
            }
            if (!changed) return true;

            // At most one send per name every RepaintMs. If the last send was at 1000 and now is
            // 1020, nothing is sent and the worker is due back at 1033. `Shown` is left alone, so
            // that pass rebuilds the colours from the newest input.
            if (_sentAt.TryGetValue(key, out long last) && now < last + RepaintMs)
            {
                Soonest(ref due, last + RepaintMs);
                return true;
            }
            // Stamped before sending, so a send that fails still holds the next one back for
            // RepaintMs.
            _sentAt[key] = now;

            foreach (var (device, colors) in ready)
            {
                int status = _native!.SetLedColors(device.Info.Id, colors);
                if (status == (int)IcueNative.ErrResult.Success)
                {
                    if (device.Shown == null) SdlDiagLog.WriteLine($"PERIPHERAL iCUE '{device.Info.Model}' lit, {colors.Length} LEDs");
                    device.Shown = colors;
                    continue;
                }
                // The rest of `ready` is not sent: `Forget` has emptied the device list they
                // belong to.
                if (status == (int)IcueNative.ErrResult.NotConnected) { Forget(); return false; } // §8
                // `Shown` stays unchanged, so this device is sent again after the forced listing
                // on the next pass.
                if (status == (int)IcueNative.ErrResult.InvalidArguments) _nextList = 0; // re-collect
            }
            return true;
        }

        // One name's light off. False when iCUE was lost meanwhile (§8).
        bool Clear(string key)
        {
            foreach (var device in _devices)
            {
                if (device.Key != key || device.Shown == null) continue;
                // Dropped before the send, so a clear that fails is not tried again. Only a device
                // with something shown is ever cleared.
                device.Shown = null;
                if (_native!.SetLedColors(device.Info.Id, IcueRoute.Cleared(device.Leds)) == (int)IcueNative.ErrResult.NotConnected)
                { Forget(); return false; }
                SdlDiagLog.WriteLine("PERIPHERAL iCUE '" + device.Info.Model + "' handed back");
            }
            return true;
        }

        // The session's whole world, on a clean return and on a loss. The published maps are
        // withdrawn only by the worker still in charge.
        void Forget()
        {
            _devices.Clear();
            _listed = false;
            _nextList = 0;
            _sentAt.Clear();
            // A stale worker clears its own state but leaves the successor's published maps in
            // place.
            if (s_workers.MayReach(SdkKey, _run))
                foreach (var key in _maps.Keys)
                    PeripheralLightMaps.Remove(new OutputPath(OutputFamily.IcueDevice, key));
            _maps.Clear();
        }

        // Lights off while still connected, the session's state dropped, and `Disconnect` only
        // for the session that opened the connection.
        public void End()
        {
            if (_native == null) return;
            // LEDs are switched off only while the session still reads Connected. Otherwise only
            // local state is dropped.
            if (_loaded && _native.State == (int)IcueNative.SessionState.Connected)
            {
                foreach (var (key, _) in IcueRoute.Types) if (!Clear(key)) break;
            }
            Forget();
            if (_connected)
            {
                lock (s_sdkGate)
                    if (ReferenceEquals(s_sdkOwner, this))
                    {
                        try { _native.Disconnect(); } catch { }
                        s_sdkOwner = null;
                        SdlDiagLog.WriteLine("PERIPHERAL iCUE SDK disconnected");
                    }
                _connected = false;
            }
            Unload();
        }

        // The stale worker's close (`IcueBackend.Worker`, HID_STATE_CONTRACT.md section 4;
        // docs/UNIT_PLUMBING.md item 5): the dll only, and nothing that spends the successor's
        // SDK connection or publishes a fact.
        public void Abandon() => Unload();

        void Unload()
        {
            try { _native?.Unload(); } catch { }
            _loaded = false;
        }
    }

    public void Dispose()
    {
        // Only the first Dispose runs. Later calls return at once.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        Stop();
        // Disposed after Stop, so the worker's own stop signal has already been set.
        _wake.Dispose();
    }
}
