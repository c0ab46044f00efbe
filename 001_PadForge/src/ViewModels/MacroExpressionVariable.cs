/*
 * Holds one latch trigger for an expression's variable table, which reads one of three things
 * chosen by Source: a physical device input (a button index, a POV string or an axis target under
 * a device instance GUID), an output-controller channel, or a game telemetry channel. Spec
 * flattens the active case into a colon-separated string. Its setter parses that string back,
 * clearing every field first and then raising change notifications for all bound properties,
 * because it writes the backing fields directly. DisplaySummary builds the row text from the same
 * fields and shows live capture text while IsRecording is set. The Record and Clear commands raise
 * RecordRequested so that an outside listener can start or stop capture. The file also builds
 * localized output-channel names and a fixed-order picker list under a profile's button label
 * style.
 */
using System.ComponentModel;

using System.Xml.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PadForge.Common.Input;
using PadForge.Common.Input.Macro;
using PadForge.Common.Input.Telemetry;
using PadForge.Engine;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>
/// One variable in the expression's variable table: a press/release latch trigger —
/// its physical input, an output-controller channel or a game telemetry channel.
/// </summary>
public sealed class MacroExpressionVariable : ObservableObject
{
    /// <summary>
    /// Any Source other than OutputController or GameTelemetry is handled as a physical device
    /// input by IsBound, Spec and DisplaySummary.
    /// </summary>
    private MacroTriggerSource _source;
    private PadForge.Common.Input.Telemetry.TelemetryChannel _telemetryChannel;
    private string _telemetryVariable = string.Empty;
    private Guid _deviceGuid;
    /// <summary>
    /// A value of -1 means no button is bound. The checks test _rawButton &gt;= 0, so button index
    /// 0 is a valid binding.
    /// </summary>
    private int _rawButton = -1;
    /// <summary>
    /// An empty POV is stored as null, because the Pov setter turns empty strings into null before
    /// storing.
    /// </summary>
    private string? _pov;
    private MacroAxisTarget _axisTarget;
    private MacroOutputChannel _outputChannel;

    /// <summary>Set by the Record/Cancel toggle.</summary>
    private bool _isRecording;
    /// <summary>
    /// This is never null, because the LiveText setter maps null to an empty string.
    /// </summary>
    private string _liveText = "";

    /// <summary>
    /// Both commands are created on first access to their property and reused after that.
    /// </summary>
    private RelayCommand? _recordCommand;
    private RelayCommand? _clearBindingCommand;

    /// <summary>What this trigger latches on.</summary>
    public MacroTriggerSource Source { get => _source; set { if (SetProperty(ref _source, value)) { if (_source == MacroTriggerSource.OutputController && _outputChannel == MacroOutputChannel.None) OutputChannel = MacroOutputChannel.A; if (_source == MacroTriggerSource.GameTelemetry && _telemetryChannel == PadForge.Common.Input.Telemetry.TelemetryChannel.None) TelemetryChannel = PadForge.Common.Input.Telemetry.TelemetryChannel.SpeedKmh; OnPropertyChanged(nameof(DisplaySummary)); } } }
    /// <summary>Telemetry channel when Source is game telemetry.</summary>
    public PadForge.Common.Input.Telemetry.TelemetryChannel TelemetryChannel { get => _telemetryChannel; set { if (SetProperty(ref _telemetryChannel, value)) { OnPropertyChanged(nameof(DisplaySummary)); OnPropertyChanged(nameof(TelemetryOption)); } } }
    /// <summary>Raw game-owned variable name when <see cref="TelemetryChannel"/> is <see cref="PadForge.Common.Input.Telemetry.TelemetryChannel.Variable"/>.</summary>
    public string TelemetryVariable {
        get => _telemetryVariable;
        set {
            // A null name is stored as empty, so the Length check in IsBound never sees null.
            if (SetProperty(ref _telemetryVariable, value ?? string.Empty)) {
                OnPropertyChanged(nameof(DisplaySummary));
                // TelemetryOption is looked up from both the channel and the variable name, so it
                // must be re-raised when either one changes.
                OnPropertyChanged(nameof(TelemetryOption));
            }
        }
    }
    /// <summary>Selected telemetry channel option for indexed condition rows.</summary>
    [XmlIgnore] public TelemetryChannelOption TelemetryOption { get => TelemetryChannelOptions.Find(_telemetryChannel, _telemetryVariable); set { if (value is null) return; TelemetryVariable = value.Variable; TelemetryChannel = value.Channel; } }
    /// <summary>Instance GUID of the physical device (InputDevice source).</summary>
    public Guid DeviceGuid { get => _deviceGuid; set { if (SetProperty(ref _deviceGuid, value)) OnPropertyChanged(nameof(DisplaySummary)); } }
    /// <summary>Raw button index for a button trigger.</summary>
    public int RawButton { get => _rawButton; set { if (SetProperty(ref _rawButton, value)) OnPropertyChanged(nameof(DisplaySummary)); } }
    /// <summary>POV trigger as "&lt;ushort dir&gt;:&lt;pressed 0/1&gt;", or null.</summary>
    public string? Pov { get => _pov; set { if (SetProperty(ref _pov, string.IsNullOrEmpty(value) ? null : value)) OnPropertyChanged(nameof(DisplaySummary)); } }
    /// <summary>Axis trigger direction/threshold target.</summary>
    public MacroAxisTarget AxisTarget { get => _axisTarget; set { if (SetProperty(ref _axisTarget, value)) OnPropertyChanged(nameof(DisplaySummary)); } }
    /// <summary>Virtual output channel (OutputController source).</summary>
    public MacroOutputChannel OutputChannel { get => _outputChannel; set { if (SetProperty(ref _outputChannel, value)) OnPropertyChanged(nameof(DisplaySummary)); } }

