using PadForge.Common.Input.Peripherals;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>
/// One line of the pad page's lighting status: a lit device of the slot, a light it reaches (empty
/// for the device itself), the route and state of that light as a Pad_Lighting_Route string names
/// it, and the OpenRGB server port tried where OpenRGB carries it.
/// </summary>
public sealed record LightingRouteRow(string Device, string Light, string Route, string Detail = "")
{
    /// <summary>
    /// The slot's lit devices (rows the feed placed on the slot that want a colour), each with a line
    /// for every light its links give it, a line while the OpenRGB program runs and its server does
    /// not answer, and a line saying it cannot be lit when nothing is linked to it.
    /// </summary>
    internal static List<LightingRouteRow> Of(int slot, DirectSnapshot units, Func<Guid, string> nameOf)
    {
        var rows = new List<LightingRouteRow>();
        var s = Strings.Instance;
        var onSlot = PeripheralOutputs.DevicesOnSlot(slot);
        bool openRgbSilent = units.Unanswered.Contains(OutputFamily.OpenRgbDevice);
        string port = s.Dashboard_Port + " " + PeripheralOutputs.OpenRgbPortTried;
        foreach (var device in onSlot.Where(PeripheralOutputs.IsLit).OrderBy(d => d))
        {
            string name = nameOf(device);
            var links = PeripheralOutputs.Links.For(device);
            var paths = links?.Lighting ?? [];
            foreach (var path in paths)
            {
                var unit = units.Find(path);
                string route = RouteOf(device, links!, path, unit, paths.Length == 1, onSlot, openRgbSilent);
                bool viaOpenRgb = path.Family == OutputFamily.OpenRgbDevice;
                rows.Add(new(name, unit?.Name ?? path.Key, route, viaOpenRgb ? port : ""));
            }
            if (openRgbSilent) rows.Add(new(name, "", s.Pad_Lighting_RouteOpenRgbServerNoAnswer, port));
            if (paths.Length == 0) rows.Add(new(name, "", s.Pad_Lighting_RouteCannotLight));
        }
        return rows;
    }

    /// <summary>How a light reaches the device's colour now, the first that holds of: what stops it, who else lights it, then its route.</summary>
    private static string RouteOf(Guid device, DeviceLinks links, OutputPath path, DirectUnit? unit, bool only, ISet<Guid> onSlot, bool openRgbSilent)
    {
        var s = Strings.Instance;
        bool openRgb = path.Family == OutputFamily.OpenRgbDevice;
        bool waiting = PeripheralOutputs.StateOf(path.Family) == BackendState.Waiting;
        if (openRgb && openRgbSilent) return s.Pad_Lighting_RouteOpenRgbServerNoAnswer;
        if (unit == null && !path.Shared) return s.Pad_Lighting_RouteWaiting;
        if (unit is { Asleep: true }) return s.Pad_Lighting_RouteAsleep;
        if (unit is { Refused: true }) return s.Pad_Lighting_RouteRefused;
        if (unit is { WindowsHolds: true }) return s.Pad_Lighting_RouteWindowsHolds;
        if (unit is { HeldByProgram: true }) return s.Pad_Lighting_RouteHeldByProgram;
        if (unit is { NoDirectMode: true }) return s.Pad_Lighting_RouteCannotLight;
        if (PeripheralOutputs.RefusalOf(path.Family) is { } refusal && (refusal.Keys == null || refusal.Keys.Contains(path.Key)))
            return refusal.SettingOff && path.Family == OutputFamily.IcueDevice ? s.Pad_Lighting_RouteIcueSdkOff : s.Pad_Lighting_RouteProgramRefused;
        if (!openRgb && PeripheralOutputs.TakenByOpenRgb(path)) return s.Pad_Lighting_RouteLeftToOpenRgb;
        if (unit != null && unit.Programs.Any(PeripheralOutputs.Presence.Programs.Runs))
            return s.Pad_Lighting_RouteLeftToProgram;
        // The first lit row linked to the light claims it (PeripheralOutputs.TryResolveColor).
        var lit = PeripheralOutputs.Links.ByPath.GetValueOrDefault(path, []).Where(PeripheralOutputs.IsLit).ToList();
        if (lit.Count > 0 && lit[0] != device)
            return onSlot.Contains(lit[0])
                ? only ? s.Pad_Lighting_RouteOtherRowOnly : s.Pad_Lighting_RouteOtherRow
                : only ? s.Pad_Lighting_RouteOtherControllerOnly : s.Pad_Lighting_RouteOtherController;
        if (openRgb) return only ? s.Pad_Lighting_RouteThroughOpenRgbOnly : s.Pad_Lighting_RouteThroughOpenRgb;
        if (path.Shared)
        {
            // A vendor category: a vendor row stands for it, or the row reaches it through the vendor's program.
            if (links.CatchAll) return waiting ? s.Pad_Lighting_RouteVendorRowWaiting : lit.Count > 1 ? s.Pad_Lighting_RouteSharedVendorRow : s.Pad_Lighting_RouteVendorRow;
            return waiting ? s.Pad_Lighting_RouteWaiting : links.DirectWhenClosed ? s.Pad_Lighting_RouteThroughOrDirect
                : lit.Count > 1 ? s.Pad_Lighting_RouteShared : s.Pad_Lighting_RouteThrough;
        }
        if (waiting) return s.Pad_Lighting_RouteWaiting;
        if (unit!.WindowsLit || links.WindowsLightsLampArray)
            return unit.BuiltInKeyboard ? s.Pad_Lighting_RouteWindowsLightingBuiltIn : s.Pad_Lighting_RouteWindowsLighting;
        return Math.Min(links.MaxClaimLevel, unit.MaxClaimLevel) switch
        {
            >= 2 => s.Pad_Lighting_RouteDirectPower,
            1 => s.Pad_Lighting_RouteDirectHostMode,
            _ => unit.LiveThroughLampArray ? s.Pad_Lighting_RouteDirectChangingThroughLampArray
                : unit.LitBesideWindows ? s.Pad_Lighting_RouteDirectBesideWindows
                : unit.ReplacesStoredEffects ? s.Pad_Lighting_RouteDirectStoredEffects
                : unit.StoresPictures ? s.Pad_Lighting_RouteDirectStored
                : unit.SteadyColorsOnly ? s.Pad_Lighting_RouteDirectSteadyOnly
                : s.Pad_Lighting_RouteDirect,
        };
    }
}
