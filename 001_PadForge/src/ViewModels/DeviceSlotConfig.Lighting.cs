using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using PadForge.Engine;

namespace PadForge.ViewModels;

// The lightbar, its effects, the peripheral lighting switch and the pad's own LEDs, as the pad
// page's lighting section edits them and the lighting feed reads them; each shares its name, type
// and default with DeviceSlotConfigData, where it is saved. The macro override is not saved.
public sealed partial class DeviceSlotConfig
{
    [ObservableProperty] private byte _lightbarRed;
    [ObservableProperty] private byte _lightbarGreen;
    [ObservableProperty] private byte _lightbarBlue = 0xFF;
    /// <summary>Whether the pad's own lightbar shows the colour these settings resolve to.</summary>
    [ObservableProperty] private bool _lightbarEnabled;
    /// <summary>Whether the peripherals linked to the device show it too.</summary>
    [ObservableProperty] private bool _peripheralLightingEnabled;
    [ObservableProperty] private PeripheralClaimLevel _peripheralClaimLevel;
    [ObservableProperty] private int _lightbarPeriodMs = 3000;
    [ObservableProperty] private bool _lightbarColorCycleSmooth = true;
    [ObservableProperty] private int _lightbarRainbowBrightness = 100;
    [ObservableProperty] private bool _screenColorSpread = true;
    [ObservableProperty] private byte _lightbarBatteryLowR = 255;
    [ObservableProperty] private byte _lightbarBatteryLowG;
    [ObservableProperty] private byte _lightbarBatteryLowB;
    [ObservableProperty] private byte _lightbarBatteryHighR;
    [ObservableProperty] private byte _lightbarBatteryHighG = 255;
    [ObservableProperty] private byte _lightbarBatteryHighB;
    [ObservableProperty] private int _lightbarInputDecayMs = 600;
    [ObservableProperty] private int _lightbarInputHoldMs;
    [ObservableProperty] private bool _lightbarInputRandomize = true;
    [ObservableProperty] private byte _inputReactiveR = 255;
    [ObservableProperty] private byte _inputReactiveG = 255;
    [ObservableProperty] private byte _inputReactiveB = 255;
    [ObservableProperty] private bool _audioLightbarEnabled;
    [ObservableProperty] private double _audioLightbarSensitivity = 4;
    [ObservableProperty] private AudioLightbarMode _audioLightbarMode;
    [ObservableProperty] private byte _audioLowR;
    [ObservableProperty] private byte _audioLowG = 255;
    [ObservableProperty] private byte _audioLowB;
    [ObservableProperty] private byte _audioMidR = 255;
    [ObservableProperty] private byte _audioMidG = 255;
    [ObservableProperty] private byte _audioMidB;
    [ObservableProperty] private byte _audioHighR = 255;
    [ObservableProperty] private byte _audioHighG;
    [ObservableProperty] private byte _audioHighB;
    [ObservableProperty] private double _audioLowToMidPercent = 33;
    [ObservableProperty] private double _audioMidToHighPercent = 66;
    [ObservableProperty] private double _audioCrossFadePercent = 5;
    [ObservableProperty] private MicLedMode _micLedMode;
    [ObservableProperty] private string _micLedFollowDeviceId = string.Empty;
    [ObservableProperty] private PlayerLedMode _playerLedMode;
    [ObservableProperty] private PlayerLedBrightness _playerLedBrightness;
    [ObservableProperty] private GuideLedMode _guideLedMode;
    [ObservableProperty] private int _guideLedBrightness = 100;

    // A macro's lightbar colour over the effect: shown fully until HoldEnd (for ever while Sticky),
    // then fading out until ExpiresAt. No start means no override.
    [ObservableProperty] private byte _macroOverrideR;
    [ObservableProperty] private byte _macroOverrideG;
    [ObservableProperty] private byte _macroOverrideB;
    [ObservableProperty] private DateTime _macroOverrideStartUtc;
    [ObservableProperty] private MacroLightbarHoldMode _macroOverrideHoldMode;
    [ObservableProperty] private DateTime _macroOverrideHoldEndUtc;
    [ObservableProperty] private DateTime _macroOverrideExpiresAtUtc;

    /// <summary>The colours the colour-cycle mode steps through.</summary>
    public ObservableCollection<LightbarPaletteEntry> LightbarPalette { get; } = new();

    /// <summary>The colours the input-reactive cycle mode flashes, in turn or at random.</summary>
    public ObservableCollection<LightbarPaletteEntry> LightbarInputReactivePalette { get; } = new();

