namespace PadForge.Common.Input.Telemetry;

/// <summary>The producer a telemetry frame came from, as the decoders recognise it.</summary>
public enum TelemetrySource
{
    None,
    ForzaSled,
    ForzaMotorsport7,
    ForzaMotorsport,
    ForzaHorizon,
    F1,
    Codemasters,
    EaSportsWrc,
    OutGauge,
    ProjectCars2,
    TruckSimulator,
    BeamNg,
    Kunos,
    KunosCompetizione,
    /// <summary>A user-defined format; the frame's CustomName tells which.</summary>
    Custom,
}
