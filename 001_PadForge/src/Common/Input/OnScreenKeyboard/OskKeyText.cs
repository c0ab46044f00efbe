namespace PadForge.Common.Input.OnScreenKeyboard;

/// <summary>
/// What a key produces in each of its four Shift and AltGr states, each with its own
/// dead-key flag.
/// </summary>
public readonly record struct OskKeyText(
    string Base, string Shift, string AltGr, string ShiftAltGr,
    bool Dead = false, bool DeadShift = false, bool DeadAltGr = false, bool DeadShiftAltGr = false)
{
    /// <summary>Normal keystroke. null for a key the platform gives no character at all.</summary>
    public string Base { get; init; } = Base;
    /// <summary>
    /// Each state is null where the platform produces nothing; a default instance has all four
    /// null, so IsEmpty is true.
    /// </summary>
    public string Shift { get; init; } = Shift;
    public string AltGr { get; init; } = AltGr;
    public string ShiftAltGr { get; init; } = ShiftAltGr;
    /// <summary>
    /// The dead flags pair one-to-one with the texts above, and DeadAt picks among them by Shift
    /// and AltGr.
    /// </summary>
    public bool Dead { get; init; } = Dead;
    public bool DeadShift { get; init; } = DeadShift;
    public bool DeadAltGr { get; init; } = DeadAltGr;
    public bool DeadShiftAltGr { get; init; } = DeadShiftAltGr;

    /// <summary>A platform that produces nothing on this key across all modifier states.</summary>
    public bool IsEmpty => Base is null && Shift is null && AltGr is null && ShiftAltGr is null;

    /// <summary>The dead flag for the state that would produce this text.</summary>
    public bool DeadAt(bool shift, bool altGr) =>
        !altGr ? (shift ? DeadShift : Dead) : (shift ? DeadShiftAltGr : DeadAltGr);

    /// <summary>
    /// Whether Caps Lock changes this key's letter. Not the two texts merely differing:
    /// ? and / differ without meeting, and their states are independent.
    /// </summary>
    public bool CapsAffects =>
        Base is not null && Shift is not null
        && Base.Length == 1 && Shift.Length == 1
        && char.IsLetter(Base[0]) && char.ToUpperInvariant(Base[0]) == Shift[0];
}
