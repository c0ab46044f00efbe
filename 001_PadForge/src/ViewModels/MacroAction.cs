using CommunityToolkit.Mvvm.ComponentModel;
using PadForge.Common;
using PadForge.Common.Input.Macro;
using PadForge.Engine;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>How a key-colours action shows its colour over its time.</summary>
public enum MacroKeyColorStyle
{
    Steady,
    Fade,
    Countdown,
}

/// <summary>What the keys of a key-colours action show once the action lets them go.</summary>
public enum MacroKeyColorRest
{
    Keep,
    Off,
    Color,
}

/// <summary>Which trigger a trigger-effect action works on.</summary>
public enum MacroTriggerEffectSide
{
    Both,
    Left,
    Right,
}

/// <summary>
/// One action of a macro in the macro editor. Its saved form is the engine's
/// <see cref="PadForge.Engine.Data.ActionData"/>: every field that has a place there travels
/// with it (see SettingsService.BuildMacroDataForMacro); the editor-only values below it
/// (the pointer cycle list, custom buttons) are kept on the action.
/// </summary>
public partial class MacroAction : ObservableObject
{
    [ObservableProperty] private MacroActionType _type;

    // Keys, mouse and pad buttons.
    [ObservableProperty] private int _keyCode;
    [ObservableProperty] private string _keyString = "";
    [ObservableProperty] private int _mouseButton;
    [ObservableProperty] private ushort _buttonFlags;
    [ObservableProperty] private MacroLatchDirection _latchDirection;

    // Axes.
    [ObservableProperty] private MacroAxisTarget _axisTarget;
    [ObservableProperty] private short _axisValue;

    /// <summary>Delay length, or how long the action holds.</summary>
    [ObservableProperty] private int _durationMs;

    // Cursor clamp.
    [ObservableProperty] private CursorClampMode _cursorClampMode;
    [ObservableProperty] private int _cursorClampInsetX;
    [ObservableProperty] private int _cursorClampInsetY;
    [ObservableProperty] private int _cursorClampOffsetX;
    [ObservableProperty] private int _cursorClampOffsetY;

    // Layers, profiles, programs, overlays, gyro, disconnect.
    [ObservableProperty] private string _switchLayerMask = "";
    [ObservableProperty] private SwitchProfileMode _profileShortcutMode;
    [ObservableProperty] private string _profileShortcutProfileId = "";
    [ObservableProperty] private string _programPath = "";
    [ObservableProperty] private string _programArgs = "";
    [ObservableProperty] private string _programWorkingDir = "";
    [ObservableProperty] private int _screenOverlayNumber;
    [ObservableProperty] private MacroSetGyroEngagedMode _setGyroEngagedMode;
    [ObservableProperty] private MacroDisconnectTarget _disconnectTarget;
    [ObservableProperty] private Guid _disconnectDeviceGuid;

    // Lightbar.
    [ObservableProperty] private byte _lightbarR;
    [ObservableProperty] private byte _lightbarG;
    [ObservableProperty] private byte _lightbarB;
    [ObservableProperty] private MacroLightbarColorSource _lightbarColorSource;
    [ObservableProperty] private MacroLightbarHoldMode _lightbarHoldMode;
    [ObservableProperty] private int _lightbarHoldMs;
    [ObservableProperty] private int _lightbarFadeMs;

    /// <summary>The lightbar modes a cycle action steps through, as their numbers joined by commas.</summary>
    [ObservableProperty] private string _lightbarCycleModesCsv = "";

    // Rumble.
    [ObservableProperty] private int _rumbleStrengthLeft;
    [ObservableProperty] private int _rumbleStrengthRight;
    [ObservableProperty] private MacroRumbleHoldMode _rumbleHoldMode;
    [ObservableProperty] private int _rumbleHoldMs;
    [ObservableProperty] private int _rumbleFadeMs;

    // Key colours; the colour is LightbarR/G/B.
    /// <summary>How the key-colours action shows its colour.</summary>
    [ObservableProperty] private MacroKeyColorStyle _keyColorStyle;

