namespace PadForge.Common.Input.Peripherals;

/// <summary>How one paint of a HID lighting session went.</summary>
internal enum HidLightingPaint
{
    /// <summary>The frame went out whole.</summary>
    Sent,
    /// <summary>Not now: the device asked for more time; the backend tries again after the session's LaterMs.</summary>
    Later,
    /// <summary>A write failed.</summary>
    Failed,
}
