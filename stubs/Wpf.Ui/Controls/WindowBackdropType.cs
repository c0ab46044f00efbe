// Stands in for the WPF-UI control library: the backdrop a window asks the desktop for.
namespace Wpf.Ui.Controls;

/// <summary>The material the desktop draws behind a <see cref="FluentWindow"/>.</summary>
public enum WindowBackdropType
{
    None,

    /// <summary>The desktop's Mica material (Windows 11 22H2 and later).</summary>
    Mica,
}
