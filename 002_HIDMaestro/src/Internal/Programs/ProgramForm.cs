/*
 * Checks a ProgramSpec op by op and either throws a FormException naming the offending path and
 * reason, or returns a ValidProgram. The returned program holds a constant-byte template, the
 * unconditional ops, the conditional blocks, a canonical text and its SHA-256 hash. Validate keeps
 * per-byte claim tables (whole, orBits, templateSet, template) that its local helpers Range,
 * TakeWhole, TakeBits, Read and Counter update as ops are visited in list order. Bit writes are
 * recorded and checked against the template only after the loop, once every ConstOp has landed.
 * CheckCondition validates the conditions of WhenOp blocks against the register widths.
 * Canonicalize, Op and CanonicalCondition build the locale-independent text that the hash is taken
 * over.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace HIDMaestro.Internal.Programs;

/// <summary>
/// Draws the line between a program that runs and one that could only corrupt something.
/// </summary>
/// <remarks>
/// Nothing in a program indexes the variation: every size, offset and register bound is
/// absolute, every write is bounded against the report it writes, and each report byte is
/// written by exactly one op so a program's output does not depend on the order its ops run in.
/// Whatever cannot be proven safe here is refused.
/// </remarks>
internal static class ProgramForm
{
    public const int Slack = 3;
    /// <summary>
    /// Cap in bytes on a report program's output, the input report it builds.
    /// </summary>
    public const int MaxReport = 64;
    /// <summary>
    /// Cap on a gamepad program's output and on a report program's state block; GpTableOp also
    /// reuses it as the exact entry count of its table.
    /// </summary>
    public const int MaxState = 256;

    /// <summary>One decode term is a lookup indexed by its parts: 2 ^ bits table entries.</summary>
    public const int MaxDecodeBits = 12;

    /// <summary>The most counters one program reads, one per slot.</summary>
    public const int MaxCounters = 8;

    /// <summary>The most registers one program reads, the most a register index under it.</summary>
    public const int MaxRegisters = 32;

    /// <summary>The most groups one condition ORs together.</summary>
    public const int MaxGroups = 8;

    /// <summary>
    /// Every number in the canonical text is formatted with the invariant culture, so a program's
    /// text and hash do not change with the machine's locale.
    /// </summary>
    private static readonly CultureInfo I = CultureInfo.InvariantCulture;

    /// <summary>
    /// Runs the checks in a fixed order: output size, state size, register widths, each op in list
    /// order, then every ORed bit against the final template. The first failure throws, so a caller
    /// never receives a partly checked program; on success the ops are split into template bytes,
    /// unconditional ops and conditional blocks.
    /// </summary>
    public static ValidProgram Validate(ProgramSpec p)
    {
        // Accepts the run of len items starting at i only if it lies inside 0 to limit - 1, with
        // the bound added in 64 bits so int inputs cannot wrap. For example i = 62, len = 4, limit
        // = 64 gives 66 > 64 and the message "report bytes 62 to 65 are outside 0 to 63"; a len
        // below 1 is refused too.
        void Range(string path, long i, long len, int limit, string what)
        {
            if (len < 1 || i < 0 || i + len > limit)
            {
                throw new FormException(path, len == 1
                    ? $"{what} {i} is outside 0 to {limit - 1}"
                    : $"{what} {i} to {i + len - 1} are outside 0 to {limit - 1}");
            }
        }

        // A driver program's output is one input report, capped at 64 bytes. A gamepad's is
        // the device's whole HMGamepadState, held to 256.
        int outLimit = p.Gamepad ? MaxState : MaxReport;
        // A gamepad program may produce up to 256 bytes; a report program may produce up to 64.
        if (p.Size < 1 || p.Size > outLimit)
        {
            throw new FormException("$.size", $"{p.Size} is outside 1 to {outLimit}");
        }

        // A state program reads no state block.
        if (p.Gamepad ? p.StateSize != 0 : p.StateSize is < 1 or > MaxState)
        {
            // The same Gamepad flag picks the message: a gamepad program must declare a state size
            // of exactly 0, a report program 1 to 256.
            throw new FormException("$.stateSize", p.Gamepad
                ? "a state program reads no state block"
                : $"{p.StateSize} is outside 1 to {MaxState}");
        }

        // Zero registers is allowed here; any condition that names a register then fails in
        // CheckCondition, which bounds register indexes by this array's length.
        if (p.RegisterBits.Length > MaxRegisters)
        {
            throw new FormException("$.registers", $"{p.RegisterBits.Length} registers is past the {MaxRegisters} a program reads");
        }
        // Each width is later used by CheckCondition to build the mask a term must stay within.
        for (int i = 0; i < p.RegisterBits.Length; i++)
        {
            // A register is 1 to 32 bits wide.
            if (p.RegisterBits[i] is < 1 or > 32)
            {
                throw new FormException($"$.registers[{i}]", "a register is 1 to 32 bits");
            }
        }

        // Bytes that no top-level ConstOp sets stay 0.
        var template = new byte[p.Size];

        // The template is what a constant byte is written with. Only the straight-line ops may
        // set one: either the packet is under a condition or it isn't, and a test that held
        // last packet must not quietly keep an old bit set now.
        var templateSet = new bool[p.Size];

        // Every output byte is written by exactly one op, and the two ways of writing one are:
        // all of it (op set in `whole`) or one bit of it (bits set in `orBits`). An ORed bit
        // cannot be cleared, so two ops folding the same bit into one byte would have to share
        // a write order, and a second whole-byte writer would make the result order-dependent.
        var whole = new bool[p.Size];
        // The bits of each output byte already claimed by a bit-level writer; a byte's mask grows
        // as ops with disjoint bits share it.
        var orBits = new byte[p.Size];

        // Every byte an op writes by ORing bits into it, with the template byte the write lands
        // on. Checked against the template once every byte has its final value: an OR can never
        // clear a bit, so a template bit under an ORed bit could never read as clear.
        var orWrites = new System.Collections.Generic.List<(string Path, int At, byte Bits)>();

        // Claims bytes at to at + len - 1 for one op that writes them whole. It fails if any byte
        // already has a whole writer or any ORed bit. A failure midway leaves earlier bytes
        // marked, but the exception ends Validate, so the tables are never reused.
        void TakeWhole(string path, int at, int len)
        {
            Range(path, at, len, p.Size, "report bytes");
            for (int b = at; b < at + len; b++)
            {
                if (whole[b] || orBits[b] != 0)
                {
                    throw new FormException(path, $"report byte {b} is written by another op");
                }
                whole[b] = true;
            }
        }

        // Claims the given bits of one byte, so several ops may share a byte as long as their bits
        // are disjoint. For example, claims of 0x01 and then 0x06 on byte 3 leave orBits[3] =
        // 0x07; a later claim of 0x04, or any whole-byte claim, on that byte is refused.
        void TakeBits(string path, int at, byte bits)
        {
            Range(path, at, 1, p.Size, "report byte");
            if (whole[at] || (orBits[at] & bits) != 0)
            {
                throw new FormException(path, $"report byte {at} is written by another op");
            }
            orBits[at] = (byte)(orBits[at] | bits);
            // Kept for the post-loop template check, because a ConstOp later in the list can still
            // set the byte this write lands on.
            orWrites.Add((path, at, bits));
        }

        // Every read, against the bytes it reads and how it brings them into 32 bits.
        void Read(string path, Src s)
        {
            // A big-endian word must be exactly 16 bits, fit as two bytes in the state block and
            // start on a byte.
            if (s.BigEndianWord)
            {
                if (s.Bits != 16)
                {
                    throw new FormException(path + ".bits", "a big-endian word is 16 bits");
                }
                // The byte bound is checked before alignment, so an offset of 17 is range-checked
                // at byte 2 and then refused as unaligned.
                Range(path, s.BitOffset >> 3, 2, p.StateSize, "state bytes");
                if ((s.BitOffset & 7) != 0)
                {
                    throw new FormException(path + ".bit", "a big-endian word starts on a byte");
                }
            }
            else
            {
                // A 25-bit read at a byte boundary straddles five bytes, and the 32-bit load that
                // ORs the fifth in at a nonzero shift drops it: the top bit always, and a high bit
                // from the shift otherwise.
                if (s.Bits is < 1 or > 25)
                {
                    throw new FormException(path + ".bits", $"{s.Bits} bits is outside 1 to 25, the most one 32-bit load holds at any shift");
                }
                // Bounded in 64 bits against the state block's bit length. For example a 4-byte
                // block has 32 bits, so offset 20 with 16 bits reaches bit 35 and is refused.
                if (s.BitOffset < 0 || (long)s.BitOffset + s.Bits > p.StateSize * 8)
                {
                    throw new FormException(path + ".bit", $"bits {s.BitOffset} to {(long)s.BitOffset + s.Bits - 1} are outside the {p.StateSize}-byte state block");
                }
            }
        }

        // Validates a counter write: slot 0 to 7, width 1 to 4 bytes. Inside a block it only has
        // to fit in the report; outside one, its bytes are claimed whole like any other
        // unconditional writer.
        void Counter(string path, CounterOp cop, bool inBlock)
        {
            if (cop.Slot < 0 || cop.Slot >= MaxCounters)
            {
                throw new FormException(path + ".slot", $"a counter slot is 0 to {MaxCounters - 1}");
            }
            if (cop.Width is < 1 or > 4)
            {
                throw new FormException(path + ".width", "a counter is 1 to 4 bytes");
            }
            if (inBlock)
            {
                // A conditional block's bytes are overwritten as a run, so no claim of one
                // writer per byte holds for them.
                Range(path, cop.Dst, cop.Width, p.Size, "report bytes");
            }
            else
            {
                TakeWhole(path, cop.Dst, cop.Width);
            }
        }

        // Unconditional ops in input order; top-level ConstOps are folded into the template and
        // never added, and WhenOps go to blocks instead.
        var ops = new System.Collections.Generic.List<Op>();
        var blocks = new System.Collections.Generic.List<WhenOp>();

        for (int oi = 0; oi < p.Ops.Length; oi++)
        {
            string where = $"$.ops[{oi}]";
            // The fourteen types that read the gamepad's state; every other op type reads the
            // state block or writes constants and counters.
            bool gamepadOp = p.Ops[oi] is GpButtonsOp or GpFlagsOp or GpTriggerBitOp or GpLinearOp or GpStick12Op or GpScaledOp or GpRawOp or GpPressureOp or GpTableOp or GpFingerOp or GpPadOp or GpPadPressureOp or GpTenBitOp or GpCrc32Op;

            // The two programs read different things: a state program reads HMGamepadState,
            // a report program reads its state block.
            if (p.Gamepad && !gamepadOp && p.Ops[oi] is not (ConstOp or CounterOp))
            {
                // A gamepad program accepts only gamepad ops plus ConstOp and CounterOp; copies,
                // bit moves, lookups and WhenOp blocks are refused.
                throw new FormException(where, "a state program reads HMGamepadState and its counter slots over a template");
            }
            // A report program refuses only the gamepad ops; ConstOp and CounterOp are valid in
            // both kinds.
            if (!p.Gamepad && gamepadOp)
            {
                throw new FormException(where, "a report program reads its state block, not HMGamepadState");
            }

            switch (p.Ops[oi])
            {
                case GpButtonsOp g:
                {
                    // Moves is a flat list of (HMButton bit, report bit) pairs. For example [3,
                    // 10] moves button bit 3 to report bit 10, which is byte 1 with mask 0x04.
                    if (g.Moves.Length == 0 || (g.Moves.Length & 1) != 0)
                    {
                        throw new FormException(where + ".moves", "moves come in pairs");
                    }
                    for (int i = 0; i < g.Moves.Length; i += 2)
                    {
                        if (g.Moves[i] is < 0 or > 31)
                        {
                            throw new FormException($"{where}.moves[{i}]", "an HMButton bit is 0 to 31");
                        }
                        if (g.Moves[i + 1] < 0 || g.Moves[i + 1] >= p.Size * 8)
                        {
                            throw new FormException($"{where}.moves[{i + 1}]", "the report bit is outside the block");
                        }
                        // Byte index is bit >> 3 and the claimed mask is 1 << (bit & 7); this
                        // split is used by every single-bit writer below.
                        TakeBits($"{where}.moves[{i + 1}]", g.Moves[i + 1] >> 3, (byte)(1 << (g.Moves[i + 1] & 7)));
                    }
                    ops.Add(g);
                    break;
                }
                case GpFlagsOp f:
                {
                    // Flags and Bits are parallel arrays, entry i of each forming one flag-to-bit
                    // move.
                    if (f.Flags.Length == 0 || f.Flags.Length != f.Bits.Length)
                    {
                        throw new FormException(where + ".bits", "one report bit per flag");
                    }
                    for (int i = 0; i < f.Flags.Length; i++)
                    {
                        // Enum.IsDefined refuses any numeric value without a named member, so
                        // arbitrary casts into the enum cannot pass.
                        if (!Enum.IsDefined(f.Flags[i]))
                        {
                            throw new FormException($"{where}.flags[{i}]", "no such flag");
                        }
                        if (f.Bits[i] < 0 || f.Bits[i] >= p.Size * 8)
                        {
                            throw new FormException($"{where}.bits[{i}]", "the report bit is outside the block");
                        }
                        TakeBits($"{where}.bits[{i}]", f.Bits[i] >> 3, (byte)(1 << (f.Bits[i] & 7)));
                    }
                    ops.Add(f);
                    break;
                }
                case GpTriggerBitOp tb:
                {
                    if (tb.Src is not (GpFloat.LeftTrigger or GpFloat.RightTrigger))
                    {
                        throw new FormException(where + ".src", "a trigger bit reads a trigger's slot");
                    }
                    // Max is the count of a full pull and At the threshold, so 1 <= At <= Max <=
                    // 65535.
                    if (tb.Max is < 1 or > 65535)
                    {
                        throw new FormException(where + ".max", "a full pull is 1 to 65535 counts");
                    }
                    if (tb.At is < 1 || tb.At > tb.Max)
                    {
                        throw new FormException(where + ".at", "the bit sets at a count from 1 to max");
                    }
                    if (tb.Bit < 0 || tb.Bit >= p.Size * 8)
                    {
                        throw new FormException(where + ".bit", "the report bit is outside the block");
                    }
                    TakeBits(where + ".bit", tb.Bit >> 3, (byte)(1 << (tb.Bit & 7)));
                    ops.Add(tb);
                    break;
                }
                case GpLinearOp g:
                {
                    // Relies on the enum order: only GpFloat members declared at or before
                    // RightTrigger are accepted.
                    if (!Enum.IsDefined(g.Src) || g.Src > GpFloat.RightTrigger)
                    {
                        throw new FormException(where + ".src", "a linear value reads one of the six slots");
                    }
                    if (!Enum.IsDefined(g.Store))
                    {
                        throw new FormException(where + ".store", "no such store");
                    }
                    // Written as a negated range so that NaN, for which both comparisons are
                    // false, is refused as well.
                    if (!(g.Rest >= 0 && g.Rest <= 1))
                    {
                        throw new FormException(where + ".rest", "the rest value is in [0, 1]");
                    }
                    // A Word store claims two bytes, every other store one.
                    TakeWhole(where, g.Dst, g.Store == GpStore.Word ? 2 : 1);
                    ops.Add(g);
                    break;
                }
                case GpStick12Op g:
                {
                    // SrcY must be the enum member right after SrcX, so this depends on each
                    // stick's Y slot following its X slot in GpFloat.
                    if (g.SrcX is not (GpFloat.LeftStickX or GpFloat.RightStickX) ||
                        g.SrcY != g.SrcX + 1)
                    {
                        throw new FormException(where + ".src", "a 12-bit pair reads one stick's two slots");
                    }
                    // Both ends lie in 12 bits and are ordered; the two 12-bit values then fill
                    // the three claimed bytes exactly.
                    if (g.Min is < 0 or > 4095 || g.Max is < 0 or > 4095 || g.Min > g.Max)
                    {
                        throw new FormException(where + ".max", "a 12-bit pair's range is inside 0 to 4095");
                    }
                    TakeWhole(where, g.Dst, 3);
                    ops.Add(g);
                    break;
                }
                case GpRawOp g:
                {
                    if (!Enum.IsDefined(g.Src))
                    {
                        throw new FormException(where + ".src", "no such value");
                    }
                    // The width follows from the source: SensorTimestamp is 4 bytes,
                    // TouchpadPacketCounter 1, every other raw value 2; Bytes must restate it.
                    int width = g.Src is GpRaw.SensorTimestamp ? 4
                        : g.Src is GpRaw.TouchpadPacketCounter ? 1 : 2;
                    if (g.Bytes != width)
                    {
                        throw new FormException(where + ".bytes", "a raw value is written at its own width");
                    }
                    TakeWhole(where, g.Dst, g.Bytes);
                    ops.Add(g);
                    break;
                }
                case GpPressureOp g:
                    if (!Enum.IsDefined(g.Button))
                    {
                        throw new FormException(where + ".button", "no such button");
                    }
                    TakeWhole(where, g.Dst, 1);
                    ops.Add(g);
                    break;
                case GpTableOp g:
                {
                    if (!Enum.IsDefined(g.Src))
                    {
                        throw new FormException(where + ".src", "no such value");
                    }
                    // The table has exactly 256 entries, one per possible byte value.
                    if (g.Table.Length != MaxState)
                    {
                        throw new FormException(where + ".table", "a table has 256 entries");
                    }
                    // Only the upper bound is checked here; the message names -1 as the value for
                    // none.
                    if (g.Full > 255 || g.Charging > 255)
                    {
                        throw new FormException(where + ".full", "a value is a byte, or -1 for none");
                    }
                    // A whole-byte table write claims the byte; otherwise bits BitLo to BitHi are
                    // claimed.
                    if (g.Whole)
                    {
                        TakeWhole(where, g.Dst, 1);
                    }
                    else
                    {
                        if (g.BitLo < 0 || g.BitHi < g.BitLo || g.BitHi > 7)
                        {
                            throw new FormException(where + ".bits", "bits within one byte");
                        }
                        // For example BitLo 2, BitHi 4 gives ((1 << 3) - 1) << 2 = 0x1C.
                        TakeBits(where, g.Dst, (byte)(((1 << (g.BitHi - g.BitLo + 1)) - 1) << g.BitLo));
                    }
                    ops.Add(g);
                    break;
                }
                case GpFingerOp g:
                    if (g.Finger is not (0 or 1))
                    {
                        throw new FormException(where + ".finger", "a finger is 0 or 1");
                    }
                    // A finger's data takes four report bytes.
                    TakeWhole(where, g.Dst, 4);
                    ops.Add(g);
                    break;
                case GpPadOp g:
                    if (g.Pad is not (0 or 1))
                    {
                        throw new FormException(where + ".pad", "a pad is 0 or 1");
                    }
                    TakeWhole(where, g.Dst, 2);
                    ops.Add(g);
                    break;
                case GpPadPressureOp g:
                    if (g.Finger is not (0 or 1))
                    {
                        throw new FormException(where + ".finger", "a finger is 0 or 1");
                    }
                    if (g.Min is < 0 or > 65535 || g.Max is < 0 or > 65535)
                    {
                        throw new FormException(where + ".max", "a pressure's ends are 16-bit wire values, 0 to 65535");
                    }
                    TakeWhole(where, g.Dst, 2);
                    ops.Add(g);
                    break;
                case GpTenBitOp g:
                    // Relies on enum order: only defined GpRaw members declared at or before
                    // ThirdMotionY are accepted.
                    if (!Enum.IsDefined(g.Src) || g.Src > GpRaw.ThirdMotionY)
                    {
                        throw new FormException(where + ".src", "a ten-bit value reads a raw motion value");
                    }
                    // Both resolutions must be at least 1.
                    if (g.Resolution < 1 || g.SourceResolution < 1)
                    {
                        throw new FormException(where + ".resolution", "both resolutions are 1 or more");
                    }
                    TakeWhole(where, g.Dst, 2);
                    ops.Add(g);
                    break;
                case GpCrc32Op g:
                    // The CRC runs last, over bytes the other ops have written.
                    if (oi != p.Ops.Length - 1)
                    {
                        // Because the CRC must be the last op, a second CRC op is never last, so a
                        // program carries at most one.
                        throw new FormException(where, "the CRC is the last op, over the bytes the others wrote");
                    }
                    // When From <= To, the four checksum bytes Dst to Dst + 3 meet the covered
                    // range exactly when Dst <= To and From <= Dst + 3. For example From 0, To 59
                    // accepts Dst 60 but refuses Dst 58.
                    if (g.From < 0 || g.To >= p.Size ||
                        // The checksum's own four bytes lie outside the range it covers.
                        (g.From <= g.To && (g.Dst <= g.To && g.From <= g.Dst + 3)))
                    {
                        throw new FormException(where + ".scope", "the CRC covers bytes of the block other than its own");
                    }
                    // Claiming the checksum bytes also bounds Dst + 3 inside the block.
                    TakeWhole(where, g.Dst, 4);
                    ops.Add(g);
                    break;
                case GpScaledOp g:
                    // Relies on enum order: only defined GpFloat members declared at or after
                    // AccelerometerX are accepted.
                    if (!Enum.IsDefined(g.Src) || g.Src < GpFloat.AccelerometerX)
                    {
                        throw new FormException(where + ".src", "a scaled value reads a calibrated motion value");
                    }
                    // A zero or non-finite term in either place would make every scaled value 0 or
                    // non-finite.
                    if (!double.IsFinite(g.Num) || !double.IsFinite(g.Den) || g.Den == 0 || g.Num == 0)
                    {
                        throw new FormException(where + ".scale", "the scale is a finite ratio, neither term 0");
                    }
                    // With Stride at least 2, repeated 2-byte writes cannot overlap one another.
                    if (g.Count < 1 || (g.Count > 1 && g.Stride < 2))
                    {
                        throw new FormException(where + ".repeat", "one write or more, two bytes or more apart");
                    }
                    // The last write ends at Dst + (Count - 1) * Stride + 2, computed in 64 bits.
                    // For example Dst 10, Count 3, Stride 6 needs a block of at least 24 bytes.
                    // This check also keeps every k * Stride in the loop below inside int range.
                    if (g.Dst < 0 || g.Dst + (long)(g.Count - 1) * g.Stride + 2 > p.Size)
                    {
                        throw new FormException(where + ".repeat", $"the writes pass the {p.Size}-byte block");
                    }
                    for (int k = 0; k < g.Count; k++)
                    {
                        TakeWhole(where, g.Dst + k * g.Stride, 2);
                    }
                    ops.Add(g);
                    break;
                case ConstOp c:
                    // A top-level ConstOp writes no op bytes, so it claims nothing in whole or
                    // orBits; it only fills template bytes, each at most once.
                    Range(where, c.At, c.Bytes.Length, p.Size, "report bytes");
                    for (int i = 0; i < c.Bytes.Length; i++)
                    {
                        if (templateSet[c.At + i])
                        {
                            throw new FormException(where, $"template byte {c.At + i} is set twice");
                        }
                        templateSet[c.At + i] = true;
                        template[c.At + i] = c.Bytes[i];
                    }
                    break;

                case WhenOp w:
                    // The condition is checked before the block's ops, so a bad condition is
                    // reported first.
                    CheckCondition(where + ".when", w.Cond, p.RegisterBits);
                    if (w.Ops.Length == 0)
                    {
                        throw new FormException(where + ".ops", "a block needs an op");
                    }
                    for (int i = 0; i < w.Ops.Length; i++)
                    {
                        string path = $"{where}.ops[{i}]";
                        switch (w.Ops[i])
                        {
                            // A block's constant only has to land inside the report: its bytes are
                            // never folded into the template.
                            case ConstOp c:
                                // Bytes written by a block are not claimed, so they may overlap
                                // bytes that unconditional ops or other blocks write.
                                Range(path, c.At, c.Bytes.Length, p.Size, "report bytes");
                                break;

                            case CopyOp c:
                                // A block copy is bounded on both ends, the report range and the
                                // state range.
                                Range(path, c.Dst, c.Len, p.Size, "report bytes");
                                Range(path + ".src", c.Src, c.Len, p.StateSize, "state bytes");
                                break;
                            case CounterOp co:
                                Counter(path, co, true);
                                break;
                            default:
                                // Any other type in a block is refused, including a nested WhenOp
                                // and every gamepad op.
                                throw new FormException(path, "a conditional block holds constant bytes, copies and counters");
                        }
                    }
                    // Blocks are returned apart from the unconditional ops, in input order.
                    blocks.Add(w);
                    break;

                case CopyOp c:
                    // The source range is checked before the destination is claimed, so the first
                    // error reported is the state side.
                    Range(where + ".src", c.Src, c.Len, p.StateSize, "state bytes");
                    TakeWhole(where, c.Dst, c.Len);
                    ops.Add(c);
                    break;
                case BitsOp b:
                {
                    // Moves pairs a state bit with a report bit; each state bit must lie inside
                    // StateSize * 8 bits, and each report bit is claimed on its own.
                    if (b.Moves.Length == 0 || (b.Moves.Length & 1) != 0)
                    {
                        throw new FormException(where + ".moves", "moves come in pairs");
                    }
                    for (int i = 0; i < b.Moves.Length; i += 2)
                    {
                        if (b.Moves[i] < 0 || b.Moves[i] >= p.StateSize * 8)
                        {
                            throw new FormException($"{where}.moves[{i}]", "the state bit is outside the state block");
                        }
                        if (b.Moves[i + 1] < 0 || b.Moves[i + 1] >= p.Size * 8)
                        {
                            throw new FormException($"{where}.moves[{i + 1}]", "the report bit is outside the report");
                        }
                        TakeBits($"{where}.moves[{i + 1}]", b.Moves[i + 1] >> 3, (byte)(1 << (b.Moves[i + 1] & 7)));
                    }
                    ops.Add(b);
                    break;
                }
                case LookupOp l:
                {
                    // A lookup reads 1 to 8 bits, all within one state byte: for example SrcBit 13
                    // with 4 bits gives (13 & 7) + 4 = 9 and is refused.
                    if (l.Bits is < 1 or > 8)
                    {
                        throw new FormException(where + ".bits", "a lookup reads 1 to 8 bits");
                    }
                    if (l.SrcBit < 0 || (long)l.SrcBit + l.Bits > p.StateSize * 8)
                    {
                        throw new FormException(where + ".bit", "the bits are outside the state block");
                    }
                    if ((l.SrcBit & 7) + l.Bits > 8)
                    {
                        throw new FormException(where + ".bits", $"bits {l.SrcBit} to {l.SrcBit + l.Bits - 1} span two state bytes, and a lookup reads one");
                    }
                    // One entry per value of the bits read, so 3 bits need 8 entries.
                    if (l.Table.Length != (1 << l.Bits))
                    {
                        throw new FormException(where + ".table", $"the table has {l.Table.Length} entries for {l.Bits} bits");
                    }
                    // The ORed-in bits are the union of what the table can return.
                    byte ctx = 0;
                    // For example a table {0x01, 0x04} claims 0x05 at Dst.
                    foreach (byte t in l.Table)
                    {
                        ctx |= t;
                    }
                    TakeBits(where, l.Dst, ctx);
                    ops.Add(l);
                    break;
                }
                case XorOp x:
                    // Every destination byte is claimed as all eight bits through TakeBits. It
                    // therefore conflicts with any other writer of that byte, and the template
                    // check after the loop requires the template byte under it to be 0.
                    Range(where + ".src", x.Src, x.Len, p.StateSize, "state bytes");
                    Range(where, x.Dst, x.Len, p.Size, "report bytes");
                    for (int i = 0; i < x.Len; i++)
                    {
                        TakeBits(where, x.Dst + i, 0xFF);
                    }
                    ops.Add(x);
                    break;
                case Swap16Op s:
                    // The state range is computed with 2L so Words * 2 is formed in 64 bits.
                    if (s.Words < 1)
                    {
                        throw new FormException(where + ".words", "a swap16 moves at least one word");
                    }
                    Range(where + ".src", s.Src, s.Words * 2L, p.StateSize, "state bytes");
                    TakeWhole(where, s.Dst, s.Words * 2);
                    ops.Add(s);
                    break;
                case FieldOp f:
                {
                    // The read is validated first, so Bits is within 1 to 25, or is a 16-bit word,
                    // before the raw maximum is formed below.
                    Read(where + ".from", f.From);
                    // The scaled range is checked in 64 bits, so it cannot overflow here.
                    long max = f.From.BigEndianWord ? 0xFFFF : (1L << f.From.Bits) - 1;
                    if (f.Center < 0 || f.Center > max)
                    {
                        throw new FormException(where + ".center", $"the center {f.Center} is outside the read's raw range, 0 to {max}");
                    }
                    // The farthest raw distance from the center; for example max 1023 and center
                    // 512 give max(512, 511) = 512.
                    long reach = Math.Max(Math.Abs(0 - f.Center), Math.Abs(max - f.Center));
                    if (f.Den == 0)
                    {
                        throw new FormException(where + ".den", "the divisor is zero");
                    }
                    // Worst-case scaled magnitude, with each term widened to long before Math.Abs.
                    // For example reach 512, Num 3, Den 2 and Offset 100 give 768 + 100 = 868,
                    // well under 2^30.
                    long mag = reach * Math.Abs((long)f.Num) / Math.Abs((long)f.Den) + Math.Abs((long)f.Offset);
                    if (mag >= (1L << 30))
                    {
                        throw new FormException(where + ".num", $"the scaled range reaches {mag}, past 2^30");
                    }
                    // The clamp bounds must be ordered and each within plus or minus 2^30.
                    if (Math.Abs((long)f.Min) >= (1L << 30) || Math.Abs((long)f.Max) >= (1L << 30) || f.Min > f.Max)
                    {
                        throw new FormException(where + ".min", "the bounds must be ordered and inside 2^30");
                    }
                    if (f.OutBytes is < 1 or > 2)
                    {
                        throw new FormException(where + ".bytes", "a field writes 1 or 2 bytes");
                    }
                    TakeWhole(where, f.Dst, f.OutBytes);
                    ops.Add(f);
                    break;
                }
                case Pack12Op g:
                    // Each axis reads two state bytes; the three output bytes are claimed whole.
                    Range(where + ".x", g.SrcX, 2, p.StateSize, "state bytes");
                    Range(where + ".y", g.SrcY, 2, p.StateSize, "state bytes");
                    TakeWhole(where, g.Dst, 3);
                    ops.Add(g);
                    break;
                case CounterOp c:
                    // Outside a block, the counter's bytes are claimed whole and the op joins the
                    // unconditional list.
                    Counter(where, c, false);
                    ops.Add(c);
                    break;
                case Hat8Op h:
                {
                    Read(where + ".x", h.X);
                    Read(where + ".y", h.Y);
                    // The center must fit both axes' raw ranges. For example an 8-bit X and a
                    // big-endian word Y give limit min(255, 65535) = 255.
                    long xm = h.X.BigEndianWord ? 0xFFFF : (1L << h.X.Bits) - 1;
                    long ym = h.Y.BigEndianWord ? 0xFFFF : (1L << h.Y.Bits) - 1;
                    long limit = Math.Min(xm, ym);
                    if (h.Center < 0 || h.Center > limit)
                    {
                        throw new FormException(where + ".center", $"the center {h.Center} is outside the reads' raw range, 0 to {limit}");
                    }
                    if (h.Deadzone is < 0 or > 65535)
                    {
                        throw new FormException(where + ".deadzone", "the dead zone is 0 to 65535 counts");
                    }
                    // The hat table needs nine entries.
                    if (h.Table9.Length != 9)
                    {
                        throw new FormException(where + ".table", "a hat table has 9 entries");
                    }
                    TakeWhole(where, h.Dst, 1);
                    ops.Add(h);
                    break;
                }
                case MaxOfOp m:
                {
                    // A term's parts are concatenated into one index, so their total width sets
                    // its table size. For example parts of 4 and 3 bits give 7 bits and need a
                    // 128-entry table.
                    if (m.Terms.Length == 0)
                    {
                        throw new FormException(where + ".terms", "a decoded value needs a term");
                    }
                    for (int t = 0; t < m.Terms.Length; t++)
                    {
                        string path = $"{where}.terms[{t}]";
                        int bits = 0;
                        if (m.Terms[t].Parts.Length == 0)
                        {
                            throw new FormException(path + ".parts", "a term needs a part");
                        }
                        for (int p2 = 0; p2 < m.Terms[t].Parts.Length; p2++)
                        {
                            Read($"{path}.parts[{p2}]", m.Terms[t].Parts[p2]);
                            // A term indexes one lookup, so its parts are bit reads: a word read
                            // has no bits of its own to index a table with.
                            if (m.Terms[t].Parts[p2].BigEndianWord)
                            {
                                throw new FormException($"{path}.parts[{p2}]", "a part is a bit read");
                            }
                            bits += m.Terms[t].Parts[p2].Bits;
                        }
                        if (bits > MaxDecodeBits)
                        {
                            throw new FormException(path + ".parts", $"{bits} bits is past the {MaxDecodeBits} a term indexes");
                        }
                        if (m.Terms[t].Table.Length != (1 << bits))
                        {
                            throw new FormException(path + ".table", $"the table has {m.Terms[t].Table.Length} entries for {bits} bits");
                        }
                    }
                    // The decoded result is one whole byte.
                    TakeWhole(where, m.Dst, 1);
                    ops.Add(m);
                    break;
                }
                default:
                    // Any Op subtype with no case here is refused by name.
                    throw new FormException(where, "no op " + p.Ops[oi].GetType().Name);
            }
        }

        // Runs once every ConstOp has landed. For example template byte 0x80 accepts an OR of 0x01
        // but refuses an OR of 0x80.
        foreach (var (path, at, bits) in orWrites)
        {
            if ((template[at] & bits) != 0)
            {
                throw new FormException(path, $"template byte {at} is 0x{template[at]:X2}, and this op ORs bits 0x{bits:X2} into it, which it could never clear");
            }
        }

        // The hash is SHA-256 over the UTF-8 canonical text, as uppercase hex, so equal canonical
        // text always yields the same hash.
        string canonical = ProgramForm.Canonicalize(p);
        string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(canonical)));
        // Template, Unconditional and Blocks are new arrays; Spec is the same object that was
        // passed in.
        return new ValidProgram
        {
            Spec = p,
            Template = template,
            Unconditional = ops.ToArray(),
            Blocks = blocks.ToArray(),
            Canonical = canonical,
            Hash = hash,
        };
    }

    /// <summary>
    /// A condition is 1 to 8 groups, each holding at least one term. Every term names an existing
    /// register, carries a nonzero mask inside that register's width, and gives either one value or
    /// a nonempty In list, with every value inside the mask. The term's NotEqual flag is not
    /// checked here.
    /// </summary>
    public static void CheckCondition(string path, Condition c, int[] registerBits)
    {
        if (c.Groups.Length == 0)
        {
            throw new FormException(path, "a condition needs a group");
        }

        if (c.Groups.Length > MaxGroups)
        {
            throw new FormException(path, $"{c.Groups.Length} groups is past the {MaxGroups} a condition compiles to");
        }

        // The terms of a group are ANDed, and the groups are ORed.
        for (int g = 0; g < c.Groups.Length; g++)
        {
            if (c.Groups[g].Length == 0)
            {
                throw new FormException($"{path}[{g}]", "a group needs a term");
            }
            for (int t = 0; t < c.Groups[g].Length; t++)
            {
                Term term = c.Groups[g][t];
                string p = $"{path}[{g}][{t}]";
                if (term.Register < 0 || term.Register >= registerBits.Length)
                {
                    throw new FormException(p + ".register", "no such register");
                }

                // The mask is applied to the report register and to the value: the value is
                // what the mask leaves, so it cannot have bits the mask strips.
                int width = registerBits[term.Register];
                // Computed in 64 bits because an int 1 << 32 would wrap to 1; the 32-bit case is
                // all ones. For example width 12 gives 0xFFF.
                uint all = (uint)(width == MaxRegisters ? 0xFFFFFFFF : (1L << width) - 1);
                // For example with width 8, mask 0x1F0 has bit 0x100 outside 0xFF and is refused.
                if (term.Mask == 0 || (term.Mask & ~all) != 0)
                {
                    throw new FormException(p + ".mask", $"the mask must be nonzero and inside the register's {width} bits");
                }
                // A null In selects the single Value form; otherwise In lists the values.
                if (term.In == null)
                {
                    // For example mask 0x0F with value 0x12 leaves 0x10 outside the mask and is
                    // refused.
                    if ((term.Value & ~term.Mask) != 0)
                    {
                        throw new FormException(p + ".value", "the value has bits outside the mask");
                    }
                }
                else
                {
                    if (term.In.Length == 0)
                    {
                        throw new FormException(p + ".in", "an in term needs a value");
                    }
                    for (int b = 0; b < term.In.Length; b++)
                    {
                        if ((term.In[b] & ~term.Mask) != 0)
                        {
                            throw new FormException($"{p}.in[{b}]", "the value has bits outside the mask");
                        }
                    }
                }
            }
        }
    }

    /// <summary>Stable text for a program's identity.</summary>
    public static string Canonicalize(ProgramSpec p)
    {
        // Ops are written in list order, each followed by ';', so two specs that differ only in op
        // order canonicalize to different text and hashes.
        var sb = new StringBuilder();
        // The gamepad form and the report form are different programs over different inputs,
        // so two that agree everywhere but here must not share an id.
        if (p.Gamepad)
        {
            sb.Append("src=gamepad;");
        }
        // For example size 8, state 16 and registers [8, 16] give "size=8;state=16;regs=8,16;".
        sb.Append(CultureInfo.InvariantCulture, $"size={p.Size};state={p.StateSize};regs={Ints(p.RegisterBits)};");
        foreach (Op op in p.Ops)
        {
            Op(sb, op);
            sb.Append(';');
        }
        return sb.ToString();
    }

    /// <summary>
    /// Comma-joined integers in invariant form.
    /// </summary>
    private static string Ints(IEnumerable<int> v) => string.Join(",", v.Select(x => x.ToString(I)));

    /// <summary>
    /// Convert.ToHexString yields uppercase hex with no separators.
    /// </summary>
    private static string Hex(byte[] b) => Convert.ToHexString(b);

    /// <summary>
    /// The "R" round-trip format writes a double so it parses back to the same value, so distinct
    /// doubles produce distinct text.
    /// </summary>
    private static string D(double d) => d.ToString("R", I);

    /// <summary>
    /// A read becomes "offset:bits:flag", with 1 for a big-endian word and 0 otherwise.
    /// </summary>
    private static string S(Src s) => string.Create(I, $"{s.BitOffset}:{s.Bits}:{(s.BigEndianWord ? 1 : 0)}");

    /// <summary>
    /// Writes one tagged form per op type, with booleans as 1 or 0 and enums as their integer
    /// values. A WhenOp recurses into its own ops, and an unknown type throws
    /// InvalidOperationException. Validate calls this only after every op has matched a case.
    /// </summary>
    private static void Op(StringBuilder sb, Op op)
    {
        switch (op)
        {
            case GpButtonsOp g:
                sb.Append(CultureInfo.InvariantCulture, $"gpbuttons({string.Join(",", g.Moves.Select(i => i.ToString(I)))})");
                break;
            case GpFlagsOp g:
                sb.Append(CultureInfo.InvariantCulture, $"gpflags({string.Join(",", g.Flags.Select(f => ((int)f).ToString(I)))};{string.Join(",", g.Bits.Select(i => i.ToString(I)))})");
                break;
            case GpTriggerBitOp g:
                sb.Append(CultureInfo.InvariantCulture, $"gptriggerbit({(int)g.Src},{g.Max},{g.At},{g.Bit})");
                break;
            case GpLinearOp g:
                sb.Append(CultureInfo.InvariantCulture, $"gplinear({(int)g.Src},{g.Min},{g.Max},{(g.Invert ? 1 : 0)},{D(g.Rest)},{(int)g.Store},{g.Dst})");
                break;
            case GpStick12Op g:
                sb.Append(CultureInfo.InvariantCulture, $"gpstick12({(int)g.SrcX},{(int)g.SrcY},{g.Min},{g.Max},{(g.InvertY ? 1 : 0)},{g.Dst})");
                break;
            case GpScaledOp g:
                sb.Append(CultureInfo.InvariantCulture, $"gpscaled({(int)g.Src},{D(g.Num)},{D(g.Den)},{(g.Negate ? 1 : 0)},{g.Dst},{g.Count},{g.Stride})");
                break;
            case GpRawOp g:
                sb.Append(CultureInfo.InvariantCulture, $"gpraw({(int)g.Src},{g.Dst},{g.Bytes})");
                break;
            case GpPressureOp g:
                sb.Append(CultureInfo.InvariantCulture, $"gppressure({(int)g.Button},{g.Dst})");
                break;
            case GpTableOp g:
                sb.Append(CultureInfo.InvariantCulture, $"gptable({(int)g.Src},{Hex(g.Table)},{g.Full},{g.Charging},{g.Dst},{g.BitLo},{g.BitHi},{(g.Whole ? 1 : 0)})");
                break;
            case GpFingerOp g:
                sb.Append(CultureInfo.InvariantCulture, $"gpfinger({g.Finger},{g.Dst})");
                break;
            case GpPadOp g:
                sb.Append(CultureInfo.InvariantCulture, $"gppad({g.Pad},{(g.IsY ? 1 : 0)},{(g.OrStick ? 1 : 0)},{g.Min},{g.Max},{(g.Invert ? 1 : 0)},{g.Dst})");
                break;
            case GpPadPressureOp g:
                sb.Append(CultureInfo.InvariantCulture, $"gppadpressure({g.Finger},{g.Min},{g.Max},{g.Dst})");
                break;
            case GpTenBitOp g:
                sb.Append(CultureInfo.InvariantCulture, $"gpten({(int)g.Src},{g.Resolution},{g.SourceResolution},{g.Center},{(g.Invert ? 1 : 0)},{g.Dst})");
                break;
            case GpCrc32Op g:
                sb.Append(CultureInfo.InvariantCulture, $"gpcrc({Hex(g.Prefix)},{g.From},{g.To},{g.Dst})");
                break;
            case ConstOp c:
                sb.Append(CultureInfo.InvariantCulture, $"const({c.At},{Hex(c.Bytes)})");
                break;
            case CopyOp c:
                sb.Append(CultureInfo.InvariantCulture, $"copy({c.Src},{c.Dst},{c.Len})");
                break;
            case BitsOp b:
                sb.Append(CultureInfo.InvariantCulture, $"bits({string.Join(",", b.Moves.Select(i => i.ToString(I)))})");
                break;
            case XorOp x:
                sb.Append(CultureInfo.InvariantCulture, $"xor({x.Src},{x.Dst},{x.Len},{x.Mask})");
                break;
            case Swap16Op s:
                sb.Append(CultureInfo.InvariantCulture, $"swap16({s.Src},{s.Dst},{s.Words})");
                break;
            case LookupOp l:
                sb.Append(CultureInfo.InvariantCulture, $"lookup({l.SrcBit},{l.Bits},{l.Dst},{Hex(l.Table)})");
                break;
            case FieldOp f:
                sb.Append(CultureInfo.InvariantCulture, $"field({S(f.From)},{f.Center},{(f.Negate?1:0)},{f.Num},{f.Den},{f.Offset},{f.Min},{f.Max},{(f.Wrap16?1:0)},{f.Dst},{f.OutBytes},{(f.OutBigEndian?1:0)})");
                break;
            case Pack12Op g:
                sb.Append(CultureInfo.InvariantCulture, $"pack12({g.SrcX},{g.SrcY},{g.Dst})");
                break;
            case CounterOp c:
                sb.Append(CultureInfo.InvariantCulture, $"counter({c.Slot},{c.Dst},{c.Width},{c.Scale},{c.Add},{(c.BigEndian ? 1 : 0)})");
                break;
            case Hat8Op h:
                sb.Append(CultureInfo.InvariantCulture, $"hat8({S(h.X)},{S(h.Y)},{h.Center},{h.Deadzone},{(h.YUp ? 1 : 0)},{Hex(h.Table9)},{h.Dst})");
                break;
            case MaxOfOp m:
            {
                // A term's parts are joined with '+', followed by ':' and its table in hex. For
                // example parts at 0 and 4 give "0:4:0+4:3:0:" and then the table.
                static string Term(DecodeTerm x) => string.Join("+", x.Parts.Select(S)) + ":" + Convert.ToHexString(x.Table);
                sb.Append(CultureInfo.InvariantCulture, $"maxof({m.Dst}");
                foreach (DecodeTerm x in m.Terms)
                {
                    sb.Append(CultureInfo.InvariantCulture, $",[{Term(x)}]");
                }
                sb.Append(')');
                break;
            }
            case WhenOp w:
                // A block becomes "when(condition){op;op;}", its inner ops written with the same
                // trailing ';' as top-level ones.
                sb.Append("when(");
                sb.Append(CanonicalCondition(w.Cond));
                sb.Append("){");
                foreach (Op o in w.Ops)
                {
                    Op(sb, o);
                    sb.Append(';');
                }
                sb.Append('}');
                break;
            default:
                throw new InvalidOperationException(op.GetType().Name);
        }
    }

    /// <summary>
    /// Groups are joined with '|' and terms with '&amp;'. Each term is "r", register, ":", mask
    /// hex, ":", eq or ne, ":", then the value in hex or "in" with the hex values joined by '.'.
    /// For example register 2, mask 0xF0, equal to 0x30 gives "r2:F0:eq:30".
    /// </summary>
    public static string CanonicalCondition(Condition c)
    {
        return string.Join("|", c.Groups.Select(g => string.Join("&", g.Select(t =>
            "r" + t.Register.ToString(I) + ":" + t.Mask.ToString("X", I) + ":" + (t.NotEqual ? "ne" : "eq") + ":" + (t.In == null ? t.Value.ToString("X", I) : "in" + string.Join(".", t.In.Select(v => v.ToString("X", I))))))));
    }
}
