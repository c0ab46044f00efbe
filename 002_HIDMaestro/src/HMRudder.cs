namespace HIDMaestro;

/// <summary>
/// A dedicated rudder axis. <see cref="Kind"/> names what the physical
/// hardware is.
/// </summary>
public sealed record HMRudder
{
	public HMAxis Axis { get; init; }
	/// <summary>
	/// Read and written in snake case by the shared enum converter.
	/// </summary>
	public HMRudderKind Kind { get; init; }
}
