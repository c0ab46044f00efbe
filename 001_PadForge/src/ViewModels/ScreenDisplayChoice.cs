using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>
/// One entry in the Screen Color Lighting "Screen display" combo: a monitor the per-controller screen
/// sample can target. <see cref="Id"/> is the <c>\\.\DISPLAY#</c> device name <c>Screen.DeviceName</c>
/// yields, empty meaning the primary monitor. <see cref="Label"/> is the display string.
/// </summary>
public sealed record ScreenDisplayChoice(string Id, string Label)
{
    /// <summary>
    /// Replaceable enumeration boundary: when set, it supplies the displays instead of
    /// <see cref="System.Windows.Forms.Screen.AllScreens"/>. Each entry is the raw
    /// (<c>Screen.DeviceName</c>, width, height).
    /// </summary>
    internal static Func<IReadOnlyList<(string DeviceName, int Width, int Height)>>? DisplaysSeam;

    /// <summary>
    /// The combo's items: the primary monitor (empty id, the default), one entry per connected monitor, and
    /// a trailing "disconnected" entry when a saved id matches none - so the combo can display a saved
    /// selection whose monitor is absent instead of silently switching the setting. Entries sort by monitor
    /// number, so <c>\\.\DISPLAY10</c> lands after <c>\\.\DISPLAY9</c> rather than before <c>\\.\DISPLAY2</c>.
    /// </summary>
    internal static List<ScreenDisplayChoice> ListFor(string? saved)
    {
        var strings = Strings.Instance;
        // The primary entry is always first, even when no monitors are enumerated.
        var choices = new List<ScreenDisplayChoice> { new(string.Empty, strings.Pad_Lighting_ScreenDisplayPrimary) };
        // Enumerated once; the same list feeds both the sorted entries and the disconnected check.
        var displays = Displays();
        // Shorter suffixes sort first, then ordinal within a length: 2, 9, 10. A name without the
        // prefix sorts by its full length.
        foreach (var (number, width, height) in displays
                     .OrderBy(d => NumberOf(d.DeviceName).Length) // numeric, not lexical: DISPLAY10 after DISPLAY9
                     .ThenBy(d => NumberOf(d.DeviceName), StringComparer.Ordinal))
        {
            // A case-insensitive match keeps the saved spelling as the id.
            var id = string.Equals(number, saved, StringComparison.OrdinalIgnoreCase) ? saved : number;
            // The label shows only the suffix, e.g. \\.\DISPLAY2 gives "2" alongside its width and
            // height.
            choices.Add(new ScreenDisplayChoice(id, string.Format(strings.Pad_Lighting_ScreenDisplayItem, NumberOf(number), width, height)));
        }

        // Case-insensitive like the id match above, so a saved id differing only in case is not
        // also listed as disconnected.
        if (!string.IsNullOrEmpty(saved) && !displays.Any(d => string.Equals(d.DeviceName, saved, StringComparison.OrdinalIgnoreCase)))
        {
            // The saved id is kept verbatim, so leaving this entry selected stores the same value
            // back.
            choices.Add(new ScreenDisplayChoice(saved, string.Format(strings.Pad_Lighting_ScreenDisplayGone, NumberOf(saved))));
        }

        return choices;
    }

    private static string NumberOf(string name)
    {
        // Names without the prefix come back whole.
        return name.StartsWith(@"\\.\DISPLAY", StringComparison.OrdinalIgnoreCase) ? name.Substring(@"\\.\DISPLAY".Length) : name;
    }

    private static IReadOnlyList<(string DeviceName, int Width, int Height)> Displays()
    {
        return DisplaysSeam != null
            ? DisplaysSeam()
            : System.Windows.Forms.Screen.AllScreens.Select(s => (s.DeviceName, s.Bounds.Width, s.Bounds.Height)).ToList();
    }

    /// <summary>
    /// WPF shows ToString for items without a display path, so the combo shows Label.
    /// </summary>
    public override string ToString() => Label;
}
