using System.Diagnostics;
using PadForge;
using PadForge.Engine.Common.Logitech;

namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>
/// Pushes the built screen content to the Logitech consoles' hardware LCDs through the Logitech LCD
/// library: one session for the screen types in use, reinitialized when the running Logitech screen
/// server processes change, and released after a short idle grace.
/// </summary>
internal sealed class LgsLcdScreens : IDisposable
{
    /// <summary>Retry cadence while an init fails.</summary>
    public const int InitRetryMs = 10000;

    /// <summary>How often the session's Logitech-process set is checked against the live one.</summary>
    public const int LgsCheckMs = 10000;

    /// <summary>Guards the process-wide library and its load state.</summary>
    private static readonly object s_loadLock = new();
    /// <summary>
    /// Static: every instance shares one loaded library and one retry clock.
    /// </summary>
    private static LogitechLcdLibrary? s_library;
    private static long s_nextLoad;

    /// <summary>How long a failed library load is trusted before the next try.</summary>
    private const int LoadRetryMs = 30000;

    /// <summary>Process names of Logitech's screen server.</summary>
    internal static readonly string[] LgsProcesses = ["lgs", "LCore"];

    /// <summary>Why the library failed to load this process; reported only while it is unloaded.</summary>
    private static string s_reason = "missing";

    /// <summary>
    /// Bit flags: Init takes their OR (3 for both), IsConnected takes one.
    /// </summary>
    private const int MonoType = 1;
    private const int ColorType = 2;

    /// <summary>Library source; injected so tests can fake it (null = no usable library).</summary>
    private readonly Func<long, ILogitechLcd?> _library;

    /// <summary>Running Logitech process ids; injected for tests (null = the listing failed).</summary>
    private readonly Func<uint[]?> _lgsIds;

    /// <summary>Console types last initialized for, 0 while uninitialized.</summary>
    private int _types;

    /// <summary>Retry gate: init is never re-tried before this tick.</summary>
    private long _nextInit;

    /// <summary>Versions last written per screen, so an unchanged frame is not sent again.</summary>
    private long _monoWritten = -1;
    private long _colorWritten = -1;

    /// <summary>Next tick the connection flags are polled.</summary>
    private long _nextConnected;

    /// <summary>Next tick the session's Logitech-process set is checked against the live one.</summary>
    private long _nextLgsCheck;

    /// <summary>The Logitech process ids this session runs under; a difference forces a reinit. Null
    /// until the first successful listing after init.</summary>
    private uint[]? _sessionLgs;

    /// <summary>
    /// When the steps without screens began (-1 while not idle); the live session is released after
    /// <see cref="IdleShutdownMs"/> of them.
    /// </summary>
    private long _idleSince = -1;

    /// <summary>Idle window before the session is released (see <see cref="_idleSince"/>).</summary>
    private const int IdleShutdownMs = 2000;

    /// <summary>Connected-state poll cadence while the session is up.</summary>
    private const int ConnectedPollMs = 1000;

    /// <summary>
    /// Production wiring: the shared library loader and the live process listing.
    /// </summary>
    public LgsLcdScreens() : this(Library, RunningLgsIds) { }

    /// <summary>Test seam: fake library (null = no usable library) and a fixed LGS-ID source.</summary>
    internal LgsLcdScreens(Func<long, ILogitechLcd?> library, Func<uint[]?> lgsIds)
    {
        _library = library;
        _lgsIds = lgsIds;
    }

    /// <summary>True while the console is actually running our screens.</summary>
    public bool Active { get; private set; }

    /// <summary>Per-type console connection state, polled from the library.</summary>
    public bool MonoConnected { get; private set; }
    public bool ColorConnected { get; private set; }

    /// <summary>The console buttons pressed at the last step.</summary>
    public int ButtonFlags { get; private set; }

    /// <summary>
    /// Why the screen hardware is unavailable this process, empty while the library is loaded.
    /// </summary>
    public static string LoadReason
    {
        get
        {
            lock (s_loadLock)
                return s_library != null ? string.Empty : s_reason;
        }
    }

    /// <summary>
    /// The process-wide library, loaded on demand; a failed load is retried at most once per
    /// <see cref="LoadRetryMs"/>.
    /// </summary>
    private static LogitechLcdLibrary? Library(long now)
    {
        lock (s_loadLock)
        {
            if (s_library != null || now < s_nextLoad)
                return s_library;

            // The next attempt is scheduled before trying, so a failed load waits LoadRetryMs. A
            // success makes the gate moot.
            s_nextLoad = now + LoadRetryMs;
            s_library = LogitechLcdLibrary.TryLoad(ref s_reason);
            return s_library;
        }
    }

