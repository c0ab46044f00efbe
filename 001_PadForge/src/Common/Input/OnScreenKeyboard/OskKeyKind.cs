namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>What kind of cell an <see cref="OskKey"/> is.</summary>
public enum OskKeyKind
{
    /// <summary>A character key of the layout, sent by scan code.</summary>
    Layout,

    /// <summary>A cell of the symbol page, typed as text.</summary>
    Symbol,

    /// <summary>A cell of the suggestion strip.</summary>
    Suggestion,

    /// <summary>A modifier, command or named key; see <see cref="OskSpecial"/>.</summary>
    Special,
}
