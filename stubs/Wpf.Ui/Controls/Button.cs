// Stands in for the WPF-UI control library: a button with an appearance and an icon.
using System.Windows;

namespace Wpf.Ui.Controls;

/// <summary>A button coloured by <see cref="Appearance"/> that shows <see cref="Icon"/> before its content.</summary>
public class Button : System.Windows.Controls.Button
{
    public static readonly DependencyProperty AppearanceProperty = DependencyProperty.Register(
        nameof(Appearance), typeof(ControlAppearance), typeof(Button),
        new FrameworkPropertyMetadata(ControlAppearance.Secondary));

    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon), typeof(IconElement), typeof(Button), new FrameworkPropertyMetadata(null));

    static Button()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Button), new FrameworkPropertyMetadata(typeof(Button)));
    }

    public ControlAppearance Appearance
    {
        get => (ControlAppearance)GetValue(AppearanceProperty);
        set => SetValue(AppearanceProperty, value);
    }

    public IconElement? Icon
    {
        get => (IconElement?)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }
}