    /// <summary>True once any capture has been recorded for this trigger.</summary>
    [XmlIgnore] public bool IsBound => _source == MacroTriggerSource.OutputController
        ? _outputChannel != MacroOutputChannel.None
        : _source == MacroTriggerSource.GameTelemetry
        ? _telemetryChannel != PadForge.Common.Input.Telemetry.TelemetryChannel.None && (_telemetryChannel != PadForge.Common.Input.Telemetry.TelemetryChannel.Variable || _telemetryVariable.Length > 0)
        : _rawButton >= 0 || !string.IsNullOrEmpty(_pov) || _axisTarget != MacroAxisTarget.None;

    /// <summary>
    /// Serialized form of the trigger: "in:&lt;device-guid&gt;:btn:&lt;idx&gt;", ":pov:&lt;ushort&gt;:0|1",
    /// ":ax:&lt;target&gt;", "out:&lt;channel&gt;", "tel:&lt;channel&gt;" or "tel:var:&lt;name&gt;".
    /// </summary>
    public string Spec
    {
        // The spec comes from the active source only. For example, OutputController with channel A
        // gives "out:A", and a device input with button 3 gives "in:<guid>:btn:3".
        get
        {
            // The output source returns before any device checks, so leftover device fields never
            // leak into its spec.
            if (_source == MacroTriggerSource.OutputController)
                return _outputChannel != MacroOutputChannel.None ? $"out:{_outputChannel}" : "";
            if (_source == MacroTriggerSource.GameTelemetry)
            {
                // Unbound telemetry gives an empty spec rather than a channel name. Unbound means
                // channel None, or Variable with an empty name.
                if (!IsBound) return "";
                return _telemetryChannel != PadForge.Common.Input.Telemetry.TelemetryChannel.Variable
                    ? $"tel:{_telemetryChannel}"
                    : "tel:var:" + _telemetryVariable;
            }
            // An unset device GUID yields an empty spec, whatever the button, POV or axis fields
            // hold.
            if (_deviceGuid == Guid.Empty) return "";
            // The order of these checks sets precedence: a button wins over a POV, and a POV wins
            // over an axis, when more than one is set.
            if (_rawButton >= 0) return $"in:{_deviceGuid}:btn:{_rawButton}";
            // Pov already holds "<dir>:<0|1>", so this spec has five colon-separated parts, which
            // matches the setter's p.Length >= 5 check.
            if (!string.IsNullOrEmpty(_pov)) return $"in:{_deviceGuid}:pov:{_pov}";
            // The axis is written by enum name so the setter can read it back with Enum.TryParse.
            if (_axisTarget != MacroAxisTarget.None) return $"in:{_deviceGuid}:ax:{_axisTarget}";
            return "";
        }
        set
        {
            // Every field is reset first so that state from a previous binding never mixes with
            // the parsed one. An empty or unrecognized spec therefore leaves an InputDevice source
            // with nothing bound.
            _source = MacroTriggerSource.InputDevice;
            _deviceGuid = Guid.Empty;
            _rawButton = -1;
            _pov = null;
            _axisTarget = MacroAxisTarget.None;
            _outputChannel = MacroOutputChannel.None;
            _telemetryChannel = PadForge.Common.Input.Telemetry.TelemetryChannel.None;
            _telemetryVariable = string.Empty;
            // Parsing writes the backing fields directly and bypasses the Source setter. Its
            // defaulting of OutputChannel to A and TelemetryChannel to SpeedKmh does not run here.
            if (!string.IsNullOrEmpty(value))
            {
                // A Guid printed in its default format contains hyphens but no colons, so the
                // whole GUID lands in p[1].
                var p = value.Split(':');
                if (p.Length >= 2 && p[0] == "out")
                {
                    _source = MacroTriggerSource.OutputController;
                    // If parsing fails, the channel stays None, so the trigger keeps
                    // OutputController as its source but counts as unbound.
                    if (Enum.TryParse(p[1], out MacroOutputChannel ch)) _outputChannel = ch;
                }
                else if (p.Length >= 2 && p[0] == "tel")
                {
                    _source = MacroTriggerSource.GameTelemetry;
                    // For the "tel:var:<name>" form, p[2] holds the game-owned variable name.
                    if (p[1] == "var" && p.Length >= 3)
                    {
                        _telemetryChannel = PadForge.Common.Input.Telemetry.TelemetryChannel.Variable;
                        _telemetryVariable = p[2];
                    }
                    else if (Enum.TryParse(p[1], out PadForge.Common.Input.Telemetry.TelemetryChannel channel)
                        && Enum.IsDefined(channel) && channel != PadForge.Common.Input.Telemetry.TelemetryChannel.Variable)
                        _telemetryChannel = channel;
                }
                else if (p.Length >= 4 && p[0] == "in" && Guid.TryParse(p[1], out var g))
                {
                    // This branch needs at least four parts and a parsable GUID. Otherwise the
                    // source stays InputDevice with an empty GUID.
                    _deviceGuid = g;
                    switch (p[2])
                    {
                        // An unknown kind, or a number or enum that fails to parse, leaves that
                        // field cleared while the GUID stays set.
                        case "btn" when int.TryParse(p[3], out var bi): _rawButton = bi; break;
                        // The POV needs a fifth part. The last two parts are rejoined into the
                        // "<dir>:<0|1>" form that Pov stores.
                        case "pov" when p.Length >= 5: _pov = p[3] + ":" + p[4]; break;
                        case "ax" when Enum.TryParse(p[3], out MacroAxisTarget ax): _axisTarget = ax; break;
                    }
                }
            }
            // The fields were assigned without their setters, so each bound property is notified
            // here by hand, including the derived TelemetryOption and DisplaySummary.
            OnPropertyChanged(nameof(Source)); OnPropertyChanged(nameof(DeviceGuid));
            OnPropertyChanged(nameof(RawButton)); OnPropertyChanged(nameof(Pov));
            OnPropertyChanged(nameof(AxisTarget)); OnPropertyChanged(nameof(OutputChannel));
            OnPropertyChanged(nameof(TelemetryChannel)); OnPropertyChanged(nameof(TelemetryVariable)); OnPropertyChanged(nameof(TelemetryOption)); OnPropertyChanged(nameof(DisplaySummary));
        }
    }

