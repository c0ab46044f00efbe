using System.ComponentModel;
using PadForge.Common.Input;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PadForge.ViewModels;

// The live per-device config of the pad's selected device, and the reloads the main window runs
// after a paste.
public partial class PadViewModel
{
    /// <summary>The live config of the device selected in this pad; null when none is selected.</summary>
    [ObservableProperty] private DeviceSlotConfig? _deviceConfig;

    /// <summary>The live config of each device this pad has shown, by the device's instance guid.</summary>
    public Dictionary<Guid, DeviceSlotConfig> PerDeviceSlotConfigs { get; } = new();

    /// <summary>
    /// The live config of a device on this pad, made the first time the device is asked for from
    /// its saved config; each change is written back to the saved config the lighting feed reads.
    /// </summary>
    private DeviceSlotConfig DeviceSlotConfigFor(Guid device)
    {
        if (!PerDeviceSlotConfigs.TryGetValue(device, out var config))
        {
            PerDeviceSlotConfigs[device] = config = new DeviceSlotConfig();
            if (SavedDeviceSlotConfig(device, create: false) is { } saved)
                config.Load(saved);
            config.PropertyChanged += (_, e) => config.Store(() => SavedDeviceSlotConfig(device, create: true)!, e.PropertyName);
        }
        return config;
    }

    private DeviceSlotConfigData? SavedDeviceSlotConfig(Guid device, bool create)
    {
        var app = SettingsManager.Settings;
        var configs = app.DeviceSlotConfigs ?? Array.Empty<DeviceSlotConfigData>();
        var saved = configs.FirstOrDefault(c => c != null && c.SlotIndex == PadIndex && c.DeviceGuid == device);
        if (saved == null && create)
            app.DeviceSlotConfigs = configs.Append(saved = new DeviceSlotConfigData { SlotIndex = PadIndex, DeviceGuid = device }).ToArray();
        return saved;
    }

    /// <summary>Raised with each property change inside the current <see cref="DeviceConfig"/>.</summary>
    public event PropertyChangedEventHandler? ActiveDeviceConfigPropertyChanged;

    partial void OnDeviceConfigChanged(DeviceSlotConfig? oldValue, DeviceSlotConfig? newValue)
    {
        if (oldValue != null) oldValue.PropertyChanged -= OnActiveDeviceConfigPropertyChanged;
        if (newValue != null) newValue.PropertyChanged += OnActiveDeviceConfigPropertyChanged;
        OnMirrorEngageSelectedInputRefresh();
        RefreshLighting();
    }

    private void OnActiveDeviceConfigPropertyChanged(object? sender, PropertyChangedEventArgs e)
        => ActiveDeviceConfigPropertyChanged?.Invoke(sender, e);

    /// <summary>The audio-mirror engage input of the selected device, as recorded.</summary>
    public string MirrorEngageSelectedInput => DeviceConfig?.AudioMirrorEngageButton ?? string.Empty;

    /// <summary>Re-announces the engage input after it was recorded into <see cref="DeviceConfig"/>.</summary>
    public void OnMirrorEngageSelectedInputRefresh() => OnPropertyChanged(nameof(MirrorEngageSelectedInput));

    /// <summary>
    /// Re-reads the slot's rumble-audio settings, which live in the device configs: each device's
    /// live config is made again from its saved one.
    /// </summary>
    public void ReloadRumbleAudio()
    {
        PerDeviceSlotConfigs.Clear();
        DeviceConfig = SelectedMappedDevice == null ? null : DeviceSlotConfigFor(SelectedMappedDevice.InstanceGuid);
    }

    /// <summary>
    /// Re-reads the slot's keep-awake settings. This view model keeps no keep-awake state of its
    /// own yet, so there is nothing to re-read here.
    /// </summary>
    public void ReloadKeepAwake() { }

    /// <summary>
    /// Copies the pad's touchpad gesture settings to the active device. No touchpad gesture store
    /// exists in the view models or the device config yet, so nothing is copied.
    /// </summary>
    public void SyncTouchpadGestureSettingsToActiveDevice() { }
}
