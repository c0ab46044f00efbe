namespace HIDMaestro;

/// <summary>A convenience description of a stick: two axes with their roles and an optional label.</summary>
public sealed record HMSimpleStick
{
    /// <summary>
    /// As a record, two sticks with equal axes, roles and label compare equal.
    /// </summary>
    public HMAxis      XAxis { get; init; }
    public HMAxis      YAxis { get; init; }
    public HMAxisRole  RoleX { get; init; }
    public HMAxisRole  RoleY { get; init; }
    public string?     Label { get; init; }
}
