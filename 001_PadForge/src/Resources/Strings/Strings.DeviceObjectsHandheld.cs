/*
 * Exposes read-only UI text properties on the localized Strings class, one per resource key. They
 * cover touchpad momentum settings, input-mapping labels, device-object names, NFC tag
 * registration, device types, head-tracking and VR-controller axes, the handheld extra-button
 * learn flow, key-light setup, and the Profiles tab. Every getter is an expression body that
 * passes a string literal to Get, so no text is stored here and each read returns whatever Get
 * yields at that moment. Because the class implements INotifyPropertyChanged and nothing is
 * cached, a property-changed notification is enough for a binding to re-read and show new text.
 */
using System.ComponentModel;

namespace PadForge.Resources.Strings;

// Localized UI strings. Each property is a stable resource key; Get(key)
// looks the translation up by that key.
public partial class Strings : INotifyPropertyChanged
{
    /// <summary>
    /// The Touchpad momentum properties below come in threes per setting: a label key, a _Tooltip
    /// key and a Reset key. Each of the three is a separate lookup, so each needs its own entry in
    /// the translation data.
    /// </summary>
    public string Pad_StickMomentumGlide_Tooltip => Get("Pad_StickMomentumGlide_Tooltip");
    /// <summary>
    /// The property name and the quoted key are meant to match, but only the literal is passed to
    /// Get. Renaming the property alone leaves the lookup unchanged. Editing the literal alone
    /// changes the lookup without any compile-time error.
    /// </summary>
    public string Pad_Touchpad_MomentumFlingGain => Get("Pad_Touchpad_MomentumFlingGain");
    public string Pad_Touchpad_MomentumFlingGain_Tooltip => Get("Pad_Touchpad_MomentumFlingGain_Tooltip");
    public string Pad_ResetTouchpadMomentumFlingGain => Get("Pad_ResetTouchpadMomentumFlingGain");
    public string Pad_Touchpad_MomentumMinLift => Get("Pad_Touchpad_MomentumMinLift");
    public string Pad_Touchpad_MomentumMinLift_Tooltip => Get("Pad_Touchpad_MomentumMinLift_Tooltip");
    public string Pad_ResetTouchpadMomentumMinLift => Get("Pad_ResetTouchpadMomentumMinLift");
    public string Pad_Touchpad_MomentumMaxSpeed => Get("Pad_Touchpad_MomentumMaxSpeed");
    public string Pad_Touchpad_MomentumMaxSpeed_Tooltip => Get("Pad_Touchpad_MomentumMaxSpeed_Tooltip");
    public string Pad_ResetTouchpadMomentumMaxSpeed => Get("Pad_ResetTouchpadMomentumMaxSpeed");
    public string Pad_Touchpad_MomentumStacking => Get("Pad_Touchpad_MomentumStacking");
    public string Pad_Touchpad_MomentumStacking_Tooltip => Get("Pad_Touchpad_MomentumStacking_Tooltip");
    public string Pad_ResetTouchpadMomentumStacking => Get("Pad_ResetTouchpadMomentumStacking");
    /// <summary>
    /// Mapping_ keys are grouped here, many with a blank line between properties unlike the
    /// touchpad block above. The spacing has no effect; each getter is still a single independent
    /// call to Get.
    /// </summary>
    public string Mapping_MouseSpeedX => Get("Mapping_MouseSpeedX");

    public string Mapping_MouseSpeedY => Get("Mapping_MouseSpeedY");

    public string Mapping_MouseScroll => Get("Mapping_MouseScroll");

    public string Mapping_MousePositionX => Get("Mapping_MousePositionX");

    public string Mapping_MousePositionY => Get("Mapping_MousePositionY");

    public string Mapping_MouseCursorSensitivity => Get("Mapping_MouseCursorSensitivity");

    /// <summary>
    /// A _Tooltip key is looked up independently of its label key. Adding a label without its
    /// tooltip entry, or the reverse, is not caught by anything in this class.
    /// </summary>
    public string Mapping_MouseCursorSensitivity_Tooltip => Get("Mapping_MouseCursorSensitivity_Tooltip");

