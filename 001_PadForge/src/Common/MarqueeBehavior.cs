using System.Windows;
using System.Windows.Media;

namespace PadForge.Common;

/// <summary>
/// The edge fade of a running marquee: while on, the element's left and right edges fade out
/// through an opacity mask, so text scrolling past the edges does not end in a hard cut.
/// </summary>
public static class MarqueeBehavior
{
    /// <summary>The share of the width each fading edge takes.</summary>
    private const double FadeWidth = 0.06;

    public static readonly DependencyProperty EdgeFadeProperty =
        DependencyProperty.RegisterAttached("EdgeFade", typeof(bool), typeof(MarqueeBehavior),
            new PropertyMetadata(false, OnEdgeFadeChanged));

    public static bool GetEdgeFade(DependencyObject element) => (bool)element.GetValue(EdgeFadeProperty);

    public static void SetEdgeFade(DependencyObject element, bool value) => element.SetValue(EdgeFadeProperty, value);

    private static void OnEdgeFadeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element) return;
        if (!(bool)e.NewValue)
        {
            element.OpacityMask = null;
            return;
        }

        var mask = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
        mask.GradientStops.Add(new GradientStop(Colors.Transparent, 0));
        mask.GradientStops.Add(new GradientStop(Colors.Black, FadeWidth));
        mask.GradientStops.Add(new GradientStop(Colors.Black, 1 - FadeWidth));
        mask.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
        mask.Freeze();
        element.OpacityMask = mask;
    }
}
