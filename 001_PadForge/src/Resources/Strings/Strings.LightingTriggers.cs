/*
 * Exposes a long run of read-only string properties, each of which passes a fixed key to Get and
 * returns whatever Get yields at the moment it is read. The getters are expression-bodied and keep
 * no backing field, so every read calls Get again and nothing here holds on to text. The class
 * declares INotifyPropertyChanged, the interface data binding listens to, so a binding that
 * re-reads a property after a change notification gets the current result of Get. Throughout, each
 * key literal spells its property's own name exactly.
 */
using System.ComponentModel;
using System.Resources;
using System.Runtime.CompilerServices;

namespace PadForge.Resources.Strings;

public partial class Strings : INotifyPropertyChanged
{
    /// <summary>
    /// The key is a plain string literal, not nameof, so renaming the property leaves the key as it
    /// was, and renaming the key leaves the property as it was. Both must be edited together to
    /// keep the name-equals-key pattern. A misspelt key still compiles and only shows its effect
    /// when the property is read.
    /// </summary>
    public string Devices_RemoveConfirm_Format => Get("Devices_RemoveConfirm_Format");
    /// <summary>
    /// Every property in this group follows the same shape: no parameters, no setter, one call to
    /// Get with the Devices_ key. Adding a new entry means copying this line and changing both the
    /// property name and the literal to the same new text.
    /// </summary>
    public string Devices_DragAssignHint => Get("Devices_DragAssignHint");
    public string Devices_Product => Get("Devices_Product");
    public string Devices_SubmitMapping => Get("Devices_SubmitMapping");
    public string Devices_VCAssignment => Get("Devices_VCAssignment");
    public string Devices_ToggleAssignment => Get("Devices_ToggleAssignment");
    public string Devices_NoSlotsHint => Get("Devices_NoSlotsHint");
    /// <summary>
    /// Because these getters have no setter, callers cannot change the text through the property.
    /// Any change in what a read returns can only come from what Get returns for the same key.
    /// </summary>
    public string Devices_InputMode => Get("Devices_InputMode");
    public string Devices_ForceRaw => Get("Devices_ForceRaw");
    public string Devices_ForceRawTooltip => Get("Devices_ForceRawTooltip");
    public string Devices_InputHiding => Get("Devices_InputHiding");
    public string Devices_HideFromGames => Get("Devices_HideFromGames");
    public string Devices_HideTooltip => Get("Devices_HideTooltip");
    public string Devices_HideTooltipInstall => Get("Devices_HideTooltipInstall");
    /// <summary>
    /// Each read runs Get again. A view that reads the property once and stores the string keeps
    /// that old text until it reads the property again.
    /// </summary>
    public string Devices_ConsumeMapped => Get("Devices_ConsumeMapped");
    public string Devices_ConsumeTooltip => Get("Devices_ConsumeTooltip");
    public string Devices_RawInputState => Get("Devices_RawInputState");
    public string Devices_EmptyHint => Get("Devices_EmptyHint");
    public string Devices_Axes => Get("Devices_Axes");
    public string Devices_Buttons => Get("Devices_Buttons");
    public string Devices_Keyboard => Get("Devices_Keyboard");
    public string Devices_AnalogKeys => Get("Devices_AnalogKeys");
    public string Devices_AnalogKeysHint => Get("Devices_AnalogKeysHint");
    public string Devices_Mouse => Get("Devices_Mouse");
    public string Devices_DPadPOV => Get("Devices_DPadPOV");
    public string Devices_POV => Get("Devices_POV");
    public string Devices_Gyroscope => Get("Devices_Gyroscope");
    public string Devices_Accelerometer => Get("Devices_Accelerometer");
    /// <summary>
    /// The _Format suffix is only part of the key and the property name. Nothing in this getter
    /// inserts values, so whatever the caller does with the returned text happens outside this
    /// member.
    /// </summary>
    public string Devices_Axis_Format => Get("Devices_Axis_Format");
    public string Devices_CapsSummary_Format => Get("Devices_CapsSummary_Format");
    public string Devices_Rumble => Get("Devices_Rumble");
    public string Devices_Nfc => Get("Devices_Nfc");
    public string Devices_Gyro => Get("Devices_Gyro");
    public string Devices_Accel => Get("Devices_Accel");
    /// <summary>
    /// The HideHid, Consume and Warn entries are independent lookups. Nothing here links a warning
    /// key to its action key, so removing one leaves the others working as before.
    /// </summary>
    public string Devices_HideHidAction => Get("Devices_HideHidAction");
    public string Devices_WarnHideHid_Keyboard => Get("Devices_WarnHideHid_Keyboard");
    public string Devices_WarnHideHid_Mouse => Get("Devices_WarnHideHid_Mouse");
    public string Devices_ConsumeAction => Get("Devices_ConsumeAction");
    public string Devices_WarnScope_Format => Get("Devices_WarnScope_Format");
    public string Devices_WarnHide_Format => Get("Devices_WarnHide_Format");
    public string Devices_WarnConsumeMouse => Get("Devices_WarnConsumeMouse");
    public string Devices_WarnConsumeKeyboard => Get("Devices_WarnConsumeKeyboard");
    public string Devices_WarnAction_Format => Get("Devices_WarnAction_Format");
    /// <summary>
    /// The two DeviceKind entries are separate keys with separate properties. Code that chooses
    /// between mouse and keyboard text picks the property; this member only returns what Get gives
    /// for its own key.
    /// </summary>
    public string Devices_DeviceKind_Mouse => Get("Devices_DeviceKind_Mouse");
    public string Devices_DeviceKind_Keyboard => Get("Devices_DeviceKind_Keyboard");
    /// <summary>
    /// Pad_Macros and Macro_CopyNameFormat use two different prefixes but the same lookup shape.
    /// The prefix is only part of the literal key and does not change how the text is fetched.
    /// </summary>
    public string Pad_Macros => Get("Pad_Macros");
    public string Macro_CopyNameFormat => Get("Macro_CopyNameFormat");

