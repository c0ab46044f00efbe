using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PadForge.Common.Input;

namespace PadForge.ViewModels;

/// <summary>The keyboard-screen library the screens are taken from.</summary>
public partial class HidViewModel : ObservableObject
{
    /// <summary>The keyboard-map folder last committed, in full.</summary>
    [ObservableProperty] private string? _screenExtractorRoot;

    /// <summary>
    /// Takes a committed keyboard-map folder as the root the screens are taken from: it is saved
    /// in stored-path form and the resolved-folders line is refreshed. A blank path changes nothing.
    /// </summary>
    [RelayCommand]
    private void NavigateScreenExtractor(string? rootPath)
    {
        if (string.IsNullOrWhiteSpace(rootPath)) return;
        SettingsManager.Settings.KeyboardMapRoot = SettingsManager.MakeKeyboardMapStoredPath(rootPath);
        ScreenExtractorRoot = rootPath;
        SettingsManager.DeviceProfileChanged?.Invoke(null, EventArgs.Empty);
    }
}
