namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>A pad input as the keyboard's hints draw it: face buttons by their position, so each
/// family's own glyph can stand for it.</summary>
public enum OskInput
{
    None,
    South,
    East,
    West,
    North,
    LeftShoulder,
    RightShoulder,
    LeftTrigger,
    RightTrigger,
    View,
    Menu,
    LeftStickClick,
    RightStickClick,
    DpadUp,
    DpadDown,
    DpadLeft,
    DpadRight,
    /// <summary>The left stick's movement.</summary>
    LeftStick,
    /// <summary>The right stick's movement.</summary>
    RightStick,
    /// <summary>The d-pad as a whole.</summary>
    Dpad,
}
