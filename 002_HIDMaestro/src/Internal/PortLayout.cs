using System;
using System.Collections.Generic;
using System.Threading;

namespace HIDMaestro.Internal;

/// <summary>
/// The validated <c>ports</c> block.
///
/// A hub carries N port blocks back to back, so the report has no single status byte: each port has its
/// own, and the data blocks repeat.
///
/// The connections and flags stay by name. A port's status byte takes exactly one connection value
/// ORed with the pressed flags, so connections and flags must not share bits, and the lookups refuse
/// a name the profile does not define.
/// </summary>
internal sealed class PortLayout
{
    private readonly string[] _connectionNames;
    private readonly byte[] _connectionValues;
    private readonly string[] _flagNames;
    private readonly byte[] _flagValues;
    private readonly bool[] _flagDefaults;
    private readonly byte _flagMask;
    private readonly string[] _snapshots;

    public int Count { get; }
    public int Offset { get; }
    public int Stride { get; }

    /// <summary>-1 when the spec declares no status block.</summary>
    public int StatusByte { get; }

    public IReadOnlyList<string> Connections => _connectionNames;
    public IReadOnlyList<string> Flags => _flagNames;

    /// <summary>The span the data bytes cover inside a block; -1 when the spec declares none.</summary>
    public int DataLo { get; }
    public int DataHi { get; }

    public int DataLength => DataLo >= 0 ? DataHi - DataLo + 1 : 0;
    public IReadOnlyList<string> Snapshots => _snapshots;

    /// <summary>
    /// The fields of a port block, byte 0 being the block's own first.
    /// </summary>
    public ExtendedReportSpec FieldSpec { get; }

