/*
 * JSON-bound shapes for a model's xusbAnswers section. XusbAnswers.CompileModel does all checking,
 * so any property here may arrive null or zero.
 */
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

/// <summary>
/// The XUSB answer set as the family model JSON carries it.
/// </summary>
internal sealed class XusbModelSpec
{
    [JsonPropertyName("defaults")] public XInputSpec? Defaults { get; set; }
    [JsonPropertyName("answers")] public List<XusbAnswerSpec>? Answers { get; set; }
}

internal sealed class XusbAnswerSpec
{
    [JsonPropertyName("name")] public string? Name { get; set; }
    [JsonPropertyName("ioctl")] public string? Ioctl { get; set; }
    /// <summary>
    /// When absent, minOutput reads as 0.
    /// </summary>
    [JsonPropertyName("minOutput")] public int MinOutput { get; set; }
    [JsonPropertyName("mode")] public string? Mode { get; set; }
    [JsonPropertyName("bytes")] public string? Bytes { get; set; }
    /// <summary>
    /// Null means the answer is as long as its given bytes.
    /// </summary>
    [JsonPropertyName("size")] public int? Size { get; set; }
    [JsonPropertyName("fields")] public List<XusbFieldSpec>? Fields { get; set; }
}

internal sealed class XusbFieldSpec
{
    /// <summary>
    /// When absent, the offset reads as 0.
    /// </summary>
    [JsonPropertyName("at")] public int At { get; set; }
    [JsonPropertyName("value")] public string? Value { get; set; }
}
