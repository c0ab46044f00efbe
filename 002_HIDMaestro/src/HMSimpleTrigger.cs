namespace HIDMaestro;

/// <summary>A convenience description of a trigger: one axis with its role and an optional label.</summary>
public sealed record HMSimpleTrigger
{
    public HMAxis     Axis  { get; init; }
    public HMAxisRole Role  { get; init; }
    /// <summary>
    /// Null means no label; nothing here supplies a default.
    /// </summary>
    public string?    Label { get; init; }
}
