using System.Globalization;
using System.IO;
using System.Text.Json;

namespace PadForge.Common.Input;

/// <summary>
/// The DSX-style UDP protocol that Game Mods speak: a JSON datagram
/// <c>{"instructions":[{"type":N,"parameters":[…]}]}</c> whose first parameter is the controller
/// number, answered with a JSON status that lists the controllers. The Try* methods turn an
/// instruction's remaining parameters into what the DualSense takes: an 11-byte adaptive trigger
/// block, a lightbar colour, the player light bits, the mute light mode.
/// </summary>
internal static class GameModProtocol
{
    /// <summary>The instruction numbers of the protocol.</summary>
    internal enum InstructionType
    {
        /// <summary>A number the protocol does not define.</summary>
        NotSupported = -1,

        /// <summary>Discovery: asks only for the status reply.</summary>
        GetStatus = 0,
        SetTrigger = 1,
        SetLightbar = 2,
        SetPlayerLights = 3,
        SetTriggerThreshold = 4,
        SetMuteButtonLight = 5,
        SetPlayerLightsNewRevision = 6,
        ResetAllEffects = 7,
    }

    /// <summary>One instruction: its type and its parameters, the controller number first.</summary>
    internal readonly record struct Instruction(InstructionType Type, int[] Parameters);

    /// <summary>One controller in the status reply.</summary>
    internal sealed class ReplyDevice
    {
        public int Index { get; init; }
        public string MacAddress { get; init; } = "";
        public int DeviceType { get; init; }
        public int ConnectionType { get; init; }
        public int BatteryLevel { get; init; }
        public bool IsSupportAT { get; init; }
        public bool IsSupportLightBar { get; init; }
        public bool IsSupportPlayerLED { get; init; }
        public bool IsSupportMicLED { get; init; }
    }

    /// <summary>The trigger modes the protocol names whose DualSense block is encoded here.</summary>
    private enum TriggerMode
    {
        Normal = 0,
        Resistance = 13,
        Bow = 14,
        Galloping = 15,
        SemiAutomaticGun = 16,
        AutomaticGun = 17,
        Machine = 18,
        Off = 20,
        Feedback = 21,
        Weapon = 22,
        Vibration = 23,
        SlopeFeedback = 24,
        MultiplePositionFeedback = 25,
        MultiplePositionVibration = 26,
    }

    /// <summary>
    /// The instructions of a datagram, in order; null when it is not such a JSON object. A type
    /// the protocol does not define reads as <see cref="InstructionType.NotSupported"/>; numbers
    /// are truncated to integers and true/false read as 1/0.
    /// </summary>
    internal static List<Instruction>? Parse(ReadOnlySpan<byte> datagram)
    {
        try
        {
            var reader = new Utf8JsonReader(datagram);
            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            if (document.RootElement.ValueKind != JsonValueKind.Object
                || !TryProperty(document.RootElement, "instructions", out JsonElement list)
                || list.ValueKind != JsonValueKind.Array)
                return null;

            var instructions = new List<Instruction>(list.GetArrayLength());
            foreach (JsonElement item in list.EnumerateArray())
            {
                if (item.ValueKind != JsonValueKind.Object
                    || !TryProperty(item, "type", out JsonElement typeElement)
                    || !TryInt(typeElement, out int type))
                    continue;

                var parameters = new List<int>();
                if (TryProperty(item, "parameters", out JsonElement values) && values.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement value in values.EnumerateArray())
                        parameters.Add(TryInt(value, out int number) ? number : 0);
                }

                var kind = Enum.IsDefined(typeof(InstructionType), type) && type >= 0
                    ? (InstructionType)type
                    : InstructionType.NotSupported;
                instructions.Add(new Instruction(kind, parameters.ToArray()));
            }

            return instructions;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static bool TryProperty(JsonElement element, string name, out JsonElement value)
    {
        foreach (JsonProperty property in element.EnumerateObject())
        {
            if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                value = property.Value;
                return true;
            }
        }

        value = default;
        return false;
    }

