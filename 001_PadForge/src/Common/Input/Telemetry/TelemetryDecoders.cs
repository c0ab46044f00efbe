using System.Buffers.Binary;
using System.Runtime.InteropServices;

namespace PadForge.Common.Input.Telemetry;

/// <summary>
/// Decoders for every built-in game's telemetry layout.
/// </summary>
internal static class TelemetryDecoders
{
    /// <summary>
    /// Carried between F1 packets: the car status packet's max RPM is kept here for the telemetry
    /// packets that follow, and it is dropped when the packet format year changes.
    /// </summary>
    internal sealed class F1State
    {
        public int Year;
        public float MaxRpm;
    }

    /// <summary>
    /// Starts at -1, meaning no game-state packet has been seen yet; until one arrives, telemetry
    /// frames leave DrivingReported false.
    /// </summary>
    internal sealed class ProjectCars2State
    {
        public int GameState = -1;
    }

    // -----------------------------------------------------------------
    // Kunos shared-memory sizes the decoder needs from each section.
    // -----------------------------------------------------------------

    internal const int KunosPhysicsBytes = 368;
    /// <summary>
    /// Each size ends just past the last field read. The statics' max RPM is an int at 412 (412 + 4
    /// = 416), the physics clutch is a float at 364 (368), and the graphics status is an int at 4
    /// (8).
    /// </summary>
    internal const int KunosStaticBytes = 416;
    internal const int KunosGraphicsBytes = 8;

    /// <summary>True for a length the Forza decoder claims.</summary>
    internal static bool IsForzaLength(int length)
    {
        // Must list the same lengths as the switch in TryForza.
        return length is 232 or 311 or 323 or 324 or 331;
    }

    /// <summary>
    /// Little-endian Forza packets, told apart by their length. The Sled
    /// block is read at fixed offsets; the dash fields that follow it sit 12
    /// bytes further on in the Horizon packets.
    /// </summary>
    internal static bool TryForza(ReadOnlySpan<byte> p, TelemetryFrame f)
    {
        // tail moves the dash block: -1 marks Sled, which has no dash block, 0 is Motorsport and
        // 12 is Horizon. For example, throttle sits at 303 in a 311-byte packet and at 315 in a
        // 324-byte one.
        int tail;
        switch (p.Length)
        {
            case 232:
                f.Source = TelemetrySource.ForzaSled;
                tail = -1;
                break;
            case 311:
                f.Source = TelemetrySource.ForzaMotorsport7;
                tail = 0;
                break;
            case 331:
                f.Source = TelemetrySource.ForzaMotorsport;
                tail = 0;
                break;
            case 323:
            case 324:
                f.Source = TelemetrySource.ForzaHorizon;
                tail = 12;
                break;
            default:
                return false;
        }

        // A nonzero int at offset 0 is taken as the race flag, which every Forza layout carries.
        f.Driving = I32(p, 0) != 0;
        f.DrivingReported = true;
        f.MaxRpm = F32(p, 8);
        f.Rpm = F32(p, 16);

        // Sled has no speed field, so speed is the length of the velocity
        // vector. Every other Forza title carries a speed field in its dash
        // block.
        if (tail < 0)
        {
            float vx = F32(p, 32), vy = F32(p, 36), vz = F32(p, 40);
            f.SpeedMs = MathF.Sqrt(vx * vx + vy * vy + vz * vz);
            // Sled returns here, so pedals, handbrake, steering and gear stay at their reset
            // zeros, and gear 0 reads as neutral.
            return true;
        }

        // The highest offset read is 308 + 12 = 320, which is inside the shortest Horizon packet
        // of 323 bytes.
        f.SpeedMs = F32(p, 244 + tail);
        f.Throttle = p[303 + tail] / 255f;
        f.Brake = p[304 + tail] / 255f;
        f.Clutch = p[305 + tail] / 255f;
        f.Handbrake = p[306 + tail] / 255f;

        f.Gear = ForzaGear(p[307 + tail]);
        // A signed byte over 127: -127 gives -1 and 64 gives about 0.5. -128 gives slightly under
        // -1, which Clamp corrects later.
        f.Steering = (sbyte)p[308 + tail] / 127f;
        return true;
    }

