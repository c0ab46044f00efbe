using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;

namespace PadForge.ViewModels;

// The pad page's lighting section: the selected device's lighting settings (DeviceConfig), its
// key colours and LED strips over the light map of the peripherals linked to it, the palettes,
// and the microphones the mute LED can follow.
public partial class PadViewModel
{
    private RelayCommand<ObservableCollection<LightbarPaletteEntry>>? _addPaletteColor, _resetPalette;
    private RelayCommand<LightbarPaletteEntry>? _removePaletteColor;
    private IReadOnlyList<MicLedDeviceItem>? _micLedDevices;

    /// <summary>The per-key (or per-zone) colours of the selected device's linked lights.</summary>
    public KeyColorsCardViewModel KeyColors { get; } = new();

    /// <summary>The lengths of the LED strips the selected device's linked lights declare.</summary>
    public LedStripsCardViewModel LedStrips { get; } = new();

    /// <summary>The path whose lights the key-light map learns: the selected device's per-light path; null when it has none.</summary>
    internal OutputPath? KeyLightsPath { get; private set; }

    /// <summary>Whether the selected device has linked lights whose keys can be learnt.</summary>
    public bool CanMapKeyLights => KeyLightsPath != null;

    /// <summary>Adds a white colour to a palette.</summary>
    public RelayCommand<ObservableCollection<LightbarPaletteEntry>> AddPaletteColorCommand =>
        _addPaletteColor ??= new(palette => palette?.Add(new LightbarPaletteEntry(0xFF, 0xFF, 0xFF)));

    /// <summary>Puts the default palette back (<see cref="Ds4EffectSynthesizer.DefaultPalette"/>).</summary>
    public RelayCommand<ObservableCollection<LightbarPaletteEntry>> ResetPaletteCommand =>
        _resetPalette ??= new(palette =>
        {
            if (palette == null) return;
            palette.Clear();
            foreach (int rgb in Ds4EffectSynthesizer.DefaultPalette)
                palette.Add(new LightbarPaletteEntry((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb));
        });

    /// <summary>Takes a colour out of whichever palette of the selected device holds it.</summary>
    public RelayCommand<LightbarPaletteEntry> RemovePaletteColorCommand =>
        _removePaletteColor ??= new(entry =>
        {
            if (entry == null || DeviceConfig == null) return;
            if (!DeviceConfig.LightbarPalette.Remove(entry)) DeviceConfig.LightbarInputReactivePalette.Remove(entry);
        });

    /// <summary>The modes the lighting mode picker offers: the lightbar modes, then the audio ones.</summary>
    public IReadOnlyList<TelemetryChoice<string>> LightingModes { get; } =
        Enum.GetNames<LightbarMode>().Concat(Enum.GetNames<AudioLightbarMode>().Select(m => "Audio" + m))
            .Select(key => new TelemetryChoice<string>(key, () => PadForge.Resources.Strings.Strings.Get("Pad_Lighting_Mode_" + key))).ToList();

    /// <summary>The mode picked: an audio mode turns audio lighting on with it, a lightbar mode turns it off.</summary>
    public string? LightingMode
    {
        get => DeviceConfig is not { } cfg ? null : cfg.AudioLightbarEnabled ? "Audio" + cfg.AudioLightbarMode : cfg.LightbarMode.ToString();
        set
        {
            if (DeviceConfig is not { } cfg || value == null) return;
            if (value.StartsWith("Audio", StringComparison.Ordinal) && Enum.TryParse<AudioLightbarMode>(value[5..], out var audio))
                (cfg.AudioLightbarMode, cfg.AudioLightbarEnabled) = (audio, true);
            else if (Enum.TryParse<LightbarMode>(value, out var mode))
                (cfg.LightbarMode, cfg.AudioLightbarEnabled) = (mode, false);
            OnPropertyChanged();
        }
    }

    /// <summary>The screens the screen colour can be read from, the saved one kept when it is gone.</summary>
    public IReadOnlyList<ScreenDisplayChoice> ScreenDisplays => ScreenDisplayChoice.ListFor(DeviceConfig?.ScreenColorDisplay);

    /// <summary>The microphones the mute LED can follow (Windows' active capture devices), read once.</summary>
    public IReadOnlyList<MicLedDeviceItem> MicLedDevices => _micLedDevices ??= ReadMicrophones();

    private static IReadOnlyList<MicLedDeviceItem> ReadMicrophones()
    {
        if (!OperatingSystem.IsWindows()) return [];
        try
        {
            using var enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();
            return enumerator.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Capture, NAudio.CoreAudioApi.DeviceState.Active)
                .Select(d => new MicLedDeviceItem(d.ID, d.FriendlyName)).ToList();
        }
        catch (Exception) { return []; }
    }

    /// <summary>The slot's lit devices with the route and state of each light (<see cref="LightingRouteRow"/>).</summary>
    public IReadOnlyList<LightingRouteRow> LightingRoutes { get; private set; } = [];

    /// <summary>Takes up the lighting status of the slot over the backends' reading, when it reads differently.</summary>
    internal void ShowLightingRoutes(DirectSnapshot units)
    {
        var rows = LightingRouteRow.Of(PadIndex, units,
            device => MappedDevices.FirstOrDefault(d => d.InstanceGuid == device)?.DeviceName ?? device.ToString());
        if (rows.SequenceEqual(LightingRoutes)) return;
        LightingRoutes = rows;
        OnPropertyChanged(nameof(LightingRoutes));
    }

    /// <summary>
    /// The lighting cards follow the selected device: its config, the light map of the
    /// peripherals the link table gives it, and the slot's shift layers.
    /// </summary>
    public void RefreshLighting()
    {
        var links = SelectedMappedDevice is { } device ? PeripheralOutputs.Links.For(device.InstanceGuid) : null;
        var map = PeripheralLightMaps.ForRow(links, out var path);
        KeyLightsPath = map is { HasKeys: true } ? path : null;
        KeyColors.Attach(DeviceConfig, map, LayerTabs);
        LedStrips.Attach(DeviceConfig, PeripheralLightMaps.WithStrips(links?.Lighting));
        OnPropertyChanged(nameof(CanMapKeyLights));
        OnPropertyChanged(nameof(ScreenDisplays));
        OnPropertyChanged(nameof(LightingMode));
    }
}
