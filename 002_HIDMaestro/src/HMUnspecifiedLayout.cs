namespace HIDMaestro;

/// <summary>A layout whose elements are not described.</summary>
public sealed record HMUnspecifiedLayout : HMLayout
{
    /// <summary>
    /// The kind is fixed; Note is optional text and may stay null.
    /// </summary>
    public override HMLayoutKind Kind => HMLayoutKind.Unspecified;

    public string? Note { get; init; }
}