    /// <summary>
    /// Declaration order has no effect on lookup. Each property names its own key, so entries can
    /// be moved between groups or reordered without changing what any of them returns.
    /// </summary>
    public string Pad_Mappings => Get("Pad_Mappings");
    public string Pad_Sticks => Get("Pad_Sticks");
    public string Pad_Triggers => Get("Pad_Triggers");
    public string Pad_ForceFeedback => Get("Pad_ForceFeedback");
    public string Pad_ImpulseTriggers => Get("Pad_ImpulseTriggers");
    /// <summary>
    /// The ImpulseTriggers properties share a common key prefix, but each one is a distinct key.
    /// Reading the _Header property does not read or depend on the _Subtitle one.
    /// </summary>
    public string Pad_ImpulseTriggers_Header => Get("Pad_ImpulseTriggers_Header");
    public string Pad_ImpulseTriggers_Subtitle => Get("Pad_ImpulseTriggers_Subtitle");
    public string Pad_ImpulseTriggers_LeftTrigger => Get("Pad_ImpulseTriggers_LeftTrigger");
    public string Pad_ImpulseTriggers_RightTrigger => Get("Pad_ImpulseTriggers_RightTrigger");
    public string Pad_ImpulseTriggers_SwapTriggers => Get("Pad_ImpulseTriggers_SwapTriggers");
    public string Pad_ImpulseTriggers_AtTranslate => Get("Pad_ImpulseTriggers_AtTranslate");
    public string Pad_ImpulseTriggers_AtTranslate_Tooltip => Get("Pad_ImpulseTriggers_AtTranslate_Tooltip");
    /// <summary>
    /// These three GameMod entries end in _Format like the Devices ones. As there, the getter only
    /// hands back the text for the key.
    /// </summary>
    public string Pad_GameModTriggers_Format => Get("Pad_GameModTriggers_Format");
    public string Pad_GameModImpulse_Format => Get("Pad_GameModImpulse_Format");
    public string Pad_GameModLights_Format => Get("Pad_GameModLights_Format");
    public string Pad_ImpulseTriggers_TestLeftTrigger => Get("Pad_ImpulseTriggers_TestLeftTrigger");
    public string Pad_ImpulseTriggers_TestRightTrigger => Get("Pad_ImpulseTriggers_TestRightTrigger");
    public string Pad_ImpulseTriggers_MotorActivity => Get("Pad_ImpulseTriggers_MotorActivity");
    /// <summary>
    /// The Reset entries for impulse triggers are separate keys from the value labels they sit next
    /// to. Renaming a label property does not rename its reset counterpart.
    /// </summary>
    public string Pad_ResetImpulseTriggers => Get("Pad_ResetImpulseTriggers");
    public string Pad_ResetImpulseOverallGain => Get("Pad_ResetImpulseOverallGain");
    public string Pad_ResetImpulseLeft => Get("Pad_ResetImpulseLeft");
    public string Pad_ResetImpulseRight => Get("Pad_ResetImpulseRight");
    public string Pad_ConstantTriggerForce_Header => Get("Pad_ConstantTriggerForce_Header");
    public string Pad_TriggerRouting_Header => Get("Pad_TriggerRouting_Header");
    public string Pad_TriggerRouting_Description => Get("Pad_TriggerRouting_Description");
    public string Pad_ResetTriggerRouting => Get("Pad_ResetTriggerRouting");
    public string Pad_TriggerRouting_LeftTrigger => Get("Pad_TriggerRouting_LeftTrigger");
    public string Pad_TriggerRouting_RightTrigger => Get("Pad_TriggerRouting_RightTrigger");
    /// <summary>
    /// The Source keys end in None, MainLeft, MainRight, MaxOfBoth and SumOfBoth, one property
    /// each. A caller that shows them as a list decides their order; this code fixes none.
    /// </summary>
    public string Pad_TriggerRouting_Source => Get("Pad_TriggerRouting_Source");
    public string Pad_TriggerRouting_Source_None => Get("Pad_TriggerRouting_Source_None");
    public string Pad_TriggerRouting_Source_MainLeft => Get("Pad_TriggerRouting_Source_MainLeft");
    public string Pad_TriggerRouting_Source_MainRight => Get("Pad_TriggerRouting_Source_MainRight");
    public string Pad_TriggerRouting_Source_MaxOfBoth => Get("Pad_TriggerRouting_Source_MaxOfBoth");
    public string Pad_TriggerRouting_Source_SumOfBoth => Get("Pad_TriggerRouting_Source_SumOfBoth");
    /// <summary>
    /// The Mode keys (Off, Duplicate, Redirect) follow the same one-property-per-choice pattern as
    /// the Source keys above. Adding a choice means adding both a property and the matching key.
    /// </summary>
    public string Pad_TriggerRouting_Mode => Get("Pad_TriggerRouting_Mode");
    public string Pad_TriggerRouting_Mode_Off => Get("Pad_TriggerRouting_Mode_Off");
    public string Pad_TriggerRouting_Mode_Duplicate => Get("Pad_TriggerRouting_Mode_Duplicate");
    public string Pad_TriggerRouting_Mode_Redirect => Get("Pad_TriggerRouting_Mode_Redirect");
    public string Pad_TriggerRouting_Scale => Get("Pad_TriggerRouting_Scale");
    public string Pad_TriggerRouting_Activator => Get("Pad_TriggerRouting_Activator");
    public string Pad_TriggerRouting_ActivatorMode => Get("Pad_TriggerRouting_ActivatorMode");
    public string Pad_TriggerRouting_ActivatorMode_AlwaysOn => Get("Pad_TriggerRouting_ActivatorMode_AlwaysOn");
    /// <summary>
    /// The five ResetTriggerRoute entries each name a different key, even where the text might read
    /// alike. Merging two would change which key a caller's binding asks Get for.
    /// </summary>
    public string Pad_ResetTriggerRouteActivator => Get("Pad_ResetTriggerRouteActivator");
    public string Pad_ResetTriggerRouteSource => Get("Pad_ResetTriggerRouteSource");
    public string Pad_ResetTriggerRouteMode => Get("Pad_ResetTriggerRouteMode");
    public string Pad_ResetTriggerRouteScale => Get("Pad_ResetTriggerRouteScale");
    public string Pad_ResetTriggerRouteActivatorMode => Get("Pad_ResetTriggerRouteActivatorMode");
    public string Pad_ConstantTriggerForce_Description => Get("Pad_ConstantTriggerForce_Description");
    public string Pad_ConstantTriggerForce_Toggle => Get("Pad_ConstantTriggerForce_Toggle");
    public string Pad_ConstantTriggerForce_Left => Get("Pad_ConstantTriggerForce_Left");
    public string Pad_ConstantTriggerForce_Right => Get("Pad_ConstantTriggerForce_Right");
    public string Pad_ResetConstantTriggerForce => Get("Pad_ResetConstantTriggerForce");
    public string Pad_ResetConstantTriggerLeft => Get("Pad_ResetConstantTriggerLeft");
    public string Pad_ResetConstantTriggerRight => Get("Pad_ResetConstantTriggerRight");
    /// <summary>
    /// The AudioTriggerRumble group repeats the Header, Description and Toggle layout used for
    /// constant trigger force above. Each is still its own Get call with its own literal.
    /// </summary>
    public string Pad_AudioTriggerRumble_Header => Get("Pad_AudioTriggerRumble_Header");
    public string Pad_AudioTriggerRumble_Description => Get("Pad_AudioTriggerRumble_Description");
    public string Pad_AudioTriggerRumble_Toggle => Get("Pad_AudioTriggerRumble_Toggle");
    public string Pad_AudioTriggerRumble_Sensitivity => Get("Pad_AudioTriggerRumble_Sensitivity");
    public string Pad_AudioTriggerRumble_Cutoff => Get("Pad_AudioTriggerRumble_Cutoff");
    public string Pad_AudioTriggerRumble_LeftTrigger => Get("Pad_AudioTriggerRumble_LeftTrigger");
    public string Pad_AudioTriggerRumble_RightTrigger => Get("Pad_AudioTriggerRumble_RightTrigger");
    public string Pad_AudioTriggerRumble_Level => Get("Pad_AudioTriggerRumble_Level");
    public string Pad_ResetAudioTriggerRumble => Get("Pad_ResetAudioTriggerRumble");
    public string Pad_ResetAudioTriggerSensitivity => Get("Pad_ResetAudioTriggerSensitivity");
    public string Pad_ResetAudioTriggerCutoff => Get("Pad_ResetAudioTriggerCutoff");
    public string Pad_ResetAudioLeftTrigger => Get("Pad_ResetAudioLeftTrigger");
    public string Pad_ResetAudioRightTrigger => Get("Pad_ResetAudioRightTrigger");
    public string Pad_AdaptiveTriggers => Get("Pad_AdaptiveTriggers");
    public string Pad_AdaptiveTriggers_Header => Get("Pad_AdaptiveTriggers_Header");
    public string Pad_Sticks_Header => Get("Pad_Sticks_Header");
    public string Pad_Sticks_Subtitle => Get("Pad_Sticks_Subtitle");
    public string Pad_Triggers_Header => Get("Pad_Triggers_Header");
    public string Pad_Triggers_Subtitle => Get("Pad_Triggers_Subtitle");
    public string Pad_ForceFeedback_Header => Get("Pad_ForceFeedback_Header");
    public string Pad_ForceFeedback_Subtitle => Get("Pad_ForceFeedback_Subtitle");
    /// <summary>
    /// The ForceFeedback Route entries are eleven separate keys. A caller choosing among them by
    /// device state picks a property, and each property returns only the text for its own key.
    /// </summary>
    public string Pad_ForceFeedback_RouteHidpp => Get("Pad_ForceFeedback_RouteHidpp");
    public string Pad_ForceFeedback_RouteHidppFeedbackOff => Get("Pad_ForceFeedback_RouteHidppFeedbackOff");
    public string Pad_ForceFeedback_RouteHidppAsleep => Get("Pad_ForceFeedback_RouteHidppAsleep");
    public string Pad_ForceFeedback_RouteTouchSense => Get("Pad_ForceFeedback_RouteTouchSense");
    public string Pad_ForceFeedback_RouteGameSense => Get("Pad_ForceFeedback_RouteGameSense");
    public string Pad_ForceFeedback_RouteGameSenseShared => Get("Pad_ForceFeedback_RouteGameSenseShared");
    public string Pad_ForceFeedback_RouteGameSenseWaiting => Get("Pad_ForceFeedback_RouteGameSenseWaiting");
    public string Pad_ForceFeedback_RouteGameSenseRefused => Get("Pad_ForceFeedback_RouteGameSenseRefused");
    public string Pad_ForceFeedback_RouteSensa => Get("Pad_ForceFeedback_RouteSensa");
    public string Pad_ForceFeedback_RouteSensaWaiting => Get("Pad_ForceFeedback_RouteSensaWaiting");
    public string Pad_AdaptiveTriggers_Subtitle => Get("Pad_AdaptiveTriggers_Subtitle");
    public string Pad_LeftTrigger => Get("Pad_LeftTrigger");
    public string Pad_RightTrigger => Get("Pad_RightTrigger");
    public string Pad_TriggerMode => Get("Pad_TriggerMode");
    /// <summary>
    /// Each AT mode label from Off to MultiPosVibration has a matching _Tooltip property further
    /// down with the same stem plus _Tooltip. The pairing holds only by naming; nothing in the code
    /// ties a label to its tooltip.
    /// </summary>
    public string Pad_AT_Off => Get("Pad_AT_Off");
    public string Pad_AT_Feedback => Get("Pad_AT_Feedback");
    public string Pad_AT_Weapon => Get("Pad_AT_Weapon");
    public string Pad_AT_Vibration => Get("Pad_AT_Vibration");
    public string Pad_AT_MultiPosFeedback => Get("Pad_AT_MultiPosFeedback");
    public string Pad_AT_Slope => Get("Pad_AT_Slope");
    public string Pad_AT_MultiPosVibration => Get("Pad_AT_MultiPosVibration");
    public string Pad_AT_Range => Get("Pad_AT_Range");
    public string Pad_AT_Strength => Get("Pad_AT_Strength");
    public string Pad_AT_Frequency => Get("Pad_AT_Frequency");
    public string Pad_AT_Off_Tooltip => Get("Pad_AT_Off_Tooltip");
    public string Pad_AT_Feedback_Tooltip => Get("Pad_AT_Feedback_Tooltip");
    public string Pad_AT_Weapon_Tooltip => Get("Pad_AT_Weapon_Tooltip");
    public string Pad_AT_Vibration_Tooltip => Get("Pad_AT_Vibration_Tooltip");
    public string Pad_AT_MultiPosFeedback_Tooltip => Get("Pad_AT_MultiPosFeedback_Tooltip");
    public string Pad_AT_Slope_Tooltip => Get("Pad_AT_Slope_Tooltip");
    public string Pad_AT_MultiPosVibration_Tooltip => Get("Pad_AT_MultiPosVibration_Tooltip");
    /// <summary>
    /// This tooltip entry has no label property of the same stem in this group, unlike the seven
    /// mode tooltips just above it.
    /// </summary>
    public string Pad_AT_LoadGameCubePreset_Tooltip => Get("Pad_AT_LoadGameCubePreset_Tooltip");

