using System.Windows;
using PadForge.Engine;
using PadForge.Resources.Strings;
using PadForge.Services;
using Wpf.Ui.Controls;

namespace PadForge.Views;

/// <summary>
/// Shows what BthPS3Removal would remove before anything is removed: the
/// footprint as plain rows, and the removal runs only after an explicit click.
/// The same window also shows the report after a removal.
/// </summary>
public partial class UninstallBthPS3Dialog : FluentWindow
{
    /// <summary>One line of the list; Detail is null when there is nothing to add.</summary>
    public sealed class EntryRow
    {
        public string Kind { get; init; }
        public string Location { get; init; }
        public string Detail { get; init; }
    }

    private readonly Func<Task<BthPS3Removal.Report>> _preview;
    /// <summary>
    /// RunPreview increments it; a result whose number no longer matches was overtaken by a
    /// refresh.
    /// </summary>
    private int _generation; // a superseded preview's result is discarded
    private bool _confirmed;

    private UninstallBthPS3Dialog(Func<Task<BthPS3Removal.Report>> preview)
    {
        _preview = preview;
        InitializeComponent();
        MouseLeftButtonDown += (_, _) =>
        {
            // DragMove throws when the left button is no longer down; the drag is then skipped.
            try { DragMove(); } catch { }
        };
        // TitleText binds to the window Title, so this sets both the caption and the heading.
        Title = Strings.Instance.BthPS3Uninstall_Title;
        // Focus starts on Cancel rather than Remove, so a stray key press does not confirm the
        // removal.
        Loaded += (_, _) => CancelButton.Focus();
    }

    /// <summary>
    /// Previews the removal and, once the user presses Remove, confirms it:
    /// true means "perform the removal now".
    /// </summary>
    internal static bool Confirm(Window owner, Func<Task<BthPS3Removal.Report>> preview)
    {
        var dlg = new UninstallBthPS3Dialog(preview);
        Place(dlg, owner);
        // The preview starts only once the window is loaded, since RunPreview drops its result
        // when IsLoaded is false.
        dlg.Loaded += (_, _) => dlg.RunPreview();
        dlg.ShowDialog();
        // Only the Remove click sets _confirmed; Cancel or closing the window returns false.
        return dlg._confirmed;
    }

    /// <summary>
    /// Shows a report of what was just done (or what was not): no action
    /// buttons, just the status line and the per-component rows.
    /// </summary>
    internal static void ShowReport(Window owner, BthPS3Removal.Report report, string statusLine)
    {
        // No preview function here: Refresh is hidden below and Loaded is not hooked, so
        // RunPreview never runs.
        var dlg = new UninstallBthPS3Dialog(null);
        Place(dlg, owner);
        dlg.MessageText.Text = statusLine;
        dlg.BusyPanel.Visibility = Visibility.Collapsed;
        dlg.RefreshButton.Visibility = Visibility.Collapsed;
        dlg.ActionButton.Visibility = Visibility.Collapsed;
        dlg.CancelButton.Content = Strings.Instance.Common_Close;
        dlg.ShowEntries(RowsFor(report));
        dlg.ShowDialog();
    }

    private static void Place(Window dlg, Window owner)
    {
        // Without an owner, the XAML's CenterOwner has nothing to center on, so the window centers
        // on screen.
        if (owner != null)
            dlg.Owner = owner;
        else
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }

    /// <summary>
    /// Every footprint row the user should see: during a preview that is all
    /// of them; in the report only what failed (the status line already
    /// summarises the rest).
    /// </summary>
    internal static IReadOnlyList<EntryRow> RowsFor(BthPS3Removal.Report report)
    {
        var rows = new List<EntryRow>();
        foreach (var item in report.Items)
        {
            // After a removal only failed items are listed.
            if (!report.IsPreview && item.Outcome != BthPS3Removal.ItemOutcome.Failed)
                continue;

            string template = item.Outcome switch
            {
                BthPS3Removal.ItemOutcome.Kept => Strings.Instance.HIDMaestroUninstall_Stays_Format,
                BthPS3Removal.ItemOutcome.Failed => Strings.Instance.HIDMaestroUninstall_NotRemoved_Format,
                _ => null,
            };

            rows.Add(new EntryRow
            {
                Kind = BthPS3Removal.KindText(item.Kind),
                Location = item.Location,
                Detail = template != null && !string.IsNullOrEmpty(item.Reason)
                    ? string.Format(template, item.Reason)
                    : null,
            });
        }

        return rows;
    }

