// Stands in for the WPF-UI control library: an icon drawn from an image.
using System.Windows;
using System.Windows.Media;

namespace Wpf.Ui.Controls;

/// <summary>An icon showing <see cref="Source"/>.</summary>
public class ImageIcon : IconElement
{
    public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
        nameof(Source), typeof(ImageSource), typeof(ImageIcon), new FrameworkPropertyMetadata(null));

    static ImageIcon()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageIcon), new FrameworkPropertyMetadata(typeof(ImageIcon)));
    }

    public ImageSource? Source
    {
        get => (ImageSource?)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }
}