    /// <summary>Raw Forza gear byte to the repository convention: 0 neutral, -1 reverse.</summary>
    internal static int ForzaGear(byte raw)
    {
        // Raw 0 means reverse here, and 1 to 10 are already the gear number.
        if (raw == 0)
            return -1;
        if (raw > 10)
            return 0;    // Unknown maps to neutral
        return raw;
    }

    // -----------------------------------------------------------------
    // F1 (2022 through 2025) -- little-endian UDP
    //
    // A packet header (24 bytes in 2022, 29 after) and a per-format packet
    // size table. Car telemetry and car status packets carry one block per
    // car; the header names the player's car.
    // -----------------------------------------------------------------

    private static readonly int[] F1_22Sizes = [1464, 632, 972, 40, 1257, 1102, 1347, 1058, 1015, 1191, 948, 1155];
    private static readonly int[] F1_23Sizes = [1349, 644, 1131, 45, 1306, 1107, 1352, 1239, 1020, 1218, 953, 1460, 231, 217];
    private static readonly int[] F1_24Sizes = [1349, 753, 1285, 45, 1350, 1133, 1352, 1239, 1020, 1306, 953, 1460, 231, 237, 101];
    private static readonly int[] F1_25Sizes = [1349, 753, 1285, 45, 1284, 1133, 1352, 1239, 1042, 954, 1041, 1460, 231, 273, 101, 1131];

    /// <summary>
    /// Expected length of packet id in a format year, or -1 for an unknown year or an id outside
    /// that year's table.
    /// </summary>
    internal static int F1PacketSize(int format, int id)
    {
        var table = F1Sizes(format);
        if (table is null || id < 0 || id >= table.Length)
            return -1;
        return table[id];
    }

    private static int[]? F1Sizes(int format) => format switch
    {
        2022 => F1_22Sizes,
        2023 => F1_23Sizes,
        2024 => F1_24Sizes,
        2025 => F1_25Sizes,
        _ => null,
    };

