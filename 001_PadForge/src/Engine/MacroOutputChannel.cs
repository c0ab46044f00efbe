namespace PadForge.Engine;

/// <summary>
/// A channel of the slot's virtual output controller that a macro trigger latches on: the
/// buttons, the D-pad directions, the triggers and the stick axes. Stored by member name
/// ("out:A"); None, the default, is listed first.
/// </summary>
public enum MacroOutputChannel
{
    None,
    A,
    B,
    X,
    Y,
    LB,
    RB,
    Back,
    Start,
    Guide,
    LS,
    RS,
    DpadUp,
    DpadDown,
    DpadLeft,
    DpadRight,
    LT,
    RT,
    LX,
    LY,
    RX,
    RY,
}