    /// <summary>Human summary of the bound trigger for the row's text block.</summary>
    [XmlIgnore]
    public string DisplaySummary
    {
        // The checks run in priority order: recording state, then unbound, then output channel,
        // then telemetry, then device input.
        get
        {
            // While recording, captured live text takes over the row. Before any capture arrives,
            // the record hint is shown instead.
            if (_isRecording)
                return !string.IsNullOrEmpty(_liveText) ? _liveText : Strings.Instance.Macro_RecordHint;
            // This check comes after the recording check, so an active recording hides the "not
            // set" text.
            if (!IsBound)
                return Strings.Instance.Macro_NotSet;
            if (_source == MacroTriggerSource.OutputController)
                return _outputChannel.ToString();
            if (_source == MacroTriggerSource.GameTelemetry)
                return TelemetryChannelNames.DisplayName(_telemetryChannel, _telemetryVariable);
            // The name is null for an empty GUID or for a device that SettingsManager cannot find.
            // The label is then shown without a device prefix.
            string device = ResolveDeviceName();
            // For example, a device named "Pad" bound to an axis shows as "Pad · <axis name>".
            string prefix = string.IsNullOrEmpty(device) ? "" : device + " · ";
            if (_rawButton >= 0)
            {
                // This searches the device's objects for a button whose InputIndex matches. The
                // item is null when the device or the button is not found. ButtonLabel receives
                // both the item and the raw index.
                var objects = ResolveDeviceObjects();
                var item = objects?.FirstOrDefault(o => o.IsButton && o.InputIndex == _rawButton);
                string label = MacroItem.ButtonLabel(item, _rawButton);
                return $"{prefix}{label}";
            }
            if (!string.IsNullOrEmpty(_pov)) return prefix + MacroItem.FormatPovTrigger(_pov);
            if (_axisTarget != MacroAxisTarget.None) return prefix + _axisTarget.DisplayName();
            return "";
        }
    }

