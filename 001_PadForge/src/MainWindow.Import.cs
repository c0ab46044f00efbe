using System;
using System.Linq;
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
        /// Asks for an exported PadForge profile or another tool's configuration file and imports
        /// it as a profile.
        /// </summary>
        private void OnImportProfile(object sender, EventArgs e)
        {
            var s = PadForge.Resources.Strings.Strings.Instance;
            string all = "*" + ProfileFileExtension + ";*.json;*.rewasd;*.vdf";
            string own = string.Join("|", string.Format(s.FileDialog_ProfileFilter_Format, ProfileFileExtension).Split('|').Take(2));
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = s.ManageProfiles_ImportFromFileTitle,
                Filter = $"{s.Profiles_ImportFilterAll} ({all})|{all}|{own}|{s.FileDialog_ForeignProfileFilter}",
                CheckFileExists = true
            };
            if (dialog.ShowDialog(this) != true) return;
            ImportProfileFromFile(dialog.FileName);
        }

        /// <summary>
        /// A profile PadForge exported is added as it is. Another tool's file is translated, what
        /// the translation made of it is shown, and the profile is added when the user confirms;
        /// a refused file shows its reason in the same dialog, with nothing to import.
        /// </summary>
        private void ImportProfileFromFile(string path)
        {
            if (string.Equals(System.IO.Path.GetExtension(path), ProfileFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                ImportExportedProfile(path);
                return;
            }
            var result = ForeignProfileImport.Read(path);
            var dialog = new ImportConfigDialog(path, result) { Owner = this };
            dialog.ImportSink = (profile, _) => _settingsService.AddProfile(profile);
            if (dialog.ShowDialog() != true || dialog.ImportedProfileName == null)
            {
                if (!result.HasSlots)
                    _viewModel.StatusText = PadForge.Resources.Strings.Strings.Instance.Status_ProfileImportFailed;
                return;
            }
            _viewModel.StatusText = string.Format(PadForge.Resources.Strings.Strings.Instance.Status_ProfileImported_Format, dialog.ImportedProfileName);
        }

        private void ImportExportedProfile(string path)
        {
            var s = PadForge.Resources.Strings.Strings.Instance;
            try
            {
                string name = _settingsService.ImportProfileFile(path);
                _viewModel.StatusText = string.Format(s.Status_ProfileImported_Format, name);
            }
            catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException or InvalidOperationException or System.Xml.XmlException)
            {
                _viewModel.SetStatus(string.Format(s.ManageProfiles_StatusImportFileFailed_Format, ex.Message), isError: true);
            }
        }
    }
}
