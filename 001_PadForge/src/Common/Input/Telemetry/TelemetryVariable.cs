namespace PadForge.Common.Input.Telemetry;

/// <summary>
/// A game-specific value from a custom format, with the binding range the
/// decoder's scale produced and the frame slot it fills.
/// </summary>
internal sealed record TelemetryVariable(string Name, double Min, double Max, int Slot);
