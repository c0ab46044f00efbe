namespace PadForge.Common.Input.Telemetry;

/// <summary>How a custom format's packets are laid out.</summary>
public enum CustomTelemetryKind
{
    Binary,
    Json,
}
