namespace PadForge.Services;

/// <summary>
/// A show of frames played in order, each held for a fixed span (at least 100 ms),
/// either run a set number of loops and then over, or looped forever.
/// Reads the clock only for the current frame; owning the timer is the embedder's job.
/// </summary>
/// <typeparam name="TFrame">the frame payload, whatever the embedder draws with</typeparam>
internal class FrameShow<TFrame> where TFrame : class
{
    /// <summary>The frames, in order.</summary>
    private readonly System.Collections.Generic.List<TFrame> _frames;
    /// <summary>How long each frame is held, in milliseconds.</summary>
    private readonly int _frameMs;
    /// <summary>The whole run, in frames: all the frames, times the loop count.</summary>
    private readonly int _total;
    /// <summary>When it started, in the caller's clock.</summary>
    private readonly long _start;

    /// <summary>When true, <see cref="Frame"/> keeps looping forever; when false, it goes to null after the loops.</summary>
    public bool Held { get; }

    /// <summary>True when a held show has exactly one frame.</summary>
    public bool IsStill => Held && _frames.Count == 1;

    /// <summary>
    /// Builds a show that starts now.
    /// </summary>
    /// <param name="frames">the frames, in order</param>
    /// <param name="frameMs">how long each frame is held</param>
    /// <param name="repeat">how many times the loop runs; any number that is not positive means forever</param>
    /// <param name="now">when it starts, in the caller's clock</param>
    public FrameShow(System.Collections.Generic.List<TFrame> frames, int frameMs, int repeat, long now)
    {
        _frames = frames ?? throw new System.ArgumentNullException(nameof(frames));
        // An empty list is refused here because Frame takes the step modulo the frame count, which
        // would divide by zero.
        if (frames.Count == 0)
            throw new System.ArgumentException("A show needs a picture.", nameof(frames));

        // The hold is floored at 100 ms, so a zero or negative span can never divide by zero in
        // Frame.
        _frameMs = System.Math.Max(100, frameMs);
        Held = repeat <= 0;
        // A repeat of zero or less still counts as one loop here, but Held makes the total moot.
        // Example: 4 frames with repeat 3 gives 12 steps.
        _total = frames.Count * System.Math.Max(1, repeat);
        _start = now;
    }

    /// <summary>
    /// The frame up at a tick, or null if the show is over and is not held.
    /// </summary>
    /// <param name="now">the current tick, in the same clock as the constructor's</param>
    /// <returns>the frame, or null once it is over un-held</returns>
    public TFrame? Frame(long now)
    {
        // A tick before the start clamps to step zero, so it shows the first frame rather than a
        // negative index.
        long elapsed = System.Math.Max(0L, now - _start);
        long step = elapsed / _frameMs;

        // Held shows wrap forever. Example: with 4 frames, step 9 shows frame 1.
        if (Held || step < _total)
            return _frames[(int)(step % _frames.Count)];

        return null;  // over and not held
    }
}