    /// <summary>
    /// Returns No for anything that is not an F1 packet of a known year and size. It returns
    /// Claimed for an F1 packet with no usable player car, and Frame only for a car telemetry
    /// packet.
    /// </summary>
    internal static TelemetryDecode TryF1(ReadOnlySpan<byte> p, F1State state, TelemetryFrame f)
    {
        if (p.Length < 24)
            return TelemetryDecode.No;

        // The first two bytes hold the format year. The length must equal one of that year's
        // packet sizes, whatever id the packet turns out to have.
        int format = BinaryPrimitives.ReadUInt16LittleEndian(p);
        var table = F1Sizes(format);
#pragma warning disable CA1861
        if (table is null || Array.IndexOf(table, p.Length) < 0)
            return TelemetryDecode.No;
#pragma warning disable CA1861
        // The header is 24 bytes in 2022 and 29 after. That moves the packet id byte (5 or 6), the
        // player car index (22 or 27) and where car blocks start. carSize is the car status block
        // size (47 or 55).
        int carOffset, ersOffset, playerOffset, carSize;
        if (format == 2022)
        {
            carOffset = 24;
            ersOffset = 5;
            playerOffset = 22;
            carSize = 47;
        }
        else
        {
            carOffset = 29;
            ersOffset = 6;
            playerOffset = 27;
            carSize = 55;
        }

        // Any F1 packet with a known id is claimed, even one that carries no
        // car state, so the caller stops probing other formats for it.
        if (p[ersOffset] > 15)
            return TelemetryDecode.No;
        // A new format year discards the remembered max RPM, because it belonged to the other
        // game's cars.
        if (state.Year != format)
        {
            state.Year = format;
            state.MaxRpm = 0f;
        }

        int car = p[playerOffset];
        // Car blocks are numbered 0 to 21, so an index of 22 or more has no block to read.
        if (car >= 22)
            return TelemetryDecode.Claimed;

        // The car status packet carries the max RPM; keep it for the
        // telemetry packets that follow.
        if (p[ersOffset] == 7)
        {
            // Needs all 22 status blocks: 24 + 22 * 47 = 1058 in 2022 and 29 + 22 * 55 = 1239
            // after. Each matches that year's car status size.
            if (p.Length >= carOffset + 22 * carSize)
                state.MaxRpm = U16(p, carOffset + car * carSize + 17);
            return TelemetryDecode.Claimed;
        }
        // Id 6 is car telemetry. Its 22 blocks of 60 bytes need carOffset + 1320 bytes, which is
        // 1344 in 2022 and 1349 after.
        if (p[ersOffset] != 6 || p.Length < carOffset + 1320)
            return TelemetryDecode.Claimed;

        int o = carOffset + car * 60;
        f.Source = TelemetrySource.F1;
        // From 2023 on, a nonzero byte 2 gives the game year, so 25 becomes 2025; otherwise the
        // format year stands.
        f.F1Year = format >= 2023 && p[2] != 0 ? 2000 + p[2] : format;
        // Speed arrives in whole km/h, so 180 becomes 50 m/s.
        f.SpeedMs = U16(p, o) / 3.6f;
        f.Throttle = F32(p, o + 2);
        f.Steering = F32(p, o + 6);
        f.Brake = F32(p, o + 10);
        // Clutch is a byte from 0 to 100.
        f.Clutch = p[o + 14] / 100f;
        // Gear is a signed byte: any negative value is reverse and 0 is neutral.
        int gear = (sbyte)p[o + 15];
        f.Gear = gear < 0 ? -1 : gear;
        f.Rpm = U16(p, o + 16);
        // Zero until a car status packet has been seen for this year; Accept then falls back to
        // the learned peak.
        f.MaxRpm = state.MaxRpm;
        return TelemetryDecode.Frame;
    }
    // -----------------------------------------------------------------
    // Codemasters -- headerless float packets
    //
    // Known by their length alone, with the common float offsets.
    // -----------------------------------------------------------------

    /// <summary>True for a packet the Codemasters decoder understands.</summary>
    internal static bool TryCodemasters(ReadOnlySpan<byte> p, TelemetryFrame f)
    {
        // The highest offset read is 252 + 4 = 256, within both lengths.
        if (p.Length != 264 && p.Length != 280) return false;

        f.Source = TelemetrySource.Codemasters;
        f.SpeedMs = F32(p, 28);
        f.Throttle = F32(p, 116);
        f.Steering = F32(p, 120);
        f.Brake = F32(p, 124);
        f.Clutch = F32(p, 128);
        f.Gear = CodemastersGear(F32(p, 132));
        // Both RPM fields are scaled by ten, so a stored 650 reads as 6500.
        f.Rpm = F32(p, 148) * 10f;
        f.MaxRpm = F32(p, 252) * 10f;
        return true;
    }

    internal static int CodemastersGear(float raw)
    {
        // NaN or infinity reads as neutral.
        if (!float.IsFinite(raw)) return 0;

        int rounded = (int)MathF.Round(raw);
        // Rounds to the nearest gear, and a negative result or exactly 10 is reverse. So 9.6 gives
        // -1 and 2.4 gives 2.
        return rounded is < 0 or 10 ? -1 : rounded;
    }

    // -----------------------------------------------------------------
    // EA SPORTS WRC -- little-endian
    //
    // Two packet lengths, 237 and 240 bytes, whose channels sit three bytes
    // apart; either may carry a four-byte prefix. The gear is decoded from
    // its index together with the neutral and reverse indices the packet
    // carries beside it.
    // -----------------------------------------------------------------

