using System;
using System.Collections.Generic;
using System.Linq;

namespace PadForge.Common.Input.WinUsbKeyboards
{
    /// <summary>
    /// A keyboard's input reports, laid out by its HID report descriptor: the fields that carry
    /// Keyboard page usages. <see cref="ParseFields"/> is the descriptor walk the mouse side shares.
    /// </summary>
    internal sealed class HidKeyboardReports
    {
        internal const ushort KeyboardPage = 0x07;

        /// <summary>The Generic Desktop Wheel and Resolution Multiplier usages (page in the high 16 bits).</summary>
        private const uint WheelUsage = 0x0001_0038;
        private const uint ResolutionMultiplierUsage = 0x0001_0048;

        /// <summary>The Collection item's type for a logical collection.</summary>
        private const uint LogicalCollectionType = 0x02;

        /// <summary>Usages an array field may list at most; a wider range is cut there.</summary>
        private const int MaxArrayUsages = 0x10000;

        private HidKeyboardReports(Field[] fields, bool usesReportIds, Shape shape)
        {
            Fields = fields;
            UsesReportIds = usesReportIds;
            LongestInputReport = shape.LongestInputReport;
        }

        /// <summary>The input fields that carry keys.</summary>
        public IReadOnlyList<Field> Fields { get; }

        /// <summary>Whether every report leads with a report ID byte.</summary>
        public bool UsesReportIds { get; }

        /// <summary>The longest input report in bytes, its report ID byte included.</summary>
        public int LongestInputReport { get; }

        /// <summary>Parses a descriptor as a keyboard. Null unless some input field carries a Keyboard page usage.</summary>
        internal static HidKeyboardReports? Parse(ReadOnlySpan<byte> descriptor)
        {
            var fields = ParseFields(descriptor, CarriesKeys, out bool usesReportIds, out Shape shape);
            return fields == null ? null : new HidKeyboardReports(fields, usesReportIds, shape);
        }

        private static bool CarriesKeys(uint[] usages)
        {
            foreach (uint usage in usages)
                if (usage >> 16 == KeyboardPage)
                    return true;
            return false;
        }

