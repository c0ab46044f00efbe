/*
 * Holds the backend's wiring and its start and stop. The constructor takes every clock, handle,
 * guard and slot lookup as a swappable delegate, with production defaults for any left null. Start
 * makes a fresh WorkerRun and one background thread for it, then subscribes Wake to the lighting,
 * link and macro change events so any change cuts the worker's wait short. Rescan and NoteResume
 * only leave a value in a shared field and wake the worker; its next pass consumes that value.
 * Stop unsubscribes, flags the run, wakes the worker and waits a bounded time for it to end.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PadForge.Common.Input.Peripherals.HidFamilies;
using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Drives Razer lighting directly over HID feature reports: finds the units,
/// claims their lighting, paints the linked colors, and hands the device's
/// own lighting back when it lets go or when Razer's software or OpenRGB
/// takes the device.
/// </summary>
internal sealed partial class RazerDirectBackend : IDirectUnitBackend
{
    internal const int ReassertMs = 5000;
    /// <summary>
    /// Minimum gap after a paint starts before the next paint may start (SentAt + 33).
    /// </summary>
    internal const int PaintMs = 33;
    /// <summary>
    /// Only rows flagged as laptops get a keep-alive probe, counted from the last write.
    /// </summary>
    internal const int KeepAliveMs = 2500;
    internal const int RetryMs = 5000;
    /// <summary>
    /// Sends per exchange; five failed handles end as Dead, five refusals as Refused, anything else
    /// as Silent.
    /// </summary>
    internal const int Attempts = 5;
    internal const int AttemptGapMs = 10;
    /// <summary>
    /// Upper bound on the worker's sleep between passes; the wait is clamped to 1..this.
    /// </summary>
    internal const int IdleTickMs = 100;
    internal const int PredecessorJoinMs = 5000;
    internal const int StopJoinMs = 3000;
    /// <summary>
    /// How long reads and the first hand-back write wait for the guard.
    /// </summary>
    internal const int PanicJoinMs = 250;
    internal const int OneShotMs = 200;

    /// <summary>
    /// Sentinel for Rgb and Held meaning nothing painted or settling.
    /// </summary>
    private const int NoColor = -1;

    private readonly Func<string, IHidReportChannel?> _open;
    private readonly Func<string, Guid> _containerOf;
    private readonly Func<long> _ticks;
    private readonly Action<int> _wait;
    private readonly IRazerGuard _guard;
    /// <summary>
    /// True only when no guard was injected, so Dispose disposes only a guard this instance
    /// created.
    /// </summary>
    private readonly bool _ownsGuard;
    private readonly Func<string, byte[], int, bool> _setFeatureOnce;
    private readonly Func<int, ISet<Guid>> _devicesOnSlot;
    private readonly Func<int, int> _slotNumber;
    private readonly int _idleTickMs;
    private readonly int _reassertMs;
    private readonly int _predecessorJoinMs;
    private readonly int _stopJoinMs;
    private readonly bool _powerEvents;

    private readonly AutoResetEvent _wake = new(false);
    private volatile IReadOnlyList<HidCollectionInfo>? _handed;

    /// <summary>
    /// Static, so every instance shares one succession and a new run can wait out or take over an
    /// older run's hand-back.
    /// </summary>
    private static readonly WorkerSuccession s_workers = new();
    private Thread? _thread;
    private volatile WorkerRun? _run;
    private int _disposed;
    private volatile DirectBackendSnapshot _snapshot = DirectBackendSnapshot.NotScanned;
    /// <summary>
    /// Replaced as a whole array under _claimedGate and read without the lock through
    /// Volatile.Read.
    /// </summary>
    private (string Path, byte[][] Back, WorkerRun Run, string Key)[] _claimed = [];
    private readonly object _claimedGate = new();
    private int _passes;
    private int _waitMs;
    /// <summary>
    /// Set to 1 by NoteResume; the next pass swaps it back to 0 and marks claimed units to
    /// reassert.
    /// </summary>
    private int _resumed;

    internal static bool HandBackHeldForTest(string device) => s_workers.HoldsHandBack(device);

    /// <summary>
    /// Production wiring: power events subscribed, the default guard, real
    /// ticks and real sleeps.
    /// </summary>
    public RazerDirectBackend() : this(powerEvents: true) { }

    /// <summary>
    /// Everything that touches time, the handle or the guard, swapped out
    /// for tests.
    /// </summary>
    internal RazerDirectBackend(
        Func<string, IHidReportChannel?>? open = null,
        Func<string, Guid>? containerOf = null,
        Func<long>? ticks = null,
        Action<int>? wait = null,
        IRazerGuard? guard = null,
        Func<string, byte[], int, bool>? setFeatureOnce = null,
        Func<int, ISet<Guid>>? devicesOnSlot = null,
        Func<int, int>? slotNumber = null,
        int idleTickMs = IdleTickMs,
        int reassertMs = ReassertMs,
        int predecessorJoinMs = PredecessorJoinMs,
        int stopJoinMs = StopJoinMs,
        bool powerEvents = false)
    {
        _open = open ?? (path => HidReportChannel.Open(path));
        _containerOf = containerOf ?? AudioPassthroughService.DevicePathContainerId;
        _ticks = ticks ?? (() => Environment.TickCount64);
        // Takes microseconds and sleeps whole milliseconds, rounded up and never below one: 2000
        // gives 2 ms, 1500 gives 2 ms, 0 gives 1 ms.
        _wait = wait ?? (us => Thread.Sleep(Math.Max(1, (us + 999) / 1000)));
        _ownsGuard = guard is null;
        _guard = guard ?? new RazerGuard();
        _setFeatureOnce = setFeatureOnce ?? HidReportChannel.SetFeatureOnce;
        _devicesOnSlot = devicesOnSlot ?? PeripheralOutputs.DevicesOnSlot;
        _slotNumber = slotNumber ?? PeripheralOutputs.DisplayedSlotNumber;
        _idleTickMs = idleTickMs;
        _reassertMs = reassertMs;
        _predecessorJoinMs = predecessorJoinMs;
        _stopJoinMs = stopJoinMs;
        _powerEvents = powerEvents;
    }

    public OutputFamily Family => OutputFamily.RazerUnit;
    public DirectBackendSnapshot Snapshot => _snapshot;
    public event Action? SnapshotChanged;
    public event Action? RescanRequested;

    internal int PassCount => Volatile.Read(ref _passes);
    internal int WaitMs => Volatile.Read(ref _waitMs);
    internal bool WorkerAlive => _thread?.IsAlive == true;
    internal IReadOnlyList<(string Path, byte[][] Back)> Claimed
        => Array.ConvertAll(Volatile.Read(ref _claimed), entry => (entry.Path, entry.Back));

    public void Start()
    {
        // A second Start while a thread exists, or after Dispose, does nothing.
        if (_thread is not null || Volatile.Read(ref _disposed) != 0)
            return;

        var run = new WorkerRun();
        // Set before the thread starts; the worker's Current check compares against this
        // reference, so an older run stops publishing.
        _run = run;
        Volatile.Write(ref _handed, null);
        _snapshot = DirectBackendSnapshot.NotScanned;
        Interlocked.Exchange(ref _resumed, 0);

        _thread = new Thread(() => Worker(run)) { IsBackground = true, Name = "PeripheralRazer" };
        _thread.Start();

        // These handlers only wake the worker; the work itself stays on the worker thread.
        PeripheralOutputs.LightingChanged += Wake;
        PeripheralOutputs.LinksChanged += Wake;
        PeripheralOutputs.ChromaMacroChanged += Wake;
        if (_powerEvents)
            Microsoft.Win32.SystemEvents.PowerModeChanged += OnPowerMode;
    }

    public void Stop()
    {
        // Unsubscribes first so no event wakes a run that is stopping.
        PeripheralOutputs.LightingChanged -= Wake;
        PeripheralOutputs.LinksChanged -= Wake;
        PeripheralOutputs.ChromaMacroChanged -= Wake;
        if (_powerEvents)
            Microsoft.Win32.SystemEvents.PowerModeChanged -= OnPowerMode;
        if (_thread is null)
            return;

        _run!.Stop = true;
        Wake();
        // If the join times out, the old worker may still be winding down, but with _run cleared
        // its snapshot and map publishing is skipped.
        try { _thread.Join(_stopJoinMs); }
        catch { /* Dispose finds it gone or will not wait either */ }
        _thread = null;
        _run = null;
    }

    /// <summary>
    /// Takes the pass coordinator's walk. The worker takes it up at the
    /// start of its next pass.
    /// </summary>
    public void Rescan(IReadOnlyList<HidCollectionInfo>? present)
    {
        // A null walk is ignored rather than clearing the last one.
        if (present is null)
            return;
        // The worker exchanges this with null at its next pass, so only the newest walk handed
        // over is scanned.
        Volatile.Write(ref _handed, present);
        Wake();
    }

    /// <summary>
    /// Flags the run to end without joining, unlike Stop.
    /// </summary>
    public void SignalStop()
    {
        var run = _run;
        if (run is not null)
            run.Stop = true;
        Wake();
    }

    // PowerModeChanged is raised on the SystemEvents thread, so do no work
    // there: the next pass reasserts.
    private void OnPowerMode(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
    {
        if (e.Mode == Microsoft.Win32.PowerModes.Resume)
            NoteResume();
    }

    internal void NoteResume()
    {
        Interlocked.Exchange(ref _resumed, 1);
        Wake();
    }

    private void Wake()
    {
        // Dispose disposes the event, so a late wake from an event handler is dropped.
        try { _wake.Set(); }
        catch (ObjectDisposedException) { /* disposed on the way out */ }
    }
}
