using System.Buffers;

namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>A named keymap a plugin supplies, identified by its model string.</summary>
internal sealed record PluginBoard(string Model, string Name, Func<PluginKeyTable> Table);

/// <summary>
/// A QMK keyboard/mouse the engine binds by vendor+product number pair, with its keymap,
/// optional keymap variants, optional firmware string, LEDs per report and colour order.
/// </summary>
internal sealed record PluginQmkBoard(
    string Name,
    string Plugin,
    ushort Vendor,
    ushort[] Products,
    Func<PluginKeyTable> Table,
    (byte? First, Func<PluginKeyTable>)[]? Variants = null,
    string? Firmware = null,
    int LedsPerReport = 9,
    bool GreenBlueRed = false);

/// <summary>One USB product id of a Corsair device, with its own key table.</summary>
internal sealed record PluginCorsairDevice(
    ushort Product,
    string Name,
    PluginCorsairKind Kind,
    int Interface,
    int Spacing,
    Func<PluginKeyTable> Table);
