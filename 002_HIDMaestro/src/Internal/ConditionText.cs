using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

/// A claim condition, either as one expression string or as a list of
/// terms that must all hold, joined with &&.
[JsonConverter(typeof(ConditionTextConverter))]
public sealed record ConditionText(string Text)
{
    /// The position of the first null term in a list; -1 where the list
    /// has none.
    public int NullTerm { get; init; } = -1;
}

public sealed class ConditionTextConverter : JsonConverter<ConditionText>
{
    public override ConditionText Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
            return new ConditionText(reader.GetString() ?? "");
        if (reader.TokenType != JsonTokenType.StartArray)
            throw new JsonException("A condition is a string, or a list of terms that must all hold.");
        var terms = new List<string>();
        int nullTerm = -1;
        while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                // Only the first null's position is kept, and the empty string holds its place so
                // later terms keep theirs, e.g. ["a", null, "b"] gives NullTerm 1.
                if (nullTerm < 0) nullTerm = terms.Count;
                terms.Add("");
                continue;
            }
            // Nested lists, objects, numbers and flags are refused.
            if (reader.TokenType != JsonTokenType.String)
                throw new JsonException("A condition's list holds strings.");
            terms.Add(reader.GetString() ?? "");
        }
        // Joining no terms would give "", the same as an empty expression string.
        if (terms.Count == 0) throw new JsonException("A condition's list needs a term.");
        // Terms that carry their own joins would mix them with the list's
        // joins.
        foreach (var term in terms)
            if (term.Contains("||", StringComparison.Ordinal) || term.Contains("&&", StringComparison.Ordinal))
                throw new JsonException("A term in a condition's list joins nothing: write one string to use && or ||.");
        // ["x", "y"] becomes "x && y"; a null term joins as empty text between two joins.
        return new ConditionText(string.Join(" && ", terms)) { NullTerm = nullTerm };
    }

    /// Written back as the one string.
    public override void Write(Utf8JsonWriter writer, ConditionText value, JsonSerializerOptions options)
        => writer.WriteStringValue(value.Text);
}
