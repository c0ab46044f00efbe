/*
 * Models a parsed HID report descriptor: top-level collections, one layout per report kind and
 * report ID, and the fields in each layout with their bit positions, logical range, flags and
 * usage ranges. A usage is a 32-bit value with the usage page in the high 16 bits and the usage ID
 * in the low 16. A field's usage ranges are read as one flattened sequence. UsageAt and IndexOf
 * convert between positions in that sequence and usage values.
 */
namespace HIDMaestro.Internal;

readonly record struct HidUsageRange(uint Min, uint Max)
{
    /// <summary>
    /// The range is inclusive, so Min 1 and Max 8 gives 8.
    /// </summary>
    public int Count => (int)(Max - Min) + 1;
}

sealed class HidField
{
    public HidReportKind Kind;
    public byte ReportId;
    public int BitOffset;
    public int BitSize;
    public int Count;
    public int LogicalMin, LogicalMax;
    public bool Constant, Variable, Relative;
    public ushort UsagePage;
    /// <summary>
    /// Index of the top-level collection the field was declared under; -1 means none.
    /// </summary>
    public int Collection = -1;
    public HidUsageRange[] Usages = [];

    public int UsageCount
    {
        get
        {
            int n = 0;
            foreach (var r in Usages)
                n += r.Count;
            return n;
        }
    }

    /// <summary>
    /// Walks the ranges in order, subtracting each range's size until the index falls inside one.
    /// For ranges 1..3 and 10..11, index 4 becomes 1 in the second range and gives 11. An index
    /// past the end gives the last range's Max, and an empty list gives 0.
    /// </summary>
    public uint UsageAt(int i)
    {
        foreach (var r in Usages)
        {
            if (i < r.Count) return r.Min + (uint)i;
            i -= r.Count;
        }
        return Usages.Length > 0 ? Usages[^1].Max : 0;
    }

    /// <summary>
    /// Inverse of UsageAt: adds the sizes of earlier ranges to the offset inside the first range
    /// that holds the usage, or returns -1 if no range does.
    /// </summary>
    public int IndexOf(uint usage)
    {
        int i = 0;
        foreach (var r in Usages)
        {
            if (usage >= r.Min && usage <= r.Max) return i + (int)(usage - r.Min);
            i += r.Count;
        }
        return -1;
    }

    public static ushort PageOf(uint usage) => (ushort)(usage >> 16);
    public static ushort IdOf(uint usage) => (ushort)usage;
}

sealed class HidCollection
{
    public int Index;
    public ushort UsagePage, Usage;

    /// <summary>True when this collection declares the given usage page and usage.</summary>
    public bool Is(ushort page, ushort usage) => UsagePage == page && Usage == usage;
}

sealed class HidReportLayout
{
    public HidReportKind Kind;
    public byte ReportId;
    public readonly List<HidField> Fields = new();
    /// <summary>
    /// Total bits of all fields added so far; each new field starts at this offset.
    /// </summary>
    public int Bits;
    public int DataBytes => (Bits + 7) / 8;                       // excludes the report-ID byte
    /// <summary>
    /// For example, 13 bits with report ID 2 gives 2 data bytes and a 3-byte frame.
    /// </summary>
    public int FrameBytes => DataBytes + (ReportId != 0 ? 1 : 0);
}

/// <summary>
/// A device's report descriptor, segmented into frames and byte-addressable fields.
/// </summary>
sealed partial class HidReportMap
{
    public readonly List<HidCollection> Collections = new();
    public readonly List<HidReportLayout> Reports = new();
    public bool UsesReportIds;

    /// <summary>
    /// Returns the first layout matching both kind and report ID, or null.
    /// </summary>
    public HidReportLayout Find(HidReportKind kind, byte reportId)
    {
        foreach (var r in Reports)
            if (r.Kind == kind && r.ReportId == reportId) return r;
        return null;
    }

    /// <summary>The top-level application collection for a usage, if declared.</summary>
    public HidCollection FirstCollection(ushort page, ushort usage)
    {
        foreach (var c in Collections)
            if (c.Is(page, usage)) return c;
        return null;
    }

    /// <summary>
    /// Yields each report of the kind at most once, as soon as any of its fields carries the
    /// collection's index.
    /// </summary>
    public IEnumerable<HidReportLayout> ReportsOf(HidCollection c, HidReportKind kind)
    {
        foreach (var r in Reports)
        {
            if (r.Kind != kind) continue;
            // A report belongs to the collection its fields live in.
            foreach (var f in r.Fields)
                if (f.Collection == c.Index) { yield return r; break; }
        }
    }
}
