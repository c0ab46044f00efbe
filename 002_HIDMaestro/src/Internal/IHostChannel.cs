namespace HIDMaestro.Internal;

/// <summary>
/// Where a <see cref="ProtocolHost"/> writes what the device sends to the host. A write is queued
/// and returns at once; its ticket tells later whether the host has taken it.
/// </summary>
internal interface IHostChannel
{
    /// <summary>
    /// Whether <see cref="Delivered"/> ever reports a write as taken. A channel that never
    /// acknowledges leaves no write pending, so no send waits on it.
    /// </summary>
    bool AcknowledgesDelivery { get; }

    /// <summary>
    /// Queues one delivery: the first <paramref name="featureLength"/> bytes of the live feature and
    /// the first <paramref name="reportLength"/> bytes of an input report (a length of zero leaves that
    /// part out). Returns the delivery's ticket.
    /// </summary>
    uint Write(byte[] feature, int featureLength, byte[] report, int reportLength);

    /// <summary>Whether the host has taken the delivery with the ticket given, waiting at most the time given (0 only polls).</summary>
    bool Delivered(uint ticket, int waitMs);
}
