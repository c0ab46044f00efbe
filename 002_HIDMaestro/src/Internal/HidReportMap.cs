/*
 * Turns raw HID report descriptor bytes into a HidReportMap and reads or writes field values at
 * their bit positions. Parse walks the items in order. It keeps the global state (saved and
 * restored through a stack), the pending local usages, and the index of the current top-level
 * collection. Each Input, Output or Feature item becomes a HidField appended to the layout for its
 * kind and report ID, at that layout's next free bit. Write addresses a whole frame and skips a
 * leading report-ID byte when the field's report ID is nonzero. ReadData addresses the report body
 * alone.
 */
using System.Runtime.InteropServices;

namespace HIDMaestro.Internal;

sealed partial class HidReportMap
{
    struct Globals
    {
        public ushort UsagePage;
        public int LogicalMin;
        public uint LogicalMaxRaw;
        public int LogicalMaxSize;
        public int ReportSize;
        public int ReportCount;
        public byte ReportId;
    }

    struct LocalUsage
    {
        public uint Min, Max;
        /// <summary>
        /// Extended usages keep their own page and are never rewritten with the global page.
        /// </summary>
        public bool Extended; // came from a 4-byte item: already a full 32-bit value
    }

    /// <summary>
    /// Walks the full report descriptor tree. Globals are saved and restored by
    /// Push/Pop items; locals are consumed by the next Main item and then cleared.
    /// </summary>
    public static HidReportMap Parse(byte[] d)
    {
        var map = new HidReportMap();
        var g = new Globals();
        var gstack = new Stack<Globals>();
        var locals = new List<LocalUsage>();
        // A Usage Minimum is held here until a Usage Maximum pairs with it, along with its item
        // size.
        uint? usageMin = null;
        int usageMinSize = 0;
        // Counters for delimiter items in the current local block.
        int packedUsages = 0, listedUsages = 0;
        int depth = 0;
        // Index of the last top-level collection opened; fields get it even after its End
        // Collection.
        int curTlc = -1;

        int i = 0;
        while (i < d.Length)
        {
            byte b = d[i];

            if (b == 0xFE) // Long item: skip it whole.
            {
                if (i + 1 >= d.Length) break;
                // Skips the prefix, the data-size byte and the long-item tag byte, plus that many
                // data bytes.
                i += 3 + d[i + 1];
                continue;
            }

            int size = b & 0x3;
            // Size code 3 means 4 data bytes.
            if (size == 3) size = 4;
            // A truncated item ends parsing and returns what was built so far.
            if (i + 1 + size > d.Length) break;

            uint data = 0;
            // Item data is little-endian.
            for (int k = 0; k < size; k++) data |= (uint)d[i + 1 + k] << (8 * k);
            // Signed reading of the same bytes, sized to the item; a zero-size item reads as 0.
            int sdata = size switch { 1 => (sbyte)data, 2 => (short)data, 4 => (int)data, _ => 0 };

            int type = (b >> 2) & 0x3;
            int tag = b >> 4;
            i += 1 + size;

            switch (type)
            {
                case 0: // Main
                    ConcatenateLastUsagePage(locals, g.UsagePage);
                    switch (tag)
                    {
                        case 8: AddField(map, HidReportKind.Input, data, g, locals, curTlc); break;
                        case 9: AddField(map, HidReportKind.Output, data, g, locals, curTlc); break;
                        case 11: AddField(map, HidReportKind.Feature, data, g, locals, curTlc); break;
                        case 10: // Collection
                            if (depth == 0)
                            {
                                // The collection's usage is the first local usage, or usage 0 on
                                // the current page when none was given.
                                uint first = locals.Count > 0 ? locals[0].Min : (uint)g.UsagePage << 16;
                                curTlc = map.Collections.Count;
                                map.Collections.Add(new HidCollection
                                {
                                    Index = curTlc,
                                    UsagePage = HidField.PageOf(first),
                                    Usage = HidField.IdOf(first),
                                });
                            }
                            depth++;
                            break;
                        case 12: // End Collection
                            if (depth > 0) depth--;
                            break;
                    }
                    // Locals apply only to the next Main item, including Collection and End
                    // Collection.
                    locals.Clear(); usageMin = null;
                    packedUsages = listedUsages = 0;
                    break;

                case 1: // Global
                    switch (tag)
                    {
                        case 0: g.UsagePage = (ushort)data; break;
                        case 1: g.LogicalMin = sdata; break;
                        case 2: g.LogicalMaxRaw = data; g.LogicalMaxSize = size; break;
                        case 7: g.ReportSize = (int)data; break;
                        case 8: g.ReportId = (byte)data; map.UsesReportIds = true; break;
                        case 9: g.ReportCount = (int)data; break;
                        // Globals is a struct, so Push stores a snapshot, and later global items
                        // do not change it.
                        case 10: gstack.Push(g); break;
                        case 11: if (gstack.Count > 0) g = gstack.Pop(); break;
                    }
                    break;

                case 2: // Local
                    if (tag == 10)
                    {
                        // A nonzero Delimiter opens a set and zero closes it. Once more than one
                        // set has been opened since the last Main item, the usage items below are
                        // ignored.
                        if (data != 0)
                        {
                            packedUsages++;
                            listedUsages++;
                        }
                        else if (packedUsages > 0)
                            packedUsages--;
                        break;
                    }
                    if (listedUsages > 1 && tag <= 2)
                        break;

                    switch (tag)
                    {
                        case 0:
                            locals.Add(new LocalUsage { Min = Complete(data, size, g.UsagePage), Max = Complete(data, size, g.UsagePage), Extended = size == 4 });
                            break;

                        case 1:
                            usageMin = data;
                            usageMinSize = size;
                            break;

                        case 2:
                            if (usageMin != null)
                            {
                                uint min = usageMin.Value;
                                uint max = Complete(data, size, g.UsagePage);
                                // A 4-byte maximum either keeps a 4-byte minimum as is or gives a
                                // shorter minimum its own page. For example, max 0x000C00E9 with a
                                // 1-byte min of 0xE0 gives 0x000C00E0. Otherwise the minimum's low
                                // 16 bits take the current page. A range whose max is below its
                                // min is dropped.
                                uint endpointMin = size == 4 ? usageMinSize == 4 ? min : (max & 0xFFFF0000) | (min & 0xFFFF) : Complete(min, 2, g.UsagePage);
                                if (max >= endpointMin)
                                {
                                    locals.Add(new LocalUsage { Min = endpointMin, Max = max, Extended = size == 4 });
                                }
                            }
                            usageMin = null;
                            break;
                    }
                    break;
            }
        }

        return map;
    }

