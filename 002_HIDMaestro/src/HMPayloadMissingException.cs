using System.Runtime.InteropServices;

namespace HIDMaestro;

/// <summary>
/// Thrown when a required payload is not available, carrying the payload and the architecture
/// it was looked up for.
/// </summary>
public sealed class HMPayloadMissingException : InvalidOperationException
{
    public HMPayload Payload { get; }
    public Architecture? Architecture { get; }

    /// <summary>
    /// Only the library raises this. It is an InvalidOperationException, so existing handlers for
    /// that type also catch it.
    /// </summary>
    internal HMPayloadMissingException(string message, HMPayload payload, Architecture? architecture)
        : base(message)
    {
        Payload = payload;
        // Null when the lookup named no architecture.
        Architecture = architecture;
    }
}
