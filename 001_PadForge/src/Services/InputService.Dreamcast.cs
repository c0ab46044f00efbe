namespace PadForge.Services;

public sealed partial class InputService
{
    /// <summary>The Bliss-Box ports' Dreamcast screen data (mode, pictures, slideshow, native arrows).</summary>
    public DreamcastScreenStore DreamcastScreen { get; } = new();
}
