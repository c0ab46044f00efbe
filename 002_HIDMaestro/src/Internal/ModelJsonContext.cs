using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

// ModelJsonContext — source-generation context for the protocol model records
// (ProtocolSpec, StateBlockSpec and the input / live feature report lists).
// Spec files may contain comments and trailing commas. Members the model does not
// know are rejected, duplicate properties are not allowed, and null values are
// omitted when writing.
[JsonSourceGenerationOptions(
    UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
    AllowDuplicateProperties = false,
    ReadCommentHandling = JsonCommentHandling.Skip,
    AllowTrailingCommas = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(ProtocolSpec))]
[JsonSerializable(typeof(List<InputReportSpec>))]
[JsonSerializable(typeof(List<LiveFeatureReportSpec>))]
[JsonSerializable(typeof(StateBlockSpec))]
internal sealed partial class ModelJsonContext : JsonSerializerContext { }
