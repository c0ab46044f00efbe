using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>
/// The background worker that finds the keyboard screens and draws the published frames to
/// them. It keeps a status per screen for the dialog and hands the devices over to the next
/// host when it stops.
/// </summary>
internal sealed class KeyboardScreenHost : IDisposable
{
    #region Statics.

    /// <summary>
    /// The longest sleep between passes, which allows about 50 passes a second. Also the slice of
    /// the wait for the previous worker.
    /// </summary>
    public const int LoopMs = 20;

    /// <summary>
    /// How long after an LCD key was down it still counts as the key that moved the applet.
    /// The applet's keys are dealt to the monochrome panel where such a key was seen.
    /// </summary>
    internal const long LgsKeyWindowMs = 350;

    /// <summary>
    /// The source name the applet keys travel under in <see cref="KeyboardScreenKeys"/>, so
    /// clearing those keys never disturbs a key held from another source.
    /// </summary>
    private const string LgsKeysSource = "lgs";

    /// <summary>
    /// The worker that touched the panels most recently. A new host waits for it before it
    /// opens anything.
    /// </summary>
    private static Thread s_lastWorker;

    internal const int PredecessorJoinMs = 5000;

    /// <summary>
    /// The host whose worker currently owns the panels. <see cref="Close"/> reads it so that a
    /// departing host leaves alone what a newer host is using.
    /// </summary>
    private static KeyboardScreenHost s_holder;

    #endregion

    #region Fields.

    private readonly object _lock = new();
    private long _version;
    private readonly Action<string> _log;
    private readonly System.Collections.Generic.Dictionary<string, (byte[] Bgra, long Version)> _frames = new(StringComparer.Ordinal);
    private readonly G19UsbScreens _g19;
    private readonly Strike7Screen _strike7;
    private Thread _thread;
    private Thread _previous;
    private volatile bool _stop;

    /// <summary>Run in place of a pass when set.</summary>
    internal Action PassForTest;

    /// <summary>The managed thread id <see cref="Close"/> last ran on.</summary>
    internal int ClosedOnThread;

    /// <summary>
    /// The status of each screen found on the last pass. Filled by the background worker and
    /// read by the dialog through <see cref="StatusOf"/>.
    /// </summary>
    private readonly Dictionary<string, KeyboardScreenStatus> _status = new(StringComparer.Ordinal);
    /// <summary>
    /// Until the first pass stores a value, this is the default struct, whose Detail is null rather
    /// than the empty default of the constructor.
    /// </summary>
    private KeyboardScreenStatus _arxStatus;
    private KeyboardScreenStatus _strike7Status;
    private readonly AutoResetEvent _wake = new(false);
    private readonly LgsLcdScreens _lgs = new();

    /// <summary>Sets the LGS connection the host uses in place of its own.</summary>
    internal LgsLcdScreens Lgs { init => _lgs = value; }

    private readonly G15HidScreens _hid = new(null);

    /// <summary>Sets the monochrome screens' HID access the host uses in place of its own.</summary>
    internal G15HidScreens Hid { init => _hid = value; }
    private readonly ArxScreen _arx = new();

    /// <summary>Sets the Arx connection the host uses in place of its own.</summary>
    internal ArxScreen Arx { init => _arx = value; }

    /// <summary>
    /// Whether the mapper's page was seen over LGS on the previous pass, for noticing the
    /// pass where it comes apart.
    /// </summary>
    private bool _lgsWasActive;

    /// <summary>Whether LGS was active on the last pass, as the UI thread reads it.</summary>
    private volatile bool _lgsActive;

    /// <summary>
    /// How long <see cref="Run"/> waits for the previous host's worker to stop before it
    /// starts anyway.
    /// </summary>
    internal int PredecessorWaitMs = PredecessorJoinMs;
    private readonly CancellationTokenSource _stopping = new();

    /// <summary>
    /// The screens found on the last pass. Guarded by <see cref="_lock"/>.
    /// </summary>
    private KeyboardScreenInfo[] _screens = [];

