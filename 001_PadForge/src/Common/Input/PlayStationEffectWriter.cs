namespace PadForge.Common.Input;

/// <summary>
/// The PlayStation pads' effect output. A pad's reports are framed by how it is reached; what the
/// game mods' status reply needs of that is whether its path is a Bluetooth one.
/// </summary>
internal static class PlayStationEffectWriter
{
    /// <summary>
    /// Whether a HID device path is a Bluetooth one, by the path's Bluetooth markers
    /// (<see cref="DeviceTransport.IsBluetooth"/> with no product IDs). A null or empty path is not.
    /// </summary>
    internal static bool IsBluetoothPath(string? devicePath) => DeviceTransport.IsBluetooth(devicePath ?? string.Empty, 0, 0);
}
