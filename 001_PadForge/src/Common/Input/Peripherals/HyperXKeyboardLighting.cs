using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Of the HyperX keyboard family (declared nowhere; README, Peripheral lighting) only the helper the
/// present families call: a key table of OpenRGB LED names as lights.
/// </summary>
internal static class HyperXKeyboardLighting
{
    /// <summary>Each LED named in <paramref name="layout"/>, at its own index (<see cref="KeyboardLedNames.FromNames"/>).</summary>
    internal static LightInfo[] Named(IReadOnlyList<string> layout) => [.. KeyboardLedNames.FromNames(layout, i => i)];
}