    private static bool TryInt(JsonElement element, out int value)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Number when element.TryGetDouble(out double number):
                value = (int)Math.Clamp(Math.Truncate(number), int.MinValue, int.MaxValue);
                return true;
            case JsonValueKind.True:
                value = 1;
                return true;
            case JsonValueKind.False:
                value = 0;
                return true;
            case JsonValueKind.String when int.TryParse(element.GetString(), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out int parsed):
                value = parsed;
                return true;
            default:
                value = 0;
                return false;
        }
    }

    /// <summary>
    /// The status reply: when it was received, whether controller <paramref name="index"/> is
    /// listed and its battery, and every listed controller.
    /// </summary>
    internal static byte[] BuildReply(IReadOnlyList<ReplyDevice> devices, int index, DateTime now)
    {
        ReplyDevice? current = null;
        foreach (ReplyDevice device in devices)
        {
            if (device.Index == index)
            {
                current = device;
                break;
            }
        }

        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream))
        {
            writer.WriteStartObject();
            writer.WriteString("Status", "DSX Received UDP Instructions");
            writer.WriteString("TimeReceived", now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            writer.WriteBoolean("isControllerConnected", current != null);
            writer.WriteNumber("BatteryLevel", current?.BatteryLevel ?? 0);
            writer.WriteStartArray("Devices");
            foreach (ReplyDevice device in devices)
            {
                writer.WriteStartObject();
                writer.WriteNumber("Index", device.Index);
                writer.WriteString("MacAddress", device.MacAddress);
                writer.WriteNumber("DeviceType", device.DeviceType);
                writer.WriteNumber("ConnectionType", device.ConnectionType);
                writer.WriteNumber("BatteryLevel", device.BatteryLevel);
                writer.WriteBoolean("IsSupportAT", device.IsSupportAT);
                writer.WriteBoolean("IsSupportLightBar", device.IsSupportLightBar);
                writer.WriteBoolean("IsSupportPlayerLED", device.IsSupportPlayerLED);
                writer.WriteBoolean("IsSupportMicLED", device.IsSupportMicLED);
                writer.WriteEndObject();
            }

            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        return stream.ToArray();
    }

    /// <summary>The lightbar colour from red, green, blue (each held to 0–255).</summary>
    internal static bool TryLightbar(ReadOnlySpan<int> args, out byte r, out byte g, out byte b)
    {
        r = g = b = 0;
        if (args.Length < 3)
            return false;
        r = Byte(args[0]);
        g = Byte(args[1]);
        b = Byte(args[2]);
        return true;
    }

    /// <summary>The player lights from five on/off values, the first light in the low bit.</summary>
    internal static bool TryPlayerLights(ReadOnlySpan<int> args, out byte bits)
    {
        bits = 0;
        if (args.Length < 5)
            return false;
        for (int i = 0; i < 5; i++)
        {
            if (args[i] != 0)
                bits |= (byte)(1 << i);
        }

        return true;
    }

    /// <summary>
    /// The player lights from a player number: 0–4 light the DualSense's pattern for players one
    /// to five, 5 turns them all off.
    /// </summary>
    internal static bool TryPlayerLightsNewRevision(ReadOnlySpan<int> args, out byte bits)
    {
        bits = 0;
        if (args.Length < 1)
            return false;
        switch (args[0])
        {
            case 0: bits = 0b00100; return true;
            case 1: bits = 0b01010; return true;
            case 2: bits = 0b10101; return true;
            case 3: bits = 0b11011; return true;
            case 4: bits = 0b11111; return true;
            case 5: bits = 0; return true;
            default: return false;
        }
    }

    /// <summary>The mute light from the protocol's mode (0 on, 1 pulse, 2 off) as the DualSense's (1, 2, 0).</summary>
    internal static bool TryMuteLight(ReadOnlySpan<int> args, out byte value)
    {
        value = 0;
        if (args.Length < 1)
            return false;
        switch (args[0])
        {
            case 0: value = 1; return true;
            case 1: value = 2; return true;
            case 2: value = 0; return true;
            default: return false;
        }
    }

    /// <summary>
    /// Encodes a trigger mode and its parameters into the DualSense's 11-byte adaptive trigger
    /// block. False, with the block untouched, for a mode not encoded here or parameters out of
    /// the mode's range.
    /// </summary>
    internal static bool TryEncodeTrigger(int mode, ReadOnlySpan<int> args, byte[] block)
    {
        if (block.Length < 11)
            return false;
        Span<byte> effect = stackalloc byte[11];
        bool ok = (TriggerMode)mode switch
        {
            TriggerMode.Normal or TriggerMode.Off => Off(effect),
            TriggerMode.Resistance or TriggerMode.Feedback => args.Length >= 2 && Feedback(effect, args[0], args[1]),
            TriggerMode.SemiAutomaticGun or TriggerMode.Weapon => args.Length >= 3 && Weapon(effect, args[0], args[1], args[2]),
            TriggerMode.AutomaticGun or TriggerMode.Vibration => args.Length >= 3 && Vibration(effect, args[0], args[1], args[2]),
            TriggerMode.Bow => args.Length >= 4 && Bow(effect, args[0], args[1], args[2], args[3]),
            TriggerMode.Galloping => args.Length >= 5 && Galloping(effect, args[0], args[1], args[2], args[3], args[4]),
            TriggerMode.Machine => args.Length >= 6 && Machine(effect, args[0], args[1], args[2], args[3], args[4], args[5]),
            TriggerMode.SlopeFeedback => args.Length >= 4 && SlopeFeedback(effect, args[0], args[1], args[2], args[3]),
            TriggerMode.MultiplePositionFeedback => args.Length >= 10 && MultipleFeedback(effect, args[..10]),
            TriggerMode.MultiplePositionVibration => args.Length >= 11 && MultipleVibration(effect, args[0], args.Slice(1, 10)),
            _ => false,
        };
        if (!ok)
            return false;
        effect.CopyTo(block);
        return true;
    }

    private static byte Byte(int value) => (byte)Math.Clamp(value, 0, 255);

    private static bool Off(Span<byte> effect)
    {
        effect.Clear();
        effect[0] = 0x05;
        return true;
    }

    /// <summary>Resistance of one strength (1–8) from a zone (0–9) to the end of the pull.</summary>
    private static bool Feedback(Span<byte> effect, int position, int strength)
    {
        if ((uint)position > 9 || (uint)strength > 8)
            return false;
        if (strength == 0)
            return Off(effect);
        Span<int> strengths = stackalloc int[10];
        for (int i = position; i < 10; i++)
            strengths[i] = strength;
        return MultipleFeedback(effect, strengths);
    }

    /// <summary>Resistance per zone (0 none, 1–8).</summary>
    private static bool MultipleFeedback(Span<byte> effect, ReadOnlySpan<int> strengths)
    {
        uint active = 0;
        ulong forces = 0;
        for (int i = 0; i < 10; i++)
        {
            if ((uint)strengths[i] > 8)
                return false;
            if (strengths[i] == 0)
                continue;
            forces |= (ulong)((strengths[i] - 1) & 7) << (3 * i);
            active |= 1u << i;
        }

        effect.Clear();
        if (active == 0)
            return Off(effect);
        effect[0] = 0x21;
        Zones(effect, active);
        for (int i = 0; i < 4; i++)
            effect[3 + i] = (byte)(forces >> (8 * i));
        return true;
    }

    /// <summary>Resistance that changes evenly from one strength to another between two zones.</summary>
    private static bool SlopeFeedback(Span<byte> effect, int start, int end, int startStrength, int endStrength)
    {
        if ((uint)start > 8 || end <= start || end > 9 || startStrength is < 1 or > 8 || endStrength is < 1 or > 8)
            return false;
        Span<int> strengths = stackalloc int[10];
        double slope = (double)(endStrength - startStrength) / (end - start);
        for (int i = start; i < 10; i++)
            strengths[i] = i <= end ? (int)Math.Round(startStrength + slope * (i - start)) : endStrength;
        return MultipleFeedback(effect, strengths);
    }

    /// <summary>A wall between two zones that gives way, like a trigger's break point.</summary>
    private static bool Weapon(Span<byte> effect, int start, int end, int strength)
    {
        if (start < 2 || start > 7 || end <= start || end > 8 || strength is < 1 or > 8)
            return false;
        effect.Clear();
        effect[0] = 0x25;
        Zones(effect, (1u << start) | (1u << end));
        effect[3] = (byte)(strength - 1);
        return true;
    }

    /// <summary>Vibration of one amplitude (1–8) at a frequency in Hz from a zone to the end.</summary>
    private static bool Vibration(Span<byte> effect, int position, int amplitude, int frequency)
    {
        if ((uint)position > 9 || (uint)amplitude > 8 || (uint)frequency > 255)
            return false;
        if (amplitude == 0 || frequency == 0)
            return Off(effect);
        Span<int> amplitudes = stackalloc int[10];
        for (int i = position; i < 10; i++)
            amplitudes[i] = amplitude;
        return MultipleVibration(effect, frequency, amplitudes);
    }

    /// <summary>Vibration per zone (0 none, 1–8) at one frequency in Hz.</summary>
    private static bool MultipleVibration(Span<byte> effect, int frequency, ReadOnlySpan<int> amplitudes)
    {
        if ((uint)frequency > 255)
            return false;
        uint active = 0;
        ulong strengths = 0;
        for (int i = 0; i < 10; i++)
        {
            if ((uint)amplitudes[i] > 8)
                return false;
            if (amplitudes[i] == 0)
                continue;
            strengths |= (ulong)((amplitudes[i] - 1) & 7) << (3 * i);
            active |= 1u << i;
        }

        effect.Clear();
        if (active == 0 || frequency == 0)
            return Off(effect);
        effect[0] = 0x26;
        Zones(effect, active);
        for (int i = 0; i < 4; i++)
            effect[3 + i] = (byte)(strengths >> (8 * i));
        effect[9] = (byte)frequency;
        return true;
    }

    /// <summary>A draw that snaps back: resistance between two zones, then a snap force.</summary>
    private static bool Bow(Span<byte> effect, int start, int end, int strength, int snapForce)
    {
        if ((uint)start > 8 || end <= start || end > 8 || strength is < 1 or > 8 || snapForce is < 1 or > 8)
            return false;
        effect.Clear();
        effect[0] = 0x22;
        Zones(effect, (1u << start) | (1u << end));
        int pair = ((strength - 1) & 7) | (((snapForce - 1) & 7) << 3);
        effect[3] = (byte)pair;
        effect[4] = (byte)(pair >> 8);
        return true;
    }

    /// <summary>A two-beat hoof rhythm between two zones: where the feet fall (0–7) and the frequency.</summary>
    private static bool Galloping(Span<byte> effect, int start, int end, int firstFoot, int secondFoot, int frequency)
    {
        if ((uint)start > 8 || end <= start || end > 9 || (uint)firstFoot > 6 || secondFoot <= firstFoot
            || secondFoot > 7 || (uint)frequency > 255)
            return false;
        if (frequency == 0)
            return Off(effect);
        effect.Clear();
        effect[0] = 0x23;
        Zones(effect, (1u << start) | (1u << end));
        effect[3] = (byte)((secondFoot & 7) | ((firstFoot & 7) << 3));
        effect[4] = (byte)frequency;
        return true;
    }

    /// <summary>A vibration that alternates two amplitudes (0–7) between two zones.</summary>
    private static bool Machine(Span<byte> effect, int start, int end, int amplitudeA, int amplitudeB, int frequency, int period)
    {
        if ((uint)start > 8 || end <= start || end > 9 || (uint)amplitudeA > 7 || (uint)amplitudeB > 7
            || (uint)frequency > 255 || (uint)period > 255)
            return false;
        if (frequency == 0)
            return Off(effect);
        effect.Clear();
        effect[0] = 0x27;
        Zones(effect, (1u << start) | (1u << end));
        effect[3] = (byte)((amplitudeA & 7) | ((amplitudeB & 7) << 3));
        effect[4] = (byte)frequency;
        effect[5] = (byte)period;
        return true;
    }

    private static void Zones(Span<byte> effect, uint zones)
    {
        effect[1] = (byte)zones;
        effect[2] = (byte)(zones >> 8);
    }
}
