// Stands in for the WPF-UI control library: its menu item.
namespace Wpf.Ui.Controls;

/// <summary>A menu item; it looks and works as the WPF menu item it derives from.</summary>
public class MenuItem : System.Windows.Controls.MenuItem
{
}