    /// <summary>
    /// How long <see cref="Dispose"/> waits for the worker to finish.
    /// </summary>
    internal int JoinMs = 5000;

    /// <summary>
    /// The screens this host is currently holding applet keys on, so that letting go can be
    /// done to exactly those. Worker-thread state.
    /// </summary>
    private readonly HashSet<string> _lgsKeyed = new(StringComparer.Ordinal);

    /// <summary>
    /// The path and hash the worker loads the S.T.R.I.K.E. 7 library from.
    /// </summary>
    private string _strike7Path;
    private string _strike7Sha256;

    #endregion

    public KeyboardScreenHost(byte[] strike7Icon, int iconWidth, int iconHeight,
        Action<string> log)
    {
        // A null log becomes a no-op, since _log is called unchecked everywhere.
        _log = log ?? (_ => { });
        // The token is cancelled by Dispose.
        _g19 = new G19UsbScreens(_log, _stopping.Token);
        _strike7 = new Strike7Screen(strike7Icon, iconWidth, iconHeight);
    }

    /// <summary>Starts the background worker once.</summary>
    public void Start()
    {
        if (_thread != null)
            return;

        _thread = new Thread(Run)
        {
            IsBackground = true,
            Name = "PadForge.KeyboardScreens",
        };

        // The previous host's worker is what the wait in Run is for.
        _previous = Interlocked.Exchange(ref s_lastWorker, _thread);
        _thread.Start();
    }

    /// <summary>The screens found on the last pass.</summary>
    public KeyboardScreenInfo[] Screens
    {
        // The array is replaced whole, never changed in place, so callers may keep the instance
        // they get.
        get
        {
            lock (_lock)
                return _screens;
        }
    }

    /// <summary>
    /// Hands a frame for a screen to the worker. An unchanged frame is ignored.
    /// </summary>
    public void Publish(string screen, byte[] bgra)
    {
        // After Dispose, and for a null or empty id, frames are dropped.
        if (_stop || string.IsNullOrEmpty(screen))
            return;

        lock (_lock)
        {
            _frames.TryGetValue(screen, out (byte[] Bgra, long Version) current);

            // The same array, or equal bytes, changes nothing and does not wake the worker.
            // Publishing null for a screen with no entry also returns here, since the missing
            // entry's Bgra is null too.
            if (current.Bgra == bgra
                || current.Bgra != null && bgra != null && current.Bgra.AsSpan().SequenceEqual(bgra))
                return;

            // One counter serves every screen, so a version is higher than any handed out before:
            // frames to "a" then "b" get 1 and 2. 0 is left to mean no frame, as FrameOf returns.
            _frames[screen] = (bgra, ++_version);
        }

        // Set outside the lock, once the frame is stored.
        _wake.Set();
    }

    /// <summary>Sets the library the S.T.R.I.K.E. 7 screen is driven through.</summary>
    public void SetStrike7Library(string path, string sha256)
    {
        lock (_lock)
        {
            _strike7Path = path;
            _strike7Sha256 = sha256;
        }
    }

    /// <summary>The status of a screen on the last pass, or not found.</summary>
    public KeyboardScreenStatus StatusOf(string screen)
    {
        // A null id is looked up as the empty string rather than throwing.
        lock (_lock)
            return _status.TryGetValue(screen ?? string.Empty, out KeyboardScreenStatus status)
                ? status
                : new KeyboardScreenStatus(KeyboardScreenRoute.NotFound);
    }

    public KeyboardScreenStatus ArxStatus
    {
        get
        {
            lock (_lock)
                return _arxStatus;
        }
    }

    public KeyboardScreenStatus Strike7Status
    {
        get
        {
            lock (_lock)
                return _strike7Status;
        }
    }

    public bool LgsActive => _lgsActive;

    public bool TryTakeDrag(out int dx, out int dy)
    {
        return _strike7.TryTakeDrag(out dx, out dy);
    }

