using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>A live lighting session on one device.</summary>
internal abstract class HidLightingSession
{
    /// <summary>
    /// Abstract, so every session has to state it.
    /// </summary>
    public abstract bool Feature { get; }

    /// <summary>The LED table this session reports. Null by default.</summary>
    public virtual LightMap Map => null;

    /// <summary>
    /// The default KeepAlive calls this, so a session that does not override KeepAlive is kept
    /// alive by repainting.
    /// </summary>
    public abstract HidLightingPaint Paint(IHidReportChannel io, Action<int> wait,
        IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors);

    /// <summary>Returns the device to its own lighting.</summary>
    public abstract bool HandBack(IHidReportChannel io, Action<int> wait);

    /// <summary>Frames to replay if the process ends while holding the device.</summary>
    public abstract byte[][] CrashFrames { get; }

    /// <summary>Path the crash frames are written to. Null by default.</summary>
    public virtual string CrashPath => null;

    /// <summary>Declares strip lengths before painting. True by default.</summary>
    public virtual bool SizeStrips(IHidReportChannel io, Action<int> wait, IReadOnlyList<int> counts) => true;

    /// <summary>Name the device reported. Null by default.</summary>
    public virtual string DeviceName { get; }

    /// <summary>
    /// Only the session or a derived class sets it; 0 until then.
    /// </summary>
    public int LaterMs { get; protected set; }

    /// <summary>
    /// Null unless a derived session overrides it.
    /// </summary>
    public virtual int? HoldMs => null;

    public virtual int? RepaintMs => null;

    /// <summary>Re-checks the device. True by default.</summary>
    public virtual bool Recheck(IHidReportChannel io, Action<int> wait) => true;

    /// <summary>
    /// False unless a derived session overrides it. Internal, so only this assembly reads it.
    /// </summary>
    internal virtual bool RepaintDue => false;

    /// <summary>Keeps the session alive. By default repaints and reports whether the paint did not fail.</summary>
    public virtual bool KeepAlive(IHidReportChannel io, Action<int> wait,
        IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        => Paint(io, wait, lights, colors) != HidLightingPaint.Failed;
}
