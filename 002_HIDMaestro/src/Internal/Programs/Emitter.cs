using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Internal.Programs;

/// <summary>Renders validated programs as C# kernels, and the generated file
/// that indexes every kernel by the hash of its program.</summary>
internal static class Emitter
{
    private const string Slashes = "//";
    private static string F(FormattableString s) => s.ToString(Inv);

    public static string EmitKernel(ValidProgram v, PathMutation mutation = PathMutation.None,
        string? name = null)
    {
        name ??= v.KernelName;
        int size = v.Spec.Size;
        bool narrowed = false;
        bool dropped = false;
        var sb = new StringBuilder();
        sb.AppendLine(F($"    // {v.Spec.Name}{(mutation == PathMutation.None ? "" : $", mutated: {mutation}")}"));
        sb.AppendLine(mutation == PathMutation.NotInlined
            ? "    [MethodImpl(MethodImplOptions.NoInlining)]"
            : "    [MethodImpl(MethodImplOptions.AggressiveInlining)]");
        sb.AppendLine(F($"    public static unsafe void {name}(byte* s, byte* d, uint* r, uint* c)"));
        sb.AppendLine("    {");

        // The overlaps. Bitwise combining is the only way two writes reach one
        // byte, so these become OR terms after the template.
        var orTerms = new List<string>?[size];
        var whole = new bool[size];
        var tables = new List<string>();
        var lines = new List<string>();
        var tableByContent = new Dictionary<string, string>();
        int tableNo = 0;

        string Src(Src s)
        {
            if (mutation == PathMutation.ReadOneBitNarrower && !narrowed && !s.BigEndianWord && s.Bits > 1)
            {
                narrowed = true;
                var shorter = s with { Bits = s.Bits - 1 };
                return Read(shorter);
            }
            return Read(s);
        }

        string Table(byte[] content)
        {
            string hex = Convert.ToHexString(content);
            if (tableByContent.TryGetValue(hex, out var known)) return known;
            string tname = F($"T{name}_{tableNo++}");
            tables.Add(F($"    static ReadOnlySpan<byte> {tname} => new byte[] {{ {string.Join(", ", content.Select(x => F($"0x{x:X2}")))} }};"));
            return tableByContent[hex] = tname;
        }

        void Or(int dst, string term) => (orTerms[dst] ??= new List<string>()).Add(term);

        foreach (var op in v.Unconditional)
        {
            switch (op)
            {
                case BitsOp b:
                    // One term per destination byte, source byte and shift: most
                    // reports are a row of switches, several bits of one source
                    // byte landing in the same destination byte, and the reader
                    // should see the byte assembled.
                    var byDst = new SortedDictionary<(int, int, int), int>();
                    for (int i = 0; i < b.Moves.Length; i += 2)
                    {
                        int s = b.Moves[i], d = b.Moves[i + 1];
                        var key = (d >> 3, s >> 3, (s & 7) - (d & 7));
                        byDst[key] = (byDst.TryGetValue(key, out int m) ? m : 0) | 1 << (d & 7);
                    }
                    foreach (var ((dstByte, srcByte, delta), mask) in byDst)
                    {
                        if (mutation == PathMutation.MaskedShiftDropped && !dropped && delta != 0)
                        {
                            dropped = true;
                            continue;
                        }
                        var expr = delta > 0 ? F($"((s[{srcByte}] >> {delta}) & 0x{mask:X2})")
                            : delta < 0 ? F($"((s[{srcByte}] << {-delta}) & 0x{mask:X2})")
                            : F($"(s[{srcByte}] & 0x{mask:X2})");
                        Or(dstByte, expr);
                    }
                    break;
                case LookupOp k:
                    string table = Table(k.Table);
                    int ls = k.SrcBit >> 3, lr = k.SrcBit & 7, li = (1 << k.Bits) - 1;
                    Or(k.Dst, lr > 0 ? F($"{table}[(s[{ls}] >> {lr}) & 0x{li:X}]") : F($"{table}[s[{ls}] & 0x{li:X}]"));
                    break;
                case XorOp x:
                    for (int i = 0; i < x.Len; i++)
                        Or(x.Dst + i, F($"(s[{x.Src + i}] ^ 0x{x.Mask:X2})"));
                    break;
                case CopyOp cp:
                    for (int i = 0; i < cp.Len; i++) whole[cp.Dst + i] = true;
                    lines.Add(F(
                        $"        Unsafe.CopyBlockUnaligned(d + {cp.Dst}, s + {cp.Src}, {cp.Len});"));
                    break;
                case Swap16Op sw:
                    for (int i = 0; i < sw.Words; i++)
                    {
                        whole[sw.Dst + 2 * i] = whole[sw.Dst + 2 * i + 1] = true;
                        lines.Add(F(
                            $"        d[{sw.Dst + 2 * i}] = s[{sw.Src + 2 * i + 1}]; d[{sw.Dst + 2 * i + 1}] = s[{sw.Src + 2 * i}];"));
                    }
                    break;
                case FieldOp dv:
                    for (int i = 0; i < dv.OutBytes; i++) whole[dv.Dst + i] = true;
                    lines.Add("        {");
                    lines.Add(F($"            int v = {Src(dv.From)} - {dv.Center};"));
                    if (dv.Negate) lines.Add("            v = -v;");
                    if (dv.Num != 1 || dv.Den != 1)
                    {
                        // An int multiply where the extremes of the field cannot
                        // overflow it, a long one where they might.
                        long dWidth = dv.From.BigEndianWord ? 65535
                            : (1L << dv.From.Bits) - 1;
                        long dMax = Math.Max(Math.Abs(0 - (long)dv.Center),
                            Math.Abs(dWidth - (long)dv.Center));
                        lines.Add(dMax * Math.Abs((long)dv.Num) < int.MaxValue
                            ? F($"            v = v * {dv.Num} / {dv.Den};")
                            : F($"            v = (int)((long)v * {dv.Num} / {dv.Den});"));
                    }
                    if (dv.Offset != 0) lines.Add(F($"            v += {dv.Offset};"));
                    lines.Add(dv.Wrap16 ? "            v &= 0xFFFF;"
                        : F($"            {{ int t = v - {dv.Min}; v = {dv.Min} + (t & ~(t >> 31)); t = {dv.Max} - v; v = {dv.Max} - (t & ~(t >> 31)); }}"));
                    if (dv.OutBytes == 1)
                        lines.Add(F($"            d[{dv.Dst}] = (byte)v;"));
                    else if (!dv.OutBigEndian)
                        lines.Add(F($"            d[{dv.Dst}] = (byte)v; d[{dv.Dst + 1}] = (byte)(v >> 8);"));
                    else
                        lines.Add(F($"            d[{dv.Dst}] = (byte)(v >> 8); d[{dv.Dst + 1}] = (byte)v;"));
                    lines.Add("        }");
                    break;
                case Pack12Op pk:
                    for (int i = 0; i < 3; i++) whole[pk.Dst + i] = true;
                    lines.Add("        {");
                    lines.Add(F(
                        $"            uint x = Unsafe.ReadUnaligned<ushort>(s + {pk.SrcX}), y = Unsafe.ReadUnaligned<ushort>(s + {pk.SrcY});"));
                    lines.Add(F(
                        $"            d[{pk.Dst}] = (byte)x; d[{pk.Dst + 1}] = (byte)(((x >> 8) & 0x0F) | ((y & 0x0F) << 4)); d[{pk.Dst + 2}] = (byte)(y >> 4);"));
                    lines.Add("        }");
                    break;
                case CounterOp co:
                    for (int i = 0; i < co.Width; i++) whole[co.Dst + i] = true;
                    lines.AddRange(Counter(co, "        "));
                    break;
                case Hat8Op hop:
                    whole[hop.Dst] = true;
                    string hat = Table(hop.Table9);
                    lines.Add("        {");
                    lines.Add(F(
                        $"            int x = {Src(hop.X)} - {hop.Center}, y = {Src(hop.Y)} - {hop.Center};"));
                    if (!hop.YUp) lines.Add("            y = -y;");
                    lines.Add("            int sector;");
                    lines.Add(F(
                        $"            if ((long)x * x + (long)y * y <= {(long)hop.Deadzone * hop.Deadzone}L) sector = 8;"));
                    lines.Add("            else");
                    lines.Add("            {");
                    lines.Add("                int ax = x < 0 ? -x : x, ay = y < 0 ? -y : y;");
                    lines.Add("                bool mostlyY = (long)ax * 1000000 < (long)ay * 2414214;");
                    lines.Add("                bool mostlyX = (long)ay * 1000000 < (long)ax * 2414214;");
                    lines.Add(
                        "                if (mostlyY && (long)ax * 1000000 <= (long)ay * 414214) sector = y > 0 ? 0 : 4;");
                    lines.Add(
                        "                else if (mostlyX && (long)ay * 1000000 <= (long)ax * 414214) sector = x > 0 ? 2 : 6;");
                    lines.Add("                else sector = x > 0 ? (y > 0 ? 1 : 3) : (y > 0 ? 7 : 5);");
                    lines.Add("            }");
                    lines.Add(F($"            d[{hop.Dst}] = {hat}[sector];"));
                    lines.Add("        }");
                    break;
                case MaxOfOp mo:
                    whole[mo.Dst] = true;
                    lines.Add("        {");
                    lines.Add("            uint m = 0, x;");
                    foreach (var term in mo.Terms)
                    {
                        string t = Table(term.Table);
                        var partslist = new List<string>();
                        int b = 0;
                        foreach (var p in term.Parts)
                        {
                            partslist.Add(b == 0 ? F($"(uint){Src(p)}") : F($"((uint){Src(p)} << {b})"));
                            b += p.Bits;
                        }
                        lines.Add(F(
                            $"            x = {t}[(int)({string.Join(" | ", partslist)})]; {{ int g = (int)x - (int)m; m += (uint)(g & ~(g >> 31)); }}"));
                    }
                    lines.Add(F($"            d[{mo.Dst}] = (byte)m;"));
                    lines.Add("        }");
                    break;
                default:
                    throw new InvalidOperationException("no emission for " + op.GetType().Name);
            }
        }

        var blocks = new List<string>();
        foreach (var w in v.Blocks)
        {
            blocks.Add(F($"        if ({Cond(w.Cond)})"));
            blocks.Add("        {");
            foreach (var op in w.Ops)
            {
                switch (op)
                {
                    case ConstOp co:
                        for (int i = 0; i < co.Bytes.Length; i++)
                            blocks.Add(F($"            d[{co.At + i}] = 0x{co.Bytes[i]:X2};"));
                        break;
                    case CopyOp cp:
                        blocks.Add(F(
                            $"            Unsafe.CopyBlockUnaligned(d + {cp.Dst}, s + {cp.Src}, {cp.Len});"));
                        break;
                    case CounterOp co:
                        blocks.AddRange(Counter(co, "            "));
                        break;
                    default:
                        throw new InvalidOperationException("no block emission for " + op.GetType().Name);
                }
            }
            blocks.Add("        }");
        }

        // The template first, an OR instead where another op reaches the
        // byte, then the unconditional lines and the blocks in the order the
        // mutation asks for.
        var head = Head(v.Template, size, whole, orTerms, mutation);
        sb.Append(string.Join("\n", head)).Append('\n');
        if (mutation == PathMutation.BlocksFirst)
        {
            sb.Append(string.Join("\n", blocks)).Append('\n');
            sb.Append(string.Join("\n", lines)).Append('\n');
        }
        else
        {
            sb.Append(string.Join("\n", lines)).Append('\n');
            sb.Append(string.Join("\n", blocks)).Append('\n');
        }
        sb.AppendLine("    }");
        foreach (var t in tables) sb.AppendLine(t);
        return sb.ToString();
    }

