/*
 * Immutable records describing a LampArray device: one value capability of its reports, and the
 * report IDs, link collections and sizes its reports use.
 */
namespace PadForge.Common.Input.Peripherals;

/// <summary>One HID value capability of a LampArray device.</summary>
internal readonly record struct LampValueCap(
    bool Output,
    byte ReportId,
    ushort LinkCollection,
    ushort LinkUsagePage,
    ushort LinkUsage,
    ushort UsagePage,
    ushort UsageMin,
    ushort UsageMax,
    ushort BitSize,
    ushort ReportCount)
{
    /// <summary>
    /// Not a constructor parameter, so it stays zero unless set in an initializer, yet it still
    /// counts in record equality.
    /// </summary>
    public ushort DataIndex { get; init; }
}

/// <summary>Report IDs and link collections of a LampArray device's reports.</summary>
internal sealed record LampArrayLayout(
    byte AttributesId,
    byte RequestId,
    byte ResponseId,
    byte RangeId,
    byte ControlId,
    bool HasControl,
    int FeatureLength)
{
    /// <summary>
    /// These init-only members default to zero or false when an initializer omits them.
    /// </summary>
    public ushort AttributesLink { get; init; }
    public ushort RequestLink { get; init; }
    public ushort ResponseLink { get; init; }
    public ushort RangeLink { get; init; }
    public ushort ControlLink { get; init; }
    public int MultiUpdateSlots { get; init; }
    public byte MultiId { get; init; }
    public ushort MultiLink { get; init; }
    public int InputBindingBits { get; init; }
    public bool DescribesLamps { get; init; }
}
