namespace PadForge.Engine.Menus;

/// <summary>The control scheme of a keyboard menu; each has its own set of actions.</summary>
public enum KeyboardLayout
{
    Split,
    Wheel,
    Grid,
}

/// <summary>
/// What an input does on a keyboard menu: type, move the cursor or the selection, switch pages
/// and cases, take a suggestion, or move and close the keyboard.
/// </summary>
public enum KeyboardControlAction
{
    // Pointing and typing.
    Press,
    Type,
    TypeLeft,
    TypeRight,
    Move,
    MoveUp,
    MoveDown,
    MoveLeft,
    MoveRight,
    MoveKeyboard,
    Up,
    Down,
    Left,
    Right,
    ArrowUp,
    ArrowDown,
    ArrowLeft,
    ArrowRight,
    CursorLeft,
    CursorRight,

    // Wheel sectors.
    WheelNorth,
    WheelEast,
    WheelSouth,
    WheelWest,

    // Editing keys.
    Backspace,
    Space,
    Enter,
    Shift,
    ShiftLock,
    Caps,
    Capitals,
    Numbers,
    Symbols,
    TogglePage,

    // Suggestions.
    Suggestion0,
    Suggestion1,
    Suggestion2,
    SuggestionPrevious,
    SuggestionNext,
    SuggestionAccept,

    // Free actions a user can bind to keys of their own.
    Action0,
    Action1,
    Action2,
    Action3,
    ExitAction,

    Close,
}
