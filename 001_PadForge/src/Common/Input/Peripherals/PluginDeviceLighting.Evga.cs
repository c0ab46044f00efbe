// First-commit rows of PluginDeviceLighting.cs, kept out of the build (PadForge.csproj): the EVGA
// X15 and X17 mice wait for EvgaPicture, their colour reports, which no file gives.
using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

internal sealed partial class PluginDeviceLighting
{
    private static IEnumerable<PluginDevice> Evga()
    {
        foreach (var (name, pid, plugin) in new[]
        {
            ("EVGA X15 Mouse", (ushort)0x2415, "EVGA/X-15_Mouse.js"),
            ("EVGA X17 Mouse", (ushort)0x240D, "EVGA/X-17_Mouse.js"),
        })
            yield return new PluginDevice
            {
                Name = name, VendorId = 0x3842, ProductId = pid, Plugin = plugin,
                Interface = 1, UsagePage = 8, Usage = 75, FeatureLength = 40,
                Lights = [Zone(0, 1), Zone(1, 2), Wheel(2), Logo(3)],
                Slots = 4,
                Picture = EvgaPicture,
            };
    }
}