    /// <summary>The template as the cheapest run of stores: 16 bytes through
    /// Vector128.Create, then 8, 4, 2 or 1; a run the path settles entirely is
    /// skipped, and a byte with OR terms is combined with them.</summary>
    private static List<string> Head(byte[] template, int size, bool[] whole, List<string>?[] orTerms,
        PathMutation mutation)
    {
        var head = new List<string>();
        // The bytes a path settles itself, either as a whole or under an OR,
        // are left out of the template.
        bool Skip(int at, int len)
        {
            for (int p = at; p < at + len; p++)
                if (!whole[p] && orTerms[p] is null) return false;
            return true;
        }
        if (mutation == PathMutation.ZeroTemplateSkipped)
        {
            // No broadcast at all, only the template's nonzero bytes are stored.
            for (int i = 0; i < size; i++)
                if (!whole[i] && orTerms[i] is null && template[i] != 0)
                    head.Add(F($"        d[{i}] = 0x{template[i]:X2};"));
        }
        else
        {
            int at = 0;
            while (at < size)
            {
                int runLen = size - at;
                if (runLen >= 16)
                {
                    if (!Skip(at, 16))
                    {
                        ulong lo = 0, hi = 0;
                        for (int i = 0; i < 8; i++)
                        {
                            lo |= (ulong)template[at + i] << 8 * i;
                            hi |= (ulong)template[at + 8 + i] << 8 * i;
                        }
                        head.Add(F($"        Unsafe.WriteUnaligned(d + {at}, Vector128.Create(0x{lo:X}UL, 0x{hi:X}UL));"));
                    }
                    at += 16;
                    continue;
                }
                int w = runLen >= 8 ? 8 : runLen >= 4 ? 4 : runLen >= 2 ? 2 : 1;
                if (Skip(at, w))
                {
                    at += w;
                    continue;
                }
                ulong v = 0;
                for (int i = 0; i < w; i++) v |= (ulong)template[at + i] << 8 * i;
                string ty = w == 8 ? "ulong" : w == 4 ? "uint" : w == 2 ? "ushort" : "byte";
                head.Add(F($"        *({ty}*)(d + {at}) = ({ty})0x{v:X}UL;"));
                at += w;
            }
        }
        for (int i = 0; i < size; i++)
            if (orTerms[i] is { } ol)
                head.Add(F($"        d[{i}] = (byte)(0x{template[i]:X2} | {string.Join(" | ", ol)});"));
        return head;
    }

