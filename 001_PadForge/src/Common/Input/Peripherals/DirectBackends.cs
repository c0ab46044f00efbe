using System;
using System.Collections.Generic;
using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

/// <summary>The direct lighting backends, in a fixed order.</summary>
internal static class DirectBackends
{
    internal static IReadOnlyList<IDirectUnitBackend> Create()
    {
        var backends = new List<IDirectUnitBackend>();
        // The list keeps this order, and a backend that fails to construct is dropped without
        // reordering the rest.
        Add(backends, OutputFamily.LampArrayUnit, () => new LampArrayBackend());
        Add(backends, OutputFamily.SteelSeriesUnit, () => new SteelSeriesDirectBackend());
        Add(backends, OutputFamily.HidLightingUnit, () => new HidLightingBackend());
        Add(backends, OutputFamily.OpenRgbDevice, () => new OpenRgbBackend());
        // Add(backends, OutputFamily.AuraSdkType, () => new AuraSdkBackend()); (not built yet; README, peripherals)
        Add(backends, OutputFamily.MysticLightType, () => new MysticLightBackend());
        // Add(backends, OutputFamily.IcueDevice, () => new IcueBackend()); (not built yet; README, peripherals)
        // Add(backends, OutputFamily.WootingRgbSdk, () => new WootingRgbSdkBackend()); (not built yet; README, peripherals)
        Add(backends, OutputFamily.RazerUnit, () => new RazerDirectBackend());
        Add(backends, OutputFamily.TouchSenseUnit, () => new TouchSenseBackend());
        return backends;
    }

    // A backend that cannot be made is logged and left out.
    internal static void Add(List<IDirectUnitBackend> backends, OutputFamily family, Func<IDirectUnitBackend> make)
    {
        IDirectUnitBackend? backend = null;
        // A throwing constructor is caught so the later backends are still made. Only the
        // exception's type name is logged, and a null from make is dropped with no log line.
        try { backend = make(); }
        catch (Exception ex) { SdlDiagLog.WriteLine($"PERIPHERAL {family} backend not made: {ex.GetType().Name}"); }
        if (backend != null) backends.Add(backend);
    }
}
