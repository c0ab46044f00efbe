/*
 * Turns a validated gamepad program into a per-frame writer for a report buffer. The constructor
 * sorts each unconditional op by kind into its own array. Button moves are merged into
 * shift-and-mask groups, flags are reduced to a byte index and bit mask, and a CRC seed over the
 * op's prefix is computed once. Each Run copies the template into the caller's buffer, applies the
 * stages in a fixed order, and writes the CRC last. Run reads stick and trigger values from the
 * float array `sl` and counter slots from `c`.
 */
using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Internal;

/// <summary>
/// Writes a gamepad state into a report in one pass over the template. Buttons move as
/// shifted words, flags as single bits, then trigger bits, linear axes and scaled motion,
/// then every other op in order. The CRC over the finished frame comes last.
/// </summary>
internal sealed class StateProgram
{
    /// <summary>
    /// Copied whole into the output at the start of every Run. Most stages OR into it, so bits
    /// already set in the template stay set.
    /// </summary>
    private readonly byte[] _template;
    /// <summary>
    /// One entry per (destination byte, shift) pair, holding the union of every button bit that
    /// lands there with that same shift.
    /// </summary>
    private readonly Group[] _groups;
    private readonly FlagW[] _flags;
    private readonly GpTriggerBitOp[] _triggerBits;
    private readonly GpLinearOp[] _linear;
    private readonly GpScaledOp[] _scaled;
    private readonly Op[] _others;
    /// <summary>
    /// Null when the program has no CRC op; if several appear, the last one seen in the constructor
    /// wins.
    /// </summary>
    private readonly GpCrc32Op? _crc;
    /// <summary>
    /// CRC register already advanced over the op's prefix bytes, so each Run only hashes the frame
    /// range.
    /// </summary>
    private readonly uint _crcStart;

    public StateProgram(ValidProgram v)
    {
        // Only gamepad specs get a state program.
        if (!v.Spec.Gamepad) throw new ArgumentException("not a state program", nameof(v));
        Program = v;
        _template = v.Template;
        var groups = new Dictionary<(int dst, int shift), uint>();
        var flags = new List<FlagW>();
        var triggerBits = new List<GpTriggerBitOp>();
        var linear = new List<GpLinearOp>();
        var scaled = new List<GpScaledOp>();
        var others = new List<Op>();
        foreach (var op in v.Unconditional)
        {
            if (op is GpButtonsOp b)
            {
                for (int i = 0; i < b.Moves.Length; i += 2)
                {
                    int bit = b.Moves[i], pos = b.Moves[i + 1];
                    // The key is the target byte plus source bit minus target bit. Example:
                    // Buttons bit 4 to report bit 10 gives key (1, 2), so `bits >> 2` puts it at
                    // bit 2. Bit 0 to bit 5 gives shift -5, and Run shifts left.
                    var k = (pos >> 3, bit - (pos & 7));
                    // Moves sharing a key fold into one mask, so Run needs one shift-and-mask per
                    // key rather than per button.
                    groups[k] = (groups.TryGetValue(k, out uint m) ? m : 0u) | (1u << (pos & 7));
                }
                continue;
            }
            if (op is GpFlagsOp g)
            {
                for (int i = 0; i < g.Flags.Length; i++)
                    flags.Add(new FlagW(g.Flags[i], g.Bits[i] >> 3, (byte)(1 << (g.Bits[i] & 7))));
                continue;
            }
            if (op is GpTriggerBitOp t) { triggerBits.Add(t); continue; }
            if (op is GpLinearOp l) { linear.Add(l); continue; }
            if (op is GpScaledOp sc) { scaled.Add(sc); continue; }
            if (op is GpCrc32Op c) { _crc = c; _crcStart = Crc32.Update(0xFFFFFFFFu, c.Prefix); continue; }
            if (op is GpRawOp or GpPressureOp or GpTableOp or GpFingerOp or GpPadOp or GpPadPressureOp
                                or GpTenBitOp or GpStick12Op or CounterOp)
            { others.Add(op); continue; }
            // Any op kind not listed above fails here, so Run never meets an unhandled op.
            throw new InvalidOperationException($"no state stage for {op.GetType().Name}");
        }
        _groups = new Group[groups.Count];
        int n = 0;
        // Order of groups does not matter because each group only ORs into its byte.
        foreach (var ((dst, shift), mask) in groups) _groups[n++] = new Group(dst, shift, mask);
        _flags = flags.ToArray();
        _triggerBits = triggerBits.ToArray();
        _linear = linear.ToArray();
        _scaled = scaled.ToArray();
        _others = others.ToArray();
    }

