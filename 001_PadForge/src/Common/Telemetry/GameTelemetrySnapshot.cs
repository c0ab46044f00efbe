/*
 * Holds one engine reading and gives its RPM as a fraction of the maximum, kept between 0 and 1.
 */
namespace PadForge.Common.Telemetry;

/// <summary>Engine readings from a game telemetry source.</summary>
internal struct GameTelemetrySnapshot
{
    public float Rpm;
    public float MaxRpm;
    public float IdleRpm;
    public string? Source;

    public float RpmFraction
    {
        get
        {
            // A maximum of 1 or less, or no RPM, gives 0; 3000 of 6000 gives 0.5.
            if (MaxRpm <= 1f || Rpm <= 0f)
            {
                return 0f;
            }

            var f = Rpm / MaxRpm;
            return f < 0f ? 0f : f > 1f ? 1f : f;
        }
    }
}