    /// <summary>
    /// Drives the consoles toward <paramref name="mono"/>/<paramref name="color"/> (null: no screen of
    /// that type this step). Initializes when needed (retried after <see cref="InitRetryMs"/>), writes
    /// only changed frames, reads the buttons and polls the connection state. A step without screens
    /// keeps a live session for <see cref="IdleShutdownMs"/> before releasing it.
    /// </summary>
    public void Step(byte[]? mono, long monoVersion, byte[]? color, long colorVersion, long now)
    {
        // Both buffers present gives 3; a type is requested only while its buffer is non-null.
        int types = (mono != null ? MonoType : 0) | (color != null ? ColorType : 0);
        ILogitechLcd? lib = _library(now);

        if (lib == null)
        {
            MonoConnected = ColorConnected = Active = false;
            ButtonFlags = 0;
            return;
        }

        if (types == 0)
        {
            // Without a live session there is nothing to hold through the grace.
            if (!Active)
                return;

            // Keep the session through the idle grace, then release it.
            if (_idleSince < 0)
                _idleSince = now;

            if (now - _idleSince < IdleShutdownMs)
            {
                // The session keeps being pumped through the grace. Screens back within
                // IdleShutdownMs with the same types reuse it without an init.
                lib.Update();
                return;
            }

            Shutdown(lib);
            return;
        }

        // Any step with screens ends the idle window.
        _idleSince = -1;

        // Checked before the init decision, so a changed server set is reinitialized in the same
        // step when the gate allows.
        if (Active && now >= _nextLgsCheck)
            CheckLgs(lib, now);

        if (!Active || _types != types)
        {
            // A type change during the retry wait leaves the current session running and writes
            // nothing this step.
            if (now < _nextInit)
                return;

            // The type set is fixed at Init, so a changed set needs a fresh session.
            if (Active)
                Shutdown(lib);

            if (!lib.Init("PadForge", types))
            {
                _nextInit = now + InitRetryMs;
                return;
            }

            Active = true;
            _types = types;
            // A fresh session gets every frame again and polls connection and processes on this
            // step. _sessionLgs is adopted by the first check.
            _monoWritten = _colorWritten = -1;
            _nextConnected = 0;
            _nextLgsCheck = 0;
        }

        // The version is recorded only after a successful write, so a failed write is retried next
        // step.
        if (mono != null && _monoWritten != monoVersion &&
            lib.MonoSetBackground(KeyboardScreenFormats.ToLgsMono(mono)))
        {
            _monoWritten = monoVersion;
        }

        if (color != null && _colorWritten != colorVersion && lib.ColorSetBackground(color))
        {
            _colorWritten = colorVersion;
        }

        lib.Update();

        int flags = 0;

        // Each LgsButtons entry is a single flag bit, so ButtonFlags is their OR.
        foreach ((int bit, _, _) in KeyboardScreenFormats.LgsButtons)
            if (lib.IsButtonPressed(bit))
                flags |= bit;

        ButtonFlags = flags;

        if (now >= _nextConnected)
        {
            _nextConnected = now + ConnectedPollMs;
            MonoConnected = lib.IsConnected(MonoType);
            ColorConnected = lib.IsConnected(ColorType);
        }
    }

    /// <summary>
    /// Reinitializes when Logitech's screen server processes changed since the session began. A failed
    /// listing skips the check; with none left running, the next init waits
    /// <see cref="InitRetryMs"/>.
    /// </summary>
    private void CheckLgs(ILogitechLcd lib, long now)
    {
        _nextLgsCheck = now + LgsCheckMs;

        uint[]? ids = _lgsIds();

        if (ids == null)
        {
            return;
        }

        // Sorted so the comparison ignores listing order.
        Array.Sort(ids);

        if (_sessionLgs == null)
        {
            // The first successful listing after init becomes the session's set.
            if (ids.Length != 0)
                _sessionLgs = ids;

            return;
        }

        if (ids.SequenceEqual(_sessionLgs))
            return;

        Shutdown(lib);
        // With servers running, reinit may happen at once. With none, it waits InitRetryMs.
        _nextInit = ids.Length != 0 ? 0 : now + InitRetryMs;
    }

    /// <summary>
    /// The ids of the running Logitech screen server processes (<see cref="LgsProcesses"/>). Null when
    /// the listing itself fails.
    /// </summary>
    private static uint[]? RunningLgsIds()
    {
        List<RunningProcessList.Entry>? processes = RunningProcessList.Read();

        if (processes == null)
            return null;

        List<uint> ids = [];

        foreach (RunningProcessList.Entry process in processes)
            foreach (string lgs in LgsProcesses)
                if (string.Equals(process.Name, lgs, StringComparison.OrdinalIgnoreCase))
                    ids.Add(process.Id);

        // An empty array means the listing worked but no server runs, which is distinct from null.
        return ids.ToArray();
    }

    private void Shutdown(ILogitechLcd lib)
    {
        lib.Shutdown();
        MonoConnected = ColorConnected = Active = false;
        ButtonFlags = 0;
        _types = 0;
        _idleSince = -1;
        // Cleared so the next session adopts a fresh process set.
        _sessionLgs = null;
    }

    public void Dispose()
    {
        if (!Active)
            return;

        // long.MinValue stays before any retry tick, so disposing never triggers a new library
        // load.
        ILogitechLcd? lib = _library(long.MinValue);

        if (lib != null)
            Shutdown(lib);
    }
}