    private readonly struct Group
    {
        public readonly int Dst, Shift;
        public readonly uint Mask;
        public Group(int d, int s, uint m) { Dst = d; Shift = s; Mask = m; }
    }
    private readonly struct FlagW
    {
        public readonly GpFlag Flag;
        public readonly int Dst;
        public readonly byte Bit;
        public FlagW(GpFlag f, int d, byte b) { Flag = f; Dst = d; Bit = b; }
    }

    public ValidProgram Program { get; }

    /// <summary>
    /// Any value not matched falls through to the touchpad packet counter.
    /// </summary>
    private static unsafe long Raw(GpRaw r, in HMGamepadState st) => r switch
    {
        GpRaw.GyroPitch => st.GyroPitch,
        GpRaw.GyroYaw => st.GyroYaw,
        GpRaw.GyroRoll => st.GyroRoll,
        GpRaw.AccelX => st.AccelX,
        GpRaw.AccelY => st.AccelY,
        GpRaw.AccelZ => st.AccelZ,
        GpRaw.SensorTimestamp => st.SensorTimestamp,
        _ => st.TouchpadPacketCounter,
    };

    /// <summary>
    /// Returns the analog pressure and whether the digital control is down. D-pad presses come from
    /// the hat through Holds.
    /// </summary>
    private static unsafe (byte v, bool held) Pressure(GpPressure p, in HMGamepadState st, float* sl) => p switch
    {
        GpPressure.A => (st.PressureA, (st.Buttons & HMButton.A) != 0),
        GpPressure.B => (st.PressureB, (st.Buttons & HMButton.B) != 0),
        GpPressure.X => (st.PressureX, (st.Buttons & HMButton.X) != 0),
        GpPressure.Y => (st.PressureY, (st.Buttons & HMButton.Y) != 0),
        GpPressure.LeftBumper => (st.PressureLeftBumper, (st.Buttons & HMButton.LeftBumper) != 0),
        GpPressure.RightBumper => (st.PressureRightBumper, (st.Buttons & HMButton.RightBumper) != 0),
        GpPressure.DpadUp => (st.PressureDpadUp, Holds(GpFlag.DpadUp, st, sl)),
        GpPressure.DpadRight => (st.PressureDpadRight, Holds(GpFlag.DpadRight, st, sl)),
        GpPressure.DpadDown => (st.PressureDpadDown, Holds(GpFlag.DpadDown, st, sl)),
        _ => (st.PressureDpadLeft, Holds(GpFlag.DpadLeft, st, sl)),
    };

