/*
 * Reads a size from JSON as a whole number or a hex string, accepting values up to Max, and writes
 * it back as "0x" followed by uppercase hex.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

/// A size given as a number or as a hex string with or without "0x", at
/// most 0x100000000; a bare FF means 0xFF.
[JsonConverter(typeof(HexSizeConverter))]
public readonly record struct HexSize(ulong Value);

public sealed class HexSizeConverter : JsonConverter<HexSize>
{
    /// <summary>
    /// 0x100000000, one past the largest 32-bit value.
    /// </summary>
    public const ulong Max = 1UL << 32;

    public override HexSize Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Negative, fractional or too-large numbers fall through to the exception.
        if (reader.TokenType == JsonTokenType.Number && reader.TryGetUInt64(out var number) && number <= Max)
            return new HexSize(number);
        if (reader.TokenType == JsonTokenType.String)
        {
            var text = (reader.GetString() ?? "").Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) text = text[2..];
            // Nine digits is just enough for "100000000"; for example "0x1000" becomes "1000" and
            // parses to 4096.
            if (text.Length is > 0 and <= 9
                && ulong.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out number)
                && number <= Max) return new HexSize(number);
        }
        throw new JsonException("A size is a number or a hex string from 1 to 0x100000000.");
    }

    /// <summary>
    /// 4096 is written as "0x1000".
    /// </summary>
    public override void Write(Utf8JsonWriter writer, HexSize value, JsonSerializerOptions options)
        => writer.WriteStringValue("0x" + value.Value.ToString("X", CultureInfo.InvariantCulture));
}
