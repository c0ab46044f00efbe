using PadForge.ViewModels;

namespace PadForge.Services;

/// <summary>
/// The view models' share of the settings file: the settings page's values travel with
/// <see cref="AppSettingsData"/>.
/// </summary>
public partial class SettingsService
{
    private readonly MainViewModel? _viewModel;

    /// <summary>Loads into and saves from <paramref name="viewModel"/> as well as the settings manager.</summary>
    public SettingsService(MainViewModel viewModel, string? settingsFilePath = null)
        : this(settingsFilePath)
    {
        _viewModel = viewModel;
    }

    partial void ApplyToViewModels(SettingsFileData data)
    {
        _viewModel?.Settings.LoadFrom(data.AppSettings ?? new AppSettingsData());
    }

    partial void CollectFromViewModels(SettingsFileData data)
    {
        if (_viewModel == null) return;
        data.AppSettings ??= new AppSettingsData();
        _viewModel.Settings.SaveTo(data.AppSettings);
    }
}
