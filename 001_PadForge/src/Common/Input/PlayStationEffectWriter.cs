namespace PadForge.Common.Input;

/// <summary>
/// Writes a PlayStation pad's effects: how its reports are framed depends on whether the pad is
/// reached over Bluetooth or USB.
/// </summary>
internal static class PlayStationEffectWriter
{
    /// <summary>
    /// Whether a HID device path is a Bluetooth one: it carries the Bluetooth HID service GUID or
    /// is enumerated by the Bluetooth bus. A null or empty path is not.
    /// </summary>
    internal static bool IsBluetoothPath(string? devicePath)
    {
        if (string.IsNullOrEmpty(devicePath))
            return false;
        return devicePath.Contains("{00001124-0000-1000-8000-00805f9b34fb}", StringComparison.OrdinalIgnoreCase)
            || devicePath.StartsWith(@"\\?\BTHENUM", StringComparison.OrdinalIgnoreCase);
    }
}