    /// <summary>Stops everything and closes the devices.</summary>
    public void Dispose()
    {
        lock (_lock)
        {
            // A second Dispose does nothing.
            if (_stop)
                return;

            // Set under _lock so PublishScreens, which checks _stop under the same lock, cannot
            // publish a listing after the listing is emptied below.
            _stop = true;
        }

        // The G19 screens were given this token, so their work can end early. The wake cuts the
        // worker's current sleep short.
        _stopping.Cancel();
        _wake.Set();

        Thread thread = _thread;
        _thread = null;

        // The worker closes the devices from its own thread on the way out; the wait for it
        // is bounded. Without a worker they are closed here.
        var joined = true;

        // Close runs on this thread only when no worker was ever started.
        if (thread == null)
            Close();
        else
            joined = thread.Join(JoinMs);

        // Done even when the join timed out, so the listing and held keys are gone once Dispose
        // returns, unless a newer host holds the panels and owns them.
        KeyboardScreenHost holder = Volatile.Read(ref s_holder);
        if (holder == null || ReferenceEquals(holder, this))
        {
            KeyboardScreensRuntime.Screens = [];
            KeyboardScreenKeys.ClearAll();
        }

        // Left to a finalizer when the worker was still running: the thread may still be
        // using it.
        if (joined)
            _wake.Dispose();
    }

    #region Internal.

    /// <summary>
    /// A screen with no frame gives (null, 0).
    /// </summary>
    internal (byte[] Bgra, long Version) FrameOf(string screen)
    {
        lock (_lock)
            return _frames.TryGetValue(screen, out (byte[] Bgra, long Version) frame)
                ? frame
                : ((byte[])null, 0);
    }

    /// <summary>The background worker.</summary>
    private void Run()
    {
        try
        {
            // Waits for the last host's worker before this one acts, so it never grabs the
            // panels while the previous worker still holds them. Bounded, since the previous
            // worker may be stuck.
            var previous = _previous;
            // Dropped so the host keeps no reference to the old thread once it is done waiting.
            _previous = null;
            var predecessorDeadline = Environment.TickCount64 + PredecessorWaitMs;

            // Polls in LoopMs slices so a Dispose during the wait is seen within about 20 ms. With
            // the 5000 ms default that is about 250 slices before the deadline. The loop ends when
            // the previous worker finishes, the host stops, or the deadline passes.
            while (previous != null && !_stop && !previous.Join(LoopMs))
            {
                if (Environment.TickCount64 < predecessorDeadline)
                    continue;

                _log("Keyboard screens: the last host's worker is still running after " +
                    PredecessorWaitMs + " ms, starting anyway");
                break;
            }

            // Only once the wait has resolved, so a departing host keeps closing its own
            // devices until then.
            if (!_stop)
                Volatile.Write(ref s_holder, this);

            while (!_stop)
            {
                if (PassForTest != null)
                    PassForTest();
                else
                    Pass();
                // Sleeps at most LoopMs between passes. Publish and Dispose set the event to cut
                // the sleep short, and several sets before the wait count as one.
                _wake.WaitOne(LoopMs);
            }
        }
        finally
        {
            // Runs on the worker thread however the loop ends, including when a pass throws
            // outside its guarded steps.
            Close();
        }
    }