    /// <summary>A state program's kernel: the same kind of stores, read from the
    /// gamepad state and its float slots instead of a report.</summary>
    public static string EmitStateKernel(ValidProgram v, string? name = null)
    {
        name ??= v.KernelName;
        int size = v.Spec.Size;
        var orTerms = new List<string>?[size];
        var whole = new bool[size];
        void AddOr(int dst, string term) => (orTerms[dst] ??= new List<string>()).Add(term);
        void Whole(int cfg, int cls) { for (int i = 0; i < cls; i++) whole[cfg + i] = true; }

        var lines = new List<string>();
        var after = new List<string>();
        var tables = new List<string>();
        bool needButtons = false, needHat = false, needResolved = false;

        foreach (var op in v.Unconditional)
        {
            switch (op)
            {
                case GpRawOp r:
                    Whole(r.Dst, r.Bytes);
                    lines.Add(F($"        {{ uint v = (uint){RawSource(r.Src)};"));
                    for (int i = 0; i < r.Bytes; i++)
                        lines.Add(F($"          d[{r.Dst + i}] = (byte)(v >> {8 * i});"));
                    lines.Add("        }");
                    break;
                case GpPressureOp p:
                    Whole(p.Dst, 1);
                    var (pField, pBit) = Pressure(p.Button);
                    if (p.Button >= GpPressure.DpadUp) needHat = true;
                    else needButtons = true;
                    lines.Add(F($"        {{ byte p = st.{pField}; d[{p.Dst}] = p != 0 ? p : ({pBit} ? (byte)255 : (byte)0); }}"));
                    break;
                case GpTableOp t:
                    string tbl = F($"T{name}_{tables.Count}");
                    tables.Add(F($"    static ReadOnlySpan<byte> {tbl} => new byte[] {{ {string.Join(", ", t.Table.Select(x => F($"0x{x:X2}")))} }};"));
                    string expr = F($"{tbl}[(byte)st.{t.Src}]");
                    if (t.Charging >= 0) expr = F($"(st.BatteryCharging ? 0x{t.Charging:X2} : {expr})");
                    if (t.Full >= 0) expr = F($"(st.BatteryFull ? 0x{t.Full:X2} : {expr})");
                    if (t.Whole)
                    {
                        Whole(t.Dst, 1);
                        lines.Add(F($"        d[{t.Dst}] = (byte){expr};"));
                    }
                    else
                    {
                        int smask = ((1 << (t.BitHi - t.BitLo + 1)) - 1) << t.BitLo;
                        AddOr(t.Dst, F($"(((uint){expr} << {t.BitLo}) & 0x{smask:X2}u)"));
                    }
                    break;
                case GpFingerOp f:
                    Whole(f.Dst, 4);
                    int fi = f.Finger;
                    lines.Add(F($"        {{ uint x = st.TouchpadFinger{fi}X, y = st.TouchpadFinger{fi}Y;"));
                    lines.Add(F($"          d[{f.Dst}] = (byte)((st.TouchpadFinger{fi}Id & 0x7F) | (st.TouchpadFinger{fi}Active ? 0x00 : 0x80));"));
                    lines.Add(F($"          d[{f.Dst + 1}] = (byte)x; d[{f.Dst + 2}] = (byte)(((x >> 8) & 0x0F) | ((y & 0x0F) << 4)); d[{f.Dst + 3}] = (byte)(y >> 4); }}"));
                    break;
                case GpPadOp pa:
                    Whole(pa.Dst, 2);
                    int pad = pa.Pad;
                    string helper = pa.IsY ? "Y" : "X";
                    string scale = pa.IsY ? "1079f" : "1919f";
                    int slot = (pa.Pad == 0 ? 0 : 2) + (pa.IsY ? 1 : 0);
                    lines.Add("        {");
                    lines.Add("          short v;");
                    lines.Add(F($"          if (st.TouchpadFinger{pad}Active)"));
                    lines.Add("          {");
                    lines.Add(F($"            float unit = Math.Clamp(st.TouchpadFinger{pad}{helper} / {scale}, 0f, 1f) - 0.5f;"));
                    if (pa.Invert) lines.Add("            unit = -unit;");
                    lines.Add("            v = (short)Math.Clamp((int)Math.Round(unit * 2f * 32767f), -32767, 32767);");
                    lines.Add("          }");
                    lines.Add(pa.OrStick ? F($"          else v = (short)global::HIDMaestro.Internal.WireArith.Linear(sl[{slot}], {pa.Min}, {pa.Max}, {(pa.Invert ? "true" : "false")}, 0.5);")
                                      : "          else v = 0;");
                    lines.Add(F($"          d[{pa.Dst}] = (byte)v; d[{pa.Dst + 1}] = (byte)(v >> 8);"));
                    lines.Add("        }");
                    break;
                case GpPadPressureOp q:
                    Whole(q.Dst, 2);
                    lines.Add(F($"        {{ float p = st.TouchpadFinger{q.Finger}Pressure;"));
                lines.Add(F($"          int v = global::HIDMaestro.Internal.WireArith.Linear(p > 0 ? p : st.TouchpadFinger{q.Finger}Active ? 1.0 : 0.0, {q.Min}, {q.Max}, false, 0);"));
                    lines.Add(F($"          d[{q.Dst}] = (byte)v; d[{q.Dst + 1}] = (byte)(v >> 8); }}"));
                    break;
                case GpTriggerBitOp tb:
                AddOr(tb.Bit >> 3, F($"(global::HIDMaestro.Internal.WireArith.Linear(sl[{(byte)tb.Src}], 0, {tb.Max}, false, 0) >= {tb.At} ? 0x{1 << (tb.Bit & 7):X2}u : 0u)"));
                    break;
                case GpTenBitOp ten:
                    Whole(ten.Dst, 2);
                    lines.Add(F($"        {{ int delta = (int)Math.Round((double){RawSource(ten.Src)} * {ten.Resolution} / {ten.SourceResolution}, MidpointRounding.AwayFromZero);"));
                    lines.Add(F($"          int v = Math.Clamp({ten.Center} {(ten.Invert ? "-" : "+")} delta, 0, 1023); d[{ten.Dst}] = (byte)(v >> 8); d[{ten.Dst + 1}] = (byte)v; }}"));
                    break;
                case CounterOp chk:
                    Whole(chk.Dst, chk.Width);
                    lines.AddRange(Counter(chk, "        "));
                    break;
                case GpCrc32Op crc:
                    Whole(crc.Dst, 4);
                    uint baked = Crc32.Update(0xFFFFFFFFu, crc.Prefix);
                    // The fixed prefix is folded in here; the report's own span
                    // is hashed at run time, after every other store.
                    after.Add(F($"        {{ uint crc = global::HIDMaestro.Internal.Programs.Crc32.Update(0x{baked:X8}u, d + {crc.From}, {Math.Max(0, crc.To - crc.From + 1)}) ^ 0xFFFFFFFFu;"));
                    after.Add(F($"          d[{crc.Dst}] = (byte)crc; d[{crc.Dst+1}] = (byte)(crc >> 8); d[{crc.Dst+2}] = (byte)(crc >> 16); d[{crc.Dst+3}] = (byte)(crc >> 24); }}"));
                    break;
                case GpButtonsOp b:
                    needButtons = true;
                    // One term per destination byte and shift, as the report
                    // emitter does: a bank of ORs into one byte read as one byte.
                    var grop = new SortedDictionary<(int, int), int>();
                    for (int i = 0; i < b.Moves.Length; i += 2)
                    {
                        int s = b.Moves[i], d = b.Moves[i + 1];
                        var key = (d >> 3, s - (d & 7));
                        grop[key] = (grop.TryGetValue(key, out int m) ? m : 0) | (1 << (d & 7));
                    }
                    foreach (var ((dstByte, delta), mask) in grop)
                    {
                        string bexpr = delta > 0 ? F($"((b >> {delta}) & 0x{mask:X2}u)")
                            : delta < 0 ? F($"((b << {-delta}) & 0x{mask:X2}u)")
                            : F($"(b & 0x{mask:X2}u)");
                        AddOr(dstByte, bexpr);
                    }
                    break;
                case GpFlagsOp h:
                    for (int i = 0; i < h.Flags.Length; i++)
                    {
                        if (h.Flags[i] >= GpFlag.DpadUp && h.Flags[i] <= GpFlag.DpadRight) needHat = true;
                        if (h.Flags[i] >= GpFlag.DpadUpResolved) needResolved = true;
                        AddOr(h.Bits[i] >> 3, F($"({Flag(h.Flags[i])} ? 0x{1 << (h.Bits[i] & 7):X2}u : 0u)"));
                    }
                    break;
                case GpLinearOp l:
                    whole[l.Dst] = true;
                    if (l.Store == GpStore.Word) whole[l.Dst + 1] = true;
                    lines.Add(F($"        {{ int v = global::HIDMaestro.Internal.WireArith.Linear(sl[{(byte)l.Src}], {l.Min}, {l.Max}, {(l.Invert ? "true" : "false")}, {D(l.Rest)});"));
                    lines.Add(l.Store switch
                    {
                        GpStore.ByteClamped => F($"          d[{l.Dst}] = (byte)Math.Clamp(v, 0, 255); }}"),
                        GpStore.Byte => F($"          d[{l.Dst}] = (byte)v; }}"),
                        _ => F($"          d[{l.Dst}] = (byte)v; d[{l.Dst+1}] = (byte)(v >> 8); }}"),
                    });
                    break;
                case GpStick12Op s:
                    Whole(s.Dst, 3);
                    lines.Add(F($"        {{ int x = global::HIDMaestro.Internal.WireArith.Linear(sl[{(byte)s.SrcX}], {s.Min}, {s.Max}, false, 0.5);"));
                    lines.Add(F($"          int y = global::HIDMaestro.Internal.WireArith.Linear(sl[{(byte)s.SrcY}], {s.Min}, {s.Max}, {(s.InvertY ? "true" : "false")}, 0.5);"));
                    lines.Add(F($"          d[{s.Dst}] = (byte)x; d[{s.Dst + 1}] = (byte)(((x >> 8) & 0x0F) | ((y & 0x0F) << 4)); d[{s.Dst + 2}] = (byte)(y >> 4); }}"));
                    break;
                case GpScaledOp sc:
                    string raw = F($"{(sc.Negate ? "-" : "")}st.{sc.Src}");
                    string wideF = sc.Den == 1 ? F($"(double)f * {D(sc.Num)}")
                        : IsPowerOfTwo(Math.Abs(sc.Den)) ? F($"(double)f * {D(sc.Num)} * {D(1.0 / sc.Den)}")
                        : F($"(double)f * {D(sc.Num)} / {D(sc.Den)}");
                    lines.Add(F($"        {{ float f = {raw};"));
                    lines.Add(F(
                        $"          int v = float.IsNaN(f) ? 0 : (int)BitConverter.DoubleToInt64Bits(Math.Min(Math.Max({wideF}, -32768.0), 32767.0) + 6755399441055744.0);"));
                    for (int i = 0; i < sc.Count; i++)
                    {
                        int o = sc.Dst + i * sc.Stride;
                        whole[o] = whole[o + 1] = true;
                        lines.Add(F($"          d[{o}] = (byte)v; d[{o + 1}] = (byte)(v >> 8);"));
                    }
                    lines.Add("        }");
                    break;
                default:
                    throw new InvalidOperationException("no state emission for " + op.GetType().Name);
            }
        }

        var sb = new StringBuilder();
        sb.AppendLine(F($"    {Slashes} {v.Spec.Name}, a state program"));
        sb.AppendLine("    [MethodImpl(MethodImplOptions.AggressiveOptimization)]");
        sb.AppendLine(F($"    public static unsafe void {name}(in global::HIDMaestro.HMGamepadState st, float* sl, byte* d, uint* c)"));
        sb.AppendLine("    {");
        if (needButtons) sb.AppendLine("        uint b = (uint)st.Buttons;");
        if (needHat) sb.AppendLine("        uint h = (byte)st.Hat;");
        if (needResolved) sb.AppendLine("        global::HIDMaestro.Internal.VendorBlobCodec.ResolveDpad(in st, out bool ru, out bool rd, out bool rl, out bool rr);");
        sb.Append(string.Join("\n", Head(v.Template, size, whole, orTerms, PathMutation.None))).Append('\n');
        sb.Append(string.Join("\n", lines)).Append('\n');
        if (after.Count > 0) sb.Append(string.Join("\n", after)).Append('\n');
        sb.AppendLine("    }");
        foreach (var t in tables) sb.AppendLine(t);
        return sb.ToString();
    }

