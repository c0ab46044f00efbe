using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Engine.Mouse;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>
/// View model of one slot's pad page: the slot's controller type and profile, its mapped
/// devices, the selected device's <see cref="PadSetting"/> (edited through the tuning
/// properties), the recording state, and the requests the page's buttons raise.
/// </summary>
public partial class PadViewModel : ViewModelBase
{
    private bool _loadingPadSetting;

    public PadViewModel(int padIndex)
    {
        PadIndex = padIndex;
        Title = "Pad" + (padIndex + 1);
    }

    /// <summary>The slot's index, 0..15.</summary>
    public int PadIndex { get; }

    [ObservableProperty] private VirtualControllerType _outputType;

    /// <summary>The controller profile (layout preset) of the slot's type.</summary>
    [ObservableProperty] private string? _profileId;

    /// <summary>Whether a MIDI slot runs on the legacy MIDI API.</summary>
    [ObservableProperty] private bool _isLegacyMidi;

    /// <summary>The shift layer being edited; empty for the base layer.</summary>
    [ObservableProperty] private string _activeLayerMask = string.Empty;

    /// <summary>The configuration tab shown.</summary>
    [ObservableProperty] private int _selectedConfigTab;

    /// <summary>Whether the mapping rows were loaded into the page.</summary>
    [ObservableProperty] private bool _mappingsViewLoaded;

    public ExtendedSlotConfigData ExtendedConfig { get; } = new();

    public MidiSlotConfigData MidiConfig { get; } = new();

    // ----- Devices and the setting edited -----

    /// <summary>The devices assigned to the slot.</summary>
    public ObservableCollection<DeviceRowViewModel> MappedDevices { get; } = new();

    [ObservableProperty] private DeviceRowViewModel? _selectedMappedDevice;

    private PadSetting? _currentPadSetting;

    /// <summary>
    /// The setting the tuning properties edit: the selected device's setting on this slot.
    /// Setting it loads its values; edits are written straight into it.
    /// </summary>
    public PadSetting? CurrentPadSetting
    {
        get => _currentPadSetting;
        set
        {
            if (!SetProperty(ref _currentPadSetting, value)) return;
            _loadingPadSetting = true;
            try
            {
                LoadPadSettingValues(value);
                LoadMouseGestureValues(value);
            }
            finally
            {
                _loadingPadSetting = false;
            }
        }
    }

    partial void OnSelectedMappedDeviceChanged(DeviceRowViewModel? value)
    {
        CurrentPadSetting = value == null
            ? null
            : SettingsManager.FindSettingByInstanceGuidAndSlot(value.InstanceGuid, PadIndex)?.GetPadSetting();
        DeviceConfig = value == null ? null : DeviceSlotConfigFor(value.InstanceGuid);
    }

    /// <summary>Reads the selected device's setting again, after a profile switch or a paste put a new one in place.</summary>
    public void RefreshCurrentPadSetting() => OnSelectedMappedDeviceChanged(SelectedMappedDevice);

    partial void OnActiveLayerMaskChanged(string value)
    {
        MarkActiveLayerTab();
        OnPropertyChanged(nameof(ActiveLayerActivator));
        _loadingPadSetting = true;
        try { LoadMouseGestureValues(CurrentPadSetting); }
        finally { _loadingPadSetting = false; }
        // Loaded mapping rows show the new layer's rows.
        if (MappingsViewLoaded) Services.InputService.RefreshMappingsToViewModel(this);
    }

    // ----- Mouse gestures (per layer, in the setting's MouseGestureSettings) -----

    [ObservableProperty] private bool _mouseGesturesEnabled;
    [ObservableProperty] private string _mouseGestureButtons = string.Empty;
    [ObservableProperty] private string _mouseGestureCustomEngageButton = string.Empty;
    [ObservableProperty] private string _mouseGestureCustomEngageDeviceGuid = string.Empty;
    [ObservableProperty] private int _mouseGestureFlickThreshold;
    [ObservableProperty] private int _mouseGestureCooldownMs;

    private void LoadMouseGestureValues(PadSetting? ps)
    {
        var g = ps?.MouseGestureSettings?.FirstOrDefault(l => l != null && l.LayerMask == ActiveLayerMask)?.Settings
                ?? new MouseGestureSettings();
        MouseGesturesEnabled = g.Enabled;
        MouseGestureButtons = g.Buttons ?? string.Empty;
        MouseGestureCustomEngageButton = g.CustomEngageButton ?? string.Empty;
        MouseGestureCustomEngageDeviceGuid = g.CustomEngageDeviceGuid ?? string.Empty;
        MouseGestureFlickThreshold = g.FlickThreshold;
        MouseGestureCooldownMs = g.CooldownMs;
    }