    static uint Complete(uint data, int size, ushort page)
        => size == 4 ? data : ((uint)page << 16) | (data & 0xFFFF);

    /// <summary>
    /// A single 16-bit local usage relies on the Usage Page global before it. A
    /// following explicit 32-bit item is already complete and must not inherit
    /// that stale page.
    /// </summary>
    static void ConcatenateLastUsagePage(List<LocalUsage> locals, ushort page)
    {
        // Walks back from the newest usage. Each non-extended usage whose page differs from the
        // current global page is moved onto it, until one already on that page is found.
        for (int i = locals.Count - 1; i >= 0; i--)
        {
            var local = locals[i];
            if (local.Extended) continue;
            if (HidField.PageOf(local.Max) == page) break;
            local.Min = ((uint)page << 16) | (local.Min & 0xFFFF);
            local.Max = ((uint)page << 16) | (local.Max & 0xFFFF);
            locals[i] = local;
        }
    }

    static HidUsageRange[] ResolveUsages(List<LocalUsage> locals)
    {
        var ranges = new HidUsageRange[locals.Count];
        for (int i = 0; i < locals.Count; i++)
            ranges[i] = new(locals[i].Min, locals[i].Max);
        return ranges;
    }

    static void AddField(HidReportMap map, HidReportKind kind, uint flags, Globals g, List<LocalUsage> locals, int tlc)
    {
        var layout = map.Find(kind, g.ReportId);
        if (layout == null)
        {
            layout = new HidReportLayout { Kind = kind, ReportId = g.ReportId };
            map.Reports.Add(layout);
        }

        // Sign-extends the stored Logical Maximum by its item size; with no such item it is 0.
        int max = g.LogicalMaxSize switch { 1 => (sbyte)g.LogicalMaxRaw, 2 => (short)g.LogicalMaxRaw, 4 => (int)g.LogicalMaxRaw, _ => 0 };
        // A Logical Maximum that reads below a non-negative Logical Minimum was
        // meant as unsigned: use its raw value.
        if (g.LogicalMin >= 0 && max < g.LogicalMin)
            max = (int)Math.Min(g.LogicalMaxRaw, int.MaxValue);
        var f = new HidField
        {
            Kind = kind,
            ReportId = g.ReportId,
            BitOffset = layout.Bits,
            BitSize = g.ReportSize,
            Count = g.ReportCount,
            LogicalMin = g.LogicalMin,
            LogicalMax = max,
            Constant = (flags & 0x1) != 0,
            Variable = (flags & 0x2) != 0,
            Relative = (flags & 0x4) != 0,
            UsagePage = g.UsagePage,
            Collection = tlc,
            Usages = ResolveUsages(locals),
        };
        layout.Fields.Add(f);
        // Constant (padding) fields also advance the offset, so later fields keep their positions.
        layout.Bits += g.ReportSize * g.ReportCount;
    }

    /// <summary>
    /// Writes <paramref name="value"/> into a frame at the field's bit position.
    /// </summary>
    public static void Write(byte[] frame, HidField f, int element, int value)
    {
        // The 8 extra bits skip the report-ID byte at the start of the frame. For example,
        // BitOffset 4, BitSize 4, element 1 and report ID 2 start at bit 16, bit 0 of byte 2.
        int bitPos = f.BitOffset + element * f.BitSize + (f.ReportId != 0 ? 8 : 0);
        uint v = (uint)value;
        for (int i = 0; i < f.BitSize; i++)
        {
            int byte_ = bitPos >> 3;
            if (byte_ >= frame.Length) break;
            byte bit = (byte)(1 << (bitPos & 7));
            // Bits go LSB-first. Each one is set or cleared, so earlier contents are overwritten,
            // and bits past the frame's end are dropped.
            if (((v >> i) & 1) != 0) frame[byte_] |= bit;
            else frame[byte_] &= (byte)~bit;
            bitPos++;
        }
    }

    /// <summary>Reads a field value out of a report body (no report-ID byte).</summary>
    public static int ReadData(ReadOnlySpan<byte> data, HidField f, int element)
    {
        // No report-ID offset here, since the span starts at the report body.
        int bitPos = f.BitOffset + element * f.BitSize;
        uint v = 0;
        for (int i = 0; i < f.BitSize && i < 32; i++)
        {
            int byte_ = bitPos >> 3;
            if (byte_ >= data.Length) break;
            if ((data[byte_] & (1 << (bitPos & 7))) != 0) v |= 1u << i;
            bitPos++;
        }

        // A field with a negative Logical Minimum is signed. Its top bit is extended, so an 8-bit
        // 0xFF returns -1.
        if (f.LogicalMin < 0 && f.BitSize < 32 && (v & (1u << (f.BitSize - 1))) != 0)
            v |= 0xFFFFFFFFu << f.BitSize;
        return (int)v;
    }
}
