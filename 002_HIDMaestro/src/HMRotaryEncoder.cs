namespace HIDMaestro;

/// <summary>
/// A rotary encoder input, reported on an axis. When <see cref="Positions"/>
/// is set, the encoder has that many discrete positions; when null, movement
/// is continuous.
/// </summary>
public sealed record HMRotaryEncoder
{
	public HMAxis Axis { get; init; }
	public HMAxisRole Role { get; init; }
	/// <summary>
	/// Zero or negative values are not rejected here and differ from null.
	/// </summary>
	public int? Positions { get; init; }
}
