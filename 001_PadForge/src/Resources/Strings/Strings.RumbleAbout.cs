/*
 * Exposes a block of display text as read-only properties on the partial Strings class, covering
 * menu, dashboard, pad output, rumble-audio, tablet, steering-rumble, reset-label,
 * installer-status and about-page entries. Each property holds no state and forwards one fixed key
 * to the class's Get method every time it is read, so all of them share whatever lookup Get
 * performs and none depends on another or on call order. The class declaration lists
 * INotifyPropertyChanged, so bindings to these properties can listen for change notifications, but
 * the getters here raise none themselves. Adding an entry means adding both a property and a
 * matching resource key.
 */
using System.ComponentModel;
using System.Windows;

namespace PadForge.Resources.Strings;

public partial class Strings : INotifyPropertyChanged
{
    /// <summary>
    /// Each getter is expression-bodied, so Get runs on every read and nothing is cached in a
    /// field. A binding therefore receives whatever Get returns at the moment it re-reads the
    /// property. The key is a separate string literal, so renaming a property does not change what
    /// it looks up, and editing only the literal does not change the name bindings use. Both must
    /// change together, along with the resource entry.
    /// </summary>
    public string Menu_ShowLabels_Tip => Get("Menu_ShowLabels_Tip");
    public string Menu_ShowOnWebController => Get("Menu_ShowOnWebController");
    public string Menu_ShowOnWebController_Tip => Get("Menu_ShowOnWebController_Tip");
    public string Menu_Position_Tip => Get("Menu_Position_Tip");
    public string Menu_Scale_Tip => Get("Menu_Scale_Tip");
    public string Menu_Opacity_Tip => Get("Menu_Opacity_Tip");
    public string Menu_CellLabel_Tip => Get("Menu_CellLabel_Tip");
    public string Menu_BindingKind_Tip => Get("Menu_BindingKind_Tip");
    /// <summary>
    /// Caption, Tip and plain entries for one setting are separate keys looked up independently. If
    /// one is absent from the resources, the others are unaffected.
    /// </summary>
    public string Menu_HostInput_Caption => Get("Menu_HostInput_Caption");
    public string Menu_Host_Custom => Get("Menu_Host_Custom");
    public string Menu_CustomX => Get("Menu_CustomX");
    public string Menu_CustomY => Get("Menu_CustomY");
    public string Menu_CustomAxis_Tip => Get("Menu_CustomAxis_Tip");
    public string Menu_ClickInput => Get("Menu_ClickInput");
    public string Menu_ClickInput_Tip => Get("Menu_ClickInput_Tip");
    public string Menu_ClickDefault => Get("Menu_ClickDefault");
    public string Menu_NotRecorded => Get("Menu_NotRecorded");
    /// <summary>
    /// Entries ending in _Format are returned exactly as Get supplies them. The getter passes no
    /// arguments, so any placeholder filling is done by the code that receives the text. That code
    /// and the resource text must agree on how many arguments there are.
    /// </summary>
    public string Menu_Binding_Unsupported_Format => Get("Menu_Binding_Unsupported_Format");
    public string Menu_Macro_Missing_Format => Get("Menu_Macro_Missing_Format");
    public string Menu_Binding_RowBound => Get("Menu_Binding_RowBound");
    public string Menu_Layer => Get("Menu_Layer");
    public string Menu_Layer_Tip => Get("Menu_Layer_Tip");
    public string Menu_Reset_Layer => Get("Menu_Reset_Layer");
    public string Menu_Layer_Missing_Format => Get("Menu_Layer_Missing_Format");
    public string Menu_LayerHoldsOpen => Get("Menu_LayerHoldsOpen");
    public string Menu_LayerHoldsOpen_Tip => Get("Menu_LayerHoldsOpen_Tip");
    public string Menu_Reset_LayerHoldsOpen => Get("Menu_Reset_LayerHoldsOpen");
    public string Menu_Host_SteerWith => Get("Menu_Host_SteerWith");
    public string Menu_Host_SteerWith_Tip => Get("Menu_Host_SteerWith_Tip");
    public string Menu_Host_SteerWith_Caption => Get("Menu_Host_SteerWith_Caption");
    public string Menu_IconScale => Get("Menu_IconScale");
    public string Menu_IconScale_Tip => Get("Menu_IconScale_Tip");
    /// <summary>
    /// These four descriptions differ only in one segment of the key. No getter builds a key from
    /// parts, so each variant needs its own property and its own resource entry. A new fire mode
    /// does not pick up a description automatically.
    /// </summary>
    public string Menu_Fire_Click_LayerHold_Desc => Get("Menu_Fire_Click_LayerHold_Desc");
    public string Menu_Fire_ClickRelease_LayerHold_Desc => Get("Menu_Fire_ClickRelease_LayerHold_Desc");
    public string Menu_Fire_TouchRelease_LayerHold_Desc => Get("Menu_Fire_TouchRelease_LayerHold_Desc");
    public string Menu_Fire_Always_LayerHold_Desc => Get("Menu_Fire_Always_LayerHold_Desc");
    public string Menu_Fire_ButtonPairGrid_Desc => Get("Menu_Fire_ButtonPairGrid_Desc");
    /// <summary>
    /// Entries from several screens sit in this same partial class. Their position in the file has
    /// no effect on lookup, which depends only on the literal each getter passes.
    /// </summary>
    public string Mapping_MenuItem_Format => Get("Mapping_MenuItem_Format");
    public string Dashboard_MenuOverlay => Get("Dashboard_MenuOverlay");
    public string Dashboard_MenuOverlayDescription => Get("Dashboard_MenuOverlayDescription");
    public string Dashboard_Overlays => Get("Dashboard_Overlays");
    public string Dashboard_OverlaysDescription => Get("Dashboard_OverlaysDescription");
    public string Dashboard_ShiftLayerFlyout => Get("Dashboard_ShiftLayerFlyout");
    public string Dashboard_ProfileOverlay => Get("Dashboard_ProfileOverlay");
    /// <summary>
    /// These four keys share a prefix and a suffix pattern, but each is looked up on its own. Code
    /// that chooses between them does so by naming the property, not by building the key.
    /// </summary>
    public string Workshop_Tr_MenuEmitted => Get("Workshop_Tr_MenuEmitted");
    public string Workshop_Tr_MenuEmpty => Get("Workshop_Tr_MenuEmpty");
    public string Workshop_Tr_MenuSurfaceNotSupported => Get("Workshop_Tr_MenuSurfaceNotSupported");
    public string Workshop_Tr_MenuIconUnresolved => Get("Workshop_Tr_MenuIconUnresolved");
    /// <summary>
    /// Tab and subtitle captions for the pad output area resolve through Get like every other entry
    /// here. The getter adds no prefix or suffix to the key.
    /// </summary>
    public string Pad_Tab_BassShakers => Get("Pad_Tab_BassShakers");
    public string Pad_Tab_Output => Get("Pad_Tab_Output");
    public string Pad_Output_Subtitle => Get("Pad_Output_Subtitle");
    /// <summary>
    /// Most rumble-audio settings appear as a label, a _Tooltip and a Reset entry, each with its
    /// own key. A caller that shows a reset caption uses the Reset property rather than deriving it
    /// from the label, so all three must be present in the resources for the full set of texts to
    /// appear.
    /// </summary>
    public string Pad_RumbleAudio_Header => Get("Pad_RumbleAudio_Header");
    public string Pad_RumbleAudio_Subtitle => Get("Pad_RumbleAudio_Subtitle");
    public string Pad_RumbleAudio_Card_Header => Get("Pad_RumbleAudio_Card_Header");
    public string Pad_RumbleAudio_Card_Desc => Get("Pad_RumbleAudio_Card_Desc");
    public string Pad_RumbleAudio_ResetCard_Tooltip => Get("Pad_RumbleAudio_ResetCard_Tooltip");
    public string Pad_RumbleAudio_Enable => Get("Pad_RumbleAudio_Enable");
    public string Pad_RumbleAudio_Enable_Tooltip => Get("Pad_RumbleAudio_Enable_Tooltip");
    public string Pad_RumbleAudio_ResetEnable => Get("Pad_RumbleAudio_ResetEnable");
    public string Pad_RumbleAudio_OutputDevice => Get("Pad_RumbleAudio_OutputDevice");
    public string Pad_RumbleAudio_OutputDevice_Tooltip => Get("Pad_RumbleAudio_OutputDevice_Tooltip");
    public string Pad_RumbleAudio_ResetOutputDevice => Get("Pad_RumbleAudio_ResetOutputDevice");
    public string Pad_RumbleAudio_Status_Inactive => Get("Pad_RumbleAudio_Status_Inactive");
    /// <summary>
    /// Only the active status is a _Format entry. The inactive and missing statuses are fixed texts
    /// that take no arguments.
    /// </summary>
    public string Pad_RumbleAudio_Status_Active_Format => Get("Pad_RumbleAudio_Status_Active_Format");
    public string Pad_RumbleAudio_Status_Missing => Get("Pad_RumbleAudio_Status_Missing");
    public string Pad_RumbleAudio_BluetoothHint => Get("Pad_RumbleAudio_BluetoothHint");
    public string Pad_RumbleAudio_ChannelMode => Get("Pad_RumbleAudio_ChannelMode");
    public string Pad_RumbleAudio_ChannelMode_Tooltip => Get("Pad_RumbleAudio_ChannelMode_Tooltip");
    public string Pad_RumbleAudio_Mode_Mono => Get("Pad_RumbleAudio_Mode_Mono");
    public string Pad_RumbleAudio_Mode_Stereo => Get("Pad_RumbleAudio_Mode_Stereo");
    public string Pad_RumbleAudio_ResetChannelMode => Get("Pad_RumbleAudio_ResetChannelMode");
    public string Pad_RumbleAudio_MasterGain => Get("Pad_RumbleAudio_MasterGain");
    public string Pad_RumbleAudio_MasterGain_Tooltip => Get("Pad_RumbleAudio_MasterGain_Tooltip");
    public string Pad_RumbleAudio_ResetMasterGain => Get("Pad_RumbleAudio_ResetMasterGain");
    /// <summary>
    /// The four voice names have their own keys. The enable, frequency and gain tooltips that
    /// follow are single keys, not one per voice, so the same tooltip text is returned for
    /// whichever voice reads it. The reset entries further down are split per voice.
    /// </summary>
    public string Pad_RumbleAudio_Voice_Low => Get("Pad_RumbleAudio_Voice_Low");
    public string Pad_RumbleAudio_Voice_High => Get("Pad_RumbleAudio_Voice_High");
    public string Pad_RumbleAudio_Voice_TriggerLeft => Get("Pad_RumbleAudio_Voice_TriggerLeft");
    public string Pad_RumbleAudio_Voice_TriggerRight => Get("Pad_RumbleAudio_Voice_TriggerRight");
    public string Pad_RumbleAudio_VoiceEnable_Tooltip => Get("Pad_RumbleAudio_VoiceEnable_Tooltip");
    public string Pad_RumbleAudio_Frequency_Tooltip => Get("Pad_RumbleAudio_Frequency_Tooltip");
    public string Pad_RumbleAudio_Gain_Tooltip => Get("Pad_RumbleAudio_Gain_Tooltip");
    public string Pad_RumbleAudio_Test => Get("Pad_RumbleAudio_Test");
    public string Pad_RumbleAudio_Test_Tooltip => Get("Pad_RumbleAudio_Test_Tooltip");
    /// <summary>
    /// One reset key per voice, matching the four voice-name keys above one-to-one. A new voice
    /// would need both a name property and a reset property.
    /// </summary>
    public string Pad_RumbleAudio_ResetVoiceLow => Get("Pad_RumbleAudio_ResetVoiceLow");
    public string Pad_RumbleAudio_ResetVoiceHigh => Get("Pad_RumbleAudio_ResetVoiceHigh");
    public string Pad_RumbleAudio_ResetVoiceTriggerLeft => Get("Pad_RumbleAudio_ResetVoiceTriggerLeft");
    public string Pad_RumbleAudio_ResetVoiceTriggerRight => Get("Pad_RumbleAudio_ResetVoiceTriggerRight");
    /// <summary>
    /// The sweep and stop-test entries each pair a caption with a _Tooltip key, following the same
    /// split as the test entry.
    /// </summary>
    public string Pad_RumbleAudio_Sweep => Get("Pad_RumbleAudio_Sweep");
    public string Pad_RumbleAudio_Sweep_Tooltip => Get("Pad_RumbleAudio_Sweep_Tooltip");
    public string Pad_RumbleAudio_StopTest => Get("Pad_RumbleAudio_StopTest");
    public string Pad_RumbleAudio_StopTest_Tooltip => Get("Pad_RumbleAudio_StopTest_Tooltip");
    /// <summary>
    /// Tablet and touchpad status texts are interleaved with distinct prefixes. Each is its own
    /// key, so the touchpad variants do not fall back to the tablet ones through this code.
    /// </summary>
    public string DeviceType_Tablet => Get("DeviceType_Tablet");
    public string Tablet_InputShared => Get("Tablet_InputShared");
    public string Tablet_InputSwitching => Get("Tablet_InputSwitching");
    public string Tablet_InputWaiting => Get("Tablet_InputWaiting");
    public string Touchpad_InputWaiting => Get("Touchpad_InputWaiting");
    public string Tablet_InputCaptured => Get("Tablet_InputCaptured");
    public string Tablet_InputFailed => Get("Tablet_InputFailed");
    public string Touchpad_InputFailed => Get("Touchpad_InputFailed");
    /// <summary>
    /// The capture-failure text is a _Format entry. Its caller supplies the arguments, while the
    /// neighbouring tablet keys are plain captions.
    /// </summary>
    public string Tablet_CaptureFailed_Format => Get("Tablet_CaptureFailed_Format");
    public string Tablet_HideHelp => Get("Tablet_HideHelp");
    public string Tablet_Barrel => Get("Tablet_Barrel");
    public string Tablet_SecondaryBarrel => Get("Tablet_SecondaryBarrel");
    public string Tablet_Eraser => Get("Tablet_Eraser");
    public string Tablet_Inverted => Get("Tablet_Inverted");
    public string Tablet_InRange => Get("Tablet_InRange");
    /// <summary>
    /// The four axis names for steering-angle rumble (LX, LY, RX, RY) are separate keys and not one
    /// key with a parameter. Changing the set of selectable axes therefore means adding or removing
    /// properties here as well as resource entries.
    /// </summary>
    public string Pad_SteeringAngleRumble_Header => Get("Pad_SteeringAngleRumble_Header");
    public string Pad_SteeringAngleRumble_Description => Get("Pad_SteeringAngleRumble_Description");
    public string Pad_SteeringAngleRumble_Enable => Get("Pad_SteeringAngleRumble_Enable");
    public string Pad_SteeringAngleRumble_Axis => Get("Pad_SteeringAngleRumble_Axis");
    public string Pad_SteeringAngleRumble_LX => Get("Pad_SteeringAngleRumble_LX");
    public string Pad_SteeringAngleRumble_LY => Get("Pad_SteeringAngleRumble_LY");
    public string Pad_SteeringAngleRumble_RX => Get("Pad_SteeringAngleRumble_RX");
    public string Pad_SteeringAngleRumble_RY => Get("Pad_SteeringAngleRumble_RY");
    public string Pad_SteeringAngleRumble_Motor => Get("Pad_SteeringAngleRumble_Motor");
    public string Pad_SteeringAngleRumble_MotorSplit => Get("Pad_SteeringAngleRumble_MotorSplit");
    public string Pad_SteeringAngleRumble_Deadzone => Get("Pad_SteeringAngleRumble_Deadzone");
    /// <summary>
    /// This key carries a Common_ prefix rather than the steering-rumble prefix around it. Its
    /// lookup is identical to the others and does not depend on where it sits in the file.
    /// </summary>
    public string Common_ResetToOff => Get("Common_ResetToOff");
    public string Pad_SteeringAngleRumble_ResetAxis => Get("Pad_SteeringAngleRumble_ResetAxis");
    public string Pad_SteeringAngleRumble_ResetStrength => Get("Pad_SteeringAngleRumble_ResetStrength");
    public string Pad_SteeringAngleRumble_ResetDeadzone => Get("Pad_SteeringAngleRumble_ResetDeadzone");
    public string Pad_SteeringAngleRumble_ResetAll => Get("Pad_SteeringAngleRumble_ResetAll");
    public string Pad_SteeringAngleRumble_ResetEnable => Get("Pad_SteeringAngleRumble_ResetEnable");
    /// <summary>
    /// The ResetLabel_ entries are short names of individual settings. Whatever combines them with
    /// other text does so outside these getters, which return the bare entry.
    /// </summary>
    public string ResetLabel_Profile => Get("ResetLabel_Profile");
    public string ResetLabel_InputSurfaces => Get("ResetLabel_InputSurfaces");
    public string ResetLabel_OutputChannel => Get("ResetLabel_OutputChannel");
    public string ResetLabel_Formula => Get("ResetLabel_Formula");
    public string ResetLabel_UpInput => Get("ResetLabel_UpInput");
    public string ResetLabel_DownInput => Get("ResetLabel_DownInput");
    public string ResetLabel_ModifierInput => Get("ResetLabel_ModifierInput");
    public string ResetLabel_SourceType => Get("ResetLabel_SourceType");
    public string ResetLabel_LowColor => Get("ResetLabel_LowColor");
    public string ResetLabel_MidColor => Get("ResetLabel_MidColor");
    public string ResetLabel_HighColor => Get("ResetLabel_HighColor");
    public string ResetLabel_HoldMode => Get("ResetLabel_HoldMode");
    public string ResetLabel_PositionX => Get("ResetLabel_PositionX");
    public string ResetLabel_PositionY => Get("ResetLabel_PositionY");
    /// <summary>
    /// This is a single device-list text with no parameters, resolved like the rest through Get.
    /// </summary>
    public string Devices_AllConsumerControlsMerged => Get("Devices_AllConsumerControlsMerged");
    /// <summary>
    /// Installer and runtime status entries mix plain texts with _Format ones. Among them, the
    /// exit-code, still-old runtime, drive-root folder, not-removed and did-not-land entries take
    /// caller-supplied arguments. The remaining entries in this group are returned as fixed text.
    /// </summary>
    public string Status_InstallerExitCode_Format => Get("Status_InstallerExitCode_Format");
    public string Status_InstallerTimedOut => Get("Status_InstallerTimedOut");
    public string Status_InstallerNotTracked => Get("Status_InstallerNotTracked");
    public string Status_VcRedistUnsigned => Get("Status_VcRedistUnsigned");
    public string Status_MidiRuntimeHashMismatch => Get("Status_MidiRuntimeHashMismatch");
    public string Status_NoMidiRuntimeToRemove => Get("Status_NoMidiRuntimeToRemove");
    public string Status_VcRuntimeHeld => Get("Status_VcRuntimeHeld");
    public string Status_VcRuntimeStillOld_Format => Get("Status_VcRuntimeStillOld_Format");
    public string Status_VcRedistStillRunning => Get("Status_VcRedistStillRunning");
    public string Status_NoOwnedSteamVRToRemove => Get("Status_NoOwnedSteamVRToRemove");
    public string Status_SteamVRFolderIsDriveRoot_Format => Get("Status_SteamVRFolderIsDriveRoot_Format");
    public string Status_SteamVRNotRemoved_Format => Get("Status_SteamVRNotRemoved_Format");
    public string Status_SteamVRLocationNotFull => Get("Status_SteamVRLocationNotFull");
    public string Status_SteamVRLocationIsDriveRoot => Get("Status_SteamVRLocationIsDriveRoot");
    public string Status_SteamCmdTimedOut => Get("Status_SteamCmdTimedOut");
    public string Status_SteamVRDidNotLand_Format => Get("Status_SteamVRDidNotLand_Format");
    public string Status_HidHideDriverDidNotStart => Get("Status_HidHideDriverDidNotStart");
    public string Status_HidHideFilterStillListed => Get("Status_HidHideFilterStillListed");
    public string Status_RemovingLegacyDrivers => Get("Status_RemovingLegacyDrivers");
    /// <summary>
    /// About-page entries come in pairs: a name key and a matching Desc key. Each is read
    /// separately, so a page that shows both makes two independent Get calls.
    /// </summary>
    public string About_Nefcon => Get("About_Nefcon");
    public string About_NefconDesc => Get("About_NefconDesc");
    public string About_Kaldi => Get("About_Kaldi");
    public string About_KaldiDesc => Get("About_KaldiDesc");
    public string About_AntiMicroX => Get("About_AntiMicroX");
    public string About_AntiMicroXDesc => Get("About_AntiMicroXDesc");
    public string About_AudioEndPointLibrary => Get("About_AudioEndPointLibrary");
    public string About_AudioEndPointLibraryDesc => Get("About_AudioEndPointLibraryDesc");
    public string About_AutoEq => Get("About_AutoEq");
    public string About_AutoEqDesc => Get("About_AutoEqDesc");
    public string About_AutoHotkey => Get("About_AutoHotkey");
    public string About_AutoHotkeyDesc => Get("About_AutoHotkeyDesc");
    public string About_CemuhookProtocol => Get("About_CemuhookProtocol");
    public string About_CemuhookProtocolDesc => Get("About_CemuhookProtocolDesc");
    public string About_Ds4Drv => Get("About_Ds4Drv");
    public string About_Ds4DrvDesc => Get("About_Ds4DrvDesc");
    public string About_Ds4MapperTest => Get("About_Ds4MapperTest");
    public string About_Ds4MapperTestDesc => Get("About_Ds4MapperTestDesc");
    /// <summary>
    /// Here the property name and the key it passes differ. Bindings and code refer to the property
    /// by its name, while the resource entry must exist under the key literal. Renaming either side
    /// alone breaks the pairing, and a search for the property name will not find the resource
    /// entry.
    /// </summary>
    public string About_Ds4WindowsHbashton => Get("About_Ds4WindowsMaintainer");
    public string About_Ds4WindowsHbashtonDesc => Get("About_Ds4WindowsMaintainerDesc");
    public string About_Ds5Dongle => Get("About_Ds5Dongle");
    public string About_Ds5DongleDesc => Get("About_Ds5DongleDesc");
    public string About_DualSenseSupport => Get("About_DualSenseSupport");
    public string About_DualSenseSupportDesc => Get("About_DualSenseSupportDesc");
    public string About_Eden => Get("About_Eden");
    public string About_EdenDesc => Get("About_EdenDesc");
    public string About_EdRefCard2 => Get("About_EdRefCard2");
    public string About_EdRefCard2Desc => Get("About_EdRefCard2Desc");
    public string About_FFmpeg => Get("About_FFmpeg");
    public string About_FFmpegDesc => Get("About_FFmpegDesc");
    public string About_Fusion => Get("About_Fusion");
    public string About_FusionDesc => Get("About_FusionDesc");
    public string About_GamepadBatteryMonitor => Get("About_GamepadBatteryMonitor");
    public string About_GamepadBatteryMonitorDesc => Get("About_GamepadBatteryMonitorDesc");
    public string About_Hado => Get("About_Hado");
    public string About_HadoDesc => Get("About_HadoDesc");
    /// <summary>
    /// The key literal matches the property name exactly, leading digit included. Any rename must
    /// preserve it on both sides.
    /// </summary>
    public string About_3doverstock => Get("About_3doverstock");
    public string About_3doverstockDesc => Get("About_3doverstockDesc");
    public string About_Hidapi => Get("About_Hidapi");
    public string About_HidapiDesc => Get("About_HidapiDesc");
    public string About_IconSources => Get("About_IconSources");
    public string About_IconSourcesDesc => Get("About_IconSourcesDesc");
    public string About_IrohFlexInput => Get("About_IrohFlexInput");
    public string About_IrohFlexInputDesc => Get("About_IrohFlexInputDesc");
    public string About_Jc2Mouse => Get("About_Jc2Mouse");
    public string About_Jc2MouseDesc => Get("About_Jc2MouseDesc");
    public string About_LinuxKernel => Get("About_LinuxKernel");
    public string About_LinuxKernelDesc => Get("About_LinuxKernelDesc");
    public string About_GameInput => Get("About_GameInput");
    public string About_GameInputDesc => Get("About_GameInputDesc");
    public string About_VcRuntime => Get("About_VcRuntime");
    public string About_VcRuntimeDesc => Get("About_VcRuntimeDesc");
    public string About_SwitchResearch => Get("About_SwitchResearch");
    public string About_SwitchResearchDesc => Get("About_SwitchResearchDesc");
    public string About_OpenRgb => Get("About_OpenRgb");
    public string About_OpenRgbDesc => Get("About_OpenRgbDesc");
    public string About_LightingRefs => Get("About_LightingRefs");
    public string About_LightingRefsDesc => Get("About_LightingRefsDesc");
    public string About_IcueSdk => Get("About_IcueSdk");
    public string About_IcueSdkDesc => Get("About_IcueSdkDesc");
    public string About_MysticLightSdk => Get("About_MysticLightSdk");
    public string About_MysticLightSdkDesc => Get("About_MysticLightSdkDesc");
    public string About_OpenTabletDriver => Get("About_OpenTabletDriver");
    public string About_OpenTabletDriverDesc => Get("About_OpenTabletDriverDesc");
    public string About_PcscSharp => Get("About_PcscSharp");
    public string About_PcscSharpDesc => Get("About_PcscSharpDesc");
    public string About_Psmoveapi => Get("About_Psmoveapi");
    public string About_PsmoveapiDesc => Get("About_PsmoveapiDesc");
    public string About_TelemetryRefs => Get("About_TelemetryRefs");
    public string About_TelemetryRefsDesc => Get("About_TelemetryRefsDesc");
    public string About_Ds3Research => Get("About_Ds3Research");
    public string About_Ds3ResearchDesc => Get("About_Ds3ResearchDesc");
    public string About_SipSorcery => Get("About_SipSorcery");
    public string About_SipSorceryDesc => Get("About_SipSorceryDesc");
    public string About_SpaceMouseRefs => Get("About_SpaceMouseRefs");
    public string About_SpaceMouseRefsDesc => Get("About_SpaceMouseRefsDesc");
    public string About_SpecialK => Get("About_SpecialK");
    public string About_SpecialKDesc => Get("About_SpecialKDesc");
    public string About_SteamControllerRefs => Get("About_SteamControllerRefs");
    public string About_SteamControllerRefsDesc => Get("About_SteamControllerRefsDesc");
    public string About_ThumbstickDeadzones => Get("About_ThumbstickDeadzones");
    public string About_ThumbstickDeadzonesDesc => Get("About_ThumbstickDeadzonesDesc");
    public string About_Touchmote => Get("About_Touchmote");
    public string About_TouchmoteDesc => Get("About_TouchmoteDesc");
    public string About_TriggerEffectGenerator => Get("About_TriggerEffectGenerator");
    public string About_TriggerEffectGeneratorDesc => Get("About_TriggerEffectGeneratorDesc");
    public string About_ViGEmClient => Get("About_ViGEmClient");
    public string About_ViGEmClientDesc => Get("About_ViGEmClientDesc");
    /// <summary>
    /// As with the pair above, the property names here differ from the keys they pass. The resource
    /// entries live under the key literals, not under the property names used in bindings.
    /// </summary>
    public string About_ViiperHbashton => Get("About_ViiperMaintainer");
    public string About_ViiperHbashtonDesc => Get("About_ViiperMaintainerDesc");
    public string About_WheelRefs => Get("About_WheelRefs");
    public string About_WheelRefsDesc => Get("About_WheelRefsDesc");
    public string About_ArcadeIoRefs => Get("About_ArcadeIoRefs");
    public string About_ArcadeIoRefsDesc => Get("About_ArcadeIoRefsDesc");
    public string About_BleControllerRefs => Get("About_BleControllerRefs");
    public string About_BleControllerRefsDesc => Get("About_BleControllerRefsDesc");
    public string About_RfcommIcadeRefs => Get("About_RfcommIcadeRefs");
    public string About_RfcommIcadeRefsDesc => Get("About_RfcommIcadeRefsDesc");
    public string About_DjiRemoteRefs => Get("About_DjiRemoteRefs");
    public string About_DjiRemoteRefsDesc => Get("About_DjiRemoteRefsDesc");
    public string About_GunConRefs => Get("About_GunConRefs");
    public string About_GunConRefsDesc => Get("About_GunConRefsDesc");
    public string About_HidDeviceRefs => Get("About_HidDeviceRefs");
    public string About_HidDeviceRefsDesc => Get("About_HidDeviceRefsDesc");
    public string About_IForceRefs => Get("About_IForceRefs");
    public string About_IForceRefsDesc => Get("About_IForceRefsDesc");
    public string About_InstrumentRefs => Get("About_InstrumentRefs");
    public string About_InstrumentRefsDesc => Get("About_InstrumentRefsDesc");
    public string About_RingConRefs => Get("About_RingConRefs");
    public string About_RingConRefsDesc => Get("About_RingConRefsDesc");
    /// <summary>
    /// The last pair follows the same name-and-Desc pattern as the rest of the about entries. Each
    /// getter passes a literal identical to its property name.
    /// </summary>
    public string About_SerialControllerRefs => Get("About_SerialControllerRefs");
    public string About_SerialControllerRefsDesc => Get("About_SerialControllerRefsDesc");
}
