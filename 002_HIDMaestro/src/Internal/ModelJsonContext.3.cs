using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

[JsonSourceGenerationOptions(
    UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
    AllowDuplicateProperties = false,
    ReadCommentHandling = JsonCommentHandling.Skip,
    AllowTrailingCommas = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(ProtocolSpec))]
[JsonSerializable(typeof(System.Collections.Generic.List<InputReportSpec>))]
[JsonSerializable(typeof(System.Collections.Generic.List<LiveFeatureReportSpec>))]
[JsonSerializable(typeof(StateBlockSpec))]
internal sealed partial class ModelJsonContext : JsonSerializerContext
{
}
