/*
 * Builds and checks the byte-level traffic for the listed force-feedback mice. It recognises a
 * device by vendor and product id, and turns a 0–1 level into a 7-byte buzz frame through
 * StrengthFor and DelayFactor. It also builds the 8-byte USB control setup packets that send
 * frames and read the HID report descriptor. ReportDescriptorLength gives the descriptor size to
 * request, and the Declares checks share TryWalk, a bounded report descriptor parser, to confirm
 * the expected buzz output and pointer input. Every member is static and keeps no state.
 */
using System;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals
{
    internal static class TouchSenseProtocol
    {
        /// <summary>
        /// NameOf scans this table in order and the first matching pair wins; two product ids share
        /// one display name.
        /// </summary>
        internal static readonly (ushort Vendor, ushort Product, string Name)[] Mice =
        {
            (LogitechVid, IFeelMousePid, "Logitech iFeel Mouse"),
            (LogitechVid, IFeelMouseManPid, "Logitech iFeel MouseMan"),
            (LogitechVid, IFeelMouse2Pid, "Logitech iFeel Mouse"),
        };

        public const ushort LogitechVid = 1133;

        public const ushort IFeelMousePid = 0xC030;

        public const ushort IFeelMouseManPid = 0xC032;

        public const ushort IFeelMouse2Pid = 0xC031;

        public const int FrameLength = 7;

        public const byte CommandStart0 = 0x11;

        public const byte CommandStop0 = 0x13;

        public const byte CommandStopAll = 0xF3;

        public const byte CommandKeepAlive = 0x14;

        public const byte EffectPulses = 10;

        public static bool IsMouse(ushort vendorId, ushort productId)
            => NameOf(vendorId, productId) != null;

        public static string NameOf(ushort vendorId, ushort productId)
        {
            foreach (var (vendor, product, name) in Mice)
            {
                if (vendor == vendorId && product == productId)
                    return name;
            }
            return null;
        }

        public const int MaxReportDescriptor = 1024;

        public const byte MinStrength = 80;

        public const byte StrengthSpan = 175;

        public const double OffBelow = 0.02;

        // The pulse delay and pulse count `FrameFor` sends.
        public const ushort DelayMs = 10;

        public const int HoldMs = 300;

        public const byte Count = 30;

        public const int ResendMs = 100;

        public const int MinGapMs = 33;

        public const int KeepAliveMs = 1000;

        public const int InputReportLength = 4;

        public const byte ButtonLeft = 0x01;

        public const byte ButtonRight = 0x02;

        public const byte ButtonMiddle = 0x04;

        public const byte ButtonSide = 0x08;

        public const byte ButtonExtra = 0x10;

        // Strength scale (of 255) for a pulse delay, piecewise per model;
        // 255 outside the model's delay window and for unknown models.
        public static byte DelayFactor(ushort productId, int delayMs)
        {
            int low, best, peak, high, atPeak;
            // At the default 10 ms delay, both iFeel Mouse ids fall in [9,16), giving 255 -
            // 1*110/7 = 240. The MouseMan falls in [9,13), giving 255 - 1*115/4 = 227.
            if (productId is IFeelMousePid or IFeelMouse2Pid)
            { low = 9; best = 16; peak = 20; high = 24; atPeak = 145; }
            else if (productId == IFeelMouseManPid)
            { low = 9; best = 13; peak = 24; high = 35; atPeak = 140; }
            else
                return 255;

            // The curve falls linearly from 255 at low to atPeak at best, stays flat until peak,
            // then climbs back toward 255 until high, which is exclusive. Integer division
            // truncates each step.
            if (delayMs < low || delayMs >= high)
                return 255;
            if (delayMs < best)
                return (byte)(255 - (delayMs - low) * (255 - atPeak) / (best - low));
            if (delayMs < peak)
                return (byte)atPeak;
            // For example, an iFeel Mouse at a 22 ms delay gives 145 + 2*110/4 = 200.
            return (byte)(atPeak + (delayMs - peak) * (255 - atPeak) / (high - peak));
        }

        // Maps a 0-1 level to the wire strength byte; 0 below `OffBelow`.
        public static byte StrengthFor(double level, ushort productId)
        {
            // Written as a negated >= so that NaN, negatives and levels under the threshold all
            // map to 0, which means off.
            if (!(level >= OffBelow))
                return 0;
            if (level > 1) level = 1;
            // Raw runs from 80 at the threshold to 255 at level 1, rounding .5 away from zero;
            // level 0.5 gives 80 + 88 = 168.
            int raw = MinStrength + (int)Math.Round(level * StrengthSpan, MidpointRounding.AwayFromZero);
            int factor = DelayFactor(productId, DelayMs);
            // Scale by the delay factor, rounding to nearest.
            int wire = (raw * factor + 127) / 255;
            return (byte)wire;
        }

        public static byte[] FrameFor(double level, ushort productId)
        {
            var strength = StrengthFor(level, productId);
            // A level whose strength comes out 0 sends Stop rather than a zero-strength buzz.
            return strength != 0 ? Buzz(strength, DelayMs, Count) : Stop();
        }

        /// <summary>
        /// Layout: command, effect, strength, a little-endian 16-bit delay (10 ms gives 0x0A,
        /// 0x00), pulse count and a trailing zero. That makes seven bytes, matching FrameLength.
        /// </summary>
        public static byte[] Buzz(byte strength, ushort delayMs, byte count)
            => new byte[]
            {
                CommandStart0, EffectPulses, strength,
                (byte)delayMs, (byte)(delayMs >> 8), count, 0
            };

        public static byte[] Stop()
            => new byte[] { CommandStop0, 0, 0, 0, 0, 0, 0 };

        public static byte[] StopAll()
            => new byte[] { CommandStopAll, 0, 0, 0, 0, 0, 0 };

        public static byte[] KeepAlive()
            => new byte[] { CommandKeepAlive, 0, 0, 0, 0, 0, 0 };

        // SET_REPORT(Output, report id 0) setup packet.
        public static byte[] SetReportSetup(int length = FrameLength)
            => new byte[]
            {
                0x21, 0x09, 0x00, 0x02, 0x00, 0x00, (byte)length, (byte)(length >> 8)
            };

        // SET_IDLE setup packet.
        public static byte[] SetIdleSetup()
            => new byte[] { 0x21, 0x0A, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        // GET_DESCRIPTOR(Report, interface 0) setup packet.
        public static byte[] ReportDescriptorSetup(int length)
            => new byte[]
            {
                0x81, 0x06, 0x00, 0x22, 0x00, 0x00, (byte)length, (byte)(length >> 8)
            };

        // The report descriptor length declared by interface 0's HID
        // descriptor in a configuration descriptor; 0 if absent or invalid.
        public static int ReportDescriptorLength(ReadOnlySpan<byte> configuration)
        {
            // Descriptors are walked as length-prefixed records. A length below 2, or one that
            // runs past the buffer, ends the walk with 0; this also keeps a zero length from
            // looping forever.
            bool hidInterface = false;
            int i = 0;
            while (i + 2 <= configuration.Length)
            {
                int length = configuration[i];
                if (length < 2 || i + length > configuration.Length)
                    return 0;
                byte type = configuration[i + 1];
                // An interface descriptor decides whether the following HID descriptors belong to
                // interface 0, alternate setting 0; any later interface descriptor resets it.
                if (type == 0x04 && length >= 4)
                    hidInterface = configuration[i + 2] == 0 && configuration[i + 3] == 0;
                else if (type == 0x21 && hidInterface && length >= 6)
                {
                    // Byte 5 counts class descriptor entries of three bytes each, starting at
                    // offset 6: a type byte, then a little-endian length (0x22, 0x34, 0x00 gives
                    // 52). Only entries that fit inside this descriptor are read.
                    int subs = configuration[i + 5];
                    for (int j = 0; j < subs && 6 + 3 * j + 3 <= length; j++)
                    {
                        int sub = i + 6 + 3 * j;
                        if (configuration[sub] == 0x22)
                        {
                            int n = configuration[sub + 1] | (configuration[sub + 2] << 8);
                            // A declared size of 0 or above MaxReportDescriptor is reported as 0.
                            return n is > 0 and <= MaxReportDescriptor ? n : 0;
                        }
                    }
                    // The first HID descriptor under interface 0 decides the result. Without a
                    // report entry the answer is 0, even if later bytes hold one.
                    return 0;
                }
                i += length;
            }
            return 0;
        }

        public static bool TryDecodeInput(ReadOnlySpan<byte> report, out byte buttons, out sbyte dx, out sbyte dy, out sbyte wheel)
        {
            buttons = 0;
            dx = dy = wheel = 0;
            // Only reports of exactly four bytes decode, and the outs are zeroed first so a
            // rejected report leaves them at 0. Movement bytes are two's complement, so 0xFF reads
            // as -1.
            if (report.Length != InputReportLength)
                return false;
            buttons = report[0];
            dx = (sbyte)report[1];
            dy = (sbyte)report[2];
            wheel = (sbyte)report[3];
            return true;
        }

        // True when a mouse collection declares exactly one output value: the
        // 7-byte vendor field that carries the buzz frames.
        public static bool MouseCollectionDeclaresBuzz(ushort usagePage, ushort usage,
                                                       int outputReportLength, int featureReportLength,
                                                       int outputButtonCaps,
                                                       IReadOnlyList<TouchSenseValueCap> outputValues)
            => usagePage == 0x01 &&
               usage == 0x02 &&
               outputReportLength == FrameLength + 1 &&
               featureReportLength == 0 &&
               outputButtonCaps == 0 &&
               outputValues is { Count: 1 } &&
               outputValues[0] == new TouchSenseValueCap(0, 0xFF00, 2, 8, FrameLength);

        // True when the descriptor has no report ids and its only output is
        // one field of seven bytes.
        public static bool DeclaresBuzzReport(ReadOnlySpan<byte> reportDescriptor)
        {
            if (!TryWalk(reportDescriptor, out bool reportId, out _, out var outputs))
                return false;
            // Only the shape is checked; the output field's usages and flags are not.
            return !reportId &&
                   outputs.Count == 1 &&
                   outputs[0].BitSize == 8 &&
                   outputs[0].Count == FrameLength;
        }

        // True when the descriptor has no report ids and a 4-byte input
        // report: three buttons, five vendor bits, then relative X, Y and
        // wheel bytes.
        public static bool DeclaresPointerReport(ReadOnlySpan<byte> reportDescriptor)
        {
            if (!TryWalk(reportDescriptor, out bool reportId, out var inputs, out _) || reportId)
                return false;
            // Sums every input field, padding included. The report must total exactly 32 bits
            // before any single bit is examined.
            long total = 0;
            foreach (var field in inputs)
                total += (long)field.BitSize * field.Count;
            if (total != InputReportLength * 8L)
                return false;

            // Usage at each bit offset of the input report; a field with fewer
            // usages than entries repeats its last usage.
            var bitUsage = new Dictionary<int, (int Size, ushort Page, ushort Use, uint Flags)>();
            // The flags are the Input item's data bits: bit 0 clear for Data, bit 1 set for
            // Variable, bit 2 set for Relative. A bit offset with no recorded usage fails.
            bool Is(int bit, int size, ushort page, ushort usage, bool relative)
                => bitUsage.TryGetValue(bit, out var u) &&
                   u.Size == size && u.Page == page && u.Use == usage &&
                   (u.Flags & 0x3) == 0x2 /* Data, Variable */ &&
                   ((u.Flags & 0x4) != 0) == relative;

            int offset = 0;
            foreach (var field in inputs)
            {
                for (int i = 0; i < field.Count; i++)
                {
                    // Entries of a field that has no usages, such as constant padding, record
                    // nothing, so any required bit they cover fails Is.
                    if (field.Usages.Length > 0)
                    {
                        var (page, us) = field.Usages[Math.Min(i, field.Usages.Length - 1)];
                        bitUsage[offset] = (field.BitSize, page, us, field.Flags);
                    }
                    offset += field.BitSize;
                }
            }
            // Bits 3 to 7 must each be their own absolute 1-bit entry with usage 1 on page 0xFF00.
            for (int b = 3; b < 8; b++)
            {
                if (!Is(b, 1, 0xFF00, 1, relative: false))
                    return false;
            }
            // Bits 0 to 2 are buttons 1 to 3 on the Button page. The bytes at bits 8, 16 and 24
            // are Generic Desktop X, Y and Wheel, all relative.
            return Is(0, 1, 9, 1, false) && Is(1, 1, 9, 2, false) &&
                   Is(2, 1, 9, 3, false) &&
                   Is(8, 8, 1, 0x30, true) && Is(16, 8, 1, 0x31, true) &&
                   Is(24, 8, 1, 0x38, true);
        }

        // Minimal HID report descriptor walk: collects the Input and Output
        // fields with their usages. Malformed items reject the descriptor.
        private static bool TryWalk(ReadOnlySpan<byte> d, out bool reportId,
            out List<Field> inputs, out List<Field> outputs)
        {
            reportId = false;
            inputs = new List<Field>();
            outputs = new List<Field>();
            if (d.IsEmpty)
                return false;

            ushort usagePage = 0;
            int reportSize = 0, reportCount = 0;
            // Push saves only the usage page, report size and report count, at most four levels
            // deep. A deeper push, or a pop on an empty stack, rejects the descriptor.
            var pages = new Stack<(ushort, int, int)>();
            var usages = new List<(uint Value, bool Wide)>();
            uint usageMin = 0;

            int i = 0;
            while (i < d.Length)
            {
                byte prefix = d[i++];
                int type = (prefix >> 2) & 0x3;
                int tag = prefix >> 4;
                // Any prefix whose tag nibble is 0xF is treated as a long item: a data-size byte
                // and a long tag byte follow, then the data.
                if (tag == 0xF)
                {
                    // Long item: skipped whole.
                    if (d.Length - i < 2)
                        return false;
                    int size = d[i];
                    i += 2;
                    if (d.Length - i < size)
                        return false;
                    i += size;
                    continue;
                }

                // The low two bits give 0, 1, 2 or 4 data bytes, since the expression maps 3 to 4.
                // Data is read little-endian and never sign-extended.
                int length = (1 << (prefix & 0x3)) >> 1;
                if (d.Length - i < length)
                    return false;
                uint value = 0;
                for (int b = 0; b < length; b++)
                    value |= (uint)d[i + b] << (8 * b);
                i += length;

                if (type == 0x1) // Global
                {
                    switch (tag)
                    {
                        case 0x0: usagePage = (ushort)value; break;
                        case 0x1: case 0x2: case 0x3: case 0x4: case 0x5:
                        case 0x6: // logical/physical extents, unit exponent, unit
                            break;
                        case 0x7:
                            // Report Size is capped at 256 bits and Report Count at 0x3000, which
                            // bounds the totals that DeclaresPointerReport computes.
                            if (value > 0x100) return false;
                            reportSize = (int)value;
                            break;
                        case 0x8:
                            // Any Report ID item sets the flag; its value is ignored.
                            reportId = true;
                            break;
                        case 0x9:
                            if (value > 0x3000) return false;
                            reportCount = (int)value;
                            break;
                        case 0xA: // Push
                            if (pages.Count == 4) return false;
                            pages.Push((usagePage, reportSize, reportCount));
                            break;
                        case 0xB: // Pop
                            if (pages.Count == 0) return false;
                            (usagePage, reportSize, reportCount) = pages.Pop();
                            break;
                        // An unknown global tag rejects the whole descriptor.
                        default: return false;
                    }
                }
                else if (type == 0x2) // Local
                {
                    switch (tag)
                    {
                        case 0x0: // Usage
                            // At most 64 usages per main item are kept and extras are dropped
                            // silently. A 4-byte usage carries its own page in its high 16 bits.
                            if (usages.Count < 64)
                                usages.Add((value, length > 2));
                            break;
                        case 0x1: // Usage Minimum
                            usageMin = value;
                            break;
                        case 0x2: // Usage Maximum: expand the range
                            // The 64-usage cap stops the expansion, so a huge range cannot run
                            // long, and a minimum above the maximum adds nothing. Each expanded
                            // usage takes its width from the Usage Maximum item.
                            for (uint u = usageMin; u <= value; u++)
                            {
                                if (usages.Count >= 64)
                                    break;
                                usages.Add((u, length > 2));
                            }
                            break;
                        default:
                            // Designator, String, Delimiter: unused.
                            break;
                    }
                }
                else if (type == 0x0) // Main
                {
                    // Feature, Collection and End Collection items add no field, but they still
                    // clear the local state below.
                    if (tag == 0x8 || tag == 0x9) // Input | Output
                    {
                        var fields = tag == 0x8 ? inputs : outputs;
                        // A 65th input or output field rejects the descriptor.
                        if (fields.Count == 64)
                            return false;
                        var list = new (ushort Page, ushort Usage)[usages.Count];
                        for (int u = 0; u < list.Length; u++)
                            list[u] = (usages[u].Wide ? (ushort)(usages[u].Value >> 16) : usagePage,
                                       (ushort)usages[u].Value);
                        // The main item's data becomes the field's flags.
                        fields.Add(new Field(reportSize, reportCount, value, list));
                    }
                    // Every main item ends the local state.
                    usages.Clear();
                    usageMin = 0;
                }
                // Reserved (0x3): the item is consumed whole and ignored.
            }
            return true;
        }

        /// <summary>
        /// One Input or Output main item: entry size in bits, entry count, flags, and the usages
        /// assigned in order to its entries.
        /// </summary>
        private readonly record struct Field(int BitSize, int Count, uint Flags,
                                             (ushort Page, ushort Usage)[] Usages);
    }
}
