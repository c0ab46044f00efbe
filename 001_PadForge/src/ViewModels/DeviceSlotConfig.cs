using CommunityToolkit.Mvvm.ComponentModel;
using PadForge.Common.Input.Peripherals;

namespace PadForge.ViewModels;

/// <summary>
/// The live settings of one device in a slot, as the lighting cards edit them and the light sources read
/// them: every change is announced, so a card or a source that follows the config picks it up. The saved
/// form is <see cref="DeviceSlotConfigData"/>, whose defaults these share.
/// </summary>
public sealed partial class DeviceSlotConfig : ObservableObject
{
    private LightbarMode _lightbarMode;
    private InputReactiveMode _inputReactiveMode;
    private string _keyLighting = string.Empty;
    private KeyLightingSettings? _keyLightingParsed;
    private string _ledStripCounts = string.Empty;
    private IReadOnlyList<int>? _ledStripCountsParsed;
    private string _screenColorDisplay = string.Empty;
    private int _screenColorLeft = 25;
    private int _screenColorTop = 25;
    private int _screenColorWidth = 50;
    private int _screenColorHeight = 50;
    private ScreenColorArea _screenColorArea;
    private ScreenColorMethod _screenColorMethod;
    private int _screenColorSaturation = 100;
    private int _screenColorBrightness = 100;
    private int _screenColorSmoothing = 30;
    private string _audioMirrorEngageButton = string.Empty;
    private string _audioMirrorEngageDeviceGuid = string.Empty;

    public LightbarMode LightbarMode { get => _lightbarMode; set => SetProperty(ref _lightbarMode, value); }
    public InputReactiveMode InputReactiveMode { get => _inputReactiveMode; set => SetProperty(ref _inputReactiveMode, value); }

    /// <summary>The key lighting setting as its text; <see cref="KeyLightingParsed"/> reads it.</summary>
    public string KeyLighting
    {
        get => _keyLighting;
        set
        {
            if (SetProperty(ref _keyLighting, value ?? string.Empty))
                _keyLightingParsed = null;
        }
    }

    /// <summary>The key lighting setting, read once per change of <see cref="KeyLighting"/>.</summary>
    internal KeyLightingSettings KeyLightingParsed => _keyLightingParsed ??= KeyLightingSettings.Parse(_keyLighting);

    /// <summary>Each LED strip's length as a spec string (<see cref="StripCounts"/>).</summary>
    public string LedStripCounts
    {
        get => _ledStripCounts;
        set
        {
            if (SetProperty(ref _ledStripCounts, value ?? string.Empty))
                _ledStripCountsParsed = null;
        }
    }

    /// <summary>The strips' lengths, read once per change of <see cref="LedStripCounts"/>.</summary>
    internal IReadOnlyList<int> LedStripCountsParsed => _ledStripCountsParsed ??= StripCounts.Parse(_ledStripCounts);

    /// <summary>Sets one strip's length, by the strip's number, and leaves the others as they are.</summary>
    internal void SetLedStripCount(int number, int count) =>
        LedStripCounts = StripCounts.Format(StripCounts.With(LedStripCountsParsed, number, count));

    /// <summary>The screen the colour is read from, a <c>\\.\DISPLAY#</c> name; empty for the primary one.</summary>
    public string ScreenColorDisplay { get => _screenColorDisplay; set => SetProperty(ref _screenColorDisplay, value ?? string.Empty); }
    public int ScreenColorLeft { get => _screenColorLeft; set => SetProperty(ref _screenColorLeft, value); }
    public int ScreenColorTop { get => _screenColorTop; set => SetProperty(ref _screenColorTop, value); }
    public int ScreenColorWidth { get => _screenColorWidth; set => SetProperty(ref _screenColorWidth, value); }
    public int ScreenColorHeight { get => _screenColorHeight; set => SetProperty(ref _screenColorHeight, value); }
    public ScreenColorArea ScreenColorArea { get => _screenColorArea; set => SetProperty(ref _screenColorArea, value); }
    public ScreenColorMethod ScreenColorMethod { get => _screenColorMethod; set => SetProperty(ref _screenColorMethod, value); }
    public int ScreenColorSaturation { get => _screenColorSaturation; set => SetProperty(ref _screenColorSaturation, value); }
    public int ScreenColorBrightness { get => _screenColorBrightness; set => SetProperty(ref _screenColorBrightness, value); }
    public int ScreenColorSmoothing { get => _screenColorSmoothing; set => SetProperty(ref _screenColorSmoothing, value); }

    /// <summary>The recorded input that engages the audio mirror, and the device it was recorded on.</summary>
    public string AudioMirrorEngageButton { get => _audioMirrorEngageButton; set => SetProperty(ref _audioMirrorEngageButton, value ?? string.Empty); }
    public string AudioMirrorEngageDeviceGuid { get => _audioMirrorEngageDeviceGuid; set => SetProperty(ref _audioMirrorEngageDeviceGuid, value ?? string.Empty); }
}
