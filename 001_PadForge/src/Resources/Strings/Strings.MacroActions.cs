/*
 * Exposes a fixed set of text entries as read-only properties of the Strings class: pad-view
 * labels and the macro editor's labels, tooltips and action descriptions. Each property is an
 * expression-bodied getter that passes Get a literal key spelled the same as the property's own
 * name. Nothing is cached here, so every read of a property calls Get again. Because the class
 * declares INotifyPropertyChanged, a WPF binding can re-read a property when the class raises
 * PropertyChanged, and that read returns whatever Get yields for the key at that moment. The
 * properties share no state of their own and can be read in any order.
 */
using System.Windows;

namespace PadForge.Resources.Strings;

public partial class Strings : System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// The name and the key are linked only because they are spelled the same. The key is a plain
    /// string literal, so renaming the property with a refactoring tool leaves the old key in
    /// place. A mistyped key still compiles, and the mistake only shows when Get is called with it
    /// at run time.
    /// </summary>
    public string Pad_ResetView => Get("Pad_ResetView");
    public string Pad_ToggleAnnotations => Get("Pad_ToggleAnnotations");
    /// <summary>
    /// A new entry needs a getter here whose key Get can resolve. This class holds no text and no
    /// fallback of its own, so a property's value depends entirely on what Get returns for that
    /// literal.
    /// </summary>
    public string Macro_Name => Get("Macro_Name");
    public string Macro_Trigger => Get("Macro_Trigger");
    public string Macro_Fire => Get("Macro_Fire");
    public string Macro_OnPress => Get("Macro_OnPress");
    public string Macro_OnRelease => Get("Macro_OnRelease");
    public string Macro_WhileHeld => Get("Macro_WhileHeld");

    /// <summary>
    /// Macro_Always and Macro_AlwaysDesc are two separate keys. Editing the text behind one leaves
    /// the other unchanged, even though both describe the same choice in the editor.
    /// </summary>
    public string Macro_Always => Get("Macro_Always");
    public string Macro_CustomExpression => Get("Macro_CustomExpression");
    public string Macro_Expression_Header => Get("Macro_Expression_Header");
    public string Macro_Expression_Tooltip => Get("Macro_Expression_Tooltip");
    public string Macro_Expression_Variables => Get("Macro_Expression_Variables");
    public string Macro_Expression_AddVariable => Get("Macro_Expression_AddVariable");
    public string Macro_Expression_Hint => Get("Macro_Expression_Hint");
    /// <summary>
    /// The recipe entries come in pairs of a label key and a _Tooltip key. The tooltip getter is
    /// not derived from the label getter in any way, so adding a recipe means adding both getters,
    /// each with its own key.
    /// </summary>
    public string Macro_Expression_Recipe_Single => Get("Macro_Expression_Recipe_Single");
    public string Macro_Expression_Recipe_Single_Tooltip => Get("Macro_Expression_Recipe_Single_Tooltip");
    public string Macro_Expression_Recipe_Both => Get("Macro_Expression_Recipe_Both");
    public string Macro_Expression_Recipe_Both_Tooltip => Get("Macro_Expression_Recipe_Both_Tooltip");
    public string Macro_Expression_Recipe_Either => Get("Macro_Expression_Recipe_Either");
    public string Macro_Expression_Recipe_Either_Tooltip => Get("Macro_Expression_Recipe_Either_Tooltip");
    public string Macro_Expression_Recipe_AButNotB => Get("Macro_Expression_Recipe_AButNotB");
    public string Macro_Expression_Recipe_AButNotB_Tooltip => Get("Macro_Expression_Recipe_AButNotB_Tooltip");
    public string Macro_Expression_Recipe_AxisOverHalf => Get("Macro_Expression_Recipe_AxisOverHalf");
    public string Macro_Expression_Recipe_AxisOverHalf_Tooltip => Get("Macro_Expression_Recipe_AxisOverHalf_Tooltip");
    /// <summary>
    /// The order of getters in this class has no effect at run time, because each property looks up
    /// its text by key alone. Grouping related keys together only helps readers of the source.
    /// </summary>
    public string Macro_Source => Get("Macro_Source");
    public string Macro_InputDevice => Get("Macro_InputDevice");
    public string Macro_OutputController => Get("Macro_OutputController");
    public string Macro_Threshold => Get("Macro_Threshold");
    public string Macro_ConsumeTrigger => Get("Macro_ConsumeTrigger");
    public string Macro_ConsumeTrigger_Tooltip => Get("Macro_ConsumeTrigger_Tooltip");
    public string Macro_Layer => Get("Macro_Layer");
    public string Macro_Layer_Tooltip => Get("Macro_Layer_Tooltip");
    public string Macro_Layer_Any => Get("Macro_Layer_Any");
    public string Macro_AlwaysDesc => Get("Macro_AlwaysDesc");
    public string Macro_ActionSequence => Get("Macro_ActionSequence");
    public string Macro_AddAction => Get("Macro_AddAction");
    public string Macro_EditAction => Get("Macro_EditAction");
    public string Macro_ActionType => Get("Macro_ActionType");
    /// <summary>
    /// The Macro_Cat_ entries are independent getters. No list or enumeration in this class ties
    /// them together, so adding a category here does not make it appear anywhere by itself.
    /// </summary>
    public string Macro_Cat_VcButtons => Get("Macro_Cat_VcButtons");
    public string Macro_Cat_VcAxes => Get("Macro_Cat_VcAxes");
    public string Macro_Cat_Keyboard => Get("Macro_Cat_Keyboard");
    public string Macro_Cat_Mouse => Get("Macro_Cat_Mouse");
    public string Macro_Cat_Flow => Get("Macro_Cat_Flow");
    public string Macro_Cat_Rumble => Get("Macro_Cat_Rumble");
    public string Macro_Cat_Leds => Get("Macro_Cat_Leds");
    public string Macro_Cat_Sound => Get("Macro_Cat_Sound");
    public string Macro_Cat_Motion => Get("Macro_Cat_Motion");
    public string Macro_Cat_Layers => Get("Macro_Cat_Layers");
    public string Macro_Cat_System => Get("Macro_Cat_System");
    /// <summary>
    /// Macro_ButtonPress and MacroAction_Press_Format use different prefixes, and the prefix is
    /// part of the key. To Get they are unrelated entries, even where their wording overlaps.
    /// </summary>
    public string Macro_ButtonPress => Get("Macro_ButtonPress");
    public string Macro_ButtonRelease => Get("Macro_ButtonRelease");
    public string Macro_KeyPress => Get("Macro_KeyPress");
    public string Macro_KeyRelease => Get("Macro_KeyRelease");
    public string Macro_Delay => Get("Macro_Delay");
    public string Macro_SetAxis => Get("Macro_SetAxis");
    public string Macro_SystemVolume => Get("Macro_SystemVolume");
    public string Macro_AppVolume => Get("Macro_AppVolume");
    public string Macro_MouseMove => Get("Macro_MouseMove");
    public string Macro_MouseButtonPress => Get("Macro_MouseButtonPress");
    public string Macro_MouseButtonRelease => Get("Macro_MouseButtonRelease");
    public string Macro_MouseScroll => Get("Macro_MouseScroll");
    public string Macro_ToggleTouchpadOverlay => Get("Macro_ToggleTouchpadOverlay");
    public string Macro_Buttons => Get("Macro_Buttons");
    public string Macro_KeyCombo => Get("Macro_KeyCombo");
    public string Macro_KeyComboTooltip => Get("Macro_KeyComboTooltip");
    public string Macro_KeyComboHint => Get("Macro_KeyComboHint");
    public string Macro_Duration => Get("Macro_Duration");
    public string Macro_Axis => Get("Macro_Axis");
    public string Macro_LeftStickX => Get("Macro_LeftStickX");
    public string Macro_LeftStickY => Get("Macro_LeftStickY");
    public string Macro_RightStickX => Get("Macro_RightStickX");
    public string Macro_RightStickY => Get("Macro_RightStickY");
    public string Macro_LeftTrigger => Get("Macro_LeftTrigger");
    public string Macro_RightTrigger => Get("Macro_RightTrigger");
    public string Macro_AxisValue => Get("Macro_AxisValue");
    public string Macro_AxisFrom => Get("Macro_AxisFrom");
    public string Macro_SourceAxis => Get("Macro_SourceAxis");
    public string Macro_Device => Get("Macro_Device");
    public string Macro_VolumeLimit => Get("Macro_VolumeLimit");
    public string Macro_Process => Get("Macro_Process");
    public string Macro_ProcessTooltip => Get("Macro_ProcessTooltip");
    public string Macro_MouseLeft => Get("Macro_MouseLeft");
    public string Macro_MouseRight => Get("Macro_MouseRight");
    public string Macro_MouseMiddle => Get("Macro_MouseMiddle");
    public string Macro_MouseX1 => Get("Macro_MouseX1");
    public string Macro_MouseX2 => Get("Macro_MouseX2");
    public string Macro_Repeat => Get("Macro_Repeat");
    public string Macro_RepeatMode => Get("Macro_RepeatMode");
    public string Macro_Once => Get("Macro_Once");
    public string Macro_FixedCount => Get("Macro_FixedCount");
    public string Macro_UntilRelease => Get("Macro_UntilRelease");
    public string Macro_Count => Get("Macro_Count");
    public string Macro_DelayMs => Get("Macro_DelayMs");
    public string Macro_Sensitivity => Get("Macro_Sensitivity");
    public string Macro_NewMacro => Get("Macro_NewMacro");
    public string Macro_RecordTrigger => Get("Macro_RecordTrigger");
    public string Macro_NotSet => Get("Macro_NotSet");
    /// <summary>
    /// Macro_Btn_Format and Macro_Button_Format are distinct keys with distinct getters. A caller
    /// that binds to one does not see changes made to the other's text.
    /// </summary>
    public string Macro_Btn_Format => Get("Macro_Btn_Format");
    public string Macro_None => Get("Macro_None");
    public string Macro_DeviceAxis_Format => Get("Macro_DeviceAxis_Format");
    public string Macro_UnknownAction => Get("Macro_UnknownAction");
    public string Macro_POV_Format => Get("Macro_POV_Format");
    public string Macro_Button_Format => Get("Macro_Button_Format");
    public string Macro_InvertAxis => Get("Macro_InvertAxis");
    public string Macro_ShowVolumeOsd => Get("Macro_ShowVolumeOsd");
    public string Macro_AxisDirection => Get("Macro_AxisDirection");
    public string Macro_AxisDirection_Any => Get("Macro_AxisDirection_Any");
    public string Macro_AxisDirection_Positive => Get("Macro_AxisDirection_Positive");
    public string Macro_AxisDirection_Negative => Get("Macro_AxisDirection_Negative");
    /// <summary>
    /// Getters ending in _Format return the text exactly as Get supplies it. Nothing here fills in
    /// placeholders, so any substitution is done by whoever reads the property.
    /// </summary>
    public string MacroAction_Press_Format => Get("MacroAction_Press_Format");
    public string MacroAction_Release_Format => Get("MacroAction_Release_Format");
    public string MacroAction_KeyPress_Format => Get("MacroAction_KeyPress_Format");
    public string MacroAction_KeyRelease_Format => Get("MacroAction_KeyRelease_Format");
    public string MacroAction_Wait_Format => Get("MacroAction_Wait_Format");
    public string MacroAction_SetAxis_Format => Get("MacroAction_SetAxis_Format");
    public string MacroAction_SysVol_Format => Get("MacroAction_SysVol_Format");
    public string MacroAction_SysVolLimit_Format => Get("MacroAction_SysVolLimit_Format");
    public string MacroAction_AppVol_Format => Get("MacroAction_AppVol_Format");
    public string MacroAction_AppVolLimit_Format => Get("MacroAction_AppVolLimit_Format");
    public string MacroAction_MouseMove_Format => Get("MacroAction_MouseMove_Format");
    public string MacroAction_Scroll_Format => Get("MacroAction_Scroll_Format");
    public string MacroAction_MousePress_Format => Get("MacroAction_MousePress_Format");
    public string MacroAction_MouseRelease_Format => Get("MacroAction_MouseRelease_Format");
    public string MacroAction_ToggleTouchpadOverlay => Get("MacroAction_ToggleTouchpadOverlay");

    /// <summary>
    /// Type_-prefixed keys and the matching unprefixed keys are separate strings passed to Get. For
    /// example, MacroAction_Type_LightbarColorClear and MacroAction_LightbarColorClear can carry
    /// different text, and removing one leaves the other intact.
    /// </summary>
    public string MacroAction_Type_LightbarColor => Get("MacroAction_Type_LightbarColor");
    public string MacroAction_LightbarColor_Tooltip => Get("MacroAction_LightbarColor_Tooltip");
    public string MacroAction_LightbarColor_Reactive_Format => Get("MacroAction_LightbarColor_Reactive_Format");
    public string MacroAction_LightbarColor_Sticky_Format => Get("MacroAction_LightbarColor_Sticky_Format");
    public string MacroAction_Type_LightbarColorClear => Get("MacroAction_Type_LightbarColorClear");
    public string MacroAction_LightbarColorClear => Get("MacroAction_LightbarColorClear");
    public string MacroAction_LightbarColorClear_Tooltip => Get("MacroAction_LightbarColorClear_Tooltip");
    public string MacroAction_Type_LightbarModeSet => Get("MacroAction_Type_LightbarModeSet");
    public string MacroAction_LightbarModeSet_Format => Get("MacroAction_LightbarModeSet_Format");
    public string MacroAction_LightbarModeSet_Tooltip => Get("MacroAction_LightbarModeSet_Tooltip");
    public string MacroAction_Type_LightbarModeCycle => Get("MacroAction_Type_LightbarModeCycle");
    public string MacroAction_LightbarModeCycle_Format => Get("MacroAction_LightbarModeCycle_Format");
    public string MacroAction_LightbarModeCycle_Tooltip => Get("MacroAction_LightbarModeCycle_Tooltip");
    /// <summary>
    /// The Macro_Lightbar entries use the Macro_ prefix, while the action entries just above use
    /// MacroAction_. A caller must use the exact property name, because a similar-looking key under
    /// the other prefix is a different entry.
    /// </summary>
    public string Macro_LightbarHold_Label => Get("Macro_LightbarHold_Label");
    public string Macro_LightbarHold_Reactive => Get("Macro_LightbarHold_Reactive");
    public string Macro_LightbarHold_Sticky => Get("Macro_LightbarHold_Sticky");
    public string Macro_LightbarColorSource_Label => Get("Macro_LightbarColorSource_Label");
    public string Macro_LightbarColorSource_Fixed => Get("Macro_LightbarColorSource_Fixed");
    public string Macro_LightbarColorSource_RandomHue => Get("Macro_LightbarColorSource_RandomHue");
    public string Macro_LightbarColorSource_PaletteStep => Get("Macro_LightbarColorSource_PaletteStep");
    public string Macro_LightbarDecay_Label => Get("Macro_LightbarDecay_Label");
    public string Macro_LightbarFade_Label => Get("Macro_LightbarFade_Label");
    public string Macro_LightbarPalette_Label => Get("Macro_LightbarPalette_Label");
    public string Macro_LightbarPalette_Empty => Get("Macro_LightbarPalette_Empty");
    public string Macro_LightbarTargetMode_Label => Get("Macro_LightbarTargetMode_Label");
    public string Macro_LightbarCycleModes_Hint => Get("Macro_LightbarCycleModes_Hint");

    /// <summary>
    /// The rumble entries follow the same split as the lightbar entries: a Type_ key, a _Tooltip
    /// key, and either a _Format key or a bare key. Each is looked up on its own.
    /// </summary>
    public string MacroAction_Type_Rumble => Get("MacroAction_Type_Rumble");
    public string MacroAction_Rumble_Tooltip => Get("MacroAction_Rumble_Tooltip");
    public string MacroAction_Rumble_Reactive_Format => Get("MacroAction_Rumble_Reactive_Format");
    public string MacroAction_Rumble_Sticky_Format => Get("MacroAction_Rumble_Sticky_Format");
    public string MacroAction_Type_RumbleStop => Get("MacroAction_Type_RumbleStop");
    public string MacroAction_RumbleStop => Get("MacroAction_RumbleStop");
    public string MacroAction_RumbleStop_Tooltip => Get("MacroAction_RumbleStop_Tooltip");
    public string MacroAction_Type_RumbleTrigger => Get("MacroAction_Type_RumbleTrigger");
    public string MacroAction_RumbleTrigger_Tooltip => Get("MacroAction_RumbleTrigger_Tooltip");
    public string MacroAction_Type_RumbleTriggerStop => Get("MacroAction_Type_RumbleTriggerStop");
    public string MacroAction_RumbleTriggerStop => Get("MacroAction_RumbleTriggerStop");
    public string MacroAction_RumbleTriggerStop_Tooltip => Get("MacroAction_RumbleTriggerStop_Tooltip");

    /// <summary>
    /// Macro_SetGyroEngaged and MacroAction_SetGyroEngaged_Format differ only in prefix and suffix,
    /// yet Get treats them as unrelated keys. Keep both when changing the gyro editor.
    /// </summary>
    public string Macro_SetGyroEngaged => Get("Macro_SetGyroEngaged");
    public string Macro_SetGyroEngaged_Tooltip => Get("Macro_SetGyroEngaged_Tooltip");
    public string Macro_SetGyroEngaged_Mode_Label => Get("Macro_SetGyroEngaged_Mode_Label");
    public string Macro_SetGyroEngaged_Toggle => Get("Macro_SetGyroEngaged_Toggle");
    public string Macro_SetGyroEngaged_On => Get("Macro_SetGyroEngaged_On");
    public string Macro_SetGyroEngaged_Off => Get("Macro_SetGyroEngaged_Off");
    public string MacroAction_SetGyroEngaged_Format => Get("MacroAction_SetGyroEngaged_Format");

    public string MacroAction_Type_MouseRecenter => Get("MacroAction_Type_MouseRecenter");
    public string MacroAction_MouseRecenter_Tooltip => Get("MacroAction_MouseRecenter_Tooltip");
    public string MacroAction_MouseRecenter_Format => Get("MacroAction_MouseRecenter_Format");
    /// <summary>
    /// Macro_CursorRecenterMode_Label and Macro_CursorPinMode_Label sit next to the mouse action
    /// entries, but they are plain keys with no link to those entries apart from where they appear
    /// in the source.
    /// </summary>
    public string Macro_CursorRecenterMode_Label => Get("Macro_CursorRecenterMode_Label");
    public string MacroAction_Type_MouseFixPosition => Get("MacroAction_Type_MouseFixPosition");
    public string MacroAction_MouseFixPosition_Tooltip => Get("MacroAction_MouseFixPosition_Tooltip");
    public string MacroAction_MouseFixPosition_Format => Get("MacroAction_MouseFixPosition_Format");
    public string Macro_CursorPinMode_Label => Get("Macro_CursorPinMode_Label");
    public string Macro_CursorPinX_Label => Get("Macro_CursorPinX_Label");

    public string MacroAction_Type_MoveMouseToScreenPosition => Get("MacroAction_Type_MoveMouseToScreenPosition");
    public string MacroAction_MoveMouseToScreenPosition_Tooltip => Get("MacroAction_MoveMouseToScreenPosition_Tooltip");
    public string MacroAction_MoveMouseToScreenPosition_Format => Get("MacroAction_MoveMouseToScreenPosition_Format");

    public string MacroAction_Type_RepeatKeyWhileHeld => Get("MacroAction_Type_RepeatKeyWhileHeld");
    /// <summary>
    /// The voice-listen entries sit between the repeat-key getters. Because order does not matter,
    /// they could move without any change in behaviour. Each key still needs an entry that Get can
    /// resolve.
    /// </summary>
    public string MacroAction_Type_VoiceListenWhileHeld => Get("MacroAction_Type_VoiceListenWhileHeld");
    public string MacroAction_VoiceListenWhileHeld_Tooltip => Get("MacroAction_VoiceListenWhileHeld_Tooltip");
    public string MacroAction_RepeatKeyWhileHeld_Tooltip => Get("MacroAction_RepeatKeyWhileHeld_Tooltip");
    public string MacroAction_RepeatKeyWhileHeld_Format => Get("MacroAction_RepeatKeyWhileHeld_Format");

    public string MacroAction_Type_RepeatVcButtonWhileHeld => Get("MacroAction_Type_RepeatVcButtonWhileHeld");
    public string MacroAction_RepeatVcButtonWhileHeld_Tooltip => Get("MacroAction_RepeatVcButtonWhileHeld_Tooltip");
    public string MacroAction_RepeatVcButtonWhileHeld_Format => Get("MacroAction_RepeatVcButtonWhileHeld_Format");

    public string MacroAction_Type_ToggleVcButton => Get("MacroAction_Type_ToggleVcButton");
    public string MacroAction_ToggleVcButton_Tooltip => Get("MacroAction_ToggleVcButton_Tooltip");
    public string MacroAction_ToggleVcButton_Format => Get("MacroAction_ToggleVcButton_Format");

    public string MacroAction_Type_ToggleKey => Get("MacroAction_Type_ToggleKey");
    public string MacroAction_ToggleKey_Tooltip => Get("MacroAction_ToggleKey_Tooltip");

    public string MacroAction_Type_AxisHold => Get("MacroAction_Type_AxisHold");
    public string MacroAction_AxisHold_Tooltip => Get("MacroAction_AxisHold_Tooltip");
    /// <summary>
    /// This key reads HoldAxis, while its neighbours say AxisHold. The literal must stay exactly as
    /// written, because Get receives these characters. Changing it to match the Type_AxisHold
    /// naming would request a different entry.
    /// </summary>
    public string MacroAction_HoldAxis_Format => Get("MacroAction_HoldAxis_Format");

    public string MacroAction_Type_MouseWheelTap => Get("MacroAction_Type_MouseWheelTap");
    public string MacroAction_MouseWheelTap_Tooltip => Get("MacroAction_MouseWheelTap_Tooltip");

    public string MacroAction_Type_MouseNudge => Get("MacroAction_Type_MouseNudge");
    public string MacroAction_MouseNudge_Tooltip => Get("MacroAction_MouseNudge_Tooltip");
    public string MacroAction_MouseNudge_Format => Get("MacroAction_MouseNudge_Format");

    public string MacroAction_Type_CycleTapList => Get("MacroAction_Type_CycleTapList");
    public string MacroAction_CycleTapList_Tooltip => Get("MacroAction_CycleTapList_Tooltip");

    public string MacroAction_Type_ToggleMouseButton => Get("MacroAction_Type_ToggleMouseButton");
    public string MacroAction_ToggleMouseButton_Tooltip => Get("MacroAction_ToggleMouseButton_Tooltip");
    public string MacroAction_ToggleMouseButton_Format => Get("MacroAction_ToggleMouseButton_Format");

    public string MacroAction_Type_ToggleVcAxis => Get("MacroAction_Type_ToggleVcAxis");
    public string MacroAction_ToggleVcAxis_Tooltip => Get("MacroAction_ToggleVcAxis_Tooltip");
    public string MacroAction_ToggleVcAxis_Format => Get("MacroAction_ToggleVcAxis_Format");

    public string MacroAction_Type_RepeatVcAxisWhileHeld => Get("MacroAction_Type_RepeatVcAxisWhileHeld");
    public string MacroAction_RepeatVcAxisWhileHeld_Tooltip => Get("MacroAction_RepeatVcAxisWhileHeld_Tooltip");
    public string MacroAction_RepeatVcAxisWhileHeld_Format => Get("MacroAction_RepeatVcAxisWhileHeld_Format");

    public string MacroAction_Type_ToggleWheel => Get("MacroAction_Type_ToggleWheel");
    public string MacroAction_ToggleWheel_Tooltip => Get("MacroAction_ToggleWheel_Tooltip");
    public string MacroAction_ToggleWheel_Format => Get("MacroAction_ToggleWheel_Format");

    /// <summary>
    /// Every access to these getters runs Get again, so a view that re-reads many bound properties
    /// after one PropertyChanged event makes one Get call per property read.
    /// </summary>
    public string Macro_PulseWhileLatched => Get("Macro_PulseWhileLatched");
    public string Macro_PulseWhileLatched_Tooltip => Get("Macro_PulseWhileLatched_Tooltip");

    /// <summary>
    /// The pressure-turbo entries each pair a _Label or plain key with a _Tooltip key.
    /// Macro_PressureTurboHint has no tooltip partner, so each of these getters still has to be
    /// added one at a time.
    /// </summary>
    public string Macro_PressureScaledRate => Get("Macro_PressureScaledRate");
    public string Macro_PressureScaledRate_Tooltip => Get("Macro_PressureScaledRate_Tooltip");
    public string Macro_SlowInterval_Label => Get("Macro_SlowInterval_Label");
    public string Macro_SlowInterval_Tooltip => Get("Macro_SlowInterval_Tooltip");
    public string Macro_TurboRateCurve_Label => Get("Macro_TurboRateCurve_Label");
    public string Macro_PressureTurboHint => Get("Macro_PressureTurboHint");
    public string Macro_PressureStart_Label => Get("Macro_PressureStart_Label");
    public string Macro_PressureStart_Tooltip => Get("Macro_PressureStart_Tooltip");
    public string Macro_PressureEnd_Label => Get("Macro_PressureEnd_Label");
    public string Macro_PressureEnd_Tooltip => Get("Macro_PressureEnd_Tooltip");
    /// <summary>
    /// The Suffix entries are returned unformatted, like the _Format ones. Any joining with other
    /// text happens in the caller, not in this getter.
    /// </summary>
    public string MacroAction_PressureSuffix => Get("MacroAction_PressureSuffix");

    public string MacroAction_Type_AxisAdd => Get("MacroAction_Type_AxisAdd");
    public string MacroAction_AxisAdd_Tooltip => Get("MacroAction_AxisAdd_Tooltip");
    public string MacroAction_Type_AxisSetLatched => Get("MacroAction_Type_AxisSetLatched");
    public string MacroAction_AxisSetLatched_Tooltip => Get("MacroAction_AxisSetLatched_Tooltip");
    public string MacroAction_Type_AxisLatchRelease => Get("MacroAction_Type_AxisLatchRelease");
    public string MacroAction_AxisLatchRelease_Tooltip => Get("MacroAction_AxisLatchRelease_Tooltip");
    public string MacroAction_Type_AxisScale => Get("MacroAction_Type_AxisScale");
    public string MacroAction_AxisScale_Tooltip => Get("MacroAction_AxisScale_Tooltip");
    public string MacroAction_AxisSetLatched_Format => Get("MacroAction_AxisSetLatched_Format");
    public string MacroAction_AxisLatchRelease_Format => Get("MacroAction_AxisLatchRelease_Format");
    public string MacroAction_AxisScale_Format => Get("MacroAction_AxisScale_Format");
    /// <summary>
    /// MacroAction_AllAxes is a standalone key. No axis-related getter here returns it on its own;
    /// a caller has to read it explicitly.
    /// </summary>
    public string MacroAction_AllAxes => Get("MacroAction_AllAxes");
    public string MacroAction_AxisAdd_Format => Get("MacroAction_AxisAdd_Format");

    public string MacroAction_Type_ComboBreak => Get("MacroAction_Type_ComboBreak");
    public string MacroAction_ComboBreak_Tooltip => Get("MacroAction_ComboBreak_Tooltip");
    /// <summary>
    /// Macro_AxisYieldToPhysical and MacroAction_YieldSuffix are separate keys under different
    /// prefixes. Editing the suffix text does not change the checkbox label, and editing the label
    /// does not change the suffix.
    /// </summary>
    public string Macro_AxisYieldToPhysical => Get("Macro_AxisYieldToPhysical");
    public string Macro_AxisYieldToPhysical_Tooltip => Get("Macro_AxisYieldToPhysical_Tooltip");
    public string MacroAction_YieldSuffix => Get("MacroAction_YieldSuffix");
    /// <summary>
    /// MacroAction_CycleTapList_Format is declared well after the other CycleTapList getters, but
    /// because each is looked up by key alone this placement has no effect at run time.
    /// </summary>
    public string MacroAction_CycleTapList_Format => Get("MacroAction_CycleTapList_Format");
    public string Macro_CycleSteps_Label => Get("Macro_CycleSteps_Label");
    public string Macro_CycleWrap_Label => Get("Macro_CycleWrap_Label");
    /// <summary>
    /// MacroAction_ToggleKey_Format pairs with the ToggleKey type and tooltip keys only by their
    /// shared naming. No code here connects them.
    /// </summary>
    public string MacroAction_ToggleKey_Format => Get("MacroAction_ToggleKey_Format");

    public string MacroAction_Type_GyroRecenter => Get("MacroAction_Type_GyroRecenter");
    public string MacroAction_GyroRecenter_Tooltip => Get("MacroAction_GyroRecenter_Tooltip");
    /// <summary>
    /// Macro_HoldForMs and Macro_HoldForMs_Tooltip are not declared next to each other. They are
    /// still two independent getters, each passing its own literal key to Get.
    /// </summary>
    public string Macro_HoldForMs => Get("Macro_HoldForMs");
    public string Macro_ShortPress => Get("Macro_ShortPress");
    public string Macro_ShortPress_Tooltip => Get("Macro_ShortPress_Tooltip");
    public string Macro_HoldForMs_Tooltip => Get("Macro_HoldForMs_Tooltip");
    public string Macro_DoublePress => Get("Macro_DoublePress");
    public string Macro_DoublePress_Tooltip => Get("Macro_DoublePress_Tooltip");
    public string Macro_TriplePress => Get("Macro_TriplePress");
    /// <summary>
    /// The final getter follows the same pattern as all the others: its key matches its name
    /// exactly, and it returns Get's result without any change.
    /// </summary>
    public string Macro_TriplePress_Tooltip => Get("Macro_TriplePress_Tooltip");
}
