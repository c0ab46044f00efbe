/*
 * Turns a gamepad state into the bytes of a vendor input report, and a set of named values into an
 * output report, by walking the fields that VendorBlobProgram compiled from the spec. EncodeInput
 * fetches the cached program, keeps one EncoderState in step with its field list, writes each
 * field through Field, and computes the CRCs last so they cover the bytes just written.
 * EncodeOutput clears the buffer, writes the report id, places each named value by semantic (per
 * port block or across the whole report), and then refuses any name no field took. The remaining
 * helpers read values out of the state by name and write little-endian words and bit spans.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using HIDMaestro.Internal.Programs;
using FieldOp = HIDMaestro.Internal.VendorBlobProgram.FieldOp;

namespace HIDMaestro.Internal;

/// <summary>
/// The codec of a profile's vendor report fields: encodes a gamepad state into the input
/// report's field bytes and named values into an output report.
/// </summary>
internal static class VendorBlobCodec
{
    /// <summary>
    /// What one encoder keeps between frames: the rolling counters, one slot per field.
    /// </summary>
    internal sealed class EncoderState
    {
        /// <summary>
        /// Indexed like the program's Fields, one slot per field. EncodeInput reallocates the array
        /// when the field count differs. Started stays false until the first frame is done, so that
        /// frame writes each rolling field's Initial value.
        /// </summary>
        internal uint[] Counters = [];
        internal bool Started;
    }

    /// <summary>
    /// The D-pad as four directions, from the state's hat: a diagonal holds both of its
    /// directions, and any value outside the eight directions holds none.
    /// </summary>
    public static void ResolveDpad(in HMGamepadState st, out bool up, out bool down, out bool left, out bool right)
    {
        // A diagonal sets two flags; for example, NorthEast sets up and right.
        HMHat h = st.Hat;
        up = h is HMHat.North or HMHat.NorthEast or HMHat.NorthWest;
        down = h is HMHat.South or HMHat.SouthEast or HMHat.SouthWest;
        left = h is HMHat.West or HMHat.NorthWest or HMHat.SouthWest;
        right = h is HMHat.East or HMHat.NorthEast or HMHat.SouthEast;
    }

    /// <summary>
    /// Encodes named values into an output report of the spec's size: byte 0 takes the report
    /// id, each field the value under its semantic (for ports, <c>port{n}.{semantic}</c>), and a
    /// CRC field is computed last over the bytes its scope names. A field with no value stays 0;
    /// a name no field carries is refused.
    /// </summary>
    public static byte[] EncodeOutput(ExtendedReportSpec spec, IReadOnlyDictionary<string, object> fields, byte[]? into)
    {
        // A caller's buffer is reused and only its first spec.Size bytes are cleared, so it must
        // hold at least that many bytes or Array.Clear throws.
        byte[] report = into ?? new byte[spec.Size];
        Array.Clear(report, 0, spec.Size);
        report[0] = spec.ReportIdByte;
        // Records every key that was written, so the final loop can refuse the names left over.
        var used = new HashSet<string>(StringComparer.Ordinal);
        if (spec.Ports != null)
        {
            // Port specs repeat one field list per block: block p starts at BlockAt(p) and is
            // Stride bytes long, and each field's key comes from OutputKey(p, f) instead of its
            // bare semantic.
            PortLayout layout = PortLayout.Of(spec, "extendedOutputReport", true);
            layout.PrepareOutput("extendedOutputReport");
            VendorBlobProgram blob = VendorBlobProgram.Get(layout.FieldSpec);
            for (int p = 0; p < layout.Count; p++)
            {
                Span<byte> block = report.AsSpan(layout.BlockAt(p), layout.Stride);
                for (int f = 0; f < blob.Fields.Length; f++)
                {
                    string key = layout.OutputKey(p, f);
                    if (fields.TryGetValue(key, out object? value)) { used.Add(key); WriteValue(block, blob.Fields[f], key, value); }
                }
            }
        }
        else
        {
            VendorBlobProgram blob = VendorBlobProgram.Get(spec);
            foreach (ref readonly var f in blob.Fields.AsSpan())
            {
                // CRC fields and fields without a semantic cannot take a named value, so any name
                // aimed at them ends up refused below.
                if (f.Op == FieldOp.Crc32 || string.IsNullOrEmpty(f.Src.Semantic)) continue;
                if (fields.TryGetValue(f.Src.Semantic, out object? value))
                {
                    used.Add(f.Src.Semantic);
                    WriteValue(report, f, f.Src.Semantic, value);
                }
            }
            // Runs after every value is in place, so the checksum covers the final bytes.
            Crcs(report, blob);
        }
        // Runs after the report is built, so a refused call has still written into a caller's
        // buffer. For example, { "rumble": 1 } with no field of that semantic throws here.
        foreach (string name in fields.Keys)
            if (!used.Contains(name))
                throw new ArgumentException($"'{name}' is not a field of this output report.", nameof(fields));
        return report;
    }

    /// <summary>A whole value into its field: the low bytes little-endian, or into its bits.</summary>
    private static void WriteValue(Span<byte> d, in VendorBlobProgram.CompiledField f, string name, object value)
    {
        // A bool becomes 1 or 0, and an enum or other IConvertible goes through Convert.ToInt64,
        // which can itself throw on a non-numeric string or an out-of-range value.
        long v = value switch
        {
            bool b => b ? 1 : 0,
            Enum e => Convert.ToInt64(e, CultureInfo.InvariantCulture),
            IConvertible c => Convert.ToInt64(c, CultureInfo.InvariantCulture),
            _ => throw new ArgumentException($"'{name}' is a {value.GetType().Name}, not a number.", nameof(value)),
        };
        // Bit 0 of the value lands in BitLo. For example, bits 4-6 with v = 5 (binary 101) set
        // bits 4 and 6 and clear bit 5; higher value bits are dropped.
        if (f.HasBits)
        {
            for (int bit = f.BitLo; bit <= f.BitHi; bit++)
                SetBit(d, f.B, bit, ((v >> (bit - f.BitLo)) & 1) != 0);
            return;
        }
        // Only 16- and 32-bit integer ops get a wider write. Every other op, such as Stick12 or
        // U10Be, takes just the low byte of the value here.
        int width = f.Op switch
        {
            FieldOp.U16 or FieldOp.I16 or FieldOp.U16Trigger or FieldOp.I16Axis or FieldOp.U16Pressure => 2,
            FieldOp.U32 or FieldOp.U32Rolling => 4,
            _ => 1,
        };
        for (int i = 0; i < width; i++) d[f.B + i] = (byte)(v >> 8 * i);
    }

    /// <summary>
    /// Encodes one gamepad frame into <paramref name="dst"/> by the spec's fields. The six slots
    /// are the sticks and triggers already resolved to 0..1; rolling counters advance in
    /// <paramref name="enc"/> once a frame. Bytes no field writes are left as they are.
    /// </summary>
    public static void EncodeInput(ExtendedReportSpec spec, in HMGamepadState st,
        float lx, float ly, float rx, float ry, float lt, float rt, byte[] dst, EncoderState enc)
    {
        VendorBlobProgram blob = VendorBlobProgram.Get(spec);
        // A different field count means a different program, so the counters restart and the next
        // frame writes initial values.
        if (enc.Counters.Length != blob.Fields.Length)
        {
            enc.Counters = new uint[blob.Fields.Length];
            enc.Started = false;
        }
        // Slot order is fixed: left X, left Y, right X, right Y, left trigger, right trigger.
        // Slot, Button and the pad fallback index by these positions.
        Span<float> sl = [lx, ly, rx, ry, lt, rt];
        for (int i = 0; i < blob.Fields.Length; i++)
        {
            ref readonly var f = ref blob.Fields[i];
            // Fields with no byte are skipped, and CRCs wait for Crcs after every other field.
            if (f.B < 0 || f.Op == FieldOp.Crc32) continue;
            Field(dst, f, st, sl, ref enc.Counters[i], enc.Started);
        }
        // Set only after the loop, so every rolling field in the first frame takes its initial
        // value.
        enc.Started = true;
        Crcs(dst, blob);
    }

    private static void Field(byte[] d, in VendorBlobProgram.CompiledField cf, in HMGamepadState st,
        ReadOnlySpan<float> sl, ref uint counter, bool started)
    {
        FieldSpec f = cf.Src;
        int at = cf.B;
        bool invert = f.Invert ?? false;
        switch (cf.Op)
        {
            case FieldOp.ButtonMask:
            {
                if (f.Buttons == null) return;
                // The k-th name goes to bit lo+k, and names past hi are ignored. An empty name or
                // "_" leaves its bit as it was.
                int lo = cf.HasBits ? cf.BitLo : 0, hi = cf.HasBits ? cf.BitHi : 7;
                for (int k = 0; k < f.Buttons.Count && lo + k <= hi; k++)
                {
                    string? name = f.Buttons[k];
                    if (string.IsNullOrEmpty(name) || name == "_") continue;
                    SetBit(d, at, lo + k, Button(name, f, st, sl));
                }
                return;
            }
            case FieldOp.Stick12:
            {
                // Packs two 12-bit values into three bytes. For example, x = 0xABC and y = 0x123
                // give BC 3A 12. Only Y takes the invert flag.
                bool right = f.Semantic == "rightStick";
                int min = f.Min ?? 0, max = f.Max ?? 4095;
                int x = WireArith.Linear(sl[right ? 2 : 0], min, max, false, 0.5);
                int y = WireArith.Linear(sl[right ? 3 : 1], min, max, invert, 0.5);
                d[at] = (byte)x;
                d[at + 1] = (byte)(((x >> 8) & 0x0F) | ((y & 0x0F) << 4));
                d[at + 2] = (byte)(y >> 4);
                return;
            }
            case FieldOp.U8Axis:
            {
                int min = f.Min ?? 0, max = f.Max ?? 255;
                // A rest point other than 128 replaces Min and Max. For example, center 120 gives
                // -7..247, and the result is then clamped to 0..255.
                int c = f.Center ?? 128;
                // An off-centre rest point re-centres the range around it.
                if (c != 128) { min = c - 127; max = c + 127; }
                d[at] = (byte)Math.Clamp(WireArith.Linear(Slot(f.Semantic, sl), min, max, invert, 0.5), 0, 255);
                return;
            }
            case FieldOp.U8Trigger:
                d[at] = (byte)WireArith.Linear(Slot(f.Semantic, sl), f.Min ?? 0, f.Max ?? 255, invert, 0);
                return;
            case FieldOp.U16Trigger:
                Word(d, at, WireArith.Linear(Slot(f.Semantic, sl), f.Min ?? 0, f.Max ?? 65535, invert, 0));
                return;
            case FieldOp.I16Axis:
                Word(d, at, WireArith.Linear(Slot(f.Semantic, sl), f.Min ?? -32767, f.Max ?? 32767, invert, 0.5));
                return;
            case FieldOp.I16:
            {
                // With no Scale, Negate or Repeat, the raw integer sample goes out as its low 16
                // bits. Otherwise a float motion value is negated and scaled, then written Count
                // times, Stride bytes apart, stopping before a word would run past the buffer.
                if (f.Scale is null && f.Negate is null && f.Repeat is null)
                {
                    Word(d, at, Raw(f.Semantic, st));
                    return;
                }
                float v = Motion(f.Semantic, st);
                if (f.Negate ?? false) v = -v;
                ScaleSpec scale = f.Scale ?? new ScaleSpec(1, 1);
                short w = WireArith.Scaled(v, scale.Num, scale.Den);
                for (int r = 0, o = at; r < cf.Count && o + 1 < d.Length; r++, o += cf.Stride) Word(d, o, w);
                return;
            }
            case FieldOp.U8Const:
                // Only the touchpadPacketCounter semantic reads the state; any other semantic
                // writes Initial, or 0.
                d[at] = f.Semantic == "touchpadPacketCounter" ? st.TouchpadPacketCounter : (byte)(f.Initial ?? 0);
                return;
            case FieldOp.U8Pressure:
                d[at] = Pressure(f.Semantic, st, sl);
                return;
            case FieldOp.U10Be:
            {
                // The sample is rescaled by Resolution/SourceResolution, rounded away from zero,
                // and added to the center (subtracted when inverted), then clamped to 10 bits and
                // written high byte first. For example, raw 100 at 2/4 gives 50, so 562, written
                // as 02 32.
                double raw = Raw(f.Semantic, st) * (double)(f.Resolution ?? 1) / (f.SourceResolution ?? 1);
                int off = (int)Math.Round(raw, MidpointRounding.AwayFromZero);
                int center = f.Center ?? 512;
                int v = Math.Clamp(invert ? center - off : center + off, 0, 1023);
                d[at] = (byte)(v >> 8);
                d[at + 1] = (byte)v;
                return;
            }
            case FieldOp.U8LevelMap:
            {
                // Eleven entries cover levels 0 to 10, and higher levels use entry 10. FullValue
                // wins over ChargingValue, which wins over the table.
                if (f.Levels is not { Count: >= 11 } levels) return;
                d[at] = (byte)(f.FullValue is int full && st.BatteryFull ? full
                    : f.ChargingValue is int charging && st.BatteryCharging ? charging
                    : levels[Math.Min((int)st.BatteryLevel, 10)]);
                return;
            }
            case FieldOp.U8Battery:
            {
                // The span mask is as wide as the bit range; bits 0-3 give 15, so level 7 writes
                // 7. A full battery writes FullValue masked the same way.
                int lo = cf.HasBits ? cf.BitLo : 0, hi = cf.HasBits ? cf.BitHi : 7;
                int span = (1 << (hi - lo + 1)) - 1;
                int v = f.FullValue is int full && st.BatteryFull ? full & span : st.BatteryLevel & span;
                Bits(d, at, lo, hi, v);
                return;
            }
            case FieldOp.HatOctant:
            {
                // No hat writes NeutralValue (default 8); any other direction writes the enum's
                // value less one, keeping its low nibble.
                int v = st.Hat == HMHat.None ? f.NeutralValue ?? 8 : ((int)st.Hat - 1) & 0x0F;
                if (cf.HasBits) Bits(d, at, cf.BitLo, cf.BitHi, v);
                else d[at] = (byte)v;
                return;
            }
            case FieldOp.Bitfield:
            {
                if (f.Buttons == null) return;
                int lo = cf.HasBits ? cf.BitLo : 0, hi = cf.HasBits ? cf.BitHi : 7;
                for (int k = 0; k < f.Buttons.Count && lo + k <= hi; k++)
                {
                    // Any name not listed here leaves its bit untouched. cableConnected reads as
                    // on while the battery is charging or full.
                    bool? on = f.Buttons[k] switch
                    {
                        "batteryCharging" => st.BatteryCharging,
                        "batteryFull" => st.BatteryFull,
                        "micMuted" => st.MicMuted,
                        "headphonesConnected" => st.HeadphonesConnected,
                        "cableConnected" => st.BatteryCharging || st.BatteryFull,
                        _ => null,
                    };
                    if (on is bool b) SetBit(d, at, lo + k, b);
                }
                return;
            }
            case FieldOp.TouchpadFinger:
            {
                // Any semantic other than touchpadFinger1 reads finger 0. Byte 0 holds the id's
                // low 7 bits, and X and Y are packed as in Stick12.
                bool one = f.Semantic == "touchpadFinger1";
                bool active = one ? st.TouchpadFinger1Active : st.TouchpadFinger0Active;
                int x = one ? st.TouchpadFinger1X : st.TouchpadFinger0X;
                int y = one ? st.TouchpadFinger1Y : st.TouchpadFinger0Y;
                int id = one ? st.TouchpadFinger1Id : st.TouchpadFinger0Id;
                // Bit 7 is set when the finger is not touching; X and Y are 12 bits each.
                d[at] = (byte)((id & 0x7F) | (active ? 0 : 0x80));
                d[at + 1] = (byte)(x & 0xFF);
                d[at + 2] = (byte)(((x >> 8) & 0x0F) | ((y & 0x0F) << 4));
                d[at + 3] = (byte)((y >> 4) & 0xFF);
                return;
            }
            case FieldOp.I16Pad or FieldOp.I16PadOrStick:
            {
                // A semantic outside the four pad axes writes nothing at all.
                var (pad, isY) = f.Semantic switch
                {
                    "leftPadX" => (0, false), "leftPadY" => (0, true), "rightPadX" => (1, false), "rightPadY" => (1, true),
                    _ => (-1, false),
                };
                if (pad < 0) return;
                short v;
                // A touching finger maps 0..1919 (X) or 0..1079 (Y) onto ±32767 around the middle;
                // for example, X = 960 gives 17. With no touch, I16PadOrStick falls back to that
                // side's stick slot, and I16Pad writes 0.
                if (pad == 0 ? st.TouchpadFinger0Active : st.TouchpadFinger1Active)
                {
                    ushort raw = pad == 0 ? (isY ? st.TouchpadFinger0Y : st.TouchpadFinger0X)
                                          : (isY ? st.TouchpadFinger1Y : st.TouchpadFinger1X);
                    var lin = Math.Clamp(raw / (isY ? 1079f : 1919f), 0f, 1f) - 0.5f;
                    if (invert) lin = -lin;
                    v = (short)Math.Clamp((int)Math.Round(lin * 2f * 32767f), -32767, 32767);
                }
                else if (cf.Op == FieldOp.I16PadOrStick)
                    v = (short)WireArith.Linear(sl[(pad == 0 ? 0 : 2) + (isY ? 1 : 0)], f.Min ?? -32767, f.Max ?? 32767, invert, 0.5);
                else v = 0;
                Word(d, at, v);
                return;
            }
            case FieldOp.U16Pressure:
            {
                bool one = f.Semantic == "rightPadPressure";
                float t = one ? st.TouchpadFinger1Pressure : st.TouchpadFinger0Pressure;
                bool on = one ? st.TouchpadFinger1Active : st.TouchpadFinger0Active;
                // A positive analog pressure is used as is; otherwise touching reads as full
                // pressure and no touch as zero.
                Word(d, at, WireArith.Linear(t > 0f ? t : (on ? 1.0 : 0.0), f.Min ?? 0, f.Max ?? 65535, false, 0));
                return;
            }
            case FieldOp.U8Rolling or FieldOp.U32Rolling:
            {
                // The first frame carries the initial value, every later one a stride more.
                counter = started ? counter + (uint)(f.Stride ?? 1) : (uint)(f.Initial ?? 0);
                // U8Rolling writes the counter's low byte; U32Rolling writes all four bytes, low
                // first.
                int n = cf.Op == FieldOp.U8Rolling ? 1 : 4;
                for (int i = 0; i < n; i++) d[at + i] = (byte)(counter >> 8 * i);
                return;
            }
            case FieldOp.U16 or FieldOp.U32:
            {
                // Only the sensor timestamp is written, and other semantics leave the bytes alone.
                // The divisor is at least 1; for example, 1000 with divisor 3 gives 333, and U16
                // keeps the low two bytes.
                if (f.Semantic != "sensorTimestamp") return;
                uint v = st.SensorTimestamp / (uint)Math.Max(1, f.Divisor ?? 1);
                int n = cf.Op == FieldOp.U16 ? 2 : 4;
                for (int i = 0; i < n; i++) d[at + i] = (byte)(v >> 8 * i);
                return;
            }
        }
    }

    /// <summary>Every CRC field with a scope, over its prefix and then report bytes From to To.</summary>
    private static void Crcs(byte[] d, VendorBlobProgram blob)
    {
        foreach (ref readonly var f in blob.Fields.AsSpan())
        {
            // CRCs without a scope are skipped. The range runs from From to To inclusive, with To
            // clamped to the last byte, and it is empty when To falls before From. The prefix
            // bytes are fed in first, and the result is written little-endian at CrcDst.
            if (f.Op != FieldOp.Crc32 || f.CrcDst < 0) continue;
            int start = f.Src.Scope.From, end = Math.Min(f.Src.Scope.To, d.Length - 1) + 1;
            uint crc = Crc32.Update(Crc32.Update(0xFFFFFFFFu, [.. f.Src.Scope.Prefix ?? []]), d.AsSpan(start, Math.Max(0, end - start))) ^ 0xFFFFFFFFu;
            for (int i = 0; i < 4; i++) d[f.CrcDst + i] = (byte)(crc >> 8 * i);
        }
    }

    private static bool Button(string name, FieldSpec f, in HMGamepadState st, ReadOnlySpan<float> sl)
    {
        // Resolved once per button name, so a button-mask field resolves the hat once per bit.
        ResolveDpad(in st, out bool up, out bool down, out bool left, out bool right);
        switch (name)
        {
            // With a threshold the bit sets at that count of the trigger's 0 to max pull;
            // without one at any pull at all.
            case "LT_DIGITAL":
                return f.TriggerThreshold is { } lt ? WireArith.Linear(sl[4], 0, lt.Max, false, 0) >= lt.At : sl[4] * 255d > 0.5;
            case "RT_DIGITAL":
                return f.TriggerThreshold is { } rt ? WireArith.Linear(sl[5], 0, rt.Max, false, 0) >= rt.At : sl[5] * 255d > 0.5;
            case "DPAD_UP": return up;
            case "DPAD_DOWN": return down;
            case "DPAD_LEFT": return left;
            case "DPAD_RIGHT": return right;
            case "LEFTPAD_TOUCH": return st.TouchpadFinger0Active;
            case "RIGHTPAD_TOUCH": return st.TouchpadFinger1Active;
        }
        // A "#n" name tests raw bit n of Buttons; NumberStyles.None rejects signs and spaces, and
        // n of 32 or more reads as false. Any other name is trimmed and looked up in ButtonNames,
        // and an unknown name reads as false.
        uint buttons = (uint)st.Buttons;
        if (name.Length > 1 && name[0] == '#')
            return int.TryParse(name.AsSpan(1), NumberStyles.None, CultureInfo.InvariantCulture, out int bit)
                && bit < 32 && ((buttons >> bit) & 1) != 0;
        return StateLowering.ButtonNames.TryGetValue(name.Trim(), out uint mask) && (buttons & mask) != 0;
    }

    /// <summary>
    /// An unknown semantic yields NaN, which is passed on to WireArith.Linear.
    /// </summary>
    private static float Slot(string? semantic, ReadOnlySpan<float> sl) => semantic switch
    {
        "leftStickX" => sl[0], "leftStickY" => sl[1], "rightStickX" => sl[2], "rightStickY" => sl[3],
        "leftTrigger" => sl[4], "rightTrigger" => sl[5],
        _ => float.NaN,
    };

    /// <summary>
    /// An unknown semantic reads as 0.
    /// </summary>
    private static float Motion(string? semantic, in HMGamepadState st) => semantic switch
    {
        "accelGX" => st.AccelGX, "accelGY" => st.AccelGY, "accelGZ" => st.AccelGZ,
        "gyroDpsX" => st.GyroDpsX, "gyroDpsY" => st.GyroDpsY, "gyroDpsZ" => st.GyroDpsZ,
        _ => 0f,
    };

    /// <summary>
    /// An unknown semantic reads as 0.
    /// </summary>
    private static int Raw(string? semantic, in HMGamepadState st) => semantic switch
    {
        "gyroPitch" => st.GyroPitch, "gyroYaw" => st.GyroYaw, "gyroRoll" => st.GyroRoll,
        "accelX" => st.AccelX, "accelY" => st.AccelY, "accelZ" => st.AccelZ,
        _ => 0,
    };

    /// <summary>A nonzero analog pressure wins; otherwise a held button reads 255.</summary>
    private static byte Pressure(string? semantic, in HMGamepadState st, ReadOnlySpan<float> sl)
    {
        ResolveDpad(in st, out bool up, out bool down, out bool left, out bool right);
        HMButton b = st.Buttons;
        var (v, held) = semantic switch
        {
            "pressureA" => (st.PressureA, (b & HMButton.A) != 0),
            "pressureB" => (st.PressureB, (b & HMButton.B) != 0),
            "pressureX" => (st.PressureX, (b & HMButton.X) != 0),
            "pressureY" => (st.PressureY, (b & HMButton.Y) != 0),
            "pressureLeftBumper" => (st.PressureLeftBumper, (b & HMButton.LeftBumper) != 0),
            "pressureRightBumper" => (st.PressureRightBumper, (b & HMButton.RightBumper) != 0),
            "pressureDpadUp" => (st.PressureDpadUp, up),
            "pressureDpadRight" => (st.PressureDpadRight, right),
            "pressureDpadDown" => (st.PressureDpadDown, down),
            "pressureDpadLeft" => (st.PressureDpadLeft, left),
            _ => ((byte)0, false),
        };
        // For example, A held with PressureA 0 reads 255, while PressureA 40 reads 40 even with A
        // released.
        return v != 0 ? v : held ? (byte)255 : (byte)0;
    }

    private static void Word(byte[] d, int at, int v)
    {
        // Writes the low 16 bits, low byte first; -1 writes FF FF.
        d[at] = (byte)v;
        d[at + 1] = (byte)(v >> 8);
    }

    private static void SetBit(Span<byte> d, int at, int bit, bool on)
    {
        // Bits past 7 spill into later bytes: bit 10 lands in byte at+1 with mask 0x04. A bit
        // beyond the span is dropped without error.
        int i = at + (bit >> 3);
        if (i >= d.Length) return;
        byte mask = (byte)(1 << (bit & 7));
        d[i] = on ? (byte)(d[i] | mask) : (byte)(d[i] & ~mask);
    }

    /// <summary>v's low bits into bits lo to hi of byte at, the others kept.</summary>
    private static void Bits(byte[] d, int at, int lo, int hi, int v)
    {
        // For example, lo 4, hi 6 and v = 5 give mask 0x70 and write 0x50 into those bits, leaving
        // the rest of the byte as it was.
        int mask = ((1 << (hi - lo + 1)) - 1) << lo;
        d[at] = (byte)((d[at] & ~mask) | ((v << lo) & mask));
    }
}
