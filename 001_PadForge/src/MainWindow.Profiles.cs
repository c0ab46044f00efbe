using System;
using System.IO;
using System.Linq;
using PadForge.Common.Input;
using PadForge.Services;
using PadForge.ViewModels;
using PadForge.Views;
using Wpf.Ui.Controls;
using Strings = PadForge.Resources.Strings.Strings;

namespace PadForge;

/// <summary>
/// The Profiles page's handlers: save the current settings as a profile, edit, load, delete and
/// export a profile, revert to the default settings, and the profile shortcuts.
/// </summary>
public partial class MainWindow : FluentWindow
{
    /// <summary>The file type an exported profile is written as (the profile's XML).</summary>
    internal const string ProfileFileExtension = ".xml";

    /// <summary>
    /// The profile selected on the Profiles page. With none selected, or with the default
    /// selected when <paramref name="allowDefault"/> is false, the status line says why and
    /// null is returned.
    /// </summary>
    private ProfileListItem? SelectedProfileOrHint(bool allowDefault)
    {
        var item = ProfilesPageView.SelectedProfile;
        if (item == null)
        {
            _viewModel.SetStatus(Strings.Instance.Profiles_SelectFirstHint);
            return null;
        }
        if (item.IsDefault && !allowDefault)
        {
            _viewModel.SetStatus(Strings.Instance.Profiles_DefaultLockedHint);
            return null;
        }
        return item;
    }

    /// <summary>
    /// Saves the slots, assignments, pad settings and macros in use as a new profile, named and
    /// given executables in the profile dialog.
    /// </summary>
    private void OnSaveAsProfile(object? sender, EventArgs e)
    {
        var s = Strings.Instance;
        var dialog = new ProfileDialog(s.Profiles_SaveAs, s.Profiles_Description, s.ProfileDialog_DefaultName,
            Enumerable.Empty<string>(), 0) { Owner = this };
        if (dialog.ShowDialog() != true) return;

        _inputService!.RefreshProfileTopology();
        var profile = _inputService.Snapshot();
        profile.Id = Guid.NewGuid().ToString("N");
        profile.Name = dialog.ProfileName;
        profile.ExecutableNames = string.Join("|", dialog.ExecutablePaths);
        profile.PollingOverrideMs = dialog.PollingOverrideMs;
        _settingsService!.AddProfile(profile);
        _viewModel.StatusText = string.Format(s.Status_ProfileCreated_Format, profile.Name);
    }

    /// <summary>Renames the selected profile and changes its executables.</summary>
    private void OnEditProfile(object? sender, EventArgs e)
    {
        var item = SelectedProfileOrHint(allowDefault: false);
        var profile = item == null ? null : SettingsManager.Profiles.Find(p => p.Id == item.Id);
        if (item == null || profile == null) return;

        var s = Strings.Instance;
        var dialog = new ProfileDialog(s.Profiles_Edit, s.Profiles_Description, profile.Name,
            profile.ExecutableNames.Split('|', StringSplitOptions.RemoveEmptyEntries), profile.PollingOverrideMs) { Owner = this };
        if (dialog.ShowDialog() != true) return;

        // A new name must not be another profile's; keeping its own name is fine.
        string name = dialog.ProfileName;
        if (!string.Equals(name, profile.Name, StringComparison.OrdinalIgnoreCase))
            name = SettingsManager.UniqueProfileName(name);
        profile.Name = name;
        profile.ExecutableNames = string.Join("|", dialog.ExecutablePaths);
        profile.PollingOverrideMs = dialog.PollingOverrideMs;

        item.Name = profile.Name;
        item.ExecutablePaths = profile.ExecutableNames;
        item.Executables = InputService.FormatExePaths(profile.ExecutableNames);
        if (item.IsActive)
            _viewModel.Settings.ActiveProfileInfo = profile.Name;
        _settingsService!.MarkDirty();
        _viewModel.StatusText = string.Format(s.Status_ProfileUpdated_Format, profile.Name);
    }

    /// <summary>Loads the selected profile (the default row reverts to the default settings).</summary>
    private void OnLoadProfile(object? sender, EventArgs e)
    {
        var item = SelectedProfileOrHint(allowDefault: true);
        if (item == null) return;
        ActivateProfileFromSwitcher(item);
    }

