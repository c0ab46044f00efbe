namespace PadForge.Common.Input.Telemetry;

/// <summary>
/// What one packet turned out to be. <see cref="Claimed"/> means the packet
/// was recognised as the format's own but carries no car state, so the auto
/// probe stops at it without producing a frame.
/// </summary>
internal enum TelemetryDecode
{
    No,
    Frame,
    Claimed,
}

/// <summary>
/// One source's decoder plus its hold and peak-RPM state. Packets are
/// decoded into a scratch frame and an accepted one is copied into
/// <see cref="Frame"/>, which is the same object every time, so a read does
/// not allocate.
/// </summary>
internal sealed class TelemetryReader
{
    /// <summary>Frames a different source must send before AUTO switches to it while the held one is still live.</summary>
    public const int ChallengerFrames = 3;

    /// <summary>Silence longer than this lets a lower-precedence source through again, so a game that never closed its port cannot pin the others out.</summary>
    public const long HoldReleaseMs = 1000;

    private readonly TelemetryDecoders.F1State _f1 = new();
    private readonly TelemetryDecoders.ProjectCars2State _projectCars2 = new();
    private readonly TelemetryFrame _scratch = new();
    private TelemetrySource _held;
    private string _heldName = string.Empty;
    private TelemetrySource _challenger;
    private string _challengerName = string.Empty;
    private int _challengerFrames;
    private TelemetrySource _peakSource;
    private float _peakRpm;

    /// <summary>
    /// A null detectable list becomes empty and a negative count becomes zero. Both frames are
    /// reset here so their Variables arrays are sized before the first read.
    /// </summary>
    public TelemetryReader(GameTelemetryFormat format, CompiledTelemetryFormat? pinned, CompiledTelemetryFormat[] detectable, int variableCount)
    {
        Format = format;
        Pinned = pinned;
        Detectable = detectable ?? Array.Empty<CompiledTelemetryFormat>();
        VariableCount = Math.Max(0, variableCount);
        Frame.Reset(VariableCount);
        _scratch.Reset(VariableCount);
    }

    /// <summary>The format the user pinned, or <see cref="GameTelemetryFormat.Auto"/>.</summary>
    public GameTelemetryFormat Format { get; }

    /// <summary>
    /// The pinned custom format, compiled; null when there is none.
    /// </summary>
    public CompiledTelemetryFormat? Pinned { get; }

    /// <summary>
    /// Custom formats AUTO tries first, in order.
    /// </summary>
    public CompiledTelemetryFormat[] Detectable { get; }

    /// <summary>How many custom variables every frame has a slot for.</summary>
    public int VariableCount { get; }

    /// <summary>The last accepted frame; reads hand this same object back.</summary>
    public TelemetryFrame Frame { get; } = new();

    /// <summary>The time of the last accepted frame, for dropping stalled feeds.</summary>
    public long LastFrameMs { get; private set; }

    /// <summary>
    /// Whether arriving UDP packets are this reader's input. An AssettoCorsa
    /// pin is driven by <see cref="ReadKunos"/> over shared memory instead.
    /// </summary>
    public bool ReadsUdp => FormatReadsUdp(Format);

    /// <summary>Pure form of <see cref="ReadsUdp"/>.</summary>
    internal static bool FormatReadsUdp(GameTelemetryFormat format)
        => format != GameTelemetryFormat.AssettoCorsa;

    /// <summary>
    /// Whether <see cref="ReadKunos"/>'s shared memory is this reader's
    /// input.
    /// </summary>
    public bool ReadsSharedMemory => Format is GameTelemetryFormat.Auto or GameTelemetryFormat.AssettoCorsa;

    /// <summary>
    /// Decode one packet; true when it produced an accepted frame. Otherwise
    /// <see cref="Frame"/> keeps the last good one.
    /// </summary>
    public bool Read(ReadOnlySpan<byte> packet, long nowMs)
    {
        // A shared-memory-only pin ignores UDP. An empty packet is dropped before decoding, and
        // Frame keeps its last value.
        if (!ReadsUdp || packet.IsEmpty)
            return false;

        // Reset first so a value the decoder leaves unset cannot carry over from the previous
        // packet.
        _scratch.Reset(VariableCount);
        if (Decode(packet, _scratch) != TelemetryDecode.Frame)
            return false;

        return Accept(nowMs);
    }

    /// <summary>
    /// One poll of the three Kunos maps; true when it produced an accepted
    /// frame.
    /// </summary>
    public bool ReadKunos(ReadOnlySpan<byte> physics, ReadOnlySpan<byte> statics, ReadOnlySpan<byte> graphics, long nowMs)
    {
        if (!ReadsSharedMemory)
            return false;

        _scratch.Reset(VariableCount);
        if (!TelemetryDecoders.TryKunos(physics, statics, graphics, _scratch))
            return false;

        return Accept(nowMs);
    }