    private void Pass()
    {
        KeyboardScreenInfo[] snapshot;
        string strike7Path;
        string strike7Sha256;
        lock (_lock)
        {
            // The leaders come from the previous pass's listing, so a screen found this pass gets
            // its first frame on the next pass.
            snapshot = _screens;
            strike7Path = _strike7Path;
            strike7Sha256 = _strike7Sha256;
        }

        // One timestamp for the whole pass, so every step and the key window measure from the same
        // moment.
        long now = Environment.TickCount64;

        KeyboardScreenInfo monoLeader = Leader(snapshot, KeyboardScreenKind.Monochrome);
        KeyboardScreenInfo colorLeader = Leader(snapshot, KeyboardScreenKind.Color);

        (byte[] monoBgra, long monoVersion) = monoLeader != null ? FrameOf(monoLeader.Id) : ((byte[])null, 0L);
        (byte[] colorBgra, long colorVersion) = colorLeader != null ? FrameOf(colorLeader.Id) : ((byte[])null, 0L);

        try
        {
            // Each device step has its own catch, so one failing device does not skip the others
            // or the status update.
            _lgs.Step(monoBgra, monoVersion, colorBgra, colorVersion, now);
        }
        catch (Exception ex)
        {
            _log("Keyboard screens: LGS pass failed: " + ex.Message);
        }

        bool monoActive = _lgs.Active;

        // Only on the pass where LGS turns active. While it stays active or stays idle this is not
        // repeated.
        if (monoActive && !_lgsWasActive)
            _hid.ForgetWrites();

        _lgsWasActive = monoActive;

        // What the UI thread reads through LgsActive.
        _lgsActive = monoActive;

        try
        {
            // The two flags are always opposites: either the page is drawn directly or only the
            // applet keys are handled.
            _hid.Step(FrameOf, MonoDrawsDirectly(monoActive, _lgs.MonoConnected),
                AppletKeyOnly(monoActive, _lgs.MonoConnected), now);
        }
        catch (Exception ex)
        {
            _log("Keyboard screens: monochrome pass failed: " + ex.Message);
        }

        try
        {
            // Held off whenever LGS is active, whether or not LGS sees the color screen.
            _g19.Step(FrameOf, G19MayBind(monoActive), now);
        }
        catch (Exception ex)
        {
            _log("Keyboard screens: G19 pass failed: " + ex.Message);
        }

        (byte[] arxBgra, long arxVersion) = FrameOf("arx");

        try
        {
            _arx.Step(arxBgra, arxVersion, now);
        }
        catch (Exception ex)
        {
            _log("Keyboard screens: Arx pass failed: " + ex.Message);
        }

        (byte[] s7Bgra, long s7Version) = FrameOf("strike7");

        try
        {
            _strike7.Step(s7Bgra, s7Version, strike7Path, strike7Sha256, now);
        }
        catch (Exception ex)
        {
            _log("Keyboard screens: S.T.R.I.K.E. 7 pass failed: " + ex.Message);
        }

        // The applet keys while the applet is open.
        int flags = monoActive ? _lgs.ButtonFlags : 0;

        // Called with 0 flags while LGS is idle, so keys held from an earlier pass are let go.
        DealLgsKeys(flags, monoLeader, colorLeader, now);

        // Read after the device steps, so screens found or lost this pass are included.
        KeyboardScreenInfo[] present = PresentScreens(strike7Path);

        var status = new Dictionary<string, KeyboardScreenStatus>(StringComparer.Ordinal);
        foreach (var screen in present)
        {
            status[screen.Id] = StatusFor(screen, monoActive, strike7Path);
        }

        KeyboardScreenStatus arx = ArxStatusNow();
        KeyboardScreenStatus s7 = Strike7StatusNow(strike7Path);

        bool changed;
        lock (_lock)
        {
            // Element-wise comparison, so the listing array is replaced and republished only when
            // its contents change. Readers otherwise keep the same instance.
            changed = !present.AsSpan().SequenceEqual(_screens);
            if (changed)
                _screens = present;

            // Each pass says everything, so a screen that was absent simply has no entry and
            // reads as not found rather than as the last thing that was said about it.
            _status.Clear();
            foreach (var (id, st) in status)
                _status[id] = st;
            _arxStatus = arx;
            _strike7Status = s7;

            // A screen that left takes its frame with it, so it cannot be handed a stale frame
            // when it comes back.
            foreach (string id in _frames.Keys.Where(id => !status.ContainsKey(id)).ToList())
                _frames.Remove(id);
        }

        if (changed)
            PublishScreens(present);
    }