    /// <summary>
    /// Both resolvers look the device up by instance GUID on every call. They return null for an
    /// empty GUID or an unknown device.
    /// </summary>
    private string? ResolveDeviceName() =>
        _deviceGuid == Guid.Empty ? null : SettingsManager.FindDeviceByInstanceGuid(_deviceGuid)?.ResolvedName;

    private DeviceObjectItem[]? ResolveDeviceObjects() =>
        _deviceGuid == Guid.Empty ? null : SettingsManager.FindDeviceByInstanceGuid(_deviceGuid)?.DeviceObjects;

    /// <summary>True while this trigger is the one capturing input.</summary>
    [XmlIgnore] public bool IsRecording { get => _isRecording; set { if (SetProperty(ref _isRecording, value)) { OnPropertyChanged(nameof(RecordIcon)); OnPropertyChanged(nameof(RecordTooltip)); OnPropertyChanged(nameof(DisplaySummary)); } } }

    /// <summary>Progress text shown while recording (e.g. "Hold 2s… A", "Captured: A").</summary>
    [XmlIgnore] public string LiveText { get => _liveText; set { if (SetProperty(ref _liveText, value ?? "")) OnPropertyChanged(nameof(DisplaySummary)); } }

    /// <summary>MDL2 glyph for the Record/Cancel toggle.</summary>
    [XmlIgnore] public string RecordIcon => _isRecording ? "\uE71A" : "\uE7C8";

    /// <summary>Tooltip for the Record/Cancel toggle.</summary>
    [XmlIgnore] public string RecordTooltip => _isRecording ? Strings.Instance.Common_Stop : Strings.Instance.Macro_RecordTrigger;

    /// <summary>Toggles trigger capture and raises <see cref="RecordRequested"/>.</summary>
    public RelayCommand RecordCommand => _recordCommand ??= new(() =>
    {
        // The toggle happens before the event is raised, so listeners read the new IsRecording
        // value to decide whether to start or stop capture.
        IsRecording = !IsRecording;
        RecordRequested?.Invoke(this, EventArgs.Empty);
    });

    /// <summary>Raised when the Record toggle changes.</summary>
    public event EventHandler? RecordRequested;

    /// <summary>Clears the binding, cancelling an in-flight recording.</summary>
    public RelayCommand ClearBindingCommand => _clearBindingCommand ??= new(() =>
    {
        // An active recording is cancelled and its listener notified first, so capture stops
        // before the binding fields are cleared.
        if (IsRecording) { IsRecording = false; RecordRequested?.Invoke(this, EventArgs.Empty); }
        // Each assignment goes through a setter and raises its own notifications. Source is not
        // reset, so the row keeps its kind of trigger.
        DeviceGuid = Guid.Empty; RawButton = -1; Pov = null; AxisTarget = MacroAxisTarget.None;
        OutputChannel = MacroOutputChannel.None;
        TelemetryChannel = PadForge.Common.Input.Telemetry.TelemetryChannel.None;
        TelemetryVariable = string.Empty;
        LiveText = "";
        // No setter raises Spec, so it is raised here along with the summary.
        OnPropertyChanged(nameof(DisplaySummary)); OnPropertyChanged(nameof(Spec));
    });

