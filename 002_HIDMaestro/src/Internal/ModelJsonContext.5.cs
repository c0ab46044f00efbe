using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal
{
    [JsonSourceGenerationOptions(
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
        AllowDuplicateProperties = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonSerializable(typeof(ProtocolSpec))]
    [JsonSerializable(typeof(StateBlockSpec))]
    [JsonSerializable(typeof(List<InputReportSpec>))]
    [JsonSerializable(typeof(List<LiveFeatureReportSpec>))]
    internal sealed partial class ModelJsonContext : JsonSerializerContext
    {
    }
}
