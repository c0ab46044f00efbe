/*
 * Builds an immutable lookup from DeviceLinks rows in three forms: by device, by output path to
 * the devices using it, and as the set of paths taken by OpenRGB. Rows are indexed once in the
 * constructor. For and ContainerOf are plain lookups that return null or Guid.Empty on a miss.
 * SameAs decides whether another table differs in anything a row carries.
 */
using System;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

internal sealed class LinkTable
{
    /// <summary>
    /// This is a shared empty set, so tables with no OpenRGB-taken paths allocate nothing.
    /// </summary>
    private static readonly IReadOnlySet<OutputPath> NoPaths = new HashSet<OutputPath>();

    private static readonly IReadOnlyDictionary<Guid, Guid> NoContainers = new Dictionary<Guid, Guid>();

    public static readonly LinkTable Empty = new([]);

    public IReadOnlyDictionary<Guid, DeviceLinks> ByDevice { get; }
    /// <summary>
    /// Only lighting and haptic paths are indexed here; shadow and OpenRGB-taken paths are not.
    /// </summary>
    public IReadOnlyDictionary<OutputPath, Guid[]> ByPath { get; }

    /// <summary>
    /// It is set through an initializer rather than the constructor, so it defaults to an empty
    /// map.
    /// </summary>
    public IReadOnlyDictionary<Guid, Guid> RowContainers { get; init; } = NoContainers;

    public IReadOnlySet<OutputPath> TakenByOpenRgb { get; }

    public LinkTable(IEnumerable<DeviceLinks> rows)
    {
        var byDevice = new Dictionary<Guid, DeviceLinks>();
        var byPath = new Dictionary<OutputPath, List<Guid>>();
        HashSet<OutputPath> taken = null;

        foreach (var links in rows)
        {
            // Null rows and rows without a device id are dropped. A later row for the same device
            // replaces the earlier one in ByDevice, but paths from both stay in ByPath.
            if (links == null || links.Device == Guid.Empty)
            {
                continue;
            }
            byDevice[links.Device] = links;
            foreach (var path in links.Lighting)
                Add(byPath, path, links.Device);
            foreach (var path in links.Haptics)
                Add(byPath, path, links.Device);
            foreach (var path in links.TakenByOpenRgb)
                (taken ??= new HashSet<OutputPath>()).Add(path);
        }

        ByDevice = byDevice;
        TakenByOpenRgb = taken ?? NoPaths;
        // Each list becomes an array in first-seen order, so a path used by devices A and then B
        // maps to [A, B].
        var resolved = new Dictionary<OutputPath, Guid[]>(byPath.Count);
        foreach (var pair in byPath)
            resolved[pair.Key] = pair.Value.ToArray();
        ByPath = resolved;
    }

    private static void Add(Dictionary<OutputPath, List<Guid>> map, OutputPath path, Guid device)
    {
        if (!map.TryGetValue(path, out var devices))
            map[path] = devices = [];
        // Each device is listed once per path.
        if (!devices.Contains(device))
            devices.Add(device);
    }

    public DeviceLinks For(Guid device)
        => ByDevice.TryGetValue(device, out var links) ? links : null;

    public Guid ContainerOf(Guid device)
        => RowContainers.TryGetValue(device, out var container) ? container : Guid.Empty;

    public bool SameAs(LinkTable other)
    {
        // Differing counts mean some device or container exists on one side only, so no per-row
        // check is needed.
        if (other == null || other.ByDevice.Count != ByDevice.Count
            || other.RowContainers.Count != RowContainers.Count)
            return false;
        // The count alone hides a row moving to another container.
        foreach (var row in RowContainers)
            if (other.ContainerOf(row.Key) != row.Value)
                return false;

        foreach (var pair in ByDevice)
        {
            var o = other.For(pair.Key);
            if (o == null
                || o.CatchAll != pair.Value.CatchAll || o.UnitRow != pair.Value.UnitRow
                || o.MaxClaimLevel != pair.Value.MaxClaimLevel
                || o.DirectWhenClosed != pair.Value.DirectWhenClosed
                || o.WindowsLightsLampArray != pair.Value.WindowsLightsLampArray
                || o.HasLampArray != pair.Value.HasLampArray
                || o.HasVendorProgram != pair.Value.HasVendorProgram
                || !string.Equals(o.LeftToProgram, pair.Value.LeftToProgram, StringComparison.Ordinal)
                || !SamePaths(o.Lighting, pair.Value.Lighting)
                || !SamePaths(o.Haptics, pair.Value.Haptics)
                || !SamePaths(o.Shadows, pair.Value.Shadows)
                || !SamePaths(o.TakenByOpenRgb, pair.Value.TakenByOpenRgb)
                || o.WaitsForOpenRgbServer != pair.Value.WaitsForOpenRgbServer
                || !o.HidppUnits.AsSpan().SequenceEqual(pair.Value.HidppUnits))
                return false;
        }
        return true;

        // Order matters here: the same two paths in swapped order count as different.
        static bool SamePaths(OutputPath[] a, OutputPath[] b)
        {
            if (a.Length != b.Length)
                return false;
            for (var i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return false;
            return true;
        }
    }
}
