using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using HIDMaestro.Internal.Models;

namespace HIDMaestro.Internal;

// Strict: a missing key is defaulted, never rejected. Unknown,
// wrong-case and duplicate keys are rejected at parse.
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
internal sealed partial class ModelJsonContext : JsonSerializerContext { }
