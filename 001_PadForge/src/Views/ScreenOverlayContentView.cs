using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PadForge.Views;

/// <summary>
/// Shows what a screen overlay displays: its rendered frame, stretched over the view (the view
/// keeps the overlay's aspect, set by its owner). Also holds the overlay's pan rule.
/// </summary>
public sealed class ScreenOverlayContentView : Border
{
    private readonly Image _image = new() { Stretch = Stretch.Fill };

    public ScreenOverlayContentView()
    {
        ClipToBounds = true;
        Child = _image;
        SetResourceReference(BackgroundProperty, "CardBackgroundFillColorDefaultBrush");
    }

    /// <summary>Shows a rendered overlay frame; null clears the view.</summary>
    public void Show(ImageSource? frame) => _image.Source = frame;

    /// <summary>
    /// How far a picture pans on an overlay before its edge meets the overlay's edge: the picture
    /// scaled by <paramref name="zoomPercent"/>, less the overlay's size; zero on an axis it fits.
    /// A 1000×500 picture at 100 % on a 320×240 overlay pans up to (680, 260).
    /// </summary>
    public static (int X, int Y) PanLimits(int pixelWidth, int pixelHeight, int zoomPercent, Size overlaySize)
    {
        double scale = Math.Max(0, zoomPercent) / 100d;
        return (Math.Max(0, (int)Math.Round(pixelWidth * scale - overlaySize.Width)),
                Math.Max(0, (int)Math.Round(pixelHeight * scale - overlaySize.Height)));
    }
}