    private TelemetryDecode Decode(ReadOnlySpan<byte> p, TelemetryFrame f)
    {
        switch (Format)
        {
            case GameTelemetryFormat.Forza:
                return Bool(TelemetryDecoders.TryForza(p, f));
            case GameTelemetryFormat.F1:
                return TelemetryDecoders.TryF1(p, _f1, f);
            case GameTelemetryFormat.Codemasters:
                return Bool(TelemetryDecoders.TryCodemasters(p, f));
            case GameTelemetryFormat.EaSportsWrc:
                return Bool(TelemetryDecoders.TryEaSportsWrc(p, f));
            case GameTelemetryFormat.OutGauge:
                return Bool(TelemetryDecoders.TryOutGauge(p, f));
            case GameTelemetryFormat.ProjectCars2:
                return TelemetryDecoders.TryProjectCars2(p, _projectCars2, f);
            case GameTelemetryFormat.TruckSimulator:
                return Bool(TelemetryDecoders.TryTruckSimulator(p, f));
            case GameTelemetryFormat.Custom:
                // A pinned custom format reads strictly; with no compiled format, every packet is
                // rejected.
                return Bool(Pinned is { } c && c.TryRead(p, f, pinned: true));
            case GameTelemetryFormat.Auto:
                return DecodeAuto(p, f);
            default:
                return TelemetryDecode.No;
        }
    }

    private TelemetryDecode DecodeAuto(ReadOnlySpan<byte> p, TelemetryFrame f)
    {

        // Custom formats first, in order, read non-strictly; a miss clears
        // whatever it wrote before the next one is tried.
        foreach (var compiled in Detectable)
        {
            if (compiled.TryRead(p, f, pinned: false))
                return TelemetryDecode.Frame;
            f.Reset(VariableCount);
        }

        TelemetryDecode other;
        // A packet that looks like JSON goes only to the truck decoder and never reaches the
        // binary ones, whatever that decoder answers.
        if (TelemetryDecoders.StartsWithObject(p))
            return Bool(TelemetryDecoders.TryTruckSimulator(p, f));

        // F1 is identified by its packet format at offset 0 and its size
        // table.
        other = TelemetryDecoders.TryF1(p, _f1, f);
        // Claimed ends the probe too, so an F1 packet without car state is not misread by a later
        // decoder.
        if (other != TelemetryDecode.No)
            return other;

        // Project CARS 2 / AMS2: packet type at offset 10 and a size table.
        other = TelemetryDecoders.TryProjectCars2(p, _projectCars2, f);
        if (other != TelemetryDecode.No)
            return other;

        // The built-in binary decoders write the frame only after their length checks pass. A miss
        // leaves nothing behind, so no reset is needed between them.
        if (TelemetryDecoders.TryOutGauge(p, f))
            return TelemetryDecode.Frame;

        if (TelemetryDecoders.TryEaSportsWrc(p, f))
            return TelemetryDecode.Frame;

        // Codemasters: its headerless packet has no magic to check, so
        // only the known packet sizes are trusted with it.
        if (TelemetryDecoders.TryCodemasters(p, f))
            return TelemetryDecode.Frame;

        // Forza last: it is recognised by packet length alone.
        return Bool(TelemetryDecoders.TryForza(p, f));
    }

    private static TelemetryDecode Bool(bool frame) => frame ? TelemetryDecode.Frame : TelemetryDecode.No;

    /// <summary>
    /// A refused challenger leaves Frame and LastFrameMs untouched. Pinned formats skip the hold
    /// and accept every decoded frame.
    /// </summary>
    private bool Accept(long nowMs)
    {
        var scratch = _scratch;

        // AUTO keeps one sender rather than flickering between two in mid-race.
        if (Format == GameTelemetryFormat.Auto
            && _held != TelemetrySource.None
            && !SameSender(scratch.Source, scratch.CustomName, _held, _heldName)
            && nowMs - LastFrameMs < HoldReleaseMs)
        {
            // Counts frames from one challenger, and a different one restarts the count at 1. For
            // example, with Forza held and its last frame 200 ms ago, F1 is refused until its
            // third frame. A Forza frame in between clears the count, and after 1000 ms of no
            // accepted frame any source is taken at once.
            if (SameSender(scratch.Source, scratch.CustomName, _challenger, _challengerName))
                _challengerFrames++;
            else
            {
                _challenger = scratch.Source;
                _challengerName = scratch.CustomName;
                _challengerFrames = 1;
            }
            if (_challengerFrames < ChallengerFrames)
                return false;
        }
        // Reached only by an accepted frame, so any pending challenger is forgotten and the sender
        // of this frame becomes the held one.
        _challenger = TelemetrySource.None;
        _challengerName = string.Empty;
        _challengerFrames = 0;

        _held = scratch.Source;
        _heldName = scratch.CustomName;

        // The peak RPM belongs to one source; reset it when the source
        // changes so the next car does not inherit it.
        if (_peakSource != scratch.Source)
        {
            _peakSource = scratch.Source;
            _peakRpm = 0f;
        }
        // Clamp runs before the peak is taken, so a NaN or negative RPM never enters it.
        scratch.Clamp();
        if (scratch.Rpm > _peakRpm)
            _peakRpm = scratch.Rpm;

        // A stream with no maximum of its own fills against the highest RPM
        // this reader has seen from that source.
        if (scratch.MaxRpm <= 0f)
        {
            // For example, a source with no maximum that shows 6000 and then 5000 RPM reports
            // MaxRpm 6000 on both frames.
            scratch.MaxRpm = _peakRpm;
            scratch.MaxRpmLearned = true;
        }
        scratch.CopyTo(Frame);

        // Only accepted frames move this, so the hold is released 1000 ms after the held source's
        // last accepted frame, even while refused challengers keep sending.
        LastFrameMs = nowMs;
        return true;
    }

    // Custom senders share one source value and are told apart by their
    // tag; every other source is one sender.
    private static bool SameSender(TelemetrySource a, string aName, TelemetrySource b, string bName)
        => a == b && (a != TelemetrySource.Custom
            || string.Equals(aName, bName, StringComparison.Ordinal));
}
