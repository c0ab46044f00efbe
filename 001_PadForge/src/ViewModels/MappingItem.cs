using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PadForge.Engine.Common.Mapping;
using PadForge.Engine.Data;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>
/// One row of a pad's mapping grid: an output target, its primary source (with the negative
/// direction of an axis pair), the extra sources combined into it, and how they combine.
/// </summary>
public partial class MappingItem : FiniteObservableObject
{
    public MappingItem(string targetSettingName, string targetLabel, string? negSettingName = null)
    {
        TargetSettingName = targetSettingName;
        TargetLabel = targetLabel;
        NegSettingName = negSettingName;
        AdditionalSources.CollectionChanged += OnSourcesChanged;
    }

    /// <summary>The target's setting name, e.g. "ButtonA" or "LeftThumbAxisX".</summary>
    public string TargetSettingName { get; }

    /// <summary>The target's name as shown.</summary>
    public string TargetLabel { get; }

    /// <summary>The setting name of the axis's negative direction ("…Neg"); null for a one-way target.</summary>
    public string? NegSettingName { get; }

    /// <summary>Whether the target is an axis with a negative direction of its own.</summary>
    public bool HasNegDirection => NegSettingName != null;

    // ----- Primary source -----

    /// <summary>The primary source's input, without the legacy read flags.</summary>
    [ObservableProperty] private string _sourceDescriptor = string.Empty;

    /// <summary>The input of the negative direction, while it is a separate recording.</summary>
    [ObservableProperty] private string _negSourceDescriptor = string.Empty;

    /// <summary>The device of the primary source, as a GUID string.</summary>
    [ObservableProperty] private string? _primarySourceDeviceGuid;

    /// <summary>The primary source's device as shown.</summary>
    [ObservableProperty] private string? _primarySourceDeviceLabel;

    /// <summary>The primary source as shown, with the device's own names for its inputs.</summary>
    [ObservableProperty] private string _sourceDisplayText = string.Empty;

    /// <summary>The entry of the source list that shows the primary source.</summary>
    [ObservableProperty] private string? _selectedInput;

    [ObservableProperty] private bool _isRecording;
    [ObservableProperty] private bool _isInverted;
    [ObservableProperty] private bool _isHalfAxis;
    [ObservableProperty] private bool _isBidirectional;
    [ObservableProperty] private bool _invertOutput;

    /// <summary>The row does not take the base layer's sources on a shift layer.</summary>
    [ObservableProperty] private bool _noInherit;

    /// <summary>How the sources combine, e.g. "Max" or "Sum"; null for the default.</summary>
    [ObservableProperty] private string? _combineMode;

    /// <summary>The expression of an expression combine.</summary>
    [ObservableProperty] private string? _combineExpression;

    [ObservableProperty] private bool _trimResetOnRelease;

    private double _mappingDeadZone;
    private double _sensitivity = 1;
    private double _gyroSensitivity = 1;
    private double _mouseCursorSensitivity = 1;
    private double _irPointerSensitivity = 1;
    private double _paramAccel;
    private double _motionSpeed;
    private double _motionAngle;
    private double _motionResponse;
    private double _motionMinSpeed;
    private double _motionDeadzone;
    private double _trimDeadzone;
    private double _trimRate;

    /// <summary>Dead zone of the primary source, 0..1.</summary>
    public double MappingDeadZone { get => _mappingDeadZone; set => SetProperty(ref _mappingDeadZone, value); }
    public double Sensitivity { get => _sensitivity; set => SetProperty(ref _sensitivity, value); }
    public double GyroSensitivity { get => _gyroSensitivity; set => SetProperty(ref _gyroSensitivity, value); }
    public double MouseCursorSensitivity { get => _mouseCursorSensitivity; set => SetProperty(ref _mouseCursorSensitivity, value); }
    public double IrPointerSensitivity { get => _irPointerSensitivity; set => SetProperty(ref _irPointerSensitivity, value); }
    public double ParamAccel { get => _paramAccel; set => SetProperty(ref _paramAccel, value); }
    public double MotionSpeed { get => _motionSpeed; set => SetProperty(ref _motionSpeed, value); }
    public double MotionAngle { get => _motionAngle; set => SetProperty(ref _motionAngle, value); }
    public double MotionResponse { get => _motionResponse; set => SetProperty(ref _motionResponse, value); }
    public double MotionMinSpeed { get => _motionMinSpeed; set => SetProperty(ref _motionMinSpeed, value); }
    public double MotionDeadzone { get => _motionDeadzone; set => SetProperty(ref _motionDeadzone, value); }
    public double TrimDeadzone { get => _trimDeadzone; set => SetProperty(ref _trimDeadzone, value); }
    public double TrimRate { get => _trimRate; set => SetProperty(ref _trimRate, value); }

