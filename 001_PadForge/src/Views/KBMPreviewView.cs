using System.Globalization;
using System.Windows.Media;

namespace PadForge.Views;

/// <summary>
/// The look the keyboard-and-mouse previews share: the fill of an unlit key and the short
/// keycap legend of a Virtual-Key.
/// </summary>
public static class KBMPreviewView
{
    /// <summary>The fill of a key with no colour of its own: a neutral grey that reads on light and dark themes.</summary>
    public static Brush KeyNormalBrush { get; } = Freeze(new SolidColorBrush(Color.FromArgb(0x40, 0x80, 0x80, 0x80)));

    private static Brush Freeze(Brush brush)
    {
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// The short legend a keycap prints for Virtual-Key <paramref name="vk"/>: the letter or
    /// digit, F1–F24, "Num 5", or an abbreviation such as "PgUp"; the code in hex otherwise.
    /// </summary>
    public static string ShortLegend(int vk) => vk switch
    {
        >= 0x30 and <= 0x39 or >= 0x41 and <= 0x5A => ((char)vk).ToString(),
        >= 0x60 and <= 0x69 => "Num " + (vk - 0x60).ToString(CultureInfo.InvariantCulture),
        >= 0x70 and <= 0x87 => "F" + (vk - 0x6F).ToString(CultureInfo.InvariantCulture),
        0x01 => "LMB",
        0x02 => "RMB",
        0x04 => "MMB",
        0x05 => "X1",
        0x06 => "X2",
        0x08 => "Bksp",
        0x09 => "Tab",
        0x0D => "Enter",
        0x10 or 0xA0 or 0xA1 => "Shift",
        0x11 or 0xA2 or 0xA3 => "Ctrl",
        0x12 or 0xA4 or 0xA5 => "Alt",
        0x13 => "Pause",
        0x14 => "Caps",
        0x1B => "Esc",
        0x20 => "Space",
        0x21 => "PgUp",
        0x22 => "PgDn",
        0x23 => "End",
        0x24 => "Home",
        0x25 => "←",
        0x26 => "↑",
        0x27 => "→",
        0x28 => "↓",
        0x2C => "PrtSc",
        0x2D => "Ins",
        0x2E => "Del",
        0x5B or 0x5C => "Win",
        0x5D => "Menu",
        0x6A => "Num *",
        0x6B => "Num +",
        0x6D => "Num -",
        0x6E => "Num .",
        0x6F => "Num /",
        0x90 => "NumLk",
        0x91 => "ScrLk",
        0xAD => "Mute",
        0xAE => "Vol-",
        0xAF => "Vol+",
        0xB0 => "Next",
        0xB1 => "Prev",
        0xB2 => "Stop",
        0xB3 => "Play",
        _ => "0x" + vk.ToString("X2", CultureInfo.InvariantCulture),
    };
}
