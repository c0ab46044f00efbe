namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>Per-session keyboard settings: style, rows, suggestions, symbols and steering.</summary>
public sealed class OskSettings
{
    /// <summary>
    /// Left unset, this is the enum's zero value.
    /// </summary>
    public OskStyle Style { get; init; }

    /// <summary>Insert the Esc/F1–F12 row.</summary>
    public bool FunctionRow { get; init; }

    /// <summary>Show the word-suggestion banner where the style has one.</summary>
    public bool Suggestions { get; init; } = true;

    /// <summary>The symbol string the wheel skin cycles; empty → the default.</summary>
    public string Symbols { get; init; } = "";

    /// <summary>Minimum analog magnitude that counts as continuous motion.</summary>
    public float SteerDeadzone { get; init; } = 0.5f;

    /// <summary>
    /// Holds the initializer values: suggestions on, blank symbols and a 0.5 deadzone. The
    /// properties are init-only, so this instance cannot change.
    /// </summary>
    public static readonly OskSettings Default = new();
}
