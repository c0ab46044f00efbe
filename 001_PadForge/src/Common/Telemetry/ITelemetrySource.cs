namespace PadForge.Common.Telemetry;

/// <summary>A source of engine readings that the lights and effects can follow.</summary>
internal interface ITelemetrySource : IDisposable
{
    string Name { get; }
    void Start();
    void Stop();

    /// <summary>The latest readings; false when the source has none fresh.</summary>
    bool TryGetSnapshot(out GameTelemetrySnapshot snap);
}
