/*
 * Exposes user-interface texts as read-only string properties. Each getter passes a fixed key to
 * Get and returns the result. Every property uses its own name, written as a string literal, as
 * that key, so a property and its resource key are found under the same spelling. No getter stores
 * its result, so each read does a fresh lookup. A caller that re-reads a property after a
 * PropertyChanged notification gets whatever Get returns at that moment.
 */
namespace PadForge.Resources.Strings;

using System.ComponentModel;
using System.Resources;

public partial class Strings : INotifyPropertyChanged
{
    /// <summary>
    /// Every getter below uses one pattern: an expression body that forwards a string literal to
    /// Get. The compiler never checks the literal against the property name or against any resource
    /// entry. If a property is renamed without its literal, or the reverse, nothing fails at build
    /// time and only the lookup result changes. When adding a text, copy a line like this one and
    /// keep the literal identical to the new property name.
    /// </summary>
    public string GameMods_SendingNoController_Format => Get("GameMods_SendingNoController_Format");
    public string GameMods_SendingPastControllers_Format => Get("GameMods_SendingPastControllers_Format");
    public string GameMods_PortInUse_Format => Get("GameMods_PortInUse_Format");
    /// <summary>
    /// GameMods_UnknownSender has no _Format suffix, unlike the three keys above it. Callers should
    /// treat its value as finished text rather than as a pattern to fill in, as far as the naming
    /// holds.
    /// </summary>
    public string GameMods_UnknownSender => Get("GameMods_UnknownSender");
    /// <summary>
    /// Dashboard_HeadTrackingFooter stands alone here and is not next to other Dashboard_ keys.
    /// Keys with the same prefix are spread across the file, so search for a key's literal rather
    /// than relying on where it sits.
    /// </summary>
    public string Dashboard_HeadTrackingFooter => Get("Dashboard_HeadTrackingFooter");
    /// <summary>
    /// The Settings_GKeys block holds a title and tooltip, then one property for each status value.
    /// A caller that picks a status text from a state chooses among these getters. Each choice
    /// costs one Get call at the moment it is read.
    /// </summary>
    public string Settings_GKeys => Get("Settings_GKeys");
    public string Settings_GKeysTooltip => Get("Settings_GKeysTooltip");
    public string Settings_GKeysStatus_NoSdk => Get("Settings_GKeysStatus_NoSdk");
    public string Settings_GKeysStatus_PathStale => Get("Settings_GKeysStatus_PathStale");
    public string Settings_GKeysStatus_LoadFailed => Get("Settings_GKeysStatus_LoadFailed");
    public string Settings_GKeysStatus_WrongLibrary => Get("Settings_GKeysStatus_WrongLibrary");
    public string Settings_GKeysStatus_InitRefused => Get("Settings_GKeysStatus_InitRefused");
    public string Settings_GKeysStatus_NoKeysYet => Get("Settings_GKeysStatus_NoKeysYet");
    /// <summary>
    /// Running_Format is the only G-keys status with the _Format suffix. The other statuses in this
    /// block are plain texts.
    /// </summary>
    public string Settings_GKeysStatus_Running_Format => Get("Settings_GKeysStatus_Running_Format");
    /// <summary>
    /// Analog keyboard and BlissBox texts follow the same layout as the G-keys block: a heading, a
    /// tooltip, then status entries. Each is still an independent getter, and reading one does not
    /// load the others.
    /// </summary>
    public string Settings_AnalogKeyboards => Get("Settings_AnalogKeyboards");
    public string Settings_AnalogKeyboardsTooltip => Get("Settings_AnalogKeyboardsTooltip");
    public string Settings_AnalogKeyboardsStatus_None => Get("Settings_AnalogKeyboardsStatus_None");
    /// <summary>
    /// AnalogKeyboard_Synapse_Format uses a feature prefix without Settings_, so it does not sort
    /// with the Settings_AnalogKeyboards keys above it.
    /// </summary>
    public string AnalogKeyboard_Synapse_Format => Get("AnalogKeyboard_Synapse_Format");
    public string Settings_BlissBox => Get("Settings_BlissBox");
    public string Settings_BlissBoxTooltip => Get("Settings_BlissBoxTooltip");
    public string Settings_BlissBoxStatus_None => Get("Settings_BlissBoxStatus_None");
    public string BlissBox_NoController => Get("BlissBox_NoController");
    public string BlissBox_TypeNumber_Format => Get("BlissBox_TypeNumber_Format");
    /// <summary>
    /// The Dashboard_Web block pairs plain texts such as titles and hints with a few labels.
    /// Because each getter re-runs Get on every read, two reads of Dashboard_WebAccessCode can
    /// differ if Get's result changes between them.
    /// </summary>
    public string Dashboard_WebController => Get("Dashboard_WebController");
    public string Dashboard_WebDescription => Get("Dashboard_WebDescription");
    public string Dashboard_EnableWeb => Get("Dashboard_EnableWeb");
    public string Dashboard_WebFooter => Get("Dashboard_WebFooter");
    public string Dashboard_WebScanToOpen => Get("Dashboard_WebScanToOpen");
    public string Dashboard_WebPlainTitle => Get("Dashboard_WebPlainTitle");
    public string Dashboard_WebPlainDescription => Get("Dashboard_WebPlainDescription");
    public string Dashboard_WebPlainEnable => Get("Dashboard_WebPlainEnable");
    public string Dashboard_WebPlainPort => Get("Dashboard_WebPlainPort");
    public string Dashboard_WebPlainLocalOnly => Get("Dashboard_WebPlainLocalOnly");
    public string Dashboard_WebPlainLocalOnlyHint => Get("Dashboard_WebPlainLocalOnlyHint");
    public string Dashboard_WebAccessCode => Get("Dashboard_WebAccessCode");
    public string Dashboard_WebAccessCodeHint => Get("Dashboard_WebAccessCodeHint");
    public string Dashboard_WebNewAccessCode => Get("Dashboard_WebNewAccessCode");
    public string Dashboard_WebPlainLocalAddress => Get("Dashboard_WebPlainLocalAddress");
    /// <summary>
    /// A single key sits between the web and battery groups. Its position carries no meaning,
    /// because each property is looked up only by its literal.
    /// </summary>
    public string Devices_IdentifyTooltip => Get("Devices_IdentifyTooltip");
    /// <summary>
    /// Battery_ texts and Settings_BatteryNotify texts are declared in two adjacent runs.
    /// Battery_FullTitle and Battery_FullText_Format come after the settings entries instead of
    /// next to the Battery_Low pair.
    /// </summary>
    public string Battery_LowTitle => Get("Battery_LowTitle");
    public string Battery_LowText_Format => Get("Battery_LowText_Format");
    public string Settings_BatteryNotify => Get("Settings_BatteryNotify");
    public string Settings_BatteryNotifyDesc => Get("Settings_BatteryNotifyDesc");
    public string Settings_BatteryNotifyEnable => Get("Settings_BatteryNotifyEnable");
    public string Settings_BatteryNotifyThreshold => Get("Settings_BatteryNotifyThreshold");
    public string Settings_BatteryNotifyVibrate => Get("Settings_BatteryNotifyVibrate");
    public string Settings_BatteryNotifyTest => Get("Settings_BatteryNotifyTest");
    public string Settings_BatteryNotifyRepeat => Get("Settings_BatteryNotifyRepeat");
    public string Settings_BatteryNotifyFull => Get("Settings_BatteryNotifyFull");
    public string Battery_FullTitle => Get("Battery_FullTitle");
    public string Battery_FullText_Format => Get("Battery_FullText_Format");
    /// <summary>
    /// Settings_AssignOffer and Pad_AssignOffer are two prefixes for related texts. Entries with a
    /// _Tooltip suffix sit directly after the label they belong to. That makes the pairing visible
    /// in this file only; Get is not aware of it.
    /// </summary>
    public string Settings_AssignOffer => Get("Settings_AssignOffer");
    public string Settings_AssignOfferDesc => Get("Settings_AssignOfferDesc");
    public string Settings_AssignOfferNew => Get("Settings_AssignOfferNew");
    public string Settings_AssignOfferNew_Tooltip => Get("Settings_AssignOfferNew_Tooltip");
    public string Settings_AssignOfferEmpty => Get("Settings_AssignOfferEmpty");
    public string Settings_AssignOfferEmpty_Tooltip => Get("Settings_AssignOfferEmpty_Tooltip");
    public string Pad_AssignOffer_Format => Get("Pad_AssignOffer_Format");
    public string Pad_AssignOffer_Assign => Get("Pad_AssignOffer_Assign");
    public string Pad_AssignOffer_Dismiss => Get("Pad_AssignOffer_Dismiss");
    /// <summary>
    /// The RemoteLink block is the largest group. Its Dashboard_RemoteLink entries come first,
    /// followed by many RemoteLink_ keys that run, with interruptions, through to the Status and
    /// Nat entries further down.
    /// </summary>
    public string Dashboard_RemoteLink => Get("Dashboard_RemoteLink");
    public string Dashboard_RemoteLinkDescription => Get("Dashboard_RemoteLinkDescription");
    public string Dashboard_EnableRemoteLink => Get("Dashboard_EnableRemoteLink");
    public string Dashboard_RemoteLinkFooter => Get("Dashboard_RemoteLinkFooter");
    public string Dashboard_RemoteLinkConnect => Get("Dashboard_RemoteLinkConnect");
    public string Dashboard_RemoteLinkConnectButton => Get("Dashboard_RemoteLinkConnectButton");
    public string Dashboard_RemoteLinkMyCode => Get("Dashboard_RemoteLinkMyCode");
    public string Dashboard_RemoteLinkMyCode_Hint => Get("Dashboard_RemoteLinkMyCode_Hint");
    public string Dashboard_RemoteLinkPairButton => Get("Dashboard_RemoteLinkPairButton");
    public string RemoteLink_Connect => Get("RemoteLink_Connect");
    public string RemoteLink_Connected => Get("RemoteLink_Connected");
    public string RemoteLink_PairTitle => Get("RemoteLink_PairTitle");
    public string RemoteLink_PairPrompt => Get("RemoteLink_PairPrompt");
    public string RemoteLink_Pair => Get("RemoteLink_Pair");
    public string RemoteLink_Reject => Get("RemoteLink_Reject");
    public string RemoteLink_GamepadOnly => Get("RemoteLink_GamepadOnly");
    public string RemoteLink_Identity => Get("RemoteLink_Identity");
    public string RemoteLink_ConsentWarning => Get("RemoteLink_ConsentWarning");
    public string RemoteLink_PairedPeers => Get("RemoteLink_PairedPeers");
    public string RemoteLink_PairedPeersDescription => Get("RemoteLink_PairedPeersDescription");
    public string RemoteLink_Revoke => Get("RemoteLink_Revoke");
    public string RemoteLink_RevokeAll => Get("RemoteLink_RevokeAll");
    public string RemoteLink_IdentityTitle => Get("RemoteLink_IdentityTitle");
    public string RemoteLink_IdentityDescription => Get("RemoteLink_IdentityDescription");
    public string RemoteLink_PeerNamePlaceholder => Get("RemoteLink_PeerNamePlaceholder");
    public string RemoteLink_NearbyTitle => Get("RemoteLink_NearbyTitle");
    /// <summary>
    /// Common_Reset is declared in the middle of the RemoteLink keys. A prefix describes the key's
    /// name, not its position in this file.
    /// </summary>
    public string Common_Reset => Get("Common_Reset");
    public string RemoteLink_PasswordTitle => Get("RemoteLink_PasswordTitle");
    public string RemoteLink_PasswordConfirm => Get("RemoteLink_PasswordConfirm");
    /// <summary>
    /// Touchpad overlay and screen overlay keys are interleaved with KeyboardScreen_ and Macro_
    /// keys from here on. Dashboard_TouchpadOverlayWindowTitle is separated from the other
    /// Dashboard_TouchpadOverlay entries further down.
    /// </summary>
    public string Dashboard_TouchpadOverlayWindowTitle => Get("Dashboard_TouchpadOverlayWindowTitle");
    public string Dashboard_ScreenOverlay_Number_Format => Get("Dashboard_ScreenOverlay_Number_Format");
    public string Dashboard_ScreenOverlayAdd => Get("Dashboard_ScreenOverlayAdd");
    public string KeyboardScreen_LightbarSlot_Lowest => Get("KeyboardScreen_LightbarSlot_Lowest");
    public string KeyboardScreen_Zoom_Label => Get("KeyboardScreen_Zoom_Label");
    public string ScreenOverlay_Blank_NoPicture => Get("ScreenOverlay_Blank_NoPicture");
    public string ScreenOverlay_Blank_NoLightbar => Get("ScreenOverlay_Blank_NoLightbar");
    /// <summary>
    /// Macro_ and MacroAction_ keys sit with the overlay texts. MacroAction_ToggleScreenOverlay
    /// exists both with and without a _Format suffix, at two different lines, and each has its own
    /// distinct literal.
    /// </summary>
    public string Macro_KeyboardScreen_Overlay => Get("Macro_KeyboardScreen_Overlay");
    public string Macro_KeyboardScreen_EveryOverlay => Get("Macro_KeyboardScreen_EveryOverlay");
    public string MacroAction_ToggleScreenOverlay_Format => Get("MacroAction_ToggleScreenOverlay_Format");
    public string MacroAction_ShowKeyboardScreen_Hold_Format => Get("MacroAction_ShowKeyboardScreen_Hold_Format");
    public string Dashboard_ScreenOverlay => Get("Dashboard_ScreenOverlay");
    public string Dashboard_ScreenOverlayDescription => Get("Dashboard_ScreenOverlayDescription");
    public string Dashboard_EnableScreenOverlay => Get("Dashboard_EnableScreenOverlay");
    public string Dashboard_ScreenOverlayChoose => Get("Dashboard_ScreenOverlayChoose");
    public string Dashboard_ScreenOverlayWindowTitle => Get("Dashboard_ScreenOverlayWindowTitle");
    public string ScreenOverlay_Empty => Get("ScreenOverlay_Empty");
    public string Macro_ToggleScreenOverlay => Get("Macro_ToggleScreenOverlay");
    public string MacroAction_ToggleScreenOverlay => Get("MacroAction_ToggleScreenOverlay");
    /// <summary>
    /// The KeyboardScreen_Hint_ keys share the suffix _Overlay, one for each kind of hint. Each is
    /// a separate getter, so adding a hint kind requires its own property and resource entry.
    /// </summary>
    public string KeyboardScreens_Kind_Overlay => Get("KeyboardScreens_Kind_Overlay");
    public string KeyboardScreen_Hint_Off_Overlay => Get("KeyboardScreen_Hint_Off_Overlay");
    public string KeyboardScreen_Hint_ProfileName_Overlay => Get("KeyboardScreen_Hint_ProfileName_Overlay");
    public string KeyboardScreen_Hint_ProfileNumber_Overlay => Get("KeyboardScreen_Hint_ProfileNumber_Overlay");
    public string KeyboardScreen_Hint_ProfilePicture_Overlay => Get("KeyboardScreen_Hint_ProfilePicture_Overlay");
    public string KeyboardScreen_Hint_Clock_Overlay => Get("KeyboardScreen_Hint_Clock_Overlay");
    public string KeyboardScreen_Hint_PlayTime_Overlay => Get("KeyboardScreen_Hint_PlayTime_Overlay");
    public string KeyboardScreen_Hint_Picture_Overlay => Get("KeyboardScreen_Hint_Picture_Overlay");
    public string KeyboardScreen_Hint_Stopwatch_Overlay => Get("KeyboardScreen_Hint_Stopwatch_Overlay");
    public string KeyboardScreen_Hint_Lightbar_Overlay => Get("KeyboardScreen_Hint_Lightbar_Overlay");
    /// <summary>
    /// The RemoteLink identity and password keys resume here. Validation texts come first, then the
    /// identity mode labels and their hints.
    /// </summary>
    public string RemoteLink_PasswordEmpty => Get("RemoteLink_PasswordEmpty");
    public string RemoteLink_PasswordMismatch => Get("RemoteLink_PasswordMismatch");
    public string RemoteLink_IdentityModeSecure => Get("RemoteLink_IdentityModeSecure");
    public string RemoteLink_IdentityModePortablePassword => Get("RemoteLink_IdentityModePortablePassword");
    public string RemoteLink_IdentityModePortableOpen => Get("RemoteLink_IdentityModePortableOpen");
    public string RemoteLink_IdentityHintPortablePassword => Get("RemoteLink_IdentityHintPortablePassword");
    public string RemoteLink_IdentityHintPortableOpen => Get("RemoteLink_IdentityHintPortableOpen");
    public string RemoteLink_IdentityHintSecure => Get("RemoteLink_IdentityHintSecure");
    /// <summary>
    /// Peer-related texts include a default name, online and offline labels, and suffixes. Each
    /// property returns only the result of Get.
    /// </summary>
    public string RemoteLink_DefaultPeerName => Get("RemoteLink_DefaultPeerName");
    public string RemoteLink_Online => Get("RemoteLink_Online");
    public string RemoteLink_Offline => Get("RemoteLink_Offline");
    public string RemoteLink_GamepadOnlySuffix => Get("RemoteLink_GamepadOnlySuffix");
    public string RemoteLink_PeerConnectedSuffix => Get("RemoteLink_PeerConnectedSuffix");
    public string RemoteLink_PeerPairedSuffix => Get("RemoteLink_PeerPairedSuffix");
    /// <summary>
    /// The RemoteLink_Status keys form the connection status vocabulary. Each status has exactly
    /// one getter.
    /// </summary>
    public string RemoteLink_StatusUnlockBeforeChange => Get("RemoteLink_StatusUnlockBeforeChange");
    public string RemoteLink_PasswordSetPrompt => Get("RemoteLink_PasswordSetPrompt");
    public string RemoteLink_StatusIdentityUpdated => Get("RemoteLink_StatusIdentityUpdated");
    public string RemoteLink_PasswordUnlockPrompt => Get("RemoteLink_PasswordUnlockPrompt");
    public string RemoteLink_StatusWrongMachine => Get("RemoteLink_StatusWrongMachine");
    public string RemoteLink_StatusWrongPassword => Get("RemoteLink_StatusWrongPassword");
    public string RemoteLink_StatusIdentityUnavailable => Get("RemoteLink_StatusIdentityUnavailable");
    public string RemoteLink_StatusConnecting => Get("RemoteLink_StatusConnecting");
    public string RemoteLink_StatusListening => Get("RemoteLink_StatusListening");
    public string RemoteLink_StatusStartFailed => Get("RemoteLink_StatusStartFailed");
    public string RemoteLink_StatusPeerTimedOut => Get("RemoteLink_StatusPeerTimedOut");
    public string RemoteLink_StatusConnectFailed => Get("RemoteLink_StatusConnectFailed");
    public string RemoteLink_StatusConnectingCode => Get("RemoteLink_StatusConnectingCode");
    public string RemoteLink_StatusPunchFailed => Get("RemoteLink_StatusPunchFailed");
    /// <summary>
    /// The two RemoteLink_Nat keys come between the status entries without the Status infix. Any
    /// code that looks them up by a naming pattern would need to allow for that.
    /// </summary>
    public string RemoteLink_NatSymmetric => Get("RemoteLink_NatSymmetric");
    public string RemoteLink_NatNoPublic => Get("RemoteLink_NatNoPublic");
    public string RemoteLink_StatusLinkRejected => Get("RemoteLink_StatusLinkRejected");
    public string RemoteLink_StatusPeerConnected => Get("RemoteLink_StatusPeerConnected");
    /// <summary>
    /// RemoteLink_AutoReconnect closes the RemoteLink keys in this file. The touchpad overlay texts
    /// that follow complete the group opened with the window title near the top.
    /// </summary>
    public string RemoteLink_AutoReconnect => Get("RemoteLink_AutoReconnect");
    public string Dashboard_TouchpadOverlay => Get("Dashboard_TouchpadOverlay");
    public string Dashboard_TouchpadOverlayDescription => Get("Dashboard_TouchpadOverlayDescription");
    public string Dashboard_EnableTouchpadOverlay => Get("Dashboard_EnableTouchpadOverlay");
    public string Dashboard_TouchpadOverlayOpacity => Get("Dashboard_TouchpadOverlayOpacity");
    public string Dashboard_TouchpadOverlayResetPosition => Get("Dashboard_TouchpadOverlayResetPosition");
    /// <summary>
    /// Common_Stopping and Status_StoppingEngine are two separate keys. Each getter calls Get with
    /// its own literal, so the two can be translated independently even where their meaning is
    /// close.
    /// </summary>
    public string Common_Stopping => Get("Common_Stopping");
    public string Status_StoppingEngine => Get("Status_StoppingEngine");
    public string Settings_HmInactivityTimeout => Get("Settings_HmInactivityTimeout");
    public string Settings_HmInactivityTimeoutTooltip => Get("Settings_HmInactivityTimeoutTooltip");
    /// <summary>
    /// Settings_SecondsZeroNever is a standalone key between the inactivity timeout entries and
    /// Dashboard_NoDevice, which is another lone key.
    /// </summary>
    public string Settings_SecondsZeroNever => Get("Settings_SecondsZeroNever");
    public string Dashboard_NoDevice => Get("Dashboard_NoDevice");
    /// <summary>
    /// From Settings_Title onward, the general Settings keys follow in blocks: appearance, theme
    /// choices, input engine, device hiding, then window behaviour. Tooltip and "Tip" entries use
    /// both suffix spellings, and each must be referenced with exactly the spelling used here.
    /// </summary>
    public string Settings_Title => Get("Settings_Title");
    public string Settings_Appearance => Get("Settings_Appearance");
    public string Settings_AppearanceDesc => Get("Settings_AppearanceDesc");
    public string Settings_Theme => Get("Settings_Theme");
    public string Settings_ThemeSystem => Get("Settings_ThemeSystem");
    public string Settings_ThemeLight => Get("Settings_ThemeLight");
    public string Settings_ThemeDark => Get("Settings_ThemeDark");
    public string Settings_InputEngine => Get("Settings_InputEngine");
    public string Settings_InputEngineDesc => Get("Settings_InputEngineDesc");
    public string Settings_AutoStart => Get("Settings_AutoStart");
    public string Settings_BackgroundPolling => Get("Settings_BackgroundPolling");
    public string Settings_PollingInterval => Get("Settings_PollingInterval");
    public string Settings_PollingIntervalTooltip => Get("Settings_PollingIntervalTooltip");
    public string Settings_HideDevices => Get("Settings_HideDevices");
    public string Settings_HideDevicesTooltip => Get("Settings_HideDevicesTooltip");
    public string Settings_KeepCloaksBetweenLaunches => Get("Settings_KeepCloaksBetweenLaunches");
    public string Settings_KeepCloaksBetweenLaunchesTooltip => Get("Settings_KeepCloaksBetweenLaunchesTooltip");
    public string Settings_Window => Get("Settings_Window");
    public string Settings_WindowDesc => Get("Settings_WindowDesc");
    /// <summary>
    /// The window group declares the two tray labels first and their Tip entries afterwards, in a
    /// different order. The labels for the StartMinimized and StartAtLogin tips are declared much
    /// later, after the Update_ keys.
    /// </summary>
    public string Settings_MinimizeToTray => Get("Settings_MinimizeToTray");
    public string Settings_CloseToTray => Get("Settings_CloseToTray");
    public string Settings_CloseToTrayTip => Get("Settings_CloseToTrayTip");
    public string Settings_MinimizeToTrayTip => Get("Settings_MinimizeToTrayTip");
    public string Settings_StartMinimizedTip => Get("Settings_StartMinimizedTip");
    public string Settings_StartAtLoginTip => Get("Settings_StartAtLoginTip");
    public string Settings_AlwaysShowTrayIcon => Get("Settings_AlwaysShowTrayIcon");
    public string Settings_AlwaysShowTrayIconTip => Get("Settings_AlwaysShowTrayIconTip");
    /// <summary>
    /// Update settings come first, then the Update_ status texts. Update_ keys with a _Format
    /// suffix are mixed with plain ones such as Update_RateLimited and Update_VerifyFailed, so a
    /// caller has to know which kind it reads.
    /// </summary>
    public string Settings_Updates => Get("Settings_Updates");
    public string Settings_UpdatesDesc => Get("Settings_UpdatesDesc");
    public string Settings_CheckForUpdates => Get("Settings_CheckForUpdates");
    public string Settings_CheckForUpdatesTip => Get("Settings_CheckForUpdatesTip");
    public string Settings_InstallUpdatesAutomatically => Get("Settings_InstallUpdatesAutomatically");
    public string Settings_InstallUpdatesAutomaticallyTip => Get("Settings_InstallUpdatesAutomaticallyTip");
    public string Settings_IncludePreReleases => Get("Settings_IncludePreReleases");
    public string Settings_IncludePreReleasesTip => Get("Settings_IncludePreReleasesTip");
    public string Settings_CheckNow => Get("Settings_CheckNow");
    public string Settings_InstallAndRestart => Get("Settings_InstallAndRestart");
    public string Settings_ReleaseNotes => Get("Settings_ReleaseNotes");
    /// <summary>
    /// Each update status is its own getter, from checking through downloading, failure, helper
    /// problems and restore. This is the widest run of _Format keys in the file.
    /// </summary>
    public string Update_Checking => Get("Update_Checking");
    public string Update_UpToDate_Format => Get("Update_UpToDate_Format");
    public string Update_Available_Format => Get("Update_Available_Format");
    public string Update_PreReleaseAvailable_Format => Get("Update_PreReleaseAvailable_Format");
    public string Update_AvailableStatusBar_Format => Get("Update_AvailableStatusBar_Format");
    public string Update_Downloading_Format => Get("Update_Downloading_Format");
    public string Update_ReadyNextStart_Format => Get("Update_ReadyNextStart_Format");
    public string Update_CheckFailed_Format => Get("Update_CheckFailed_Format");
    public string Update_RateLimited => Get("Update_RateLimited");
    public string Update_NoBuildForThisPc => Get("Update_NoBuildForThisPc");
    public string Update_VerifyFailed => Get("Update_VerifyFailed");
    public string Update_InstallFailed_Format => Get("Update_InstallFailed_Format");
    public string Update_RestartFailed_Format => Get("Update_RestartFailed_Format");
    public string Update_RestartFailedBackup_Format => Get("Update_RestartFailedBackup_Format");
    public string Update_RestoreFailed_Format => Get("Update_RestoreFailed_Format");
    public string Update_HelperExited_Format => Get("Update_HelperExited_Format");
    /// <summary>
    /// The three Update_Helper keys without a suffix sit next to Update_HelperExited_Format. This
    /// is another place where one topic mixes plain and format texts.
    /// </summary>
    public string Update_HelperNoAnswer => Get("Update_HelperNoAnswer");
    public string Update_HelperNotStopped => Get("Update_HelperNotStopped");
    public string Update_HelperWrongBuild => Get("Update_HelperWrongBuild");
    public string Update_DownloadStalled => Get("Update_DownloadStalled");
    public string Update_WaitingForClose_Format => Get("Update_WaitingForClose_Format");
    public string Update_PendingFailed_Format => Get("Update_PendingFailed_Format");
    public string Update_Updated_Format => Get("Update_Updated_Format");
    /// <summary>
    /// These two labels pair with Settings_StartMinimizedTip and Settings_StartAtLoginTip, which
    /// are declared earlier. The pairing exists only in the names, because each getter is
    /// independent.
    /// </summary>
    public string Settings_StartMinimized => Get("Settings_StartMinimized");
    public string Settings_StartAtLogin => Get("Settings_StartAtLogin");
    /// <summary>
    /// The HidHide settings keys include Settings_AddDots, whose name does not carry the HidHide
    /// prefix. It is grouped here by position only.
    /// </summary>
    public string Settings_HidHide => Get("Settings_HidHide");
    public string Settings_HidHideDesc => Get("Settings_HidHideDesc");
    public string Settings_WhitelistedApps => Get("Settings_WhitelistedApps");
    public string Settings_WhitelistDesc => Get("Settings_WhitelistDesc");
    public string Settings_AddDots => Get("Settings_AddDots");
    /// <summary>
    /// The HIDMaestro block has two settings keys and an uninstall dialog set under the
    /// HIDMaestroUninstall_ prefix. The dialog set covers title, message, an option with its
    /// description, progress, and outcome texts, several of them _Format.
    /// </summary>
    public string Settings_HIDMaestro => Get("Settings_HIDMaestro");
    public string Settings_HIDMaestroDesc => Get("Settings_HIDMaestroDesc");
    public string HIDMaestroUninstall_Title => Get("HIDMaestroUninstall_Title");
    public string HIDMaestroUninstall_Message => Get("HIDMaestroUninstall_Message");
    public string HIDMaestroUninstall_IncludeUsbip => Get("HIDMaestroUninstall_IncludeUsbip");
    public string HIDMaestroUninstall_IncludeUsbipDesc => Get("HIDMaestroUninstall_IncludeUsbipDesc");
    public string HIDMaestroUninstall_Reading => Get("HIDMaestroUninstall_Reading");
    public string HIDMaestroUninstall_Nothing => Get("HIDMaestroUninstall_Nothing");
    public string HIDMaestroUninstall_Blocked => Get("HIDMaestroUninstall_Blocked");
    public string HIDMaestroUninstall_Process_Format => Get("HIDMaestroUninstall_Process_Format");
    public string HIDMaestroUninstall_Stays_Format => Get("HIDMaestroUninstall_Stays_Format");
    public string HIDMaestroUninstall_CannotRead_Format => Get("HIDMaestroUninstall_CannotRead_Format");
    public string HIDMaestroUninstall_NotRemoved_Format => Get("HIDMaestroUninstall_NotRemoved_Format");
    /// <summary>
    /// BthPS3 mirrors the HIDMaestro layout: settings keys, then an uninstall dialog set. The
    /// BthPS3Uninstall_Kind keys label categories, one getter for each kind.
    /// </summary>
    public string Settings_BthPS3 => Get("Settings_BthPS3");
    public string Settings_BthPS3Desc => Get("Settings_BthPS3Desc");
    public string BthPS3Uninstall_Title => Get("BthPS3Uninstall_Title");
    public string BthPS3Uninstall_Message => Get("BthPS3Uninstall_Message");
    public string BthPS3Uninstall_Reading => Get("BthPS3Uninstall_Reading");
    public string BthPS3Uninstall_Nothing => Get("BthPS3Uninstall_Nothing");
    public string BthPS3Uninstall_DsHidMini => Get("BthPS3Uninstall_DsHidMini");
    public string BthPS3Uninstall_Connected => Get("BthPS3Uninstall_Connected");
    public string BthPS3Uninstall_NotChecked => Get("BthPS3Uninstall_NotChecked");
    public string BthPS3Uninstall_KindSetup => Get("BthPS3Uninstall_KindSetup");
    public string BthPS3Uninstall_KindFilter => Get("BthPS3Uninstall_KindFilter");
    public string BthPS3Uninstall_KindService => Get("BthPS3Uninstall_KindService");
    public string BthPS3Uninstall_KindFile => Get("BthPS3Uninstall_KindFile");
    public string BthPS3Uninstall_KindPackage => Get("BthPS3Uninstall_KindPackage");
    public string BthPS3Uninstall_KindWinUsb => Get("BthPS3Uninstall_KindWinUsb");
    public string BthPS3Uninstall_KindCertificate => Get("BthPS3Uninstall_KindCertificate");
    /// <summary>
    /// The remaining keys are small unrelated groups: calibration, dialog titles, Kbm device labels
    /// and Strike7 texts. Each group is still just a literal passed to Get.
    /// </summary>
    public string Calibration_Recentering => Get("Calibration_Recentering");
    public string Calibration_Success => Get("Calibration_Success");
    public string Dashboard_ChooseScreen_DialogTitle => Get("Dashboard_ChooseScreen_DialogTitle");
    public string Keyboard_DialogTitle => Get("Keyboard_DialogTitle");
    /// <summary>
    /// The three Pad_Kbm_Device_ keys are separate labels. A caller that shows one of them picks
    /// the getter, and this class has no choosing logic.
    /// </summary>
    public string Pad_Kbm_Device_SameAsKeyboard => Get("Pad_Kbm_Device_SameAsKeyboard");
    public string Pad_Kbm_Device_SameAsMouse => Get("Pad_Kbm_Device_SameAsMouse");
    public string Pad_Kbm_Device_WindowsInput => Get("Pad_Kbm_Device_WindowsInput");
    /// <summary>
    /// Status_Strike7Folder_NoDll_Format is the only Strike7 key with a _Format suffix. The other
    /// two Strike7 keys are plain texts.
    /// </summary>
    public string Status_InstallingStrike7Runtime => Get("Status_InstallingStrike7Runtime");
    public string Status_Strike7Folder_NoDll_Format => Get("Status_Strike7Folder_NoDll_Format");
    /// <summary>
    /// Strike7Library_GitHub is the last key in this file. New properties can be added anywhere in
    /// the class body, because lookup depends only on the literal each getter passes to Get.
    /// </summary>
    public string Strike7Library_GitHub => Get("Strike7Library_GitHub");
}
