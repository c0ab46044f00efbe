namespace PadForge.Engine.Common.MadCatz;

/// <summary>What a S.T.R.I.K.E. 7 applet event reports.</summary>
internal enum Strike7EventKind
{
    /// <summary>The device shows the applet on one of its screens (<see cref="Strike7Event.EndpointId"/>).</summary>
    ScreenShownToUser,

    /// <summary>The applet went off screen.</summary>
    ScreenHidden,

    /// <summary>The applet was closed by the device.</summary>
    Closed,

    /// <summary>A touch sample: <see cref="Strike7Event.Pressed"/> with the position.</summary>
    Touch,
}

/// <summary>
/// One event from the S.T.R.I.K.E. 7 library: the applet it is for (0 for any), the screen it
/// happened on, and for a touch whether the finger is down and where.
/// </summary>
internal readonly record struct Strike7Event(
    ushort AppletId,
    ushort EndpointId,
    Strike7EventKind Kind,
    bool Pressed,
    int X,
    int Y);
