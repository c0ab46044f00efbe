using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace HIDMaestro.Internal;

/// <summary>
/// A vendor report's fields compiled once: each field's op, its byte and bit span, and the spec
/// it came from. <see cref="VendorBlobCodec"/> encodes through it; the port layout and the
/// protocol compiler check spans against it.
/// </summary>
internal sealed class VendorBlobProgram
{
    /// <summary>The field types the codec writes, one op each.</summary>
    internal enum FieldOp
    {
        ButtonMask,
        Stick12,
        U8Axis,
        U8Trigger,
        U16Trigger,
        I16Axis,
        I16,
        U8Const,
        U8Pressure,
        U10Be,
        U8LevelMap,
        U8Battery,
        HatOctant,
        Bitfield,
        TouchpadFinger,
        I16Pad,
        I16PadOrStick,
        U16Pressure,
        U8Rolling,
        U32Rolling,
        U16,
        U32,
        Crc32,
    }

    /// <summary>
    /// One compiled field. B is the byte it starts at (-1 when the spec names none); with
    /// HasBits it occupies bits BitLo to BitHi counted from B. CrcDst is a CRC's first byte,
    /// -1 when the CRC names no scope and is not computed.
    /// </summary>
    internal readonly struct CompiledField
    {
        public FieldOp Op { get; init; }
        public FieldSpec Src { get; init; }
        public int B { get; init; }
        public bool HasBits { get; init; }
        public int BitLo { get; init; }
        public int BitHi { get; init; }
        public int CrcDst { get; init; }
        /// <summary>For a repeated int16-le: how many words, and how far apart.</summary>
        public int Count { get; init; }
        public int Stride { get; init; }
    }

    private static readonly Dictionary<string, FieldOp> s_types = new(StringComparer.Ordinal)
    {
        ["button-mask"] = FieldOp.ButtonMask, ["stick12-pair"] = FieldOp.Stick12,
        ["uint8-axis"] = FieldOp.U8Axis, ["uint8-trigger"] = FieldOp.U8Trigger,
        ["uint16-trigger"] = FieldOp.U16Trigger, ["int16-axis"] = FieldOp.I16Axis,
        ["int16-le"] = FieldOp.I16, ["uint8"] = FieldOp.U8Const, ["uint8-pressure"] = FieldOp.U8Pressure,
        ["uint10-be"] = FieldOp.U10Be, ["uint8-level-map"] = FieldOp.U8LevelMap,
        ["uint8-battery"] = FieldOp.U8Battery, ["hat-octant"] = FieldOp.HatOctant,
        ["bitfield"] = FieldOp.Bitfield, ["touchpad-finger"] = FieldOp.TouchpadFinger,
        ["int16-pad"] = FieldOp.I16Pad, ["int16-pad-or-stick"] = FieldOp.I16PadOrStick,
        ["uint16-pressure"] = FieldOp.U16Pressure, ["uint8-rolling"] = FieldOp.U8Rolling,
        ["uint32-rolling"] = FieldOp.U32Rolling, ["uint16-le"] = FieldOp.U16, ["uint32-le"] = FieldOp.U32,
        ["crc32-le"] = FieldOp.Crc32,
    };

    private static readonly ConditionalWeakTable<ExtendedReportSpec, VendorBlobProgram> s_compiled = new();

    public CompiledField[] Fields { get; }

    /// <summary>The report's size in bytes, the report id included.</summary>
    public int Size { get; }

    private VendorBlobProgram(ExtendedReportSpec spec)
    {
        Size = spec.Size;
        List<FieldSpec> fields = spec.Fields ?? new List<FieldSpec>();
        Fields = new CompiledField[fields.Count];
        for (int i = 0; i < fields.Count; i++)
            Fields[i] = Compile(fields[i], spec.Size);
    }

    /// <summary>The compiled form of a spec, compiled on first use and kept with the spec.</summary>
    public static VendorBlobProgram Get(ExtendedReportSpec spec) =>
        s_compiled.GetValue(spec, s => new VendorBlobProgram(s));