    public string Mapping_IrPointerX => Get("Mapping_IrPointerX");

    public string Mapping_IrPointerY => Get("Mapping_IrPointerY");

    public string Mapping_JoyConIrBrightness => Get("Mapping_JoyConIrBrightness");

    public string Mapping_RingConSqueeze => Get("Mapping_RingConSqueeze");

    public string Mapping_RingConPull => Get("Mapping_RingConPull");

    /// <summary>
    /// This is a separate key from Mapping_NfcAnyTag further down. The two are looked up on their
    /// own, so changing the translation of one does not touch the other.
    /// </summary>
    public string Mapping_AnyNfcTag => Get("Mapping_AnyNfcTag");

    /// <summary>
    /// Properties named ...Named return the stored text as-is. Get receives only the key, so any
    /// tag or phrase name the text refers to must be inserted by the caller.
    /// </summary>
    public string Mapping_NfcTagNamed => Get("Mapping_NfcTagNamed");

    public string Mapping_FilterSearch_Placeholder => Get("Mapping_FilterSearch_Placeholder");

    public string Mapping_FilterDevices_Tooltip => Get("Mapping_FilterDevices_Tooltip");

    public string Mapping_FilterDevices_Header => Get("Mapping_FilterDevices_Header");

    public string Mapping_AnyVoicePhrase => Get("Mapping_AnyVoicePhrase");

    public string Mapping_VoicePhraseNamed => Get("Mapping_VoicePhraseNamed");

    public string Mapping_MouseMotionX => Get("Mapping_MouseMotionX");

    public string Mapping_MouseMotionY => Get("Mapping_MouseMotionY");

    public string Mapping_IrPointerSensitivity => Get("Mapping_IrPointerSensitivity");

    public string Mapping_Sensitivity => Get("Mapping_Sensitivity");

    public string Mapping_Sensitivity_Tooltip => Get("Mapping_Sensitivity_Tooltip");

    /// <summary>
    /// Properties ending in _Format hand back the template text unfilled, because Get is called
    /// with the key alone. Whoever displays it supplies the arguments, and the number of
    /// placeholders in each translation must match what that caller passes.
    /// </summary>
    public string Mapping_Gamepad_Format => Get("Mapping_Gamepad_Format");

    public string Mapping_IrPointerSensitivity_Tooltip => Get("Mapping_IrPointerSensitivity_Tooltip");

    public string Mapping_MouseMotionSensitivity_Tooltip => Get("Mapping_MouseMotionSensitivity_Tooltip");

    public string Mapping_BalanceTotalWeight => Get("Mapping_BalanceTotalWeight");

    public string Mapping_BalanceLeanX => Get("Mapping_BalanceLeanX");

    public string Mapping_BalanceLeanY => Get("Mapping_BalanceLeanY");

    /// <summary>
    /// DevObj_ keys name the controls of an input device: sticks, triggers, buttons, d-pads and
    /// generic axes. Each property stays a plain lookup with no device logic here.
    /// </summary>
    public string DevObj_LeftStickX => Get("DevObj_LeftStickX");

    public string DevObj_LeftStickY => Get("DevObj_LeftStickY");

    public string DevObj_LeftTrigger => Get("DevObj_LeftTrigger");

    public string DevObj_RightStickX => Get("DevObj_RightStickX");

    public string DevObj_RightStickY => Get("DevObj_RightStickY");

    public string DevObj_RightTrigger => Get("DevObj_RightTrigger");

    public string DevObj_DPad => Get("DevObj_DPad");

    public string DevObj_Back => Get("DevObj_Back");

    public string DevObj_Start => Get("DevObj_Start");

    public string DevObj_Guide => Get("DevObj_Guide");

    public string DevObj_Select => Get("DevObj_Select");

    public string DevObj_Mode => Get("DevObj_Mode");