        /// <summary>
        /// Walks the descriptor: the input data fields whose usages <paramref name="carries"/> accepts,
        /// in descriptor order, or null when none does. Constant fields only take up their bits. A
        /// truncated item ends the walk, keeping what came before it.
        /// </summary>
        internal static Field[]? ParseFields(ReadOnlySpan<byte> descriptor, Func<uint[], bool> carries,
            out bool usesReportIds, out Shape shape)
        {
            var fields = new List<Field>();
            var multipliers = new List<Multiplier>();
            var wheelCollections = new List<int[]>();
            // Bits so far per (main item kind, report ID): the next field's offset and, at the
            // end, each report's length.
            var bits = new Dictionary<(int Tag, byte Id), int>();
            var g = new Globals();
            var pushed = new Stack<Globals>();
            var usages = new List<(uint Min, uint Max, bool Extended)>();
            uint? usageMin = null;
            int usageMinSize = 0;
            // Open collections: each one's index in descriptor order and whether it is logical.
            var open = new List<(int Index, bool Logical)>();
            int collections = 0;
            usesReportIds = false;

            int pos = 0;
            while (pos < descriptor.Length)
            {
                byte prefix = descriptor[pos];
                if (prefix == 0xFE)
                {
                    // A long item: prefix, data size, tag, then the data.
                    if (pos + 1 >= descriptor.Length) break;
                    pos += 3 + descriptor[pos + 1];
                    continue;
                }
                int size = prefix & 0x03;
                if (size == 3) size = 4;
                if (pos + 1 + size > descriptor.Length) break;
                uint data = 0;
                for (int i = 0; i < size; i++) data |= (uint)descriptor[pos + 1 + i] << (8 * i);
                int type = (prefix >> 2) & 3;
                int tag = prefix >> 4;
                pos += 1 + size;

                switch (type)
                {
                    case 0: // main
                        Repage(usages, g.UsagePage);
                        switch (tag)
                        {
                            case 8: // Input
                            case 11: // Feature
                            case 9: // Output
                            {
                                var key = (tag, g.ReportId);
                                bits.TryGetValue(key, out int offset);
                                int reportSize = (int)Math.Min(g.ReportSize, int.MaxValue / 2);
                                int count = (int)Math.Min(g.ReportCount, int.MaxValue / 2);
                                bits[key] = (int)Math.Min((long)offset + (long)reportSize * count, int.MaxValue / 2);
                                bool constant = (data & 1) != 0;
                                bool variable = (data & 2) != 0;
                                if (constant) break;
                                var (logicalMin, logicalMax) = Bounds(g.LogicalMin, g.LogicalMaxRaw, g.LogicalMaxSize);
                                var fieldUsages = variable ? Elements(usages, count) : Listed(usages);
                                if (tag == 8)
                                {
                                    if (variable && Array.IndexOf(fieldUsages, WheelUsage) >= 0)
                                        wheelCollections.Add(open.Where(c => c.Logical).Select(c => c.Index).ToArray());
                                    if (carries(fieldUsages))
                                        fields.Add(new Field
                                        {
                                            ReportId = g.ReportId, BitOffset = offset, Size = reportSize, Count = count,
                                            LogicalMinimum = logicalMin, LogicalMaximum = logicalMax,
                                            IsVariable = variable, IsRelative = (data & 4) != 0, Usages = fieldUsages,
                                        });
                                }
                                else if (tag == 11 && variable)
                                {
                                    var (physicalMin, physicalMax) = Bounds(g.PhysicalMin, g.PhysicalMaxRaw, g.PhysicalMaxSize);
                                    // Both physical bounds 0 means they are the logical ones.
                                    if (physicalMin == 0 && physicalMax == 0) (physicalMin, physicalMax) = (logicalMin, logicalMax);
                                    int innermost = open.FindLastIndex(c => c.Logical);
                                    int logical = innermost >= 0 ? open[innermost].Index : -1;
                                    for (int i = 0; i < fieldUsages.Length; i++)
                                        if (fieldUsages[i] == ResolutionMultiplierUsage)
                                            multipliers.Add(new Multiplier
                                            {
                                                ReportId = g.ReportId, BitOffset = offset + i * reportSize, Size = reportSize,
                                                LogicalMinimum = logicalMin, LogicalMaximum = logicalMax,
                                                PhysicalMinimum = physicalMin, PhysicalMaximum = physicalMax,
                                                LogicalCollection = logical,
                                            });
                                }
                                break;
                            }
                            case 10: // Collection
                                open.Add((collections++, data == LogicalCollectionType));
                                break;
                            case 12: // End Collection
                                if (open.Count > 0) open.RemoveAt(open.Count - 1);
                                break;
                        }
                        usages.Clear();
                        usageMin = null;
                        break;
                    case 1: // global
                        switch (tag)
                        {
                            case 0: g.UsagePage = (ushort)data; break;
                            case 1: g.LogicalMin = Signed(data, size); break;
                            case 2: g.LogicalMaxRaw = data; g.LogicalMaxSize = size; break;
                            case 3: g.PhysicalMin = Signed(data, size); break;
                            case 4: g.PhysicalMaxRaw = data; g.PhysicalMaxSize = size; break;
                            case 7: g.ReportSize = data; break;
                            case 8: g.ReportId = (byte)data; usesReportIds = true; break;
                            case 9: g.ReportCount = data; break;
                            case 10: pushed.Push(g); break;
                            case 11: if (pushed.Count > 0) g = pushed.Pop(); break;
                        }
                        break;
                    case 2: // local
                        switch (tag)
                        {
                            case 0: usages.Add((Full(data, size, g.UsagePage), Full(data, size, g.UsagePage), size == 4)); break;
                            case 1: usageMin = data; usageMinSize = size; break;
                            case 2:
                                if (usageMin is uint min)
                                {
                                    // A 4-byte maximum lends its page to a shorter minimum.
                                    uint to = Full(data, size, g.UsagePage);
                                    uint from = size == 4 && usageMinSize != 4 ? (to & 0xFFFF0000) | (min & 0xFFFF) : Full(min, usageMinSize, g.UsagePage);
                                    // A reversed range is dropped.
                                    if (to >= from) usages.Add((from, to, size == 4));
                                }
                                usageMin = null;
                                break;
                        }
                        break;
                }
            }

            int longest = 0;
            foreach (var ((tag, id), count) in bits)
                if (tag == 8) longest = Math.Max(longest, Bytes(count, usesReportIds));
            foreach (var multiplier in multipliers)
                multiplier.ReportLength = Bytes(bits[(11, multiplier.ReportId)], usesReportIds);
            shape = new Shape { LongestInputReport = longest, Multipliers = multipliers, WheelCollections = wheelCollections };
            return fields.Count > 0 ? fields.ToArray() : null;
        }

        /// <summary>
        /// The <paramref name="size"/>-bit value at <paramref name="bitOffset"/> of a report's data,
        /// least significant bit first, two's complement when <paramref name="signed"/>. Bits past the
        /// data read as 0; at most 32 bits are read.
        /// </summary>
        internal static int Extract(ReadOnlySpan<byte> data, int bitOffset, int size, bool signed)
        {
            size = Math.Min(size, 32);
            if (size <= 0 || bitOffset < 0) return 0;
            uint value = 0;
            for (int i = 0; i < size; i++)
            {
                int bit = bitOffset + i;
                int index = bit >> 3;
                if (index >= data.Length) break;
                if ((data[index] >> (bit & 7) & 1) != 0) value |= 1u << i;
            }
            // Example: an 8-bit signed 0xFF is -1.
            if (signed && size < 32 && (value & (1u << (size - 1))) != 0)
                value |= ~0u << size;
            return unchecked((int)value);
        }

        /// <summary>A report's length in bytes: its bits rounded up, plus the report ID byte when reports carry one.</summary>
        private static int Bytes(int bits, bool usesReportIds) => (bits + 7) / 8 + (usesReportIds ? 1 : 0);

