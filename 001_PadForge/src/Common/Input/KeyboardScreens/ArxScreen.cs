using System;
using System.Text;
using System.Threading;
using PadForge.Engine.Common.Logitech;

namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>
/// The keyboard screen shown through a Logitech Arx session: a small page
/// whose image element points at the latest uploaded frame.
///
/// <para>
/// The image alternates between two fixed names, so a new upload never
/// replaces the file the page is currently showing. A connected phone gets
/// the page and image published again.
/// </para>
/// </summary>
sealed class ArxScreen : IDisposable
{
    const int LoadRetryMs = 30000;
    internal const int InitRetryMs = 10000;
    const int IdleShutdownMs = 2000;
    const string Identifier = "org.padforge.keyboardscreen";
    const string ImageTag = "screen";
    const uint EventPhoneConnect = 8, EventPhoneDisconnect = 16;

    /// <summary>Floor between image uploads.</summary>
    internal const int MinImageMs = 250;

    /// <summary>
    /// Interval at which an unchanged image is pointed at again on the page.
    /// </summary>
    internal const int LivenessMs = 5000;
    const string ImageOne = "screen0.png", ImageTwo = "screen1.png";

    /// <summary>
    /// The library is loaded once per process and shared by every screen; the lock guards it, the
    /// reason and the retry time.
    /// </summary>
    static readonly object s_loadLock = new();
    static LogitechArxLibrary s_library;
    /// <summary>
    /// Reported until the first load attempt has run.
    /// </summary>
    static string s_reason = "missing";
    static long s_nextLoad;

    static readonly byte[] IndexPage = Encoding.UTF8.GetBytes(
        "<!DOCTYPE html><html><head><meta charset=\"utf-8\">" +
        "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0, maximum-scale=1, user-scalable=no\">" +
        "<style>html,body{margin:0;height:100%;background:#000;overflow:hidden}" +
        "img{position:absolute;left:0;top:0;width:100%;height:100%;object-fit:contain}</style></head>" +
        "<body><img id=\"screen\" src=\"screen0.png\" alt=\"\"></body></html>");

    readonly Func<long, ILogitechArx> _library;
    bool _active;
    long _nextInit, _nextImage, _nextLive, _idleSince = -1, _sent = -1;
    int _name, _republish;
    volatile bool _phone;

    public ArxScreen() : this(Library) { }

    internal ArxScreen(Func<long, ILogitechArx> library) => _library = library;

    /// <summary>True while the session holds the display.</summary>
    public bool Active => _active;

    /// <summary>True while a phone is connected to the active session.</summary>
    public bool OnPhone => _active && _phone;

    public static string LoadReason
    {
        get
        {
            // An empty string means the library is loaded.
            lock (s_loadLock) return s_library != null ? "" : s_reason;
        }
    }

    /// <summary>Loads the library, retrying at most every <see cref="LoadRetryMs"/> until it succeeds.</summary>
    static LogitechArxLibrary Library(long now)
    {
        lock (s_loadLock)
        {
            // Inside the retry window a failed load returns null without trying again.
            if (s_library != null || now < s_nextLoad) return s_library;
            // Set before the attempt, so a failure at 1000 ms is retried no sooner than 31000 ms.
            s_nextLoad = now + LoadRetryMs;
            s_library = LogitechArxLibrary.TryLoad(out s_reason);
            return s_library;
        }
    }

