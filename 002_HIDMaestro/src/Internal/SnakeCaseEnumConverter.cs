using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

/// <summary>JsonStringEnumConverter with snake_case naming (e.g. XboxOneS -> xbox_one_s).</summary>
sealed class SnakeCaseEnumConverter<TEnum> : JsonStringEnumConverter<TEnum>
    where TEnum : struct, Enum
{
    /// <summary>
    /// The naming policy sets both the names written and the names read back.
    /// </summary>
    public SnakeCaseEnumConverter() : base(JsonNamingPolicy.SnakeCaseLower) { }
}
