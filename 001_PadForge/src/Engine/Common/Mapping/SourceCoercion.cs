using PadForge.Engine.Data;

namespace PadForge.Engine.Common.Mapping;

/// <summary>
/// The legacy descriptor prefixes. A legacy per-target descriptor carries its read flags glued in
/// front of the input's name: "I" for inverted, then "H" for half axis, e.g. "IHAxis 1". Each
/// flag is one capital letter directly followed by the capital that starts the name.
/// </summary>
public static class SourceCoercion
{
    /// <summary>
    /// The descriptor without its legacy flags, with the flags it carried. A descriptor without
    /// flags comes back unchanged.
    /// </summary>
    public static string StripLegacyPrefix(string descriptor, out bool negative, out bool halfAxis)
    {
        negative = false;
        halfAxis = false;
        if (string.IsNullOrEmpty(descriptor)) return descriptor ?? "";
        int at = 0;
        if (IsFlag(descriptor, at, 'I')) { negative = true; at++; }
        if (IsFlag(descriptor, at, 'H')) { halfAxis = true; at++; }
        return descriptor[at..];
    }

    /// <summary>
    /// True for a descriptor that cannot carry legacy flags: an empty one, or one whose own name
    /// already reads as flagged ("HID …", "IR …"), which a prefix would make ambiguous.
    /// </summary>
    public static bool IsPrefixExemptDescriptor(string? descriptor)
        => string.IsNullOrEmpty(descriptor)
           || StripLegacyPrefix(descriptor, out _, out _).Length != descriptor.Length;

    /// <summary>
    /// True when the source's invert flag is spent on its read: a half-axis read uses Invert to
    /// pick the lower half, so the row's output direction has to go through InvertOutput.
    /// </summary>
    public static bool InvertConsumedByHalfAxisRead(MappingSource? source) => source is { HalfAxis: true };

    /// <summary>
    /// The descriptor a voice phrase's pulse reads as on a pad: the phrase on registry button N is
    /// stamped on the pad's button <see cref="PadForge.Common.Input.VoicePulse.ButtonBase"/> + N
    /// (see <see cref="PadForge.Common.Input.VoicePulse"/>), so button 5 reads as "Button 205".
    /// </summary>
    public static string VoicePhraseDescriptorForButton(int button)
        => $"Button {PadForge.Common.Input.VoicePulse.ButtonBase + button}";

    /// <summary>
    /// The descriptor an NFC tag's pulse reads as, or null: no tag is pulsed onto a pad's state,
    /// so a tag is read only through its reader's row ("Button N") and has no pulse to name.
    /// </summary>
    public static string? NfcTagDescriptorForButton(int button) => null;

    private static bool IsFlag(string text, int at, char flag)
        => at + 1 < text.Length && text[at] == flag && char.IsUpper(text[at + 1]);
}
