namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>
/// A keyboard layout as the on-screen keyboard reads it: what each scan code produces at each
/// Shift and AltGr level, and the layout's Caps Lock position.
/// </summary>
public interface IOskLayout
{
    /// <summary>Name shown to the user.</summary>
    string Name { get; }

    /// <summary>BCP 47 tag of the layout's language, e.g. "en-US".</summary>
    string LanguageTag { get; }

    /// <summary>Whether any key produces text behind AltGr.</summary>
    bool HasAltGr { get; }

    /// <summary>Whether Caps Lock is on for this layout.</summary>
    bool CapsOn { get; }

    /// <summary>What the key with this set-1 scan code produces; empty for a key the layout lacks.</summary>
    OskKeyText Text(ushort scan);
}
