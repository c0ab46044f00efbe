/*
 * Runs the HIDMaestro removal dialog in two modes. Confirm passes a preview delegate, starts a
 * preview once the window loads, blocks in ShowDialog, and then reads the checkbox state and the
 * confirmation flag. Each preview awaits the delegate, drops results that a newer run has
 * replaced, and then fills the note, program list and entry list through RowsFor and CanRemove.
 * ShowReport passes no delegate, hides the preview controls and fills the entry list once from a
 * finished report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using HIDMaestro;
using PadForge.Engine;
using PadForge.Resources.Strings;
using PadForge.Services;
using Wpf.Ui.Controls;

namespace PadForge.Views;

/// <summary>
/// Modal dialog for removing the HIDMaestro driver.
///
/// Two uses, one look:
///   - Confirm(preview): live removal preview. The enumeration can take a few seconds,
///     so a busy indicator shows while it runs and the UI is only updated from the
///     awaited result.
///   - ShowReport(report): post-run result. Only entries that could not be removed are
///     listed. Close only, no preview controls.
/// </summary>
public partial class UninstallHIDMaestroDialog : FluentWindow
{
    private readonly Func<bool, Task<HMUninstallReport>>? _preview;
    /// <summary>
    /// Each RunPreview increments this counter and keeps its own copy. A result is applied only if
    /// the counter has not moved since. For example, preview 1 is still in flight when a toggle
    /// starts preview 2 and the counter becomes 2; when preview 1 finishes, its copy (1) no longer
    /// matches, so it returns without touching the UI.
    /// </summary>
    private int _generation;
    /// <summary>
    /// Only ActionButton_Click sets this flag, so closing the dialog any other way leaves it false.
    /// </summary>
    private bool _confirmed;

    private UninstallHIDMaestroDialog(Func<bool, Task<HMUninstallReport>>? preview)
    {
        _preview = preview;
        InitializeComponent();

        // Borderless window: dragging anywhere moves it.
        MouseLeftButtonDown += (_, __) => { try { DragMove(); } catch { } };

        Title = Strings.Instance.HIDMaestroUninstall_Title;
        // Focus starts on the cancel/close button, not on the action button.
        Loaded += (_, _) => CancelButton.Focus();
    }

    public static bool Confirm(Window? owner, Func<bool, Task<HMUninstallReport>> preview, out bool includeUsbip)
    {
        var dlg = new UninstallHIDMaestroDialog(preview);
        Place(dlg, owner);
        // The preview starts only after Loaded. This matters because RunPreview drops its result
        // when IsLoaded is false.
        dlg.Loaded += (_, _) => dlg.RunPreview();
        dlg.ShowDialog();
        // This is read after the window has closed. It reports the checkbox's last state even when
        // the user did not confirm.
        includeUsbip = dlg.IncludeUsbipBox.IsChecked == true;
        return dlg._confirmed;
    }

    public static void ShowReport(Window? owner, HMUninstallReport report, string statusLine)
    {
        // A null delegate marks report mode. IncludeUsbipBox_Changed checks for it before starting
        // a preview.
        var dlg = new UninstallHIDMaestroDialog(null);
        Place(dlg, owner);

        dlg.MessageText.Text = statusLine;
        dlg.UsbipPanel.Visibility = Visibility.Collapsed;
        dlg.BusyPanel.Visibility = Visibility.Collapsed;
        dlg.RefreshButton.Visibility = Visibility.Collapsed;
        dlg.ActionButton.Visibility = Visibility.Collapsed;
        dlg.CancelButton.Content = Strings.Instance.Common_Close;

        dlg.ShowEntries(RowsFor(report));
        dlg.ShowDialog();
    }

    private static void Place(Window dlg, Window? owner)
    {
        if (owner != null)
        {
            dlg.Owner = owner;
        }
        else
        {
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }

    /// <summary>
    /// The rows for a report. A preview lists every entry; after a run only the
    /// <see cref="HMUninstallOutcome.Failed"/> entries are listed.
    /// </summary>
    internal static IReadOnlyList<EntryRow> RowsFor(HMUninstallReport report)
    {
        var rows = new List<EntryRow>();
        foreach (var entry in report.Entries)
        {
            // In a post-run report, entries that did not fail are skipped, so a fully successful
            // run yields no rows.
            if (!report.IsPreview && entry.Outcome != HMUninstallOutcome.Failed)
            {
                continue;
            }
            // KeptShared and Failed entries get a format string. Failed uses the cannot-read
            // wording in a preview and the not-removed wording after a run. Every other outcome
            // gets no detail.
            var detail = entry.Outcome switch
            {
                HMUninstallOutcome.KeptShared => Strings.Instance.HIDMaestroUninstall_Stays_Format,
                HMUninstallOutcome.Failed => report.IsPreview
                    ? Strings.Instance.HIDMaestroUninstall_CannotRead_Format
                    : Strings.Instance.HIDMaestroUninstall_NotRemoved_Format,
                _ => null,
            };
            // Detail is filled in only when there is both a format and a non-empty Reason. A
            // Failed entry with an empty Reason shows no detail line.
            rows.Add(new EntryRow
            {
                Kind = entry.Kind,
                Location = entry.Location,
                Detail = detail != null && !string.IsNullOrEmpty(entry.Reason)
                    ? string.Format(detail, entry.Reason)
                    : null,
            });
        }
        return rows;
    }

    /// <summary>True when the preview would remove something or has entries that failed.</summary>
    internal static bool CanRemove(HMUninstallReport? report) => report != null
        && report.Status != HMUninstallStatus.Busy
        && report.Entries.Any(e => e.Outcome is HMUninstallOutcome.WouldRemove or HMUninstallOutcome.Failed);

    private async void RunPreview()
    {
        var generation = ++_generation;

        // The action, refresh and checkbox controls are disabled while the delegate runs. Only a
        // result that passes the generation check re-enables them.
        ActionButton.IsEnabled = false;
        RefreshButton.IsEnabled = false;
        IncludeUsbipBox.IsEnabled = false;
        BusyPanel.Visibility = Visibility.Visible;

        // Nothing stale shows while the fresh list is in flight.
        NoteText.Visibility = Visibility.Collapsed;
        ProgramList.Visibility = Visibility.Collapsed;
        EntryList.Visibility = Visibility.Collapsed;

        HMUninstallReport? report = null;
        string? failure = null;
        try
        {
            // The delegate receives the current checkbox value, so toggling it yields a preview
            // with or without USBIP entries.
            report = await _preview!(IncludeUsbipBox.IsChecked == true);
        }
        catch (Exception ex)
        {
            SdlDiagLog.WriteLine($"HIDMAESTRO removal preview failed: {ex.GetType().Name}: {ex.Message}");
            // On an exception the report stays null, and the failure message is shown as a caution
            // note below.
            failure = ex.Message;
        }

        // A slower, older preview never repaints over a newer one.
        if (generation != _generation || !IsLoaded)
        {
            // Returning here leaves the busy state as it is. The newer run that replaced this one
            // restores the controls.
            return;
        }

        BusyPanel.Visibility = Visibility.Collapsed;
        RefreshButton.IsEnabled = true;
        IncludeUsbipBox.IsEnabled = true;

        if (report == null)
        {
            ShowNote(string.Format(Strings.Instance.Status_DriverOperationFailed_Format, failure ?? string.Empty), caution: true);
            return;
        }

        // Only a report that actually arrived is logged.
        HIDMaestroRemoval.Log(report);

        if (report.Status == HMUninstallStatus.Busy)
        {
            ShowNote(Strings.Instance.HIDMaestroUninstall_Blocked, caution: true);
            // The Busy status lists the running programs by name, and CanRemove keeps the action
            // button disabled.
            ProgramList.ItemsSource = report.RunningPrograms
                .Select(p => HIDMaestroRemoval.ProgramName(p, true))
                .ToList();
            ProgramList.Visibility = Visibility.Visible;
        }
        else if (!CanRemove(report))
        {
            // Nothing to remove.
            ShowNote(Strings.Instance.HIDMaestroUninstall_Nothing, caution: false);
        }

        ShowEntries(RowsFor(report));
        ActionButton.IsEnabled = CanRemove(report);
    }

    private void ShowNote(string text, bool caution)
    {
        NoteText.Text = text;
        // A resource reference, unlike a fixed brush, lets the text color follow theme resource
        // changes.
        NoteText.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty,
            caution ? "SystemFillColorCautionBrush" : "TextFillColorSecondaryBrush");
        NoteText.Visibility = Visibility.Visible;
    }

    private void ShowEntries(IReadOnlyList<EntryRow> rows)
    {
        EntryList.ItemsSource = rows;
        // An empty row list hides the list entirely instead of showing an empty box.
        EntryList.Visibility = rows.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void IncludeUsbipBox_Changed(object sender, RoutedEventArgs e)
    {
        // The guard keeps report mode, and any change made before the window loads, from starting
        // a preview.
        if (_preview != null && IsLoaded)
        {
            RunPreview();
        }
    }

    private void RefreshButton_Click(object sender, RoutedEventArgs e) => RunPreview();

    private void ActionButton_Click(object sender, RoutedEventArgs e)
    {
        _confirmed = true;
        // Setting DialogResult closes the window and ends ShowDialog. Confirm reports _confirmed
        // rather than this value.
        DialogResult = true;
    }

    /// <summary>Plain-data projection of one <see cref="HMUninstallEntry"/> row.</summary>
    public sealed class EntryRow
    {
        /// <summary>
        /// Kind and Location are copied directly from the entry. Detail is already formatted by
        /// RowsFor.
        /// </summary>
        public string Kind { get; init; }
        public string Location { get; init; }
        public string? Detail { get; init; }
    }
}
