using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// One settable light on a device. It holds the light's address, kind and usage, and where its key-letter came from.
/// It can also hold where the light sits and what it is labelled.
/// </summary>
internal record struct LightInfo(int Address, LightKind Kind, ushort Usage = 0, LightKeySource KeySource = LightKeySource.None)
{
    /// <summary>Left edge.</summary>
    public float X { get; set; }

    /// <summary>Top edge.</summary>
    public float Y { get; set; }

    /// <summary>Width.</summary>
    public float Width { get; set; }

    /// <summary>Height.</summary>
    public float Height { get; set; }

    /// <summary>True when this entry has a real position.</summary>
    public bool HasPosition { get; set; }

    /// <summary>The zone number for a Zone light.</summary>
    public int Zone { get; set; }

    /// <summary>What this one is named for on its own, where it has a name.</summary>
    public LightLabel Label { get; set; }

    /// <summary>The number on an ordinal label, where there is one.</summary>
    public int LabelNumber { get; set; }

    /// <summary>
    /// Its UI page. It is derived from the kind and not stored. Null is the keyboard page.
    /// </summary>
    public string Group => Kind switch
    {
        LightKind.Key => null,
        LightKind.Zone => LightGroups.Zone(Zone),
        LightKind.Edge => LightGroups.Edge,
        LightKind.Logo => LightGroups.Logo,
        LightKind.Status => LightGroups.Status,
        _ => LightGroups.Other,
    };
}

/// <summary>
/// A lighting run the device reported. It holds the run's number, the most LEDs the run can hold, and its LED count.
/// </summary>
internal readonly record struct LightStrip(int Number, int MaxLeds, int Leds);

/// <summary>
/// A run's length as a spec string, zones comma-separated. Zones are numbers and not positions in a list.
/// A zone that has no length is written as a zero, so every later zone keeps its place.
/// Trailing zeros are dropped: they carry no information, and they would make two spellings of the same layout compare unequal.
/// </summary>
internal static class StripCounts
{
    /// <summary>No readings at all.</summary>
    public static readonly IReadOnlyList<int> None = Array.Empty<int>();

    /// <summary>
    /// Reads a spec string. Nothing entered means nothing here. Something entered reads as it was written,
    /// with zeros standing for zones that were not given a length.
    /// </summary>
    public static IReadOnlyList<int> Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return None;

