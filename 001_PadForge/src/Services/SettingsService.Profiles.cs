using PadForge.Common.ConfigImport;
using PadForge.Common.Input;
using PadForge.Resources.Strings;
using PadForge.ViewModels;

namespace PadForge.Services;

/// <summary>
/// The saved profiles as the Profiles page and the status bar's switcher show them, and the
/// profiles added from a file.
/// </summary>
public partial class SettingsService
{
    /// <summary>
    /// Lists the Default row, then each saved profile, and lights the active one (after a load,
    /// a reload or a reset).
    /// </summary>
    public void ShowProfiles()
    {
        if (_viewModel == null) return;
        var items = _viewModel.Settings.ProfileItems;
        items.Clear();
        items.Add(new ProfileListItem { Id = ProfileListItem.DefaultProfileId, Name = Strings.Instance.Profile_Default });
        foreach (var profile in SettingsManager.Profiles)
            if (profile != null) items.Add(ListItemFor(profile));
        ShowActiveProfile(_viewModel.Settings);
    }

    /// <summary>The list row of a saved profile: its name, programs and slot counts.</summary>
    public static ProfileListItem ListItemFor(ProfileData profile)
    {
        var item = new ProfileListItem
        {
            Id = profile.Id,
            Name = profile.Name,
            Executables = InputService.FormatExePaths(profile.ExecutableNames),
            ExecutablePaths = profile.ExecutableNames
        };
        UpdateTopologyCounts(item, profile.SlotCreated, profile.SlotControllerTypes);
        return item;
    }

    /// <summary>
    /// Lights the active profile's row (the Default row while none is loaded) and names it as
    /// the active profile, on the page and on the status bar's pill.
    /// </summary>
    public static void ShowActiveProfile(SettingsViewModel settings)
    {
        var id = SettingsManager.ActiveProfileId;
        foreach (var item in settings.ProfileItems)
            item.IsActive = id == null ? item.IsDefault : item.Id == id;
        settings.ActiveProfileInfo = SettingsManager.Profiles.Find(p => p != null && p.Id == id)?.Name
            ?? Strings.Instance.Profile_Default;
    }

    /// <summary>
    /// Adds a profile under a name no other profile has, lists it and marks the settings for
    /// saving; returns the name it got.
    /// </summary>
    public string AddProfile(ProfileData profile)
    {
        string name = ForeignProfileImport.Add(profile);
        _viewModel?.Settings.ProfileItems.Add(ListItemFor(profile));
        MarkDirty();
        return name;
    }

    /// <summary>
    /// Adds the profile of a file PadForge exported as a new profile, with an id of its own;
    /// returns the name it got. Throws when the file can't be read or holds no profile.
    /// </summary>
    public string ImportProfileFile(string path)
    {
        var profile = ProfileData.ReadFile(path);
        profile.Id = Guid.NewGuid().ToString("N");
        profile.MigrateLegacySchema();
        return AddProfile(profile);
    }
}
