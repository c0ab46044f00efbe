using System.Windows;
using System.Windows.Controls;
using PadForge.Engine;

namespace PadForge.Views;

/// <summary>
/// One key of the shared keyboard layout: position and size in
/// keycap units (1.0 = one key pitch), a HID usage and an
/// optional display token.
/// </summary>
internal readonly struct LayoutKey
{
    public LayoutKey(double x, double y, double w, double h, int usage,
        string? token = null)

    {
        X = x; Y = y; W = w; H = h; Usage = usage;
        Token = token;
    }
    /// <summary>
    /// These are in key pitches, so W = 1.5 is one and a half keys wide.
    /// </summary>
    public readonly double X; public readonly double Y;
    public readonly double W; public readonly double H;

    // Usage holds the HID usage page in the upper 16 bits and the usage ID
    // in the lower 16 bits (e.g. 0x070000 | usage-ID for the keyboard page).
    // A non-null Token is display text for the key.
    public readonly int Usage;
    public readonly string? Token;

    /// <summary>
    /// For example, Usage 0x070004 gives Page 0x0007 and Id 0x0004. The cast to ushort keeps only
    /// the low 16 bits.
    /// </summary>
    public ushort Page => (ushort)(Usage >> 16);
    public ushort Id => (ushort)Usage;
}
