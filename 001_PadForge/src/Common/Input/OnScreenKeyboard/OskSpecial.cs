namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>What a <see cref="OskKeyKind.Special"/> key does.</summary>
public enum OskSpecial
{
    None,

    // Modifiers: each tap steps off, latched, locked.
    Shift,
    Ctrl,
    Alt,
    Win,
    AltGr,

    /// <summary>Taps Caps Lock.</summary>
    CapsLock,

    // Keyboard commands, handled by the keyboard itself.
    /// <summary>Flips between the letters and the symbols page.</summary>
    Page,
    /// <summary>Shows or hides the function row.</summary>
    Fn,
    /// <summary>Steps to the next style.</summary>
    Layout,

    // Keys sent by scan code.
    Esc,
    /// <summary>F1 to F12; the key carries its own scan code.</summary>
    Function,
    Backspace,
    Tab,
    Enter,
    Space,
    Left,
    Up,
    Down,
    Right,
    Home,
    End,
    PageUp,
    PageDown,
    Insert,
    Delete,
    PrintScreen,
}
