// First-commit rows of PluginDeviceLighting.CorsairHyperxMountain.cs (HyperxPlugins), kept out of the build
// (PadForge.csproj): the HyperX Pulsefire Haste Wireless waits for HasteStart and HastePicture, its
// start and colour reports, which no file gives.
using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

internal sealed partial class PluginDeviceLighting
{
    private static IEnumerable<PluginDevice> Haste()
    {
        // Both product ids share one plugin and one set of reports.
        foreach (ushort productId in new ushort[] { 1166, 654 })
        {
            // This device uses feature reports, not output reports. ToArray gives each entry its
            // own Start array instead of a lazy sequence.
            yield return new PluginDevice
            {
                Name = "HyperX Pulsefire Haste Wireless",
                VendorId = 1008,
                ProductId = productId,
                Plugin = "HyperX/HyperX_PusleFire_Haste_Wireless_Mouse.js",
                Interface = 3,
                FeatureLength = 65,
                Lights = new[] { Wheel(0) },
                Slots = 1,
                Programs = new VendorProgram[] { VendorPrograms.Ngenuity },
                Start = HasteStart().ToArray(),
                Picture = HastePicture
            };
        }
    }
}
