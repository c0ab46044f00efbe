/*
 * Plain classes that System.Text.Json fills from JSON objects via the lowercase key names; a
 * missing key leaves strings empty and the nullable register fields null.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

internal sealed class RecordKeySpec
{
    [JsonPropertyName("offset")] public int Offset { get; set; }
    [JsonPropertyName("value")] public string Value { get; set; } = "";
}

internal sealed class RegisterSpec
{
    [JsonPropertyName("name")] public string Name { get; set; } = "";
    /// <summary>
    /// Nullable so that an omitted key stays distinct from an explicit zero or false.
    /// </summary>
    [JsonPropertyName("bits")] public int? Bits { get; set; }
    [JsonPropertyName("initial")] public HexNumber? Initial { get; set; }
    [JsonPropertyName("keepOnPortReset")] public bool? KeepOnPortReset { get; set; }
}