    public string DevObj_Option => Get("DevObj_Option");

    public string DevObj_Run => Get("DevObj_Run");

    public string DevObj_Reset => Get("DevObj_Reset");

    public string DevObj_HomeButton => Get("DevObj_HomeButton");

    public string DevObj_Fire => Get("DevObj_Fire");

    /// <summary>
    /// DevObj_Fire and DevObj_Fire_Format are two different keys. The plain one returns fixed text
    /// and the _Format one a template, so choosing between them is up to the code that reads them.
    /// </summary>
    public string DevObj_Fire_Format => Get("DevObj_Fire_Format");

    public string DevObj_LeftFire => Get("DevObj_LeftFire");

    public string DevObj_RightFire => Get("DevObj_RightFire");

    public string DevObj_ZTrigger => Get("DevObj_ZTrigger");

    public string DevObj_StickX => Get("DevObj_StickX");

    public string DevObj_StickY => Get("DevObj_StickY");

    public string DevObj_CStickX => Get("DevObj_CStickX");

    public string DevObj_CStickY => Get("DevObj_CStickY");

    public string DevObj_Dial => Get("DevObj_Dial");

    public string DevObj_Dial_Format => Get("DevObj_Dial_Format");

    public string DevObj_RightDPad => Get("DevObj_RightDPad");

    public string DevObj_Pressure_Format => Get("DevObj_Pressure_Format");

    public string DevObj_Arrow_Format => Get("DevObj_Arrow_Format");

    public string DevObj_CButton_Format => Get("DevObj_CButton_Format");

    public string DevObj_Keypad_Format => Get("DevObj_Keypad_Format");

    public string DevObj_LeftShoulder => Get("DevObj_LeftShoulder");

    public string DevObj_RightShoulder => Get("DevObj_RightShoulder");

    public string DevObj_LeftStickButton => Get("DevObj_LeftStickButton");

    public string DevObj_RightStickButton => Get("DevObj_RightStickButton");

    public string DevObj_XAxis => Get("DevObj_XAxis");

    public string DevObj_YAxis => Get("DevObj_YAxis");

    public string DevObj_ZAxis => Get("DevObj_ZAxis");

    public string DevObj_XRotation => Get("DevObj_XRotation");

    public string DevObj_YRotation => Get("DevObj_YRotation");

    public string DevObj_ZRotation => Get("DevObj_ZRotation");

    public string DevObj_Slider => Get("DevObj_Slider");

    public string DevObj_POV => Get("DevObj_POV");

    /// <summary>
    /// DevObj_POV and DevObj_POVN are distinct keys, looked up separately.
    /// </summary>
    public string DevObj_POVN => Get("DevObj_POVN");

    public string DevObj_Button => Get("DevObj_Button");

    /// <summary>
    /// This is a separate key from Mapping_AnyNfcTag above; each resolves through its own entry.
    /// </summary>
    public string Mapping_NfcAnyTag => Get("Mapping_NfcAnyTag");

    public string Common_Close => Get("Common_Close");

    public string Common_ResizePanes => Get("Common_ResizePanes");

    /// <summary>
    /// Nfc_ keys cover the tag registration window: its title, prompts, waiting states, the
    /// captured and registered messages, and the manage button. Nfc_RegisteredFormat is a template
    /// like the other Format keys, returned unfilled.
    /// </summary>
    public string Nfc_Title => Get("Nfc_Title");

    public string Nfc_RegisterHeader => Get("Nfc_RegisterHeader");

    public string Nfc_TapPrompt => Get("Nfc_TapPrompt");

    public string Nfc_UidLabel => Get("Nfc_UidLabel");

    public string Nfc_Waiting => Get("Nfc_Waiting");

    public string Nfc_WaitingController => Get("Nfc_WaitingController");

    public string Nfc_NameLabel => Get("Nfc_NameLabel");

    public string Nfc_RegisterButton => Get("Nfc_RegisterButton");

    public string Nfc_RegisteredTagsHeader => Get("Nfc_RegisteredTagsHeader");