    private unsafe void Other(Op op, in HMGamepadState st, float* sl, byte* d, uint* c)
    {
        if (op is GpRawOp r)
        {
            ulong v = (ulong)Raw(r.Src, st);
            // Little-endian: the low byte goes first, and bytes beyond `r.Bytes` are dropped.
            for (int i = 0; i < r.Bytes; i++) d[r.Dst + i] = (byte)(v >> 8 * i);
        }
        else if (op is GpPressureOp pr)
        {
            var (v, held) = Pressure(pr.Button, st, sl);
            // Analog pressure wins; a pressed button reporting 0 pressure writes 255, so
            // digital-only input reads as full.
            d[pr.Dst] = v != 0 ? v : (held ? (byte)255 : (byte)0);
        }
        else if (op is GpTableOp bt)
        {
            // Full takes priority over Charging, and a negative index disables either. Otherwise
            // the table is indexed by the hat or the battery level.
            int key = bt.Full >= 0 && st.BatteryFull ? bt.Full
                : bt.Charging >= 0 && st.BatteryCharging ? bt.Charging
                : bt.Table[bt.Src == GpByte.Hat ? (byte)st.Hat : st.BatteryLevel];
            if (bt.Whole) d[bt.Dst] = (byte)key;
            else d[bt.Dst] |= (byte)((key << bt.BitLo) & (((1 << (bt.BitHi - bt.BitLo + 1)) - 1) << bt.BitLo));
        }
        else if (op is GpFingerOp f)
        {
            bool active = f.Finger == 1 ? st.TouchpadFinger1Active : st.TouchpadFinger0Active;
            int x = f.Finger == 1 ? st.TouchpadFinger1X : st.TouchpadFinger0X;
            int y = f.Finger == 1 ? st.TouchpadFinger1Y : st.TouchpadFinger0Y;
            int id = f.Finger == 1 ? st.TouchpadFinger1Id : st.TouchpadFinger0Id;
            // The low 7 bits hold the id; bit 7 is set when the finger is not touching.
            d[f.Dst] = (byte)((id & 0x7F) | (active ? 0 : 0x80));
            d[f.Dst + 1] = (byte)(x & 0xFF);
            // X and Y are packed as 12 bits each. Example: x 0x123, y 0x456 gives bytes 0x23,
            // 0x61, 0x45.
            d[f.Dst + 2] = (byte)(((x >> 8) & 0x0F) | ((y & 0x0F) << 4));
            d[f.Dst + 3] = (byte)((y >> 4) & 0xFF);
        }
        else if (op is GpPadOp pa)
        {
            short v;
            if (pa.Pad == 0 ? st.TouchpadFinger0Active : st.TouchpadFinger1Active)
            {
                ushort raw = pa.Pad == 0 ? (pa.IsY ? st.TouchpadFinger0Y : st.TouchpadFinger0X)
                                         : (pa.IsY ? st.TouchpadFinger1Y : st.TouchpadFinger1X);
                // The coordinate is normalized against 1919 or 1079 and centered. x 1919 gives
                // 0.5, which becomes 32767; x 0 gives -32767.
                float range = pa.IsY ? 1079f : 1919f;
                var lin = Math.Clamp(raw / range, 0f, 1f) - 0.5f;
                if (pa.Invert) lin = -lin;
                v = (short)Math.Clamp((int)Math.Round(lin * 2f * 32767f), -32767, 32767);
            }
            else if (pa.OrStick)
            {
                // Pad 0 reads `sl` indices 0 and 1, and pad 1 reads 2 and 3; Holds reads the
                // triggers at 4 and 5.
                double s = sl[(pa.Pad == 0 ? 0 : 2) + (pa.IsY ? 1 : 0)];
                v = (short)WireArith.Linear(s, pa.Min, pa.Max, pa.Invert, 0.5);
            }
            else v = 0;
            d[pa.Dst] = (byte)v; d[pa.Dst + 1] = (byte)(v >> 8);
        }
        else if (op is GpPadPressureOp pp)
        {
            float t = pp.Finger == 1 ? st.TouchpadFinger1Pressure : st.TouchpadFinger0Pressure;
            bool on = pp.Finger == 1 ? st.TouchpadFinger1Active : st.TouchpadFinger0Active;
            // A positive reported pressure is used as is. Otherwise an active finger counts as 1.0
            // and an idle one as 0.
            int v = WireArith.Linear(t > 0f ? t : (on ? 1.0 : 0.0), pp.Min, pp.Max, false, 0);
            d[pp.Dst] = (byte)v; d[pp.Dst + 1] = (byte)(v >> 8);
        }
        else if (op is GpStick12Op s12)
        {
            int x = WireArith.Linear(sl[(byte)s12.SrcX], s12.Min, s12.Max, false, 0.5);
            int y = WireArith.Linear(sl[(byte)s12.SrcY], s12.Min, s12.Max, s12.InvertY, 0.5);
            d[s12.Dst] = (byte)x;
            // Same 12-bit packing as the finger op, with Y optionally inverted.
            d[s12.Dst + 1] = (byte)(((x >> 8) & 0x0F) | ((y & 0x0F) << 4));
            d[s12.Dst + 2] = (byte)(y >> 4);
        }
        else if (op is GpTenBitOp tb)
        {
            // Rescales from source to target resolution and rounds away from zero. The result
            // offsets Center and is clamped to 0..1023, then stored high byte first. Example: raw
            // 100 at 2/10 gives 20; with Center 512 that is 532, written as 0x02, 0x14.
            double raw = Raw(tb.Src, st) * (double)tb.Resolution / tb.SourceResolution;
            int off = (int)Math.Round(raw, MidpointRounding.AwayFromZero);
            int v = Math.Clamp(tb.Invert ? tb.Center - off : tb.Center + off, 0, 1023);
            d[tb.Dst] = (byte)(v >> 8);
            d[tb.Dst + 1] = (byte)v;
        }
        else if (op is CounterOp ct)
        {
            uint v = c[ct.Slot] * ct.Scale + ct.Add;
            // Writes `Width` bytes of the scaled counter, with the most significant byte first
            // when BigEndian.
            for (int i = 0; i < ct.Width; i++) d[ct.Dst + i] = (byte)(v >> 8 * (ct.BigEndian ? ct.Width - 1 - i : i));
        }
    }

    private static unsafe bool Holds(GpFlag flag, in HMGamepadState st, float* sl)
    {
        switch (flag)
        {
            // On once the value scaled to 0..255 exceeds half a step, i.e. `sl` above 1/510.
            case GpFlag.LeftTriggerOn: return sl[4] * 255d > 0.5;
            case GpFlag.RightTriggerOn: return sl[5] * 255d > 0.5;
            case GpFlag.DpadUp: return st.Hat is HMHat.North or HMHat.NorthEast or HMHat.NorthWest;
            case GpFlag.DpadDown: return st.Hat is HMHat.South or HMHat.SouthEast or HMHat.SouthWest;
            case GpFlag.DpadLeft: return st.Hat is HMHat.West or HMHat.NorthWest or HMHat.SouthWest;
            case GpFlag.DpadRight: return st.Hat is HMHat.East or HMHat.NorthEast or HMHat.SouthEast;
            case GpFlag.Finger0Active: return st.TouchpadFinger0Active;
            case GpFlag.Finger1Active: return st.TouchpadFinger1Active;
            case GpFlag.BatteryCharging: return st.BatteryCharging;
            case GpFlag.BatteryFull: return st.BatteryFull;
            case GpFlag.MicMuted: return st.MicMuted;
            case GpFlag.HeadphonesConnected: return st.HeadphonesConnected;
            // The cable counts as connected while charging or full.
            case GpFlag.CableConnected: return st.BatteryCharging || st.BatteryFull;
            case GpFlag.DpadUpResolved:
            case GpFlag.DpadDownResolved:
            case GpFlag.DpadLeftResolved:
            case GpFlag.DpadRightResolved:
                return Resolved(flag, st);
            // Flags not listed read as off.
            default: return false;
        }
    }