    internal static bool TryEaSportsWrc(ReadOnlySpan<byte> p, TelemetryFrame f)
    {
        // A 241- or 244-byte packet is a 237- or 240-byte one behind a four-byte prefix. For
        // example, 244 bytes gives shift 4 and channel 3, so speed is read at 4 + 41 + 3 = 48.
        int shift = p.Length is 241 or 244 ? 4 : 0;
        int rest = p.Length - shift;
        int channel;
        if (rest == 237) channel = 0;
        else if (rest == 240) channel = 3;
        else return false;

        var d = p[shift..];
        f.Source = TelemetrySource.EaSportsWrc;
        // The bytes at 37, 38 and 39 are the gear index, the neutral index and the reverse index.
        f.Gear = EaSportsWrcGear(d[37 + channel], d[38 + channel], d[39 + channel]);
        f.SpeedMs = F32(d, 41 + channel);
        f.MaxRpm = F32(d, 185 + channel);
        f.Rpm = F32(d, 193 + channel);
        f.Throttle = F32(d, 197 + channel);
        f.Brake = F32(d, 201 + channel);
        f.Clutch = F32(d, 205 + channel);
        f.Steering = F32(d, 209 + channel);
        f.Handbrake = F32(d, 213 + channel);
        return true;
    }

    internal static int EaSportsWrcGear(int index, int neutral, int reverse)
    {
        // Gears above the neutral index count from it, so neutral 1 and index 3 give gear 2. An
        // index below neutral that is not reverse passes through unchanged.
        if (index == neutral) return 0;
        if (index == reverse) return -1;
        return index > neutral ? index - neutral : index;
    }

    // -----------------------------------------------------------------
    // OutGauge -- little-endian
    //
    // 92 bytes, plus the optional 4-byte ID. Bit 2 of the shown lights is the
    // handbrake.
    // -----------------------------------------------------------------

    internal static bool TryOutGauge(ReadOnlySpan<byte> p, TelemetryFrame f)
    {
        // The highest offset read is 56 + 4 = 60, so both lengths are read at the same offsets.
        if (p.Length != 92 && p.Length != 96) return false;

        // BeamNG.drive names its car "beam" in the car field.
        bool beamNg =
            p[4] == 'b' && p[5] == 'e' && p[6] == 'a' && p[7] == 'm';
        f.Source = beamNg ? TelemetrySource.BeamNg : TelemetrySource.OutGauge;

        int gear = p[10];
        // Gear byte 0 is reverse, 1 neutral and 2 first gear, hence the minus one.
        f.Gear = gear == 0 ? -1 : gear - 1;
        f.SpeedMs = F32(p, 12);
        f.Rpm = F32(p, 16);
        // Mask 4 on the 32-bit lights word at 44 makes the handbrake exactly 0 or 1, never a value
        // between.
        f.Handbrake = (BinaryPrimitives.ReadUInt32LittleEndian(p[44..]) & 4u) != 0
            ? 1f : 0f;
        f.Throttle = F32(p, 48);
        f.Brake = F32(p, 52);
        f.Clutch = F32(p, 56);
        return true;
    }

    // -----------------------------------------------------------------
    // Project CARS 2 / AMS2 -- UDP
    //
    // The packet type sits at offset 10 and every packet has a known size.
    // The 24-byte game-state packet gives the game state; the 559-byte
    // telemetry packet carries the car. Inputs are 0-255 bytes, steering a
    // signed byte.
    // -----------------------------------------------------------------

    private static readonly int[] ProjectCars2Sizes = [559, 308, 1136, 1063, 24, 1040, 1164, 1452];

