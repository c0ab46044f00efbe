/*
 * Holds a named set of keyboard layouts and finds one by Region.
 */
using System.Runtime.CompilerServices;

namespace PadForge.Common.Input.Peripherals;

internal sealed record AsusKeyboardLayoutSet(string Name, string Source, AsusKeyboardLayout[] Layouts)
{
    public AsusKeyboardLayout? Find(int region)
    {
        // The first match wins; null if none match.
        for (var i = 0; i < Layouts.Length; i++)
            if (Layouts[i].Region == region) return Layouts[i];
        return null;
    }
}
