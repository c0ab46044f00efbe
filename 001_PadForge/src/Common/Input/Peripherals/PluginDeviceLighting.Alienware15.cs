// A first-commit row of PluginDeviceLighting.StepsAlienwareAsus.cs (AlienwareDevices), kept out of the build
// (PadForge.csproj): the Alienware 15 R3 waits for Alienware15Picture, its colour reports, which no
// file gives.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PadForge.Common.Input.Peripherals
{
    internal sealed partial class PluginDeviceLighting : IHidLightingFamily
    {
        private static IEnumerable<PluginDevice> Alienware15()
        {
            // Slots must equal the thirteen lights listed.
            yield return new PluginDevice
            {
                Name = "Alienware 15 R3",
                VendorId = 6268,
                ProductId = 1328,
                Plugin = "Alienware/Alienware_15_R3_Laptop.js",
                Interface = 0,
                OutputLength = 12,
                Lights = new LightInfo[]
                {
                    Zone(0, 4), Zone(1, 3), Zone(2, 2), Zone(3, 1),
                    Logo(4), Logo(5), Edge(6), Status(7), Edge(8),
                    Edge(9), Edge(10), Edge(11), Edge(12),
                },
                Slots = 13,
                Programs = new[] { VendorPrograms.AlienwareCommandCenter },
                Picture = Alienware15Picture,
            };
        }
    }
}
