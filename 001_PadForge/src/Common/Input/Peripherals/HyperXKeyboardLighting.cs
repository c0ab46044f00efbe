using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Of the HyperX keyboard family (declared nowhere; README, Peripheral lighting) only the helper the
/// present families call: a key table of OpenRGB LED names as lights.
/// </summary>
internal static class HyperXKeyboardLighting
{
    /// <summary>Each LED named in <paramref name="layout"/>, at its own index (<see cref="SinowealthLighting.Named"/>).</summary>
    internal static LightInfo[] Named(IReadOnlyList<string> layout)
    {
        var lights = new LightInfo[layout.Count];
        for (int i = 0; i < lights.Length; i++)
            lights[i] = SinowealthLighting.Named(i, layout[i]);
        return lights;
    }
}
