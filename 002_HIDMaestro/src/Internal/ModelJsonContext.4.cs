namespace HIDMaestro.Internal;

using System.Text.Json;
using System.Text.Json.Serialization;
using HIDMaestro.Models;

/// <summary>
/// Source-generated <see cref="JsonSerializerContext"/> for the
/// Models records.
/// </summary>
[JsonSourceGenerationOptions(
    UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
    AllowDuplicateProperties = false,
    ReadCommentHandling = JsonCommentHandling.Skip,
    AllowTrailingCommas = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(ProtocolSpec))]
[JsonSerializable(typeof(StateBlockSpec))]
[JsonSerializable(typeof(List<InputReportSpec>))]
[JsonSerializable(typeof(List<LiveFeatureReportSpec>))]
internal sealed partial class ModelJsonContext : JsonSerializerContext
{
}