    /// <summary>The keys and groups the key-colours action lights, in KeyColorTarget's text form.</summary>
    [ObservableProperty] private string _keyColorTargets = "";
    [ObservableProperty] private MacroKeyColorHold _keyColorHold;
    [ObservableProperty] private MacroKeyColorRest _keyColorRest;
    [ObservableProperty] private int _keyColorRestRgb;

    // Trigger effects; the parameters are the values of TriggerEffectValue.
    [ObservableProperty] private int _triggerEffectMode;
    [ObservableProperty] private MacroTriggerEffectSide _triggerEffectSide;
    [ObservableProperty] private MacroTriggerEffectHold _triggerEffectHold;

    // ----- Editor-only values -----

    /// <summary>The pointer modes a cycle action steps through, as their names joined by commas.</summary>
    [ObservableProperty] private string _pointerCycleModesCsv = "";

    private uint[] _customButtons = new uint[4];
    private readonly Dictionary<int, int> _triggerEffectValues = new();

    /// <summary>Whether raw button <paramref name="index"/> (0-based, up to 128) is among the action's custom buttons.</summary>
    public bool IsCustomButtonPressed(int index)
        => index >= 0 && index < 128 && (_customButtons[index / 32] & (1u << (index % 32))) != 0;

    /// <summary>Adds raw button <paramref name="index"/> to the action's custom buttons, or takes it off.</summary>
    public void SetCustomButton(int index, bool pressed)
    {
        if (index < 0 || index >= 128) return;
        uint bit = 1u << (index % 32);
        uint word = pressed ? _customButtons[index / 32] | bit : _customButtons[index / 32] & ~bit;
        if (word == _customButtons[index / 32]) return;
        _customButtons[index / 32] = word;
        OnPropertyChanged(nameof(CustomButtons));
    }

    /// <summary>The custom buttons as four 32-bit words, button 1 in bit 0 of the first.</summary>
    public uint[] CustomButtons
    {
        get => (uint[])_customButtons.Clone();
        set
        {
            var words = new uint[4];
            if (value != null) Array.Copy(value, words, Math.Min(4, value.Length));
            _customButtons = words;
            OnPropertyChanged();
        }
    }

    /// <summary>The value of the trigger effect's parameter <paramref name="index"/>; 0 until set.</summary>
    public int TriggerEffectValue(int index) => _triggerEffectValues.TryGetValue(index, out var v) ? v : 0;

    /// <summary>Sets the trigger effect's parameter <paramref name="index"/>.</summary>
    public void SetTriggerEffectValue(int index, int value)
    {
        if (_triggerEffectValues.TryGetValue(index, out var old) && old == value) return;
        _triggerEffectValues[index] = value;
        OnPropertyChanged(nameof(TriggerEffectValue));
    }

    /// <summary>The trigger effect's parameters in their stored form, from parameter 0 up.</summary>
    public string TriggerEffectValues
    {
        get => TriggerEffectCatalog.FormatValues(_triggerEffectValues.Count == 0 ? []
            : Enumerable.Range(0, _triggerEffectValues.Keys.Max() + 1).Select(TriggerEffectValue).ToArray());
        set
        {
            _triggerEffectValues.Clear();
            var values = TriggerEffectCatalog.ParseValues(value);
            for (int i = 0; i < values.Length; i++) _triggerEffectValues[i] = values[i];
            OnPropertyChanged(nameof(TriggerEffectValue));
        }
    }

    /// <summary>The pointer modes of <see cref="PointerCycleModesCsv"/>, trimmed, blanks left out.</summary>
    public IEnumerable<string> ParsedPointerCycleModes()
        => (PointerCycleModesCsv ?? "").Split(',')
            .Select(m => m.Trim())
            .Where(m => m.Length > 0);

    /// <summary>Stores <paramref name="modes"/> as the pointer cycle list.</summary>
    public void WritePointerCycleCsv(IEnumerable<string> modes)
        => PointerCycleModesCsv = string.Join(",", modes ?? Enumerable.Empty<string>());

    /// <summary>Stores <paramref name="modes"/> as the lightbar cycle list, in mode order.</summary>
    public void WriteCycleCsv(IEnumerable<LightbarMode> modes)
        => LightbarCycleModesCsv = string.Join(",",
            (modes ?? Enumerable.Empty<LightbarMode>()).Distinct().OrderBy(m => (int)m).Select(m => ((int)m).ToString()));

