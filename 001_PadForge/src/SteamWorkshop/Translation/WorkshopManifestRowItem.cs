using System.Windows.Media;

namespace PadForge.SteamWorkshop.Translation;

/// <summary>
/// A row of a translation's manifest list: the status dots its rows share, green for an entry that
/// came across clean, amber for a partial one and red for one that was skipped.
/// </summary>
public sealed class WorkshopManifestRowItem
{
    public static readonly Brush CleanBrush = Frozen(0x4C, 0xAF, 0x50);
    public static readonly Brush PartialBrush = Frozen(0xFF, 0xB3, 0x00);
    public static readonly Brush SkippedBrush = Frozen(0xE5, 0x39, 0x35);

    private static Brush Frozen(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        brush.Freeze();
        return brush;
    }
}
