namespace PadForge.Common.Input.Telemetry;

/// <summary>The frame value a custom format's field fills.</summary>
public enum CustomTelemetryTarget
{
    /// <summary>A named game-specific value with an axis of its own.</summary>
    Variable,
    Speed,
    Rpm,
    MaxRpm,
    Gear,
    Throttle,
    Brake,
    Clutch,
    Handbrake,
    Steering,
    Driving,
}
