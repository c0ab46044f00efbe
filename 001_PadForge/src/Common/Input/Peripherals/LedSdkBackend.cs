namespace PadForge.Common.Input.Peripherals;

/// <summary>The Logitech LED SDK's device types, as the SDK's rows name them.</summary>
internal sealed partial class LedSdkBackend
{
    /// <summary>
    /// The SDK's DeviceType (LogitechLEDLib.h: Keyboard 0x0, Mouse 0x3, Mousemat 0x4, Headset 0x8,
    /// Speaker 0xE) and how many target zones LogiLedSetLightingForTargetZone takes for it; -1 and
    /// 0 for a type the SDK does not light.
    /// </summary>
    internal static (int DeviceType, int Zones) TypeOf(string type) => type switch
    {
        "keyboard" => (0x0, 5),
        "mouse" => (0x3, 2),
        "mousemat" => (0x4, 3),
        "headset" => (0x8, 2),
        "speaker" => (0xE, 4),
        _ => (-1, 0),
    };
}