    /// <summary>Writes the mouse gesture values into the selected device's setting, for the active layer.</summary>
    public void SyncMouseGestureSettingsToActiveDevice()
    {
        if (_loadingPadSetting || CurrentPadSetting is not { } ps) return;
        var layers = (ps.MouseGestureSettings ?? Array.Empty<MouseGestureLayerSettings>()).Where(l => l != null).ToList();
        var layer = layers.FirstOrDefault(l => l.LayerMask == ActiveLayerMask);
        if (layer == null)
        {
            layer = new MouseGestureLayerSettings { LayerMask = ActiveLayerMask };
            layers.Add(layer);
        }
        layer.Settings = new MouseGestureSettings
        {
            Enabled = MouseGesturesEnabled,
            Buttons = MouseGestureButtons,
            CustomEngageButton = MouseGestureCustomEngageButton,
            CustomEngageDeviceGuid = MouseGestureCustomEngageDeviceGuid,
            FlickThreshold = MouseGestureFlickThreshold,
            CooldownMs = MouseGestureCooldownMs,
        };
        ps.MouseGestureSettings = layers.ToArray();
    }

    // ----- Callbacks the main window sets -----

    /// <summary>Called when a configuration item inside the page changes and must be saved.</summary>
    public Action? ConfigItemDirtyCallback { get; set; }

    /// <summary>Called when the menus' structure changed, so the slot's mapping sets are rebuilt.</summary>
    public Action? MenusStructureChanged { get; set; }

    /// <summary>Called when the steering mode changed, so the slot's mapping sets are rebuilt.</summary>
    public Action? SteeringModeChangedCallback { get; set; }

    // ----- Touch sensors (live read-outs) -----

    [ObservableProperty] private bool _leftStickTouch;
    [ObservableProperty] private bool _rightStickTouch;
    [ObservableProperty] private bool _leftGripTouch;
    [ObservableProperty] private bool _rightGripTouch;

    // ----- Recording -----

    /// <summary>The target being recorded, by setting name; null when none is.</summary>
    [ObservableProperty] private string? _currentRecordingTarget;

    [ObservableProperty] private bool _gyroAimEngageRecording;
    [ObservableProperty] private bool _mirrorEngageRecording;
    [ObservableProperty] private bool _mouseGestureCustomEngageRecording;
    [ObservableProperty] private bool _leftTriggerRouteActivatorRecording;
    [ObservableProperty] private bool _rightTriggerRouteActivatorRecording;

    /// <summary>Whether "map all" walks the targets.</summary>
    [ObservableProperty] private bool _isMapAllActive;

    /// <summary>The target "map all" waits for.</summary>
    [ObservableProperty] private int _mapAllCurrentIndex;

    /// <summary>Whether "map all" waits for the negative direction of an axis.</summary>
    [ObservableProperty] private bool _mapAllRecordingNeg;

    [ObservableProperty] private string _mapAllPromptText = string.Empty;

    /// <summary>Raised with the mapping row "map all" asks to record next.</summary>
    public event EventHandler<MappingItem>? MapAllRecordRequested;

    /// <summary>Starts "map all" at the first mapping row.</summary>
    [RelayCommand]
    private void MapAll()
    {
        if (Mappings.Count == 0) return;
        MapAllCurrentIndex = 0;
        IsMapAllActive = true;
        RecordMapAllItem();
    }

    /// <summary>Moves "map all" to the next mapping row, or ends it after the last.</summary>
    public void OnMapAllItemCompleted()
    {
        if (!IsMapAllActive) return;
        if (MapAllCurrentIndex + 1 >= Mappings.Count)
        {
            EndMapAll();
            return;
        }
        MapAllCurrentIndex++;
        RecordMapAllItem();
    }

    private void RecordMapAllItem()
    {
        var mapping = Mappings[MapAllCurrentIndex];
        MapAllRecordingNeg = false;
        SelectedConfigTab = 0;
        CurrentRecordingTarget = mapping.TargetSettingName;
        MapAllPromptText = string.Format(Strings.Instance.Status_MapPrompt_Format,
            mapping.TargetLabel, string.Empty, MapAllCurrentIndex + 1, Mappings.Count).Replace("  ", " ");
        MapAllRecordRequested?.Invoke(this, mapping);
    }

    private void EndMapAll()
    {
        IsMapAllActive = false;
        MapAllRecordingNeg = false;
        MapAllPromptText = string.Empty;
        CurrentRecordingTarget = null;
    }

    public event EventHandler? MapAllCancelRequested;

    [RelayCommand]
    private void MapAllCancel()
    {
        EndMapAll();
        MapAllCancelRequested?.Invoke(this, EventArgs.Empty);
    }

    // ----- Assign offer -----

    /// <summary>A device just attached that the page offers to assign to this slot; null when none.</summary>
    [ObservableProperty] private Guid? _assignOfferDeviceGuid;

