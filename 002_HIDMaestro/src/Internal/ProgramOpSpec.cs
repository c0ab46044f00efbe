using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

/// <summary>
/// One op of a report program as a model file writes it. The key that is set names the op
/// (const, copy, bits, xor, swap16, field, lookup, hat8, pack12, counter, or when with its ops);
/// the other keys are that op's arguments.
/// </summary>
internal sealed class ProgramOpSpec
{
    /// <summary>Constant bytes: report offset to hex bytes.</summary>
    [JsonPropertyName("const")] public Dictionary<string, string>? Const { get; set; }
    /// <summary>State bytes copied: "from-to" of the state block.</summary>
    [JsonPropertyName("copy")] public string? Copy { get; set; }
    /// <summary>Bit moves: [state bit, report bit] pairs.</summary>
    [JsonPropertyName("bits")] public List<List<int>>? Bits { get; set; }
    [JsonPropertyName("xor")] public string? Xor { get; set; }
    [JsonPropertyName("swap16")] public string? Swap16 { get; set; }
    [JsonPropertyName("field")] public ReadSpec? Field { get; set; }
    [JsonPropertyName("lookup")] public ReadSpec? Lookup { get; set; }
    /// <summary>The hat's X and Y reads.</summary>
    [JsonPropertyName("hat8")] public List<ReadSpec>? Hat8 { get; set; }
    /// <summary>The two state offsets packed as a 12-bit pair.</summary>
    [JsonPropertyName("pack12")] public List<int>? Pack12 { get; set; }
    /// <summary>The counter's name.</summary>
    [JsonPropertyName("counter")] public string? Counter { get; set; }
    [JsonPropertyName("when")] public ConditionText? When { get; set; }
    [JsonPropertyName("ops")] public List<ProgramOpSpec>? Ops { get; set; }

    /// <summary>The report offset the op writes at.</summary>
    [JsonPropertyName("to")] public int? To { get; set; }
    [JsonPropertyName("at")] public int? At { get; set; }
    [JsonPropertyName("mask")] public string? Mask { get; set; }
    [JsonPropertyName("center")] public int? Center { get; set; }
    [JsonPropertyName("negate")] public bool? Negate { get; set; }
    [JsonPropertyName("scale")] public ScaleSpec? Scale { get; set; }
    [JsonPropertyName("offset")] public int? Offset { get; set; }
    /// <summary>The [min, max] a field is clamped to.</summary>
    [JsonPropertyName("clamp")] public List<int>? Clamp { get; set; }
    [JsonPropertyName("overflow")] public string? Overflow { get; set; }
    [JsonPropertyName("bytes")] public int? Bytes { get; set; }
    [JsonPropertyName("order")] public string? Order { get; set; }
    [JsonPropertyName("width")] public int? Width { get; set; }
    [JsonPropertyName("add")] public HexNumber? Add { get; set; }
    /// <summary>A lookup's or hat's table as hex bytes.</summary>
    [JsonPropertyName("table")] public string? Table { get; set; }
    [JsonPropertyName("deadzone")] public int? Deadzone { get; set; }
    [JsonPropertyName("yUp")] public bool? YUp { get; set; }
}
