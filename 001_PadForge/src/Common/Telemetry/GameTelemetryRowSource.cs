using System;
using PadForge.Common.Input.Telemetry;

namespace PadForge.Common.Telemetry;

/// <summary>
/// Exposes the engine RPM reported by the game telemetry runtime as a telemetry source.
/// </summary>
internal sealed class GameTelemetryRowSource : ITelemetrySource
{
    /// <summary>Headroom applied over the current RPM when the maximum is learned.</summary>
    internal const float LearnedHeadroom = 1.05f;

    private readonly bool _learnedMax;

    /// <param name="learnedMax">
    /// Whether this source reports engines with a learned maximum; the maximum is then raised
    /// to at least the RPM times <see cref="LearnedHeadroom"/>.
    /// </param>
    public GameTelemetryRowSource(bool learnedMax) => _learnedMax = learnedMax;

    public string Name => "Game Telemetry";
    public void Start() { }
    public void Stop() { }
    public void Dispose() { }

    public bool TryGetSnapshot(out GameTelemetrySnapshot snap)
    {
        // Callers get a default snapshot whenever this returns false.
        snap = default;
        // No snapshot when the runtime has no engine data or its maximum is of the other kind.
        if (!GameTelemetryRuntime.TryGetEngine(Environment.TickCount64, out var rpm, out var maxRpm, out var learned)
            || learned != _learnedMax)
        {
            return false;
        }

        if (learned)
        {
            // A learned maximum can trail the live RPM. For example, 7000 RPM against a learned
            // 6500 raises the maximum to 7350, a fraction of about 0.95.
            maxRpm = Math.Max(maxRpm, rpm * LearnedHeadroom);
        }

        // This source has no idle reading, so IdleRpm is always 0.
        snap = new GameTelemetrySnapshot { Rpm = rpm, MaxRpm = maxRpm, IdleRpm = 0f, Source = Name };
        return true;
    }
}
