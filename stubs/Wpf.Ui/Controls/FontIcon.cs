// Stands in for the WPF-UI control library: an icon drawn from a glyph of an icon font.
using System.Windows;

namespace Wpf.Ui.Controls;

/// <summary>An icon showing <see cref="Glyph"/> in its <see cref="System.Windows.Controls.Control.FontFamily"/>.</summary>
public class FontIcon : IconElement
{
    public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
        nameof(Glyph), typeof(string), typeof(FontIcon), new FrameworkPropertyMetadata(string.Empty));

    static FontIcon()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(FontIcon), new FrameworkPropertyMetadata(typeof(FontIcon)));
    }

    /// <summary>The character(s) of the icon font to show.</summary>
    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }
}
