namespace PadForge.Common.Input.ScreenColor;

/// <summary>
/// One way of grabbing a display's picture, built for one display. A grabber that cannot
/// start throws <see cref="ScreenGrabberUnavailable"/> (try another way) or
/// <see cref="ScreenGrabberWaiting"/> (try this way again later) from its constructor.
/// </summary>
internal interface IScreenGrabber : IDisposable
{
    /// <summary>The capture API, for the log.</summary>
    string Kind { get; }

    /// <summary>The display actually captured: a <c>\\.\DISPLAY#</c> device name.</summary>
    string Output { get; }

    /// <summary>Milliseconds the last grab spent working, for pacing.</summary>
    long LastWorkMs { get; }

    /// <summary>Waits up to <paramref name="timeoutMs"/> for a new picture. <paramref name="frame"/>
    /// is set only with <see cref="ScreenGrabResult.Frame"/>.</summary>
    ScreenGrabResult Grab(int timeoutMs, out ScreenFrame? frame);
}

/// <summary>What one <see cref="IScreenGrabber.Grab"/> brought.</summary>
internal enum ScreenGrabResult
{
    /// <summary>A new picture.</summary>
    Frame,

    /// <summary>The screen did not change within the wait.</summary>
    NoChange,

    /// <summary>The capture is over (mode change, display gone, access lost); build a new grabber.</summary>
    Ended,
}

/// <summary>What a display's capture is doing.</summary>
internal enum ScreenCaptureState
{
    /// <summary>Nothing reads the display, so nothing captures it.</summary>
    Idle,

    /// <summary>Pictures are coming in.</summary>
    Capturing,

    /// <summary>The capture has not produced its first picture yet and is retried.</summary>
    Waiting,

    /// <summary>The capture ended and is being started again.</summary>
    Restarting,

    /// <summary>The display cannot be captured; retried with a growing back-off.</summary>
    Unavailable,

    /// <summary>The capture stopped because nothing read it.</summary>
    Stopped,
}

/// <summary>A screen grab that tried and may try again on its own: the screen has not completed its first grab yet, or the same grab failed now and may succeed later.</summary>
internal sealed class ScreenGrabberWaiting(string message) : Exception(message);

/// <summary>
/// The screen cannot be grabbed this way at all, so the caller falls back to
/// another way of grabbing it.
/// </summary>
internal sealed class ScreenGrabberUnavailable(string message) : Exception(message);
