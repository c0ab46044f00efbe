using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The light maps the seats are mirroring, addressed by the seat that carries them.
/// </summary>
internal static class PeripheralLightMaps
{
    /// <summary>
    /// Raised when a map is added, replaced by a different instance, or removed. Republishing the
    /// same instance, or ResetForTest, raises nothing.
    /// </summary>
    public static event System.Action Changed;

    private static readonly ConcurrentDictionary<OutputPath, LightMap> s_maps = new ConcurrentDictionary<OutputPath, LightMap>();

    /// <summary>The mirrored map for a key projection, or null.</summary>
    public static LightMap For(OutputPath path)
        => s_maps.TryGetValue(path, out var map) ? map : null;

    /// <summary>Every mirrored map.</summary>
    public static IEnumerable<LightMap> All => s_maps.Values;

    /// <summary>
    /// The first seat, in the given order, whose map is per-light; null when there is none.
    /// </summary>
    public static LightMap FirstPerLight(IEnumerable<OutputPath> paths, out OutputPath found)
    {
        // Stays default when paths is null or no seat is per-light.
        found = default;
        if (paths is null) return null;
        foreach (var p in paths)
        {
            var map = For(p);
            if (map is not null && map.PerLight) { found = p; return map; }
        }
        return null;
    }

    /// <summary>
    /// The per-light map for a device row. When the first per-light seat is the LED SDK keyboard seat,
    /// a per-light keyboard map from the row's RGB HID++ units takes its place, preferring a
    /// keyboard-kind unit.
    /// </summary>
    public static LightMap ForRow(DeviceLinks links, out OutputPath found)
    {
        // Null links give null here, so links.HidppUnits below is only read when links exists.
        var light = FirstPerLight(links?.Lighting, out found);
        if (light is null || found.Family != OutputFamily.LedSdkType || found.Key != "keyboard")
            return light;

        // Of the row's HID++ units with RGB, a keyboard-kind unit is preferred.
        HidppUnit hidpp = null;
        // The first keyboard-kind RGB unit in iteration order wins; if there is none, the first
        // RGB unit wins.
        foreach (var key in links.HidppUnits)
            foreach (var unit in PeripheralOutputs.Hidpp.Units)
                if (unit.Key == key && unit.HasRgb && (hidpp is null || (unit.IsKeyboardKind && !hidpp.IsKeyboardKind)))
                    hidpp = unit;

        var overlay = LogiLedKeys.KeyboardOf(hidpp);
        // found keeps the LED SDK seat even when the overlay is returned.
        return overlay is not null && overlay.PerLight ? overlay : light;
    }

    public static void Publish(OutputPath path, LightMap map)
    {
        // Publishing null means the seat has no map, which is a removal.
        if (map is null) { Remove(path); return; }

        // Raise only on an actual change.
        bool changed = true;
        // On an add the update delegate never runs, so changed stays true. Under contention the
        // delegate can run more than once, and the last run decides.
        s_maps.AddOrUpdate(path, map, (_, old) => { changed = !ReferenceEquals(old, map); return map; });
        if (changed) Raise();
    }

    public static void Remove(OutputPath path)
    {
        // Raises only when a map was actually removed.
        if (s_maps.TryRemove(path, out _)) Raise();
    }

    // A failing subscriber must not take the writer that published down with it.
    private static void Raise() { try { Changed?.Invoke(); } catch { } }

    /// <summary>Resets the registry between tests, firing no event.</summary>
    internal static void ResetForTest() => s_maps.Clear();

    /// <summary>
    /// The first seat, in the given order, whose map has at least one strip; null when there is none.
    /// </summary>
    public static LightMap WithStrips(IEnumerable<OutputPath> paths)
    {
        if (paths is null) return null;
        foreach (var p in paths)
        {
            var map = For(p);
            if (map is not null && map.Strips.Count > 0) return map;
        }
        return null;
    }
}