    partial void OnSourceDescriptorChanged(string value) => OnPropertyChanged(nameof(HasSource));

    /// <summary>Whether the primary source is bound.</summary>
    public bool HasSource => !string.IsNullOrEmpty(SourceDescriptor);

    /// <summary>
    /// Takes a recorded or stored descriptor as the primary source: its legacy read flags ("I"
    /// inverted, "H" half axis) become <see cref="IsInverted"/> and <see cref="IsHalfAxis"/>.
    /// </summary>
    public void LoadDescriptor(string? descriptor)
    {
        string bare = SourceCoercion.StripLegacyPrefix((descriptor ?? string.Empty).Trim(), out bool inverted, out bool halfAxis);
        SourceDescriptor = bare;
        IsInverted = inverted;
        IsHalfAxis = halfAxis;
        SourceDisplayText = bare;
    }

    /// <summary>
    /// The name a target shows: its "Btn_…" string ("ButtonBack" reads Btn_Back, "LeftThumbAxisX"
    /// Btn_LeftStickX), else the target's own name less "Button" ("ButtonA" reads "A"). A
    /// keyboard-and-mouse slot's key row ("KbmKey{vk}") shows the key's name, a MIDI slot's row
    /// its note, control change or pitch bend.
    /// </summary>
    public static string LabelOf(string target)
    {
        if (target.StartsWith("KbmKey", StringComparison.Ordinal) && byte.TryParse(target["KbmKey".Length..], out byte vk))
            return Array.IndexOf(PadForge.Common.Input.KbmExtraKeys.Vks, vk) >= 0
                ? PadForge.Common.Input.KbmExtraKeys.Label(vk)
                : PadForge.Engine.SdlKeyboardWrapper.KeyName(vk);
        // A MIDI slot's rows read as the MIDI input device names its controls.
        if (target == PadForge.Common.Input.InputManager.MidiPitchBendTarget) return Strings.Instance.Mapping_MidiPitchBend;
        if (target.StartsWith(PadForge.Common.Input.InputManager.MidiNotePrefix, StringComparison.Ordinal) && int.TryParse(target[PadForge.Common.Input.InputManager.MidiNotePrefix.Length..], out int note))
            return string.Format(Strings.Instance.Mapping_MidiNote_Format, note);
        if (target.StartsWith(PadForge.Common.Input.InputManager.MidiCcPrefix, StringComparison.Ordinal) && int.TryParse(target[PadForge.Common.Input.InputManager.MidiCcPrefix.Length..], out int cc))
            return string.Format(Strings.Instance.Mapping_MidiCc_Format, cc);
        string name = (target.StartsWith("Button", StringComparison.Ordinal) ? target["Button".Length..] : target)
            .Replace("ThumbAxis", "Stick", StringComparison.Ordinal).Replace("Thumb", "Stick", StringComparison.Ordinal);
        string key = "Btn_" + name;
        string label = Strings.Get(key);
        return label == key ? name : label;
    }

    /// <summary>
    /// Shows a stored row: its first source as the primary one (descriptor, device, read flags and
    /// dead zone), the others as extra sources. No row shows an empty mapping.
    /// </summary>
    public void LoadRow(MappingRow? row)
    {
        var sources = row?.Sources.Where(s => s != null).ToList() ?? new List<MappingSource>();
        var primary = sources.FirstOrDefault();
        LoadDescriptor(primary?.Descriptor);
        IsInverted |= primary?.Invert == true;
        IsHalfAxis |= primary?.HalfAxis == true;
        PrimarySourceDeviceGuid = string.IsNullOrEmpty(primary?.DeviceGuid) ? null : primary.DeviceGuid;
        MappingDeadZone = primary?.DeadZone ?? 0;
        GyroSensitivity = primary?.GyroSensitivity ?? 1;
        NegSourceDescriptor = string.Empty;
        if (AdditionalSources.Count == 0 && sources.Count < 2) return;
        AdditionalSources.Clear();
        foreach (var source in sources.Skip(1))
            AdditionalSources.Add(MappingSourceItem.FromSource(source));
    }

