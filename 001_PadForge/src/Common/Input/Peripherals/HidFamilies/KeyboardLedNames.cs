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
}
