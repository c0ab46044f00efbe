namespace HIDMaestro;

/// <summary>
/// An RPM indicator LED bank. It carries a single count parameter: the number
/// of LEDs in the bank.
/// </summary>
public sealed record HMRevIndicator
{
	/// <summary>
	/// No range is enforced here; zero or negative counts pass through unchanged.
	/// </summary>
	public int LedCount { get; init; }
}
