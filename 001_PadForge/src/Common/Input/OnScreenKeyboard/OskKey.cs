namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>One key to draw. Built once by the library core, consumed by a visual.</summary>
public sealed class OskKey
{
    public OskKeyKind Kind { get; init; }

    /// <summary>For <see cref="OskKeyKind.Special"/> keys.</summary>
    public OskSpecial Special { get; init; }

    /// <summary>Set-1 make scan code for layout keys and for special keys that send one; 0 otherwise.</summary>
    public ushort Scan { get; init; }

    /// <summary>What a symbol key or a committing suggestion sends; null otherwise.</summary>
    public string Text { get; init; }

    /// <summary>For suggestion cells: which candidate.</summary>
    public int SuggestionIndex { get; init; }

    /// <summary>
    /// For <see cref="OskKeyKind.Layout"/> keys: the page's glyphs, resolved once at
    /// build time.
    /// </summary>
    public OskKeyText LayoutText { get; init; }

    /// <summary>
    /// A symbol or suggestion cell with no text is drawn disabled; this happens, for example, when
    /// the symbol pool runs out before the last character key.
    /// </summary>
    public bool IsEnabled => Kind switch
    {
        OskKeyKind.Symbol or OskKeyKind.Suggestion => !string.IsNullOrEmpty(Text),
        _ => true,
    };

    /// <summary>Cell auto-repeats while held. Typing and steering keys; not commands.</summary>
    public bool Repeats => Kind switch
    {
        OskKeyKind.Layout or OskKeyKind.Symbol => true,
        _ => Special is OskSpecial.Backspace or OskSpecial.Tab or OskSpecial.Enter or OskSpecial.Space
            or OskSpecial.Left or OskSpecial.Up or OskSpecial.Down or OskSpecial.Right or OskSpecial.Delete,
    };
    /// <summary>
    /// Width in key units. Every frame row adds up to 14, so a wider key is paid for by a narrower
    /// one elsewhere in the row.
    /// </summary>
    public float W { get; init; } = 1f;
}
