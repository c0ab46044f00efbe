namespace HIDMaestro;

/// <summary>
/// One PID block-load report: the effect block index, the load status and the RAM pool
/// space left.
/// </summary>
public readonly struct HMPidBlockLoad
{
    /// <summary>The effect block the report refers to.</summary>
    public byte EffectBlockIndex { get; }

    /// <summary>The load status.</summary>
    public PidLoadStatus LoadStatus { get; }

    /// <summary>The RAM pool space left, in bytes.</summary>
    public ushort RAMPoolAvailable { get; }

    /// <summary>
    /// Only the library builds these, from the raw fields of a block-load report.
    /// </summary>
    internal HMPidBlockLoad(byte ebi, byte status, ushort ram)
    {
        EffectBlockIndex = ebi;
        // The raw byte is cast as is, so a status that no PidLoadStatus member names keeps its
        // number.
        LoadStatus = (PidLoadStatus)status;
        RAMPoolAvailable = ram;
    }
}
