namespace PadForge.Resources.Strings {
    public partial class Strings : global::System.ComponentModel.INotifyPropertyChanged {
        public string MacroDisconnect_Device_Label {
            get { return Get("MacroDisconnect_Device_Label"); }
        }
        public string MacroDisconnect_Caveat {
            get { return Get("MacroDisconnect_Caveat"); }
        }
        public string MacroAction_Type_RunProgram {
            get { return Get("MacroAction_Type_RunProgram"); }
        }
        public string MacroAction_RunProgram_Tooltip {
            get { return Get("MacroAction_RunProgram_Tooltip"); }
        }
        public string MacroAction_RunProgram_Format {
            get { return Get("MacroAction_RunProgram_Format"); }
        }
        public string MacroAction_RunProgram_NoProgram {
            get { return Get("MacroAction_RunProgram_NoProgram"); }
        }
        public string MacroAction_RunProgram_Path {
            get { return Get("MacroAction_RunProgram_Path"); }
        }
        public string MacroAction_RunProgram_Args {
            get { return Get("MacroAction_RunProgram_Args"); }
        }
        public string MacroAction_RunProgram_WorkingDir {
            get { return Get("MacroAction_RunProgram_WorkingDir"); }
        }
        public string MacroAction_RunProgram_WorkingDir_Tooltip {
            get { return Get("MacroAction_RunProgram_WorkingDir_Tooltip"); }
        }
        public string MacroAction_Type_TextBlock {
            get { return Get("MacroAction_Type_TextBlock"); }
        }
        public string MacroAction_TextBlock_Tooltip {
            get { return Get("MacroAction_TextBlock_Tooltip"); }
        }
        public string MacroAction_TextBlock_Format {
            get { return Get("MacroAction_TextBlock_Format"); }
        }
        public string MacroAction_TextBlock_NoText {
            get { return Get("MacroAction_TextBlock_NoText"); }
        }
        public string MacroAction_TextBlock_Text {
            get { return Get("MacroAction_TextBlock_Text"); }
        }
        public string MacroAction_TextBlock_Delay {
            get { return Get("MacroAction_TextBlock_Delay"); }
        }
        public string MacroAction_TextBlock_Delay_Tooltip {
            get { return Get("MacroAction_TextBlock_Delay_Tooltip"); }
        }
        public string Devices_IdleDisconnect {
            get { return Get("Devices_IdleDisconnect"); }
        }
        public string Devices_Power {
            get { return Get("Devices_Power"); }
        }
        public string Devices_Dossier {
            get { return Get("Devices_Dossier"); }
        }
        public string Devices_IdleDisconnectMinutes {
            get { return Get("Devices_IdleDisconnectMinutes"); }
        }
        public string Devices_QuickCharge {
            get { return Get("Devices_QuickCharge"); }
        }
        public string Devices_QuickChargeTooltip {
            get { return Get("Devices_QuickChargeTooltip"); }
        }
        public string Devices_ReadAsICade {
            get { return Get("Devices_ReadAsICade"); }
        }
        public string Devices_ReadAsICadeTooltip {
            get { return Get("Devices_ReadAsICadeTooltip"); }
        }
        public string Devices_ReadAsKeyboard {
            get { return Get("Devices_ReadAsKeyboard"); }
        }
        public string Devices_UsioTekken {
            get { return Get("Devices_UsioTekken"); }
        }
        public string Devices_UsioTaiko {
            get { return Get("Devices_UsioTaiko"); }
        }
        public string Devices_UsioLayoutTooltip {
            get { return Get("Devices_UsioLayoutTooltip"); }
        }
        public string Devices_BlissBoxLine_Format {
            get { return Get("Devices_BlissBoxLine_Format"); }
        }
        public string Devices_BlissBoxLineConnecting_Format {
            get { return Get("Devices_BlissBoxLineConnecting_Format"); }
        }
        public string Devices_BlissBoxPlayer {
            get { return Get("Devices_BlissBoxPlayer"); }
        }
        public string Devices_BlissBoxPlayerTooltip {
            get { return Get("Devices_BlissBoxPlayerTooltip"); }
        }
        public string Devices_DreamcastScreen {
            get { return Get("Devices_DreamcastScreen"); }
        }
        public string Devices_DreamcastScreenTooltip {
            get { return Get("Devices_DreamcastScreenTooltip"); }
        }
        public string Devices_PakBackup {
            get { return Get("Devices_PakBackup"); }
        }
        public string Devices_PakBackupTooltip {
            get { return Get("Devices_PakBackupTooltip"); }
        }
        public string Devices_PakRestore {
            get { return Get("Devices_PakRestore"); }
        }
        public string Devices_PakRestoreTooltip {
            get { return Get("Devices_PakRestoreTooltip"); }
        }
        public string Devices_NativeArrows {
            get { return Get("Devices_NativeArrows"); }
        }
        public string Devices_NativeArrowsTooltip {
            get { return Get("Devices_NativeArrowsTooltip"); }
        }
        public string Devices_BlissBoxPressure {
            get { return Get("Devices_BlissBoxPressure"); }
        }
        public string BlissBoxPlayer_Title {
            get { return Get("BlissBoxPlayer_Title"); }
        }
        public string BlissBoxPlayer_Message {
            get { return Get("BlissBoxPlayer_Message"); }
        }
        public string BlissBoxPlayer_Label {
            get { return Get("BlissBoxPlayer_Label"); }
        }
        public string BlissBoxPlayer_Action {
            get { return Get("BlissBoxPlayer_Action"); }
        }
        public string DreamcastScreen_Title {
            get { return Get("DreamcastScreen_Title"); }
        }
        public string DreamcastScreen_Mode_Label {
            get { return Get("DreamcastScreen_Mode_Label"); }
        }
        public string DreamcastScreen_Mode_Adapter {
            get { return Get("DreamcastScreen_Mode_Adapter"); }
        }
        public string DreamcastScreen_Mode_ProfileName {
            get { return Get("DreamcastScreen_Mode_ProfileName"); }
        }
        public string DreamcastScreen_Mode_ProfileNumber {
            get { return Get("DreamcastScreen_Mode_ProfileNumber"); }
        }
        public string DreamcastScreen_Mode_ProfilePicture {
            get { return Get("DreamcastScreen_Mode_ProfilePicture"); }
        }
        public string DreamcastScreen_Mode_Clock {
            get { return Get("DreamcastScreen_Mode_Clock"); }
        }
        public string DreamcastScreen_Mode_PlayTime {
            get { return Get("DreamcastScreen_Mode_PlayTime"); }
        }
        public string DreamcastScreen_Mode_Picture {
            get { return Get("DreamcastScreen_Mode_Picture"); }
        }
        public string DreamcastScreen_Hint_Adapter {
            get { return Get("DreamcastScreen_Hint_Adapter"); }
        }
        public string DreamcastScreen_Hint_ProfileName {
            get { return Get("DreamcastScreen_Hint_ProfileName"); }
        }
        public string DreamcastScreen_Hint_ProfileNumber {
            get { return Get("DreamcastScreen_Hint_ProfileNumber"); }
        }
        public string DreamcastScreen_Hint_ProfilePicture {
            get { return Get("DreamcastScreen_Hint_ProfilePicture"); }
        }
        public string DreamcastScreen_Hint_Clock {
            get { return Get("DreamcastScreen_Hint_Clock"); }
        }
        public string DreamcastScreen_Hint_PlayTime {
            get { return Get("DreamcastScreen_Hint_PlayTime"); }
        }
        public string DreamcastScreen_Hint_Picture {
            get { return Get("DreamcastScreen_Hint_Picture"); }
        }
        public string DreamcastScreen_ChoosePicture {
            get { return Get("DreamcastScreen_ChoosePicture"); }
        }
        public string DreamcastScreen_ChooseProfilePicture_Format {
            get { return Get("DreamcastScreen_ChooseProfilePicture_Format"); }
        }
        public string DreamcastScreen_RemoveProfilePicture {
            get { return Get("DreamcastScreen_RemoveProfilePicture"); }
        }
        public string DreamcastScreen_PictureFilter {
            get { return Get("DreamcastScreen_PictureFilter"); }
        }
        public string DreamcastScreen_ImportFailed {
            get { return Get("DreamcastScreen_ImportFailed"); }
        }
        public string BlissBoxPak_FileFilter {
            get { return Get("BlissBoxPak_FileFilter"); }
        }
        public string BlissBoxPak_DefaultFileName_Format {
            get { return Get("BlissBoxPak_DefaultFileName_Format"); }
        }
        public string BlissBoxPak_RestoreTitle {
            get { return Get("BlissBoxPak_RestoreTitle"); }
        }
        public string BlissBoxPak_RestoreMessage_Format {
            get { return Get("BlissBoxPak_RestoreMessage_Format"); }
        }
        public string BlissBoxPak_RestoreAction {
            get { return Get("BlissBoxPak_RestoreAction"); }
        }
        public string BlissBoxJob_Closed {
            get { return Get("BlissBoxJob_Closed"); }
        }
        public string BlissBoxJob_WrongController {
            get { return Get("BlissBoxJob_WrongController"); }
        }
        public string BlissBoxJob_NoPak {
            get { return Get("BlissBoxJob_NoPak"); }
        }
        public string BlissBoxJob_RumblePak {
            get { return Get("BlissBoxJob_RumblePak"); }
        }
        public string BlissBoxJob_BadBlock_Format {
            get { return Get("BlissBoxJob_BadBlock_Format"); }
        }
        public string BlissBoxJob_TooManyErrors_Format {
            get { return Get("BlissBoxJob_TooManyErrors_Format"); }
        }
        public string BlissBoxJob_NoReply {
            get { return Get("BlissBoxJob_NoReply"); }
        }
        public string BlissBoxJob_OldFirmware {
            get { return Get("BlissBoxJob_OldFirmware"); }
        }
        public string BlissBoxJob_PlayerUnchanged {
            get { return Get("BlissBoxJob_PlayerUnchanged"); }
        }
        public string Status_BlissBoxPlayer_Format {
            get { return Get("Status_BlissBoxPlayer_Format"); }
        }
        public string Status_DreamcastScreen_Format {
            get { return Get("Status_DreamcastScreen_Format"); }
        }
        public string Status_PakReading_Format {
            get { return Get("Status_PakReading_Format"); }
        }
        public string Status_PakWriting_Format {
            get { return Get("Status_PakWriting_Format"); }
        }
        public string Status_PakSaved_Format {
            get { return Get("Status_PakSaved_Format"); }
        }
        public string Status_PakRestored_Format {
            get { return Get("Status_PakRestored_Format"); }
        }
        public string Status_PakFileFailed_Format {
            get { return Get("Status_PakFileFailed_Format"); }
        }
        public string Status_PakWrongSize_Format {
            get { return Get("Status_PakWrongSize_Format"); }
        }
        public string Status_UsioTekken {
            get { return Get("Status_UsioTekken"); }
        }
        public string Status_UsioTaiko {
            get { return Get("Status_UsioTaiko"); }
        }
        public string Status_ICadeOn_Format {
            get { return Get("Status_ICadeOn_Format"); }
        }
        public string Status_ICadeOff_Format {
            get { return Get("Status_ICadeOff_Format"); }
        }
        public string Devices_LightGun {
            get { return Get("Devices_LightGun"); }
        }
        public string Devices_GunWindowDefault {
            get { return Get("Devices_GunWindowDefault"); }
        }
        public string Devices_GunWindowCalibrated {
            get { return Get("Devices_GunWindowCalibrated"); }
        }
        public string Devices_GunCalibration {
            get { return Get("Devices_GunCalibration"); }
        }
        public string Devices_GunCalibrate {
            get { return Get("Devices_GunCalibrate"); }
        }
        public string Devices_GunCalibrateTooltip {
            get { return Get("Devices_GunCalibrateTooltip"); }
        }
        public string Devices_WiiAimDefault {
            get { return Get("Devices_WiiAimDefault"); }
        }
        public string Devices_WiiAimCalibrated {
            get { return Get("Devices_WiiAimCalibrated"); }
        }
        public string Devices_WiiCalibrateTooltip {
            get { return Get("Devices_WiiCalibrateTooltip"); }
        }
        public string GunCalibration_Title {
            get { return Get("GunCalibration_Title"); }
        }
        public string GunCalibration_Instruction {
            get { return Get("GunCalibration_Instruction"); }
        }
        public string GunCalibration_Progress {
            get { return Get("GunCalibration_Progress"); }
        }
        public string GunCalibration_OffScreen {
            get { return Get("GunCalibration_OffScreen"); }
        }
        public string GunCalibration_TooClose {
            get { return Get("GunCalibration_TooClose"); }
        }
        public string GunCalibration_Cancel {
            get { return Get("GunCalibration_Cancel"); }
        }
        public string GunCalibration_WiiInstruction {
            get { return Get("GunCalibration_WiiInstruction"); }
        }
        public string GunCalibration_WiiOffScreen {
            get { return Get("GunCalibration_WiiOffScreen"); }
        }
        public string GunCalibration_WiiCancel {
            get { return Get("GunCalibration_WiiCancel"); }
        }
        public string Devices_IdleDisconnectTooltip {
            get { return Get("Devices_IdleDisconnectTooltip"); }
        }
        public string DevObj_ConsumerPower {
            get { return Get("DevObj_ConsumerPower"); }
        }
        public string DevObj_ConsumerMenu {
            get { return Get("DevObj_ConsumerMenu"); }
        }
        public string DevObj_ConsumerOk {
            get { return Get("DevObj_ConsumerOk"); }
        }
        public string DevObj_ConsumerMenuUp {
            get { return Get("DevObj_ConsumerMenuUp"); }
        }
        public string DevObj_ConsumerMenuDown {
            get { return Get("DevObj_ConsumerMenuDown"); }
        }
        public string DevObj_ConsumerMenuLeft {
            get { return Get("DevObj_ConsumerMenuLeft"); }
        }
        public string DevObj_ConsumerMenuRight {
            get { return Get("DevObj_ConsumerMenuRight"); }
        }
        public string DevObj_ConsumerMenuEscape {
            get { return Get("DevObj_ConsumerMenuEscape"); }
        }
        public string DevObj_ConsumerPlay {
            get { return Get("DevObj_ConsumerPlay"); }
        }
        public string DevObj_ConsumerPause {
            get { return Get("DevObj_ConsumerPause"); }
        }
        public string DevObj_ConsumerRecord {
            get { return Get("DevObj_ConsumerRecord"); }
        }
        public string DevObj_ConsumerFastForward {
            get { return Get("DevObj_ConsumerFastForward"); }
        }
        public string DevObj_ConsumerRewind {
            get { return Get("DevObj_ConsumerRewind"); }
        }
        public string DevObj_ConsumerNextTrack {
            get { return Get("DevObj_ConsumerNextTrack"); }
        }
        public string DevObj_ConsumerPreviousTrack {
            get { return Get("DevObj_ConsumerPreviousTrack"); }
        }
        public string DevObj_ConsumerMediaStop {
            get { return Get("DevObj_ConsumerMediaStop"); }
        }
        public string DevObj_ConsumerEject {
            get { return Get("DevObj_ConsumerEject"); }
        }
        public string DevObj_ConsumerPlayPause {
            get { return Get("DevObj_ConsumerPlayPause"); }
        }
        public string DevObj_ConsumerVoiceCommand {
            get { return Get("DevObj_ConsumerVoiceCommand"); }
        }
        public string DevObj_ConsumerDynamic_Format {
            get { return Get("DevObj_ConsumerDynamic_Format"); }
        }
        public string DevObj_ConsumerMute {
            get { return Get("DevObj_ConsumerMute"); }
        }
        public string DevObj_ConsumerVolumeUp {
            get { return Get("DevObj_ConsumerVolumeUp"); }
        }
        public string DevObj_ConsumerVolumeDown {
            get { return Get("DevObj_ConsumerVolumeDown"); }
        }
        public string DevObj_ConsumerQuit {
            get { return Get("DevObj_ConsumerQuit"); }
        }
        public string DevObj_ConsumerChannelUp {
            get { return Get("DevObj_ConsumerChannelUp"); }
        }
        public string DevObj_ConsumerChannelDown {
            get { return Get("DevObj_ConsumerChannelDown"); }
        }
        public string DevObj_ConsumerMediaPlayer {
            get { return Get("DevObj_ConsumerMediaPlayer"); }
        }
        public string DevObj_ConsumerEmail {
            get { return Get("DevObj_ConsumerEmail"); }
        }
        public string DevObj_ConsumerCalculator {
            get { return Get("DevObj_ConsumerCalculator"); }
        }
        public string DevObj_ConsumerFileBrowser {
            get { return Get("DevObj_ConsumerFileBrowser"); }
        }
        public string DevObj_ConsumerBrowserSearch {
            get { return Get("DevObj_ConsumerBrowserSearch"); }
        }
        public string DevObj_ConsumerBrowserHome {
            get { return Get("DevObj_ConsumerBrowserHome"); }
        }
        public string DevObj_ConsumerBrowserBack {
            get { return Get("DevObj_ConsumerBrowserBack"); }
        }
        public string DevObj_ConsumerBrowserForward {
            get { return Get("DevObj_ConsumerBrowserForward"); }
        }
        public string DevObj_ConsumerBrowserStop {
            get { return Get("DevObj_ConsumerBrowserStop"); }
        }
        public string DevObj_ConsumerBrowserRefresh {
            get { return Get("DevObj_ConsumerBrowserRefresh"); }
        }
        public string DevObj_ConsumerBrowserBookmarks {
            get { return Get("DevObj_ConsumerBrowserBookmarks"); }
        }
        public string Devices_AllKeyboardsMerged {
            get { return Get("Devices_AllKeyboardsMerged"); }
        }
        public string Devices_AllMiceMerged {
            get { return Get("Devices_AllMiceMerged"); }
        }
        public string Devices_AllTouchpadsMerged {
            get { return Get("Devices_AllTouchpadsMerged"); }
        }
        public string Devices_Title {
            get { return Get("Devices_Title"); }
        }
        public string Devices_DriverBind_Xbox360Pad {
            get { return Get("Devices_DriverBind_Xbox360Pad"); }
        }
        public string Devices_DriverBind_Xbox360Receiver {
            get { return Get("Devices_DriverBind_Xbox360Receiver"); }
        }
        public string Devices_DriverBind_IntelBaseStation {
            get { return Get("Devices_DriverBind_IntelBaseStation"); }
        }
        public string Devices_DriverBind_Prodikeys {
            get { return Get("Devices_DriverBind_Prodikeys"); }
        }
        public string Devices_DriverBind_TouchSenseMouse {
            get { return Get("Devices_DriverBind_TouchSenseMouse"); }
        }
        public string Devices_DriverRestore {
            get { return Get("Devices_DriverRestore"); }
        }
        public string Devices_TouchpadGiveBack {
            get { return Get("Devices_TouchpadGiveBack"); }
        }
        public string Devices_DriverConfirmTitle {
            get { return Get("Devices_DriverConfirmTitle"); }
        }
        public string Devices_DriverConfirm_Xbox360Pad {
            get { return Get("Devices_DriverConfirm_Xbox360Pad"); }
        }
        public string Devices_DriverConfirm_Xbox360Receiver {
            get { return Get("Devices_DriverConfirm_Xbox360Receiver"); }
        }
        public string Devices_DriverConfirm_IntelBaseStation {
            get { return Get("Devices_DriverConfirm_IntelBaseStation"); }
        }
        public string Devices_DriverConfirm_Prodikeys {
            get { return Get("Devices_DriverConfirm_Prodikeys"); }
        }
        public string Devices_DriverConfirm_TouchSenseMouse {
            get { return Get("Devices_DriverConfirm_TouchSenseMouse"); }
        }
        public string Devices_DriverSwitch {
            get { return Get("Devices_DriverSwitch"); }
        }
        public string Status_DriverSwitching_Format {
            get { return Get("Status_DriverSwitching_Format"); }
        }
        public string Status_DriverBound_Format {
            get { return Get("Status_DriverBound_Format"); }
        }
        public string Status_DriverBindFailed_Format {
            get { return Get("Status_DriverBindFailed_Format"); }
        }
        public string Status_DriverBindOthersPluggedIn {
            get { return Get("Status_DriverBindOthersPluggedIn"); }
        }
        public string Status_DriverRestored_Format {
            get { return Get("Status_DriverRestored_Format"); }
        }
        public string Status_DriverRestoreFailed_Format {
            get { return Get("Status_DriverRestoreFailed_Format"); }
        }
        public string Status_DriverMovedBack_Format {
            get { return Get("Status_DriverMovedBack_Format"); }
        }
        public string Status_DriverAdopted_Format {
            get { return Get("Status_DriverAdopted_Format"); }
        }
        public string Devices_DriverBind_OnlyInPadForge {
            get { return Get("Devices_DriverBind_OnlyInPadForge"); }
        }
        public string Devices_DriverConfirm_Keyboard {
            get { return Get("Devices_DriverConfirm_Keyboard"); }
        }
        public string Devices_DriverConfirm_Mouse {
            get { return Get("Devices_DriverConfirm_Mouse"); }
        }
        public string Devices_TouchpadConfirm {
            get { return Get("Devices_TouchpadConfirm"); }
        }
        public string Devices_DriverTakes_Format {
            get { return Get("Devices_DriverTakes_Format"); }
        }
        public string Devices_DriverTakes_Mouse {
            get { return Get("Devices_DriverTakes_Mouse"); }
        }
        public string Devices_DriverTakes_Keyboard {
            get { return Get("Devices_DriverTakes_Keyboard"); }
        }
        public string Devices_DriverTakes_MediaKeys {
            get { return Get("Devices_DriverTakes_MediaKeys"); }
        }
        public string Devices_DriverTakes_SystemKeys {
            get { return Get("Devices_DriverTakes_SystemKeys"); }
        }
        public string Devices_DriverTakes_GameController {
            get { return Get("Devices_DriverTakes_GameController"); }
        }
        public string Devices_DriverTakes_VendorControls {
            get { return Get("Devices_DriverTakes_VendorControls"); }
        }
        public string Devices_DriverTakes_Other {
            get { return Get("Devices_DriverTakes_Other"); }
        }
        public string Devices_DriverKind_KeyboardOrMouse {
            get { return Get("Devices_DriverKind_KeyboardOrMouse"); }
        }
        public string Devices_DriverKind_MouseOrTouchpad {
            get { return Get("Devices_DriverKind_MouseOrTouchpad"); }
        }
        public string Devices_DriverKeepNote_Format {
            get { return Get("Devices_DriverKeepNote_Format"); }
        }
        public string Devices_DriverKeepNote_Mouse_Format {
            get { return Get("Devices_DriverKeepNote_Mouse_Format"); }
        }
        public string Devices_TouchpadKeepNote_Format {
            get { return Get("Devices_TouchpadKeepNote_Format"); }
        }
        public string Devices_DriverKeepTitle {
            get { return Get("Devices_DriverKeepTitle"); }
        }
        public string Devices_DriverKeepTitle_Mouse {
            get { return Get("Devices_DriverKeepTitle_Mouse"); }
        }
        public string Devices_TouchpadKeepTitle {
            get { return Get("Devices_TouchpadKeepTitle"); }
        }
        public string Devices_DriverKeepMessage_Format {
            get { return Get("Devices_DriverKeepMessage_Format"); }
        }
        public string Devices_DriverKeepMessage_Mouse_Format {
            get { return Get("Devices_DriverKeepMessage_Mouse_Format"); }
        }
        public string Devices_TouchpadKeepMessage_Format {
            get { return Get("Devices_TouchpadKeepMessage_Format"); }
        }
        public string Devices_DriverKeepCountdown_Format {
            get { return Get("Devices_DriverKeepCountdown_Format"); }
        }
        public string Devices_DriverKeep {
            get { return Get("Devices_DriverKeep"); }
        }
        public string Devices_DriverGiveBack {
            get { return Get("Devices_DriverGiveBack"); }
        }
        public string Status_DriverBindOthersPluggedIn_Keyboard {
            get { return Get("Status_DriverBindOthersPluggedIn_Keyboard"); }
        }
        public string Status_DriverKeepExpired_Format {
            get { return Get("Status_DriverKeepExpired_Format"); }
        }
        public string Status_TouchpadSwitching_Format {
            get { return Get("Status_TouchpadSwitching_Format"); }
        }
        public string Status_TouchpadTaken_Format {
            get { return Get("Status_TouchpadTaken_Format"); }
        }
        public string Status_TouchpadTakeFailed_Format {
            get { return Get("Status_TouchpadTakeFailed_Format"); }
        }
        public string Status_TouchpadGivenBack_Format {
            get { return Get("Status_TouchpadGivenBack_Format"); }
        }
        public string Status_TouchpadGiveBackFailed_Format {
            get { return Get("Status_TouchpadGiveBackFailed_Format"); }
        }
        public string Status_TouchpadKeepExpired_Format {
            get { return Get("Status_TouchpadKeepExpired_Format"); }
        }
        public string Status_TouchpadReadFailed_Format {
            get { return Get("Status_TouchpadReadFailed_Format"); }
        }
        public string Status_TouchpadNeedsHidHide {
            get { return Get("Status_TouchpadNeedsHidHide"); }
        }
        public string Status_TouchpadNeedsInputHiding {
            get { return Get("Status_TouchpadNeedsInputHiding"); }
        }
        public string Status_TouchpadNeedsEngine {
            get { return Get("Status_TouchpadNeedsEngine"); }
        }
        public string Devices_Pair {
            get { return Get("Devices_Pair"); }
        }
        public string WiiPair_Title {
            get { return Get("WiiPair_Title"); }
        }
        public string WiiPair_Family {
            get { return Get("WiiPair_Family"); }
        }
        public string WiiPair_FamilyWii {
            get { return Get("WiiPair_FamilyWii"); }
        }
        public string WiiPair_Instructions {
            get { return Get("WiiPair_Instructions"); }
        }
        public string WiiPair_Temporary {
            get { return Get("WiiPair_Temporary"); }
        }
        public string WiiPair_Pair {
            get { return Get("WiiPair_Pair"); }
        }
        public string WiiPair_Searching {
            get { return Get("WiiPair_Searching"); }
        }
        public string WiiPair_Found {
            get { return Get("WiiPair_Found"); }
        }
        public string WiiPair_NothingYet {
            get { return Get("WiiPair_NothingYet"); }
        }
        public string WiiPair_SuccessFormat {
            get { return Get("WiiPair_SuccessFormat"); }
        }
        public string WiiPair_NoBluetooth {
            get { return Get("WiiPair_NoBluetooth"); }
        }
        public string WiiPair_PsmUnavailable {
            get { return Get("WiiPair_PsmUnavailable"); }
        }
        public string WiiPair_Failed {
            get { return Get("WiiPair_Failed"); }
        }
        public string WiiPair_Done {
            get { return Get("WiiPair_Done"); }
        }
        public string WiiPair_FamilyDs3 {
            get { return Get("WiiPair_FamilyDs3"); }
        }
        public string About_OpenVR {
            get { return Get("About_OpenVR"); }
        }
        public string About_OpenVRDesc {
            get { return Get("About_OpenVRDesc"); }
        }
        public string Vr_Status_Running {
            get { return Get("Vr_Status_Running"); }
        }
        public string Vr_Status_DriverConnected {
            get { return Get("Vr_Status_DriverConnected"); }
        }
        public string Vr_Status_ControllersLive {
            get { return Get("Vr_Status_ControllersLive"); }
        }
        public string Vr_DriverNameConflict_Format {
            get { return Get("Vr_DriverNameConflict_Format"); }
        }
        public string MovePair_Family {
            get { return Get("MovePair_Family"); }
        }
        public string SerialPair_Family {
            get { return Get("SerialPair_Family"); }
        }
        public string SerialPair_Instructions {
            get { return Get("SerialPair_Instructions"); }
        }
        public string SerialPair_Port {
            get { return Get("SerialPair_Port"); }
        }
        public string SerialPair_Controller {
            get { return Get("SerialPair_Controller"); }
        }
        public string SerialPair_Added {
            get { return Get("SerialPair_Added"); }
        }
        public string SerialPair_AddedFormat {
            get { return Get("SerialPair_AddedFormat"); }
        }
        public string SerialPair_NoPorts {
            get { return Get("SerialPair_NoPorts"); }
        }
        public string SerialPair_Full {
            get { return Get("SerialPair_Full"); }
        }
        public string DjiPair_Family {
            get { return Get("DjiPair_Family"); }
        }
        public string DjiPair_Instructions {
            get { return Get("DjiPair_Instructions"); }
        }
        public string DjiPair_Address {
            get { return Get("DjiPair_Address"); }
        }
        public string DjiPair_Added {
            get { return Get("DjiPair_Added"); }
        }
        public string DjiPair_AddedFormat {
            get { return Get("DjiPair_AddedFormat"); }
        }
        public string DjiPair_Invalid {
            get { return Get("DjiPair_Invalid"); }
        }
        public string DjiPair_Full {
            get { return Get("DjiPair_Full"); }
        }
        public string MovePair_Instructions {
            get { return Get("MovePair_Instructions"); }
        }
        public string MovePair_NoUsb {
            get { return Get("MovePair_NoUsb"); }
        }
        public string Ds3Pair_Instructions {
            get { return Get("Ds3Pair_Instructions"); }
        }
        public string Ds3Pair_Working {
            get { return Get("Ds3Pair_Working"); }
        }
        public string Ds3Pair_Success {
            get { return Get("Ds3Pair_Success"); }
        }
        public string Ds3Pair_NoUsb {
            get { return Get("Ds3Pair_NoUsb"); }
        }
        public string Ds3Pair_DriverUntrusted {
            get { return Get("Ds3Pair_DriverUntrusted"); }
        }
        public string Ds3Pair_InstallFailed {
            get { return Get("Ds3Pair_InstallFailed"); }
        }
        public string Ds3Pair_NoRadio {
            get { return Get("Ds3Pair_NoRadio"); }
        }
        public string Ds3Pair_Failed {
            get { return Get("Ds3Pair_Failed"); }
        }
        public string Devices_OnlineTotal {
            get { return Get("Devices_OnlineTotal"); }
        }
        public string Devices_Total {
            get { return Get("Devices_Total"); }
        }
        public string Devices_RemoveTooltip {
            get { return Get("Devices_RemoveTooltip"); }
        }
        public string Devices_RemoveConfirmTitle {
            get { return Get("Devices_RemoveConfirmTitle"); }
        }
    }
}
