// A first-commit member of PluginDeviceLighting.Devices.cs, kept out of the build (PadForge.csproj):
// the devices outside the plugin list wait for GHelperMice, GHelperDock, GHelperHeadsets,
// LibratbagMice and TuxedoLights, whose rows no file gives.
using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

internal sealed partial class PluginDeviceLighting
{
    private static IEnumerable<PluginDevice> OtherProjectDevices() =>
        GHelperMice().Concat(GHelperDock()).Concat(GHelperHeadsets())
            .Concat(LibratbagMice()).Concat(TuxedoLights());

}
