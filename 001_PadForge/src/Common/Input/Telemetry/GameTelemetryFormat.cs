namespace PadForge.Common.Input.Telemetry;

/// <summary>The format the user pins the telemetry reader to; Auto probes every known one.</summary>
public enum GameTelemetryFormat
{
    Auto,
    Forza,
    F1,
    Codemasters,
    EaSportsWrc,
    OutGauge,
    ProjectCars2,
    TruckSimulator,
    /// <summary>Kunos shared memory only; no UDP.</summary>
    AssettoCorsa,
    /// <summary>The custom format the settings name.</summary>
    Custom,
}