    /// <summary>
    /// Publishes the listing to the UI-visible reader, unless the host has been stopped.
    /// </summary>
    internal void PublishScreens(KeyboardScreenInfo[] present)
    {
        lock (_lock)
        {
            if (!_stop)
                KeyboardScreensRuntime.Screens = present;
        }
    }

    /// <summary>
    /// Releases everything on this thread once the worker is done.
    /// </summary>
    private void Close()
    {
        // What a newer host has taken over and is using stays open.
        KeyboardScreenHost holder = Volatile.Read(ref s_holder);
        // The LGS and Arx connections stay open only when a newer host holds the panels and its
        // own connection of that kind is active. The HID, G19 and S.T.R.I.K.E. 7 devices are
        // always closed here. A null holder counts as no handoff.
        bool handedOff = holder != null && !ReferenceEquals(holder, this);

        if (!handedOff || !holder._lgs.Active)
        {
            try { _lgs.Dispose(); } catch (Exception) { }
        }

        try { _hid.Dispose(); } catch (Exception) { }

        try { _g19.Dispose(); } catch (Exception) { }

        if (!handedOff || !holder._arx.Active)
        {
            try { _arx.Dispose(); } catch (Exception) { }
        }

        try { _strike7.Dispose(); } catch (Exception) { }

        // Only the screens this host reported keys on.
        foreach (string id in _lgsKeyed)
            KeyboardScreenKeys.Clear(id, LgsKeysSource);
        _lgsKeyed.Clear();

        ClosedOnThread = Environment.CurrentManagedThreadId;
    }

    #endregion

    #region Pass steps.

    /// <summary>
    /// The screens present this pass: the monochrome and G19 screens found, plus the Arx and
    /// S.T.R.I.K.E. 7 screens on x64 when their libraries load, sorted by id.
    /// </summary>
    private KeyboardScreenInfo[] PresentScreens(string strike7Path)
    {
        var list = new System.Collections.Generic.List<KeyboardScreenInfo>(_hid.Screens);
        list.AddRange(_g19.Screens);

        // x64 only.
        if (RuntimeInformation.ProcessArchitecture == Architecture.X64
            && ArxScreen.LoadReason.Length == 0)
        {
            list.Add(KeyboardScreenInfo.Arx());
        }

        // Only when a library path is configured.
        if (RuntimeInformation.ProcessArchitecture == Architecture.X64 && !string.IsNullOrWhiteSpace(strike7Path)
            && _strike7.LoadReason.Length == 0)
        {
            list.Add(KeyboardScreenInfo.Strike7());
        }

        // Ordinal order keeps the listing stable from pass to pass, so the comparison with the
        // previous listing does not see a change in mere ordering.
        list.Sort((a, b) => string.CompareOrdinal(a.Id, b.Id));

        return [.. list];
    }

    /// <summary>
    /// Keeps the applet keys held on the screens the applet reaches and lets go of them on the
    /// screens it left.
    /// </summary>
    private void DealLgsKeys(int flags, KeyboardScreenInfo monoLeader,
        KeyboardScreenInfo colorLeader, long now)
    {
        var bits = new System.Collections.Generic.Dictionary<string, int>(StringComparer.Ordinal);

        if (flags != 0)
        {
            // The listing of the previous pass, because this pass has not stored its own yet.
            KeyboardScreenInfo[] screens = Screens;

            foreach ((int flag, KeyboardScreenKind kind, int index) in KeyboardScreenFormats.LgsButtons)
            {
                if ((flags & flag) == 0)
                    continue;

                // A color key lands on the color leader. A monochrome key goes to each
                // monochrome panel where that key was recently down, or to the monochrome
                // leader when none was.
                if (kind == KeyboardScreenKind.Color)
                {
                    if (colorLeader != null)
                        bits[colorLeader.Id] = bits.GetValueOrDefault(colorLeader.Id) | (1 << index);
                }
                else
                {
                    bool down = false;

                    foreach (KeyboardScreenInfo screen in screens)
                    {
                        // A key recently down on several monochrome panels reaches each of them.
                        if (screen.Kind == KeyboardScreenKind.Monochrome
                            && _hid.KeyRecentlyDown(screen.Id, index, now, LgsKeyWindowMs))
                        {
                            bits[screen.Id] = bits.GetValueOrDefault(screen.Id) | (1 << index);
                            down = true;
                        }
                    }

                    if (!down && monoLeader != null)
                        bits[monoLeader.Id] = bits.GetValueOrDefault(monoLeader.Id) | (1 << index);
                }
            }
        }

        // Screens the applet keys have left are let go of.
        foreach (string id in _lgsKeyed.Where(id => !bits.ContainsKey(id)).ToList())
        {
            // Cleared only under the LGS source, so keys from other sources on that screen stay
            // held.
            KeyboardScreenKeys.Clear(id, LgsKeysSource);
            _lgsKeyed.Remove(id);
        }

        foreach (var (id, held) in bits)
        {
            // Reported on every pass for every screen with a mask, even when the mask is
            // unchanged.
            KeyboardScreenKeys.Report(id, LgsKeysSource, held);
            _lgsKeyed.Add(id);
        }
    }

