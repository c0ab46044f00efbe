namespace PadForge.Common.Input.Telemetry;

/// <summary>Whether the telemetry row holds its UDP port.</summary>
public enum TelemetryListenState
{
    /// <summary>Not bound yet, or reading shared memory only.</summary>
    Idle,
    Listening,
    /// <summary>The bind failed; the row retries later.</summary>
    PortInUse,
}