    /// <summary>Raised with the offered device when the user takes the offer.</summary>
    public event EventHandler<Guid>? AssignOfferAccepted;

    [RelayCommand]
    private void AcceptAssignOffer()
    {
        if (AssignOfferDeviceGuid is not { } guid) return;
        AssignOfferDeviceGuid = null;
        AssignOfferAccepted?.Invoke(this, guid);
    }

    /// <summary>What the offer says: the offered device's name.</summary>
    [ObservableProperty] private string? _assignOfferText;

    /// <summary>Raised with the offered device when the user dismisses the offer.</summary>
    public event EventHandler<Guid>? AssignOfferDismissed;

    [RelayCommand]
    private void DismissAssignOffer()
    {
        if (AssignOfferDeviceGuid is not { } guid) return;
        AssignOfferDeviceGuid = null;
        AssignOfferDismissed?.Invoke(this, guid);
    }

    /// <summary>Ends the menu-host and keyboard-row recordings of the page.</summary>
    public void ClearMenuRecordings()
    {
        CurrentRecordingTarget = null;
    }

    // ----- Gyro calibration -----

    [ObservableProperty] private string _gyroCalibrationLabel = string.Empty;

    /// <summary>Until when the calibration label keeps its text; MaxValue keeps it until replaced.</summary>
    [ObservableProperty] private DateTime _gyroCalibrationLabelHoldUntilUtc = DateTime.MinValue;

    /// <summary>Counts calibrations, so a late finish of an older one can tell it was superseded.</summary>
    [ObservableProperty] private int _gyroCalibrationGeneration;

    /// <summary>Until when the device settles after a calibration; the calibrate button waits meanwhile.</summary>
    [ObservableProperty] private DateTime _gyroPostCalCooldownUntilUtc = DateTime.MinValue;

    /// <summary>Starts the settle time after a calibration that took <paramref name="seconds"/>.</summary>
    public void BeginGyroPostCalCooldown(double seconds)
    {
        GyroPostCalCooldownUntilUtc = DateTime.UtcNow + TimeSpan.FromSeconds(Math.Max(0, seconds));
        GyroCalibrateCommand.NotifyCanExecuteChanged();
    }

    private bool CanGyroCalibrate() => DateTime.UtcNow >= GyroPostCalCooldownUntilUtc;

    public event EventHandler? GyroCalibrateRequested;
    public event EventHandler? GyroResetCalibrationRequested;

    [RelayCommand(CanExecute = nameof(CanGyroCalibrate))]
    private void GyroCalibrate() => GyroCalibrateRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand] private void GyroResetCalibration() => GyroResetCalibrationRequested?.Invoke(this, EventArgs.Empty);

    // ----- Requests the main window carries out -----

    public event EventHandler? CopySettingsRequested;
    public event EventHandler? PasteSettingsRequested;
    public event EventHandler? CopyFromRequested;
    public event EventHandler? CopyMacroRequested;
    public event EventHandler? PasteMacroRequested;
    public event EventHandler? CopyMacroFromRequested;

    public event EventHandler? GyroAimEngageRecordRequested;
    public event EventHandler? MirrorEngageRecordRequested;
    public event EventHandler? MouseGestureCustomEngageRecordRequested;
    public event EventHandler? LeftTriggerRouteActivatorRecordRequested;
    public event EventHandler? RightTriggerRouteActivatorRecordRequested;

    public event EventHandler? TestRumbleRequested;
    public event EventHandler? TestLeftMotorRequested;
    public event EventHandler? TestRightMotorRequested;
    public event EventHandler? TestLeftImpulseTriggerRequested;
    public event EventHandler? TestRightImpulseTriggerRequested;

    [RelayCommand] private void CopySettings() => CopySettingsRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void PasteSettings() => PasteSettingsRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void CopyFrom() => CopyFromRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void CopyMacro() => CopyMacroRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void PasteMacro() => PasteMacroRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void CopyMacroFrom() => CopyMacroFromRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand] private void GyroAimEngageRecord() => GyroAimEngageRecordRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void MirrorEngageRecord() => MirrorEngageRecordRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void MouseGestureCustomEngageRecord() => MouseGestureCustomEngageRecordRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void LeftTriggerRouteActivatorRecord() => LeftTriggerRouteActivatorRecordRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void RightTriggerRouteActivatorRecord() => RightTriggerRouteActivatorRecordRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand] private void TestRumble() => TestRumbleRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void TestLeftMotor() => TestLeftMotorRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void TestRightMotor() => TestRightMotorRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void TestLeftImpulseTrigger() => TestLeftImpulseTriggerRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void TestRightImpulseTrigger() => TestRightImpulseTriggerRequested?.Invoke(this, EventArgs.Empty);
}
