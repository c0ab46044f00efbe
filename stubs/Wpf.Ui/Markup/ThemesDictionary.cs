// Stands in for the WPF-UI control library: the theme dictionary that the application merges.
using System.Windows;
using Wpf.Ui.Appearance;

namespace Wpf.Ui.Markup;

/// <summary>
/// The brushes and colours of one theme (Themes/Light.xaml or Themes/Dark.xaml of this assembly).
/// <c>&lt;ui:ThemesDictionary Theme="Dark" /&gt;</c> in the application's merged dictionaries;
/// <see cref="ApplicationThemeManager"/> replaces it when the theme changes.
/// </summary>
public class ThemesDictionary : ResourceDictionary
{
    private ApplicationTheme _theme = ApplicationTheme.Unknown;

    /// <summary>The theme whose dictionary is loaded; <see cref="ApplicationTheme.Unknown"/> loads the light one.</summary>
    public ApplicationTheme Theme
    {
        get => _theme;
        set
        {
            _theme = value == ApplicationTheme.Unknown ? ApplicationTheme.Light : value;
            Source = new Uri(
                "pack://application:,,,/Wpf.Ui;component/Themes/" + (_theme == ApplicationTheme.Dark ? "Dark" : "Light") + ".xaml",
                UriKind.Absolute);
        }
    }
}
