using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PadForge.Common.Input.Telemetry;
using PadForge.Resources.Strings;
using PadForge.ViewModels;
using Wpf.Ui.Controls;

namespace PadForge.Views;

/// <summary>
/// The editor for the user's custom telemetry games ("Manage custom formats…"): a list of game
/// formats on the left, one format's name and fields on the right, and a footer of Cancel and Save.
///
/// The dialog edits a working copy of the list; Save validates it and exposes the result in
/// <see cref="Result"/>. Nothing is written to disk here — the caller persists <see
/// cref="Result"/>.
/// </summary>
public partial class CustomTelemetryFormatsDialog : FluentWindow
{
    /// <summary>
    /// The saved game formats, or null when the dialog was cancelled.
    /// </summary>
    public List<CustomTelemetryFormat> Result { get; private set; }

    // The edit form of every format, so cancelling keeps nothing.
    private readonly ObservableCollection<TelemetryFormatEdit> _formats = new();

    public CustomTelemetryFormatsDialog(IEnumerable<CustomTelemetryFormat> formats)
    {
        InitializeComponent();
        // The content extends into the title bar, so a press anywhere drags the window. DragMove
        // throws when the left button is no longer down, and that exception is ignored.
        MouseLeftButtonDown += (_, _) => { try { DragMove(); } catch { } };

        // A null list or null entries are skipped, so the dialog opens empty instead of failing.
        if (formats is not null)
        {
            foreach (CustomTelemetryFormat format in formats)
                if (format is not null)
                    _formats.Add(TelemetryFormatEdit.From(format));
        }

        FormatList.ItemsSource = _formats;
        if (_formats.Count > 0)
            FormatList.SelectedIndex = 0;
        // Called directly because an empty list raises no SelectionChanged, and the editor must
        // still start collapsed with Duplicate and Delete disabled.
        UpdateEditor();
    }

    /// <summary>The game format the list has selected, or null when the list is empty.</summary>
    private TelemetryFormatEdit Selected => FormatList.SelectedItem as TelemetryFormatEdit;

    private void UpdateEditor()
    {
        TelemetryFormatEdit selected = Selected;
        EditorPanel.DataContext = selected;
        EditorScroll.Visibility = selected is null ? Visibility.Collapsed : Visibility.Visible;
        DuplicateFormatButton.IsEnabled = selected is not null;
        DeleteFormatButton.IsEnabled = selected is not null;
    }

    private void FormatList_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateEditor();

    /// <summary>
    /// The first of "stem 1", "stem 2", … not already in the list, compared trimmed and
    /// case-insensitively like the save-time check. The stem is a composite format string with
    /// {0} for the number, so literal braces in it must be escaped.
    /// </summary>
    internal static string UniqueName(IEnumerable<string> taken, string stem)
    {
        HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
        foreach (string name in taken)
            if (name is not null)
                seen.Add(name.Trim());

        // This always ends, because the taken set is finite. For example, with "Rally 1" and
        // "rally 2" taken, the stem "Rally {0}" yields "Rally 3".
        for (int n = 1; ; n++)
        {
            // A stem with unescaped braces makes string.Format throw a FormatException.
            string candidate = string.Format(CultureInfo.CurrentCulture, stem, n);
            if (!seen.Contains(candidate))
                return candidate;
        }
    }

    private IEnumerable<string> Names()
    {
        foreach (TelemetryFormatEdit format in _formats)
            yield return format.Name;
    }

    private void AddFormatButton_Click(object sender, RoutedEventArgs e)
    {
        // A new format starts with one Speed row whose Kind matches the format's.
        TelemetryFormatEdit format = new() { Name = UniqueName(Names(), Strings.Instance.Telemetry_Formats_NewName_Format) };
        format.Fields.Add(new TelemetryFieldEdit { Target = CustomTelemetryTarget.Speed, Kind = format.Kind });
        _formats.Add(format);
        FormatList.SelectedItem = format;
        ProblemText.Text = string.Empty;
    }

    private void DuplicateFormatButton_Click(object sender, RoutedEventArgs e)
    {
        TelemetryFormatEdit source = Selected;
        if (source is null) return;

        // Insert the copy directly after the source. The source name, with its braces escaped,
        // becomes the stem for the copy's unique name.
        string seed = source.Name.Trim().Replace("{", "{{").Replace("}", "}}") + " {0}";
        // For example, a source "Race {1}" gives the stem "Race {{1}} {0}" and the name "Race {1}
        // 1".
        TelemetryFormatEdit copy = source.Copy(UniqueName(Names(), seed));
        _formats.Insert(_formats.IndexOf(source) + 1, copy);
        FormatList.SelectedItem = copy;
    }

    private void DeleteFormatButton_Click(object sender, RoutedEventArgs e)
    {
        TelemetryFormatEdit selected = Selected;
        if (selected is null) return;

        // Keep the selection on a neighbor — the next row down, or the new last row.
        int index = _formats.IndexOf(selected);
        _formats.Remove(selected);
        if (_formats.Count > 0)
            FormatList.SelectedIndex = Math.Min(index, _formats.Count - 1);
        // Refreshes the panel and buttons for the final state, including an emptied list.
        UpdateEditor();
        ProblemText.Text = string.Empty;
    }

    private void AddFieldButton_Click(object sender, RoutedEventArgs e)
    {
        TelemetryFormatEdit format = Selected;
        if (format is null) return;
        format.Fields.Add(new TelemetryFieldEdit { Kind = format.Kind });
    }

    /// <summary>A field row's remove button.</summary>
    private void RemoveFieldButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: TelemetryFieldEdit field }) return;
        // The button renders only in the selected format's panel.
        Selected?.Fields.Remove(field);
    }

    /// <summary>The first problem with the working list, or null when it is saveable.</summary>
    internal static string Problem(IReadOnlyList<TelemetryFormatEdit> formats)
    {
        HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < formats.Count; i++)
        {
            // A format's own problem is reported before any name clash. Its position is passed
            // one-based.
            string problem = formats[i].Problem(i + 1);
            if (problem is not null)
                return problem;

            string name = formats[i].Name.Trim();
            // Names clash after trimming and ignoring case, so "Rally" and " rally " collide. The
            // later format's name is the one reported.
            if (!seen.Add(name))
                return string.Format(CultureInfo.CurrentCulture, Strings.Instance.Telemetry_Formats_ErrorDuplicate_Format, name);
        }

        return null;
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        // The model sources only on the fields' LostFocus, which a Save click does not raise:
        // commit the focused text box's pending text so Result carries it, then move focus to Save.
        if (Keyboard.FocusedElement is System.Windows.Controls.TextBox focused)
            focused.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateSource();
        SaveButton.Focus();
        // Moves both keyboard focus and the window's logical focus, so the focus scope no longer
        // points at the text box.
        FocusManager.SetFocusedElement(this, SaveButton);

        // Show the first problem instead of closing.
        string problem = Problem(_formats);
        if (problem is not null)
        {
            ProblemText.Text = problem;
            return;
        }

        // Runs only after validation passes, so Result is either complete or left null.
        List<CustomTelemetryFormat> result = new(_formats.Count);
        foreach (TelemetryFormatEdit format in _formats)
            result.Add(format.ToModel());
        Result = result;
        // Setting DialogResult closes the dialog.
        DialogResult = true;
    }

    /// <summary>
    /// Result stays null here. The title bar's dismiss button also routes to this handler.
    /// </summary>
    private void CancelButton_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
