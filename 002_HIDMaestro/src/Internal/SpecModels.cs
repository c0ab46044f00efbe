using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

#if HANDWRITTEN_REPEATS // repeats of the generated-shape InputReportSpec (ModelSpecs.cs)
/// <summary>
/// This is read through ModelJsonContext, so a JSON key that matches no JsonPropertyName and a
/// repeated key both fail. Comments and trailing commas are accepted.
/// </summary>
public sealed class InputReportSpec
{
    [JsonPropertyName("name")] public string Name { get; set; } = "";
    /// <summary>Optional <c>id</c> byte for <c>build_input_report</c> when the HID descriptor declares a Report ID.</summary>
    [JsonPropertyName("report_id")] public int? ReportId { get; set; }
    /// <summary>Axes/buttons/hats grouped by <c>input_loop</c> pattern.
    /// Every <see cref="PackedPartSpec"/> must populate its own <c>frames</c> list — a per-part field.</summary>
    [JsonPropertyName("parts")] public List<PackedPartSpec> Parts { get; set; } = new();
}
#endif

/// <summary>
/// Keys here are camelCase and matched exactly, unlike the snake_case "report_id" above.
/// </summary>
public sealed class LiveInputField
{
    [JsonPropertyName("offset")] public int Offset { get; set; }
    [JsonPropertyName("size")] public int Size { get; set; }
    [JsonPropertyName("bitOffset")] public int BitOffset { get; set; }
    /// <summary>
    /// An omitted "bitSize" means one byte-wide field, while an omitted "bitOffset" means 0.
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

#if HANDWRITTEN_REPEATS // repeats of the generated-shape LiveFeatureReportSpec (ModelSpecs.cs) and of ModelJsonContext.cs
public sealed class LiveFeatureReportSpec
{
    [JsonPropertyName("collection")] public string Collection { get; set; } = "";
    [JsonPropertyName("usagePage")] public int UsagePage { get; set; }
    [JsonPropertyName("usage")] public int Usage { get; set; }
    [JsonPropertyName("name")] public string Name { get; set; } = "";
    [JsonPropertyName("reportId")] public int ReportId { get; set; }
    [JsonPropertyName("reportIdPrefixed")] public bool ReportIdPrefixed { get; set; }
    [JsonPropertyName("reportSizeBytes")] public int ReportSizeBytes { get; set; }
    /// <summary>
    /// This is null when "static" is absent from the JSON.
    /// </summary>
    [JsonPropertyName("static")] public int[]? Static { get; set; }
}

[JsonSourceGenerationOptions(
    UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
    ReadCommentHandling = JsonCommentHandling.Skip,
    AllowTrailingCommas = true,
    AllowDuplicateProperties = false,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(List<InputReportSpec>))]
[JsonSerializable(typeof(List<LiveFeatureReportSpec>))]
[JsonSerializable(typeof(ProtocolSpec))]
[JsonSerializable(typeof(StateBlockSpec))]
internal sealed partial class ModelJsonContext : JsonSerializerContext;
#endif
