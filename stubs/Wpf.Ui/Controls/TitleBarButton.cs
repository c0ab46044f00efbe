// Stands in for the WPF-UI control library: a caption button of the title bar.
using System.Windows;

namespace Wpf.Ui.Controls;

/// <summary>
/// A caption button (minimize, maximize, restore or close); its glyph follows <see cref="ButtonType"/>.
/// The <see cref="TitleBar"/> that holds it acts on the window when it is clicked.
/// </summary>
public class TitleBarButton : System.Windows.Controls.Button
{
    public static readonly DependencyProperty ButtonTypeProperty = DependencyProperty.Register(
        nameof(ButtonType), typeof(TitleBarButtonType), typeof(TitleBarButton),
        new FrameworkPropertyMetadata(TitleBarButtonType.Unknown));

    static TitleBarButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TitleBarButton), new FrameworkPropertyMetadata(typeof(TitleBarButton)));
        IsTabStopProperty.OverrideMetadata(typeof(TitleBarButton), new FrameworkPropertyMetadata(false));
    }

    public TitleBarButtonType ButtonType
    {
        get => (TitleBarButtonType)GetValue(ButtonTypeProperty);
        set => SetValue(ButtonTypeProperty, value);
    }
}