    public string Nfc_NoReader => Get("Nfc_NoReader");

    public string Nfc_TagCaptured => Get("Nfc_TagCaptured");

    public string Nfc_RegisteredFormat => Get("Nfc_RegisteredFormat");

    public string Nfc_ManageButton => Get("Nfc_ManageButton");

    /// <summary>
    /// DeviceType_ keys are display names for categories of input sources. Only the text lookup
    /// lives here; nothing in this class ties a key to a device.
    /// </summary>
    public string DeviceType_HandheldButtons => Get("DeviceType_HandheldButtons");

    public string DeviceType_SystemMotion => Get("DeviceType_SystemMotion");

    public string DeviceType_HeadTracker => Get("DeviceType_HeadTracker");

    public string DeviceType_VrController => Get("DeviceType_VrController");

    public string DeviceType_LogitechGKeys => Get("DeviceType_LogitechGKeys");

    public string DeviceType_AnalogKeyboard => Get("DeviceType_AnalogKeyboard");

    public string DeviceType_WebMenus => Get("DeviceType_WebMenus");

    public string DeviceType_PeripheralHaptics => Get("DeviceType_PeripheralHaptics");

    public string DeviceType_PeripheralLighting => Get("DeviceType_PeripheralLighting");

    /// <summary>
    /// The HeadTracker_ axis keys (Yaw, Pitch, Roll, X, Y, Z) and the VrCtl_ axis keys below are
    /// separate sets. Translating one set leaves the other unchanged even where the words are the
    /// same.
    /// </summary>
    public string HeadTracker_Yaw => Get("HeadTracker_Yaw");

    public string HeadTracker_Pitch => Get("HeadTracker_Pitch");

    public string HeadTracker_Roll => Get("HeadTracker_Roll");

    public string HeadTracker_X => Get("HeadTracker_X");

    public string HeadTracker_Y => Get("HeadTracker_Y");

    public string HeadTracker_Z => Get("HeadTracker_Z");

    /// <summary>
    /// VrCtl_ keys label VR-controller inputs: six pose axes, then stick, trigger, grip and the
    /// button names, each with its own lookup.
    /// </summary>
    public string VrCtl_Yaw => Get("VrCtl_Yaw");

    public string VrCtl_Pitch => Get("VrCtl_Pitch");

    public string VrCtl_Roll => Get("VrCtl_Roll");

    public string VrCtl_X => Get("VrCtl_X");

    public string VrCtl_Y => Get("VrCtl_Y");

    public string VrCtl_Z => Get("VrCtl_Z");

    public string VrCtl_StickX => Get("VrCtl_StickX");

    public string VrCtl_StickY => Get("VrCtl_StickY");

    public string VrCtl_Trigger => Get("VrCtl_Trigger");

    public string VrCtl_Grip => Get("VrCtl_Grip");

    public string VrCtl_StickClick => Get("VrCtl_StickClick");

    public string VrCtl_Primary => Get("VrCtl_Primary");

    public string VrCtl_Secondary => Get("VrCtl_Secondary");

    public string VrCtl_Menu => Get("VrCtl_Menu");

    /// <summary>
    /// Dashboard_HeadTracking keys feed the head-tracking section of the dashboard: the enable
    /// switch, the FreeTrack and OpenXR options, the port, range settings, per-axis ranges and
    /// recenter. Most labels have a matching _Tooltip key.
    /// </summary>
    public string Dashboard_HeadTracking => Get("Dashboard_HeadTracking");

    public string Dashboard_HeadTrackingDesc => Get("Dashboard_HeadTrackingDesc");

    public string Dashboard_HeadTrackingEnable => Get("Dashboard_HeadTrackingEnable");

    public string Dashboard_HeadTrackingEnable_Tooltip => Get("Dashboard_HeadTrackingEnable_Tooltip");

    public string Dashboard_HeadTrackingFreeTrack => Get("Dashboard_HeadTrackingFreeTrack");

