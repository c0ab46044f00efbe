using System.Windows;
using System.Windows.Media;
using PadForge.Themes;
using Wpf.Ui.Appearance;

namespace PadForge.Common;

/// <summary>
/// Puts the ember accent over the theme's accent colours. Applying a theme takes the desktop's
/// accent, so this runs after every theme change.
/// </summary>
public static class EmberTheme
{
    /// <summary>
    /// Writes the ember accent and its shades for the theme in force into the application's own
    /// resources, where they take precedence over the theme dictionary's accent keys.
    /// </summary>
    public static void ApplyAccent()
    {
        var resources = Application.Current?.Resources;
        if (resources == null) return;
        var (primary, secondary) = EmberPalette.Shades(ApplicationThemeManager.GetAppTheme() == ApplicationTheme.Dark);
        resources["SystemAccentColor"] = EmberPalette.Ember;
        resources["SystemAccentColorPrimary"] = primary;
        resources["SystemAccentColorSecondary"] = secondary;
        resources["SystemAccentColorPrimaryBrush"] = Frozen(primary);
        resources["SystemAccentColorSecondaryBrush"] = Frozen(secondary);
        resources["NavigationViewSelectionIndicatorForeground"] = Frozen(primary);
    }

    private static SolidColorBrush Frozen(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }
}
