using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace HIDMaestro.Internal;

/// <summary>
/// Reads an <see cref="HMAxis"/> as its index (3) or an axis name ("rx"); writes the index.
/// </summary>
sealed class HMAxisJsonConverter : JsonConverter<HMAxis>
{
    /// <summary>The axis names, in the order of the Generic Desktop usages X (0x30) to Dial (0x37).</summary>
    internal static readonly string[] Names = ["x", "y", "z", "rx", "ry", "rz", "slider", "dial"];

    public override HMAxis Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number && reader.TryGetInt32(out int index) && index >= 0)
            return new HMAxis(index);
        if (reader.TokenType == JsonTokenType.String)
        {
            int at = Array.IndexOf(Names, (reader.GetString() ?? "").ToLowerInvariant());
            if (at >= 0) return new HMAxis(at);
        }
        throw new JsonException($"An axis is an index from 0, or one of {string.Join(", ", Names)}.");
    }

    public override void Write(Utf8JsonWriter writer, HMAxis value, JsonSerializerOptions options)
        => writer.WriteNumberValue(value.Index);
}

/// <summary>
/// Reads an <see cref="HMLayout"/> as the derived record its "kind" names, and writes the
/// derived record with its kind.
/// </summary>
sealed class HMLayoutJsonConverter : JsonConverter<HMLayout>
{
    public override HMLayout? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null) return null;
        using JsonDocument doc = JsonDocument.ParseValue(ref reader);
        JsonElement root = doc.RootElement;
        if (root.ValueKind != JsonValueKind.Object)
            throw new JsonException("A layout is an object with a kind.");
        HMLayoutKind? kind = null;
        foreach (JsonProperty p in root.EnumerateObject())
        {
            if (!string.Equals(p.Name, "kind", StringComparison.OrdinalIgnoreCase)) continue;
            if (p.Value.ValueKind == JsonValueKind.String
                && Enum.TryParse(p.Value.GetString()!.Replace("_", ""), true, out HMLayoutKind k)
                && Enum.IsDefined(k))
                kind = k;
            else
                throw new JsonException($"\"{p.Value}\" is not a layout kind.");
            break;
        }
        Type type = kind switch
        {
            null => throw new JsonException("A layout needs a kind."),
            HMLayoutKind.Unspecified => typeof(HMUnspecifiedLayout),
            HMLayoutKind.Gamepad => typeof(HMGamepadLayout),
            HMLayoutKind.Joystick => typeof(HMJoystickLayout),
            HMLayoutKind.FlightStick => typeof(HMFlightStickLayout),
            HMLayoutKind.Hotas => typeof(HMHotasLayout),
            HMLayoutKind.Wheel => typeof(HMWheelLayout),
            HMLayoutKind.Pedals => typeof(HMPedalsLayout),
            HMLayoutKind.Shifter => typeof(HMShifterLayout),
            HMLayoutKind.Handbrake => typeof(HMHandbrakeLayout),
            HMLayoutKind.SingleAxisAccessory => typeof(HMSingleAxisAccessoryLayout),
            HMLayoutKind.ArcadeStick => typeof(HMArcadeStickLayout),
            HMLayoutKind.DancePad => typeof(HMDancePadLayout),
            HMLayoutKind.Guitar => typeof(HMGuitarLayout),
            HMLayoutKind.MotionWand => typeof(HMMotionWandLayout),
            HMLayoutKind.Remote => typeof(HMRemoteLayout),
            _ => typeof(HMControllerAdapterLayout),
        };
        try
        {
            return (HMLayout?)root.Deserialize(options.GetTypeInfo(type));
        }
        catch (JsonException e)
        {
            // The record is read from its own document, so the fault's path starts again at "$".
            // It is carried over to be appended to the layout's own path (ProfileDefects.Locate).
            string message = e.Message;
            int at = message.IndexOf(" Path: ", StringComparison.Ordinal);
            var outer = new JsonException(at > 0 ? message[..at] : message, e);
            if (e.Path is { Length: > 1 } inner) outer.Data[ProfileDefects.InnerPathKey] = inner[1..];
            throw outer;
        }
    }

    public override void Write(Utf8JsonWriter writer, HMLayout value, JsonSerializerOptions options)
        => JsonSerializer.Serialize(writer, value, options.GetTypeInfo(value.GetType()));
}
