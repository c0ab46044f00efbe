using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace PadForge.Common;

/// <summary>Declares the active UI language and flow direction on every window.</summary>
internal static class UiLanguage
{
    /// <summary>
    /// The language declared while the UI language is not declarable.
    /// </summary>
    internal static readonly XmlLanguage Undeclared = XmlLanguage.GetLanguage("en-US");

    private static readonly CultureInfo EnUs = CultureInfo.GetCultureInfo("en-US");
    private static readonly ConcurrentDictionary<XmlLanguage, bool> _numbers = new();

    private static bool _started;

    /// <summary>
    /// The window language to declare for <paramref name="ui"/>, or <see cref="Undeclared"/> when
    /// declaring <paramref name="ui"/> would change how numbers are written.
    /// </summary>
    /// <remarks>
    /// Only Chinese, Japanese and Korean are declared, and only when the resulting language writes
    /// numbers the way <c>en-US</c> does.
    /// </remarks>
    internal static XmlLanguage Declared(CultureInfo? ui)
    {
        // A null culture gives an empty tag, so its primary part matches nothing and the result is
        // Undeclared.
        var tag = ui?.IetfLanguageTag ?? "";
        var split = tag.IndexOf('-');
        // Only the text before the first hyphen is compared, in lower case, so "ZH-tw" and "zh-TW"
        // both count as Chinese.
        var primary = (split < 0 ? tag : tag[..split]).ToLowerInvariant();

        if (primary is not ("zh" or "ja" or "ko"))
        {
            return Undeclared;
        }

        // A bare `zh` is declared as Simplified Chinese.
        var neutral = primary == "zh" ? "zh-Hans" : primary;
        XmlLanguage candidate;
        try
        {
            // A tag with a region or script, such as "ja-JP", is tried whole. A bare tag uses its
            // neutral form.
            candidate = XmlLanguage.GetLanguage(split < 0 ? neutral : tag);
        }
        catch (ArgumentException)
        {
            // A tag the language parser rejects falls back to its primary language.
            candidate = XmlLanguage.GetLanguage(neutral);
        }

        // Even Chinese, Japanese or Korean stays undeclared when its specific culture formats
        // numbers unlike en-US.
        return WritesNumbersAsEnUsDoes(candidate) ? candidate : Undeclared;
    }

    /// <summary>
    /// Whether <paramref name="language"/> writes numbers and percentages the way
    /// <c>en-US</c> does.
    /// </summary>
    /// <remarks>
    /// The verdict is cached per language.
    /// </remarks>
    internal static bool WritesNumbersAsEnUsDoes(XmlLanguage language)
    {
        // GetOrAdd may run the factory more than once under contention. The verdict depends only
        // on the language, so any copy may be kept.
        return _numbers.GetOrAdd(language, static l =>
        {
            CultureInfo culture;
            try
            {
                culture = l.GetSpecificCulture();
            }
            catch (InvalidOperationException)
            {
                // A language with no specific culture counts as writing numbers differently.
                return false;
            }

            // A culture with no data behind it declares nothing, so it must stay undeclared.
            if (culture.Name.Length == 0)
            {
                return false;
            }

            var f = culture.NumberFormat;
            var n = EnUs.NumberFormat;
            // Separators, signs, group sizes and patterns must all match, and digits must not be
            // substituted. A single difference keeps the language undeclared.
            return f.NumberDecimalSeparator == n.NumberDecimalSeparator
                && f.NumberGroupSeparator == n.NumberGroupSeparator
                && f.NumberGroupSizes.AsSpan().SequenceEqual(n.NumberGroupSizes)
                && f.NumberNegativePattern == n.NumberNegativePattern
                && f.NegativeSign == n.NegativeSign
                && f.PositiveSign == n.PositiveSign
                && f.PercentSymbol == n.PercentSymbol
                && f.PercentDecimalSeparator == n.PercentDecimalSeparator
                && f.PercentGroupSeparator == n.PercentGroupSeparator
                && f.PercentPositivePattern == n.PercentPositivePattern
                && f.PercentNegativePattern == n.PercentNegativePattern
                && f.DigitSubstitution == System.Globalization.DigitShapes.None;
        });
    }

    /// <summary>Left-to-right except for the RTL languages, which mirror the whole UI.</summary>
    internal static FlowDirection Direction(CultureInfo? ui)
    {
        return LanguageCatalog.IsRightToLeft(ui) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
    }

    /// <summary>
    /// Declares the current program state to windows as they load, and to the open ones
    /// whenever the culture changes.
    /// </summary>
    internal static void Start()
    {
        // Later calls return here, so the class handler and the culture subscription are
        // registered only once.
        if (_started)
        {
            return;
        }

        _started = true;

        // A class handler reaches every window's Loaded event, including windows created after
        // Start.
        EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent,
            new RoutedEventHandler(OnWindowLoaded));

        TextDirection.Start();

        PadForge.Resources.Strings.Strings.CultureChanged += Apply;

        // Covers windows that were already open before Start ran.
        Apply();
    }

    internal static void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        var ui = CultureInfo.CurrentUICulture;
        Declare(sender as Window, Declared(ui), Direction(ui));
    }

    /// <summary>Declares the current program state to the windows that are already open.</summary>
    internal static void Apply()
    {
        // Language and direction are computed before any dispatch, so a queued update uses the
        // culture read at this call.
        var ui = CultureInfo.CurrentUICulture;
        var language = Declared(ui);
        var direction = Direction(ui);
        var app = Application.Current;
        if (app is null)
        {
            return;
        }

        // Windows belong to the dispatcher thread. Calls from other threads are queued rather than
        // run inline.
        if (app.Dispatcher.CheckAccess())
        {
            DeclareOnAll(app, language, direction);
        }
        else
        {
            app.Dispatcher.BeginInvoke(new Action(() => DeclareOnAll(app, language, direction)));
        }
    }

    private static void DeclareOnAll(Application app, XmlLanguage language, FlowDirection direction)
    {
        foreach (var window in app.Windows)
        {
            Declare((Window)window, language, direction);
        }
    }

    internal static void Declare(Window? window, XmlLanguage language, FlowDirection direction)
    {
        if (window is null)
        {
            return;
        }

        // A window marked to keep left-to-right never mirrors.
        if ((bool)window.GetValue(KeepsLeftToRightProperty))
        {
            direction = FlowDirection.LeftToRight;
        }

        // Values are written only when they differ, so repeated Apply calls leave up-to-date
        // windows untouched.
        if (!Equals(window.Language, language))
        {
            window.Language = language;
        }

        if (window.FlowDirection != direction)
        {
            window.FlowDirection = direction;
        }

        // The watch follows the effective direction, so a window kept left-to-right is not
        // watched.
        TextDirection.SetWatch(window, direction == FlowDirection.RightToLeft);
    }

    internal static readonly DependencyProperty KeepsLeftToRightProperty =
        DependencyProperty.RegisterAttached("KeepsLeftToRight", typeof(bool), typeof(UiLanguage),
            new PropertyMetadata(false));

    /// <summary>
    /// A null window is ignored. The mark takes effect at the window's next Declare, such as its
    /// Loaded event or a culture change.
    /// </summary>
    internal static void KeepLeftToRight(Window window)
    {
        window?.SetValue(KeepsLeftToRightProperty, true);
    }
}