    #endregion

    #region Display decisions.

    /// <summary>
    /// Whether this pass draws the mapper's page on the monochrome panel directly: not while
    /// LGS is active and sees the panel, since the applet shows its own page there then.
    /// </summary>
    internal static bool MonoDrawsDirectly(bool lgsActive, bool lgsSeesMono) =>
        !lgsActive || !lgsSeesMono;

    /// <summary>
    /// Whether only the applet keys are handled on the monochrome panel because LGS currently
    /// owns it.
    /// </summary>
    internal static bool AppletKeyOnly(bool lgsActive, bool lgsSeesMono) =>
        !MonoDrawsDirectly(lgsActive, lgsSeesMono);

    /// <summary>
    /// Whether this pass may touch the G19's USB screen: not while LGS is active.
    /// </summary>
    internal static bool G19MayBind(bool lgsActive) =>
        !lgsActive;

    /// <summary>
    /// What a screen is doing, as the dialog shows it.
    /// </summary>
    private KeyboardScreenStatus StatusFor(KeyboardScreenInfo screen, bool lgs, string strike7Path)
    {
        switch (screen.Kind)
        {
            case KeyboardScreenKind.Monochrome:
                return lgs && _lgs.MonoConnected
                    ? new KeyboardScreenStatus(KeyboardScreenRoute.Lgs)
                    : new KeyboardScreenStatus(KeyboardScreenRoute.Direct, screen.Model);

            case KeyboardScreenKind.Color:
                G19UsbScreen color = _g19.Find(screen.Id);
                return ColorStatus(color?.Current, color?.OtherDriver, lgs, _lgs.ColorConnected);

            case KeyboardScreenKind.Arx:
                return ArxStatusNow();

            default:
                return Strike7StatusNow(strike7Path);
        }
    }

    /// <summary>
    /// What the dialog shows on the color screen, from what the pass found on it. Pure, so the
    /// cases can be tested without hardware.
    /// </summary>
    internal static KeyboardScreenStatus ColorStatus(G19UsbScreen.State? state, string driver,
        bool lgs, bool lgsSeesColor)
    {
        // A null state, meaning no G19 was found, falls through to the LGS check below. So do
        // OtherDriver while LGS sees the color screen and Binding while LGS is active.
        switch (state)
        {
            case G19UsbScreen.State.Open:
                return new KeyboardScreenStatus(KeyboardScreenRoute.Direct, "G19");

            case G19UsbScreen.State.ForeignDriver:
                return new KeyboardScreenStatus(KeyboardScreenRoute.G19ForeignDriver, driver ?? string.Empty);

            case G19UsbScreen.State.OtherDriver:
                if (!lgs || !lgsSeesColor)
                    return new KeyboardScreenStatus(KeyboardScreenRoute.G19OtherDriver, driver ?? string.Empty);
                break;

            case G19UsbScreen.State.Binding:
                if (!lgs)
                    return new KeyboardScreenStatus(KeyboardScreenRoute.G19Preparing);
                break;
        }

        return lgs && lgsSeesColor
            ? new KeyboardScreenStatus(KeyboardScreenRoute.Lgs)
            : new KeyboardScreenStatus(KeyboardScreenRoute.NotFound);
    }