    private static string RawSource(GpRaw r) => r switch
    {
        GpRaw.SensorTimestamp => "st.SensorTimestamp",
        GpRaw.TouchpadPacketCounter => "st.TouchpadPacketCounter",
        _ => F($"st.{r}"),
    };

    private static (string Field, string Bit) Pressure(GpPressure p) => p switch
    {
        GpPressure.A => ("PressureA", "((b & 0x1u) != 0)"),
        GpPressure.B => ("PressureB", "((b & 0x2u) != 0)"),
        GpPressure.X => ("PressureX", "((b & 0x4u) != 0)"),
        GpPressure.Y => ("PressureY", "((b & 0x8u) != 0)"),
        GpPressure.LeftBumper => ("PressureLeftBumper", "((b & 0x10u) != 0)"),
        GpPressure.RightBumper => ("PressureRightBumper", "((b & 0x20u) != 0)"),
        GpPressure.DpadUp => ("PressureDpadUp", Flag(GpFlag.DpadUp)),
        GpPressure.DpadRight => ("PressureDpadRight", Flag(GpFlag.DpadRight)),
        GpPressure.DpadDown => ("PressureDpadDown", Flag(GpFlag.DpadDown)),
        _ => ("PressureDpadLeft", Flag(GpFlag.DpadLeft)),
    };

