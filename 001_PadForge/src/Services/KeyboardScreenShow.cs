namespace PadForge.Services;

/// <summary>
/// A <see cref="FrameShow{TFrame}"/> whose frames are pre-rendered picture bytes.
/// </summary>
internal sealed class KeyboardScreenShow : FrameShow<byte[]>
{
    /// <summary>
    /// Adds nothing of its own; frame timing and looping follow the base class.
    /// </summary>
    public KeyboardScreenShow(System.Collections.Generic.List<byte[]> frames, int frameMs, int repeat, long now)
        : base(frames, frameMs, repeat, now)
    {
    }
}
