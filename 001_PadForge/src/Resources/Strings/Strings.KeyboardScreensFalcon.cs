namespace PadForge.Resources.Strings {
    using System.Runtime.CompilerServices;
    using System.Resources;
    using System.ComponentModel;
    using Wpf.Ui;
    
    /// <summary>
    ///   A strongly-typed resource class to look up localized strings.
    /// </summary>
    public partial class Strings : INotifyPropertyChanged {
        public string About_SpecialtyUsbRefs {
            get {
                return Get("About_SpecialtyUsbRefs");
            }
        }
        
        public string About_SpecialtyUsbRefsDesc {
            get {
                return Get("About_SpecialtyUsbRefsDesc");
            }
        }
        
        public string About_TrainControllerRefs {
            get {
                return Get("About_TrainControllerRefs");
            }
        }
        
        public string About_TrainControllerRefsDesc {
            get {
                return Get("About_TrainControllerRefsDesc");
            }
        }
        
        public string About_XboxControllerRefs {
            get {
                return Get("About_XboxControllerRefs");
            }
        }
        
        public string About_XboxControllerRefsDesc {
            get {
                return Get("About_XboxControllerRefsDesc");
            }
        }
        
        public string About_Libwdi {
            get {
                return Get("About_Libwdi");
            }
        }
        
        public string About_LibwdiDesc {
            get {
                return Get("About_LibwdiDesc");
            }
        }
        
        public string About_Bluepad32 {
            get {
                return Get("About_Bluepad32");
            }
        }
        
        public string About_Bluepad32Desc {
            get {
                return Get("About_Bluepad32Desc");
            }
        }
        
        public string About_Monado {
            get {
                return Get("About_Monado");
            }
        }
        
        public string About_MonadoDesc {
            get {
                return Get("About_MonadoDesc");
            }
        }
        
        public string About_OpenHmd {
            get {
                return Get("About_OpenHmd");
            }
        }
        
        public string About_OpenHmdDesc {
            get {
                return Get("About_OpenHmdDesc");
            }
        }
        
        public string About_WiiBrew {
            get {
                return Get("About_WiiBrew");
            }
        }
        
        public string About_WiiBrewDesc {
            get {
                return Get("About_WiiBrewDesc");
            }
        }
        
        public string About_X1nput {
            get {
                return Get("About_X1nput");
            }
        }
        
        public string About_X1nputDesc {
            get {
                return Get("About_X1nputDesc");
            }
        }
        
        public string About_ChiakiNg {
            get {
                return Get("About_ChiakiNg");
            }
        }
        
        public string About_ChiakiNgDesc {
            get {
                return Get("About_ChiakiNgDesc");
            }
        }
        
        public string About_GameModRefs {
            get {
                return Get("About_GameModRefs");
            }
        }
        
        public string About_GameModRefsDesc {
            get {
                return Get("About_GameModRefsDesc");
            }
        }
        
        public string About_Ds4HeadsetRefs {
            get {
                return Get("About_Ds4HeadsetRefs");
            }
        }
        
        public string About_Ds4HeadsetRefsDesc {
            get {
                return Get("About_Ds4HeadsetRefsDesc");
            }
        }
        
        public string About_TwitchChatRefs {
            get {
                return Get("About_TwitchChatRefs");
            }
        }
        
        public string About_TwitchChatRefsDesc {
            get {
                return Get("About_TwitchChatRefsDesc");
            }
        }
        
        public string About_KeyboardScreenRefs {
            get {
                return Get("About_KeyboardScreenRefs");
            }
        }
        
        public string About_KeyboardScreenRefsDesc {
            get {
                return Get("About_KeyboardScreenRefsDesc");
            }
        }
        
        public string About_FalconRefs {
            get {
                return Get("About_FalconRefs");
            }
        }
        
        public string About_FalconRefsDesc {
            get {
                return Get("About_FalconRefsDesc");
            }
        }
        
        public string About_DualSenseWindows {
            get {
                return Get("About_DualSenseWindows");
            }
        }
        
        public string About_DualSenseWindowsDesc {
            get {
                return Get("About_DualSenseWindowsDesc");
            }
        }
        
        public string About_Kodi {
            get {
                return Get("About_Kodi");
            }
        }
        
        public string About_KodiDesc {
            get {
                return Get("About_KodiDesc");
            }
        }
        
        public string About_MenuRefs {
            get {
                return Get("About_MenuRefs");
            }
        }
        
        public string About_MenuRefsDesc {
            get {
                return Get("About_MenuRefsDesc");
            }
        }
        
        public string About_ObsBrowser {
            get {
                return Get("About_ObsBrowser");
            }
        }
        
        public string About_ObsBrowserDesc {
            get {
                return Get("About_ObsBrowserDesc");
            }
        }
        
        public string About_ProfileImportRefs {
            get {
                return Get("About_ProfileImportRefs");
            }
        }
        
        public string About_ProfileImportRefsDesc {
            get {
                return Get("About_ProfileImportRefsDesc");
            }
        }
        
        public string About_ScreenColorRefs {
            get {
                return Get("About_ScreenColorRefs");
            }
        }
        
        public string About_ScreenColorRefsDesc {
            get {
                return Get("About_ScreenColorRefsDesc");
            }
        }
        
        public string Settings_KeyboardScreens_Title {
            get {
                return Get("Settings_KeyboardScreens_Title");
            }
        }
        
        public string Settings_KeyboardScreens_Desc {
            get {
                return Get("Settings_KeyboardScreens_Desc");
            }
        }
        
        public string Settings_KeyboardScreens {
            get {
                return Get("Settings_KeyboardScreens");
            }
        }
        
        public string Settings_KeyboardScreensTooltip {
            get {
                return Get("Settings_KeyboardScreensTooltip");
            }
        }
        
        public string KeyboardScreens_Configure_Monochrome {
            get {
                return Get("KeyboardScreens_Configure_Monochrome");
            }
        }
        
        public string KeyboardScreens_Configure_Color {
            get {
                return Get("KeyboardScreens_Configure_Color");
            }
        }
        
        public string KeyboardScreens_Configure_Arx {
            get {
                return Get("KeyboardScreens_Configure_Arx");
            }
        }
        
        public string KeyboardScreens_Configure_Strike7 {
            get {
                return Get("KeyboardScreens_Configure_Strike7");
            }
        }
        
        public string KeyboardScreens_DownloadStrike7 {
            get {
                return Get("KeyboardScreens_DownloadStrike7");
            }
        }
        
        public string KeyboardScreens_DownloadStrike7_Tooltip {
            get {
                return Get("KeyboardScreens_DownloadStrike7_Tooltip");
            }
        }
        
        public string KeyboardScreens_PickStrike7 {
            get {
                return Get("KeyboardScreens_PickStrike7");
            }
        }
        
        public string KeyboardScreens_InstallVc2008 {
            get {
                return Get("KeyboardScreens_InstallVc2008");
            }
        }
        
        public string KeyboardScreens_InstallVc2008_Tooltip {
            get {
                return Get("KeyboardScreens_InstallVc2008_Tooltip");
            }
        }
        
        public string KeyboardScreens_Strike7LibraryFilter {
            get {
                return Get("KeyboardScreens_Strike7LibraryFilter");
            }
        }
        
        public string KeyboardScreens_Kind_Monochrome {
            get {
                return Get("KeyboardScreens_Kind_Monochrome");
            }
        }
        
        public string KeyboardScreens_Kind_Color {
            get {
                return Get("KeyboardScreens_Kind_Color");
            }
        }
        
        public string KeyboardScreens_Kind_Arx {
            get {
                return Get("KeyboardScreens_Kind_Arx");
            }
        }
        
        public string KeyboardScreens_Kind_Strike7 {
            get {
                return Get("KeyboardScreens_Kind_Strike7");
            }
        }
        
        public string KeyboardScreens_Mode_Off {
            get {
                return Get("KeyboardScreens_Mode_Off");
            }
        }
        
        public string KeyboardScreens_Mode_Stopwatch {
            get {
                return Get("KeyboardScreens_Mode_Stopwatch");
            }
        }
        
        public string KeyboardScreens_Mode_Lightbar {
            get {
                return Get("KeyboardScreens_Mode_Lightbar");
            }
        }
        
        public string KeyboardScreens_Status_Line_Format {
            get {
                return Get("KeyboardScreens_Status_Line_Format");
            }
        }
        
        public string KeyboardScreens_Status_Off {
            get {
                return Get("KeyboardScreens_Status_Off");
            }
        }
        
        public string KeyboardScreens_Status_Lgs {
            get {
                return Get("KeyboardScreens_Status_Lgs");
            }
        }
        
        public string KeyboardScreens_Status_Direct_Format {
            get {
                return Get("KeyboardScreens_Status_Direct_Format");
            }
        }
        
        public string KeyboardScreens_Status_G19Preparing {
            get {
                return Get("KeyboardScreens_Status_G19Preparing");
            }
        }
        
        public string KeyboardScreens_Status_G19OtherDriver_Format {
            get {
                return Get("KeyboardScreens_Status_G19OtherDriver_Format");
            }
        }
        
        public string KeyboardScreens_Status_G19ForeignDriver_Format {
            get {
                return Get("KeyboardScreens_Status_G19ForeignDriver_Format");
            }
        }
        
        public string KeyboardScreens_Status_ArxNoLibrary {
            get {
                return Get("KeyboardScreens_Status_ArxNoLibrary");
            }
        }
        
        public string KeyboardScreens_Status_ArxNotRunning {
            get {
                return Get("KeyboardScreens_Status_ArxNotRunning");
            }
        }
        
        public string KeyboardScreens_Status_ArxWaiting {
            get {
                return Get("KeyboardScreens_Status_ArxWaiting");
            }
        }
        
        public string KeyboardScreens_Status_ArxOnPhone {
            get {
                return Get("KeyboardScreens_Status_ArxOnPhone");
            }
        }
        
        public string KeyboardScreens_Status_Strike7NoLibrary {
            get {
                return Get("KeyboardScreens_Status_Strike7NoLibrary");
            }
        }
        
        public string KeyboardScreens_Status_Strike7Changed {
            get {
                return Get("KeyboardScreens_Status_Strike7Changed");
            }
        }
        
        public string KeyboardScreens_Status_Strike7NeedsRuntime {
            get {
                return Get("KeyboardScreens_Status_Strike7NeedsRuntime");
            }
        }
        
        public string KeyboardScreens_Status_Strike7LoadFailed {
            get {
                return Get("KeyboardScreens_Status_Strike7LoadFailed");
            }
        }
        
        public string KeyboardScreens_Status_Strike7NotRunning {
            get {
                return Get("KeyboardScreens_Status_Strike7NotRunning");
            }
        }
        
        public string KeyboardScreens_Status_Strike7Waiting {
            get {
                return Get("KeyboardScreens_Status_Strike7Waiting");
            }
        }
        
        public string KeyboardScreens_Status_Strike7Showing {
            get {
                return Get("KeyboardScreens_Status_Strike7Showing");
            }
        }
        
        public string KeyboardScreens_Status_NotFound {
            get {
                return Get("KeyboardScreens_Status_NotFound");
            }
        }
        
        public string KeyboardScreens_Status_NoLightbar_Format {
            get {
                return Get("KeyboardScreens_Status_NoLightbar_Format");
            }
        }
        
        public string KeyboardScreens_Status_NoPicture_Format {
            get {
                return Get("KeyboardScreens_Status_NoPicture_Format");
            }
        }
        
        public string KeyboardScreens_LgsShared_Format {
            get {
                return Get("KeyboardScreens_LgsShared_Format");
            }
        }
        
        public string DeviceType_KeyboardScreenKeys {
            get {
                return Get("DeviceType_KeyboardScreenKeys");
            }
        }
        
        public string KeyboardScreenKey_Mono_Format {
            get {
                return Get("KeyboardScreenKey_Mono_Format");
            }
        }
        
        public string KeyboardScreenKey_Applet {
            get {
                return Get("KeyboardScreenKey_Applet");
            }
        }
        
        public string KeyboardScreenKey_G19Left {
            get {
                return Get("KeyboardScreenKey_G19Left");
            }
        }
        
        public string KeyboardScreenKey_G19Right {
            get {
                return Get("KeyboardScreenKey_G19Right");
            }
        }
        
        public string KeyboardScreenKey_G19Ok {
            get {
                return Get("KeyboardScreenKey_G19Ok");
            }
        }
        
        public string KeyboardScreenKey_G19Cancel {
            get {
                return Get("KeyboardScreenKey_G19Cancel");
            }
        }
        
        public string KeyboardScreenKey_G19Up {
            get {
                return Get("KeyboardScreenKey_G19Up");
            }
        }
        
        public string KeyboardScreenKey_G19Down {
            get {
                return Get("KeyboardScreenKey_G19Down");
            }
        }
        
        public string KeyboardScreenKey_G19Menu {
            get {
                return Get("KeyboardScreenKey_G19Menu");
            }
        }
        
        public string KeyboardScreenKey_G19Settings {
            get {
                return Get("KeyboardScreenKey_G19Settings");
            }
        }
        
        public string KeyboardScreen_Hint_Off {
            get {
                return Get("KeyboardScreen_Hint_Off");
            }
        }
        
        public string KeyboardScreen_Hint_ProfileName {
            get {
                return Get("KeyboardScreen_Hint_ProfileName");
            }
        }
        
        public string KeyboardScreen_Hint_ProfileNumber {
            get {
                return Get("KeyboardScreen_Hint_ProfileNumber");
            }
        }
        
        public string KeyboardScreen_Hint_ProfilePicture {
            get {
                return Get("KeyboardScreen_Hint_ProfilePicture");
            }
        }
        
        public string KeyboardScreen_Hint_Clock {
            get {
                return Get("KeyboardScreen_Hint_Clock");
            }
        }
        
        public string KeyboardScreen_Hint_PlayTime {
            get {
                return Get("KeyboardScreen_Hint_PlayTime");
            }
        }
        
        public string KeyboardScreen_Hint_Picture {
            get {
                return Get("KeyboardScreen_Hint_Picture");
            }
        }
        
        public string KeyboardScreen_Hint_Stopwatch {
            get {
                return Get("KeyboardScreen_Hint_Stopwatch");
            }
        }
        
        public string KeyboardScreen_Hint_Lightbar {
            get {
                return Get("KeyboardScreen_Hint_Lightbar");
            }
        }
        
        public string KeyboardScreen_PictureFilter {
            get {
                return Get("KeyboardScreen_PictureFilter");
            }
        }
        
        public string KeyboardScreen_Pan_Label {
            get {
                return Get("KeyboardScreen_Pan_Label");
            }
        }
        
        public string KeyboardScreen_PanX {
            get {
                return Get("KeyboardScreen_PanX");
            }
        }
        
        public string KeyboardScreen_PanY {
            get {
                return Get("KeyboardScreen_PanY");
            }
        }
        
        public string Status_KeyboardScreen_Format {
            get {
                return Get("Status_KeyboardScreen_Format");
            }
        }
        
        public string Status_DownloadingStrike7 {
            get {
                return Get("Status_DownloadingStrike7");
            }
        }
        
        public string Status_Strike7LibraryPicked_Format {
            get {
                return Get("Status_Strike7LibraryPicked_Format");
            }
        }
        
        public string Status_InstallingVc2008 {
            get {
                return Get("Status_InstallingVc2008");
            }
        }
        
        public string Status_Strike7SdkHashMismatch {
            get {
                return Get("Status_Strike7SdkHashMismatch");
            }
        }
        
        public string Status_Vc2008RuntimeMissing {
            get {
                return Get("Status_Vc2008RuntimeMissing");
            }
        }
        
        public string MacroAction_Type_ShowKeyboardScreen {
            get {
                return Get("MacroAction_Type_ShowKeyboardScreen");
            }
        }
        
        public string MacroAction_ShowKeyboardScreen_Tooltip {
            get {
                return Get("MacroAction_ShowKeyboardScreen_Tooltip");
            }
        }
        
        public string MacroAction_ShowKeyboardScreen_Format {
            get {
                return Get("MacroAction_ShowKeyboardScreen_Format");
            }
        }
        
        public string MacroAction_ShowKeyboardScreen_Hint {
            get {
                return Get("MacroAction_ShowKeyboardScreen_Hint");
            }
        }
        
        public string MacroAction_Type_KeyboardScreenMode {
            get {
                return Get("MacroAction_Type_KeyboardScreenMode");
            }
        }
        
        public string MacroAction_KeyboardScreenMode_Tooltip {
            get {
                return Get("MacroAction_KeyboardScreenMode_Tooltip");
            }
        }
        
        public string MacroAction_KeyboardScreenMode_Format {
            get {
                return Get("MacroAction_KeyboardScreenMode_Format");
            }
        }
        
        public string MacroAction_KeyboardScreenMode_Hint {
            get {
                return Get("MacroAction_KeyboardScreenMode_Hint");
            }
        }
        
        public string MacroAction_Type_Stopwatch {
            get {
                return Get("MacroAction_Type_Stopwatch");
            }
        }
        
        public string MacroAction_Stopwatch_Tooltip {
            get {
                return Get("MacroAction_Stopwatch_Tooltip");
            }
        }
        
        public string MacroAction_Stopwatch_StartPause {
            get {
                return Get("MacroAction_Stopwatch_StartPause");
            }
        }
        
        public string MacroAction_Stopwatch_Reset {
            get {
                return Get("MacroAction_Stopwatch_Reset");
            }
        }
        
        public string MacroAction_Stopwatch_Hint {
            get {
                return Get("MacroAction_Stopwatch_Hint");
            }
        }
        
        public string MacroAction_Type_PanKeyboardScreen {
            get {
                return Get("MacroAction_Type_PanKeyboardScreen");
            }
        }
        
        public string MacroAction_PanKeyboardScreen_Tooltip {
            get {
                return Get("MacroAction_PanKeyboardScreen_Tooltip");
            }
        }
        
        public string MacroAction_PanKeyboardScreen_Format {
            get {
                return Get("MacroAction_PanKeyboardScreen_Format");
            }
        }
        
        public string MacroAction_PanKeyboardScreen_Hint {
            get {
                return Get("MacroAction_PanKeyboardScreen_Hint");
            }
        }
        
        public string Macro_KeyboardScreen_Kind {
            get {
                return Get("Macro_KeyboardScreen_Kind");
            }
        }
        
        public string Macro_Stopwatch_Action {
            get {
                return Get("Macro_Stopwatch_Action");
            }
        }
        
        public string Macro_Pan_Direction {
            get {
                return Get("Macro_Pan_Direction");
            }
        }
        
        public string Macro_Pan_Step {
            get {
                return Get("Macro_Pan_Step");
            }
        }
        
        public string Common_Pixels {
            get {
                return Get("Common_Pixels");
            }
        }
        
        public string DeviceType_NovintFalcon {
            get {
                return Get("DeviceType_NovintFalcon");
            }
        }
        
        public string Devices_FalconHandle {
            get {
                return Get("Devices_FalconHandle");
            }
        }
        
        public string Devices_GameModTriggers_Format {
            get {
                return Get("Devices_GameModTriggers_Format");
            }
        }
        
        public string Devices_GameModLights_Format {
            get {
                return Get("Devices_GameModLights_Format");
            }
        }
        
        public string Devices_GameModPeripheralLights_Format {
            get {
                return Get("Devices_GameModPeripheralLights_Format");
            }
        }
        
        public string Devices_GameModTriggersAndLights_Format {
            get {
                return Get("Devices_GameModTriggersAndLights_Format");
            }
        }
        
        public string Devices_GameModImpulse_Format {
            get {
                return Get("Devices_GameModImpulse_Format");
            }
        }
        
        public string Devices_ClearModEffects {
            get {
                return Get("Devices_ClearModEffects");
            }
        }
        
        public string Devices_ClearModEffects_Tooltip {
            get {
                return Get("Devices_ClearModEffects_Tooltip");
            }
        }
        
        public string Falcon_Axis_LeftRight {
            get {
                return Get("Falcon_Axis_LeftRight");
            }
        }
        
        public string Falcon_Axis_UpDown {
            get {
                return Get("Falcon_Axis_UpDown");
            }
        }
        
        public string Falcon_Axis_InOut {
            get {
                return Get("Falcon_Axis_InOut");
            }
        }
        
        public string Falcon_Name_Format {
            get {
                return Get("Falcon_Name_Format");
            }
        }
        
        public string Falcon_Status_Line_Format {
            get {
                return Get("Falcon_Status_Line_Format");
            }
        }
        
        public string Falcon_Status_Library_Format {
            get {
                return Get("Falcon_Status_Library_Format");
            }
        }
        
        public string Falcon_Status_PickNotLoaded {
            get {
                return Get("Falcon_Status_PickNotLoaded");
            }
        }
        
        public string Falcon_Status_OwnDriverNotOpen_Format {
            get {
                return Get("Falcon_Status_OwnDriverNotOpen_Format");
            }
        }
        
        public string Falcon_Status_Arm64 {
            get {
                return Get("Falcon_Status_Arm64");
            }
        }
        
        public string Falcon_Status_LoadFailed {
            get {
                return Get("Falcon_Status_LoadFailed");
            }
        }
        
        public string Falcon_Status_NotLibrary {
            get {
                return Get("Falcon_Status_NotLibrary");
            }
        }
        
        public string Falcon_Status_NoSdk {
            get {
                return Get("Falcon_Status_NoSdk");
            }
        }
        
        public string Falcon_Status_Home {
            get {
                return Get("Falcon_Status_Home");
            }
        }
        
        public string Falcon_Status_Rate_Format {
            get {
                return Get("Falcon_Status_Rate_Format");
            }
        }
        
        public string Falcon_Status_Open {
            get {
                return Get("Falcon_Status_Open");
            }
        }
        
        public string Falcon_Status_InUse {
            get {
                return Get("Falcon_Status_InUse");
            }
        }
        
        public string Falcon_Status_OtherDriver_Format {
            get {
                return Get("Falcon_Status_OtherDriver_Format");
            }
        }
        
        public string Falcon_Status_NoDriver {
            get {
                return Get("Falcon_Status_NoDriver");
            }
        }
        
        public string Falcon_Status_NoDriverNoPackage {
            get {
                return Get("Falcon_Status_NoDriverNoPackage");
            }
        }
        
        public string Falcon_Status_NotFound {
            get {
                return Get("Falcon_Status_NotFound");
            }
        }
        
        public string Falcon_PickLibrary {
            get {
                return Get("Falcon_PickLibrary");
            }
        }
        
        public string Falcon_PickLibrary_Tooltip {
            get {
                return Get("Falcon_PickLibrary_Tooltip");
            }
        }
        
        public string Falcon_LibraryFilter {
            get {
                return Get("Falcon_LibraryFilter");
            }
        }
        
        public string Falcon_InstallDriver {
            get {
                return Get("Falcon_InstallDriver");
            }
        }
        
        public string Falcon_InstallDriver_Tooltip {
            get {
                return Get("Falcon_InstallDriver_Tooltip");
            }
        }
        
        public string Falcon_OpenDownload {
            get {
                return Get("Falcon_OpenDownload");
            }
        }
        
        public string Falcon_OpenDownload_Tooltip {
            get {
                return Get("Falcon_OpenDownload_Tooltip");
            }
        }
        
        public string Falcon_Reach_Format {
            get {
                return Get("Falcon_Reach_Format");
            }
        }
        
        public string Falcon_Calibrate_NotOpen {
            get {
                return Get("Falcon_Calibrate_NotOpen");
            }
        }
        
        public string Falcon_Calibrate_Running {
            get {
                return Get("Falcon_Calibrate_Running");
            }
        }
        
        public string Falcon_Calibrate_Done_Format {
            get {
                return Get("Falcon_Calibrate_Done_Format");
            }
        }
        
        public string Falcon_Calibrate_Partial_Format {
            get {
                return Get("Falcon_Calibrate_Partial_Format");
            }
        }
        
        public string Falcon_Calibrate_TooSmall {
            get {
                return Get("Falcon_Calibrate_TooSmall");
            }
        }
        
        public string Falcon_Calibrate_Closed {
            get {
                return Get("Falcon_Calibrate_Closed");
            }
        }
        
        public string Settings_Falcon_Title {
            get {
                return Get("Settings_Falcon_Title");
            }
        }
        
        public string Settings_Falcon_Desc {
            get {
                return Get("Settings_Falcon_Desc");
            }
        }
        
        public string Settings_Falcon {
            get {
                return Get("Settings_Falcon");
            }
        }
        
        public string Settings_FalconTooltip {
            get {
                return Get("Settings_FalconTooltip");
            }
        }
        
        public string Status_FalconLibraryPicked_Format {
            get {
                return Get("Status_FalconLibraryPicked_Format");
            }
        }
        
        public string Status_InstallingFalconDriver {
            get {
                return Get("Status_InstallingFalconDriver");
            }
        }
        
        public string Status_FalconDriverPackageMissing_Format {
            get {
                return Get("Status_FalconDriverPackageMissing_Format");
            }
        }
        
        public string Status_FalconNotPluggedIn {
            get {
                return Get("Status_FalconNotPluggedIn");
            }
        }
        
        public string Status_FalconOnAnotherDriver_Format {
            get {
                return Get("Status_FalconOnAnotherDriver_Format");
            }
        }
        
        public string Status_FalconDriverDeclined {
            get {
                return Get("Status_FalconDriverDeclined");
            }
        }
        
        public string Status_FalconDriverNotBound {
            get {
                return Get("Status_FalconDriverNotBound");
            }
        }
        
        public string Pad_Falcon_Header {
            get {
                return Get("Pad_Falcon_Header");
            }
        }
        
        public string Pad_Falcon_Description {
            get {
                return Get("Pad_Falcon_Description");
            }
        }
        
        public string Pad_Falcon_ResetAll {
            get {
                return Get("Pad_Falcon_ResetAll");
            }
        }
        
        public string Pad_Falcon_Feel {
            get {
                return Get("Pad_Falcon_Feel");
            }
        }
        
        public string Pad_Falcon_Feel_Tooltip {
            get {
                return Get("Pad_Falcon_Feel_Tooltip");
            }
        }
        
        public string Pad_Falcon_Feel_Joystick {
            get {
                return Get("Pad_Falcon_Feel_Joystick");
            }
        }
        
        public string Pad_Falcon_Feel_Aim {
            get {
                return Get("Pad_Falcon_Feel_Aim");
            }
        }
        
        public string Pad_Falcon_Spring {
            get {
                return Get("Pad_Falcon_Spring");
            }
        }
        
        public string Pad_Falcon_ResetSpring {
            get {
                return Get("Pad_Falcon_ResetSpring");
            }
        }
        
        public string Pad_Falcon_KickButton {
            get {
                return Get("Pad_Falcon_KickButton");
            }
        }
        
        public string Pad_Falcon_KickButton_Tooltip {
            get {
                return Get("Pad_Falcon_KickButton_Tooltip");
            }
        }
        
        public string Pad_Falcon_Button1 {
            get {
                return Get("Pad_Falcon_Button1");
            }
        }
        
        public string Pad_Falcon_Button2 {
            get {
                return Get("Pad_Falcon_Button2");
            }
        }
        
        public string Pad_Falcon_Button3 {
            get {
                return Get("Pad_Falcon_Button3");
            }
        }
        
        public string Pad_Falcon_Button4 {
            get {
                return Get("Pad_Falcon_Button4");
            }
        }
        
        public string Pad_Falcon_Kick {
            get {
                return Get("Pad_Falcon_Kick");
            }
        }
        
        public string Pad_Falcon_ResetKick {
            get {
                return Get("Pad_Falcon_ResetKick");
            }
        }
        
        public string Pad_Falcon_Shake {
            get {
                return Get("Pad_Falcon_Shake");
            }
        }
        
        public string Pad_Falcon_ResetShake {
            get {
                return Get("Pad_Falcon_ResetShake");
            }
        }
        
        public string Pad_Falcon_BraceButton {
            get {
                return Get("Pad_Falcon_BraceButton");
            }
        }
        
        public string Pad_Falcon_BraceButton_Tooltip {
            get {
                return Get("Pad_Falcon_BraceButton_Tooltip");
            }
        }
        
        public string Pad_Falcon_PreloadButton {
            get {
                return Get("Pad_Falcon_PreloadButton");
            }
        }
        
        public string Pad_Falcon_PreloadButton_Tooltip {
            get {
                return Get("Pad_Falcon_PreloadButton_Tooltip");
            }
        }
        
        public string Pad_Falcon_Gravity {
            get {
                return Get("Pad_Falcon_Gravity");
            }
        }
        
        public string Pad_Falcon_Gravity_Tooltip {
            get {
                return Get("Pad_Falcon_Gravity_Tooltip");
            }
        }
        
        public string Pad_Falcon_ResetGravity {
            get {
                return Get("Pad_Falcon_ResetGravity");
            }
        }
        
        public string Pad_Falcon_ForceCap {
            get {
                return Get("Pad_Falcon_ForceCap");
            }
        }
        
        public string Pad_Falcon_ForceCap_Tooltip {
            get {
                return Get("Pad_Falcon_ForceCap_Tooltip");
            }
        }
        
        public string Pad_Falcon_NewtonsUnit {
            get {
                return Get("Pad_Falcon_NewtonsUnit");
            }
        }
        
        public string Pad_Falcon_ResetForceCap {
            get {
                return Get("Pad_Falcon_ResetForceCap");
            }
        }
        
        public string Falcon_Calibrate {
            get {
                return Get("Falcon_Calibrate");
            }
        }
        
        public string Falcon_Calibrate_Tooltip {
            get {
                return Get("Falcon_Calibrate_Tooltip");
            }
        }
        
        public string DeviceType_GameTelemetry {
            get {
                return Get("DeviceType_GameTelemetry");
            }
        }
        
        public string DeviceType_TwitchChat {
            get {
                return Get("DeviceType_TwitchChat");
            }
        }
        
        public string Dashboard_GameTelemetry {
            get {
                return Get("Dashboard_GameTelemetry");
            }
        }
        
        public string Dashboard_GameTelemetryDescription {
            get {
                return Get("Dashboard_GameTelemetryDescription");
            }
        }
        
        public string Dashboard_EnableGameTelemetry {
            get {
                return Get("Dashboard_EnableGameTelemetry");
            }
        }
        
        public string Dashboard_GameTelemetryGame {
            get {
                return Get("Dashboard_GameTelemetryGame");
            }
        }
        
        public string Dashboard_GameTelemetryGame_Tooltip {
            get {
                return Get("Dashboard_GameTelemetryGame_Tooltip");
            }
        }
        
        public string Dashboard_GameTelemetryPort {
            get {
                return Get("Dashboard_GameTelemetryPort");
            }
        }
        
        public string Dashboard_GameTelemetryForwardPort {
            get {
                return Get("Dashboard_GameTelemetryForwardPort");
            }
        }
        
        public string Dashboard_GameTelemetryForwardPort_Tooltip {
            get {
                return Get("Dashboard_GameTelemetryForwardPort_Tooltip");
            }
        }
        
        public string Dashboard_GameTelemetryFullSpeed {
            get {
                return Get("Dashboard_GameTelemetryFullSpeed");
            }
        }
        
        public string Dashboard_GameTelemetryFullSpeed_Tooltip {
            get {
                return Get("Dashboard_GameTelemetryFullSpeed_Tooltip");
            }
        }
        
        public string Dashboard_GameTelemetryFormats {
            get {
                return Get("Dashboard_GameTelemetryFormats");
            }
        }
        
        public string Dashboard_GameTelemetryFormats_Tooltip {
            get {
                return Get("Dashboard_GameTelemetryFormats_Tooltip");
            }
        }
        
        public string Dashboard_GameTelemetryFooter {
            get {
                return Get("Dashboard_GameTelemetryFooter");
            }
        }
        
        public string TwitchChat_AnyCommand {
            get {
                return Get("TwitchChat_AnyCommand");
            }
        }
        
        public string Dashboard_TwitchChat {
            get {
                return Get("Dashboard_TwitchChat");
            }
        }
        
        public string Dashboard_TwitchChatDescription {
            get {
                return Get("Dashboard_TwitchChatDescription");
            }
        }
        
        public string Dashboard_EnableTwitchChat {
            get {
                return Get("Dashboard_EnableTwitchChat");
            }
        }
        
        public string Dashboard_TwitchChatChannel {
            get {
                return Get("Dashboard_TwitchChatChannel");
            }
        }
        
        public string Dashboard_TwitchChatChannel_Tooltip {
            get {
                return Get("Dashboard_TwitchChatChannel_Tooltip");
            }
        }
        
        public string Dashboard_TwitchChatClaimApproval {
            get {
                return Get("Dashboard_TwitchChatClaimApproval");
            }
        }
        
        public string Dashboard_TwitchChatClaimApproval_Tooltip {
            get {
                return Get("Dashboard_TwitchChatClaimApproval_Tooltip");
            }
        }
        
        public string TwitchChat_Approval_Streamer {
            get {
                return Get("TwitchChat_Approval_Streamer");
            }
        }
        
        public string TwitchChat_Approval_Moderators {
            get {
                return Get("TwitchChat_Approval_Moderators");
            }
        }
        
        public string TwitchChat_Approval_Viewers {
            get {
                return Get("TwitchChat_Approval_Viewers");
            }
        }
        
        public string TwitchChat_Pause {
            get {
                return Get("TwitchChat_Pause");
            }
        }
        
        public string TwitchChat_Resume {
            get {
                return Get("TwitchChat_Resume");
            }
        }
        
        public string TwitchChat_Pause_Tooltip {
            get {
                return Get("TwitchChat_Pause_Tooltip");
            }
        }
        
        public string TwitchChat_Skip {
            get {
                return Get("TwitchChat_Skip");
            }
        }
        
        public string TwitchChat_Skip_Tooltip {
            get {
                return Get("TwitchChat_Skip_Tooltip");
            }
        }
    }
}