    private static string Flag(GpFlag f) => f switch
    {
        GpFlag.LeftTriggerOn => "(sl[4] * 255.0 > 0.5)",
        GpFlag.RightTriggerOn => "(sl[5] * 255.0 > 0.5)",
        GpFlag.DpadUp => F($"(h < 9u && ((0x{HatMask(1, 2, 8):X}u >> (int)h) & 1u) != 0)"),
        GpFlag.DpadDown => F($"(h < 9u && ((0x{HatMask(4, 5, 6):X}u >> (int)h) & 1u) != 0)"),
        GpFlag.DpadLeft => F($"(h < 9u && ((0x{HatMask(6, 7, 8):X}u >> (int)h) & 1u) != 0)"),
        GpFlag.DpadRight => F($"(h < 9u && ((0x{HatMask(2, 3, 4):X}u >> (int)h) & 1u) != 0)"),
        GpFlag.DpadUpResolved => "ru",
        GpFlag.DpadDownResolved => "rd",
        GpFlag.DpadLeftResolved => "rl",
        GpFlag.DpadRightResolved => "rr",
        GpFlag.Finger0Active => "st.TouchpadFinger0Active",
        GpFlag.Finger1Active => "st.TouchpadFinger1Active",
        GpFlag.BatteryCharging => "st.BatteryCharging",
        GpFlag.BatteryFull => "st.BatteryFull",
        GpFlag.MicMuted => "st.MicMuted",
        GpFlag.HeadphonesConnected => "st.HeadphonesConnected",
        GpFlag.CableConnected => "(st.BatteryCharging || st.BatteryFull)",
        _ => throw new InvalidOperationException("no flag " + f),
    };

