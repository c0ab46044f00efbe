namespace PadForge.Common.Input;

/// <summary>What an <c>OskCommand</c> asks of the keyboard.</summary>
public enum OskCommandKind
{
    /// <summary>Close the keyboard.</summary>
    Close,

    /// <summary>Press a key: A board, B row, C index.</summary>
    ClickKey,

    /// <summary>Pick a petal's character: A petal, B entry.</summary>
    ClickWheel,
}
