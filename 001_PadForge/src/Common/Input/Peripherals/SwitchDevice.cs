namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// USB identities the peripheral backends switch on when they pick a device.
/// </summary>
internal static class SwitchDevice
{
    /// <summary>
    /// SteelSeries' USB vendor id: every PID in <see cref="SteelSeriesNames"/> is under it, and
    /// OpenRGB registers the MSI laptop keyboards, which SteelSeries makes, under it too.
    /// </summary>
    internal const ushort SteelSeriesVid = 0x1038;
}
