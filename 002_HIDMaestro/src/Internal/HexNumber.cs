using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

/// A register value handed over as data: a hex string, a decimal or a
/// flag, coming out as a 32-bit number.
[JsonConverter(typeof(HexNumberConverter))]
public readonly record struct HexNumber(uint Value);

public sealed class HexNumberConverter : JsonConverter<HexNumber>
{
    public override HexNumber Read(ref Utf8JsonReader reader,
        Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            // A flag becomes 1 or 0, so true and false can stand where a register takes a number.
            case JsonTokenType.True: return new HexNumber(1);
            case JsonTokenType.False: return new HexNumber(0);
            case JsonTokenType.Number:
                // Negative numbers, fractions and anything above 4294967295 fail here instead of
                // wrapping.
                if (reader.TryGetUInt32(out var number)) return new HexNumber(number);
                throw new JsonException("A number here is a whole number from 0 to 4294967295.");
            case JsonTokenType.String:
                if (ModelText.TryParseHex(reader.GetString(), out var word)) return new HexNumber(word);
                throw new JsonException("A string here is hex, such as \"0x30\" or \"30\".");
            // A null token lands here too and is refused.
            default: throw new JsonException("Expected a number, a hex string, true or false.");
        }
    }

    /// Hex out, because that is how register values read everywhere else.
    public override void Write(Utf8JsonWriter writer, HexNumber value, JsonSerializerOptions options)
        => writer.WriteStringValue("0x" + value.Value.ToString("X",
            System.Globalization.CultureInfo.InvariantCulture));
}
