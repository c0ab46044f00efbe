/*
 * Describes one LampArray device as an immutable record. The path and the vendor and product IDs
 * come from the constructor, while descriptor and attribute results are set through init-only
 * properties. The Product key, settle time and paint interval are derived from those values on
 * each read; for example, VendorId 0x1234, ProductId 0xAB, Kind 1 and 20 lamps give the key
 * lamparray:1234:00AB:1:20.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// One LampArray found on the system, with what its descriptors and attributes report.
/// </summary>
internal sealed record LampArrayUnit(string Path, ushort VendorId, ushort ProductId)
{
    public Guid ContainerId { get; init; }

    public string? Name { get; init; }

    public int Kind { get; init; }

    public int LampCount { get; init; }

    public uint MinUpdateIntervalUs { get; init; }

    public byte AttributesId { get; init; }

    public byte RequestId { get; init; }

    public byte ResponseId { get; init; }

    public byte RangeId { get; init; }

    public byte ControlId { get; init; }

    public bool HasControl { get; init; }

    public int FeatureLength { get; init; }

    public int MultiUpdateSlots { get; init; }

    public bool WindowsLit { get; init; }

    public byte MultiId { get; init; }

    public int InputBindingBits { get; init; }

    public bool DescribesLamps { get; init; }

    public IReadOnlyList<LampLevels>? LampLevels { get; init; }

    public LightMap? Map { get; init; }

    public LightMap? DeviceMap { get; init; }

    /// <summary>Stable key for this kind of device: vendor, product, lamp array kind and lamp count.</summary>
    public string Product => string.Create(CultureInfo.InvariantCulture,
        $"lamparray:{VendorId:X4}:{ProductId:X4}:{Kind}:{LampCount}");

    public IReadOnlyList<LampRun>? Runs { get; init; }

    /// <summary>
    /// Recomputed on every read from MinUpdateIntervalUs, so a with-copy that changes the interval
    /// also changes this and PaintIntervalMs.
    /// </summary>
    public int SettleMs => LampArrayProtocol.SettleMs(MinUpdateIntervalUs);

    public int PaintIntervalMs => LampArrayProtocol.PaintIntervalMs(MinUpdateIntervalUs);
}