    private static int HatMask(params int[] values) => values.Aggregate(0, (m, x) => m | (1 << x));

    private static bool IsPowerOfTwo(double d)
    {
        if (!double.IsFinite(d) || d <= 0) return false;
        long bits = BitConverter.DoubleToInt64Bits(d);
        if ((bits & 0xFFFFFFFFFFFFFL) != 0) return false;
        long exp = (bits >> 52) & 0x7FF;
        return exp > 0 && exp < 0x7FF;
    }

    private static string D(double d) => d.ToString("R", Inv);

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    private static string Read(Src s)
    {
        if (s.BigEndianWord)
            return F($"((s[{s.BitOffset >> 3}] << 8) | s[{(s.BitOffset >> 3) + 1}])");
        uint m = (uint)(s.Bits >= 32 ? -1 : (1 << s.Bits) - 1);
        int sh = s.BitOffset & 7;
        return sh == 0 ? F($"(int)(Unsafe.ReadUnaligned<uint>(s + {s.BitOffset >> 3}) & 0x{m:X})")
            : F($"(int)((Unsafe.ReadUnaligned<uint>(s + {s.BitOffset >> 3}) >> {sh}) & 0x{m:X})");
    }

    private static IEnumerable<string> Counter(CounterOp k, string ind)
    {
        yield return F($"{ind}{{ uint v = unchecked(c[{k.Slot}] * {k.Scale}u + {k.Add}u);");
        for (int i = 0; i < k.Width; i++)
        {
            int at = 8 * (k.BigEndian ? k.Width - 1 - i : i);
            yield return F($"{ind}  d[{k.Dst + i}] = (byte)(v >> {at});");
        }
        yield return F($"{ind}}}");
    }
    private static string TermExpr(Term t)
    {
        var reg = F($"(r[{t.Register}] & 0x{t.Mask:X}u)");
        var b = t.In is null ? F($"{reg} == 0x{t.Value:X}u")
            : "(" + string.Join(" || ", t.In.Select(x => F($"{reg} == 0x{x:X}u"))) + ")";
        return !t.NotEqual ? F($"({b})") : F($"!({b})");
    }