    /// <summary>
    /// HeadTracker_Status keys are status texts, some fixed and some _Format templates. The fixed
    /// ones can be shown directly, while the templates need their values filled in by the caller.
    /// </summary>
    public string HeadTracker_StatusFreeTrackUnavailable => Get("HeadTracker_StatusFreeTrackUnavailable");

    public string HeadTracker_StatusFreeTrackWaiting => Get("HeadTracker_StatusFreeTrackWaiting");

    public string Dashboard_HeadTrackingFreeTrack_Tooltip => Get("Dashboard_HeadTrackingFreeTrack_Tooltip");

    public string Dashboard_HeadTrackingOpenXr => Get("Dashboard_HeadTrackingOpenXr");

    public string Dashboard_HeadTrackingOpenXr_Tooltip => Get("Dashboard_HeadTrackingOpenXr_Tooltip");

    public string Dashboard_HeadTrackingOpenXrRuntime => Get("Dashboard_HeadTrackingOpenXrRuntime");

    public string Dashboard_HeadTrackingOpenXrRuntime_Tooltip => Get("Dashboard_HeadTrackingOpenXrRuntime_Tooltip");

    public string Dashboard_HeadTrackingOpenXrSystemDefault => Get("Dashboard_HeadTrackingOpenXrSystemDefault");

    /// <summary>
    /// The OpenXR status keys from here through HeadTracker_StatusOpenXrEnded are separate
    /// messages, each with its own entry. Showing one of them depends on the reader of these
    /// properties, not on anything here.
    /// </summary>
    public string HeadTracker_StatusOpenXr_Format => Get("HeadTracker_StatusOpenXr_Format");

    public string HeadTracker_StatusOpenXrWaiting_Format => Get("HeadTracker_StatusOpenXrWaiting_Format");

    public string HeadTracker_StatusOpenXrConnecting => Get("HeadTracker_StatusOpenXrConnecting");

    public string HeadTracker_StatusOpenXrNoRuntime => Get("HeadTracker_StatusOpenXrNoRuntime");

    public string HeadTracker_StatusOpenXrNoHeadset => Get("HeadTracker_StatusOpenXrNoHeadset");

    public string HeadTracker_StatusOpenXrNotSupported => Get("HeadTracker_StatusOpenXrNotSupported");

    public string HeadTracker_StatusOpenXrFailed => Get("HeadTracker_StatusOpenXrFailed");

    public string HeadTracker_StatusOpenXrEnded => Get("HeadTracker_StatusOpenXrEnded");

    public string Dashboard_HeadTrackingPort => Get("Dashboard_HeadTrackingPort");

    public string Dashboard_HeadTrackingPort_Tooltip => Get("Dashboard_HeadTrackingPort_Tooltip");

    public string Dashboard_HeadTrackingRotationRange => Get("Dashboard_HeadTrackingRotationRange");

    public string Dashboard_HeadTrackingRotationRange_Tooltip => Get("Dashboard_HeadTrackingRotationRange_Tooltip");

    public string Dashboard_HeadTrackingTranslationRange => Get("Dashboard_HeadTrackingTranslationRange");

    public string Dashboard_HeadTrackingTranslationRange_Tooltip => Get("Dashboard_HeadTrackingTranslationRange_Tooltip");

    public string Dashboard_HeadTrackingAxisRanges => Get("Dashboard_HeadTrackingAxisRanges");

    public string Dashboard_HeadTrackingAxisRangesDesc => Get("Dashboard_HeadTrackingAxisRangesDesc");

    public string Dashboard_HeadTrackingAxisRange_Tooltip => Get("Dashboard_HeadTrackingAxisRange_Tooltip");

    public string Dashboard_HeadTrackingAxisYaw => Get("Dashboard_HeadTrackingAxisYaw");

    public string Dashboard_HeadTrackingAxisPitch => Get("Dashboard_HeadTrackingAxisPitch");

    public string Dashboard_HeadTrackingAxisRoll => Get("Dashboard_HeadTrackingAxisRoll");