    private static bool Resolved(GpFlag f, in HMGamepadState st)
    {
        // A single call resolves all four directions; only the one asked for is returned.
        VendorBlobCodec.ResolveDpad(st, out bool u, out bool d, out bool l, out bool r);
        return f switch
        {
            GpFlag.DpadUpResolved => u,
            GpFlag.DpadDownResolved => d,
            GpFlag.DpadLeftResolved => l,
            _ => r,
        };
    }

    /// <summary>
    /// Unknown sources read as 0.
    /// </summary>
    private static float Motion(GpFloat src, in HMGamepadState st) => src switch
    {
        GpFloat.AccelGX => st.AccelGX,
        GpFloat.AccelGY => st.AccelGY,
        GpFloat.AccelGZ => st.AccelGZ,
        GpFloat.GyroDpsX => st.GyroDpsX,
        GpFloat.GyroDpsY => st.GyroDpsY,
        GpFloat.GyroDpsZ => st.GyroDpsZ,
        _ => 0f,
    };

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveOptimization)]
    public unsafe void Run(in HMGamepadState st, float* sl, byte* d, uint* c)
    {
        // `d` must hold at least the template's length, since the whole template is copied in.
        fixed (byte* t = _template)
            System.Runtime.CompilerServices.Unsafe.CopyBlockUnaligned(d, t, (uint)_template.Length);
        uint bits = (uint)st.Buttons;
        foreach (var g in _groups)
        {
            // Positive shifts move Buttons bits down and negative ones move them up. The mask
            // keeps only the bits this group places.
            d[g.Dst] |= (byte)((g.Shift >= 0 ? bits >> g.Shift : bits << -g.Shift) & g.Mask);
        }
        foreach (var f in _flags)
            if (Holds(f.Flag, st, sl)) d[f.Dst] |= f.Bit;
        foreach (var t in _triggerBits)
        {
            float v = sl[(byte)t.Src];
            // Sets the bit once the trigger, mapped linearly onto 0..Max, reaches At.
            if (WireArith.Linear(v, 0, t.Max, false, 0) >= t.At) d[t.Bit >> 3] |= (byte)(1 << (t.Bit & 7));
        }
        foreach (var o in _linear)
        {
            int r = WireArith.Linear(sl[(byte)o.Src], o.Min, o.Max, o.Invert, o.Rest);
            // ByteClamped saturates to 0..255 and Byte keeps only the low byte. Every other store
            // writes two bytes, low byte first.
            switch (o.Store)
            {
                case GpStore.ByteClamped: d[o.Dst] = (byte)Math.Clamp(r, 0, 255); break;
                case GpStore.Byte: d[o.Dst] = (byte)r; break;
                default:
                    d[o.Dst] = (byte)r;
                    d[o.Dst + 1] = (byte)(r >> 8);
                    break;
            }
        }
        foreach (var m in _scaled)
        {
            float v = Motion(m.Src, st);
            short w = WireArith.Scaled(m.Negate ? -v : v, m.Num, m.Den);
            // The same word is written Count times, Stride bytes apart, little-endian.
            for (int i = 0, at = m.Dst; i < m.Count; i++, at += m.Stride)
            {
                d[at] = (byte)w;
                d[at + 1] = (byte)(w >> 8);
            }
        }
        // These run after the fixed stages, in constructor order, so they can overwrite bytes set
        // earlier.
        foreach (var o in _others) Other(o, st, sl, d, c);
        if (_crc is { } k)
        {
            // Hashes From..To inclusive from the prefix seed, and a reversed range hashes nothing.
            // It runs last so it covers every byte written above, and the result is stored
            // little-endian.
            uint v = Crc32.Update(_crcStart, d + k.From, Math.Max(0, k.To - k.From + 1)) ^ 0xFFFFFFFFu;
            d[k.Dst] = (byte)v;
            d[k.Dst + 1] = (byte)(v >> 8);
            d[k.Dst + 2] = (byte)(v >> 16);
            d[k.Dst + 3] = (byte)(v >> 24);
        }
    }
}