    private static CompiledField Compile(FieldSpec f, int size)
    {
        FieldOp op = s_types.TryGetValue(f.Type ?? "", out FieldOp o) ? o
            : throw new InvalidOperationException($"type '{f.Type}' is not one the codec writes");
        int b = f.Byte ?? (f.Bytes != null && PortLayout.TryParseRange(f.Bytes, out int lo, out _) ? lo : -1);
        bool hasBits = f.Bits != null;
        int bitLo = 0, bitHi = 7;
        if (hasBits && !PortLayout.TryParseRange(f.Bits!, out bitLo, out bitHi))
            throw new InvalidOperationException($"bits \"{f.Bits}\" is not a bit or a bit range");
        int crcDst = -1, count = 1, stride = 0;
        if (op == FieldOp.Crc32)
        {
            // A CRC with no byte sits in the report's last four bytes.
            if (b < 0) b = size - 4;
            if (f.Scope != null) crcDst = b;
        }
        if (op == FieldOp.I16 && f.Repeat is { Count: 2 } repeat)
        {
            count = repeat[0];
            stride = repeat[1];
        }
        return new CompiledField
        {
            Op = op, Src = f, B = b, HasBits = hasBits, BitLo = bitLo, BitHi = bitHi,
            CrcDst = crcDst, Count = count, Stride = stride,
        };
    }

    /// <summary>The first and last byte a field writes.</summary>
    public static (int, int) Extent(in CompiledField f, int size)
    {
        if (f.HasBits && f.Op is FieldOp.ButtonMask or FieldOp.HatOctant or FieldOp.Bitfield or FieldOp.U8Battery
            or FieldOp.U8Const or FieldOp.U8Axis or FieldOp.U8Trigger)
            return (f.B + f.BitLo / 8, f.B + f.BitHi / 8);
        int width = Width(f.Op);
        if (f.Op == FieldOp.I16 && f.Count > 1)
            return (f.B, f.B + (f.Count - 1) * f.Stride + 1);
        return (f.B, f.B + width - 1);
    }

    /// <summary>How many bytes from B a field of this op writes.</summary>
    private static int Width(FieldOp op) => op switch
    {
        FieldOp.Stick12 => 3,
        FieldOp.U16Trigger or FieldOp.I16Axis or FieldOp.I16 or FieldOp.U10Be or FieldOp.I16Pad
            or FieldOp.I16PadOrStick or FieldOp.U16Pressure or FieldOp.U16 => 2,
        FieldOp.TouchpadFinger or FieldOp.U32Rolling or FieldOp.U32 or FieldOp.Crc32 => 4,
        _ => 1,
    };

    /// <summary>
    /// Checks every field of <paramref name="spec"/> against a block of <paramref name="size"/>
    /// bytes: a type the codec writes, a byte it starts at, bits inside one field, and every byte
    /// it writes inside the block and off byte 0 where the report id sits. Throws
    /// InvalidOperationException naming <c>{where}.fields[i]</c>.
    /// </summary>
    public static void Check(ExtendedReportSpec spec, int size, string where, bool output, bool ports)
    {
        List<FieldSpec> fields = spec.Fields ?? new List<FieldSpec>();
        for (int i = 0; i < fields.Count; i++)
        {
            string at = $"{where}.fields[{i}]";
            if (fields[i] == null) throw new InvalidOperationException(at + " is null.");
            CompiledField f;
            try { f = Compile(fields[i], size); }
            catch (InvalidOperationException e) { throw new InvalidOperationException($"{at}: {e.Message}.", e); }
            if (f.B < 0)
                throw new InvalidOperationException($"{at} ('{f.Src.Type}') names no byte.");
            if (f.HasBits && (f.BitLo < 0 || f.BitHi < f.BitLo || f.BitHi > 63))
                throw new InvalidOperationException($"{at}.bits \"{f.Src.Bits}\" is not an ordered range of bits 0 to 63.");
            var (lo, hi) = Extent(in f, size);
            if (hi >= size)
                throw new InvalidOperationException($"{at} ('{f.Src.Type}') at bytes {lo}-{hi} is past the {size}-byte {(ports ? "block" : "report")}.");
            // A report with an id carries it in byte 0; a port block has no id byte of its own.
            if (!ports && lo == 0 && (output || spec.ReportIdByte != 0))
                throw new InvalidOperationException($"{at} ('{f.Src.Type}') writes byte 0, which holds the report id.");
        }
    }
}
