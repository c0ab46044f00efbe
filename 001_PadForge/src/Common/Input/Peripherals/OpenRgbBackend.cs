using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The OpenRGB lights backend. One thread holds the link to the OpenRGB server while the program runs, lists
/// its devices, puts each linked device that has a Direct mode into that mode and paints it, and hands the
/// lighting it had back when the device is no longer linked or the backend stops. A hand-back that could not
/// go out is owed and paid once the server answers again, also by the next run.
/// </summary>
internal sealed class OpenRgbBackend : IDirectUnitBackend, IDisposable
{
    /// <summary>
    /// Longest wait between passes, in milliseconds.
    /// </summary>
    internal const int IdleTickMs = 100;
    internal const int StopJoinMs = 3000;
    internal const int PanicJoinMs = 250;
    internal const int ConnectTimeoutMs = 1000;
    /// <summary>
    /// Pause before connecting again after a failed try or a lost server.
    /// </summary>
    internal const int RetryMs = 5000;
    /// <summary>
    /// Least spacing between LED sends to one device, about thirty per second.
    /// </summary>
    internal const int RepaintMs = 33;
    internal const int ContainerRetryMs = 1000;

    /// <summary>
    /// ModeIndex is the active mode on claim. Mode is null when that index did not name a listed
    /// mode.
    /// </summary>
    internal sealed record HandBack(
        int ModeIndex,
        OpenRgbMode Mode,
        uint[] Colors);

    private sealed class Unit
    {
        public string Key;
        /// <summary>
        /// Position in the server's current list, the index every request uses.
        /// </summary>
        public uint Index;
        public OpenRgbController Controller;
        public LightMap Map;
        public string HidPath;
        public Guid Container;
        public long ContainerRetryAt;
        public ushort VendorId;
        public ushort ProductId;
        public bool BuiltInKeyboard;
        public string HeldKey;
        public int Kind;
        /// <summary>
        /// The Direct mode's index on this device, -1 when none.
        /// </summary>
        public int DirectMode = -1;
        /// <summary>
        /// Set when the server stopped answering, cleared when it lists the device again.
        /// </summary>
        public bool Asleep;
        /// <summary>
        /// Claimed: in Direct mode and painted by this run, with Back holding what to restore.
        /// </summary>
        public bool Entered;
        public HandBack Back;
        /// <summary>
        /// The hand-back that has not gone out yet, paid once the server answers again.
        /// </summary>
        public HandBack Owed;
        /// <summary>
        /// Last lights sent and the map they were rendered for; null forces the next paint.
        /// </summary>
        public int[] Shown;
        public LightMap ShownMap;
        public long SentAt;
        /// <summary>
        /// Whether _recorded holds this unit's restore packets.
        /// </summary>
        public bool Recorded;
        public string Label => "'" + Controller?.Name + "'";
    }

    /// <summary>
    /// The packets that hand a device back and the link they go out on, for a stop that cannot wait for
    /// the worker.
    /// </summary>
    internal sealed record CrashRecord(string Key, IOpenRgbLink Link, byte[][] Packets);
    private readonly Func<OpenRgbServerAddress, int, IOpenRgbLink> _connect;
    private readonly Func<string, Guid> _containerOf;
    private readonly Func<long> _ticks;
    private readonly Func<bool> _runs;
    private readonly Func<OpenRgbServerAddress> _address;
    private readonly int _idleTickMs;
    private readonly int _stopJoinMs;
    private readonly int _versionWaitMs;
    private readonly int _replyWaitMs;
    private IReadOnlyList<HidCollectionInfo> _present;
    private Thread _thread;
    private Thread _worker;
    private volatile WorkerRun _run;
    private CrashRecord[] _recorded = [];
    /// <summary>
    /// Static so that runs of separate instances share one succession.
    /// </summary>
    private static readonly WorkerSuccession s_workers = new();
    /// <summary>
    /// Owed hand-backs handed from a stopped run to the next one in this process, by unit key.
    /// </summary>
    private static Dictionary<string, HandBack> s_carried;
    private static readonly VendorProgram[] OpenRgbOnly = [VendorPrograms.OpenRgb];
    private readonly AutoResetEvent _wake = new(false);
    private DirectBackendSnapshot _snapshot = DirectBackendSnapshot.NotScanned;
    private int _disposed;
    private int _passes;
    private int _waitMs;

    internal static void ForgetCarriedForTest()
    {
        Volatile.Write(ref s_carried, null);
    }