        // Empty parts are kept, so in "1,,3" zone 3 stays third.
        string[] parts = text.Split(',');
        var counts = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++)
            counts[i] = int.TryParse(
                parts[i].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int value)
                ? value
                : 0;

        // "0,0" and "4,0" become None and [4], so each layout has one spelling.
        return Trimmed(counts);
    }

    /// <summary>The spec string. A zero stands for any zone that has no length.</summary>
    public static string Format(IReadOnlyList<int> counts)
    {
        // Trimming also clamps negatives through At, so [2,-1,0] formats as "2".
        var trimmed = Trimmed(counts);
        return trimmed.Count == 0
            ? string.Empty
            : string.Join(",", trimmed.Select(c => c.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>A zone's length. A zone that is not in the list reads as zero, and so does a negative length.</summary>
    public static int At(IReadOnlyList<int> counts, int number) =>
        counts is null || number < 1 || number > counts.Count ? 0 : Math.Max(0, counts[number - 1]);

    /// <summary>
    /// The same layout with one zone's length changed. The list grows to reach that zone.
    /// Zones that were not given a length remain zero.
    /// </summary>
    public static IReadOnlyList<int> With(IReadOnlyList<int> counts, int number, int count)
    {
        // A zone number below one changes nothing, but the result is still trimmed.
        if (number < 1)
            return Trimmed(counts);

        // The list covers both the old zones and the target. With [3], zone 3 and count 5, the
        // result is [3,0,5].
        var next = new int[Math.Max(counts?.Count ?? 0, number)];
        for (int i = 0; i < next.Length; i++)
            next[i] = At(counts, i + 1);
        // A negative length is stored as zero.
        next[number - 1] = Math.Max(0, count);
        return Trimmed(next);
    }

    /// <summary>Whether two layouts agree on every run, however each was spelled.</summary>
    public static bool Same(IReadOnlyList<int> a, IReadOnlyList<int> b)
    {
        // Comparing through At makes [2] equal [2,0], null equal empty, and a negative length
        // equal zero.
        int count = Math.Max(a?.Count ?? 0, b?.Count ?? 0);
        for (int i = 1; i <= count; i++)
            if (At(a, i) != At(b, i))
                return false;

        return true;
    }

    private static IReadOnlyList<int> Trimmed(IReadOnlyList<int> counts)
    {
        int length = counts?.Count ?? 0;
        // At clamps negatives, so trailing negative lengths are dropped as well.
        while (length > 0 && At(counts, length) == 0)
            length--;
        if (length == 0)
            return None;

        // The result is always a new array, so changing it never touches the caller's list.
        var next = new int[length];
        for (int i = 0; i < length; i++)
            next[i] = At(counts, i + 1);
        return next;
    }
}

/// <summary>
/// The names of the lighting pages. Keys are one page. Zones, edges, the logo, status lights and all other lights have their own pages.
/// Null is the keyboard page.
/// </summary>
internal static class LightGroups
{
    /// <summary>The fixed page names.</summary>
    public const string Edge = "edge", Logo = "logo", Status = "status", Other = "other";

    /// <summary>The prefix of the lighting-zone pages. The zone number follows with no separator.</summary>
    public const string ZonePrefix = "zone";

    /// <summary>The page for a numbered lighting zone.</summary>
    public static string Zone(int number) => ZonePrefix + Math.Max(1, number).ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// True for the fixed page names, and for a zone page whose number does not start with zero.
    /// False for null or empty.
    /// </summary>
    public static bool IsValid(string group)
    {
        if (string.IsNullOrEmpty(group))
            return false;

        bool keyboard = group is Edge or Logo or Status or Other;
        if (keyboard)
            return true;

        // "zone" on its own belongs to nothing.
        if (!group.StartsWith(ZonePrefix, StringComparison.Ordinal) || group.Length == ZonePrefix.Length)
            return false;
        for (int i = ZonePrefix.Length; i < group.Length; i++)
            if (group[i] < '0' || group[i] > '9')
                return false;
        // A leading zero is rejected because Zone never writes one. "zone01" would otherwise stand
        // for the same zone as "zone1", and "zone0" would name a zone Zone never makes.
        return group[ZonePrefix.Length] != '0';
    }
}

/// <summary>
/// The usage-to-address map for whatever lights a connected controller exposes.
/// </summary>
internal sealed class LightMap
{
    /// <summary>Every light this map knows.</summary>
    public IReadOnlyList<LightInfo> Lights { get; }

    /// <summary>One entry per lighting run the device reported.</summary>
    public IReadOnlyList<LightStrip> Strips { get; init; } = Array.Empty<LightStrip>();

    /// <summary>Where the map was read from.</summary>
    public string Source { get; }

    /// <summary>The product string, where one was read.</summary>
    public string Product { get; init; }

    /// <summary>
    /// True when every entry carries a position. If one entry has no position, the whole map counts as unpositioned.
    /// </summary>
    public bool Positioned { get; }

    /// <summary>Distinct usages among the key lights.</summary>
    public int KeyCount { get; }

    /// <summary>Key lights reported with no usage.</summary>
    public int UnnamedKeyCount { get; }

    /// <summary>Whether these lights are told apart by key at all.</summary>
    public bool HasKeys => KeyCount > 0 || UnnamedKeyCount > 0;

    /// <summary>The highest zone number among the zone lights. Zero when there are none.</summary>
    public int ZoneCount { get; }

    /// <summary>Edge lights this map holds.</summary>
    public int EdgeCount { get; }

    /// <summary>
    /// A light's one-based number among the edge lights. Zero when the light is not an edge light or when there are fewer than two edge lights.
    /// </summary>
    public int EdgeNumberOf(int index) =>
        _edgeNumbers is null || (uint)index >= (uint)_edgeNumbers.Length ? 0 : _edgeNumbers[index];

    /// <summary>
    /// Null unless there are at least two edge lights. When set, it has one slot per light.
    /// </summary>
    private readonly int[] _edgeNumbers;

    /// <summary>
    /// Every usage the key lights were assigned. A usage reported more than once keeps every index, through <see cref="IndexesOf"/>.
    /// </summary>
    public IEnumerable<ushort> Usages => _byUsage.Keys;

    /// <summary>True when the map holds more than one light.</summary>
    public bool PerLight => Lights.Count > 1;

    private readonly Dictionary<ushort, int[]> _byUsage = new();

    /// <summary>Builds the map from what was read off the device.</summary>
    public LightMap(IReadOnlyList<LightInfo> lights, string source)
    {
        Lights = lights ?? Array.Empty<LightInfo>();
        Source = source ?? string.Empty;

        // True until one light lacks one; an empty list has nothing to lack.
        bool positioned = Lights.Count > 0;

        var byUsage = new Dictionary<ushort, List<int>>();
        for (int i = 0; i < Lights.Count; i++)
        {
            var light = Lights[i];
            // One light without a position makes the whole map unpositioned.
            if (!light.HasPosition)
                positioned = false;
            // This is the highest zone number and not the number of distinct zones: zones 1 and 3
            // give 3.
            if (light.Kind == LightKind.Zone)
                ZoneCount = Math.Max(ZoneCount, light.Zone);
            if (light.Kind == LightKind.Edge)
                EdgeCount++;

            // Only key lights are indexed by usage, and other kinds are skipped even when they
            // carry a usage.
            if (light.Kind != LightKind.Key)
                continue;

            // Usage zero is counted apart and never indexed, so IndexesOf(0) is always empty.
            if (light.Usage == 0)
            {
                UnnamedKeyCount++;
                continue;
            }
            if (!byUsage.TryGetValue(light.Usage, out var indices))
                byUsage[light.Usage] = indices = new List<int>(1);
            // Indexes are added in list order, so a usage reported twice keeps both in the order
            // they appear.
            indices.Add(i);
        }

        // The lists are turned into arrays only after the scan, once every index has been
        // gathered.
        foreach (var entry in byUsage)
            _byUsage[entry.Key] = entry.Value.ToArray();
        KeyCount = _byUsage.Count;
        Positioned = positioned;

        // With only one edge light nothing needs numbering, so the array stays null and
        // EdgeNumberOf returns zero.
        if (EdgeCount > 1)
        {
            _edgeNumbers = new int[Lights.Count];
            int number = 0;
            for (int i = 0; i < Lights.Count; i++)
                if (Lights[i].Kind == LightKind.Edge)
                    _edgeNumbers[i] = ++number;
        }
    }

    /// <summary>The indexes of the lights for a usage, or an empty list. Never null.</summary>
    public IReadOnlyList<int> IndexesOf(ushort usage) =>
        _byUsage.TryGetValue(usage, out var indices) ? indices : Array.Empty<int>();

    /// <summary>A map that knows nothing.</summary>
    public static readonly LightMap Empty = new(Array.Empty<LightInfo>(), "none");
}