    public string Dashboard_HeadTrackingAxisX => Get("Dashboard_HeadTrackingAxisX");

    public string Dashboard_HeadTrackingAxisY => Get("Dashboard_HeadTrackingAxisY");

    public string Dashboard_HeadTrackingAxisZ => Get("Dashboard_HeadTrackingAxisZ");

    public string Dashboard_HeadTrackingRecenter => Get("Dashboard_HeadTrackingRecenter");

    public string Dashboard_HeadTrackingRecenter_Tooltip => Get("Dashboard_HeadTrackingRecenter_Tooltip");

    /// <summary>
    /// This run of status keys mixes templates (_Format) with fixed text.
    /// HeadTracker_StatusFreeTrack and HeadTracker_StatusFreeTrackAlso, for example, take no
    /// arguments.
    /// </summary>
    public string HeadTracker_StatusWaiting_Format => Get("HeadTracker_StatusWaiting_Format");

    public string HeadTracker_StatusUdp_Format => Get("HeadTracker_StatusUdp_Format");

    public string HeadTracker_StatusFreeTrack => Get("HeadTracker_StatusFreeTrack");

    public string HeadTracker_StatusPortInUse_Format => Get("HeadTracker_StatusPortInUse_Format");

    public string HeadTracker_StatusFreeTrackFailed_Format => Get("HeadTracker_StatusFreeTrackFailed_Format");

    public string HeadTracker_StatusFreeTrackAlso => Get("HeadTracker_StatusFreeTrackAlso");

    // Handheld extra-button Learn flow.
    public string Handheld_ManageButton => Get("Handheld_ManageButton");

    /// <summary>
    /// The handheld learn-flow keys include three phase texts (Idle, Press, Release), capture and
    /// nothing-found results, registration labels and import/export labels. The NothingFoundDetail,
    /// Registered, Chord and DaemonWarning entries are templates.
    /// </summary>
    public string Handheld_Title => Get("Handheld_Title");

    public string Handheld_LearnHeader => Get("Handheld_LearnHeader");

    public string Handheld_Intro => Get("Handheld_Intro");

    public string Handheld_MachineLabel => Get("Handheld_MachineLabel");

    public string Handheld_StartButton => Get("Handheld_StartButton");

    public string Handheld_PhaseIdle => Get("Handheld_PhaseIdle");

    public string Handheld_PhasePress => Get("Handheld_PhasePress");

    public string Handheld_PhaseRelease => Get("Handheld_PhaseRelease");

    public string Handheld_NothingFound => Get("Handheld_NothingFound");

    public string Handheld_NothingFoundDetail_Format => Get("Handheld_NothingFoundDetail_Format");

    public string Handheld_Captured => Get("Handheld_Captured");

    public string Handheld_SourceLabel => Get("Handheld_SourceLabel");

    public string Handheld_NameLabel => Get("Handheld_NameLabel");

    public string Handheld_RegisterButton => Get("Handheld_RegisterButton");

    public string Handheld_RegisteredHeader => Get("Handheld_RegisteredHeader");

    public string Handheld_NoneLearned => Get("Handheld_NoneLearned");

    public string Handheld_RegisteredFormat => Get("Handheld_RegisteredFormat");

    public string Handheld_ChordFormat => Get("Handheld_ChordFormat");

    public string Handheld_NoDevice => Get("Handheld_NoDevice");

    public string Handheld_DaemonWarning_Format => Get("Handheld_DaemonWarning_Format");

    /// <summary>
    /// Flydigi_ and Settings_Flydigi keys sit in this block but use their own prefixes. Their
    /// lookup is the same single Get call as every other property.
    /// </summary>
    public string Flydigi_ServiceWarning_Format => Get("Flydigi_ServiceWarning_Format");

    public string Settings_FlydigiEnhanced => Get("Settings_FlydigiEnhanced");

    public string Settings_FlydigiEnhancedTooltip => Get("Settings_FlydigiEnhancedTooltip");