    /// <summary>
    /// Deletes the selected profile after a confirm. A loaded profile is left first: the
    /// default settings come back.
    /// </summary>
    private void OnDeleteProfile(object? sender, EventArgs e)
    {
        var item = SelectedProfileOrHint(allowDefault: false);
        if (item == null) return;

        var s = Strings.Instance;
        if (!ConfirmDialog.Show(this, s.Profiles_DeleteConfirmTitle,
                string.Format(s.Profiles_DeleteConfirm_Format, item.Name), s.Common_Delete))
            return;

        if (SettingsManager.ActiveProfileId == item.Id)
            OnRevertToDefault(this, EventArgs.Empty);

        SettingsManager.Profiles.RemoveAll(p => p.Id == item.Id);
        _viewModel.Settings.ProfileItems.Remove(item);
        _settingsService!.MarkDirty();
        _viewModel.StatusText = string.Format(s.Status_ProfileDeleted_Format, item.Name);
    }

    /// <summary>Writes the selected profile to a file the user picks.</summary>
    private void OnExportProfile(object? sender, EventArgs e)
    {
        var item = SelectedProfileOrHint(allowDefault: false);
        if (item?.IsActive == true) _inputService!.KeepActiveProfile();
        var profile = item == null ? null : SettingsManager.Profiles.Find(p => p.Id == item.Id);
        if (profile == null) return;

        var s = Strings.Instance;
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = s.ManageProfiles_ExportTitle,
            Filter = string.Format(s.FileDialog_ProfileFilter_Format, ProfileFileExtension),
            DefaultExt = ProfileFileExtension,
            FileName = SafeFileName(profile.Name) + ProfileFileExtension
        };
        if (dialog.ShowDialog(this) != true) return;

        try
        {
            profile.WriteFile(dialog.FileName);
            _viewModel.StatusText = string.Format(s.Status_ProfileExported_Format, dialog.FileName);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            _viewModel.SetStatus(string.Format(s.ManageProfiles_StatusExportFailed_Format, ex.Message), isError: true);
        }
    }

    /// <summary>The name with every character a file name can't hold replaced by '_'.</summary>
    internal static string SafeFileName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var chars = (string.IsNullOrWhiteSpace(name) ? "Profile" : name.Trim())
            .Select(c => Array.IndexOf(invalid, c) >= 0 ? '_' : c).ToArray();
        return new string(chars);
    }

    /// <summary>
    /// Leaves the loaded profile (its edits kept in it): the default settings kept when it was
    /// loaded come back. With no profile loaded nothing changes.
    /// </summary>
    private void OnRevertToDefault(object? sender, EventArgs e)
    {
        if (_inputService?.RevertToDefault() == true)
            _inputService.RefreshDeviceList();
        _settingsService?.MarkDirty();
        _viewModel.StatusText = Strings.Instance.Status_ProfileRevertedDefault;
    }

    // No file shows the starter gallery's profiles or the Workshop and community services, so
    // these entries say so on the status line.

    private void OnBrowseStarterProfiles(object? sender, EventArgs e)
    {
        _viewModel.SetStatus(Strings.Instance.Status_StartersUnavailable);
    }

    private void OnBrowseCommunityConfigs(object? sender, EventArgs e)
    {
        _viewModel.SetStatus(_viewModel.Settings.EnableCommunityConfigLookup
            ? Strings.Instance.Status_WorkshopUnavailable
            : Strings.Instance.Status_WorkshopUpdatesOptInRequired);
    }

    private void OnClearWorkshopCache(object? sender, EventArgs e)
    {
        _viewModel.SetStatus(Strings.Instance.Status_WorkshopUnavailable);
    }

    private void OnCheckWorkshopUpdates(object? sender, EventArgs e)
    {
        _viewModel.SetStatus(_viewModel.Settings.EnableCommunityConfigLookup
            ? Strings.Instance.Status_WorkshopUnavailable
            : Strings.Instance.Status_WorkshopUpdatesOptInRequired);
    }

    /// <summary>Adds the saved profile shortcuts to the Profiles page's list.</summary>
    private void LoadProfileShortcuts()
    {
        foreach (var shortcut in SettingsManager.Settings.ProfileShortcuts ?? Array.Empty<string>())
            if (!string.IsNullOrWhiteSpace(shortcut))
                _viewModel.Settings.ProfileShortcuts.Add(shortcut);
    }

    /// <summary>Keeps the Profiles page's shortcuts in the settings, saved with them.</summary>
    private void SaveProfileShortcuts()
    {
        SettingsManager.Settings.ProfileShortcuts = _viewModel.Settings.ProfileShortcuts.ToArray();
        _settingsService?.MarkDirty();
    }
}
