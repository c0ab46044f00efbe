/*
 * Drives a Strike7 applet through repeated Step calls. Step loads a library from the given path,
 * retrying on a cooldown, opens an applet once frames arrive and pushes frames to the shown screen
 * at a limited rate. Applet events are enqueued by the open callback and handled only inside Step.
 * Touch events become drag deltas in a second queue that TryTakeDrag drains. Changing the path
 * closes the applet and restarts loading, and two seconds of null frames close the applet.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using PadForge.Engine.Common.MadCatz;
using PadForge.Services;

namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>
/// TK7S applet lifetime owner: screen frames in, gesture events out.
/// </summary>
internal sealed class Strike7Screen : IDisposable
{
    /// <summary>
    /// Cooldown between load attempts and between applet open attempts.
    /// </summary>
    internal const int OpenRetryMs = 10000;
    internal const int RuntimeCheckMs = 60000;
    const int IdleShutdownMs = 2000;
    const int MinDrawMs = 50;

    readonly byte[] _icon;
    readonly int _iconWidth;
    readonly int _iconHeight;
    readonly Func<string, (Strike7Library, string Reason)> _tryLoad;
    readonly Func<bool> _runtimeInstalled;
    readonly Func<long> _runtimeFound;
    readonly ConcurrentQueue<Strike7Event> _events = new();
    readonly ConcurrentQueue<(int Dx, int Dy)> _drags = new();

    Strike7Library _library;
    string _path;
    ushort _applet;
    ushort _endpoint;
    bool _shown;
    long _nextOpen;
    /// <summary>
    /// Minus one matches no version, so the first frame after the screen is shown is always drawn.
    /// </summary>
    long _drawn = -1;
    long _nextDraw;
    bool _pressed;
    int _lastX, _lastY;
    /// <summary>
    /// Minus one means frames are arriving; otherwise it holds the time the first null frame was
    /// seen.
    /// </summary>
    long _idleSince = -1;
    bool _waitingForRuntime;
    long _runtimeSeen;
    public string LoadReason { get; private set; } = "missing";
    public bool Open => _applet != 0;
    public bool Shown => _applet != 0 && _shown;

    /// <summary>
    /// Shared by all instances and keyed by path ignoring case, so a path that has loaded once is
    /// reused without another hash check.
    /// </summary>
    static readonly Dictionary<string, Strike7Library> s_libraries = new(StringComparer.OrdinalIgnoreCase);
    static readonly object s_lock = new();

    public Strike7Screen(byte[] iconBgra, int iconWidth, int iconHeight)
        : this(iconBgra, iconWidth, iconHeight,
               path => (Strike7Library.TryLoad(path, out var reason), reason), Strike7Library.IsVc2008RuntimeInstalled,
               () => Strike7Library.RuntimeFoundCount)
    {
    }

    /// <param name="runtimeInstalled">Asks whether the runtime is installed.
    /// Called on one-minute ticks only.</param>
    /// <param name="runtimeFound">Cheap count of runtime lookups. Called every tick
    /// while waiting for the runtime; any change triggers a new load attempt.</param>
    internal Strike7Screen(byte[] iconBgra, int iconWidth, int iconHeight,
        Func<string, (Strike7Library, string)> tryLoad, Func<bool> runtimeInstalled,
        Func<long> runtimeFound)
    {
        _icon = iconBgra;
        _iconWidth = iconWidth;
        _iconHeight = iconHeight;
        _tryLoad = tryLoad;
        _runtimeInstalled = runtimeInstalled;
        _runtimeFound = runtimeFound;
    }

    /// <summary>One drag delta, if the finger has moved since last read. Deltas
    /// are queued, so two moves inside one screen tick are both kept.</summary>
    public bool TryTakeDrag(out int dx, out int dy)
    {
        if (_drags.TryDequeue(out var delta))
        {
            dx = delta.Dx;
            dy = delta.Dy;
            return true;
        }
        dx = dy = 0;
        return false;
    }

    /// <summary>
    /// Reason is "missing" for a blank path, an absent file or a failed hash read, "hash" on a
    /// mismatch, the loader's reason on load failure, and empty on success. The lock covers only
    /// the dictionary, so two callers can both load one path, and the later store replaces the
    /// earlier.
    /// </summary>
    static Strike7Library Load(string path, string expectedSha256,
        Func<string, (Strike7Library, string Reason)> tryLoad, out string reason)
    {
        reason = "missing";
        if (string.IsNullOrWhiteSpace(path)) return null;
        lock (s_lock)
            if (s_libraries.TryGetValue(path, out var cached))
            {
                reason = string.Empty;
                return cached;
            }
        if (!File.Exists(path)) return null;
        if (!string.IsNullOrEmpty(expectedSha256))
        {
            string actual;
            try { actual = DriverInstaller.Sha256Hex(path); }
            catch (Exception) { return null; }
            if (!string.Equals(actual, expectedSha256, StringComparison.OrdinalIgnoreCase))
            {
                reason = "hash";
                return null;
            }
        }
        var (library, loadReason) = tryLoad(path);
        reason = loadReason;
        if (library == null) return null;
        lock (s_lock)
            s_libraries[path] = library;
        reason = string.Empty;
        return library;
    }

    public void Step(byte[] frame, long version, string path, string expectedSha256, long now)
    {
        // A new path drops the library and clears the cooldown, so loading is tried on this same
        // call.
        if (!string.Equals(path, _path, StringComparison.OrdinalIgnoreCase))
        {
            CloseApplet();
            _library = null;
            _path = path;
            _nextOpen = 0;
            _waitingForRuntime = false;
        }
        if (_library == null)
        {
            // Arrival of the runtime outranks the cooldown.
            var runtimeChanged = _waitingForRuntime && _runtimeFound() != _runtimeSeen;
            if (now < _nextOpen && !runtimeChanged) return;
            // Example: while waiting with an unchanged count at 5000, the next check is set for
            // 65000 and the load runs only if the runtime reports installed.
            if (_waitingForRuntime && !runtimeChanged)
            {
                // A minute paces the installed-yet check.
                _nextOpen = now + RuntimeCheckMs;
                if (!_runtimeInstalled()) return;
            }
            _nextOpen = now + OpenRetryMs;
            _library = Load(path, expectedSha256, _tryLoad, out var reason);
            LoadReason = reason;
            // Only the exact reason "runtime" switches to the slower one-minute pacing.
            _waitingForRuntime = _library == null && reason == "runtime";
            if (_waitingForRuntime)
            {
                _runtimeSeen = _runtimeFound();
                _nextOpen = now + RuntimeCheckMs;
            }
            if (_library == null) return;
            _nextOpen = 0; // open the applet right away
        }
        while (_events.TryDequeue(out var e)) Handle(e);
        if (frame == null)
        {
            if (_applet != 0)
            {
                // Example: a first null frame at 1000 starts the idle clock, and the applet closes
                // on a null-frame call at 3000 or later.
                if (_idleSince < 0) _idleSince = now;
                if (now - _idleSince >= IdleShutdownMs) CloseApplet();
            }
            return;
        }
        _idleSince = -1;
        if (_applet == 0)
        {
            if (now < _nextOpen) return;
            _nextOpen = now + OpenRetryMs;
            _applet = _library.Open("PadForge", _iconWidth, _iconHeight, _icon, e => _events.Enqueue(e));
            _shown = false;
            if (_applet == 0) return;
        }
        // Example: a draw at 100 sets the next allowed draw to 150, so a new version at 120 waits
        // until a call at 150 or later.
        if (!_shown || _drawn == version || now < _nextDraw) return;
        _nextDraw = now + MinDrawMs;
        _library.DrawScreen(_applet, _endpoint, frame);
        _drawn = version;
    }

    void Handle(Strike7Event e)
    {
        // Events with applet id zero are accepted for whichever applet is open.
        if (_applet == 0 || e.AppletId != 0 && e.AppletId != _applet) return;
        switch (e.Kind)
        {
            case Strike7EventKind.ScreenShownToUser:
                _endpoint = e.EndpointId;
                _shown = true;
                _drawn = -1;
                _nextDraw = 0;
                break;
            case Strike7EventKind.ScreenHidden:
            case Strike7EventKind.Closed:
                _shown = false;
                _pressed = false;
                break;
            case Strike7EventKind.Touch:
                // Deltas between consecutive pressed samples describe finger motion.
                if (_pressed && e.Pressed)
                {
                    // Delta is previous minus current, so a finger moving towards larger X gives a
                    // negative dx.
                    var dx = _lastX - e.X;
                    var dy = _lastY - e.Y;
                    if ((dx | dy) != 0) _drags.Enqueue((dx, dy));
                }
                _pressed = e.Pressed;
                _lastX = e.X;
                _lastY = e.Y;
                break;
        }
    }

    void CloseApplet()
    {
        if (_applet != 0) _library?.Close(_applet);
        _applet = 0;
        _shown = false;
        _pressed = false;
        _idleSince = -1;
        // Discards queued events so ones for the closed applet, including id-zero events, are not
        // handled against a later one.
        while (_events.TryDequeue(out _)) { }
    }

    public void Dispose() => CloseApplet();
}