    public DeviceSlotConfig()
    {
        WatchPalette(LightbarPalette, nameof(LightbarPalette));
        WatchPalette(LightbarInputReactivePalette, nameof(LightbarInputReactivePalette));
    }

    /// <summary>
    /// How much of the macro colour shows now (0 to 1): all of it from its start until its hold
    /// ends (a Sticky override holds until cleared), then less and less until it expires.
    /// </summary>
    public float ComputeMacroOverrideIntensity()
    {
        if (MacroOverrideStartUtc == default) return 0f;
        if (MacroOverrideHoldMode == MacroLightbarHoldMode.Sticky) return 1f;
        var now = DateTime.UtcNow;
        if (now < MacroOverrideHoldEndUtc) return 1f;
        if (now >= MacroOverrideExpiresAtUtc) return 0f;
        var fade = (MacroOverrideExpiresAtUtc - MacroOverrideHoldEndUtc).TotalMilliseconds;
        return fade <= 0 ? 0f : (float)((MacroOverrideExpiresAtUtc - now).TotalMilliseconds / fade);
    }

    // ----- The saved form -----

    /// <summary>The properties this shares with <see cref="DeviceSlotConfigData"/>, by name and type.</summary>
    private static readonly (PropertyInfo Live, PropertyInfo Saved)[] s_shared = typeof(DeviceSlotConfig).GetProperties()
        .Where(p => p.CanRead && p.CanWrite)
        .Select(p => (p, typeof(DeviceSlotConfigData).GetProperty(p.Name)))
        .Where(x => x.Item2 is { CanWrite: true } && x.Item2.PropertyType == x.p.PropertyType)
        .Select(x => (x.p, x.Item2!)).ToArray();

    /// <summary>Takes up the saved settings; a value that is already the same raises nothing.</summary>
    internal void Load(DeviceSlotConfigData saved)
    {
        foreach (var (live, stored) in s_shared)
            live.SetValue(this, stored.GetValue(saved));
        LoadPalette(LightbarPalette, saved.LightbarPalette);
        LoadPalette(LightbarInputReactivePalette, saved.LightbarInputReactivePalette);
    }

    /// <summary>
    /// Writes one changed property to the saved settings <paramref name="saved"/> gives, asked for
    /// only when it is one they keep (the macro override is not).
    /// </summary>
    internal void Store(Func<DeviceSlotConfigData> saved, string? propertyName)
    {
        if (propertyName == nameof(LightbarPalette)) saved().LightbarPalette = ToData(LightbarPalette);
        else if (propertyName == nameof(LightbarInputReactivePalette)) saved().LightbarInputReactivePalette = ToData(LightbarInputReactivePalette);
        else if (Array.Find(s_shared, x => x.Live.Name == propertyName) is { Live: { } live, Saved: { } stored }) stored.SetValue(saved(), live.GetValue(this));
    }

    private static void LoadPalette(ObservableCollection<LightbarPaletteEntry> live, LightbarPaletteEntryData[]? saved)
    {
        saved ??= [];
        if (live.Count == saved.Length && live.Zip(saved).All(p => p.First.R == p.Second.R && p.First.G == p.Second.G && p.First.B == p.Second.B))
            return;
        live.Clear();
        foreach (var entry in saved)
            live.Add(new LightbarPaletteEntry(entry.R, entry.G, entry.B));
    }

    private static LightbarPaletteEntryData[] ToData(IEnumerable<LightbarPaletteEntry> live) =>
        live.Select(e => new LightbarPaletteEntryData { R = e.R, G = e.G, B = e.B }).ToArray();

    /// <summary>An entry added, removed or recoloured announces the whole palette as changed.</summary>
    private void WatchPalette(ObservableCollection<LightbarPaletteEntry> palette, string name)
    {
        PropertyChangedEventHandler entryChanged = (_, e) => { if (e.PropertyName != nameof(LightbarPaletteEntry.Hex)) OnPropertyChanged(name); };
        palette.CollectionChanged += (_, e) =>
        {
            foreach (LightbarPaletteEntry entry in e.OldItems ?? Array.Empty<LightbarPaletteEntry>()) entry.PropertyChanged -= entryChanged;
            foreach (LightbarPaletteEntry entry in e.NewItems ?? Array.Empty<LightbarPaletteEntry>()) entry.PropertyChanged += entryChanged;
            OnPropertyChanged(name);
        };
    }
}