    public string Handheld_Export => Get("Handheld_Export");

    // Key-light One-Time Setup dialog.
    public string MapKeyLights_ManageButton => Get("MapKeyLights_ManageButton");

    /// <summary>
    /// MapKeyLights_ keys cover the key-light setup dialog: the intro, a progress template, ask
    /// templates with and without a name, navigation buttons with tooltips, forget and forget-all,
    /// and the import/export results.
    /// </summary>
    public string MapKeyLights_Title => Get("MapKeyLights_Title");

    public string MapKeyLights_Intro => Get("MapKeyLights_Intro");

    public string MapKeyLights_DeviceLabel => Get("MapKeyLights_DeviceLabel");

    public string MapKeyLights_Progress_Format => Get("MapKeyLights_Progress_Format");

    public string MapKeyLights_NoLights => Get("MapKeyLights_NoLights");

    public string MapKeyLights_Ready => Get("MapKeyLights_Ready");

    public string MapKeyLights_Ask_Format => Get("MapKeyLights_Ask_Format");

    public string MapKeyLights_AskNamed_Format => Get("MapKeyLights_AskNamed_Format");

    public string MapKeyLights_Start => Get("MapKeyLights_Start");

    public string MapKeyLights_Back => Get("MapKeyLights_Back");

    public string MapKeyLights_Skip => Get("MapKeyLights_Skip");

    public string MapKeyLights_Skip_Tooltip => Get("MapKeyLights_Skip_Tooltip");

    public string MapKeyLights_Forget => Get("MapKeyLights_Forget");

    public string MapKeyLights_Forget_Tooltip => Get("MapKeyLights_Forget_Tooltip");

    public string MapKeyLights_Stop => Get("MapKeyLights_Stop");

    public string MapKeyLights_NoLightHint => Get("MapKeyLights_NoLightHint");

    public string MapKeyLights_Export => Get("MapKeyLights_Export");

    public string MapKeyLights_Import => Get("MapKeyLights_Import");

    public string MapKeyLights_ForgetAll => Get("MapKeyLights_ForgetAll");

    public string MapKeyLights_ForgetAll_Tooltip => Get("MapKeyLights_ForgetAll_Tooltip");

    public string MapKeyLights_ExportedFormat => Get("MapKeyLights_ExportedFormat");

    public string MapKeyLights_ImportedFormat => Get("MapKeyLights_ImportedFormat");

    /// <summary>
    /// MapKeyLights_ImportedFormat and MapKeyLights_ImportedOtherFormat are separate templates, and
    /// each may take its own set of arguments from the caller.
    /// </summary>
    public string MapKeyLights_ImportedOtherFormat => Get("MapKeyLights_ImportedOtherFormat");

    public string MapKeyLights_ImportNotAFile => Get("MapKeyLights_ImportNotAFile");

    /// <summary>
    /// These Handheld import/export keys belong with the learn flow above but are declared after
    /// the key-light block. Order inside the class has no effect on lookup.
    /// </summary>
    public string Handheld_Import => Get("Handheld_Import");

    public string Handheld_ExportedFormat => Get("Handheld_ExportedFormat");

    public string Handheld_ImportedFormat => Get("Handheld_ImportedFormat");

    /// <summary>
    /// Settings_Handheld keys label the settings-page entry for the handheld feature: a header, a
    /// description, and an enable option with a tooltip.
    /// </summary>
    public string Settings_Handheld => Get("Settings_Handheld");

    public string Settings_HandheldDesc => Get("Settings_HandheldDesc");

    public string Settings_HandheldEnable => Get("Settings_HandheldEnable");

    public string Settings_HandheldEnable_Tooltip => Get("Settings_HandheldEnable_Tooltip");

    /// <summary>
    /// DevObj_AxisN and the Misc and Paddle keys extend the device-object names above. Each is its
    /// own entry regardless of where it sits in the file.
    /// </summary>
    public string DevObj_AxisN => Get("DevObj_AxisN");