    public string Pad_Lighting => Get("Pad_Lighting");
    public string Pad_Lighting_Header => Get("Pad_Lighting_Header");
    public string Pad_Lighting_Subtitle => Get("Pad_Lighting_Subtitle");
    public string Pad_Lighting_PlayerIdle_Hint => Get("Pad_Lighting_PlayerIdle_Hint");
    public string Pad_Lighting_PeripheralSubtitle => Get("Pad_Lighting_PeripheralSubtitle");
    public string Pad_Lighting_ControlCard => Get("Pad_Lighting_ControlCard");
    public string Pad_Lighting_ControlDevice => Get("Pad_Lighting_ControlDevice");
    public string Pad_Lighting_ControlDevice_Tooltip => Get("Pad_Lighting_ControlDevice_Tooltip");
    /// <summary>
    /// The ClaimLevel entries have two tooltip keys, one plain and one ending in NoHostMode. Which
    /// one is shown is chosen by the caller; each getter here returns only its own key's text.
    /// </summary>
    public string Pad_Lighting_ClaimLevel => Get("Pad_Lighting_ClaimLevel");
    public string Pad_Lighting_ClaimLevel_Colors => Get("Pad_Lighting_ClaimLevel_Colors");
    public string Pad_Lighting_ClaimLevel_Power => Get("Pad_Lighting_ClaimLevel_Power");
    public string Pad_Lighting_ClaimLevel_HostMode => Get("Pad_Lighting_ClaimLevel_HostMode");
    public string Pad_Lighting_ClaimLevel_Tooltip => Get("Pad_Lighting_ClaimLevel_Tooltip");
    public string Pad_Lighting_ClaimLevel_TooltipNoHostMode => Get("Pad_Lighting_ClaimLevel_TooltipNoHostMode");
    /// <summary>
    /// The RouteDirect family spans eight keys that differ only by suffix. Each suffix is part of a
    /// full, distinct key, so a typo in one suffix affects only that single property.
    /// </summary>
    public string Pad_Lighting_RouteDirect => Get("Pad_Lighting_RouteDirect");
    public string Pad_Lighting_RouteDirectPower => Get("Pad_Lighting_RouteDirectPower");
    public string Pad_Lighting_RouteDirectHostMode => Get("Pad_Lighting_RouteDirectHostMode");
    public string Pad_Lighting_RouteDirectChangingThroughLampArray => Get("Pad_Lighting_RouteDirectChangingThroughLampArray");
    public string Pad_Lighting_RouteDirectBesideWindows => Get("Pad_Lighting_RouteDirectBesideWindows");
    public string Pad_Lighting_RouteDirectStored => Get("Pad_Lighting_RouteDirectStored");
    public string Pad_Lighting_RouteDirectSteadyOnly => Get("Pad_Lighting_RouteDirectSteadyOnly");
    public string Pad_Lighting_RouteDirectStoredEffects => Get("Pad_Lighting_RouteDirectStoredEffects");
    /// <summary>
    /// This Peripheral_ entry, like the Status_ one two lines below, sits among Pad_Lighting keys
    /// but looks up only its own literal. Its position in the list has no effect on what it
    /// returns.
    /// </summary>
    public string Peripheral_SerialDeviceOnPort => Get("Peripheral_SerialDeviceOnPort");
    public string Pad_Lighting_RouteRefused => Get("Pad_Lighting_RouteRefused");
    public string Status_DriverLeft_Format => Get("Status_DriverLeft_Format");
    public string Pad_Lighting_RouteWindowsHolds => Get("Pad_Lighting_RouteWindowsHolds");
    public string Pad_Lighting_RouteHeldByProgram => Get("Pad_Lighting_RouteHeldByProgram");
    public string Pad_Lighting_RouteAsleep => Get("Pad_Lighting_RouteAsleep");
    public string Pad_Lighting_RouteThrough => Get("Pad_Lighting_RouteThrough");
    public string Pad_Lighting_RouteThroughOrDirect => Get("Pad_Lighting_RouteThroughOrDirect");
    public string Pad_Lighting_RouteLeftToProgram => Get("Pad_Lighting_RouteLeftToProgram");
    /// <summary>
    /// The OpenRgb route entries differ from one another only by suffix (Only, LeftTo,
    /// ServerNoAnswer). Each is its own key, and none of these getters reads another property.
    /// </summary>
    public string Pad_Lighting_RouteThroughOpenRgb => Get("Pad_Lighting_RouteThroughOpenRgb");
    public string Pad_Lighting_RouteThroughOpenRgbOnly => Get("Pad_Lighting_RouteThroughOpenRgbOnly");
    public string Pad_Lighting_RouteLeftToOpenRgb => Get("Pad_Lighting_RouteLeftToOpenRgb");
    public string Pad_Lighting_RouteOpenRgbServerNoAnswer => Get("Pad_Lighting_RouteOpenRgbServerNoAnswer");
    public string Pad_Lighting_RouteIcueSdkOff => Get("Pad_Lighting_RouteIcueSdkOff");
    public string Pad_Lighting_RouteProgramRefused => Get("Pad_Lighting_RouteProgramRefused");
    public string Pad_Lighting_RouteShared => Get("Pad_Lighting_RouteShared");
    public string Pad_Lighting_RouteSharedVendorRow => Get("Pad_Lighting_RouteSharedVendorRow");
    public string Pad_Lighting_RouteOtherController => Get("Pad_Lighting_RouteOtherController");
    public string Pad_Lighting_RouteOtherControllerOnly => Get("Pad_Lighting_RouteOtherControllerOnly");
    public string Pad_Lighting_RouteOtherRow => Get("Pad_Lighting_RouteOtherRow");
    public string Pad_Lighting_RouteOtherRowOnly => Get("Pad_Lighting_RouteOtherRowOnly");
    public string Pad_Lighting_RouteWaiting => Get("Pad_Lighting_RouteWaiting");
    public string Pad_Lighting_RouteWindowsLighting => Get("Pad_Lighting_RouteWindowsLighting");
    public string Pad_Lighting_RouteWindowsLightingBuiltIn => Get("Pad_Lighting_RouteWindowsLightingBuiltIn");
    public string Pad_Lighting_RouteCannotLight => Get("Pad_Lighting_RouteCannotLight");
    public string Pad_Lighting_RouteVendorRow => Get("Pad_Lighting_RouteVendorRow");
    public string Pad_Lighting_RouteVendorRowWaiting => Get("Pad_Lighting_RouteVendorRowWaiting");
    /// <summary>
    /// The VendorRowExamples keys end in six different suffixes, each with its own property. Adding
    /// another example needs both a new property and a key of the same name.
    /// </summary>
    public string Pad_Lighting_VendorRowExamples_Chroma => Get("Pad_Lighting_VendorRowExamples_Chroma");
    public string Pad_Lighting_VendorRowExamples_LedSdk => Get("Pad_Lighting_VendorRowExamples_LedSdk");
    public string Pad_Lighting_VendorRowExamples_GameSense => Get("Pad_Lighting_VendorRowExamples_GameSense");
    public string Pad_Lighting_VendorRowExamples_Aura => Get("Pad_Lighting_VendorRowExamples_Aura");
    public string Pad_Lighting_VendorRowExamples_MysticLight => Get("Pad_Lighting_VendorRowExamples_MysticLight");
    public string Pad_Lighting_VendorRowExamples_Icue => Get("Pad_Lighting_VendorRowExamples_Icue");
    public string Pad_Lighting_BaseColor => Get("Pad_Lighting_BaseColor");
    public string Pad_Lighting_Hex => Get("Pad_Lighting_Hex");
    public string Pad_Lighting_HexTooltip => Get("Pad_Lighting_HexTooltip");
    public string Pad_Lighting_RemoveColor => Get("Pad_Lighting_RemoveColor");
    public string Pad_Lighting_KeyColors => Get("Pad_Lighting_KeyColors");
    public string Pad_Lighting_LedStrips => Get("Pad_Lighting_LedStrips");
    public string Pad_Lighting_LedStrips_Description => Get("Pad_Lighting_LedStrips_Description");
    /// <summary>
    /// This header key carries the _Format suffix. As with the other _Format entries, the getter
    /// returns the fetched text as it is, and any value filling happens in the caller.
    /// </summary>
    public string Pad_Lighting_LedStrips_Header_Format => Get("Pad_Lighting_LedStrips_Header_Format");
    public string Pad_Lighting_LedStrips_Tooltip => Get("Pad_Lighting_LedStrips_Tooltip");
    public string Pad_Lighting_LedStrips_ResetAll => Get("Pad_Lighting_LedStrips_ResetAll");
    public string Pad_Lighting_ZoneColors => Get("Pad_Lighting_ZoneColors");
    public string Pad_Lighting_KeyColors_Description => Get("Pad_Lighting_KeyColors_Description");
    public string Pad_Lighting_ZoneColors_Description => Get("Pad_Lighting_ZoneColors_Description");
    public string Pad_Lighting_KeyColors_ResetAll_Tooltip => Get("Pad_Lighting_KeyColors_ResetAll_Tooltip");
    public string Pad_Lighting_KeyColors_Others => Get("Pad_Lighting_KeyColors_Others");
    public string Pad_Lighting_KeyColors_Others_Tooltip => Get("Pad_Lighting_KeyColors_Others_Tooltip");
    /// <summary>
    /// This entry combines the Others stem with a _Format suffix. It is still a single key passed
    /// unchanged to Get.
    /// </summary>
    public string Pad_Lighting_KeyColors_Others_BaseLayer_Format => Get("Pad_Lighting_KeyColors_Others_BaseLayer_Format");
    public string Pad_Lighting_KeyColors_Others_Mode => Get("Pad_Lighting_KeyColors_Others_Mode");
    public string Pad_Lighting_KeyColors_Others_Off => Get("Pad_Lighting_KeyColors_Others_Off");
    public string Pad_Lighting_KeyColors_Others_Color => Get("Pad_Lighting_KeyColors_Others_Color");
    public string Pad_Lighting_KeyColors_PickHint => Get("Pad_Lighting_KeyColors_PickHint");
    public string Pad_Lighting_KeyColors_NoneSelected => Get("Pad_Lighting_KeyColors_NoneSelected");
    public string Pad_Lighting_KeyColors_Selected_Format => Get("Pad_Lighting_KeyColors_Selected_Format");
    /// <summary>
    /// The Select entries (AllKeys, NumberRow, FunctionKeys, NumberPad, Arrows, Wasd) are labels
    /// only. Nothing in these getters selects keys or knows which keys belong to each set.
    /// </summary>
    public string Pad_Lighting_KeyColors_SelectAllKeys => Get("Pad_Lighting_KeyColors_SelectAllKeys");
    public string Pad_Lighting_KeyColors_SelectNumberRow => Get("Pad_Lighting_KeyColors_SelectNumberRow");
    public string Pad_Lighting_KeyColors_SelectFunctionKeys => Get("Pad_Lighting_KeyColors_SelectFunctionKeys");
    public string Pad_Lighting_KeyColors_SelectNumberPad => Get("Pad_Lighting_KeyColors_SelectNumberPad");
    public string Pad_Lighting_KeyColors_SelectArrows => Get("Pad_Lighting_KeyColors_SelectArrows");
    public string Pad_Lighting_KeyColors_SelectWasd => Get("Pad_Lighting_KeyColors_SelectWasd");
    /// <summary>
    /// Edge and Edge_Format are two separate keys despite sharing a stem. Reading one never reads
    /// the other.
    /// </summary>
    public string Pad_Lighting_KeyColors_Edge => Get("Pad_Lighting_KeyColors_Edge");
    public string Pad_Lighting_KeyColors_Edge_Format => Get("Pad_Lighting_KeyColors_Edge_Format");
    /// <summary>
    /// The last entry follows the same rule as the rest: a read-only property whose name matches
    /// its key literal, re-read through Get on every access.
    /// </summary>
    public string Pad_Lighting_KeyColors_Logo => Get("Pad_Lighting_KeyColors_Logo");
}
