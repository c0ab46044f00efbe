// Stands in for the WPF-UI control library: switches the application between its light and dark dictionaries.
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using Wpf.Ui.Controls;
using Wpf.Ui.Markup;

namespace Wpf.Ui.Appearance;

/// <summary>Handler of <see cref="ApplicationThemeManager.Changed"/>: the theme now in force and the accent colour.</summary>
public delegate void ThemeChangedEvent(ApplicationTheme currentApplicationTheme, Color systemAccent);

/// <summary>
/// Applies a theme by swapping the <see cref="ThemesDictionary"/> merged into
/// <c>Application.Current.Resources</c>, so that every DynamicResource on a theme brush follows it.
/// </summary>
public static class ApplicationThemeManager
{
    private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

    internal const string AccentColorKey = "SystemAccentColor";

    private static ApplicationTheme _appliedTheme = ApplicationTheme.Unknown;

    /// <summary>Raised after a theme has been applied.</summary>
    public static event ThemeChangedEvent? Changed;

    /// <summary>
    /// Applies <paramref name="applicationTheme"/>: the theme dictionary in the application resources
    /// is replaced by the one of that theme, the main window gets <paramref name="backgroundEffect"/>,
    /// and, when <paramref name="updateAccent"/> is set, the accent colours are taken from the system.
    /// </summary>
    public static void Apply(ApplicationTheme applicationTheme, WindowBackdropType backgroundEffect, bool updateAccent)
        => ApplyCore(applicationTheme, backgroundEffect, updateAccent);

    /// <summary>Applies the theme that Windows uses for apps (light or dark), keeping the backdrop as it is.</summary>
    public static void ApplySystemTheme() => ApplyCore(GetSystemTheme(), null, true);

    /// <summary>The theme now in force in the application resources.</summary>
    public static ApplicationTheme GetAppTheme()
    {
        var dictionary = FindThemesDictionary(out _);
        return dictionary?.Theme ?? _appliedTheme;
    }

    private static void ApplyCore(ApplicationTheme theme, WindowBackdropType? backdrop, bool updateAccent)
    {
        if (theme == ApplicationTheme.Unknown)
            return;

        Color accent = SystemAccent();
        var application = Application.Current;
        if (application != null)
        {
            var old = FindThemesDictionary(out int index);
            var next = new ThemesDictionary { Theme = theme };
            if (updateAccent || old == null || old[AccentColorKey] is not Color kept)
                SetAccent(next, accent, theme);
            else
                SetAccent(next, accent = kept, theme);

            var merged = application.Resources.MergedDictionaries;
            if (index >= 0)
                merged[index] = next;
            else
                merged.Insert(0, next);

            if (backdrop is { } effect && application.MainWindow is FluentWindow main)
                main.WindowBackdropType = effect;
        }

        _appliedTheme = theme;
        Changed?.Invoke(theme, accent);
    }

    private static ThemesDictionary? FindThemesDictionary(out int index)
    {
        index = -1;
        var merged = Application.Current?.Resources.MergedDictionaries;
        if (merged == null)
            return null;
        for (int i = 0; i < merged.Count; i++)
        {
            if (merged[i] is ThemesDictionary found)
            {
                index = i;
                return found;
            }
        }
        return null;
    }

    /// <summary>Windows' "app mode": AppsUseLightTheme = 0 means dark; light when the value is absent.</summary>
    private static ApplicationTheme GetSystemTheme()
    {
        using var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
        return key?.GetValue("AppsUseLightTheme") is int light && light == 0
            ? ApplicationTheme.Dark
            : ApplicationTheme.Light;
    }

    /// <summary>The window colour that the desktop uses as its accent, opaque.</summary>
    private static Color SystemAccent()
    {
        var glass = SystemParameters.WindowGlassColor;
        return Color.FromRgb(glass.R, glass.G, glass.B);
    }

    /// <summary>
    /// Writes the accent colour and its two shades into a theme dictionary: lighter shades for the
    /// dark theme, darker ones for the light theme, so the accent keeps its contrast with the text.
    /// </summary>
    private static void SetAccent(ResourceDictionary dictionary, Color accent, ApplicationTheme theme)
    {
        Color toward = theme == ApplicationTheme.Dark ? Colors.White : Colors.Black;
        Color primary = Blend(accent, toward, theme == ApplicationTheme.Dark ? 0.3 : 0.2);
        Color secondary = Blend(accent, toward, theme == ApplicationTheme.Dark ? 0.5 : 0.4);

        dictionary[AccentColorKey] = accent;
        dictionary["SystemAccentColorPrimary"] = primary;
        dictionary["SystemAccentColorSecondary"] = secondary;
        dictionary["SystemAccentColorPrimaryBrush"] = Frozen(primary);
        dictionary["SystemAccentColorSecondaryBrush"] = Frozen(secondary);
        dictionary["NavigationViewSelectionIndicatorForeground"] = Frozen(primary);
    }

    private static Color Blend(Color from, Color to, double amount)
        => Color.FromRgb(
            (byte)Math.Round(from.R + (to.R - from.R) * amount),
            (byte)Math.Round(from.G + (to.G - from.G) * amount),
            (byte)Math.Round(from.B + (to.B - from.B) * amount));

    private static SolidColorBrush Frozen(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    /// <summary>Whether the theme in force is dark; windows read it for their frame.</summary>
    internal static bool IsDark() => GetAppTheme() == ApplicationTheme.Dark;
}
