namespace PadForge.Models2D;

/// <summary>
/// How an <see cref="OverlayElement"/> takes part in the runtime model of a controller display.
/// </summary>
public enum OverlayElementType
{
    /// <summary>A digital button: its image is shown while the target is pressed.</summary>
    Button,

    /// <summary>An analog trigger's pressed layer, filled by how far the trigger is pulled.</summary>
    Trigger,

    /// <summary>The unpressed image of a trigger, drawn under its <see cref="Trigger"/> layer.</summary>
    TriggerBase,

    /// <summary>A stick's ring image, moved by the stick's deflection.</summary>
    StickRing,

    /// <summary>A stick's click layer, shown while the stick is pressed in.</summary>
    StickClick,

    /// <summary>A touch area with no image of its own.</summary>
    Touchpad,

    /// <summary>A fixed decoration drawn over the base image.</summary>
    Decal,
}