    /// <summary>
    /// Whether the removal may run from this preview: only a previewed
    /// report with nothing refusing it.
    /// </summary>
    internal static bool CanRemove(BthPS3Removal.Report report) =>
        report == null ? false : report.Status == BthPS3Removal.RemovalStatus.Previewed;

    /// <summary>
    /// The note for a preview result: the refusing blocker, or why there is
    /// nothing to remove; null when no note is needed.
    /// ValueTuple: (text, caution).
    /// </summary>
    internal static (string Text, bool Caution)? NoteFor(BthPS3Removal.Report report)
    {
        // Callers pass a non-null report; RunPreview returns earlier when it has none.
        if (report.Status == BthPS3Removal.RemovalStatus.Blocked)
            return (BthPS3Removal.BlockerText(report.Blocker), true);

        if (report.Status == BthPS3Removal.RemovalStatus.Nothing)
            return (report.Items.Any(i => i.IsStack && i.Outcome == BthPS3Removal.ItemOutcome.Kept)
                ? Strings.Instance.BthPS3Uninstall_DsHidMini
                : Strings.Instance.BthPS3Uninstall_Nothing, false);

        return null;
    }

    private async void RunPreview()
    {
        int generation = ++_generation;
        // Both buttons stay disabled while the preview runs, so neither Remove nor a second
        // Refresh acts on stale rows.
        ActionButton.IsEnabled = false;
        RefreshButton.IsEnabled = false;
        BusyPanel.Visibility = Visibility.Visible;
        NoteText.Visibility = Visibility.Collapsed;
        EntryList.Visibility = Visibility.Collapsed;

        BthPS3Removal.Report report = null;
        string failure = null;
        try
        {
            report = await _preview();
        }
        catch (Exception ex)
        {
            SdlDiagLog.WriteLine("BTHPS3 removal preview failed: " + ex.GetType().Name + ": " + ex.Message);
            failure = ex.Message;
        }

        // The result is dropped if a newer preview started or the window closed during the await.
        if (generation != _generation || !IsLoaded)
            return;

        BusyPanel.Visibility = Visibility.Collapsed;
        RefreshButton.IsEnabled = true;

        if (report == null)
        {
            // failure is null only when the preview returned null without throwing; the message
            // then formats with an empty reason.
            ShowNote(string.Format(Strings.Instance.Status_DriverOperationFailed_Format, failure ?? string.Empty), true);
            return;
        }

        BthPS3Removal.Log(report);
        if (NoteFor(report) is { } note)
            ShowNote(note.Text, note.Caution);
        ShowEntries(RowsFor(report));
        // Remove becomes enabled only here, after a successful preview.
        ActionButton.IsEnabled = CanRemove(report);
    }

    private void ShowNote(string text, bool caution)
    {
        NoteText.Text = text;
        NoteText.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty,
            caution ? "SystemFillColorCautionBrush" : "TextFillColorSecondaryBrush");
        NoteText.Visibility = Visibility.Visible;
    }

    private void ShowEntries(IReadOnlyList<EntryRow> rows)
    {
        EntryList.ItemsSource = rows;
        EntryList.Visibility = rows.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void RefreshButton_Click(object sender, RoutedEventArgs e) => RunPreview();

    private void ActionButton_Click(object sender, RoutedEventArgs e)
    {
        _confirmed = true;
        // Setting DialogResult closes the modal window.
        DialogResult = true;
    }
}
