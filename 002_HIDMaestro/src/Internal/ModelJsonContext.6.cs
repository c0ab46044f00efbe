using HIDMaestro.Internal;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

/// <summary>
/// Source-generated JSON serialization context for HIDMaestro model types.
/// Eliminates runtime reflection-based serialization for Native AOT compatibility.
/// </summary>
[JsonSourceGenerationOptions(
    ReadCommentHandling = JsonCommentHandling.Skip,
    AllowTrailingCommas = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
    AllowDuplicateProperties = false)]
[JsonSerializable(typeof(ProtocolSpec))]
[JsonSerializable(typeof(List<InputReportSpec>))]
[JsonSerializable(typeof(List<LiveFeatureReportSpec>))]
[JsonSerializable(typeof(StateBlockSpec))]
internal sealed partial class ModelJsonContext : JsonSerializerContext;
