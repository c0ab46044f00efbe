using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PadForge.Engine.Data;

namespace PadForge.ViewModels;

/// <summary>
/// One source of a mapping row: an input of a device, how it is read (kind, invert, half axis,
/// dead zone, sensitivity) and the parameter inputs its kind takes (Up, Down, Modifier).
/// </summary>
public partial class MappingSourceItem : FiniteObservableObject
{
    /// <summary>Which parameter input a parameter recording fills.</summary>
    public enum ParamRecordTarget
    {
        None,
        Up,
        Down,
        Modifier,
    }

    /// <summary>The parameter input a recording was asked for.</summary>
    public sealed class ParamRecordEventArgs : EventArgs
    {
        public ParamRecordEventArgs(ParamRecordTarget target) => Target = target;

        public ParamRecordTarget Target { get; }
    }

    /// <summary>The input, e.g. "Button 3" or "Axis 1".</summary>
    [ObservableProperty] private string _descriptor = string.Empty;

    /// <summary>The device the input is read from, as a GUID string; empty for the slot's device.</summary>
    [ObservableProperty] private string _deviceGuid = string.Empty;

    /// <summary>The device the descriptor was recorded from, when it differs from <see cref="DeviceGuid"/>.</summary>
    [ObservableProperty] private string? _descriptorDeviceGuid;

    /// <summary>How the input is read: "Direct" or one of the parameterised kinds.</summary>
    [ObservableProperty] private string? _kind;

    /// <summary>The kinds the engine reads (<see cref="Kind"/>).</summary>
    public static IReadOnlyList<string> Kinds { get; } = ["Direct", "Incremental", "Ramped", "InvertOnHold"];

    [ObservableProperty] private bool _invert;
    [ObservableProperty] private bool _halfAxis;
    [ObservableProperty] private bool _invertOutput;
    [ObservableProperty] private bool _bidirectional;

    [ObservableProperty] private string _paramUp = string.Empty;
    [ObservableProperty] private string? _paramUpDeviceGuid;
    [ObservableProperty] private string _paramDown = string.Empty;
    [ObservableProperty] private string? _paramDownDeviceGuid;
    [ObservableProperty] private string _paramModifier = string.Empty;
    [ObservableProperty] private string? _paramModifierDeviceGuid;
    [ObservableProperty] private bool _paramSticky;
    [ObservableProperty] private bool _paramAutocenter;

    private double _deadZone;
    private double _sensitivity = 1;
    private double _gyroSensitivity = 1;
    private double _mouseCursorSensitivity = 1;
    private double _irPointerSensitivity = 1;
    private double _paramAccel;
    private double _paramMin;
    private double _paramMax = 1;
    private double _paramRate;
    private double _paramReverseMultiplier = 1;
    private double _paramReleaseTime;
    private double _paramRapidTriggerDistance;
    private double _paramAttackTime;

    /// <summary>Dead zone of the input, 0..1.</summary>
    public double DeadZone { get => _deadZone; set => SetProperty(ref _deadZone, value); }
    /// <summary>Multiplier of the input.</summary>
    public double Sensitivity { get => _sensitivity; set => SetProperty(ref _sensitivity, value); }
    public double GyroSensitivity { get => _gyroSensitivity; set => SetProperty(ref _gyroSensitivity, value); }
    public double MouseCursorSensitivity { get => _mouseCursorSensitivity; set => SetProperty(ref _mouseCursorSensitivity, value); }
    public double IrPointerSensitivity { get => _irPointerSensitivity; set => SetProperty(ref _irPointerSensitivity, value); }
    public double ParamAccel { get => _paramAccel; set => SetProperty(ref _paramAccel, value); }
    public double ParamMin { get => _paramMin; set => SetProperty(ref _paramMin, value); }
    public double ParamMax { get => _paramMax; set => SetProperty(ref _paramMax, value); }
    public double ParamRate { get => _paramRate; set => SetProperty(ref _paramRate, value); }
    public double ParamReverseMultiplier { get => _paramReverseMultiplier; set => SetProperty(ref _paramReverseMultiplier, value); }
    public double ParamReleaseTime { get => _paramReleaseTime; set => SetProperty(ref _paramReleaseTime, value); }
    public double ParamRapidTriggerDistance { get => _paramRapidTriggerDistance; set => SetProperty(ref _paramRapidTriggerDistance, value); }
    public double ParamAttackTime { get => _paramAttackTime; set => SetProperty(ref _paramAttackTime, value); }

    // ----- Recording requests -----

    public event EventHandler? StartRecordingRequested;
    public event EventHandler? StopRecordingRequested;
    public event EventHandler<ParamRecordEventArgs>? StartParamRecordingRequested;

    [RelayCommand] private void StartRecording() => StartRecordingRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void StopRecording() => StopRecordingRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand]
    private void StartParamRecording(ParamRecordTarget target)
    {
        if (target != ParamRecordTarget.None)
            StartParamRecordingRequested?.Invoke(this, new ParamRecordEventArgs(target));
    }

    // ----- The stored source -----

    /// <summary>A row item showing <paramref name="source"/>.</summary>
    public static MappingSourceItem FromSource(MappingSource source) => new()
    {
        Descriptor = source.Descriptor ?? string.Empty,
        DeviceGuid = source.DeviceGuid ?? string.Empty,
        DescriptorDeviceGuid = source.DescriptorDeviceGuid,
        Kind = source.Kind,
        HalfAxis = source.HalfAxis,
        Invert = source.Invert,
        InvertOutput = source.InvertOutput,
        Bidirectional = source.Bidirectional,
        DeadZone = source.DeadZone,
        Sensitivity = source.Sensitivity,
        GyroSensitivity = source.GyroSensitivity,
        ParamUp = source.ParamUp ?? string.Empty,
        ParamUpDeviceGuid = source.ParamUpDeviceGuid,
        ParamDown = source.ParamDown ?? string.Empty,
        ParamDownDeviceGuid = source.ParamDownDeviceGuid,
        ParamModifier = source.ParamModifier ?? string.Empty,
        ParamModifierDeviceGuid = source.ParamModifierDeviceGuid,
    };

    /// <summary>
    /// The stored source for this item. Values the stored source has no field for stay with the
    /// item; <paramref name="into"/>, when given, keeps its other fields.
    /// </summary>
    public MappingSource ToSource(MappingSource? into = null)
    {
        var source = into?.Clone() ?? new MappingSource();
        source.Descriptor = Descriptor;
        source.DeviceGuid = DeviceGuid;
        source.DescriptorDeviceGuid = DescriptorDeviceGuid;
        source.Kind = Kind;
        source.HalfAxis = HalfAxis;
        source.Invert = Invert;
        source.InvertOutput = InvertOutput;
        source.Bidirectional = Bidirectional;
        source.DeadZone = DeadZone;
        source.Sensitivity = Sensitivity;
        source.GyroSensitivity = GyroSensitivity;
        source.ParamUp = ParamUp;
        source.ParamUpDeviceGuid = ParamUpDeviceGuid;
        source.ParamDown = ParamDown;
        source.ParamDownDeviceGuid = ParamDownDeviceGuid;
        source.ParamModifier = ParamModifier;
        source.ParamModifierDeviceGuid = ParamModifierDeviceGuid;
        return source;
    }
}
