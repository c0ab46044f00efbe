namespace HIDMaestro;

/// <summary>
/// One host output delivery, tagged by <see cref="Source"/>, with its report id, data and
/// sequence number.
/// </summary>
public readonly struct HMOutputPacket
{
    public readonly HMOutputSource Source;
    public readonly byte ReportId;
    public readonly ReadOnlyMemory<byte> Data;
    public readonly uint SeqNo;

    /// <summary>
    /// Data keeps the caller's memory as given, with no copy, so that buffer must not be reused
    /// while the packet is in use.
    /// </summary>
    public HMOutputPacket(HMOutputSource source, byte reportId, ReadOnlyMemory<byte> data, uint seqNo)
    {
        Source = source;
        ReportId = reportId;
        Data = data;
        SeqNo = seqNo;
    }
}