    /// <summary>
    /// One upload tick. Starts the session on first use and publishes the
    /// image, the page and the image source; after that a changed frame is
    /// uploaded no faster than <see cref="MinImageMs"/> and an unchanged one is
    /// pointed at again every <see cref="LivenessMs"/>. A null frame shuts the
    /// session down once it has stayed null for <see cref="IdleShutdownMs"/>.
    /// </summary>
    public void Step(byte[] frame, long version, long now)
    {
        var lib = _library(now);
        // With no library nothing changes, not even the idle count.
        if (lib == null) return;

        if (frame == null)
        {
            // Nothing to show: give the screen back, but only after a while idle.
            if (!_active) return;
            // Idle time counts from the first null frame: nulls from 5000 ms shut the session down
            // at the first tick at or after 7000 ms.
            _idleSince = _idleSince >= 0 ? _idleSince : now;
            if (now - _idleSince >= IdleShutdownMs) Shutdown(lib);
            return;
        }
        // Any frame restarts the idle count.
        _idleSince = -1;

        if (!_active)
        {
            if (now < _nextInit) return;
            if (!lib.Init(Identifier, "PadForge", OnEvent))
            {
                _nextInit = now + InitRetryMs;
                return;
            }
            _active = true;
            // A phone flag from an earlier session does not carry over.
            _phone = false;
            // The new session has nothing of ours yet: publish everything again.
            _sent = -1;
            Interlocked.Exchange(ref _republish, 1);
        }

        // Image, page and image source go up together.
        if (Interlocked.Exchange(ref _republish, 0) == 1)
        {
            var sent = SendImage(lib, frame);
            // A failure that keeps the session carries on with the page; _sent is left alone, so a
            // later tick uploads the frame again.
            if (Lost(lib, sent, now)) return;
            // Only recorded when the image was delivered.
            if (sent) _sent = version;
            // The page names the first image, so the source is set to the current name right
            // after.
            if (Lost(lib, lib.AddContent(IndexPage, "index.html", "text/html"), now) ||
                Lost(lib, lib.SetIndex("index.html"), now) ||
                Lost(lib, lib.SetTagProperty(ImageTag, "src", CurrentName), now)) return;
            _nextImage = now + MinImageMs;
            _nextLive = now + LivenessMs;
            return;
        }

        // Unchanged frame: only point the page at the image now and then.
        if (_sent == version)
        {
            if (now < _nextLive) return;
            _nextLive = now + LivenessMs;
            // A failure here only matters if it ends the session.
            Lost(lib, lib.SetTagProperty(ImageTag, "src", CurrentName), now);
            return;
        }
        if (now < _nextImage) return;
        _nextImage = now + MinImageMs;
        _nextLive = now + LivenessMs;
        // Upload under the other name, so the file the page shows is not overwritten; the page is
        // pointed at it only after the upload succeeds.
        _name ^= 1;

        var ok = SendImage(lib, frame);
        // A failed upload that keeps the session is retried after MinImageMs, because the timers
        // have already moved on.
        if (Lost(lib, ok, now) || !ok) return;
        if (Lost(lib, lib.SetTagProperty(ImageTag, "src", CurrentName), now)) return;
        // Recorded only when both the upload and the source change succeeded.
        _sent = version;
    }

    string CurrentName => _name == 0 ? ImageOne : ImageTwo;

    bool SendImage(ILogitechArx lib, byte[] frame) => lib.AddImage(frame, 480, 320, CurrentName);

    /// <summary>
    /// A failed call whose error is 6 or 4 means the session is gone: shut it
    /// down and try <c>Init</c> again after <see cref="InitRetryMs"/>. Any other
    /// failure is not treated as a lost session.
    /// </summary>
    bool Lost(ILogitechArx lib, bool ok, long now)
    {
        if (ok) return false;
        var error = lib.LastError;
        if (error != 6 && error != 4) return false;
        Shutdown(lib);
        _nextInit = now + InitRetryMs;
        return true;
    }

    void OnEvent(uint type, uint value)
    {
        if (type == EventPhoneConnect)
        {
            _phone = true;
            // A connected phone gets the page and image again.
            Interlocked.Exchange(ref _republish, 1);
        }
        else if (type == EventPhoneDisconnect)
            _phone = false;
    }

    void Shutdown(ILogitechArx lib)
    {
        lib.Shutdown();
        _active = false;
        _phone = false;
        _idleSince = -1;
    }

    public void Dispose()
    {
        if (!_active) return;
        // long.MinValue is earlier than any retry time, so the default loader hands back the
        // loaded library without starting a new load.
        if (_library(long.MinValue) is { } lib) Shutdown(lib);
    }
}