    internal static TelemetryDecode TryProjectCars2(ReadOnlySpan<byte> p, ProjectCars2State state, TelemetryFrame f)
    {
#pragma warning disable CA1861
        // The length must be a known packet size before the type byte at 10 is read; at least 12
        // bytes keeps that read in range.
        if (p.Length < 12 || Array.IndexOf(ProjectCars2Sizes, p.Length) < 0)
            return TelemetryDecode.No;
#pragma warning disable CA1861
        int packet = p[10];
        // A known type at an unexpected size is still claimed below rather than passed to other
        // decoders.
        if (packet > 8)
            return TelemetryDecode.No;

        // Game-state packet: the low three bits of byte 14 are the game
        // state, 2 meaning the car is being driven.
        if (packet == 4 && p.Length == 24)
        {
            // Kept across packets, so later telemetry packets report driving from the last game
            // state seen; byte 0x22 gives state 2.
            state.GameState = p[14] & 7;
            return TelemetryDecode.Claimed;
        }
        if (packet != 0 || p.Length != 559)
            return TelemetryDecode.Claimed;

        f.Source = TelemetrySource.ProjectCars2;
        f.Brake = p[29] / 255f;
        f.Throttle = p[30] / 255f;
        f.Clutch = p[31] / 255f;
        f.SpeedMs = F32(p, 36);
        f.Rpm = U16(p, 40);
        f.MaxRpm = U16(p, 42);
        f.Steering = (sbyte)p[44] / 127f;

        // The high four bits are dropped, and 15 in the low four marks reverse.
        int gear = p[45] & 15;
        f.Gear = gear == 15 ? -1 : gear;
        f.Handbrake = p[370] / 255f;

        // Only after a game-state packet has set the state; before that, driving stays unreported.
        if (state.GameState >= 0)
        {
            f.DrivingReported = true;
            f.Driving = state.GameState == 2;
        }
        return TelemetryDecode.Frame;
    }
    // -----------------------------------------------------------------
    // Kunos (Assetto Corsa, Competizione) -- Windows shared memory
    //
    // Three mapped sections: physics, statics and graphics.
    // -----------------------------------------------------------------

    /// <summary>True when the statics' version string reads 1.8 or later, which marks Competizione.</summary>
    internal static bool IsCompetizione(ReadOnlySpan<byte> statics)
    {
        // Reads at most 15 UTF-16 characters from the start of statics and stops at a NUL. The 416
        // bytes TryKunos requires cover the 30 this needs.
        Span<char> chars = stackalloc char[15];
        int length = 0;
        for (; length < 15; length++)
        {
            char c = (char)BinaryPrimitives.ReadUInt16LittleEndian(statics[(length * 2)..]);
            if (c == 0)
                break;
            chars[length] = c;
        }

        // The invariant culture makes "1.8" parse the same whatever the system's decimal
        // separator. Text that is not a number gives false.
        return double.TryParse(
            chars[..length], System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out double release)
            && release >= 1.8;
    }

    internal static bool TryKunos(ReadOnlySpan<byte> physics, ReadOnlySpan<byte> statics,
        ReadOnlySpan<byte> graphics, TelemetryFrame f)
    {
        if (physics.Length < KunosPhysicsBytes || statics.Length < KunosStaticBytes
            || graphics.Length < KunosGraphicsBytes)
            return false;

        f.Source = IsCompetizione(statics) ? TelemetrySource.KunosCompetizione : TelemetrySource.Kunos;
        f.Throttle = F32(physics, 4);
        f.Brake = F32(physics, 8);
        int gear = I32(physics, 16);
        // Raw gear 0 is reverse and 1 is neutral, so 2 becomes first gear.
        f.Gear = gear <= 0 ? -1 : gear - 1;
        f.Rpm = I32(physics, 20);
        f.Steering = F32(physics, 24);
        // Speed is in km/h, so 72 becomes 20 m/s.
        f.SpeedMs = F32(physics, 28) / 3.6f;
        // The shared value is inverted: a raw 1 gives clutch 0.
        f.Clutch = 1f - F32(physics, 364);
        f.MaxRpm = I32(statics, 412);

        f.DrivingReported = true;
        // Only status 2 counts as driving; every other value reports not driving.
        f.Driving = I32(graphics, 4) == 2;
        return true;
    }
    // -----------------------------------------------------------------
    // Euro Truck Simulator 2 and American Truck Simulator -- JSON
    // -----------------------------------------------------------------

