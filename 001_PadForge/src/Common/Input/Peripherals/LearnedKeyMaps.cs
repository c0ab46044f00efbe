using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// User-learned keyboard lighting maps, per device:
/// product name (case-insensitive) → native address → HID usage.
///
/// Thread-safe. Changed fires on every real mutation; Version exposes a monotonic
/// counter for cache coherence.
/// </summary>
internal static class LearnedKeyMaps
{
    private static readonly object s_lock = new();

    private static Dictionary<string, Dictionary<int, ushort>> s_maps =
        new(StringComparer.OrdinalIgnoreCase);

    private static readonly IReadOnlyDictionary<int, ushort> Empty =
        new Dictionary<int, ushort>();

    /// <summary>Fires after a mutation (Set/Replace/LoadRegistry).</summary>
    public static event EventHandler Changed;

    /// <summary>Monotonic mutation counter.</summary>
    public static int Version => Volatile.Read(ref s_version);
    private static int s_version;

    /// <summary>Learned address→usage map for one product. Snapshot copy —
    /// safe to enumerate. Unknown products get a shared empty map; callers treat
    /// it as read-only.</summary>
    public static IReadOnlyDictionary<int, ushort> For(string product)
    {
        if (string.IsNullOrEmpty(product))
            return Empty;
        lock (s_lock)
        {
            if (!s_maps.TryGetValue(product, out var names))
                return Empty;
            // Copied so the caller can enumerate it while other threads mutate.
            return new Dictionary<int, ushort>(names);
        }
    }

    /// <summary>
    /// Apply learned names over a map's indicator lights: a light whose address
    /// is learned for this map's product takes the learned usage, stamped
    /// KeySource = Learned. Returns the same map when nothing changes.
    /// </summary>
    public static LightMap Apply(LightMap map)
    {
        if (map == null || string.IsNullOrEmpty(map.Product))
            return map;
        var names = For(map.Product);
        if (names.Count == 0)
            return map;
        var lights = new LightInfo[map.Lights.Count];
        bool any = false;
        for (int i = 0; i < lights.Length; i++)
        {
            var l = map.Lights[i];
            if (l.Kind == LightKind.Indicator
                && names.TryGetValue(l.Address, out var usage)
                && (l.Usage != usage || l.KeySource != LightKeySource.Learned))
            {
                l.Usage = usage;
                l.KeySource = LightKeySource.Learned;
                lights[i] = l;
                any = true;
            }
            else
                lights[i] = l;
        }

        if (!any)
            return map;

        return new LightMap(lights, map.Source)
        {
            Product = map.Product,
            Strips = map.Strips,
        };
    }

    /// <summary>Record (or clear) one address→usage name for a product.
    /// Usage 0 clears the address. Address must be the native address.
    ///
    /// moveFromOthers: the usage is first removed from every other address of
    /// the product, so it ends up named on the given address only.</summary>
    public static void Set(string product, int address, ushort usage, bool moveFromOthers = false)
    {
        if (string.IsNullOrEmpty(product) || address < 0)
            return;
        lock (s_lock)
        {
            // Deep copy: the inner dictionaries are edited below and must not be ones already
            // published.
            var map = Copy();
            if (!map.TryGetValue(product, out var names))
                map[product] = names = new Dictionary<int, ushort>();
            if (usage == 0)
                names.Remove(address);
            else
            {
                if (moveFromOthers)
                    foreach (var k in names.Where(p => p.Value == usage && p.Key != address)
                                           .Select(p => p.Key).ToList())
                        names.Remove(k);
                names[address] = usage;
            }
            // A product with no names left is dropped, so For returns Empty and SaveRegistry
            // leaves it out.
            if (names.Count == 0)
                map.Remove(product);
            // Publish a whole new outer map rather than editing the live one, so a published
            // dictionary is never mutated after the swap.
            s_maps = map;
            Interlocked.Increment(ref s_version);
        }
        // Raised after the lock is released, so slow handlers don't hold up other threads and may
        // call back into this class.
        Raise();
    }