    private PortLayout(PortsSpec spec, int reportSize, byte reportId, string where, bool output)
    {
        Count = spec.Count;
        Offset = spec.Offset;
        Stride = spec.Stride;
        // The sum is taken in long so a large Count times Stride cannot wrap an int and pass. For
        // example, 4 ports of 8 bytes from offset 1 end at byte 33, which fits a 64-byte report.
        if (Count < 1 || Stride < 1 || Offset < 0 || Offset + (long)Count * Stride > reportSize)
        {
            throw new InvalidOperationException(
                $"{where}.ports: {Count} ports of {Stride} bytes from offset {Offset} do not fit a {reportSize}-byte report.");
        }

        // An output report's byte 0 is handed on as the report ID, so port 1's block cannot start there.
        if (Offset == 0 && output)
        {
            throw new InvalidOperationException(where +
                ".ports.offset 0 puts port 1's block on byte 0, which every output path hands the SDK as the report ID. The blocks start at byte 1 or later.");
        }

        // A non-zero report ID occupies byte 0, so port 1's block cannot start there either.
        if (Offset == 0 && reportId != 0)
        {
            throw new InvalidOperationException(
                $"{where}.ports.offset 0 puts port 1's block on byte 0, which holds report ID 0x{reportId:X2}. " +
                "The blocks start at byte 1 or later.");
        }

        if (spec.Status != null)
        {
            StatusByte = spec.Status.Byte;
            // StatusByte counts from the start of each block, not from the start of the report.
            if (StatusByte < 0 || StatusByte >= Stride)
            {
                throw new InvalidOperationException(
                    $"{where}.ports.status.byte {StatusByte} is outside the {Stride}-byte block.");
            }

            if (spec.Status.Connections == null || spec.Status.Connections.Count == 0)
            {
                throw new InvalidOperationException(where + ".ports.status declares no connections. The first is the empty port.");
            }

            if (spec.Status.Connections.Count == 1)
            {
                throw new InvalidOperationException(where +
                    ".ports.status declares 1 connection. The first is the empty port, and a port needs a second to hold a controller.");
            }

            // Index 0 is always the empty port. HoldsController compares against it, and
            // ConnectionIndex returns indexes into this order.
            _connectionNames = new string[spec.Status.Connections.Count];
            _connectionValues = new byte[spec.Status.Connections.Count];
            for (int i = 0; i < _connectionNames.Length; i++)
            {
                PortConnectionSpec connection = Need(spec.Status.Connections[i], $"{where}.ports.status.connections[{i}]");
                _connectionNames[i] = RequireName(connection.Name, $"{where}.ports.status.connections[{i}]");
                _connectionValues[i] = ParseByte(connection.Value, $"{where}.ports.status.connections[{i}].value");
            }
            RequireUnique(_connectionNames, where + ".ports.status.connections");

            List<PortFlagSpec> flags = spec.Status.Flags ?? new List<PortFlagSpec>();
            _flagNames = new string[flags.Count];
            _flagValues = new byte[flags.Count];
            _flagDefaults = new bool[flags.Count];
            for (int i = 0; i < flags.Count; i++)
            {
                Need(flags[i], $"{where}.ports.status.flags[{i}]");
                _flagNames[i] = RequireName(flags[i].Name, $"{where}.ports.status.flags[{i}]");
                _flagValues[i] = ParseByte(flags[i].Value, $"{where}.ports.status.flags[{i}].value");
                _flagDefaults[i] = flags[i].Default;
                // The mask is the OR of every flag value. For example, flags 0x10 and 0x20 give
                // 0x30.
                _flagMask |= _flagValues[i];
            }
            RequireUnique(_flagNames, where + ".ports.status.flags");

            // A connection that shares a bit with a flag could be set by pressing that flag.
            foreach (byte connection in _connectionValues)
            {
                // With a mask of 0x30, connection 0x02 passes and 0x12 fails.
                if ((connection & _flagMask) != 0)
                {
                    throw new InvalidOperationException(where + ".ports.status: a connection shares bits with a flag.");
                }
            }

            // Two connections sharing a value cannot be told apart, and one sharing the empty
            // port's value would read as empty.
            for (int i = 1; i < _connectionValues.Length; i++)
            {
                for (int earlier = 0; earlier < i; earlier++)
                {
                    if (_connectionValues[i] == _connectionValues[earlier])
                    {
                        string duplicate = $"{where}.ports.status.connections[{i}].value 0x{_connectionValues[i]:X2}";
                        throw new InvalidOperationException(earlier == 0
                            ? duplicate + " is the empty port's, connections[0]'s, so a port holding it would read as empty."
                            : duplicate + $" repeats connections[{earlier}]'s. Each connection needs its own status bits.");
                    }
                }
            }
        }
        else
        {
            StatusByte = -1;
            _connectionNames = Array.Empty<string>();
            _connectionValues = Array.Empty<byte>();
            _flagNames = Array.Empty<string>();
            _flagValues = Array.Empty<byte>();
            _flagDefaults = Array.Empty<bool>();
        }

        if (spec.Data != null)
        {
            bool ok = TryParseRange(spec.Data, out int lo, out int hi);
            // With no status block, StatusByte is -1, and lo is at least 0 here, so the status
            // test cannot trip. For example, "2-5" in an 8-byte block passes unless the status
            // byte is 2 to 5.
            if (!ok || lo < 0 || hi >= Stride || lo > hi || (StatusByte >= lo && StatusByte <= hi))
            {
                throw new InvalidOperationException(
                    $"{where}.ports.data \"{spec.Data}\" must be a range inside the {Stride}-byte block that leaves out the status byte.");
            }

            DataLo = lo;
            DataHi = hi;
        }
        else
        {
            DataLo = -1;
            DataHi = -1;
        }

        List<PortSnapshotSpec> snapshots = spec.Snapshots ?? new List<PortSnapshotSpec>();
        _snapshots = new string[snapshots.Count];
        for (int i = 0; i < snapshots.Count; i++)
        {
            Need(snapshots[i], $"{where}.ports.snapshots[{i}]");
            _snapshots[i] = RequireName(snapshots[i].Name, $"{where}.ports.snapshots[{i}]");
            if (!string.Equals(snapshots[i].On, "connect", StringComparison.Ordinal))
            {
                throw new InvalidOperationException(
                    $"{where}.ports.snapshots[{i}].on \"{snapshots[i].On}\": only \"connect\" is defined.");
            }

            // This is checked inside the loop, so the error only comes when at least one snapshot
            // is declared.
            if (StatusByte < 0)
            {
                throw new InvalidOperationException(where + ".ports.snapshots need a status byte to see a connection.");
            }
        }

        RequireUnique(_snapshots, where + ".ports.snapshots");

        // The fields inside each block, checked against the block's own layout. A field must stay
        // inside the data bytes, when declared, and off the status byte.
        ExtendedReportSpec fields = new ExtendedReportSpec
        {
            ReportId = "",
            Size = Stride,
            Fields = spec.Fields
        };
        this.FieldSpec = fields;
        VendorBlobProgram.Check(fields, Stride, where + ".ports", output, true);
        VendorBlobProgram blob = VendorBlobProgram.Get(fields);
        for (int i = 0; i < blob.Fields.Length; i++)
        {
            ref readonly VendorBlobProgram.CompiledField field = ref blob.Fields[i];
            var (lo, hi) = VendorBlobProgram.Extent(in field, Stride);
            if ((DataLo >= 0 && (lo < DataLo || hi > DataHi)) ||
                (StatusByte >= lo && StatusByte <= hi))
            {
                throw new InvalidOperationException(
                    $"{where}.ports.fields[{i}] ('{field.Src.Type}') at bytes {lo}-{hi} is outside the block's " +
                    (DataLo >= 0 ? $"data bytes {DataLo}-{DataHi}." : $"bytes other than the status byte {StatusByte}."));
            }
        }
    }

