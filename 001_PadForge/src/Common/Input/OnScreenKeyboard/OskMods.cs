namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>Modifiers a stroke carries.</summary>
[Flags]
public enum OskMods
{
    None = 0,
    Shift = 1,
    Ctrl = 2,
    Alt = 4,
    Win = 8,
    /// <summary>Sent as left Control plus right Alt.</summary>
    AltGr = 16,
}
