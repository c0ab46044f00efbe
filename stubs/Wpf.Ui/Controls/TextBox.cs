// Stands in for the WPF-UI control library: a text box with a placeholder.
using System.Windows;

namespace Wpf.Ui.Controls;

/// <summary>A text box that shows <see cref="PlaceholderText"/> while it is empty.</summary>
public class TextBox : System.Windows.Controls.TextBox
{
    public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(
        nameof(PlaceholderText), typeof(string), typeof(TextBox), new FrameworkPropertyMetadata(string.Empty));

    static TextBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBox), new FrameworkPropertyMetadata(typeof(TextBox)));
    }

    public string PlaceholderText
    {
        get => (string)GetValue(PlaceholderTextProperty);
        set => SetValue(PlaceholderTextProperty, value);
    }
}