    // ----- Display names -----

    /// <summary>The shown name of a pointer mode: the mode's own name.</summary>
    public static string PointerModeDisplayName(string modeName) => modeName ?? "";

    /// <summary>The shown name of a lightbar mode, from the pad page's lighting mode names.</summary>
    public static string LightbarModeDisplayName(LightbarMode mode) => Strings.Get("Pad_Lighting_Mode_" + mode);

    // Keys whose shown name has a string of its own under another name than the key's.
    private static readonly Dictionary<VirtualKey, string> s_keyStrings = new()
    {
        [VirtualKey.Back] = "Backspace",
        [VirtualKey.Return] = "Enter",
        [VirtualKey.ShiftKey] = "Shift",
        [VirtualKey.ControlKey] = "Control",
        [VirtualKey.Menu] = "Alt",
        [VirtualKey.Capital] = "CapsLock",
        [VirtualKey.KanaMode] = "Kana",
        [VirtualKey.IMEConvert] = "Convert",
        [VirtualKey.IMENonconvert] = "NonConvert",
        [VirtualKey.Next] = "PageDown",
        [VirtualKey.Snapshot] = "PrintScreen",
        [VirtualKey.Scroll] = "ScrollLock",
        [VirtualKey.LShiftKey] = "LeftShift",
        [VirtualKey.RShiftKey] = "RightShift",
        [VirtualKey.LControlKey] = "LeftCtrl",
        [VirtualKey.RControlKey] = "RightCtrl",
        [VirtualKey.LMenu] = "LeftAlt",
        [VirtualKey.RMenu] = "RightAlt",
        [VirtualKey.Multiply] = "NumpadMultiply",
        [VirtualKey.Add] = "NumpadAdd",
        [VirtualKey.Subtract] = "NumpadSubtract",
        [VirtualKey.Decimal] = "NumpadDecimal",
        [VirtualKey.Divide] = "NumpadDivide",
        [VirtualKey.MediaNextTrack] = "MediaNext",
        [VirtualKey.MediaPreviousTrack] = "MediaPrev",
        [VirtualKey.SelectMedia] = "LaunchMediaSelect",
        [VirtualKey.LaunchApplication1] = "LaunchApp1",
        [VirtualKey.LaunchApplication2] = "LaunchApp2",
        [VirtualKey.OemSemicolon] = "Semicolon",
        [VirtualKey.Oemplus] = "Equals",
        [VirtualKey.Oemcomma] = "Comma",
        [VirtualKey.OemMinus] = "Minus",
        [VirtualKey.OemPeriod] = "Period",
        [VirtualKey.OemQuestion] = "Slash",
        [VirtualKey.Oemtilde] = "Grave",
        [VirtualKey.OemOpenBrackets] = "LeftBracket",
        [VirtualKey.OemPipe] = "Backslash",
        [VirtualKey.OemCloseBrackets] = "RightBracket",
        [VirtualKey.OemQuotes] = "Apostrophe",
        [VirtualKey.OemBackslash] = "NonUsBackslash",
    };

    /// <summary>
    /// The shown name of a key: letters and digits as themselves, function keys by name, number
    /// pad digits and the other keys from their key strings; a key without one by its own name.
    /// </summary>
    public static string VirtualKeyDisplayName(VirtualKey key)
    {
        if (key >= VirtualKey.A && key <= VirtualKey.Z) return key.ToString();
        if (key >= VirtualKey.D0 && key <= VirtualKey.D9) return ((int)(key - VirtualKey.D0)).ToString();
        if (key >= VirtualKey.NumPad0 && key <= VirtualKey.NumPad9)
            return string.Format(Strings.Get("Key_Numpad"), (int)(key - VirtualKey.NumPad0));
        if (key >= VirtualKey.F1 && key <= VirtualKey.F24) return key.ToString();
        string name = s_keyStrings.TryGetValue(key, out var mapped) ? mapped : key.ToString();
        string resourceKey = "Key_" + name;
        string shown = Strings.Get(resourceKey);
        // Get hands the key back when there is no such string.
        return shown == resourceKey ? key.ToString() : shown;
    }
}
