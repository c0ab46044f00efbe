// Stands in for the WPF-UI control library: the application themes.
namespace Wpf.Ui.Appearance;

/// <summary>Theme of the application's resource dictionaries.</summary>
public enum ApplicationTheme
{
    /// <summary>No theme applied yet.</summary>
    Unknown,
    Light,
    Dark,
}
