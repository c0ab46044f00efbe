namespace PadForge.Common.Input;

/// <summary>
/// The PlayStation pads' effect output. A pad's reports are framed by how it is reached; what the
/// game mods' status reply needs of that is whether its path is a Bluetooth one.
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
