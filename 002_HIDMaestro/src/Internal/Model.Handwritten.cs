// First-commit declarations of Model.cs that repeat types the library builds in another shape, kept
// unchanged out of the build (HIDMaestro.csproj): HexNumber (HexNumber.cs is built), the model records
// StateBlockSpec, InputReportSpec, ReplyPartSpec, LiveFeatureReportSpec and ProtocolSpec (built in the
// shapes the checked-in generator output reads, ModelSpecs.cs and ReportSpecs.cs) and the ModelJsonContext
// declaration (ModelJsonContext.cs).
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

/// <summary>
/// A hex literal as it appeared in JSON: either a bare number (255) or a 0x-prefixed string ("0xFF"),
/// so a round-trip preserves the authoring style.
/// </summary>
[JsonConverter(typeof(HexNumberConverter))]
internal readonly struct HexNumber
{
    public HexNumber(long value, bool prefixed) { Value = value; Prefixed = prefixed; }
    public long Value { get; }
    public bool Prefixed { get; }
}

internal sealed class StateBlockSpec
{
    public string? Copies { get; set; }
    public string? AddPerCopy { get; set; }
    /// <summary>
    /// Not nullable, so it reads as 0 when absent and is always written on save.
    /// </summary>
    public int MaxInternationalIndex { get; set; }
    public int? CompanionOffset { get; set; }
}

internal sealed class InputReportSpec
{
    /// <summary>
    /// A non-nullable struct, so it is always written on save.
    /// </summary>
    public HexNumber ReportId { get; set; }
    public int SizeBytes { get; set; }
    public string? Description { get; set; }
}

internal sealed class ReplyPartSpec
{
    public int? SizeBytes { get; set; }
    public string? Bytes { get; set; }
    public string? Kind { get; set; }

    /// <summary>
    /// For a small-field Kind, the register whose low byte fills these bytes (8/res) or nibbles
    /// (4/res/res/res/res) — so one declaration both documents the value and fills the register.
    /// </summary>
    public string? Register { get; set; }
}

internal sealed class LiveFeatureReportSpec
{
    public string? Report { get; set; }
    public int[]? Connections { get; set; }
    public HexNumber[]? PresetOnInit { get; set; }
    public string? InitBehavior { get; set; }
}

/// <summary>
/// Root type. Keys without a JsonPropertyName attribute must match the property name exactly,
/// because the context sets no naming policy. Any undeclared key fails the load.
/// </summary>
internal sealed class ProtocolSpec
{
    public string? Descriptor { get; set; }
    public RecordKeySpec[]? RecordKeyByDevice { get; set; }
    public RegisterSpec[]? Registers { get; set; }
    public bool RegistersAreSessionState { get; set; }
    public StateBlockSpec? StateBlock { get; set; }
    public InputReportSpec[]? InputReports { get; set; }
    public ReplyPartSpec[]? ReplyParts { get; set; }
    public LiveFeatureReportSpec[]? LiveFeatureReports { get; set; }
}

[JsonSourceGenerationOptions(UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
    AllowDuplicateProperties = false,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    ReadCommentHandling = JsonCommentHandling.Skip,
    AllowTrailingCommas = true)]
[JsonSerializable(typeof(ProtocolSpec))]
[JsonSerializable(typeof(StateBlockSpec))]
[JsonSerializable(typeof(List<InputReportSpec>))]
[JsonSerializable(typeof(List<LiveFeatureReportSpec>))]
internal sealed partial class ModelJsonContext : JsonSerializerContext { }
