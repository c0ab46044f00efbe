namespace PadForge.Common.Input.Telemetry;

/// <summary>A telemetry reading that macros and outputs can follow.</summary>
public enum TelemetryChannel
{
    None,
    /// <summary>The same as <see cref="None"/>: no channel chosen.</summary>
    Unset = None,
    SpeedKmh,
    SpeedMph,
    Rpm,
    MaxRpm,
    RpmPercent,
    Gear,
    ThrottlePercent,
    BrakePercent,
    ClutchPercent,
    HandbrakePercent,
    SteeringPercent,
    Driving,
    /// <summary>A custom format's named variable.</summary>
    Variable,
}