    /// <summary>
    /// A JSON object with the values as top-level properties: "speed" (m/s,
    /// taken as its absolute value), "rpm" and "gear" are required; "steer"
    /// (negated), "throttle", "brake" and "clutch" are read when present.
    /// </summary>
    internal static bool TryTruckSimulator(ReadOnlySpan<byte> p, TelemetryFrame f)
    {
        // A cheap check before any parsing: leading whitespace is skipped, and the first other
        // byte must be '{'.
        if (!StartsWithObject(p))
            return false;

        // Three readings are required before the frame means anything.
        // Malformed JSON stops the parse and rejects the packet.
        bool speed = false, rpm = false, gear = false;
        try
        {
            var reader = new System.Text.Json.Utf8JsonReader(p);
            if (!reader.Read() || reader.TokenType != System.Text.Json.JsonTokenType.StartObject)
                return false;

            // Reading stops at the object's closing brace, and bytes after it are never looked at.
            // Incomplete JSON makes the reader throw, and the catch below turns that into a
            // rejection.
            while (reader.Read() && reader.TokenType != System.Text.Json.JsonTokenType.EndObject)
            {
                if (reader.TokenType != System.Text.Json.JsonTokenType.PropertyName)
                    return false;

                // speed, rpm and gear are matched exclusively. The optional names are matched
                // separately and reach the frame only through the else chain below.
                bool s = reader.ValueTextEquals("speed");
                bool r = !s && reader.ValueTextEquals("rpm");
                bool g = !s && !r && reader.ValueTextEquals("gear");
                bool steer = reader.ValueTextEquals("steer");
                bool throttle = reader.ValueTextEquals("throttle");
                bool brake = reader.ValueTextEquals("brake");
                bool clutch = reader.ValueTextEquals("clutch");
                if (!reader.Read())
                    return false;

                // Nested objects and arrays are skipped whole. Strings, booleans and null are
                // ignored under any name, so a required value sent as a string counts as missing.
                if (reader.TokenType is System.Text.Json.JsonTokenType.StartObject or System.Text.Json.JsonTokenType.StartArray)
                    reader.Skip();
                else if (reader.TokenType == System.Text.Json.JsonTokenType.Number)
                {
                    double value = reader.GetDouble();
                    // A repeated name overwrites the earlier value. Speed is taken absolute so
                    // reversing still reads as a positive speed. A negative gear becomes reverse;
                    // other values round to the nearest integer, with 2.5 going to 2 under default
                    // rounding.
                    if (s) { f.SpeedMs = (float)Math.Abs(value); speed = true; }
                    else if (r) { f.Rpm = (float)value; rpm = true; }
                    else if (g) { f.Gear = value < 0 ? -1 : (int)Math.Round(value); gear = true; }
                    else if (steer) f.Steering = (float)(-value);
                    else if (throttle) f.Throttle = (float)value;
                    else if (brake) f.Brake = (float)value;
                    else if (clutch) f.Clutch = (float)value;
                }
            }
        }
        catch (System.Text.Json.JsonException)
        {
            return false;
        }

        if (!speed || !rpm || !gear)
            return false;

        // A rejected packet may already have written fields. Read resets the scratch frame before
        // the next packet, so those values never reach Frame.
        f.Source = TelemetrySource.TruckSimulator;
        return true;
    }

    internal static bool StartsWithObject(ReadOnlySpan<byte> p)
    {
        foreach (byte c in p)
        {
            if (c is not (byte)' ' and not (byte)'\n' and not (byte)'\r' and not (byte)'\t')
                return c == (byte)'{';
        }
        return false;
    }

    // -----------------------------------------------------------------
    // Shared field readers
    // -----------------------------------------------------------------

    internal static float F32(ReadOnlySpan<byte> p, int at) => BinaryPrimitives.ReadSingleLittleEndian(p[at..]);
    /// <summary>
    /// All readers are little-endian and throw when the field runs past the span, so each decoder
    /// checks its length before reading.
    /// </summary>
    internal static int I32(ReadOnlySpan<byte> p, int at) => BinaryPrimitives.ReadInt32LittleEndian(p[at..]);
    internal static int U16(ReadOnlySpan<byte> p, int at) => BinaryPrimitives.ReadUInt16LittleEndian(p[at..]);
}
