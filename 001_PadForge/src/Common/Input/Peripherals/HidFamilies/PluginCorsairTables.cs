using System;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>What a Corsair plugin row drives; every kind but a keyboard or headset is lit as a mouse.</summary>
internal enum PluginCorsairKind
{
    Keyboard,
    Mouse,
    Mousemat,
    Headset,
}

/// <summary>
/// The Corsair devices the plugin tables add beside OpenRGB's V2 list, one row per product id.
/// No file carries the plugin rows themselves (their product ids, interfaces and key tables), so
/// the list holds none; <see cref="CorsairPeripheralV2Lighting"/> still adds its own K60/K70 rows.
/// </summary>
internal static class PluginCorsairTables
{
    internal static readonly IReadOnlyList<PluginCorsairDevice> Devices = Array.Empty<PluginCorsairDevice>();
}
