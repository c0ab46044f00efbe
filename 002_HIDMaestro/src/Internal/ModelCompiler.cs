/*
 * Validates a device model's groups and builds the CompiledModel from them, throwing a
 * FormException at the file key that is wrong. Compile builds the register table first, because
 * report conditions and programs are checked against it. It then checks the state block's size and
 * lowers its fields, and builds each input report and each live feature report in file order. Each
 * report program is lowered op by op by Lower into triples of op, file path and inner block paths.
 * ProgramForm then validates the program, and Path maps the paths in its errors back onto the
 * file's keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Internal;

/// <summary>
/// Turns a device model's groups into the <see cref="CompiledModel"/> the protocol runs over: the
/// registers protocol.state declares, the state block and the state program its fields lower to,
/// and each input report's and live feature report's program, validated by
/// <see cref="ProgramForm"/>. A form error is a <see cref="FormException"/> at the key it names.
/// </summary>
internal static class ModelCompiler
{
    public static CompiledModel Compile(DeviceModelGroups groups)
    {
        RegisterTable registers = Registers(groups.Protocol?.State);

        // With no state block the size is 0, and Program then refuses every report program, since
        // each one reads the block.
        int stateSize = groups.StateBlock?.Size ?? 0;
        // Only a declared block is range-checked: a block with size 0 throws here, and an absent
        // block passes with 0.
        if (groups.StateBlock is not null && stateSize is < 1 or > ProgramForm.MaxState)
            throw new FormException("$.stateBlock.size", $"{stateSize} is outside 1 to {ProgramForm.MaxState}");

        // The state program writes the block from HMGamepadState; a block whose fields do not lower
        // keeps the reason instead.
        ValidProgram? stateProgram = null;
        string stateReason = "";
        // A failure here is not thrown: stateProgram stays null and stateReason holds the path and
        // reason, so the model still compiles. With no fields the reason stays empty.
        if (groups.StateBlock?.Fields is { } fields)
        {
            ProgramSpec? spec = StateLowering.Lower(fields, stateSize, out stateReason);
            if (spec is not null)
            {
                try { stateProgram = ProgramForm.Validate(spec); }
                catch (FormException e) { stateReason = e.Path + ": " + e.Reason; }
            }
        }

        // A null report list gives an empty array, so the loop does not run.
        var layouts = new LayoutForm[groups.InputReports?.Count ?? 0];
        for (int i = 0; i < layouts.Length; i++)
        {
            string at = $"$.inputReports[{i}]";
            InputReportSpec r = groups.InputReports![i] ?? throw new FormException(at, "is null");
            if (string.IsNullOrEmpty(r.Name))
                throw new FormException(at + ".name", "an input report needs a name");
            // Each name is compared only with the layouts built before it, so the second report
            // that uses a name is the one blamed.
            for (int j = 0; j < i; j++)
                if (layouts[j].Name == r.Name)
                    throw new FormException(at + ".name", $"'{r.Name}' names two input reports");
            // A missing send value also fails here and is shown as an empty quoted string.
            SendRule send = r.Send switch
            {
                "clock" => SendRule.Clock,
                "change" => SendRule.Change,
                "submit" => SendRule.Submit,
                _ => throw new FormException(at + ".send", $"\"{r.Send}\" is not one of clock, change, submit"),
            };
            // Without a while key the layout's condition is null.
            Condition? when = r.While is null ? null : ConditionParser.Parse(r.While, registers, at + ".while");
            ValidProgram program = Program(r.Name, r.Size, r.Program, at, stateSize, registers);
            // A report with no reportId gets -1 from ReportId.
            layouts[i] = new LayoutForm(r.Name, ReportId(r.ReportId, at + ".reportId"), r.Size, when!, send, program);
        }

        var live = new ValidProgram[groups.LiveFeatureReports?.Count ?? 0];
        // liveIds runs parallel to live, and the two are stored together in the model.
        var liveIds = new int[live.Length];
        for (int i = 0; i < live.Length; i++)
        {
            string at = $"$.liveFeatureReports[{i}]";
            LiveFeatureReportSpec r = groups.LiveFeatureReports![i] ?? throw new FormException(at, "is null");
            liveIds[i] = ReportId(r.ReportId, at + ".reportId");
            // ReportId returns -1 only when the key is absent, so this makes the id required for a
            // live feature report.
            if (liveIds[i] < 0)
                throw new FormException(at + ".reportId", "a live feature report is answered by its report id");
            // The search covers only the entries before i. For example, two reports at 0x05 fail
            // on the second one.
            if (Array.IndexOf(liveIds, liveIds[i], 0, i) >= 0)
                throw new FormException(at + ".reportId", $"0x{liveIds[i]:X2} is answered by two live feature reports");
            // The program name comes from the id, so id 0x05 gives "feature05".
            live[i] = Program($"feature{liveIds[i]:X2}", r.Size, r.Program, at, stateSize, registers);
        }

        // The groups declare no counters, decoders or emit programs: those tables stay empty, and
        // an op or rule that names one is refused where it names it.
        return new CompiledModel
        {
            Registers = registers,
            CounterNames = [],
            CounterBits = [],
            CounterOn = [],
            CounterPeriodUs = [],
            CounterInitial = [],
            StateSize = stateSize,
            Layouts = layouts,
            Decoders = [],
            RuleEmits = [],
            LiveFeatures = live,
            LiveFeatureIds = liveIds,
            StateProgram = stateProgram,
            StateCodecReason = stateReason,
        };
    }

    /// <summary>protocol.state: each register's name, width, initial value and port-reset flag.</summary>
    private static RegisterTable Registers(List<RegisterSpec>? state)
    {
        // With no protocol.state, the model has no registers.
        if (state is null) return RegisterTable.Empty;
        var names = new string[state.Count];
        var bits = new int[state.Count];
        var initial = new uint[state.Count];
        var keep = new bool[state.Count];
        for (int i = 0; i < state.Count; i++)
        {
            string at = $"$.protocol.state[{i}]";
            RegisterSpec r = state[i] ?? throw new FormException(at, "is null");
            if (string.IsNullOrEmpty(r.Name)) throw new FormException(at + ".name", "a register needs a name");
            // Only names already stored are searched, so a duplicate is reported at its second
            // use.
            if (Array.IndexOf(names, r.Name, 0, i) >= 0)
                throw new FormException(at + ".name", $"'{r.Name}' names two registers");
            // A missing bits value fails too, because null matches neither bound.
            if (r.Bits is not (>= 1 and <= 32))
                throw new FormException(at + ".bits", "a register is 1 to 32 bits wide");
            names[i] = r.Name;
            bits[i] = r.Bits.Value;
            initial[i] = r.Initial?.Value ?? 0;
            // A width of 32 needs its own case: in C#, 1u << 32 shifts by 0 and gives 1, so the
            // mask would be 0. For 4 bits the mask is 0xF, and an initial of 0x1F is refused.
            uint mask = bits[i] == 32 ? uint.MaxValue : (1u << bits[i]) - 1;
            if ((initial[i] & ~mask) != 0)
                throw new FormException(at + ".initial", $"0x{initial[i]:X} does not fit {bits[i]} bits");
            // A register whose flag is absent is not kept on port reset.
            keep[i] = r.KeepOnPortReset ?? false;
        }
        return new RegisterTable(names, bits, initial, keep);
    }

    /// <summary>A report id as hex text, or -1 when absent.</summary>
    private static int ReportId(string? text, string at)
    {
        // An absent id is -1 and is not an error here; the live feature loop refuses it for its
        // own reports.
        if (text is null) return -1;
        // Report id 0 is refused, as is anything above one byte. For example, "0x00" and "0x100"
        // both throw.
        if (!ModelText.TryParseHex(text, out uint v) || v is 0 or > 0xFF)
            throw new FormException(at, $"\"{text}\" is not a report id from 0x01 to 0xFF");
        return (int)v;
    }

    /// <summary>
    /// One report program: its ops turned into Programs ops and validated, with ProgramForm's
    /// paths put back onto the keys the file wrote.
    /// </summary>
    private static ValidProgram Program(string name, int size, List<ProgramOpSpec>? specs, string at,
        int stateSize, RegisterTable registers)
    {
        if (specs is null) throw new FormException(at + ".program", "a report needs a program");
        // The error points at the missing stateBlock and names the report program that needed it.
        if (stateSize == 0)
            throw new FormException("$.stateBlock", $"{at}.program reads the state block, which the model does not declare");
        // Each op keeps the file path it came from. A when op also keeps the paths of its inner
        // ops, for Path to use.
        var ops = new List<(Op Op, string Path, string[] Inner)>();
        for (int k = 0; k < specs.Count; k++)
            Lower(specs[k], $"{at}.program[{k}]", registers, ops, inBlock: false);
        var spec = new ProgramSpec(name, size, stateSize, registers.Bits, [.. ops.Select(o => o.Op)]);
        try { return ProgramForm.Validate(spec); }
        catch (FormException e) { throw new FormException(Path(e.Path, at, ops), e.Reason, e); }
    }

    /// <summary>ProgramForm's "$.ops[n]…" path as the path of the key in the file.</summary>
    private static string Path(string path, string at, List<(Op Op, string Path, string[] Inner)> ops)
    {
        if (path == "$.size") return at + ".size";
        if (path == "$.stateSize") return "$.stateBlock.size";
        // For example, "$.registers[2].bits" becomes "$.protocol.state[2].bits".
        if (path.StartsWith("$.registers", StringComparison.Ordinal)) return "$.protocol.state" + path["$.registers".Length..];
        // A path that matches none of the forms, or an op index past the list, falls back to the
        // report's program key.
        if (!TryIndex(path, "$.ops[", out int n, out string rest) || n >= ops.Count) return at + ".program";
        var (_, own, inner) = ops[n];
        // A path into a when block resolves through the recorded inner paths. For example,
        // "$.ops[3].ops[1].to" becomes the path of that block's second op plus ".to".
        if (TryIndex(rest, ".ops[", out int m, out string tail) && m < inner.Length) return inner[m] + tail;
        return own + rest;
    }

    /// <summary>
    /// Reads the digits between the prefix and the next ']' and returns what follows. For example,
    /// "$.ops[12].to" with prefix "$.ops[" gives 12 and ".to". NumberStyles.None refuses signs and
    /// spaces.
    /// </summary>
    private static bool TryIndex(string path, string prefix, out int index, out string rest)
    {
        index = -1;
        rest = "";
        if (!path.StartsWith(prefix, StringComparison.Ordinal)) return false;
        int close = path.IndexOf(']', prefix.Length);
        if (close < 0 || !int.TryParse(path.AsSpan(prefix.Length, close - prefix.Length), NumberStyles.None,
                CultureInfo.InvariantCulture, out index)) return false;
        rest = path[(close + 1)..];
        return true;
    }

    /// <summary>The op names a program op key can carry, in the order the form lists them.</summary>
    private static readonly string[] s_opKeys = ["const", "copy", "bits", "xor", "swap16", "field", "lookup", "hat8", "pack12", "counter", "when"];

    /// <summary>
    /// One program op: exactly one op key, and only the argument keys that op reads. A const with
    /// several offsets gives one ConstOp per offset.
    /// </summary>
    private static void Lower(ProgramOpSpec s, string at, RegisterTable registers,
        List<(Op Op, string Path, string[] Inner)> ops, bool inBlock)
    {
        if (s is null) throw new FormException(at, "is null");
        var set = new List<string>();
        if (s.Const is not null) set.Add("const");
        if (s.Copy is not null) set.Add("copy");
        if (s.Bits is not null) set.Add("bits");
        if (s.Xor is not null) set.Add("xor");
        if (s.Swap16 is not null) set.Add("swap16");
        if (s.Field is not null) set.Add("field");
        if (s.Lookup is not null) set.Add("lookup");
        if (s.Hat8 is not null) set.Add("hat8");
        if (s.Pack12 is not null) set.Add("pack12");
        if (s.Counter is not null) set.Add("counter");
        if (s.When is not null) set.Add("when");
        // An op that sets no op key fails here, as does one that sets two.
        if (set.Count != 1)
            throw new FormException(at, "an op gives exactly one of " + string.Join(", ", s_opKeys));
        string kind = set[0];
        // Stray argument keys are refused before the op's own checks run.
        Args(s, at, kind);

        switch (kind)
        {
            case "const":
                foreach ((string offset, string hex) in s.Const!)
                {
                    string cat = FormException.Member(at + ".const", offset);
                    // Offsets are plain decimal digits, so "-1" and " 2" are refused.
                    if (!int.TryParse(offset, NumberStyles.None, CultureInfo.InvariantCulture, out int dst))
                        throw new FormException(cat, "a constant is keyed by its report offset");
                    // Each offset becomes its own ConstOp, with its own member path for errors.
                    ops.Add((new ConstOp(dst, Bytes(hex, cat)), cat, []));
                }
                // An empty const adds nothing in the loop, so it is caught afterwards.
                if (s.Const!.Count == 0) throw new FormException(at + ".const", "names no bytes");
                break;
            case "copy":
            {
                (int lo, int hi) = Range(s.Copy!, at + ".copy");
                // Ranges are inclusive, so "2-5" copies 4 bytes from offset 2.
                ops.Add((new CopyOp(lo, To(s, at), hi - lo + 1), at, []));
                break;
            }
            case "bits":
            {
                var moves = new List<int>();
                for (int i = 0; i < s.Bits!.Count; i++)
                {
                    // Each pair is flattened into alternating state and report bits, so
                    // [[3,0],[4,1]] becomes [3,0,4,1].
                    if (s.Bits[i] is not { Count: 2 } pair)
                        throw new FormException($"{at}.bits[{i}]", "a move is a [state bit, report bit] pair");
                    moves.Add(pair[0]);
                    moves.Add(pair[1]);
                }
                ops.Add((new BitsOp([.. moves]), at, []));
                break;
            }
            case "xor":
            {
                (int lo, int hi) = Range(s.Xor!, at + ".xor");
                // The mask is required and must parse to exactly one byte.
                byte mask = Byte(s.Mask ?? throw new FormException(at + ".mask", "an xor needs its mask"), at + ".mask");
                ops.Add((new XorOp(lo, To(s, at), hi - lo + 1, mask), at, []));
                break;
            }
            case "swap16":
            {
                (int lo, int hi) = Range(s.Swap16!, at + ".swap16");
                // A range of even length is needed: "2-5" gives 4 bytes, which is 2 words, while
                // "2-4" is refused.
                if ((hi - lo + 1) % 2 != 0)
                    throw new FormException(at + ".swap16", $"\"{s.Swap16}\" is not whole 16-bit words");
                ops.Add((new Swap16Op(lo, To(s, at), (hi - lo + 1) / 2), at, []));
                break;
            }
            case "field":
            {
                Src from = Read(s.Field!, at + ".field");
                // With no clamp the bounds are ±1073741823, which is 2^30 - 1.
                int min = -((1 << 30) - 1), max = (1 << 30) - 1;
                if (s.Clamp is not null)
                {
                    if (s.Clamp.Count != 2) throw new FormException(at + ".clamp", "a clamp is [min, max]");
                    (min, max) = (s.Clamp[0], s.Clamp[1]);
                }
                // With no overflow key the field clamps.
                bool wrap = s.Overflow switch
                {
                    null or "clamp" => false,
                    "wrap" => true,
                    _ => throw new FormException(at + ".overflow", $"\"{s.Overflow}\" is not one of clamp, wrap"),
                };
                if (wrap && s.Clamp is not null)
                    throw new FormException(at + ".clamp", "a field that wraps is not clamped");
                ScaleSpec scale = s.Scale ?? new ScaleSpec(1, 1);
                // The width defaults from the source: a 16-bit word read writes 2 bytes, and a
                // byte or single-bit read writes 1.
                int bytes = s.Bytes ?? (from.Bits > 8 ? 2 : 1);
                ops.Add((new FieldOp(from, s.Center ?? 0, s.Negate ?? false, scale.Num, scale.Den, s.Offset ?? 0,
                    min, max, wrap, To(s, at), bytes, BigEndian(s.Order, at + ".order")), at, []));
                break;
            }
            case "lookup":
            {
                Src from = Read(s.Lookup!, at + ".lookup");
                // Only a word read with order "be" is refused. Any other read passes its bit
                // offset and width.
                if (from.BigEndianWord) throw new FormException(at + ".lookup", "a lookup reads bits");
                if (s.Table is null) throw new FormException(at + ".table", "a lookup needs its table");
                ops.Add((new LookupOp(from.BitOffset, from.Bits, To(s, at), Bytes(s.Table, at + ".table")), at, []));
                break;
            }
            case "hat8":
            {
                // Exactly two reads, x then y, each with its own indexed path.
                if (s.Hat8!.Count != 2) throw new FormException(at + ".hat8", "a hat reads [x, y]");
                if (s.Table is null) throw new FormException(at + ".table", "a hat needs its table");
                ops.Add((new Hat8Op(Read(s.Hat8[0], at + ".hat8[0]"), Read(s.Hat8[1], at + ".hat8[1]"), s.Center ?? 0,
                    s.Deadzone ?? 0, s.YUp ?? false, Bytes(s.Table, at + ".table"), To(s, at)), at, []));
                break;
            }
            case "pack12":
                // Exactly two values, packed in x, y order.
                if (s.Pack12!.Count != 2) throw new FormException(at + ".pack12", "a 12-bit pair packs [x, y]");
                ops.Add((new Pack12Op(s.Pack12[0], s.Pack12[1], To(s, at)), at, []));
                break;
            case "counter":
            {
                // A counter names one protocol.counters declares, and the model declares none.
                throw new FormException(at + ".counter", $"names '{s.Counter}', which protocol.counters does not declare");
            }
            case "when":
            {
                // Blocks nest only one level deep: inner ops are lowered with inBlock set, so a
                // when inside a when is refused.
                if (inBlock) throw new FormException(at + ".when", "a conditional block holds no block");
                Condition cond = ConditionParser.Parse(s.When!, registers, at + ".when");
                if (s.Ops is null) throw new FormException(at + ".ops", "a block needs an op");
                var inner = new List<(Op Op, string Path, string[] Inner)>();
                for (int i = 0; i < s.Ops.Count; i++)
                    Lower(s.Ops[i], $"{at}.ops[{i}]", registers, inner, inBlock: true);
                // The block is a single op, and the recorded inner paths let Path resolve
                // "$.ops[n].ops[m]".
                ops.Add((new WhenOp(cond, [.. inner.Select(o => o.Op)]), at, [.. inner.Select(o => o.Path)]));
                break;
            }
        }
    }

    /// <summary>
    /// The argument keys each op reads. A key set on an op that does not read it is refused,
    /// and so is "at", which no op reads.
    /// </summary>
    private static void Args(ProgramOpSpec s, string at, string kind)
    {
        // A when op reads only "ops". No list includes "at", so it is refused on every op.
        string[] reads = kind switch
        {
            "const" => [],
            "copy" or "swap16" or "pack12" => ["to"],
            "bits" => [],
            "xor" => ["to", "mask"],
            "field" => ["to", "center", "negate", "scale", "offset", "clamp", "overflow", "bytes", "order"],
            "lookup" => ["to", "table"],
            "hat8" => ["to", "center", "table", "deadzone", "yUp"],
            "counter" => ["to", "width", "scale", "add", "order"],
            _ => ["ops"],
        };
        // Every argument key that is set is checked against the op's list, in this order, and the
        // first stray key is the one reported.
        foreach ((string key, object? value) in new (string, object?)[]
        {
            ("ops", s.Ops), ("to", s.To), ("at", s.At), ("mask", s.Mask), ("center", s.Center),
            ("negate", s.Negate), ("scale", s.Scale), ("offset", s.Offset), ("clamp", s.Clamp),
            ("overflow", s.Overflow), ("bytes", s.Bytes), ("order", s.Order), ("width", s.Width),
            ("add", s.Add), ("table", s.Table), ("deadzone", s.Deadzone), ("yUp", s.YUp),
        })
            if (value is not null && Array.IndexOf(reads, key) < 0)
                throw new FormException($"{at}.{key}", $"does not go with {kind}");
    }

    /// <summary>
    /// Every op that writes needs an explicit report offset; there is no default.
    /// </summary>
    private static int To(ProgramOpSpec s, string at) =>
        s.To ?? throw new FormException(at + ".to", "names no report offset to write at");

    /// <summary>A read: a byte, a 16-bit word (big-endian with order "be"), or a bit run from a bit.</summary>
    private static Src Read(ReadSpec r, string at)
    {
        if (r is null) throw new FormException(at, "is null");
        // A word read starts at bit word * 8 and is 16 bits wide, so word 3 starts at bit 24.
        if (r.Word is { } word)
        {
            if (r.Bit is not null || r.Bits is not null || r.Byte is not null)
                throw new FormException(at + ".word", "a word read gives no byte, bit or bits");
            return new Src(word * 8, 16, BigEndian(r.Order, at + ".order"));
        }
        // Byte and bit reads have no byte order.
        if (r.Order is not null) throw new FormException(at + ".order", "goes with a word read");
        if (r.Byte is null && r.Bit is null) throw new FormException(at, "names no byte, bit or word to read");
        // A byte read defaults to 8 bits and a bit read to 1. The offset is byte * 8 + bit, so
        // byte 2, bit 5 starts at bit 21.
        int bits = r.Bits ?? (r.Bit is null ? 8 : 1);
        return new Src((r.Byte ?? 0) * 8 + (r.Bit ?? 0), bits);
    }

    private static (int, int) Range(string text, string at) =>
        ModelText.TryParseRange(text, out int lo, out int hi) ? (lo, hi)
            : throw new FormException(at, $"\"{text}\" is not a byte range such as \"2-5\"");

    /// <summary>
    /// With no order key, values are little-endian.
    /// </summary>
    private static bool BigEndian(string? order, string at) => order switch
    {
        null or "le" => false,
        "be" => true,
        _ => throw new FormException(at, $"\"{order}\" is not le or be"),
    };

    private static byte[] Bytes(string text, string at) =>
        ModelText.TryParseBytes(text, out byte[] bytes) ? bytes : throw new FormException(at, $"\"{text}\" is not hex bytes");

    /// <summary>
    /// The text must parse to exactly one byte, so "01 02" is refused.
    /// </summary>
    private static byte Byte(string text, string at) =>
        ModelText.TryParseBytes(text, out byte[] b) && b.Length == 1 ? b[0]
            : throw new FormException(at, $"\"{text}\" is not one hex byte");
}