    private static string Cond(Condition c) => string.Join(" || ",
        c.Groups.Select(g => "(" + string.Join(" && ", g.Select(TermExpr)) + ")"));

    public static string EmitFile(IEnumerable<ValidProgram> programs,
        IEnumerable<ProgramSet> sets, string nameSpace, string cls,
        IEnumerable<(ValidProgram Program, PathMutation Mutation)>? mutants = null,
        IEnumerable<ValidProgram>? states = null)
    {
        var sprogs = (states ?? Enumerable.Empty<ValidProgram>()).GroupBy(p => p.Hash)
            .Select(g => g.First()).OrderBy(p => p.Hash, StringComparer.Ordinal).ToList();
        var progs = programs.GroupBy(p => p.Hash).Select(g => g.First())
            .OrderBy(p => p.Hash, StringComparer.Ordinal).ToList();
        var ss = sets.GroupBy(s => s.Key).Select(g => g.First())
            .OrderBy(s => s.Key, StringComparer.Ordinal).ToList();
        foreach (var s in ss) foreach (var local in s.Layouts)
            { if (!progs.Any(p => p.Hash == local.Hash)) progs.Add(local); }
        progs = progs.OrderBy(p => p.Hash, StringComparer.Ordinal).ToList();
        var ms = (mutants ?? Enumerable.Empty<(ValidProgram, PathMutation)>()).ToList();
        var sb = new StringBuilder();
        sb.AppendLine("// <auto-generated>");
        sb.AppendLine("// Generated at build time by HIDMaestro.KernelGen from the validated form of the");
        sb.AppendLine("// profiles' programs. Do not edit.");
        sb.AppendLine("// </auto-generated>");
        sb.AppendLine("#nullable enable");
        sb.AppendLine("using System;");
        sb.AppendLine("using System.Collections.Generic;");
        sb.AppendLine("using System.Runtime.CompilerServices;");
        sb.AppendLine("using System.Runtime.Intrinsics;");
        sb.AppendLine(F($"namespace {nameSpace};"));
        sb.AppendLine(F($"internal static unsafe partial class {cls}"));
        sb.AppendLine("{");
        foreach (var v in progs) sb.Append(EmitKernel(v));
        foreach (var (m, mut) in ms)
            sb.Append(EmitKernel(m, mut, F($"{m.KernelName}_{mut}")));

        foreach (var v in sprogs) sb.Append(EmitStateKernel(v));
        sb.AppendLine(F($"    {Slashes}/ <summary>Each state program's kernel by the SHA-256 of its canonical form.</summary>"));
        sb.AppendLine("    public static readonly Dictionary<string, nint> StateByHash = new()");
        sb.AppendLine("    {"); foreach (var v in sprogs) sb.AppendLine(F($"        [\"{v.Hash}\"] = (nint)(delegate*<in global::HIDMaestro.HMGamepadState, float*, byte*, uint*, void>)&{v.KernelName},"));
        sb.AppendLine("    };");
        sb.AppendLine("    /// <summary>Each program's kernel by the SHA-256 of its canonical form.</summary>");
        sb.AppendLine("    public static readonly Dictionary<string, nint> ByHash = new()");
        sb.AppendLine("    {");
        foreach (var v in progs)
            sb.AppendLine(F($"        [\"{v.Hash}\"] = (nint)(delegate*<byte*, byte*, uint*, uint*, void>)&{v.KernelName},"));
        sb.AppendLine("    };");
        sb.AppendLine("    public static readonly Dictionary<string, nint> Mutants = new()");
        sb.AppendLine("    {");
        foreach (var (m, mut) in ms)
            sb.AppendLine(F($"        [\"{m.Hash}|{mut}\"] = (nint)(delegate*<byte*, byte*, uint*, uint*, void>)&{m.KernelName}_{mut},"));
        sb.AppendLine("    };");
        sb.AppendLine("    /// <summary>The generic code for a set, built over the set's generated type.</summary>");
        sb.AppendLine("    public static bool TryBindSet(string key, IReportSetBinder binder, out object? bound)");
        sb.AppendLine("    {");
        sb.AppendLine("        switch (key)");
        sb.AppendLine("        {");
        foreach (var s in ss)
            sb.AppendLine(F($"            case \"{s.Key}\": bound = binder.Bind<{s.TypeName}>(); return true;"));
        foreach (var (m, mut) in ms)
            sb.AppendLine(F($"            case \"{m.Hash}|{mut}\": bound = binder.Bind<Set{m.KernelName}_{mut}>(); return true;"));
        sb.AppendLine("            default: bound = null; return false;");
        sb.AppendLine("        }");
        sb.AppendLine("    }");
        sb.AppendLine(F($"    public const int ProgramCount = {progs.Count};"));
        sb.AppendLine(F($"    public const int SetCount = {ss.Count};"));
        sb.AppendLine("}");
        foreach (var v in progs)
        {
            sb.AppendLine(F($"internal readonly struct S{v.KernelName} : IReportKernel"));
            sb.AppendLine("{");
            sb.AppendLine("    [MethodImpl(MethodImplOptions.AggressiveInlining)]");
            sb.AppendLine(F($"    public unsafe void Run(byte* s, byte* d, uint* r, uint* c) => {cls}.{v.KernelName}(s, d, r, c);"));
            sb.AppendLine("}");
        }
        foreach (var (m, mut) in ms)
        {
            sb.AppendLine(F($"internal readonly struct Set{m.KernelName}_{mut} : IReportSet"));
            sb.AppendLine("{");
            sb.AppendLine("    public int Count => 1;");
            sb.AppendLine("    [MethodImpl(MethodImplOptions.AggressiveInlining)]");
            sb.AppendLine(F($"    public unsafe void Run(int index, byte* s, byte* d, uint* r, uint* c) => {cls}.{m.KernelName}_{mut}(s, d, r, c);"));
            sb.AppendLine("}");
        }
        foreach (var s in ss)
        {
            sb.AppendLine(F($"internal readonly struct {s.TypeName} : IReportSet"));
            sb.AppendLine("{");
            sb.AppendLine(F($"    public int Count => {s.Layouts.Length};"));
            sb.AppendLine("    [MethodImpl(MethodImplOptions.AggressiveInlining)]");
            sb.AppendLine("    public unsafe void Run(int index, byte* s, byte* d, uint* r, uint* c)");
            sb.AppendLine("    {");
            sb.AppendLine("        switch (index)");
            sb.AppendLine("        {");
            for (int i = 0; i < s.Layouts.Length; i++)
                sb.AppendLine(i == s.Layouts.Length - 1
                    ? F($"            default: {cls}.{s.Layouts[i].KernelName}(s, d, r, c); break;")
                    : F($"            case {i}: {cls}.{s.Layouts[i].KernelName}(s, d, r, c); break;"));
            sb.AppendLine("        }");
            sb.AppendLine("    }");
            sb.AppendLine("}");
        }

        return sb.ToString();
    }
}
