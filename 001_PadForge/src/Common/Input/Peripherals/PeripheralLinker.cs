using System;

namespace PadForge.Common.Input.Peripherals;

/// <summary>What links input rows to the output paths of their hardware: the facts it shares.</summary>
internal static class PeripheralLinker
{
    /// <summary>
    /// The container Windows gives every device built into the computer itself (a laptop's
    /// keyboard, its lid and lightbar).
    /// </summary>
    public static readonly Guid LocalMachineContainer = new("00000000-0000-0000-ffff-ffffffffffff");

    /// <summary>The device types the Logitech LED SDK's rows stand for, keyed as the links name them.</summary>
    public static readonly string[] LedSdkTypes = ["keyboard", "mouse", "mousemat", "headset", "speaker"];

    /// <summary>DirectInput's device type for a keyboard (DI8DEVTYPE_KEYBOARD).</summary>
    internal const int KeyboardCapType = 0x13;

    /// <summary>Whether an input row's capability type is a keyboard's.</summary>
    public static bool IsKeyboard(int capType) => (capType & 0xFF) == KeyboardCapType;
}
