using System;
using System.Collections.Generic;
using System.Threading;
using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Runs the direct backends for the program: makes them, starts them, hands each the present HID
/// collections (at start, on device arrival, and whenever a backend asks), gathers their units into
/// one reading, reads which vendor programs run (<see cref="VendorProgramWatch"/>) into
/// <see cref="PeripheralOutputs.SetPresence"/> every <see cref="PresenceMs"/>, and stops them at exit
/// so every claimed device gets its lighting back.
/// </summary>
internal sealed class PeripheralExecutor : IDisposable
{
    /// <summary>How long the exit sweep gives the backends to hand claimed devices back.</summary>
    internal const int ReleaseMs = 2000;

    /// <summary>How often the running vendor programs are read again.</summary>
    internal const int PresenceMs = 1000;

    private readonly Func<IReadOnlyList<IDirectUnitBackend>> _make;
    private readonly Func<IReadOnlyList<HidCollectionInfo>> _walk;
    private readonly Func<long> _ticks;
    private readonly VendorProgramWatch? _watch;
    private readonly object _sync = new();
    private Timer? _presenceTimer;
    private PeripheralPresence? _presence;
    private int _presenceBusy;
    private IReadOnlyList<IDirectUnitBackend> _backends = Array.Empty<IDirectUnitBackend>();
    private DirectSnapshot _snapshot = DirectSnapshot.Empty;
    private int _rescanQueued;
    private bool _started;

    public PeripheralExecutor() : this(null, null, null, new VendorProgramWatch()) { }

    /// <param name="make">Makes the backends; <see cref="DirectBackends.Create"/> by default.</param>
    /// <param name="walk">Lists the present HID collections; the HID walk by default.</param>
    /// <param name="ticks">The clock the backends' exit deadline is on.</param>
    /// <param name="watch">Reads the vendor programs present; none are read when null.</param>
    internal PeripheralExecutor(Func<IReadOnlyList<IDirectUnitBackend>> make,
        Func<IReadOnlyList<HidCollectionInfo>> walk, Func<long> ticks, VendorProgramWatch? watch = null)
    {
        _watch = watch;
        _make = make ?? DirectBackends.Create;
        _walk = walk ?? HidCollectionRuntime.Enumerate;
        _ticks = ticks ?? (() => Environment.TickCount64);
    }

    /// <summary>Every backend's units, in backend order, and the families whose backend has scanned.</summary>
    public DirectSnapshot Snapshot => Volatile.Read(ref _snapshot);

    /// <summary>Raised when <see cref="Snapshot"/> reads differently.</summary>
    public event Action SnapshotChanged;

    public void Start()
    {
        lock (_sync)
        {
            if (_started) return;
            _started = true;
            _backends = _make() ?? Array.Empty<IDirectUnitBackend>();
            foreach (var backend in _backends)
            {
                backend.SnapshotChanged += Gather;
                backend.RescanRequested += RequestRescan;
                try { backend.Start(); }
                catch (Exception ex) { SdlDiagLog.WriteLine($"PERIPHERAL {backend.Family} backend did not start: {ex.GetType().Name}"); }
            }
            if (_watch != null) _presenceTimer = new Timer(_ => ReadPresence(), null, 0, PresenceMs);
        }
        Rescan();
    }

    /// <summary>
    /// The vendor programs present, read again: the installed SDKs once, then the running programs
    /// whenever the process list changed. The hub hears of it only when something differs.
    /// </summary>
    private void ReadPresence()
    {
        if (Interlocked.Exchange(ref _presenceBusy, 1) != 0) return;
        try
        {
            var last = _presence;
            var next = last == null ? _watch!.Read(PeripheralPresence.None) : _watch!.ReadRunning(last);
            if (next == null || last != null && next.SameAs(last)) return;
            lock (_sync)
            {
                if (!_started) return;
                _presence = next;
            }
            PeripheralOutputs.SetPresence(next);
        }
        catch (Exception ex) { SdlDiagLog.WriteLine("PERIPHERAL vendor program read fault: " + ex.GetType().Name); }
        finally { Volatile.Write(ref _presenceBusy, 0); }
    }

    /// <summary>Walks the present collections and hands them to every backend; for device arrival and removal.</summary>
    public void Rescan()
    {
        IReadOnlyList<HidCollectionInfo> present;
        try { present = _walk() ?? Array.Empty<HidCollectionInfo>(); }
        catch (Exception) { return; }
        IReadOnlyList<IDirectUnitBackend> backends;
        lock (_sync)
        {
            if (!_started) return;
            backends = _backends;
        }
        foreach (var backend in backends)
        {
            try { backend.Rescan(present); }
            catch (Exception ex) { SdlDiagLog.WriteLine($"PERIPHERAL {backend.Family} rescan fault: {ex.GetType().Name}"); }
        }
    }

    /// <summary>
    /// Takes every claim back: all backends are told to stop at once, then each hands its devices
    /// back within one shared deadline, then each is stopped and disposed.
    /// </summary>
    public void Stop()
    {
        IReadOnlyList<IDirectUnitBackend> backends;
        lock (_sync)
        {
            if (!_started) return;
            _started = false;
            backends = _backends;
            _backends = Array.Empty<IDirectUnitBackend>();
            _presenceTimer?.Dispose();
            _presenceTimer = null;
            // The programs read are forgotten with the backends that acted on them.
            if (_presence != null) PeripheralOutputs.SetPresence(null);
            _presence = null;
        }
        foreach (var backend in backends)
        {
            backend.SnapshotChanged -= Gather;
            backend.RescanRequested -= RequestRescan;
            try { backend.SignalStop(); } catch (Exception) { }
        }
        var deadline = _ticks() + ReleaseMs;
        foreach (var backend in backends)
        {
            try { backend.ReleaseClaimedNow(deadline); } catch (Exception) { }
        }
        foreach (var backend in backends)
        {
            try { backend.Stop(); } catch (Exception) { }
            try { backend.Dispose(); } catch (Exception) { }
        }
        Volatile.Write(ref _snapshot, DirectSnapshot.Empty);
    }

    public void Dispose() => Stop();

    // A backend's own request for a rescan walks on the pool, never on the backend's thread, and
    // requests that come while one is queued fold into it.
    private void RequestRescan()
    {
        if (Interlocked.Exchange(ref _rescanQueued, 1) != 0) return;
        ThreadPool.QueueUserWorkItem(_ =>
        {
            Volatile.Write(ref _rescanQueued, 0);
            Rescan();
        });
    }

    private void Gather()
    {
        DirectSnapshot next;
        lock (_sync)
        {
            var units = new List<DirectUnit>();
            var families = new List<OutputFamily>();
            var unanswered = new List<OutputFamily>();
            var scanned = true;
            foreach (var backend in _backends)
            {
                var snapshot = backend.Snapshot;
                units.AddRange(snapshot.Units);
                if (snapshot.Scanned) families.Add(backend.Family);
                else scanned = false;
                if (snapshot.ProgramUnanswered) unanswered.Add(backend.Family);
            }
            next = new DirectSnapshot(units, families, scanned) { Unanswered = unanswered };
            if (next.SameAs(_snapshot)) return;
            Volatile.Write(ref _snapshot, next);
        }
        try { SnapshotChanged?.Invoke(); }
        catch (Exception) { }
    }
}
