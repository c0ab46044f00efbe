/*
 * Provides display text for lighting, steering, wheel, device-import, profile-management and
 * flick-stick controls as read-only string properties on the Strings partial class. Each property
 * is expression-bodied and passes Get a string literal identical to its own name. Nothing is
 * stored in this part, so every read calls Get again and sees whatever it returns at that moment.
 * The compiler does not tie the literal to the property name, so a property reads the intended
 * text only while its literal matches its key exactly. This declaration lists
 * INotifyPropertyChanged and adds no fields or state of its own.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PadForge.Resources.Strings;

public partial class Strings : INotifyPropertyChanged
{
    /// <summary>
    /// The key-colour labels start here. The getter calls Get on every read instead of caching, so
    /// a later read may return a different value. No field in this file has to be refreshed for
    /// that to happen.
    /// </summary>
    public string Pad_Lighting_KeyColors_Status => Get("Pad_Lighting_KeyColors_Status");

    public string Pad_Lighting_KeyColors_GameMode => Get("Pad_Lighting_KeyColors_GameMode");

    /// <summary>
    /// Keys ending in _Format go to Get exactly like the rest. The suffix is only part of the
    /// literal, so any substitution into the returned text is done by whoever reads the property,
    /// not here.
    /// </summary>
    public string Pad_Lighting_KeyColors_MacroKey_Format => Get("Pad_Lighting_KeyColors_MacroKey_Format");

    public string Pad_Lighting_KeyColors_ProfileKey_Format => Get("Pad_Lighting_KeyColors_ProfileKey_Format");

    public string Pad_Lighting_KeyColors_Fan => Get("Pad_Lighting_KeyColors_Fan");

    /// <summary>
    /// Select-all and clear-selection have separate keys. Each action's wording is looked up on its
    /// own, and changing one entry cannot affect the other.
    /// </summary>
    public string Pad_Lighting_KeyColors_SelectAllLights => Get("Pad_Lighting_KeyColors_SelectAllLights");

    public string Pad_Lighting_KeyColors_ClearSelection => Get("Pad_Lighting_KeyColors_ClearSelection");

    public string Pad_Lighting_KeyColors_PickByPressing => Get("Pad_Lighting_KeyColors_PickByPressing");

    /// <summary>
    /// From here, actions come in pairs: a label key and a matching _Tooltip key. Renaming the
    /// label property or its literal leaves the tooltip's name and literal unchanged, so the pair
    /// has to be kept in step by hand.
    /// </summary>
    public string Pad_Lighting_KeyColors_PickByPressing_Tooltip => Get("Pad_Lighting_KeyColors_PickByPressing_Tooltip");

    public string Pad_Lighting_KeyColors_ApplyColor => Get("Pad_Lighting_KeyColors_ApplyColor");

    public string Pad_Lighting_KeyColors_ApplyColor_Tooltip => Get("Pad_Lighting_KeyColors_ApplyColor_Tooltip");

    public string Pad_Lighting_KeyColors_RemoveColor => Get("Pad_Lighting_KeyColors_RemoveColor");

    public string Pad_Lighting_KeyColors_RemoveColor_Tooltip => Get("Pad_Lighting_KeyColors_RemoveColor_Tooltip");

    public string Pad_Lighting_KeyColors_ClearLayer => Get("Pad_Lighting_KeyColors_ClearLayer");

    public string Pad_Lighting_KeyColors_ClearLayer_Tooltip => Get("Pad_Lighting_KeyColors_ClearLayer_Tooltip");

    /// <summary>
    /// The unnamed-key, zone and light labels are separate _Format keys. Each is fetched on its
    /// own, and this code never combines them with one another.
    /// </summary>
    public string Pad_Lighting_KeyColors_UnnamedKey_Format => Get("Pad_Lighting_KeyColors_UnnamedKey_Format");

    public string Pad_Lighting_KeyColors_Zone_Format => Get("Pad_Lighting_KeyColors_Zone_Format");

    public string Pad_Lighting_KeyColors_Light_Format => Get("Pad_Lighting_KeyColors_Light_Format");

    public string Pad_Lighting_KeyColors_LightColor_Format => Get("Pad_Lighting_KeyColors_LightColor_Format");

    public string Pad_Lighting_KeyColors_LightBaseLayer_Format => Get("Pad_Lighting_KeyColors_LightBaseLayer_Format");

    /// <summary>
    /// The mic LED options are Off, Solid, Pulse and FollowDevice, plus a picker label, each with
    /// its own key. The order a list shows them in is set by the code that reads these properties,
    /// not by the order of these declarations.
    /// </summary>
    public string Pad_Lighting_MicLed_Off => Get("Pad_Lighting_MicLed_Off");

    public string Pad_Lighting_MicLed_Solid => Get("Pad_Lighting_MicLed_Solid");

    public string Pad_Lighting_MicLed_Pulse => Get("Pad_Lighting_MicLed_Pulse");

    public string Pad_Lighting_MicLed_FollowDevice => Get("Pad_Lighting_MicLed_FollowDevice");

    public string Pad_Lighting_MicLed_FollowDevice_Picker => Get("Pad_Lighting_MicLed_FollowDevice_Picker");

    /// <summary>
    /// The indicator LED heading and its subtitle are two keys. A view can show either one without
    /// the other.
    /// </summary>
    public string Pad_Lighting_IndicatorLeds => Get("Pad_Lighting_IndicatorLeds");

    public string Pad_Lighting_IndicatorLeds_Subtitle => Get("Pad_Lighting_IndicatorLeds_Subtitle");

    /// <summary>
    /// Each reset target below has its own fixed key. Pad_ResetSection_Format is a separate
    /// template key, and this file does not decide which of the two a caller uses.
    /// </summary>
    public string Pad_ResetLightbar => Get("Pad_ResetLightbar");

    public string Pad_ResetIndicatorLeds => Get("Pad_ResetIndicatorLeds");

    public string Pad_ResetForceFeedback => Get("Pad_ResetForceFeedback");

    public string Pad_ResetAudioRumble => Get("Pad_ResetAudioRumble");

    public string Pad_ResetSection_Format => Get("Pad_ResetSection_Format");

    public string Pad_ClearMappings => Get("Pad_ClearMappings");

    /// <summary>
    /// The confirmation text for clearing mappings has its own key, apart from the
    /// Pad_ClearMappings button label. Changing one leaves the other untouched.
    /// </summary>
    public string Pad_ClearMappingsConfirm => Get("Pad_ClearMappingsConfirm");

    public string Pad_Lighting_PlayerPattern => Get("Pad_Lighting_PlayerPattern");

    public string Pad_Lighting_MuteLedMode => Get("Pad_Lighting_MuteLedMode");

    public string Pad_Lighting_LedBrightness => Get("Pad_Lighting_LedBrightness");

    /// <summary>
    /// Player LED choices are separate properties: Off, PlayerNumber, P1 to P4 and All. There is no
    /// indexed accessor, so code that starts from a player number must pick the matching property
    /// itself; for example, number 3 maps to Pad_Lighting_PlayerLed_P3.
    /// </summary>
    public string Pad_Lighting_PlayerLed_Off => Get("Pad_Lighting_PlayerLed_Off");

    public string Pad_Lighting_PlayerLed_PlayerNumber => Get("Pad_Lighting_PlayerLed_PlayerNumber");

    public string Pad_Lighting_PlayerLed_P1 => Get("Pad_Lighting_PlayerLed_P1");

    public string Pad_Lighting_PlayerLed_P2 => Get("Pad_Lighting_PlayerLed_P2");

    public string Pad_Lighting_PlayerLed_P3 => Get("Pad_Lighting_PlayerLed_P3");

    public string Pad_Lighting_PlayerLed_P4 => Get("Pad_Lighting_PlayerLed_P4");

    public string Pad_Lighting_PlayerLed_All => Get("Pad_Lighting_PlayerLed_All");

    /// <summary>
    /// The three brightness levels, High, Medium and Low, are separate keys. Any mapping from a
    /// numeric level to one of them happens outside this file.
    /// </summary>
    public string Pad_Lighting_PlayerLed_Brightness_High => Get("Pad_Lighting_PlayerLed_Brightness_High");

    public string Pad_Lighting_PlayerLed_Brightness_Medium => Get("Pad_Lighting_PlayerLed_Brightness_Medium");

    public string Pad_Lighting_PlayerLed_Brightness_Low => Get("Pad_Lighting_PlayerLed_Brightness_Low");

    /// <summary>
    /// The audio lightbar labels cover sensitivity, cross-fade width, three band colours and two
    /// transition labels. Each one is a plain lookup with no value computed here.
    /// </summary>
    public string Pad_Lighting_AudioLightbar_Sensitivity => Get("Pad_Lighting_AudioLightbar_Sensitivity");

    public string Pad_Lighting_AudioLightbar_CrossFadeWidth => Get("Pad_Lighting_AudioLightbar_CrossFadeWidth");

    public string Pad_Lighting_AudioLightbar_LowColor => Get("Pad_Lighting_AudioLightbar_LowColor");

    public string Pad_Lighting_AudioLightbar_MidColor => Get("Pad_Lighting_AudioLightbar_MidColor");

    public string Pad_Lighting_AudioLightbar_HighColor => Get("Pad_Lighting_AudioLightbar_HighColor");

    public string Pad_Lighting_AudioLightbar_LowToMid => Get("Pad_Lighting_AudioLightbar_LowToMid");

    public string Pad_Lighting_AudioLightbar_MidToHigh => Get("Pad_Lighting_AudioLightbar_MidToHigh");

    /// <summary>
    /// Pad_Lighting_Mode is the heading key, and each Mode_ property after it is one option. Adding
    /// a mode needs a new property here with a literal under the same name for Get to receive.
    /// </summary>
    public string Pad_Lighting_Mode => Get("Pad_Lighting_Mode");

    public string Pad_Lighting_Mode_Off => Get("Pad_Lighting_Mode_Off");

    public string Pad_Lighting_Mode_PlayerNumber => Get("Pad_Lighting_Mode_PlayerNumber");

    public string Pad_Lighting_Mode_Static => Get("Pad_Lighting_Mode_Static");

    public string Pad_Lighting_Mode_Breathing => Get("Pad_Lighting_Mode_Breathing");

    public string Pad_Lighting_Mode_Rainbow => Get("Pad_Lighting_Mode_Rainbow");

    public string Pad_Lighting_Mode_ColorCycle => Get("Pad_Lighting_Mode_ColorCycle");

    public string Pad_Lighting_Mode_AudioPulse => Get("Pad_Lighting_Mode_AudioPulse");

    public string Pad_Lighting_Mode_AudioPulseRandom => Get("Pad_Lighting_Mode_AudioPulseRandom");

    public string Pad_Lighting_Mode_AudioPulseRainbow => Get("Pad_Lighting_Mode_AudioPulseRainbow");

    public string Pad_Lighting_Mode_AudioThresholds => Get("Pad_Lighting_Mode_AudioThresholds");

    public string Pad_Lighting_Mode_AudioGradient => Get("Pad_Lighting_Mode_AudioGradient");

    public string Pad_Lighting_Mode_AudioCrossFade => Get("Pad_Lighting_Mode_AudioCrossFade");

    /// <summary>
    /// Battery and Strobe sit in the mode list. The two battery colour labels that follow are
    /// separate keys, not derived from the mode label.
    /// </summary>
    public string Pad_Lighting_Mode_Battery => Get("Pad_Lighting_Mode_Battery");

    public string Pad_Lighting_Mode_Strobe => Get("Pad_Lighting_Mode_Strobe");

    public string Pad_Lighting_BatteryLowColor => Get("Pad_Lighting_BatteryLowColor");

    public string Pad_Lighting_BatteryHighColor => Get("Pad_Lighting_BatteryHighColor");

    /// <summary>
    /// Input-reactive text appears in two sets: the Mode_InputReactive entries and the
    /// InputReactive_Off, Random, Cycle and Fixed options. These are different keys even where the
    /// wording could overlap, such as Mode_InputReactiveFixed and InputReactive_Fixed.
    /// </summary>
    public string Pad_Lighting_Mode_InputReactive => Get("Pad_Lighting_Mode_InputReactive");

    public string Pad_Lighting_Mode_InputReactiveCycle => Get("Pad_Lighting_Mode_InputReactiveCycle");

    public string Pad_Lighting_Mode_InputReactiveFixed => Get("Pad_Lighting_Mode_InputReactiveFixed");

    public string Pad_Lighting_InputReactive => Get("Pad_Lighting_InputReactive");

    public string Pad_Lighting_InputReactive_Off => Get("Pad_Lighting_InputReactive_Off");

    public string Pad_Lighting_InputReactive_Random => Get("Pad_Lighting_InputReactive_Random");

    public string Pad_Lighting_InputReactive_Cycle => Get("Pad_Lighting_InputReactive_Cycle");

    public string Pad_Lighting_InputReactive_Fixed => Get("Pad_Lighting_InputReactive_Fixed");

    /// <summary>
    /// This reset key has no Lighting_ segment, unlike the input-reactive labels around it. Code
    /// that reads it must use the name exactly as written.
    /// </summary>
    public string Pad_ResetInputReactive => Get("Pad_ResetInputReactive");

    public string Pad_Lighting_InputReactive_FixedColor => Get("Pad_Lighting_InputReactive_FixedColor");

    public string Pad_Lighting_Period => Get("Pad_Lighting_Period");

    public string Pad_Lighting_RainbowBrightness => Get("Pad_Lighting_RainbowBrightness");

    /// <summary>
    /// The screen-colour mode label and its hint are separate keys from the display-picker labels
    /// that follow.
    /// </summary>
    public string Pad_Lighting_Mode_ScreenColor => Get("Pad_Lighting_Mode_ScreenColor");

    public string Pad_Lighting_ScreenHint => Get("Pad_Lighting_ScreenHint");

    public string Pad_Lighting_ScreenDisplay => Get("Pad_Lighting_ScreenDisplay");

    public string Pad_Lighting_ScreenDisplayPrimary => Get("Pad_Lighting_ScreenDisplayPrimary");

    public string Pad_Lighting_ScreenDisplayItem => Get("Pad_Lighting_ScreenDisplayItem");

    public string Pad_Lighting_ScreenDisplayGone => Get("Pad_Lighting_ScreenDisplayGone");

    public string Pad_Lighting_ScreenArea => Get("Pad_Lighting_ScreenArea");

    /// <summary>
    /// There are eleven area keys: WholeScreen, nine fixed regions from TopLeft to BottomRight, and
    /// Custom. The Left, Top, Width and Height labels are declared right after Custom.
    /// </summary>
    public string Pad_Lighting_ScreenArea_WholeScreen => Get("Pad_Lighting_ScreenArea_WholeScreen");

    public string Pad_Lighting_ScreenArea_TopLeft => Get("Pad_Lighting_ScreenArea_TopLeft");

    public string Pad_Lighting_ScreenArea_Top => Get("Pad_Lighting_ScreenArea_Top");

    public string Pad_Lighting_ScreenArea_TopRight => Get("Pad_Lighting_ScreenArea_TopRight");

    public string Pad_Lighting_ScreenArea_Left => Get("Pad_Lighting_ScreenArea_Left");

    public string Pad_Lighting_ScreenArea_Center => Get("Pad_Lighting_ScreenArea_Center");

    public string Pad_Lighting_ScreenArea_Right => Get("Pad_Lighting_ScreenArea_Right");

    public string Pad_Lighting_ScreenArea_BottomLeft => Get("Pad_Lighting_ScreenArea_BottomLeft");

    public string Pad_Lighting_ScreenArea_Bottom => Get("Pad_Lighting_ScreenArea_Bottom");

    public string Pad_Lighting_ScreenArea_BottomRight => Get("Pad_Lighting_ScreenArea_BottomRight");

    public string Pad_Lighting_ScreenArea_Custom => Get("Pad_Lighting_ScreenArea_Custom");

    public string Pad_Lighting_ScreenLeft => Get("Pad_Lighting_ScreenLeft");

    public string Pad_Lighting_ScreenTop => Get("Pad_Lighting_ScreenTop");

    public string Pad_Lighting_ScreenWidth => Get("Pad_Lighting_ScreenWidth");

    public string Pad_Lighting_ScreenHeight => Get("Pad_Lighting_ScreenHeight");

    /// <summary>
    /// The capture method heading has two options, MostCommon and Average, each fetched by its own
    /// literal.
    /// </summary>
    public string Pad_Lighting_ScreenMethod => Get("Pad_Lighting_ScreenMethod");

    public string Pad_Lighting_ScreenMethod_MostCommon => Get("Pad_Lighting_ScreenMethod_MostCommon");

    public string Pad_Lighting_ScreenMethod_Average => Get("Pad_Lighting_ScreenMethod_Average");

    /// <summary>
    /// The saturation, smoothing and spread labels, and the waiting and unavailable status texts,
    /// are independent lookups. None is built from another.
    /// </summary>
    public string Pad_Lighting_ScreenSaturation => Get("Pad_Lighting_ScreenSaturation");

    public string Pad_Lighting_ScreenSmoothing => Get("Pad_Lighting_ScreenSmoothing");

    public string Pad_Lighting_ScreenSpread => Get("Pad_Lighting_ScreenSpread");

    public string Pad_Lighting_ScreenWaiting => Get("Pad_Lighting_ScreenWaiting");

    public string Pad_Lighting_ScreenUnavailable => Get("Pad_Lighting_ScreenUnavailable");

    /// <summary>
    /// There are nine screen-colour reset keys: Display, Area, Left, Top, Width, Height, Method,
    /// Saturation and Smoothing. Each is fetched separately from the setting label it sits beside
    /// in a view.
    /// </summary>
    public string Pad_ResetScreenColorDisplay => Get("Pad_ResetScreenColorDisplay");

    public string Pad_ResetScreenColorArea => Get("Pad_ResetScreenColorArea");

    public string Pad_ResetScreenColorLeft => Get("Pad_ResetScreenColorLeft");

    public string Pad_ResetScreenColorTop => Get("Pad_ResetScreenColorTop");

    public string Pad_ResetScreenColorWidth => Get("Pad_ResetScreenColorWidth");

    public string Pad_ResetScreenColorHeight => Get("Pad_ResetScreenColorHeight");

    public string Pad_ResetScreenColorMethod => Get("Pad_ResetScreenColorMethod");

    public string Pad_ResetScreenColorSaturation => Get("Pad_ResetScreenColorSaturation");

    public string Pad_ResetScreenColorSmoothing => Get("Pad_ResetScreenColorSmoothing");

    /// <summary>
    /// The palette labels include a reset button and its tooltip as separate keys. As with the
    /// other pairs, renaming one does not rename the other.
    /// </summary>
    public string Pad_Lighting_PaletteHeader => Get("Pad_Lighting_PaletteHeader");

    public string Pad_Lighting_ColorCycleSmooth => Get("Pad_Lighting_ColorCycleSmooth");

    public string Pad_Lighting_AddColor => Get("Pad_Lighting_AddColor");

    public string Pad_Lighting_ResetPalette => Get("Pad_Lighting_ResetPalette");

    public string Pad_Lighting_ResetPaletteTooltip => Get("Pad_Lighting_ResetPaletteTooltip");

    /// <summary>
    /// The input hold and decay labels are plain lookups. Any timing values shown with them come
    /// from elsewhere.
    /// </summary>
    public string Pad_Lighting_InputHold => Get("Pad_Lighting_InputHold");

    public string Pad_Lighting_InputDecay => Get("Pad_Lighting_InputDecay");

    /// <summary>
    /// The preset and extended stick, trigger, POV and button labels each read a fixed key. They
    /// carry no counts or values.
    /// </summary>
    public string Pad_Preset => Get("Pad_Preset");

    public string Pad_ExtendedSticks => Get("Pad_ExtendedSticks");

    public string Pad_ExtendedTriggers => Get("Pad_ExtendedTriggers");

    public string Pad_ExtendedPOVs => Get("Pad_ExtendedPOVs");

    public string Pad_ExtendedButtons => Get("Pad_ExtendedButtons");

    /// <summary>
    /// Import-from-device and clone-device each pair a label key with a _Tooltip key, following the
    /// same hand-kept pairing rule as the lighting actions.
    /// </summary>
    public string Pad_ExtendedImportFromDevice => Get("Pad_ExtendedImportFromDevice");

    public string Pad_ExtendedImportFromDeviceTooltip => Get("Pad_ExtendedImportFromDeviceTooltip");

    public string Pad_ExtendedCloneDevice => Get("Pad_ExtendedCloneDevice");

    public string Pad_ExtendedCloneDeviceTooltip => Get("Pad_ExtendedCloneDeviceTooltip");

    public string Pad_ExtendedClone_Title => Get("Pad_ExtendedClone_Title");

    public string Pad_ExtendedClone_Apply => Get("Pad_ExtendedClone_Apply");

    public string Pad_ExtendedClone_NoDevice => Get("Pad_ExtendedClone_NoDevice");

    public string Pad_ExtendedClone_NoInputs => Get("Pad_ExtendedClone_NoInputs");

    /// <summary>
    /// The clone confirmation and overflow messages are _Format keys. Any counts placed into them
    /// are supplied by the reader of the property.
    /// </summary>
    public string Pad_ExtendedClone_Confirm_Format => Get("Pad_ExtendedClone_Confirm_Format");

    public string Pad_ExtendedClone_Overflow_Format => Get("Pad_ExtendedClone_Overflow_Format");

    /// <summary>
    /// These keys start with ImportFromDevice_ and have no Pad_ prefix. The literal is the whole
    /// lookup name, so the prefix must be kept when the key is used.
    /// </summary>
    public string ImportFromDevice_Refresh => Get("ImportFromDevice_Refresh");

    public string ImportFromDevice_Import => Get("ImportFromDevice_Import");

    public string ImportFromDevice_UnnamedDevice => Get("ImportFromDevice_UnnamedDevice");

    /// <summary>
    /// Three status keys here end in _Format, while StatusPersistFailed does not. Get receives each
    /// literal the same way whatever its suffix.
    /// </summary>
    public string ImportFromDevice_StatusFound_Format => Get("ImportFromDevice_StatusFound_Format");

    public string ImportFromDevice_StatusEnumFailed_Format => Get("ImportFromDevice_StatusEnumFailed_Format");

    public string ImportFromDevice_StatusExtractFailed_Format => Get("ImportFromDevice_StatusExtractFailed_Format");

    public string ImportFromDevice_StatusPersistFailed => Get("ImportFromDevice_StatusPersistFailed");

    /// <summary>
    /// Profile-management titles, buttons and descriptions are separate keys. For example, the
    /// export button and the export dialog title are fetched independently.
    /// </summary>
    public string ManageProfiles_Title => Get("ManageProfiles_Title");

    public string ManageProfiles_Description => Get("ManageProfiles_Description");

    public string ManageProfiles_YourProfiles_Format => Get("ManageProfiles_YourProfiles_Format");

    public string ManageProfiles_ConnectedDevices => Get("ManageProfiles_ConnectedDevices");

    public string ManageProfiles_Export => Get("ManageProfiles_Export");

    public string ManageProfiles_Delete => Get("ManageProfiles_Delete");

    public string ManageProfiles_Close => Get("ManageProfiles_Close");

    public string ManageProfiles_ExportTitle => Get("ManageProfiles_ExportTitle");

    public string ManageProfiles_DeleteTitle => Get("ManageProfiles_DeleteTitle");

    /// <summary>
    /// The delete confirmation and the exported, export-failed and deleted statuses are _Format
    /// keys. Filling them in happens wherever they are read.
    /// </summary>
    public string ManageProfiles_DeleteConfirm_Format => Get("ManageProfiles_DeleteConfirm_Format");

    public string ManageProfiles_StatusExported_Format => Get("ManageProfiles_StatusExported_Format");

    public string ManageProfiles_StatusExportFailed_Format => Get("ManageProfiles_StatusExportFailed_Format");

    public string ManageProfiles_StatusDeleted_Format => Get("ManageProfiles_StatusDeleted_Format");

    public string ManageProfiles_ImportFromFile => Get("ManageProfiles_ImportFromFile");

    public string ManageProfiles_ImportFromFileTitle => Get("ManageProfiles_ImportFromFileTitle");

    public string ManageProfiles_StatusImportFileSucceeded_Format => Get("ManageProfiles_StatusImportFileSucceeded_Format");

    public string ManageProfiles_StatusImportFileFailed_Format => Get("ManageProfiles_StatusImportFileFailed_Format");

    /// <summary>
    /// The import refusal texts are split into ProblemRefused_Format, ProblemNoDescriptor and
    /// StatusImportRefused_Format, so each refusal message has its own lookup.
    /// </summary>
    public string ManageProfiles_ProblemRefused_Format => Get("ManageProfiles_ProblemRefused_Format");

    public string ManageProfiles_ProblemNoDescriptor => Get("ManageProfiles_ProblemNoDescriptor");

    public string ManageProfiles_StatusImportRefused_Format => Get("ManageProfiles_StatusImportRefused_Format");

    /// <summary>
    /// The customize label and its tooltip form a pair. The reset-defaults tooltip that follows has
    /// no label key paired with it in this file.
    /// </summary>
    public string Pad_ExtendedCustomize => Get("Pad_ExtendedCustomize");

    public string Pad_ExtendedCustomizeTooltip => Get("Pad_ExtendedCustomizeTooltip");

    public string Pad_ExtendedResetDefaultsTooltip => Get("Pad_ExtendedResetDefaultsTooltip");

    public string Pad_ExtendedProductString => Get("Pad_ExtendedProductString");

    /// <summary>
    /// Wheel labels: rotation range, the set-range action and its tooltip, autocenter, RPM LEDs,
    /// and the wheel heading and subtitle.
    /// </summary>
    public string Pad_Wheel_RotationRange => Get("Pad_Wheel_RotationRange");

    public string Pad_Wheel_SetRotationRange => Get("Pad_Wheel_SetRotationRange");

    public string Pad_Wheel_SetRotationRangeTooltip => Get("Pad_Wheel_SetRotationRangeTooltip");

    public string Pad_Wheel_Autocenter => Get("Pad_Wheel_Autocenter");

    public string Pad_Wheel_RpmLeds => Get("Pad_Wheel_RpmLeds");

    public string Pad_Wheel => Get("Pad_Wheel");

    public string Pad_Wheel_Subtitle => Get("Pad_Wheel_Subtitle");

    /// <summary>
    /// The steering heading and subtitle come before the individual steering setting labels.
    /// </summary>
    public string Pad_Steering_Header => Get("Pad_Steering_Header");

    public string Pad_Steering_Subtitle => Get("Pad_Steering_Subtitle");

    public string Pad_Steering_Mode => Get("Pad_Steering_Mode");

    /// <summary>
    /// There are four steering mode option keys: Linear, Winding, AngleX and AngleY. Choosing which
    /// one to show belongs to the reader.
    /// </summary>
    public string Pad_Steering_Mode_Linear => Get("Pad_Steering_Mode_Linear");

    public string Pad_Steering_Mode_Winding => Get("Pad_Steering_Mode_Winding");

    public string Pad_Steering_Mode_AngleX => Get("Pad_Steering_Mode_AngleX");

    public string Pad_Steering_Mode_AngleY => Get("Pad_Steering_Mode_AngleY");

    /// <summary>
    /// The three winding settings are range, power and unwind rate, each with its own key.
    /// </summary>
    public string Pad_Steering_WindRange => Get("Pad_Steering_WindRange");

    public string Pad_Steering_WindPower => Get("Pad_Steering_WindPower");

    public string Pad_Steering_WindUnwindRate => Get("Pad_Steering_WindUnwindRate");

    /// <summary>
    /// There are four dead-zone keys, inner and outer for both angle and motion. Each is looked up
    /// separately even though the names differ only by segment.
    /// </summary>
    public string Pad_Steering_AngleInnerDz => Get("Pad_Steering_AngleInnerDz");

    public string Pad_Steering_AngleOuterDz => Get("Pad_Steering_AngleOuterDz");

    public string Pad_Steering_MotionInnerDz => Get("Pad_Steering_MotionInnerDz");

    public string Pad_Steering_MotionOuterDz => Get("Pad_Steering_MotionOuterDz");

    /// <summary>
    /// The orientation heading has four direction options: Forward, Left, Right and Backward.
    /// </summary>
    public string Pad_Steering_Orientation => Get("Pad_Steering_Orientation");

    public string Pad_Steering_Orient_Forward => Get("Pad_Steering_Orient_Forward");

    public string Pad_Steering_Orient_Left => Get("Pad_Steering_Orient_Left");

    public string Pad_Steering_Orient_Right => Get("Pad_Steering_Orient_Right");

    public string Pad_Steering_Orient_Backward => Get("Pad_Steering_Orient_Backward");

    /// <summary>
    /// The steering reset keys match the settings above one for one: Mode, three wind values, four
    /// dead zones and Orientation, nine in total.
    /// </summary>
    public string Pad_Steering_Reset_Mode => Get("Pad_Steering_Reset_Mode");

    public string Pad_Steering_Reset_WindRange => Get("Pad_Steering_Reset_WindRange");

    public string Pad_Steering_Reset_WindPower => Get("Pad_Steering_Reset_WindPower");

    public string Pad_Steering_Reset_WindUnwindRate => Get("Pad_Steering_Reset_WindUnwindRate");

    public string Pad_Steering_Reset_AngleInnerDz => Get("Pad_Steering_Reset_AngleInnerDz");

    public string Pad_Steering_Reset_AngleOuterDz => Get("Pad_Steering_Reset_AngleOuterDz");

    public string Pad_Steering_Reset_MotionInnerDz => Get("Pad_Steering_Reset_MotionInnerDz");

    public string Pad_Steering_Reset_MotionOuterDz => Get("Pad_Steering_Reset_MotionOuterDz");

    public string Pad_Steering_Reset_Orientation => Get("Pad_Steering_Reset_Orientation");

    /// <summary>
    /// The motion-steer heading, subtitle and reset-all label are separate from the steering keys
    /// above.
    /// </summary>
    public string Pad_MotionSteer_Header => Get("Pad_MotionSteer_Header");

    public string Pad_MotionSteer_Subtitle => Get("Pad_MotionSteer_Subtitle");

    public string Pad_MotionSteer_Reset_All => Get("Pad_MotionSteer_Reset_All");

    /// <summary>
    /// These mapping labels use the Mapping_ prefix. The touchpad flick-stick key is a _Format
    /// entry, unlike the right and left stick ones.
    /// </summary>
    public string Mapping_FlickStickRight => Get("Mapping_FlickStickRight");

    public string Mapping_FlickStickLeft => Get("Mapping_FlickStickLeft");

    public string Mapping_FlickStickTouchpad_Format => Get("Mapping_FlickStickTouchpad_Format");

    public string Mapping_LeftStickRing => Get("Mapping_LeftStickRing");

    public string Mapping_RightStickRing => Get("Mapping_RightStickRing");

    /// <summary>
    /// The flick-stick heading, subtitle and reset-all label follow the same three-key pattern as
    /// motion steer.
    /// </summary>
    public string Pad_FlickStick_Header => Get("Pad_FlickStick_Header");

    public string Pad_FlickStick_Subtitle => Get("Pad_FlickStick_Subtitle");

    public string Pad_FlickStick_Reset_All => Get("Pad_FlickStick_Reset_All");

    /// <summary>
    /// Each flick setting has a trio of keys: a Settings_ label, a Settings_ tooltip and a
    /// Pad_Reset label. The prefixes differ within each trio, so every key must be used under its
    /// exact name.
    /// </summary>
    public string Settings_FlickCountsPer360 => Get("Settings_FlickCountsPer360");

    public string Settings_FlickCountsPer360_Tooltip => Get("Settings_FlickCountsPer360_Tooltip");

    public string Pad_ResetFlickCountsPer360 => Get("Pad_ResetFlickCountsPer360");

    public string Settings_FlickTime => Get("Settings_FlickTime");

    public string Settings_FlickTime_Tooltip => Get("Settings_FlickTime_Tooltip");

    public string Pad_ResetFlickTime => Get("Pad_ResetFlickTime");

    public string Settings_FlickThreshold => Get("Settings_FlickThreshold");

    public string Settings_FlickThreshold_Tooltip => Get("Settings_FlickThreshold_Tooltip");

    public string Pad_ResetFlickThreshold => Get("Pad_ResetFlickThreshold");

    /// <summary>
    /// The snap mode heading and tooltip come before the four options: None, Forward, Half and
    /// Four.
    /// </summary>
    public string Settings_FlickSnapMode => Get("Settings_FlickSnapMode");

    public string Settings_FlickSnapMode_Tooltip => Get("Settings_FlickSnapMode_Tooltip");

    public string Settings_FlickSnapMode_None => Get("Settings_FlickSnapMode_None");

    public string Settings_FlickSnapMode_Forward => Get("Settings_FlickSnapMode_Forward");

    public string Settings_FlickSnapMode_Half => Get("Settings_FlickSnapMode_Half");

    /// <summary>
    /// This is the last property in this part of the class, and it reads its key the same way as
    /// every entry above.
    /// </summary>
    public string Settings_FlickSnapMode_Four => Get("Settings_FlickSnapMode_Four");
}
