using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>Another interface of the same device the family owns as well.</summary>
internal sealed record HidSibling(int Interface, ushort UsagePage)
{
    /// <summary>When not 0, a candidate's feature report must be shorter than this.</summary>
    public int FeatureBelow { get; init; }

    /// <summary>
    /// Whether <paramref name="candidate"/> is this sibling of <paramref name="unit"/>: a different path of the same vendor and
    /// product, on <see cref="UsagePage"/>, within <see cref="FeatureBelow"/>, and on <see cref="Interface"/>.
    /// </summary>
    public bool Is(HidCollectionInfo unit, HidCollectionInfo candidate)
        => unit is not null && candidate?.Path is not null
           && !string.Equals(candidate.Path, unit.Path, StringComparison.OrdinalIgnoreCase)
           && candidate.VendorId == unit.VendorId && candidate.ProductId == unit.ProductId
           && candidate.UsagePage == UsagePage
           && (FeatureBelow == 0 || candidate.FeatureReportLength < FeatureBelow)
           && OpenRgbRegistrations.InterfaceOf(candidate, OpenRgbRegistrations.BusOf(candidate)) == Interface;
}