    private RelayCommand<string>? _resetSettingCommand;
    /// <summary>Resets one control back to its default. Argument (the property name): <c>Source</c>, <c>OutputChannel</c> or <c>TelemetryChannel</c>.</summary>
    public RelayCommand<string> ResetSettingCommand => _resetSettingCommand ??= new(ResetSetting, CanResetSetting);
    /// <summary>
    /// This is the command's CanExecute. Any name outside the three listed returns false, which
    /// disables the command.
    /// </summary>
    internal static bool CanResetSetting(string? name) => name is nameof(Source) or nameof(OutputChannel) or nameof(TelemetryChannel);

    private void ResetSetting(string? name)
    {
        switch (name)
        {
            // Setting InputDevice through the property skips the setter's defaulting, which only
            // applies to the output and telemetry sources.
            case nameof(Source): Source = MacroTriggerSource.InputDevice; break;
            case nameof(OutputChannel): OutputChannel = MacroOutputChannel.None; break;
            // The variable name is cleared before the channel changes, so the TelemetryOption
            // notification raised by the channel setter looks up SpeedKmh with an empty name.
            case nameof(TelemetryChannel): TelemetryVariable = string.Empty; TelemetryChannel = PadForge.Common.Input.Telemetry.TelemetryChannel.SpeedKmh; break;
            // An unknown name returns without raising any notification.
            default: return;
        }

        // The property is raised again because its setter only notifies on a real change, and a
        // reset of a value that was already the default still needs a refresh.
        OnPropertyChanged(name);
    }
}
/// <summary>
/// Pairs an output channel with its display name for the channel picker.
/// </summary>
public sealed class MacroOutputChannelOption
{
    public MacroOutputChannel Value { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>
/// Display names for the virtual Controller output channels, following the device
/// profile's button-label style.
/// </summary>
public static class MacroOutputChannelNames
{
    /// <summary>
    /// Display name for an output channel under the device-profile label style.
    /// </summary>
    /// <param name="channel">The output channel.</param>
    /// <param name="style">The button label style of the bound device profile.</param>
    /// <param name="profileId">Optional device-profile id used to label numbered buttons.</param>
    /// <returns>The display name shown for the channel.</returns>
    public static string DisplayName(MacroOutputChannel channel, MacroButtonStyle style, string? profileId = null)
    {
        var s = Strings.Instance;
        // Stick axes and DPad directions get the same localized names under every style, so they
        // are handled before the style switch.
        switch (channel)
        {
            case MacroOutputChannel.LX: return s.Btn_LeftStickX;
            case MacroOutputChannel.LY: return s.Btn_LeftStickY;
            case MacroOutputChannel.RX: return s.Btn_RightStickX;
            case MacroOutputChannel.RY: return s.Btn_RightStickY;
            case MacroOutputChannel.DpadUp: return s.Btn_DPadUp;
            case MacroOutputChannel.DpadDown: return s.Btn_DPadDown;
            case MacroOutputChannel.DpadLeft: return s.Btn_DPadLeft;
            case MacroOutputChannel.DpadRight: return s.Btn_DPadRight;
        }
        switch (style)
        {
            // Both DualShock styles share the same face symbols. Only Back and Start differ,
            // chosen by passing whether the style is DualShock3.
            case MacroButtonStyle.DualShock4:
            case MacroButtonStyle.DualShock3:
                return channel switch
                {
                    MacroOutputChannel.A => "✕",
                    MacroOutputChannel.B => "○",
                    MacroOutputChannel.X => "◻",
                    MacroOutputChannel.Y => "△",
                    MacroOutputChannel.LB => "L1",
                    MacroOutputChannel.RB => "R1",
                    MacroOutputChannel.LS => "L3",
                    MacroOutputChannel.RS => "R3",
                    MacroOutputChannel.Back => MacroButtonNames.PlayStationBack(style == MacroButtonStyle.DualShock3),
                    MacroOutputChannel.Start => MacroButtonNames.PlayStationStart(style == MacroButtonStyle.DualShock3),
                    MacroOutputChannel.Guide => s.Btn_PS,
                    MacroOutputChannel.LT => "L2",
                    MacroOutputChannel.RT => "R2",
                    _ => channel.ToString(),
                };
            // The numbered style maps A..Y, LB, RB, Back, Start, LS, RS and Guide to button
            // numbers 1 through 11 in that order, labelled through the profile id. The triggers
            // have no number and use localized trigger names.
            case MacroButtonStyle.Numbered:
                return channel switch
                {
                    MacroOutputChannel.A => MacroButtonNames.RawButtonLabel(profileId, 1),
                    MacroOutputChannel.B => MacroButtonNames.RawButtonLabel(profileId, 2),
                    MacroOutputChannel.X => MacroButtonNames.RawButtonLabel(profileId, 3),
                    MacroOutputChannel.Y => MacroButtonNames.RawButtonLabel(profileId, 4),
                    MacroOutputChannel.LB => MacroButtonNames.RawButtonLabel(profileId, 5),
                    MacroOutputChannel.RB => MacroButtonNames.RawButtonLabel(profileId, 6),
                    MacroOutputChannel.Back => MacroButtonNames.RawButtonLabel(profileId, 7),
                    MacroOutputChannel.Start => MacroButtonNames.RawButtonLabel(profileId, 8),
                    MacroOutputChannel.LS => MacroButtonNames.RawButtonLabel(profileId, 9),
                    MacroOutputChannel.RS => MacroButtonNames.RawButtonLabel(profileId, 10),
                    MacroOutputChannel.Guide => MacroButtonNames.RawButtonLabel(profileId, 11),
                    MacroOutputChannel.LT => s.Btn_LeftTrigger,
                    MacroOutputChannel.RT => s.Btn_RightTrigger,
                    _ => channel.ToString(),
                };
            // Any other style uses letters for the face buttons and localized names for the rest.
            // Unmatched channels such as None fall back to the enum name.
            default:
                return channel switch
                {
                    MacroOutputChannel.A => "A",
                    MacroOutputChannel.B => "B",
                    MacroOutputChannel.X => "X",
                    MacroOutputChannel.Y => "Y",
                    MacroOutputChannel.LB => s.Btn_LeftShoulder,
                    MacroOutputChannel.RB => s.Btn_RightShoulder,
                    MacroOutputChannel.LS => s.Btn_LeftStickButton,
                    MacroOutputChannel.RS => s.Btn_RightStickButton,
                    MacroOutputChannel.Back => s.Btn_Back,
                    MacroOutputChannel.Start => s.Btn_Start,
                    MacroOutputChannel.Guide => s.Btn_Guide,
                    MacroOutputChannel.LT => s.Btn_LeftTrigger,
                    MacroOutputChannel.RT => s.Btn_RightTrigger,
                    _ => channel.ToString(),
                };
        }
    }

    /// <summary>
    /// Output channels with their style-dependent display names.
    /// </summary>
    /// <param name="style">The button label style of the bound device profile.</param>
    /// <param name="profileId">Optional device-profile id used to label numbered buttons.</param>
    /// <returns>The options for the output-channel picker.</returns>
    public static System.Collections.Generic.List<MacroOutputChannelOption> GetOptions(MacroButtonStyle style, string? profileId = null)
    {
        // This fixed order of 21 channels sets the picker's order. None is not listed, so the
        // picker cannot select it.
        MacroOutputChannel[] order =
        [
            MacroOutputChannel.A, MacroOutputChannel.B, MacroOutputChannel.X, MacroOutputChannel.Y,
            MacroOutputChannel.LB, MacroOutputChannel.RB, MacroOutputChannel.Back, MacroOutputChannel.Start,
            MacroOutputChannel.Guide, MacroOutputChannel.LS, MacroOutputChannel.RS, MacroOutputChannel.DpadUp,
            MacroOutputChannel.DpadDown, MacroOutputChannel.DpadLeft, MacroOutputChannel.DpadRight,
            MacroOutputChannel.LT, MacroOutputChannel.RT,
            MacroOutputChannel.LX, MacroOutputChannel.LY, MacroOutputChannel.RX, MacroOutputChannel.RY,
        ];
        // The list is sized up front to the order array's length.
        var list = new System.Collections.Generic.List<MacroOutputChannelOption>(order.Length);
        foreach (var channel in order)
            list.Add(new MacroOutputChannelOption { Value = channel, Name = DisplayName(channel, style, profileId) });
        // A new list is built on each call, so its names reflect the current localized strings,
        // style and profile id.
        return list;
    }
}
