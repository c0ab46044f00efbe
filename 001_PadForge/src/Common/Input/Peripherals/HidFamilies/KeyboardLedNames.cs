using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>What the families that light by LED address share.</summary>
internal static class KeyboardLedNames
{
    /// <summary>
    /// A family's models, built once per key (a product name, with its product id where one name
    /// covers several) and shared by every collection that matches it.
    /// </summary>
    internal sealed class ModelCache
    {
        private readonly ConcurrentDictionary<string, HidLightingModel> _models = new(StringComparer.Ordinal);

        /// <summary>The model under <paramref name="key"/>, made the first time it is asked for.</summary>
        public HidLightingModel Get(string key, Func<HidLightingModel> make) => _models.GetOrAdd(key, _ => make());
    }

    /// <summary>
    /// A table indexed by light address. Addresses outside 0..size-1 are dropped, a later
    /// duplicate address overwrites an earlier one, and unpainted slots stay 0 (black).
    /// </summary>
    internal static int[] ByAddress(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors, int size)
    {
        var map = new int[size];
        int count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
        for (int i = 0; i < count; i++)
        {
            int address = lights[i].Address;
            if ((uint)address < (uint)size) map[address] = colors[i] & 0xFFFFFF;
        }
        return map;
    }

    /// <summary>
    /// A family's lights from its table of OpenRGB LED names: LED <c>i</c> sits at
    /// <paramref name="addressOf"/>(i) and is named by <see cref="SinowealthLighting.Named"/>. With
    /// <paramref name="count"/> past the table's end, the LEDs beyond it are keys without a name.
    /// </summary>
    internal static List<LightInfo> FromNames(IReadOnlyList<string> names, Func<int, int> addressOf, int count = -1)
    {
        if (count < 0) count = names.Count;
        var lights = new List<LightInfo>(count);
        for (int i = 0; i < count; i++)
            lights.Add(i < names.Count
                ? SinowealthLighting.Named(addressOf(i), names[i])
                : new LightInfo(addressOf(i), LightKind.Key, 0, LightKeySource.None));
        return lights;
    }

    /// <summary>
    /// A family's lights from an OpenRGB keyboard layout, each key at the address its value gives
    /// (a value written twice is lit once); none when the layout is not found.
    /// </summary>
    internal static List<LightInfo> FromLayout(KeyboardLayoutManager? layout)
    {
        var lights = new List<LightInfo>();
        var seen = new HashSet<int>();
        foreach (var light in layout?.Lights(static (_, led) => (int)led.Value) ?? [])
            if (seen.Add(light.Address)) lights.Add(light);
        return lights;
    }
}