    #endregion

    #region Per-screen status probes.

    private KeyboardScreenStatus ArxStatusNow()
    {
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            return new KeyboardScreenStatus(KeyboardScreenRoute.NotOnArm64);

        if (ArxScreen.LoadReason.Length > 0)
            return new KeyboardScreenStatus(KeyboardScreenRoute.ArxNoLibrary);

        if (!_arx.Active)
            return new KeyboardScreenStatus(KeyboardScreenRoute.ArxNotRunning);

        return _arx.OnPhone
            ? new KeyboardScreenStatus(KeyboardScreenRoute.ArxOnPhone)
            : new KeyboardScreenStatus(KeyboardScreenRoute.ArxWaiting);
    }

    private KeyboardScreenStatus Strike7StatusNow(string path)
    {
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            return new KeyboardScreenStatus(KeyboardScreenRoute.NotOnArm64);

        if (string.IsNullOrWhiteSpace(path))
            return new KeyboardScreenStatus(KeyboardScreenRoute.Strike7NoLibrary);

        // An empty reason means the library loaded. Any reason not listed reads as no library.
        switch (_strike7.LoadReason)
        {
            case "hash":
                return new KeyboardScreenStatus(KeyboardScreenRoute.Strike7Changed);

            case "runtime":
                return new KeyboardScreenStatus(KeyboardScreenRoute.Strike7NeedsRuntime);

            case "load":
            case "exports":
                return new KeyboardScreenStatus(KeyboardScreenRoute.Strike7LoadFailed);

            // A platform failure is shown the same way as running off x64.
            case "platform":
                return new KeyboardScreenStatus(KeyboardScreenRoute.NotOnArm64);

            case "":
                break;

            default:
                return new KeyboardScreenStatus(KeyboardScreenRoute.Strike7NoLibrary);
        }

        if (!_strike7.Open)
            return new KeyboardScreenStatus(KeyboardScreenRoute.Strike7NotRunning);

        return _strike7.Shown
            ? new KeyboardScreenStatus(KeyboardScreenRoute.Strike7Showing)
            : new KeyboardScreenStatus(KeyboardScreenRoute.Strike7Waiting);
    }

    #endregion

    #region Selection.

    /// <summary>
    /// The screen of a kind the pass draws on: the lowest id, so the mapper never
    /// alternates between two screens of the same kind from pass to pass.
    /// </summary>
    internal static KeyboardScreenInfo Leader(System.Collections.Generic.IReadOnlyList<KeyboardScreenInfo> screens,
        KeyboardScreenKind kind)
    {
        KeyboardScreenInfo leader = null;

        foreach (KeyboardScreenInfo screen in screens)
        {
            // Strictly lower id replaces, so among equal ids the first one met stays. No screen of
            // the kind gives null.
            if (screen.Kind == kind && (leader == null
                || string.CompareOrdinal(screen.Id, leader.Id) < 0))
            {
                leader = screen;
            }
        }

        return leader;
    }

    /// <summary>
    /// The screen of a monochrome or color kind that the one LGS draw goes to while LGS is
    /// active. Null when LGS is idle or at most one screen of that kind is present.
    /// </summary>
    public KeyboardScreenInfo SharedLeader(KeyboardScreenKind kind)
    {
        if (!_lgsActive || kind is not (KeyboardScreenKind.Monochrome or KeyboardScreenKind.Color))
            return null;

        KeyboardScreenInfo[] snapshot = Screens;

        // With one screen of the kind there is nothing to share, so no leader is named.
        if (snapshot.Count(s => s.Kind == kind) <= 1)
            return null;

        return Leader(snapshot, kind);
    }

    #endregion
}
