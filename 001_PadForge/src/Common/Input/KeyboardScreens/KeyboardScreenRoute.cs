namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>
/// The way a screen's frames take on the last pass of <see cref="KeyboardScreenHost"/>, or why they
/// take none, as the dialog shows it in <see cref="KeyboardScreenStatus"/>.
/// </summary>
internal enum KeyboardScreenRoute
{
    /// <summary>The screen was not found on the last pass.</summary>
    NotFound,

    /// <summary>Drawn by the mapper itself (HID for the monochrome panels, WinUSB for the G19).</summary>
    Direct,

    /// <summary>Shown through Logitech's screen server, which owns the panel.</summary>
    Lgs,

    /// <summary>The G19 is being moved to WinUSB.</summary>
    G19Preparing,

    /// <summary>The G19 is held by Logitech's own driver.</summary>
    G19OtherDriver,

    /// <summary>The G19 is held by another vendor's driver.</summary>
    G19ForeignDriver,

    /// <summary>The vendor library has no build for this processor.</summary>
    NotOnArm64,

    /// <summary>The Arx library could not be loaded.</summary>
    ArxNoLibrary,

    /// <summary>The Arx library loaded but no session is open.</summary>
    ArxNotRunning,

    /// <summary>The Arx session is open and no phone is connected.</summary>
    ArxWaiting,

    /// <summary>The Arx session is showing on a phone.</summary>
    ArxOnPhone,

    /// <summary>No S.T.R.I.K.E. 7 library is configured or it is missing.</summary>
    Strike7NoLibrary,

    /// <summary>The S.T.R.I.K.E. 7 library's hash differs from the one expected.</summary>
    Strike7Changed,

    /// <summary>The S.T.R.I.K.E. 7 library needs the Visual C++ 2008 runtime.</summary>
    Strike7NeedsRuntime,

    /// <summary>The S.T.R.I.K.E. 7 library would not load or lacks its entry points.</summary>
    Strike7LoadFailed,

    /// <summary>The S.T.R.I.K.E. 7 library loaded but no applet is open.</summary>
    Strike7NotRunning,

    /// <summary>The applet is open and waiting for the device to show it.</summary>
    Strike7Waiting,

    /// <summary>The applet is on the S.T.R.I.K.E. 7's screen.</summary>
    Strike7Showing,
}
