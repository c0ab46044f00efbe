using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

// The report groups of a device model (inputReports, liveFeatureReports), as ModelJsonContext
// reads them: each report's program is a list of program ops.

/// <summary>One input report the device builds: its id, size, send rule and program.</summary>
internal sealed class InputReportSpec
{
    [JsonPropertyName("name")] public string Name { get; set; } = "";
    /// <summary>Hex text; absent for a descriptor that numbers no reports.</summary>
    [JsonPropertyName("reportId")] public string ReportId { get; set; } = null!;
    [JsonPropertyName("size")] public int Size { get; set; }
    /// <summary>The report is sent only while this holds; null means always.</summary>
    [JsonPropertyName("while")] public ConditionText While { get; set; } = null!;
    /// <summary>clock, change or submit.</summary>
    [JsonPropertyName("send")] public string Send { get; set; } = null!;
    [JsonPropertyName("program")] public List<ProgramOpSpec> Program { get; set; } = null!;
}

/// <summary>A feature report answered live, from a program over the state block.</summary>
internal sealed class LiveFeatureReportSpec
{
    [JsonPropertyName("reportId")] public string ReportId { get; set; } = null!;
    [JsonPropertyName("size")] public int Size { get; set; }
    [JsonPropertyName("program")] public List<ProgramOpSpec> Program { get; set; } = null!;
}