    /// <summary>
    /// The production one, connecting over TCP to the address the server port lookup finds.
    /// </summary>
    public OpenRgbBackend() : this(null, null, null, null, null, IdleTickMs, StopJoinMs) { }

    internal OpenRgbBackend(
        Func<OpenRgbServerAddress, int, IOpenRgbLink> connect,
        Func<string, Guid> containerOf,
        Func<long> ticks,
        Func<bool> runs,
        Func<OpenRgbServerAddress> address,
        int idleTickMs,
        int stopJoinMs = StopJoinMs,
        int versionWaitMs = ConnectTimeoutMs,
        int replyWaitMs = ConnectTimeoutMs)
    {
        _connect = connect ?? OpenRgbTcpLink.Connect;
        _containerOf = containerOf ?? AudioPassthroughService.DevicePathContainerId;
        _ticks = ticks ?? (static () => Environment.TickCount64);
        _runs = runs ?? OpenRgbRuns;
        _address = address ?? OpenRgbServerPort.Find;
        _idleTickMs = idleTickMs;
        _stopJoinMs = stopJoinMs;
        _versionWaitMs = versionWaitMs;
        _replyWaitMs = replyWaitMs;
    }

    /// <summary>
    /// The gate the backend reads, the server is taken to be present while the OpenRGB program is.
    /// </summary>
    internal static bool OpenRgbRuns()
    {
        return PeripheralOutputs.Presence.Programs.FirstOf(OpenRgbOnly) is not null;
    }

    public OutputFamily Family => OutputFamily.OpenRgbDevice;

    public DirectBackendSnapshot Snapshot => Volatile.Read(ref _snapshot);

    /// <summary>
    /// OpenRGB lists the server's devices on its own clock, there is nothing to rescan by.
    /// </summary>
    public event Action RescanRequested
    {
        // Subscriptions are ignored, so the event is never raised.
        add { }
        remove { }
    }

    public event Action SnapshotChanged;

    internal int PassCount => Volatile.Read(ref _passes);

    internal int WaitMs => Volatile.Read(ref _waitMs);

    internal bool WorkerAlive => Volatile.Read(ref _worker)?.IsAlive == true;

    internal CrashRecord[] Recorded => Volatile.Read(ref _recorded);

    public void Start()
    {
        if (Volatile.Read(ref _disposed) != 0)
            return;
        // A second Start while a thread exists does nothing. Start after Dispose does nothing.
        if (_thread is not null)
            return;
        WorkerRun run = new();
        // Each start gets its own run object. The worker keeps it, so Stop nulling the field does
        // not unhook a worker still running.
        _run = run;
        Volatile.Write(ref _snapshot, DirectBackendSnapshot.NotScanned);
        _thread = new Thread(() => Worker(run))
        {
            IsBackground = true,
            Name = "PeripheralOpenRgb"
        };
        Volatile.Write(ref _worker, _thread);
        _thread.Start();
        PeripheralOutputs.LightingChanged += Wake;
        PeripheralOutputs.LinksChanged += Wake;
    }

    public void Stop()
    {
        // Unsubscribed first, so no event wakes a worker that is leaving.
        PeripheralOutputs.LightingChanged -= Wake;
        PeripheralOutputs.LinksChanged -= Wake;
        if (_thread is null)
            return;
        _run.Stop = true;
        Wake();
        try
        {
            // The wait is bounded. After StopJoinMs the worker may still be running while the
            // fields are cleared.
            _thread.Join(_stopJoinMs);
        }
        catch
        {
        }
        _thread = null;
        _run = null;
    }

    /// <summary>
    /// Keeps the HID scan's collections for the ids of devices listed later; a null list is ignored.
    /// </summary>
    public void Rescan(IReadOnlyList<HidCollectionInfo> present)
    {
        if (present is null)
            return;
        Volatile.Write(ref _present, present);
        Wake();
    }

    public void SignalStop()
    {
        // Only flags the stop and wakes the worker; nothing waits.
        WorkerRun run = _run;
        if (run is not null)
            run.Stop = true;
        Wake();
    }

