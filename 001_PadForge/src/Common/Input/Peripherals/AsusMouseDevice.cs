/*
 * Describes one mouse product: its speed and brightness ranges, Wireless and Direct flags,
 * protocol version, zones and modes.
 */
using System.Runtime.CompilerServices;

namespace PadForge.Common.Input.Peripherals;

internal sealed record AsusMouseDevice(
    int ProductId,
    byte SpeedMin,
    byte SpeedMax,
    byte BrightnessMin,
    byte BrightnessMax,
    bool Wireless,
    int VersionProtocol,
    bool Direct,
    byte[] Zones,
    byte[] Modes);