    /// <summary>Replace one product's whole learned map (null or empty = clear).
    /// Non-null input REPLACES rather than merges.</summary>
    public static void Replace(string product, IReadOnlyDictionary<int, ushort> names)
    {
        if (string.IsNullOrEmpty(product))
            return;
        lock (s_lock)
        {
            var map = Copy();
            // Same rules as Set and Parse: negative addresses and usage 0 are dropped, and the
            // caller's dictionary is copied rather than kept.
            var clean = names?.Where(p => p.Key >= 0 && p.Value != 0)
                .ToDictionary(p => p.Key, p => p.Value) ?? new Dictionary<int, ushort>();
            if (clean.Count == 0)
                map.Remove(product);
            else
                map[product] = clean;
            s_maps = map;
            Interlocked.Increment(ref s_version);
        }
        Raise();
    }

    /// <summary>Every product's learned map as ordered serialisable entries.</summary>
    public static IReadOnlyList<(string Name, string Data)> SaveRegistry()
    {
        lock (s_lock)
        {
            return s_maps.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
                .Select(p => (p.Key, Format(p.Value))).ToList();
        }
    }

    /// <summary>Restore every product's learned map from a previous save,
    /// REPLACING all (null = clear all). Unparseable tokens are ignored.</summary>
    public static void LoadRegistry(IEnumerable<(string Name, string Data)> saved)
    {
        var next = new Dictionary<string, Dictionary<int, ushort>>(StringComparer.OrdinalIgnoreCase);
        if (saved != null)
            foreach ((string name, string data) in saved)
            {
                if (string.IsNullOrWhiteSpace(name)) continue;
                // Parsed outside the lock. Names are trimmed and compared case-insensitively, so a
                // later duplicate name wins, and a product with no valid tokens is dropped.
                var parsed = Parse(data);
                if (parsed.Count > 0)
                    next[name.Trim()] = parsed;
            }
        lock (s_lock)
        {
            s_maps = next;
            Interlocked.Increment(ref s_version);
        }
        Raise();
    }

    // --- Serialisation: a product's map is a comma-separated list of
    //     "address=usage" tokens (decimal address, 2-digit hex usage),
    //     e.g. "58=10,97=12". ---

    public static string Format(IReadOnlyDictionary<int, ushort> names)
        => string.Join(",", (names ?? Empty).OrderBy(p => p.Key)
            .Select(p => p.Key.ToString(CultureInfo.InvariantCulture) + "="
                         + p.Value.ToString("X2", CultureInfo.InvariantCulture)));

    public static Dictionary<int, ushort> Parse(string text)
    {
        var map = new Dictionary<int, ushort>();
        if (string.IsNullOrWhiteSpace(text))
            return map;
        foreach (string token in text.Split(','))
        {
            string t = token.Trim();
            int eq = t.IndexOf('=');
            // eq > 0 rejects an empty address; NumberStyles.None rejects signs and spaces, so no
            // negative address gets in. Usage is bare hex without a "0x" prefix; a value above
            // 0xFFFF fails and the token is skipped. A repeated address keeps its last value.
            if (eq > 0
                && int.TryParse(t.AsSpan(0, eq), NumberStyles.None, CultureInfo.InvariantCulture, out int address)
                && ushort.TryParse(t.AsSpan(eq + 1), NumberStyles.AllowHexSpecifier,
                       CultureInfo.InvariantCulture, out ushort usage)
                && usage != 0)
                map[address] = usage;
        }
        return map;
    }

    private static Dictionary<string, Dictionary<int, ushort>> Copy()
        => s_maps.ToDictionary(p => p.Key, p => new Dictionary<int, ushort>(p.Value),
            StringComparer.OrdinalIgnoreCase);

    private static void Raise()
    {
        try { Changed?.Invoke(null, EventArgs.Empty); }
        catch { /* a handler must never break the mutation */ }
    }

    /// <summary>Test hook: drop everything back to pristine.</summary>
    internal static void ResetForTest()
    {
        // Unlike the other mutators, this raises no Changed.
        lock (s_lock)
        {
            s_maps = new Dictionary<string, Dictionary<int, ushort>>(StringComparer.OrdinalIgnoreCase);
            Interlocked.Increment(ref s_version);
        }
    }
}
