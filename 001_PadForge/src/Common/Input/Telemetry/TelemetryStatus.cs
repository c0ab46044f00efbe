namespace PadForge.Common.Input.Telemetry;

/// <summary>
/// An immutable point-in-time reading of the telemetry receiver.
/// </summary>
/// <param name="State">Whether packets are arriving.</param>
/// <param name="Port">The UDP port carrying them.</param>
/// <param name="Source">The producer the runtime is tracking.</param>
/// <param name="F1Year">F1 year lock; 0 is no lock.</param>
/// <param name="CustomName">Custom format name; empty when unset.</param>
/// <param name="Peer">The peer that last sent a packet, e.g. <c>192.168.0.4:5551</c>; empty when none has.</param>
/// <param name="ForwardPort">The local UDP port incoming packets are forwarded to; 0 is disabled.</param>
internal readonly record struct TelemetryStatus(
    TelemetryListenState State,
    int Port,
    TelemetrySource Source,
    int F1Year,
    string CustomName,
    string Peer,
    int ForwardPort);
