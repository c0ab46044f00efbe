using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The light lists the single-colour and per-key families after the Sinowealth controllers
/// share. The Sinowealth family itself is not written (README): only these helpers are.
/// </summary>
internal static class SinowealthLighting
{
    /// <summary>The whole device as one light: zone 1 at address 0.</summary>
    internal static IReadOnlyList<LightInfo> OneLight()
        => [new LightInfo(0, LightKind.Zone, 0, LightKeySource.None) { Zone = 1 }];

    /// <summary>
    /// The lamp at <paramref name="place"/> named by its OpenRGB LED name: a key with its usage
    /// where the name is a key, else an other light carrying the name's label.
    /// </summary>
    internal static LightInfo Named(int place, string name)
        => OpenRgbKeys.TryGet(name, out ushort usage, out LightLabel label, out int number) && usage != 0
            ? new LightInfo(place, LightKind.Key, usage, LightKeySource.Generated)
            : new LightInfo(place, LightKind.Other, 0, LightKeySource.None) { Label = label, LabelNumber = number };
}
