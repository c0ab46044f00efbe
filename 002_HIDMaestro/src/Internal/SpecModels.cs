/*
 * Maps JSON onto two plain settings shapes: an input field located by byte and bit offset with
 * optional HID usage page and usage, and an output report named with a report ID.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

public sealed class LiveInputField
{
    [JsonPropertyName("offset")] public int Offset { get; set; }
    [JsonPropertyName("size")] public int Size { get; set; }
    [JsonPropertyName("bitOffset")] public int BitOffset { get; set; }
    /// <summary>
    /// When the JSON omits "bitSize", the width stays 8 bits rather than 0.
    /// </summary>
    [JsonPropertyName("bitSize")] public int BitSize { get; set; } = 8;
    [JsonPropertyName("signed")] public bool Signed { get; set; }
    [JsonPropertyName("usagePage")] public int? UsagePage { get; set; }
    [JsonPropertyName("usage")] public int? Usage { get; set; }
}

public sealed class LiveOutputReportSpec
{
    [JsonPropertyName("name")] public string Name { get; set; } = "";
    [JsonPropertyName("reportId")] public int ReportId { get; set; }
    [JsonPropertyName("reportIdPrefixed")] public bool ReportIdPrefixed { get; set; }
}
