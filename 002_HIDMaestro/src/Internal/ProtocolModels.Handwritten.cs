// A first-commit declaration of ProtocolModels.cs that repeats a type the library builds in another
// shape, kept unchanged out of the build (HIDMaestro.csproj): ProgramOpSpec (built in the shape the
// checked-in generator output reads, ProgramOpSpec.cs).
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

/// <summary>JSON-deserializable program op.</summary>
public sealed class ProgramOpSpec
{
    /// <summary>
    /// An omitted "op" key leaves this as an empty string rather than null.
    /// </summary>
    [JsonPropertyName("op")]    public string Op     { get; set; } = "";
    [JsonPropertyName("addr")]  public string? Addr  { get; set; }
    [JsonPropertyName("val")]   public int?    Val   { get; set; }
    [JsonPropertyName("data")]  public List<int>? Data { get; set; }
}
