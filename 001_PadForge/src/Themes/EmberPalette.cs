using System.Windows.Media;

namespace PadForge.Themes;

/// <summary>
/// The ember accent the app wears in place of the desktop's accent colour, with the shades the
/// light and dark themes use for it.
/// </summary>
public static class EmberPalette
{
    /// <summary>The ember orange (#FF6B2C), the hot glow colour.</summary>
    public static readonly Color Ember = Color.FromRgb(0xFF, 0x6B, 0x2C);

    /// <summary>The accent's primary and secondary shades for a theme: lighter on dark, darker on light.</summary>
    public static (Color Primary, Color Secondary) Shades(bool dark) => dark
        ? (Blend(Ember, Colors.White, 0.3), Blend(Ember, Colors.White, 0.5))
        : (Blend(Ember, Colors.Black, 0.2), Blend(Ember, Colors.Black, 0.4));

    private static Color Blend(Color from, Color to, double amount) => Color.FromRgb(
        (byte)System.Math.Round(from.R + (to.R - from.R) * amount),
        (byte)System.Math.Round(from.G + (to.G - from.G) * amount),
        (byte)System.Math.Round(from.B + (to.B - from.B) * amount));
}