    /// <summary>
    /// The stored form of the primary source, the first of the row's sources: <paramref name="into"/>,
    /// the stored one, keeps the fields the row does not show while it reads the same input on the
    /// same device; another input starts afresh. Null while no input is bound.
    /// </summary>
    public MappingSource? ToPrimarySource(MappingSource? into)
    {
        if (!HasSource) return null;
        bool same = into != null && (into.DeviceGuid ?? "") == (PrimarySourceDeviceGuid ?? "")
            && SourceCoercion.StripLegacyPrefix(into.Descriptor ?? "", out _, out _) == SourceDescriptor;
        var source = same ? into!.Clone() : new MappingSource { Kind = "Direct" };
        source.Descriptor = SourceDescriptor;
        source.DeviceGuid = PrimarySourceDeviceGuid ?? string.Empty;
        source.Invert = IsInverted;
        source.HalfAxis = IsHalfAxis;
        source.DeadZone = MappingDeadZone;
        source.GyroSensitivity = GyroSensitivity;
        return source;
    }

    /// <summary>Points the source list at the entry of the primary source.</summary>
    public void SyncSelectedInputFromDescriptor() =>
        SelectedInput = string.IsNullOrEmpty(SourceDescriptor) ? null : SourceDescriptor;

    /// <summary>
    /// Turns the separately recorded negative direction into an extra source of the row, read
    /// inverted from the primary source's device, and clears <see cref="NegSourceDescriptor"/>.
    /// </summary>
    public void PromoteNegDescriptorToExtraSource()
    {
        if (string.IsNullOrEmpty(NegSourceDescriptor)) return;
        string bare = SourceCoercion.StripLegacyPrefix(NegSourceDescriptor.Trim(), out bool inverted, out bool halfAxis);
        AdditionalSources.Add(new MappingSourceItem
        {
            Descriptor = bare,
            DeviceGuid = PrimarySourceDeviceGuid ?? string.Empty,
            Kind = "Direct",
            Invert = !inverted,
            HalfAxis = halfAxis,
            DeadZone = MappingDeadZone,
        });
        NegSourceDescriptor = string.Empty;
    }

    // ----- Extra sources -----

    /// <summary>The sources combined with the primary one.</summary>
    public ObservableCollection<MappingSourceItem> AdditionalSources { get; } = new();

    /// <summary>The same list as <see cref="AdditionalSources"/>, under the name the recorder uses.</summary>
    public ObservableCollection<MappingSourceItem> ExtraSources => AdditionalSources;

    /// <summary>Adds an extra source, read directly until its input is recorded.</summary>
    [RelayCommand] private void AddSource() => AdditionalSources.Add(new MappingSourceItem { Kind = "Direct" });

    [RelayCommand] private void RemoveSource(MappingSourceItem source) => AdditionalSources.Remove(source);

    /// <summary>Raised when a property of any extra source changes.</summary>
    public event EventHandler? AllSourcesChanged;

    private void OnSourcesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems != null)
            foreach (MappingSourceItem old in e.OldItems)
                old.PropertyChanged -= OnSourcePropertyChanged;
        if (e.NewItems != null)
            foreach (MappingSourceItem added in e.NewItems)
                added.PropertyChanged += OnSourcePropertyChanged;
        OnPropertyChanged(nameof(HasExtraSources));
    }

    private void OnSourcePropertyChanged(object? sender, PropertyChangedEventArgs e) =>
        AllSourcesChanged?.Invoke(this, EventArgs.Empty);

    /// <summary>Whether the row has extra sources.</summary>
    public bool HasExtraSources => AdditionalSources.Count > 0;

    /// <summary>
    /// Whether a reading read as a button takes a press threshold: a position reading (an
    /// axis), which presses once it passes the threshold.
    /// </summary>
    public static bool ButtonReadThresholds(string? descriptor) => MenuEditorItem.IsPositionDescriptor(descriptor);

    /// <summary>
    /// Whether a reading read as a button can never press: an empty one, or a full-travel axis
    /// (no half-axis flag), which has no resting side to press away from.
    /// </summary>
    public static bool ButtonReadPressesNothing(string? descriptor)
    {
        if (string.IsNullOrWhiteSpace(descriptor)) return true;
        string bare = SourceCoercion.StripLegacyPrefix(descriptor.Trim(), out _, out bool halfAxis);
        return !halfAxis && bare.StartsWith("Axis ", StringComparison.Ordinal);
    }
}
