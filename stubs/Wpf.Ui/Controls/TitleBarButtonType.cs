// Stands in for the WPF-UI control library: the kinds of caption button.
namespace Wpf.Ui.Controls;

/// <summary>What a <see cref="TitleBarButton"/> does to its window.</summary>
public enum TitleBarButtonType
{
    Unknown,
    Minimize,
    Maximize,
    Restore,
    Close,
}