    /// <summary>
    /// Stops lighting now when the deadline leaves room: the worker out of its scheduled wait, a short
    /// wait for a packet already going out, then the bytes recorded here straight on the link they measured.
    /// </summary>
    public void ReleaseClaimedNow(long deadline)
    {
        WorkerRun run = _run;
        if (run is not null)
            run.Stop = true;
        Wake();
        // Joins only when the deadline leaves time, for at most PanicJoinMs.
        long wait = deadline - _ticks();
        if (wait > 0)
        {
            try
            {
                _thread?.Join((int)Math.Min(wait, PanicJoinMs));
            }
            catch
            {
            }
        }
        // Taken with an exchange so each recorded packet goes out at most once, even if this is
        // called again.
        CrashRecord[] recorded = Interlocked.Exchange(ref _recorded, []);
        foreach ((string _, IOpenRgbLink link, byte[][] packets) in recorded)
        {
            foreach (byte[] packet in packets)
            {
                if (deadline - _ticks() <= 0)
                    return;
                bool sent;
                try
                {
                    sent = link.Send(packet);
                }
                catch
                {
                    sent = false;
                }
                if (!sent)
                    break;
            }
        }
    }
    internal void Wake()
    {
        try
        {
            // A Wake after Dispose must not throw into the event raiser.
            _wake.Set();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private static OutputPath PathOf(Unit unit) => new(OutputFamily.OpenRgbDevice, unit.Key);

    /// <summary>
    /// The whole business on one thread: holding the server once it is reached, the units built from what it
    /// lists, painting each linked one, every send asking first whether the run is stopping.
    /// </summary>
    private void Worker(WorkerRun run)
    {
        s_workers.Enter(run, _stopJoinMs, "OpenRGB");
        List<Unit> units = [];
        OpenRgbSession session = null;
        bool reported = false;
        bool unansweredReported = false;
        long nextConnect = 0;
        try
        {
            while (!run.Stop)
            {
                long now = _ticks();
                // Until the first publish, every pass publishes. This way the snapshot leaves
                // NotScanned even when nothing is ever listed.
                bool changed = reported is false;
                long due = long.MaxValue;
                bool running = _runs();
                if (!running)
                {
                    // With the program gone there is no server to pay carried hand-backs to, so
                    // they are dropped.
                    Volatile.Write(ref s_carried, null);
                    if (session is not null || units.Count > 0)
                    {
                        Close(ref session);
                        foreach (Unit unit in units)
                        {
                            Unrecord(unit);
                            s_workers.HandedBack(unit.Key, run);
                            PeripheralLightMaps.Remove(PathOf(unit));
                        }
                        units.Clear();
                        changed = true;
                        SdlDiagLog.WriteLine("PERIPHERAL OpenRGB stopped, its devices let go");
                    }
                    nextConnect = 0;
                }
                else
                {
                    // A session whose Drain reports false is taken to be lost.
                    if (session is not null && !session.Drain())
                        Lose(ref session, units, now, ref nextConnect, ref changed);
                    if (session is null && now >= nextConnect)
                    {
                        session = Connect();
                        if (session is null)
                            nextConnect = now + RetryMs;
                        else
                        {
                            SdlDiagLog.WriteLine($"PERIPHERAL OpenRGB server answers, protocol {session.Version}");
                            // A fresh session lists its devices on this pass.
                            session.ListChanged = true;
                        }
                    }
                    if (session is not null && session.ListChanged)
                    {
                        if (!List(session, units, now))
                            Lose(ref session, units, now, ref nextConnect, ref changed);
                        else
                            changed = true;
                    }
                    if (session is null)
                        Soonest(ref due, nextConnect);
                }
                foreach (Unit unit in units)
                {
                    // Units with a HID path but no container yet are retried on their own clock,
                    // and the pass wakes for the soonest retry.
                    if (unit.Container == Guid.Empty && unit.HidPath is not null)
                    {
                        if (now >= unit.ContainerRetryAt && LookUp(unit, now))
                            changed = true;
                        if (unit.Container == Guid.Empty)
                            Soonest(ref due, unit.ContainerRetryAt);
                    }
                }
                LinkTable links = PeripheralOutputs.Links;
                bool lighted = false;
                foreach (Unit unit in units)
                {
                    // Stops serving once the run stops or a send lost the session.
                    if (run.Stop || session is null)
                        break;
                    if (!Serve(run, session, unit, links, ref changed, ref due))
                    {
                        // A fresh tick, since serving earlier units takes time.
                        Lose(ref session, units, _ticks(), ref nextConnect, ref changed);
                        break;
                    }
                    lighted |= unit.Entered;
                }
                // Non-short-circuit AND: the flag is set only while the program runs and no
                // session is held. Each time it flips, a publish is forced so the snapshot's
                // ProgramUnanswered follows it.
                bool stopped = (session is null) & running;
                if (stopped != unansweredReported)
                {
                    unansweredReported = stopped;
                    changed = true;
                }
                if (changed)
                {
                    Publish(units, unansweredReported);
                    reported = true;
                }
                PeripheralOutputs.SetBackendState(
                    OutputFamily.OpenRgbDevice,
                    lighted ? BackendState.Streaming : BackendState.Idle);
                // No deadline waits IdleTickMs. A deadline 30 ms away waits 30. One already past
                // waits 1, so the loop never spins with a zero wait.
                int waitMs = due == long.MaxValue
                    ? _idleTickMs
                    : (int)Math.Clamp(due - _ticks(), 1, _idleTickMs);
                Volatile.Write(ref _waitMs, waitMs);
                Interlocked.Increment(ref _passes);
                try
                {
                    _wake.WaitOne(waitMs);
                }
                catch (ObjectDisposedException) when (run.Stop)
                {
                    break;
                }
            }
        }
        catch (Exception e)
        {
            // Only the type name is logged; the finally still hands devices back.
            SdlDiagLog.WriteLine("PERIPHERAL OpenRGB worker fault: " + e.GetType().Name);
        }
        finally
        {
            // Runs after a fault too, so a claimed device is still handed back or its hand-back
            // carried.
            HandBackAtStop(run, session, units);
            Close(ref session);
            // Shared state is cleared only while s_workers reports this run as the holder. A run
            // that is no longer the holder leaves maps, records and snapshot alone.
            if (s_workers.Holds(run))
            {
                PeripheralOutputs.SetBackendState(OutputFamily.OpenRgbDevice, BackendState.Idle);
                foreach (Unit unit in units)
                    PeripheralLightMaps.Remove(PathOf(unit));
                Volatile.Write(ref _recorded, []);
                Volatile.Write(ref _snapshot, DirectBackendSnapshot.NotScanned);
            }
        }
    }

    private void HandBackAtStop(WorkerRun run, OpenRgbSession session, List<Unit> units)
    {
        Dictionary<string, HandBack> carry = null;
        foreach (Unit unit in units)
        {
            if (!s_workers.MayReach(unit.Key, run))
                continue;
            bool returned = true;
            try
            {
                if (session is not null && unit.Entered)
                    returned = SendBack(session, unit);
                else if (session is not null && unit.Owed is not null && !unit.Asleep)
                    returned = PayOwed(session, unit);
            }
            catch
            {
                returned = false;
            }
            // Marked handed back only when the sends went out and nothing stays owed.
            if (returned && unit.Owed is null)
                s_workers.HandedBack(unit.Key, run);
            if (!returned)
                SdlDiagLog.WriteLine("PERIPHERAL OpenRGB " + unit.Label
                    + " hand-back did not go out at the stop, owed to the next run");
            // A device asleep, or whose hand-back failed here, carries what it owes to the next
            // run under its key.
            if (unit.Owed is not null)
                (carry ??= new(StringComparer.Ordinal))[unit.Key] = unit.Owed;
        }
        // s_carried is replaced only when something is owed; otherwise it is left as it is.
        if (carry is not null)
            Volatile.Write(ref s_carried, carry);
    }

    private static void Soonest(ref long due, long at)
    {
        if (at < due)
            due = at;
    }

    private OpenRgbSession Connect()
    {
        IOpenRgbLink link = null;
        OpenRgbServerAddress target;
        try
        {
            target = _address();
        }
        catch
        {
            // A failing address lookup falls back to the default address rather than skipping the
            // try.
            target = OpenRgbServerAddress.Default;
        }
        // Recorded for display before the try, whether or not it connects.
        PeripheralOutputs.OpenRgbPortTried = target.Port;
        try
        {
            link = _connect(target, ConnectTimeoutMs);
        }
        catch
        {
        }
        if (link is null)
            return null;
        OpenRgbSession session = null;
        try
        {
            session = OpenRgbSession.Begin(link, _versionWaitMs, _replyWaitMs);
        }
        catch
        {
        }
        // A link whose handshake failed is closed here. Once a session begins, Close owns it
        // through the session.
        if (session is null)
        {
            try
            {
                link.Dispose();
            }
            catch
            {
            }
        }
        return session;
    }

    private static void Close(ref OpenRgbSession session)
    {
        try
        {
            session?.Dispose();
        }
        catch
        {
        }
        session = null;
    }

    /// <summary>
    /// The server stops answering: the link goes, every device is listed asleep with what it was handed
    /// owed, the devices stay listed, and the next look waits out the retry time.
    /// </summary>
    private void Lose(ref OpenRgbSession session, List<Unit> units, long now,
        ref long nextConnect, ref bool changed)
    {
        Close(ref session);
        nextConnect = now + RetryMs;
        foreach (Unit unit in units)
        {
            if (unit.Entered)
            {
                // A claimed device's earlier lighting becomes owed, paid on the next Serve after
                // the server lists it again.
                unit.Owed = unit.Back;
                unit.Entered = false;
                unit.Back = null;
            }
            // Cleared so the first paint after re-entry sends unconditionally.
            unit.Shown = null;
            unit.ShownMap = null;
            // The record's link is closed, so its packets are dropped.
            Unrecord(unit);
            if (!unit.Asleep)
                changed = true;
            unit.Asleep = true;
        }
        SdlDiagLog.WriteLine("PERIPHERAL OpenRGB server stopped answering, its devices listed asleep");
    }
    /// <summary>
    /// Each controller's key: its location, or its name when the location is empty, with " #n" added
    /// to the n-th repeat of the same key.
    /// </summary>
    internal static string[] KeysOf(IReadOnlyList<OpenRgbController> controllers)
    {
        string[] keys = new string[controllers.Count];
        Dictionary<string, int> seen = new(StringComparer.Ordinal);
        for (int i = 0; i < keys.Length; i++)
        {
            OpenRgbController controller = controllers[i];
            string key = string.IsNullOrEmpty(controller?.Location)
                ? "name: " + controller?.Name
                : controller.Location;
            seen.TryGetValue(key, out int n);
            seen[key] = ++n;
            keys[i] = n == 1 ? key : key + " #" + n.ToString(CultureInfo.InvariantCulture);
        }
        return keys;
    }

    /// <summary>
    /// Reads the list of devices again: known units refreshed by what the server holds now, new units made,
    /// units gone removed. false on a link that could not be read, the worker then takes the server to be down.
    /// </summary>
    private bool List(OpenRgbSession session, List<Unit> units, long now)
    {
        List<OpenRgbController> controllers = session.ReadControllers();
        if (controllers is null)
            return false;
        string[] keys = KeysOf(controllers);
        IReadOnlyList<HidCollectionInfo> present = Volatile.Read(ref _present);
        HashSet<Unit> seen = new();
        // What the run before carried over, taken once; a new unit with the same key owes it
        Dictionary<string, HandBack> carried = Interlocked.Exchange(ref s_carried, null);
        for (int i = 0; i < controllers.Count; i++)
        {
            OpenRgbController controller = controllers[i];
            if (controller is null)
                continue;
            Unit unit = null;
            foreach (Unit candidate in units)
            {
                if (candidate.Key == keys[i])
                {
                    unit = candidate;
                    break;
                }
            }
            if (unit is null)
            {
                unit = new Unit { Key = keys[i] };
                // Only a unit made by this list takes a carried hand-back. Keys the server does
                // not list now are dropped with the dictionary, and a later list finds nothing
                // because it was exchanged for null.
                if (carried is not null && carried.TryGetValue(keys[i], out HandBack carriedBack))
                    unit.Owed = carriedBack;
                units.Add(unit);
                Describe(unit, controller, present, now);
                SdlDiagLog.WriteLine($"PERIPHERAL OpenRGB lists {unit.Label} at "
                    + $"{unit.VendorId:X4}:{unit.ProductId:X4}, {unit.Map?.Lights.Count ?? 0} LEDs"
                    + (unit.DirectMode < 0 ? ", no Direct mode" : string.Empty));
            }
            else
                Describe(unit, controller, present, now);
            // Positions in the server's list can shift between lists, so the index is refreshed
            // every time. The key stays the unit's identity.
            unit.Index = (uint)i;
            unit.Asleep = false;
            // A recorded unit's packets hold its index and link, and a relist may have changed
            // both, so they are built again.
            if (unit.Recorded)
                Track(session, unit, force: true);
            seen.Add(unit);
            // A claimed device found out of Direct mode is set back to it. Clearing Shown makes
            // the next Paint repaint it fully.
            if (unit.Entered && unit.DirectMode >= 0
                && controller.ActiveMode != unit.DirectMode)
            {
                unit.Shown = null;
                unit.ShownMap = null;
                // A failed mode send ends the list early and the worker takes the server to be
                // down.
                if (!session.UpdateMode(unit.Index, unit.DirectMode, controller.Modes[unit.DirectMode]))
                    return false;
                SdlDiagLog.WriteLine("PERIPHERAL OpenRGB " + unit.Label
                    + " listed out of its Direct mode, set to it again");
            }
        }
        // Backwards, so RemoveAt leaves the indices still to visit in place.
        for (int i = units.Count - 1; i >= 0; i--)
        {
            Unit unit = units[i];
            if (seen.Contains(unit))
                continue;
            Unrecord(unit);
            PeripheralLightMaps.Remove(PathOf(unit));
            units.RemoveAt(i);
            SdlDiagLog.WriteLine("PERIPHERAL OpenRGB no longer lists " + unit.Label);
        }
        return true;
    }

    private void Describe(Unit unit, OpenRgbController controller,
        IReadOnlyList<HidCollectionInfo> present, long now)
    {
        bool first = unit.Controller is null;
        string location = controller.Location;
        unit.Controller = controller;
        unit.DirectMode = OpenRgbDevices.DirectMode(controller);
        if (first)
        {
            unit.HidPath = OpenRgbDevices.HidPath(location);
            unit.BuiltInKeyboard = OpenRgbDevices.BuiltInKeyboard(location);
            unit.HeldKey = OpenRgbDevices.HeldKey(location);
            // Only devices on a receiver are given a kind; others stay 0.
            unit.Kind = OpenRgbDevices.OnReceiver(location)
                ? OpenRgbDevices.KindOf(controller.Type)
                : (byte)0;
            if (unit.BuiltInKeyboard)
                unit.Container = PeripheralLinker.LocalMachineContainer;
            if (unit.HidPath is not null)
            {
                (unit.VendorId, unit.ProductId) = OpenRgbDevices.IdsOf(unit.HidPath);
                if (present is not null)
                    foreach (HidCollectionInfo info in present)
                    {
                        if (string.Equals(info.Path, unit.HidPath, StringComparison.OrdinalIgnoreCase))
                        {
                            unit.VendorId = info.VendorId;
                            unit.ProductId = info.ProductId;
                            break;
                        }
                    }
                LookUp(unit, now);
            }
        }
        LightMap map = OpenRgbDevices.Map(controller);
        // The old map instance is kept while its lights are equal. Paint compares maps by
        // reference, so a relist with unchanged lights forces no repaint.
        if (unit.Map is null || !SameLights(unit.Map, map))
            unit.Map = map;
        // Only devices with a Direct mode offer a light map.
        if (unit.DirectMode >= 0)
            PeripheralLightMaps.Publish(PathOf(unit), unit.Map);
        else
            PeripheralLightMaps.Remove(PathOf(unit));
    }

    private static bool SameLights(LightMap a, LightMap b)
    {
        if (a.Lights.Count != b.Lights.Count)
            return false;
        for (int i = 0; i < a.Lights.Count; i++)
            if (a.Lights[i] != b.Lights[i])
                return false;
        return true;
    }

    /// <summary>
    /// The HID collection's container id, the next try a retry time later. false when there is none yet.
    /// </summary>
    private bool LookUp(Unit unit, long now)
    {
        Guid container;
        try
        {
            container = _containerOf(unit.HidPath);
        }
        catch
        {
            container = Guid.Empty;
        }
        unit.Container = container;
        // Set even on success, but only read while the container is still empty. With now 10000,
        // the next try is at 11000.
        unit.ContainerRetryAt = now + ContainerRetryMs;
        return container != Guid.Empty;
    }

    private void Publish(List<Unit> units, bool unanswered)
    {
        DirectUnit[] published = new DirectUnit[units.Count];
        for (int i = 0; i < published.Length; i++)
        {
            Unit unit = units[i];
            published[i] = new DirectUnit(OutputFamily.OpenRgbDevice, unit.Key,
                unit.Container, unit.VendorId, unit.ProductId)
            {
                Name = unit.Controller?.Name,
                Kind = unit.Kind,
                BuiltInKeyboard = unit.BuiltInKeyboard,
                HeldKey = unit.HeldKey,
                NoDirectMode = unit.DirectMode < 0,
                Asleep = unit.Asleep
            };
        }
        Volatile.Write(ref _snapshot, new DirectBackendSnapshot(published, true)
        {
            ProgramUnanswered = unanswered
        });
        try
        {
            SnapshotChanged?.Invoke();
        }
        catch
        {
        }
    }
    /// <summary>
    /// One device for one pass: a linked one with a colour is handed over and painted, otherwise its
    /// lighting is handed back or what is owed is paid; a device asleep is left alone. false when a send
    /// failed: the worker has taken the server to be down.
    /// </summary>
    private bool Serve(WorkerRun run, OpenRgbSession session, Unit unit, LinkTable links,
        ref bool changed, ref long due)
    {
        if (unit.Asleep)
            return true;
        OutputPath path = PathOf(unit);
        int rgb = 0;
        PeripheralOutputs.Claimant identity = default;
        if (unit.DirectMode >= 0 && links.ByPath.ContainsKey(path)
            && PeripheralOutputs.TryResolveColor(path, out rgb, out identity))
        {
            // Checked before claiming so a stopping run takes no new device.
            if (run.Stop)
                return true;
            if (!unit.Entered)
            {
                if (!Enter(run, session, unit, ref changed))
                    return false;
                // Enter can succeed without claiming, when a relist was asked for. Nothing is
                // painted this pass.
                if (!unit.Entered)
                    return true;
                if (run.Stop)
                    return true;
            }
            return Paint(session, unit, rgb, identity.Keys, ref due);
        }
        if (unit.Entered)
        {
            bool restored = SendBack(session, unit);
            if (restored)
                s_workers.HandedBack(unit.Key, run);
            return restored;
        }
        // While stopping, owed hand-backs are left to HandBackAtStop.
        if (unit.Owed is not null && !run.Stop)
        {
            bool paid = PayOwed(session, unit);
            if (paid)
                s_workers.HandedBack(unit.Key, run);
            return paid;
        }
        return true;
    }

    /// <summary>
    /// The hand-over: the device read again under its index, a different device there asks for a new list,
    /// the lighting it had kept for the hand-back, then the Direct mode set. false when the read or the send
    /// failed: the server is gone.
    /// </summary>
    private bool Enter(WorkerRun run, OpenRgbSession session, Unit unit, ref bool changed)
    {
        OpenRgbController controller = session.ReadController(unit.Index);
        if (controller is null)
            return false;
        if (run.Stop)
            return true;
        // A different device at this index is not claimed. A relist is asked for and this pass
        // leaves it alone.
        if (controller.Location != unit.Controller.Location || controller.Name != unit.Controller.Name)
        {
            session.ListChanged = true;
            return true;
        }
        Describe(unit, controller, null, _ticks());
        // Direct mode has gone since the list, so the snapshot is republished and the server
        // relisted.
        if (unit.DirectMode < 0)
        {
            changed = true;
            session.ListChanged = true;
            return true;
        }
        // What is owed first, else what the previous run noted, else what the controller holds now
        HandBack back = unit.Owed;
        if (back is null)
        {
            if (!s_workers.TakeHandBack(unit.Key, run, out back))
                back = new HandBack(controller.ActiveMode,
                    controller.ActiveMode >= 0 && controller.ActiveMode < controller.Modes.Count
                        ? controller.Modes[controller.ActiveMode]
                        : null,
                    (uint[])controller.Colors.Clone());
        }
        s_workers.Claim(unit.Key, run);
        s_workers.NoteHandBack(unit.Key, run, back);
        unit.Back = back;
        unit.Owed = null;
        unit.Entered = true;
        unit.Shown = null;
        unit.ShownMap = null;
        // Recorded before the mode change goes out. If the link fails between the two, the crash
        // path still holds the restore packets.
        Track(session, unit);
        if (!session.UpdateMode(unit.Index, unit.DirectMode, controller.Modes[unit.DirectMode]))
            return false;
        SdlDiagLog.WriteLine("PERIPHERAL OpenRGB " + unit.Label + " set to its Direct mode");
        return true;
    }

    /// <summary>
    /// One painted state: the light fitted to this device's map, sent when it differs from what is on, and
    /// not while the previous send is too fresh to overrun — the next try comes when the window has passed.
    /// false when the send failed: the server is gone.
    /// </summary>
    private bool Paint(OpenRgbSession session, Unit unit, int rgb, KeyFrame keys, ref long due)
    {
        long now = _ticks();
        LightMap map = unit.Map;
        int[] lights = LightRenderer.Render(map, rgb, keys);
        // Sent only when the rendered lights differ or the map instance changed since the last
        // send.
        if (unit.Shown is not null && ReferenceEquals(unit.ShownMap, map) && LightRenderer.Same(lights, unit.Shown))
            return true;
        if (unit.Shown is not null)
        {
            // After the first send, sends are spaced at least RepaintMs apart. With SentAt 1000
            // and now 1020, nothing goes out and the pass wakes by 1033.
            long allowed = unit.SentAt + RepaintMs;
            if (now < allowed)
            {
                Soonest(ref due, allowed);
                return true;
            }
        }
        uint[] packed = new uint[lights.Length];
        for (int i = 0; i < lights.Length; i++)
            packed[i] = OpenRgbProtocol.ToRgbColor(lights[i]);
        if (!session.UpdateLeds(unit.Index, packed))
            return false;
        bool first = unit.Shown is null;
        unit.Shown = lights;
        unit.ShownMap = map;
        unit.SentAt = now;
        if (first)
            SdlDiagLog.WriteLine($"PERIPHERAL OpenRGB {unit.Label} lit, {lights.Length} LEDs");
        return true;
    }
    /// <summary>
    /// The packets that restore one hand-back on one index: the mode when there is one, then the colours
    /// when there is no mode or the mode takes colours per LED.
    /// </summary>
    internal static byte[][] HandBackPackets(uint index, HandBack back, uint version)
    {
        List<byte[]> packets = new(2);
        if (back.Mode is not null && back.ModeIndex >= 0)
            packets.Add(OpenRgbProtocol.UpdateModeRequest(index, back.ModeIndex, back.Mode, version));
        // A mode with per-LED colours gets two packets, a mode alone gets one, and no mode with no
        // colours gets none.
        if (back.Mode is null || back.Mode.ColorMode == 1)
            if (back.Colors.Length > 0)
                packets.Add(OpenRgbProtocol.UpdateLedsRequest(index, back.Colors));
        return packets.ToArray();
    }

    /// <summary>
    /// Hands the device back, mode first and the colours after. false when a send failed: the hand-back
    /// is then owed.
    /// </summary>
    private bool SendBack(OpenRgbSession session, Unit unit)
    {
        HandBack back = unit.Back;
        // State is cleared before sending. A failed send leaves the device unclaimed with its
        // hand-back owed, not half-claimed.
        unit.Entered = false;
        unit.Back = null;
        unit.Shown = null;
        unit.ShownMap = null;
        Unrecord(unit);
        if (back is null)
            return true;
        foreach (byte[] packet in HandBackPackets(unit.Index, back, session.Version))
        {
            if (!session.Link.Send(packet))
            {
                unit.Owed = back;
                return false;
            }
        }
        SdlDiagLog.WriteLine("PERIPHERAL OpenRGB " + unit.Label + " lighting handed back");
        return true;
    }

    /// <summary>
    /// Pays the owed hand-back. false when a send failed: it stays owed.
    /// </summary>
    private bool PayOwed(OpenRgbSession session, Unit unit)
    {
        HandBack back = unit.Owed;
        foreach (byte[] packet in HandBackPackets(unit.Index, back, session.Version))
        {
            if (!session.Link.Send(packet))
                return false;
        }
        unit.Owed = null;
        SdlDiagLog.WriteLine("PERIPHERAL OpenRGB " + unit.Label + " lighting handed back, owed since the server stopped answering");
        return true;
    }

    private void Track(OpenRgbSession session, Unit unit, bool force = false)
    {
        if (unit.Recorded && !force)
            return;
        Unrecord(unit);
        if (unit.Back is null)
            return;
        CrashRecord record = new(unit.Key, session.Link, HandBackPackets(unit.Index, unit.Back, session.Version));
        // Copy-on-write, so ReleaseClaimedNow on another thread always reads a whole array.
        CrashRecord[] current = Volatile.Read(ref _recorded);
        CrashRecord[] next = new CrashRecord[current.Length + 1];
        current.CopyTo(next, 0);
        next[current.Length] = record;
        Volatile.Write(ref _recorded, next);
        unit.Recorded = true;
    }

    private void Unrecord(Unit unit)
    {
        if (!unit.Recorded)
            return;
        unit.Recorded = false;
        CrashRecord[] current = Volatile.Read(ref _recorded);
        List<CrashRecord> kept = new(current.Length);
        foreach (CrashRecord record in current)
        {
            if (record.Key != unit.Key)
                kept.Add(record);
        }
        Volatile.Write(ref _recorded, kept.ToArray());
    }

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
            return;
        Stop();
        _wake.Dispose();
    }
}
