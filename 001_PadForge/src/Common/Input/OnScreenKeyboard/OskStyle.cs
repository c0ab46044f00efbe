namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>How the keyboard is laid out and steered. The Layout key cycles them in this order.</summary>
public enum OskStyle
{
    /// <summary>One board, steered by a focus.</summary>
    Grid,

    /// <summary>Two boards, one per stick, each typed by its own trigger.</summary>
    Split,

    /// <summary>Eight petals of characters picked with the stick and typed with the face buttons.</summary>
    Wheel,
}
