// First-commit declarations of SpecModels.cs that repeat types the library builds in another shape, kept
// unchanged out of the build (HIDMaestro.csproj): InputReportSpec and LiveFeatureReportSpec (built in the
// shapes the checked-in generator output reads, ReportSpecs.cs) and the ModelJsonContext declaration
// (ModelJsonContext.cs).
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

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