    public string DevObj_Misc1 => Get("DevObj_Misc1");

    public string DevObj_Misc2 => Get("DevObj_Misc2");

    public string DevObj_Misc3 => Get("DevObj_Misc3");

    public string DevObj_Misc4 => Get("DevObj_Misc4");

    public string DevObj_Misc5 => Get("DevObj_Misc5");

    public string DevObj_Misc6 => Get("DevObj_Misc6");

    public string DevObj_RightPaddle1 => Get("DevObj_RightPaddle1");

    public string DevObj_RightPaddle2 => Get("DevObj_RightPaddle2");

    public string DevObj_LeftPaddle1 => Get("DevObj_LeftPaddle1");

    public string DevObj_LeftPaddle2 => Get("DevObj_LeftPaddle2");

    // ======================================================================
    // Profiles tab
    // ======================================================================
    public string Profiles_Title => Get("Profiles_Title");

    /// <summary>
    /// Profiles_ keys fill the Profiles tab: management text, auto-switch and external-control
    /// options, empty-state hints, and the action buttons. Profiles_AutoSwitchRule_Format is a
    /// template to be filled by its caller.
    /// </summary>
    public string Profiles_Management => Get("Profiles_Management");

    public string Profiles_Description => Get("Profiles_Description");

    public string Profiles_AutoSwitch => Get("Profiles_AutoSwitch");

    public string Profiles_ExternalControl => Get("Profiles_ExternalControl");

    public string Profiles_ExternalControlTooltip => Get("Profiles_ExternalControlTooltip");

    public string Profiles_ActiveProfile => Get("Profiles_ActiveProfile");

    public string Profiles_NoSlots => Get("Profiles_NoSlots");

    public string Profiles_AutoSwitchRule_Format => Get("Profiles_AutoSwitchRule_Format");

    public string Profiles_DropToImport => Get("Profiles_DropToImport");

    public string Profiles_New => Get("Profiles_New");

    public string Profiles_SaveAs => Get("Profiles_SaveAs");

    public string Profiles_Edit => Get("Profiles_Edit");

    public string Profiles_Load => Get("Profiles_Load");

    public string Profiles_AutoSwitchNoRulesHint => Get("Profiles_AutoSwitchNoRulesHint");

    public string Profiles_BuiltIn => Get("Profiles_BuiltIn");

    public string Profiles_SelectFirstHint => Get("Profiles_SelectFirstHint");

    public string Profiles_DefaultLockedHint => Get("Profiles_DefaultLockedHint");

    // Delete-confirm dialog.
    public string Profiles_DeleteConfirmTitle => Get("Profiles_DeleteConfirmTitle");

    /// <summary>
    /// The delete-confirm text is a template, so the value shown in the dialog comes from the
    /// caller, not from Get.
    /// </summary>
    public string Profiles_DeleteConfirm_Format => Get("Profiles_DeleteConfirm_Format");

    // Save-As / Edit-profile dialog.
    public string ProfileDialog_SaveAs => Get("ProfileDialog_SaveAs");

    /// <summary>
    /// ProfileDialog_ keys serve both the Save-As and Edit modes of the profile dialog, with one
    /// title key for each mode. Name, executables and polling-rate labels are shared between the
    /// two modes.
    /// </summary>
    public string ProfileDialog_Edit => Get("ProfileDialog_Edit");

    public string ProfileDialog_ProfileName => Get("ProfileDialog_ProfileName");

    public string ProfileDialog_DefaultName => Get("ProfileDialog_DefaultName");

    public string ProfileDialog_Executables => Get("ProfileDialog_Executables");

    public string ProfileDialog_PollingRate => Get("ProfileDialog_PollingRate");

    /// <summary>
    /// ProfileDialog_PollingDefault is the last key in this part of the class. It is a separate
    /// entry from ProfileDialog_PollingRate, so both must exist in the translation data.
    /// </summary>
    public string ProfileDialog_PollingDefault => Get("ProfileDialog_PollingDefault");
}
