/*
 * Compiles a validated report program once into flat pinned arrays of plain structs, then replays
 * it for each report using only pointer arithmetic. The constructor walks the unconditional ops
 * and the conditional blocks and turns each op into entries of per-stage lists. Bit moves, lookups
 * and XORs are folded into 256-entry byte tables keyed by source and destination byte. Hat and max
 * lookup tables are deduplicated into a second area placed after those tables. Each list is then
 * copied into a pinned array whose pointer is cached in a field. Run fills a report from state
 * bytes, registers and counter slots in a fixed stage order, so later stages overwrite bytes
 * written by earlier ones.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Internal;

internal sealed unsafe class ReportProgram
{
    public readonly int Size;
    public readonly ValidProgram Program;
    /// <summary>
    /// Holds every pinned array behind the pointer fields below; those pointers stay valid only
    /// while this instance keeps the arrays referenced here.
    /// </summary>
    private readonly object[] _keep;
    private readonly byte* _template;
    private readonly CopyE* _copies;
    private readonly int _nCopies;
    private readonly RemapE* _remaps;
    private readonly int _nRemaps;
    /// <summary>
    /// Remap tables come first, 256 bytes each in (dst, src) order, followed by the deduplicated
    /// hat and max tables; entries store offsets into this buffer.
    /// </summary>
    private readonly byte* _tables;
    private readonly CopyE* _swaps;
    private readonly int _nSwaps;
    private readonly FieldE* _fields;
    private readonly int _nFields;
    private readonly PackE* _packs;
    private readonly int _nPacks;
    private readonly CounterE* _counters;
    private readonly int _nCounters;
    private readonly HatE* _hats;
    private readonly int _nHats;
    private readonly MaxE* _maxes;
    private readonly int _nMaxes;
    private readonly DTermE* _dterms;
    private readonly FieldE* _dparts;
    private readonly BlockE* _blocks;
    private readonly int _nBlocks;
    /// <summary>
    /// _groupStart and _groupCount give, for each condition group, its range in _terms.
    /// </summary>
    private readonly int* _groupStart;
    private readonly int* _groupCount;
    private readonly TermE* _terms;
    private readonly uint* _inValues;
    private readonly BlockOpE* _blockOps;
    /// <summary>
    /// Holds the literal bytes of every ConstOp back to back; block ops of kind 0 point into it.
    /// </summary>
    private readonly byte* _constArena;

    public ReportProgram(ValidProgram v, InterpMutation mutation = InterpMutation.None)
    {
        Program = v;
        Size = v.Spec.Size;
        var a = new Arena
        {
            keep = new List<object>(),
            remap = new Dictionary<(int, int), byte[]>(),
            extraTables = new List<byte>(),
            tableAt = new Dictionary<string, int>()
        };
        var cps = new List<CopyE>();
        var swp = new List<CopyE>();
        var fld = new List<FieldE>();
        var pkx = new List<PackE>();
        var cnt = new List<CounterE>();
        var hat = new List<HatE>();
        var max = new List<MaxE>();
        var dtm = new List<DTermE>();
        var dpt = new List<FieldE>();
        var hatClasses = new List<(int cfg, int cls)>(); // table index filled after packing
        // Pairs each max term's index in dtm with its offset in extraTables, to be rebased once
        // the remap tables are packed.
        var termTables = new List<(int ti, int cls)>();
        foreach (var op in v.Unconditional)
        {
            switch (op)
            {
                case CopyOp co:
                    cps.Add(new() { Src = co.Src, Dst = co.Dst, Len = co.Len });
                    break;
                case BitsOp bo:
                    // Moves holds pairs of absolute bit positions; >> 3 picks the byte and & 7 the
                    // bit. For f = 10 and t = 3, the table for source byte 1 and destination byte
                    // 0 gets 0x08 ORed into every entry whose bit 2 is set, so moves between the
                    // same byte pair accumulate in one table.
                    for (int i = 0; i < bo.Moves.Length; i += 2)
                    {
                        var (f, t) = (bo.Moves[i], bo.Moves[i + 1]);
                        var arr = Remap(f >> 3, t >> 3, ref a);
                        var bit = (byte)(1 << (t & 7));
                        for (int s = 0; s < 256; s++)
                            if (((s >> (f & 7)) & 1) != 0) arr[s] |= bit;
                    }
                    break;
                case LookupOp lo:
                {
                    // SrcBit is a bit position but Dst is already a byte index. With Bits = 2 and
                    // SrcBit = 13, the source byte is 1, the shift is 5 and the mask is 3, so
                    // entry 0x60 takes Table[3].
                    var arr = Remap(lo.SrcBit >> 3, lo.Dst, ref a);
                    int mask = (1 << lo.Bits) - 1;
                    for (int s = 0; s < 256; s++)
                        arr[s] |= lo.Table[(s >> (lo.SrcBit & 7)) & mask];
                    break;
                }
                case XorOp xo:
                    for (int i = 0; i < xo.Len; i++)
                    {
                        var arr = Remap(xo.Src + i, xo.Dst + i, ref a);
                        // Assigns rather than ORs, so it replaces anything earlier ops put into
                        // the same (src, dst) table.
                        for (int s = 0; s < 256; s++) arr[s] = (byte)(s ^ xo.Mask);
                    }
                    break;
                case Swap16Op so:
                    swp.Add(new() { Src = so.Src, Dst = so.Dst, Len = so.Words });
                    break;
                case FieldOp f:
                {
                    var fe = Field(f.From, f);
                    // Under FieldOffsetPlusOne only the first field op gets its offset raised by
                    // one.
                    if (mutation == InterpMutation.FieldOffsetPlusOne && fld.Count == 0)
                        fe.Offset += 1;
                    fld.Add(fe);
                    break;
                }
                case Pack12Op p:
                    pkx.Add(new() { X = p.SrcX, Y = p.SrcY, Dst = p.Dst });
                    break;
                case CounterOp c:
                    cnt.Add(new()
                    {
                        Slot = c.Slot, Dst = c.Dst, Width = c.Width,
                        BigEndian = c.BigEndian ? 1 : 0, Scale = c.Scale, Add = c.Add
                    });
                    break;
                case Hat8Op h:
                    // AddTable returns an offset within extraTables only; the final _tables offset
                    // is set after packing.
                    hatClasses.Add((hat.Count, AddTable(h.Table9, ref a)));
                    hat.Add(new()
                    {
                        X = Field(h.X, null), Y = Field(h.Y, null),
                        Center = h.Center,
                        Dz2 = (long)h.Deadzone * h.Deadzone, YUp = h.YUp ? 1 : 0,
                        Dst = h.Dst
                    });
                    break;
                case MaxOfOp m:
                {
                    // TermStart and TermCount index dtm, and each term's PartStart and PartCount
                    // index dpt.
                    max.Add(new() { Dst = m.Dst, TermStart = dtm.Count, TermCount = m.Terms.Length });
                    foreach (var dt in m.Terms)
                    {
                        termTables.Add((dtm.Count, AddTable(dt.Table, ref a)));
                        dtm.Add(new() { PartStart = dpt.Count, PartCount = dt.Parts.Length });
                        foreach (var part in dt.Parts) dpt.Add(Field(part, null));
                    }
                    break;
                }
                default:
                    throw new InvalidOperationException("no stage for " + op.GetType().Name);
            }
        }
        // Remap table packing: sort by (dst,src) and group.
        var remaps = new List<RemapE>();
        var packed = new List<byte>();
        foreach (var ((src, dst), table) in a.remap.OrderBy(k => k.Key.Item2).ThenBy(k => k.Key.Item1))
        { remaps.Add(new() { Src = src, Dst = dst, Table = packed.Count }); packed.AddRange(table); }
        // The extra tables follow the remap tables in _tables, so their offsets shift by the
        // packed length. With 3 remap tables, tableBase is 768, and a hat table at extra offset 9
        // ends up at 777.
        int tableBase = packed.Count;
        // List indexers return struct copies, so each entry is read, patched and written back.
        foreach (var (cfg, cls) in hatClasses) { var e = hat[cfg]; e.Table = tableBase + cls; hat[cfg] = e; }
        foreach (var (ti, cls) in termTables) { var e = dtm[ti]; e.Table = tableBase + cls; dtm[ti] = e; }
        // Conditional blocks.
        var blocks = new List<BlockE>();
        var groupStart = new List<int>(); var groupCount = new List<int>();
        var terms = new List<TermE>(); var inVals = new List<uint>();
        var ops = new List<BlockOpE>(); var arena = new List<byte>();
        foreach (var when in v.Blocks)
        {
            // Each block stores only ranges into the flattened group, term, and op lists.
            blocks.Add(new()
            {
                GroupStart = groupStart.Count, GroupCount = when.Cond.Groups.Length,
                OpStart = ops.Count, OpCount = when.Ops.Length
            });
            foreach (var group in when.Cond.Groups)
            {
                groupStart.Add(terms.Count); groupCount.Add(group.Length);
                foreach (var t in group)
                {
                    // Under NotEqualIgnored, only the very first term across all blocks loses its
                    // negation.
                    var negated = t.NotEqual && (mutation != InterpMutation.NotEqualIgnored || terms.Count != 0);
                    terms.Add(new()
                    {
                        Register = t.Register, Mask = t.Mask, Value = t.Value,
                        NotEqual = negated ? 1 : 0, InStart = inVals.Count, InCount = t.In?.Length ?? 0
                    });
                    if (t.In != null) inVals.AddRange(t.In);
                }
            }
            foreach (var op in when.Ops)
            {
                switch (op)
                {
                    case ConstOp c:
                        // Kind 0 copies Len bytes from the const arena, kind 1 copies from the
                        // state, and kind 2 is a counter whose width travels in Len.
                        ops.Add(new() { Kind = 0, Src = arena.Count, Dst = c.At, Len = c.Bytes.Length });
                        arena.AddRange(c.Bytes);
                        break;
                    case CopyOp c:
                        ops.Add(new() { Kind = 1, Src = c.Src, Dst = c.Dst, Len = c.Len });
                        break;
                    case CounterOp c:
                        ops.Add(new() { Kind = 2, Slot = c.Slot, Dst = c.Dst, Len = c.Width,
                            BigEndian = c.BigEndian ? 1 : 0, Scale = c.Scale, Add = c.Add });
                        break;
                    default:
                        throw new InvalidOperationException("no block stage for " + op.GetType().Name);
                }
            }
        }
        // Pinning happens only after every list is complete. _tables is built from the packed
        // remap tables followed by the extra tables.
        _template = Adj(v.Template, ref a);
        _copies = Adj(cps, ref a); _nCopies = cps.Count;
        _remaps = Adj(remaps, ref a); _nRemaps = remaps.Count;
        _tables = Adj(packed.Concat(a.extraTables).ToList(), ref a);
        _swaps = Adj(swp, ref a); _nSwaps = swp.Count;
        _fields = Adj(fld, ref a); _nFields = fld.Count;
        _packs = Adj(pkx, ref a); _nPacks = pkx.Count;
        _counters = Adj(cnt, ref a); _nCounters = cnt.Count;
        _hats = Adj(hat, ref a); _nHats = hat.Count;
        _maxes = Adj(max, ref a); _nMaxes = max.Count;
        _dterms = Adj(dtm, ref a); _dparts = Adj(dpt, ref a);
        _blocks = Adj(blocks, ref a); _nBlocks = blocks.Count;
        _groupStart = Adj(groupStart, ref a); _groupCount = Adj(groupCount, ref a);
        _terms = Adj(terms, ref a); _inValues = Adj(inVals, ref a);
        _blockOps = Adj(ops, ref a); _constArena = Adj(arena, ref a);
        _keep = a.keep.ToArray();
    }

    /// <summary>
    /// Builds one report: the template, then the remapped bits ORed over it, then every other
    /// unconditional op, then the blocks whose condition holds. s is the state block (readable
    /// three bytes past its end), d the report, r the registers, c the counter slots.
    /// </summary>
    public void Run(byte* s, byte* d, uint* r, uint* c)
    {
        // The template is laid down first so that the remap stage ORs into it; template bits that
        // are set stay set.
        Unsafe.CopyBlockUnaligned(d, _template, (uint)Size);
        for (int i = 0; i < _nRemaps; i++)
        {
            ref readonly RemapE e = ref _remaps[i];
            // Each entry translates one state byte through its 256-byte table.
            d[e.Dst] |= _tables[e.Table + s[e.Src]];
        }
        for (int i = 0; i < _nCopies; i++)
        {
            ref readonly CopyE e = ref _copies[i];
            Unsafe.CopyBlockUnaligned(d + e.Dst, s + e.Src, (uint)e.Len);
        }
        for (int i = 0; i < _nSwaps; i++)
        {
            ref readonly CopyE e = ref _swaps[i];
            // Len counts 16-bit words; the two bytes of each word are exchanged.
            for (int w = 0; w < e.Len; w++)
            {
                d[e.Dst + 2 * w] = s[e.Src + 2 * w + 1];
                d[e.Dst + 2 * w + 1] = s[e.Src + 2 * w];
            }
        }
        for (int i = 0; i < _nFields; i++)
        {
            ref readonly FieldE f = ref _fields[i];
            // Example: raw 200 with Center 128 gives 72; Num 1 and Den 2 give 36; Offset 128 gives
            // 164; a clamp of 0..255 leaves 164, written as one byte.
            int v = (int)Read(s, f) - f.Center;
            if (f.Negate != 0) v = -v;
            // The product is taken in long, which gives the kernels' int result wherever theirs
            // cannot overflow; division truncates toward zero in both.
            if (f.Num != 1 || f.Den != 1) v = (int)((long)v * f.Num / f.Den);
            v += f.Offset;
            // Wrap16 keeps the low 16 bits instead of clamping, so negative values come out in
            // two's complement.
            v = f.Wrap16 != 0 ? v & 0xFFFF : Math.Clamp(v, f.Min, f.Max);
            if (f.OutBytes == 1) d[f.Dst] = (byte)v;
            else if (f.OutBigEndian == 0) { d[f.Dst] = (byte)v; d[f.Dst + 1] = (byte)(v >> 8); }
            else { d[f.Dst] = (byte)(v >> 8); d[f.Dst + 1] = (byte)v; }
        }
        for (int i = 0; i < _nPacks; i++)
        {
            ref readonly PackE e = ref _packs[i];
            // The low 12 bits of x and of y are packed into three bytes. For x = 0xABC and y =
            // 0x123 the bytes are 0xBC, 0x3A and 0x12.
            uint x = Unsafe.ReadUnaligned<ushort>(s + e.X), y = Unsafe.ReadUnaligned<ushort>(s + e.Y);
            d[e.Dst] = (byte)x;
            d[e.Dst + 1] = (byte)(((x >> 8) & 0x0F) | ((y & 0x0F) << 4));
            d[e.Dst + 2] = (byte)(y >> 4);
        }
        for (int i = 0; i < _nCounters; i++)
        {
            ref readonly CounterE e = ref _counters[i];
            Counter(d, c, e.Slot, e.Dst, e.Width, e.BigEndian, e.Scale, e.Add);
        }
        for (int i = 0; i < _nHats; i++)
        {
            ref readonly HatE h = ref _hats[i];
            int x = (int)Read(s, h.X) - h.Center, y = (int)Read(s, h.Y) - h.Center;
            // After this flip a positive y always means up for the sector logic below.
            if (h.YUp == 0) y = -y;
            int sector;
            // Sector 8 selects the ninth, centered entry of the hat table.
            if ((long)x * x + (long)y * y <= h.Dz2) sector = 8;
            else
            {
                // tan(22.5°) and tan(67.5°) in millionths split the circle into eight sectors,
                // clockwise from up.
                int ax = x < 0 ? -x : x, ay = y < 0 ? -y : y;
                bool mostlyY = (long)ax * 1000000 < (long)ay * 2414214;
                bool mostlyX = (long)ay * 1000000 < (long)ax * 2414214;
                // For x = 10 and y = 3, mostlyY fails while mostlyX holds, and 3·10⁶ ≤ 10·414214,
                // so sector 2. For x = y = 5, both narrow tests fail, so sector 1.
                if (mostlyY && (long)ax * 1000000 <= (long)ay * 414214) sector = y > 0 ? 0 : 4;
                else if (mostlyX && (long)ay * 1000000 <= (long)ax * 414214) sector = x > 0 ? 2 : 6;
                else sector = x > 0 ? (y > 0 ? 1 : 3) : (y > 0 ? 7 : 5);
            }
            d[h.Dst] = _tables[h.Table + sector];
        }
        for (int i = 0; i < _nMaxes; i++)
        {
            ref readonly MaxE m = ref _maxes[i];
            // Starting at zero means a max with no terms writes 0.
            uint best = 0;
            for (int t = m.TermStart; t < m.TermStart + m.TermCount; t++)
            {
                ref readonly DTermE term = ref _dterms[t];
                uint index = 0;
                int at = 0;
                for (int p = term.PartStart; p < term.PartStart + term.PartCount; p++)
                {
                    // Parts are concatenated lowest first. A 2-bit part reading 2, followed by a
                    // 1-bit part reading 1, gives index 2 | 1 << 2 = 6.
                    index |= Read(s, _dparts[p]) << at;
                    at += _dparts[p].Bits;
                }
                best = Math.Max(best, _tables[term.Table + (int)index]);
            }
            d[m.Dst] = (byte)best;
        }
        for (int b = 0; b < _nBlocks; b++)
        {
            ref readonly BlockE block = ref _blocks[b];
            // Blocks are tested in order, so a later matching block overwrites bytes written by an
            // earlier one.
            if (!Holds(block, r)) continue;
            for (int o = block.OpStart; o < block.OpStart + block.OpCount; o++)
            {
                ref readonly BlockOpE op = ref _blockOps[o];
                switch (op.Kind)
                {
                    case 0: Unsafe.CopyBlockUnaligned(d + op.Dst, _constArena + op.Src, (uint)op.Len); break;
                    case 1: Unsafe.CopyBlockUnaligned(d + op.Dst, s + op.Src, (uint)op.Len); break;
                    default: Counter(d, c, op.Slot, op.Dst, op.Len, op.BigEndian, op.Scale, op.Add); break;
                }
            }
        }
    }

    /// <summary>The groups are ORed and each group's terms ANDed.</summary>
    private bool Holds(in BlockE block, uint* r)
    {
        for (int g = block.GroupStart; g < block.GroupStart + block.GroupCount; g++)
        {
            bool all = true;
            // The term loop stops at the first failing term of the group.
            for (int t = _groupStart[g]; t < _groupStart[g] + _groupCount[g] && all; t++)
            {
                ref readonly TermE term = ref _terms[t];
                uint reg = r[term.Register] & term.Mask;
                // With an In list, Value is ignored and the masked register must equal any of the
                // listed values.
                bool hit = term.InCount == 0 && reg == term.Value;
                for (int k = term.InStart; k < term.InStart + term.InCount && !hit; k++)
                    hit = reg == _inValues[k];
                // NotEqual inverts the hit, so a negated In term holds only when no listed value
                // matches.
                all = hit != (term.NotEqual != 0);
            }
            // An empty group leaves all true and so holds; a block with no groups never holds.
            if (all) return true;
        }
        return false;
    }

    /// <summary>The slot times Scale plus Add, wrapping in 32 bits; the low Width bytes are written.</summary>
    private static void Counter(byte* d, uint* c, int slot, int dst, int width, int bigEndian, uint scale, uint add)
    {
        uint v = unchecked(c[slot] * scale + add);
        for (int i = 0; i < width; i++)
            d[dst + i] = (byte)(v >> 8 * (bigEndian != 0 ? width - 1 - i : i));
    }

    /// <summary>
    /// With a null op only the extraction fields are set; the output fields stay zero, as hats and
    /// max parts need.
    /// </summary>
    private static FieldE Field(Src s, FieldOp? f)
    {
        var e = new FieldE
        {
            ByteOff = s.BitOffset >> 3, Shift = s.BitOffset & 7, Bits = s.Bits,
            Mask = s.Bits >= 32 ? uint.MaxValue : (1u << s.Bits) - 1,
            BigEndianWord = s.BigEndianWord ? 1 : 0,
        };
        if (f != null)
        {
            e.Center = f.Center; e.Num = f.Num; e.Den = f.Den; e.Offset = f.Offset;
            e.Min = f.Min; e.Max = f.Max; e.Wrap16 = f.Wrap16 ? 1 : 0; e.Negate = f.Negate ? 1 : 0;
            e.Dst = f.Dst; e.OutBytes = f.OutBytes; e.OutBigEndian = f.OutBigEndian ? 1 : 0;
        }
        return e;
    }

    /// <summary>
    /// BigEndianWord reads two bytes, high byte first, and ignores Shift and Mask. Otherwise four
    /// bytes are read in native order from ByteOff, which is why the state must be readable past
    /// its end. With ByteOff 2, Shift 4 and Bits 8 on a little-endian host, the result is (s[2]
    /// &gt;&gt; 4) | (s[3] &amp; 0xF) &lt;&lt; 4.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static uint Read(byte* s, in FieldE f) => f.BigEndianWord != 0
        ? (uint)((s[f.ByteOff] << 8) | s[f.ByteOff + 1])
        : (Unsafe.ReadUnaligned<uint>(s + f.ByteOff) >> f.Shift) & f.Mask;

    private static T* Adj<T>(IList<T> list, ref Arena a) where T : unmanaged
    {
        // At least one element is allocated so an empty list still yields a usable address. The
        // array is pinned so that address never moves, and it is added to keep so it lives as long
        // as the instance.
        var arr = GC.AllocateArray<T>(Math.Max(1, list.Count), pinned: true);
        for (int i = 0; i < list.Count; i++) arr[i] = list[i];
        a.keep.Add(arr);
        return (T*)Unsafe.AsPointer(ref MemoryMarshal.GetArrayDataReference(arr));
    }

    private static int AddTable(byte[] t, ref Arena a)
    {
        // Tables are keyed by their hex content, so identical tables share one copy and one
        // offset.
        var key = Convert.ToHexString(t);
        if (!a.tableAt.TryGetValue(key, out int at))
        {
            a.tableAt[key] = at = a.extraTables.Count;
            a.extraTables.AddRange(t);
        }
        return at;
    }

    private static byte[] Remap(int src, int dst, ref Arena a)
    {
        // Returns the existing table for this byte pair, or creates a zeroed one, so ops on the
        // same pair combine in one table.
        if (!a.remap.TryGetValue((src, dst), out var t)) a.remap[(src, dst)] = t = new byte[256];
        return t;
    }

    /// <summary>
    /// Groups the builder state shared by the helper methods above; it is passed by ref through the
    /// constructor.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct Arena
    {
        public List<object> keep;
        public Dictionary<string, int> tableAt;
        public List<byte> extraTables;
        public Dictionary<(int, int), byte[]> remap;
    }
}
