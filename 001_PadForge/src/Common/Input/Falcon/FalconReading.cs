namespace PadForge.Common.Input.Falcon;

/// <summary>
/// One decoded Falcon reading: the two stick axes, the in/out throttle axis,
/// plus the raw button mask.
/// </summary>
internal sealed record FalconReading(double StickX, double StickY, double InOut, uint Buttons)
{
    /// <summary>The all-zero reading with nothing pressed.</summary>
    public static readonly FalconReading Rest = new(0, 0, 0, 0);
}
