namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>The outcome of one key read on a G19 link.</summary>
internal enum G19Read
{
    /// <summary>A key report arrived.</summary>
    Ok,

    /// <summary>No report within the read timeout; the device is still there.</summary>
    Timeout,

    /// <summary>The read failed: the device was reset or unplugged.</summary>
    Error,
}

/// <summary>
/// An open G19 display: frames out and, when the device has a key pipe, key reports in.
/// <see cref="WinUsbG19Link"/> is the device over WinUSB.
/// </summary>
internal interface IG19Link : IDisposable
{
    /// <summary>True when the device has a key input pipe.</summary>
    bool HasKeys { get; }

    /// <summary>The size of one key read, in bytes.</summary>
    int KeyPacket { get; }

    /// <summary>Writes one wire frame; false with the system error when it does not go through whole.</summary>
    bool WriteFrame(byte[] data, out int error);

    /// <summary>Reads one key report into <paramref name="buffer"/>.</summary>
    G19Read ReadKeys(byte[] buffer, out int got);
}
