using System;
using System.Globalization;

namespace PadForge.Common.Input;

/// <summary>
/// What a controller's IDs and SDL path say about its link: the Nintendo IDs that mean Bluetooth,
/// and the XInput slot behind an SDL XInput path.
/// </summary>
internal static class BluetoothLinkHelper
{
    /// <summary>
    /// Test-only. When armed, no Bluetooth device is opened. Never set by production code.
    /// </summary>
    internal static bool OffLimitsForTest;

    private const ushort NintendoVid = 0x057E;

    /// <summary>The path SDL gives a controller it reads through XInput: the prefix and the slot.</summary>
    private const string XInputPathPrefix = "XInput#";

    /// <summary>
    /// A left or right Joy-Con, which reach a PC only over Bluetooth, or the pair SDL joins from
    /// the two.
    /// </summary>
    internal static bool IsJoyConPair(ushort vendorId, ushort productId)
        => vendorId == NintendoVid && productId is 0x2006 or 0x2007 or 0x2008;

    /// <summary>
    /// A Switch 2 controller: the left and right Joy-Con 2, the Pro Controller 2 and the GameCube
    /// controller.
    /// </summary>
    internal static bool IsSwitch2(ushort vendorId, ushort productId)
        => vendorId == NintendoVid && productId is 0x2066 or 0x2067 or 0x2069 or 0x2073;

    /// <summary>
    /// The XInput slot of an SDL XInput path such as "XInput#2"; false for any other path.
    /// </summary>
    internal static bool TryParseXInputSlot(string path, out uint slot)
    {
        slot = 0;
        return path != null
            && path.StartsWith(XInputPathPrefix, StringComparison.OrdinalIgnoreCase)
            && uint.TryParse(path.AsSpan(XInputPathPrefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out slot);
    }
}
