/*
 * Builds an import preview from a ForeignImportResult: the constructor fills the source and tool
 * label, a preview profile name, clean/partial/skipped counts, a single note line and a report
 * list sorted worst-first. The Import button is enabled only when the result has slots.
 * Import_Click hands the profile to ImportSink, stores the returned name and closes with
 * DialogResult true. Cancel and the header close button close with DialogResult false. ImportSink
 * must be set before Import is clicked, or the click closes the dialog as cancelled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using PadForge.Common.ConfigImport;
using PadForge.Resources;
using Strings = PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.SteamWorkshop.Translation;

namespace PadForge.Views
{
    /// <summary>
    /// Asks about importing another tool's configuration profile, shows the per-entry translation
    /// report, and hands the chosen import to <see cref="ImportSink"/>.
    /// </summary>
    public partial class ImportConfigDialog : Wpf.Ui.Controls.FluentWindow
    {
        /// <summary>
        /// Kept so Import_Click works on the same profile and HasSlots value the dialog displayed.
        /// </summary>
        private readonly ForeignImportResult _result;

        /// <summary>
        /// Saves the translated profile and returns the name actually used. When no sink is set,
        /// Import counts as a cancel.
        /// </summary>
        public Func<ProfileData, bool, string?>? ImportSink { get; set; }

        /// <summary>
        /// The name returned by <see cref="ImportSink"/> once the user confirms the dialog, or null if
        /// they cancelled.
        /// </summary>
        public string? ImportedProfileName { get; private set; }

        public ImportConfigDialog(string path, ForeignImportResult result)
        {
            InitializeComponent();
            // Checked before any label is filled, since every step below dereferences result.
            _result = result ?? throw new ArgumentNullException(nameof(result));

            // The custom title bar replaced the native one, so there's no system caption to grab.
            MouseLeftButtonDown += (_, _) =>
            {
                // DragMove throws when the left button is no longer pressed. Swallowing every
                // exception keeps a stray click from crashing the dialog.
                try { DragMove(); } catch { /* ignore */ }
            };

            SourceText.Text = string.Format(CultureInfo.CurrentCulture,
                Strings.Strings.Instance.Import_Source_Format, Path.GetFileName(path), result.ToolName);
            // This is only a preview of the name. The sink may save under a different one, so
            // ImportedProfileName is taken from the sink's return value.
            ProfileNameText.Text = string.Format(CultureInfo.CurrentCulture,
                Strings.Strings.Instance.Import_ProfileName_Format, PreviewName(result));

            StatCleanNum.Text = result.Report.CleanCount.ToString(CultureInfo.CurrentCulture);
            StatPartialNum.Text = result.Report.PartialCount.ToString(CultureInfo.CurrentCulture);
            StatSkippedNum.Text = result.Report.SkippedCount.ToString(CultureInfo.CurrentCulture);

            var notes = new List<string>();
            // With no slots, only the nothing-to-import note appears, and the start, run and
            // device notes are skipped.
            if (!result.HasSlots)
            {
                notes.Add(Strings.Strings.Instance.Import_NothingToImport);
            }
            else
            {
                if (result.Starts.Count > 0)
                    notes.Add(string.Format(CultureInfo.CurrentCulture,
                        Strings.Strings.Instance.Import_NoteStarts_Format, string.Join(", ", result.Starts)));
                if (result.Runs.Count > 0)
                    notes.Add(string.Format(CultureInfo.CurrentCulture,
                        Strings.Strings.Instance.Import_NoteRuns_Format, string.Join(", ", result.Runs)));
                if (result.ReadsController)
                    notes.Add(Strings.Strings.Instance.Import_NoteController);
                // If both keyboard and mouse are read, one sentence names both merged devices. If
                // exactly one is read, the single-device format picks its name. For example,
                // ReadsKeyboard true and ReadsMouse false gives the AssignsOne text with the
                // keyboards-merged string. If neither is read, no device note is added.
                if (result.ReadsKeyboard && result.ReadsMouse)
                    notes.Add(string.Format(CultureInfo.CurrentCulture,
                        Strings.Strings.Instance.Import_NoteAssignsTwo_Format,
                        Strings.Strings.Instance.Devices_AllKeyboardsMerged,
                        Strings.Strings.Instance.Devices_AllMiceMerged));
                else if (result.ReadsKeyboard || result.ReadsMouse)
                    notes.Add(string.Format(CultureInfo.CurrentCulture,
                        Strings.Strings.Instance.Import_NoteAssignsOne_Format,
                        result.ReadsKeyboard
                            ? Strings.Strings.Instance.Devices_AllKeyboardsMerged
                            : Strings.Strings.Instance.Devices_AllMiceMerged));
            }
            // Notes form one space-separated paragraph, and an empty list collapses the text
            // block.
            NoteText.Text = string.Join(" ", notes);
            NoteText.Visibility = notes.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            // Import_Click still checks HasSlots, so the button state is not the only guard.
            ImportButton.IsEnabled = result.HasSlots;
            ReportList.ItemsSource = BuildRows(result.Report);
        }

        /// <summary>
        /// Worst-first (skipped, partial, clean), so what needs attention leads the list.
        /// </summary>
        internal static List<ImportReportRow> BuildRows(TranslationReport report) =>
            report.Entries
                .OrderBy(e => e.Status switch
                {
                    TranslationStatus.Unmapped => 0,
                    TranslationStatus.Partial => 1,
                    _ => 2,
                })
                .Select(e => new ImportReportRow
                {
                    Source = e.SourcePath,
                    Target = e.Binding,
                    Reason = ReasonText(e),
                    DotBrush = e.Status switch
                    {
                        TranslationStatus.Clean => WorkshopManifestRowItem.CleanBrush,
                        TranslationStatus.Partial => WorkshopManifestRowItem.PartialBrush,
                        _ => WorkshopManifestRowItem.SkippedBrush,
                    },
                })
                .ToList();

        /// <summary>
        /// The name the profile is expected to be saved as, made unique against the existing profiles
        /// by <see cref="PadForge.Common.Input.SettingsManager.UniqueProfileName"/>.
        /// </summary>
        internal static string PreviewName(ForeignImportResult result) =>
            PadForge.Common.Input.SettingsManager.UniqueProfileName(result.Profile?.Name);

        /// <summary>
        /// Returns null when there is no reason key, and the plain localized string when there are
        /// no arguments. Otherwise it formats the string with the current culture. If a placeholder
        /// has no matching argument, for example {1} with a single argument, the FormatException is
        /// caught and the unformatted string is returned.
        /// </summary>
        internal static string? ReasonText(TranslationEntry entry)
        {
            if (string.IsNullOrEmpty(entry.ReasonKey)) return null;
            string reason = Strings.Strings.Get(entry.ReasonKey);
            // This property pattern treats a null argument list and an empty one alike.
            if (entry.ReasonArgs is not { Count: > 0 }) return reason;
            try { return string.Format(CultureInfo.CurrentCulture, reason, entry.ReasonArgs.Cast<object>().ToArray()); }
            catch (FormatException) { return reason; }
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            if (ImportSink is null || !_result.HasSlots)
            {
                DialogResult = false;
                return;
            }

            // The sink's result, which may be null, becomes ImportedProfileName. Setting
            // DialogResult then closes a window opened with ShowDialog.
            ImportedProfileName = ImportSink(_result.Profile, false);
            DialogResult = true;
        }

        /// <summary>
        /// Both close paths leave ImportedProfileName null, which callers can read as a cancel.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;

        private void HeaderClose_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