        private static int Signed(uint data, int size) => size switch
        {
            1 => unchecked((sbyte)data),
            2 => unchecked((short)data),
            4 => unchecked((int)data),
            _ => 0,
        };

        /// <summary>A minimum and maximum; a maximum below a non-negative minimum is read unsigned.</summary>
        private static (int Min, int Max) Bounds(int min, uint maxRaw, int maxSize)
        {
            int max = Signed(maxRaw, maxSize);
            if (min >= 0 && max < min) max = (int)Math.Min(maxRaw, int.MaxValue);
            return (min, max);
        }

        /// <summary>A usage with its page: a 4-byte usage names its own, a shorter one takes the current page.</summary>
        private static uint Full(uint usage, int size, ushort page)
            => size == 4 ? usage : (uint)page << 16 | (usage & 0xFFFF);

        /// <summary>
        /// A Usage Page item may follow the usages it applies to: the trailing short usages move onto
        /// the page current at the main item, up to the first one already on it.
        /// </summary>
        private static void Repage(List<(uint Min, uint Max, bool Extended)> usages, ushort page)
        {
            for (int i = usages.Count - 1; i >= 0; i--)
            {
                var (min, max, extended) = usages[i];
                if (extended) continue;
                if ((ushort)(max >> 16) == page) break;
                usages[i] = ((uint)page << 16 | (min & 0xFFFF), (uint)page << 16 | (max & 0xFFFF), false);
            }
        }

        /// <summary>A variable field's usage per element: the declared usages and ranges in order, the last repeating.</summary>
        private static uint[] Elements(List<(uint Min, uint Max, bool Extended)> usages, int count)
        {
            var result = new uint[Math.Min(count, MaxArrayUsages)];
            int i = 0;
            uint last = 0;
            foreach (var (from, to, _) in usages)
            {
                for (uint u = from; u <= to && i < result.Length; u++)
                {
                    result[i++] = last = u;
                    if (u == uint.MaxValue) break;
                }
            }
            while (i < result.Length) result[i++] = last;
            return result;
        }

        /// <summary>An array field's usages, indexed by the value less the logical minimum.</summary>
        private static uint[] Listed(List<(uint Min, uint Max, bool Extended)> usages)
        {
            var result = new List<uint>();
            foreach (var (from, to, _) in usages)
            {
                for (uint u = from; u <= to && result.Count < MaxArrayUsages; u++)
                {
                    result.Add(u);
                    if (u == uint.MaxValue) break;
                }
            }
            return result.ToArray();
        }

        private struct Globals
        {
            public ushort UsagePage;
            public int LogicalMin, PhysicalMin;
            public uint LogicalMaxRaw, PhysicalMaxRaw;
            public int LogicalMaxSize, PhysicalMaxSize;
            public uint ReportSize, ReportCount;
            public byte ReportId;
        }

        /// <summary>One input data field: where its elements sit in the report and what they mean.</summary>
        internal sealed class Field
        {
            /// <summary>0 when the descriptor numbers no reports.</summary>
            public byte ReportId { get; init; }

            /// <summary>The first element's bit, counted from the first data byte (after the report ID).</summary>
            public int BitOffset { get; init; }

            /// <summary>Bits per element.</summary>
            public int Size { get; init; }

            public int Count { get; init; }
            public int LogicalMinimum { get; init; }
            public int LogicalMaximum { get; init; }

            /// <summary>Each element is its own value; otherwise each holds an index into <see cref="Usages"/>.</summary>
            public bool IsVariable { get; init; }

            public bool IsRelative { get; init; }

            /// <summary>Page in the high 16 bits: one per element for a variable field, the selectable ones for an array.</summary>
            public uint[] Usages { get; init; } = Array.Empty<uint>();
        }

        /// <summary>A Resolution Multiplier feature control.</summary>
        internal sealed class Multiplier
        {
            public byte ReportId { get; init; }

            /// <summary>Its bit, counted from the first data byte of the feature report.</summary>
            public int BitOffset { get; init; }

            public int Size { get; init; }
            public int LogicalMinimum { get; init; }
            public int LogicalMaximum { get; init; }
            public int PhysicalMinimum { get; init; }
            public int PhysicalMaximum { get; init; }

            /// <summary>The innermost logical collection it sits in (its index among all collections in descriptor order), or -1 for the whole device.</summary>
            public int LogicalCollection { get; init; }

            /// <summary>The feature report's length in bytes, its report ID byte included.</summary>
            public int ReportLength { get; internal set; }
        }

        /// <summary>What the walk saw besides the fields.</summary>
        internal sealed class Shape
        {
            /// <summary>The longest input report in bytes, its report ID byte included.</summary>
            public int LongestInputReport { get; init; }

            public IReadOnlyList<Multiplier> Multipliers { get; init; } = Array.Empty<Multiplier>();

            /// <summary>For each input field carrying a Wheel, the logical collections it sits in.</summary>
            public IReadOnlyList<int[]> WheelCollections { get; init; } = Array.Empty<int[]>();
        }
    }
}
