using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

// ── Program VM models ────────────────────────────────────────────────────────
// Deserialize from JSON via ModelJsonContext source generation.

/// <summary>JSON-deserializable memory write descriptor.</summary>
public sealed class MemoryWriteSpec
{
    [JsonPropertyName("memory")]  public string Memory  { get; set; } = "";
    /// <summary>
    /// The initializer only silences the nullable warning, so the spec must supply "address" or
    /// this stays null.
    /// </summary>
    [JsonPropertyName("address")] public ByteSourceSpec Address { get; set; } = null!;
    [JsonPropertyName("from")]    public string? From    { get; set; }
    [JsonPropertyName("nonzero")] public List<List<int>>? Nonzero { get; set; }
}

/// <summary>JSON-deserializable packed part descriptor.</summary>
public sealed class PackedPartSpec
{
    [JsonPropertyName("pieces")]  public List<PackedPieceSpec> Pieces    { get; set; } = new();
    [JsonPropertyName("frames")]  public List<int>? Frames    { get; set; }
    [JsonPropertyName("offset")]  public int? Offset    { get; set; }
    [JsonPropertyName("range")]   public List<int>? Range     { get; set; }
    [JsonPropertyName("scale")]   public ScaleSpec? Scale     { get; set; }
    [JsonPropertyName("round")]   public string? Round     { get; set; }
}

/// <summary>JSON-deserializable packed <c>pieces</c> row.</summary>
public sealed class PackedPieceSpec
{
    [JsonPropertyName("at")]    public int At { get; set; }
    [JsonPropertyName("count")] public int Count { get; set; }
}

// ── Register inspection ──────────────────────────────────────────────────────

/// <summary>
/// Parsed view of a HID register definition dict.
/// Uses Vals[] (xarray) as authoritative type discriminator — Type field is unreliable.
/// </summary>
public sealed class RegisterView
{
    public string Address { get; init; } = "";
    public string Type { get; init; } = ""; // raw Type string from dict (unreliable)
    public int? Value { get; init; }
    public int? Value2 { get; init; }
    public List<int>? Vals { get; init; } // xarray values -- authoritative
    public bool IsTimer { get; init; }
    /// <summary>
    /// An empty Vals list counts as not an xarray, the same as a null one.
    /// </summary>
    public bool IsXarray => Vals is { Count: > 0 };
    public bool Is16Bit => Value2.HasValue;
    /// <summary>
    /// Each xarray entry adds 8 bits, so three values give 24. Anything that is not an xarray
    /// reports 8.
    /// </summary>
    public int BitDepth => IsXarray ? Vals!.Count * 8 : 8;

    /// <summary>True if this is a non-counter register with a static scalar value (no oscillation/wave).</summary>
    public bool IsStaticScalar =>
        Value.HasValue && !Value2.HasValue && !IsXarray && !IsTimer;
}

/// <summary>Result of value resolution -- resolved concrete value or reason why not.</summary>
public abstract record ValueResolution;
/// <summary>
/// A concrete integer was found.
/// </summary>
public record ResolvedValue(int Value) : ValueResolution;
/// <summary>
/// The value lives in another named source and property and was not resolved here.
/// </summary>
public record FromSource(string Reference, string PropertyName) : ValueResolution;
/// <summary>
/// No value could be determined, and Reason says why.
/// </summary>
public record OpaqueValue(string Reason) : ValueResolution;

/// <summary>CType multiplier/divisor for axis scaling.</summary>
public record CTypeMultiplier(double Multiplier, double Divisor);

/// <summary>Result of a memory table listing.</summary>
public sealed class MemoryListResult
{
    public string Table { get; init; } = "";
    public int Total { get; init; }
    public int Offset { get; init; }
    public int Limit { get; init; }
    public bool Truncated { get; init; }
    public List<MemoryBinding> Bindings { get; init; } = new();
}

/// <summary>A single data binding in a memory table.</summary>
public sealed class MemoryBinding
{
    public int Offset { get; init; }
    public string Designator { get; init; } = "";
    public int Size { get; init; }
    public int Signed { get; init; }
    public string Value { get; init; } = "";
    public int? Number { get; init; }
    public int? Minimum { get; init; }
    public int? Maximum { get; init; }
    public int? Scale { get; init; }
    public string? LvuUsage { get; init; }
    public int? LvuUsageMin { get; init; }
    public int? LvuUsageMax { get; init; }
    public int? LvuLogMin { get; init; }
    public int? LvuLogMax { get; init; }
    public int? LvuPhyMin { get; init; }
    public int? LvuPhyMax { get; init; }
    /// <summary>
    /// The usage check is a case-insensitive substring match. The two global button-index
    /// designators count as buttons even with no usage.
    /// </summary>
    public bool IsButton => LvuUsage?.Contains("BUTTON", StringComparison.OrdinalIgnoreCase) == true
                            || Designator == "GlobalMinButtonIndex"
                            || Designator == "GlobalMaxButtonIndex";
    /// <summary>
    /// A binding with no LvuUsage is neither an axis nor a button.
    /// </summary>
    public bool IsAxis => !IsButton && LvuUsage is not null;
}
