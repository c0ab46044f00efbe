using System;
using System.Windows;
using PadForge.Common.ConfigImport;
using PadForge.Services;
using PadForge.ViewModels;
using PadForge.Views;

namespace PadForge
{
    public partial class MainWindow
    {
        // ========================================================
        // Profile import from other tools
        // ========================================================

        /// <summary>
        /// Asks for another tool's configuration file and imports it as a profile.
        /// </summary>
        private void OnImportProfile(object sender, EventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = PadForge.Resources.Strings.Strings.Instance.FileDialog_ForeignProfileFilter,
                CheckFileExists = true
            };
            if (dialog.ShowDialog(this) != true) return;
            ImportProfileFromFile(dialog.FileName);
        }

        /// <summary>
        /// Translates the file, shows what the translation made of it, and adds the profile when the
        /// user confirms. A refused file shows its reason in the same dialog, with nothing to import.
        /// </summary>
        private void ImportProfileFromFile(string path)
        {
            var result = ForeignProfileImport.Read(path);
            var dialog = new ImportConfigDialog(path, result) { Owner = this };
            dialog.ImportSink = (profile, _) =>
            {
                string name = ForeignProfileImport.Add(profile);
                var item = new ProfileListItem
                {
                    Id = profile.Id,
                    Name = name,
                    Executables = Services.InputService.FormatExePaths(profile.ExecutableNames),
                    ExecutablePaths = profile.ExecutableNames
                };
                // Counts come from the imported profile's own slot data, as for a new profile.
                Services.SettingsService.UpdateTopologyCounts(item, profile.SlotCreated, profile.SlotControllerTypes);
                _viewModel.Settings.ProfileItems.Add(item);
                _settingsService.MarkDirty();
                return name;
            };
            if (dialog.ShowDialog() != true || dialog.ImportedProfileName == null)
            {
                if (!result.HasSlots)
                    _viewModel.StatusText = PadForge.Resources.Strings.Strings.Instance.Status_ProfileImportFailed;
                return;
            }
            _viewModel.StatusText = string.Format(PadForge.Resources.Strings.Strings.Instance.Status_ProfileImported_Format, dialog.ImportedProfileName);
        }
    }
}