    /// <summary>
    /// The semantics of the output fields, in declaration order. Null until
    /// <see cref="PrepareOutput"/> has run.
    /// </summary>
    private string[] _outputNames;
    private string[][] _outputKeys;

    /// <summary>
    /// The output fields' names, or nothing when <see cref="PrepareOutput"/> has not run.
    /// </summary>
    public IReadOnlyList<string> OutputNames => Volatile.Read(ref _outputNames) ?? Array.Empty<string>();

    /// <summary>
    /// Names the output fields and builds the keys <c>port{i}.{semantic}</c>, once.
    /// </summary>
    public void PrepareOutput(string where)
    {
        // The fields are built only once. Two racing callers may both build, but they produce
        // equal arrays.
        if (Volatile.Read(ref _outputNames) != null)
        {
            return;
        }

        VendorBlobProgram blob = VendorBlobProgram.Get(FieldSpec);
        string[] names = new string[blob.Fields.Length];
        for (int i = 0; i < blob.Fields.Length; i++)
        {
            ref readonly VendorBlobProgram.CompiledField field = ref blob.Fields[i];

            if (string.IsNullOrEmpty(field.Src.Semantic))
            {
                // Output always names a field, the applier and a reader both spell the key.
                throw new InvalidOperationException($"{where}.ports.fields[{i}] needs a semantic, the name its value is reported under.");
            }

            // B below 0 means the field has no fixed byte offset.
            int w = OutputWidth(field.Op);
            if (w == 0 || field.B < 0)
            {
                // A port's output fields are whole values at a fixed byte offset.
                throw new InvalidOperationException(
                    $"{where}.ports.fields[{i}] type '{field.Src.Type}' at a single byte offset is needed. A port's output " +
                    "fields are whole numbers: uint8, uint8-axis, uint8-trigger, uint16-le, int16-le.");
            }

            names[i] = field.Src.Semantic;
        }

        // Two fields claiming one semantic would share one key.
        RequireUnique(names, where + ".ports.fields semantics");

        // The key text is one-based. For example, port index 0 with semantic "rumble" gives
        // "port1.rumble".
        string[][] keys = new string[Count][];
        for (int p = 0; p < Count; p++)
        {
            keys[p] = new string[names.Length];
            for (int f = 0; f < names.Length; f++)
            {
                keys[p][f] = $"port{p + 1}.{names[f]}";
            }
        }

        // The keys are stored before the names are published by Volatile.Write. A reader that sees
        // non-null names therefore also sees the keys.
        _outputKeys = keys;
        Volatile.Write(ref _outputNames, names);
    }

    /// <summary>
    /// The width of an output value in bytes; 0 for a type that cannot be output.
    /// </summary>
    private static int OutputWidth(VendorBlobProgram.FieldOp op) => op switch
    {
        VendorBlobProgram.FieldOp.U8Axis or VendorBlobProgram.FieldOp.U8Trigger or VendorBlobProgram.FieldOp.U8Const => 1,
        VendorBlobProgram.FieldOp.U16 or VendorBlobProgram.FieldOp.I16 => 2,
        _ => 0,
    };

    /// <summary>The value a field at a fixed offset takes out of a block, as an int:
    /// sign-extended for a signed field, the declared bits isolated for a bitfield.</summary>
    public int ReadOutput(int field, ReadOnlySpan<byte> block)
    {
        // The block is one port's bytes, so cf.B counts from the block start. The field index
        // follows PrepareOutput's order.
        ref readonly VendorBlobProgram.CompiledField cf = ref VendorBlobProgram.Get(FieldSpec).Fields[field];
        switch (cf.Op)
        {
            case VendorBlobProgram.FieldOp.U16:
                // Little-endian: bytes 0x34, 0x12 give 0x1234.
                return block[cf.B] | (block[cf.B + 1] << 8);
            case VendorBlobProgram.FieldOp.I16:
                // The short cast sign-extends: bytes 0xFF, 0xFF give -1.
                return (short)(block[cf.B] | (block[cf.B + 1] << 8));
            default:
                {
                    int v = block[cf.B];
                    if (cf.HasBits)
                    {
                        // For example, byte 0xB4 with bits 2 to 4 gives (0xB4 >> 2) & 7 = 5.
                        v = (v >> cf.BitLo) & ((1 << (cf.BitHi - cf.BitLo + 1)) - 1);
                    }

                    return v;
                }
        }
    }

