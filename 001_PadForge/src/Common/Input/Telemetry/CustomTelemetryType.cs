namespace PadForge.Common.Input.Telemetry;

/// <summary>The binary type of a custom format's field.</summary>
public enum CustomTelemetryType
{
    U8,
    S8,
    U16,
    S16,
    U32,
    S32,
    F32,
    F64,
}