    /// <summary><c>port{i}.{semantic}</c>, port index zero-based, field the PrepareOutput index.</summary>
    public string OutputKey(int port, int field) => _outputKeys[port][field];

    /// <summary>Null when the spec declares no ports.</summary>
    public static PortLayout Of(ExtendedReportSpec spec, string where, bool output)
    {
        if (spec?.Ports == null)
        {
            return null;
        }

        // The layout is built once per spec. Later calls return it whatever where and output they
        // pass.
        if (spec.PortLayoutCache is PortLayout cached)
        {
            return cached;
        }

        var layout = new PortLayout(spec.Ports, spec.Size, spec.ReportIdByte, where, output);
        spec.PortLayoutCache = layout;
        return layout;
    }

    /// <summary>The byte a port's block starts at.</summary>
    public int BlockAt(int port) => Offset + (port * Stride);

    public int ConnectionIndex(string name)
    {
        int i = Array.IndexOf(_connectionNames, name);
        if (i < 0)
        {
            throw new ArgumentException($"'{name}' is not a connection this device declares: {string.Join(", ", _connectionNames)}.", nameof(name));
        }

        return i;
    }

    public int FlagIndex(string name)
    {
        int i = Array.IndexOf(_flagNames, name);
        if (i < 0)
        {
            throw new ArgumentException(
                $"'{name}' is not a flag this device declares: {(_flagNames.Length == 0 ? "none" : string.Join(", ", _flagNames))}.",
                nameof(name));
        }

        return i;
    }

    public bool FlagDefault(int i) => _flagDefaults[i];

    /// <summary>The status byte for a connection and which flags are pressed.</summary>
    public byte Status(int connection, ReadOnlySpan<bool> flagsOn)
    {
        // The connection and the flag bits are disjoint by the check in the constructor.
        byte status = _connectionValues[connection];
        for (int i = 0; i < _flagValues.Length; i++)
        {
            if (flagsOn[i])
            {
                status |= _flagValues[i];
            }
        }

        return status;
    }

    /// <summary>Whether a port's status says a controller is in it.</summary>
    public bool HoldsController(byte status) =>
        _connectionValues.Length != 0 && (byte)(status & ~_flagMask) != _connectionValues[0];

    internal static byte ParseByte(string hex, string where)
    {
        if (hex == null)
        {
            throw new InvalidOperationException(where + " is missing. It takes a hex byte such as \"0x10\".");
        }

        // "0x10", "0X10" and "10" all parse. "0x100" fails because it does not fit a byte.
        string digits = hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? hex.Substring(2) : hex;
        if (!byte.TryParse(digits, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out byte value))
        {
            throw new InvalidOperationException(where + " \"" + hex + "\" is not a hex byte.");
        }

        return value;
    }

    /// <summary>
    /// "3" gives 3 to 3, and "2-5" gives 2 to 5. A negative bound cannot be written, because its
    /// '-' splits the text and the empty part fails to parse. The order of lo and hi is left to the
    /// caller.
    /// </summary>
    internal static bool TryParseRange(string range, out int lo, out int hi)
    {
        lo = hi = -1;
        string[] parts = range.Split('-');
        if (parts.Length == 1 && int.TryParse(parts[0], out lo))
        {
            hi = lo;
            return true;
        }

        return parts.Length == 2 && int.TryParse(parts[0], out lo) && int.TryParse(parts[1], out hi);
    }

    private static T Need<T>(T value, string where) where T : class => value ?? throw new InvalidOperationException(where + " is null.");

    private static string RequireName(string name, string where)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException(where + " has no name.");
        }

        return name;
    }

    private static void RequireUnique(string[] names, string where)
    {
        // Ordinal comparison, so names differing only in case count as distinct.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (string n in names)
        {
            if (!seen.Add(n))
            {
                throw new InvalidOperationException(where + " names '" + n + "' twice.");
            }
        }
    }
}
