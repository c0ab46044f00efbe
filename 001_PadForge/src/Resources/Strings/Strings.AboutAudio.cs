#pragma warning disable MA0048

using System.ComponentModel;

namespace PadForge.Resources.Strings;

/// <summary>
/// Strongly-typed wrapper making every string a first-class member.
/// </summary>
public partial class Strings : INotifyPropertyChanged
{
    /// <summary>Setting · built‑in Bluetooth adapter the Bth PS3 controller(s) pair through.</summary>
    public string BthPS3Uninstall_KindRadio => Get("BthPS3Uninstall_KindRadio");
    /// <summary>Status line · the publisher certificate is kept during uninstall.</summary>
    public string BthPS3Uninstall_CertificateKept => Get("BthPS3Uninstall_CertificateKept");
    /// <summary>Status line · Bluetooth adapter still present.</summary>
    public string BthPS3Uninstall_StillThere => Get("BthPS3Uninstall_StillThere");
    /// <summary>Status line · Bluetooth adapter reported off.</summary>
    public string BthPS3Uninstall_RadioOff => Get("BthPS3Uninstall_RadioOff");
    /// <summary>Section heading·Settings page · MIDI Services</summary>
    public string Settings_MidiServices => Get("Settings_MidiServices");
    /// <summary>Description under the MIDI Services settings.</summary>
    public string Settings_MidiDesc => Get("Settings_MidiDesc");
    /// <summary>Status value in the MIDI Services card.</summary>
    public string Settings_MidiStatusInBox => Get("Settings_MidiStatusInBox");
    /// <summary>Status value in the MIDI Services card.</summary>
    public string Settings_MidiStatusRuntime => Get("Settings_MidiStatusRuntime");
    /// <summary>Status value in the MIDI Services card.</summary>
    public string Settings_MidiStatusUnavailable => Get("Settings_MidiStatusUnavailable");
    /// <summary>Detail line in the MIDI Services card.</summary>
    public string Settings_MidiOlderRuntime_Format => Get("Settings_MidiOlderRuntime_Format");
    /// <summary>Status value in the MIDI Services card (transient).</summary>
    public string Settings_MidiStatusNotRunning => Get("Settings_MidiStatusNotRunning");
    /// <summary>Detail line in the MIDI Services card (transient).</summary>
    public string Settings_MidiNotRunning => Get("Settings_MidiNotRunning");
    /// <summary>Detail line in the MIDI Services card.</summary>
    public string Settings_MidiNotRunningDriver => Get("Settings_MidiNotRunningDriver");
    /// <summary>Status badge in MIDI card · the uninstaller is running.</summary>
    public string Settings_MidiUninstallRunning => Get("Settings_MidiUninstallRunning");
    /// <summary>Status badge in MIDI card · Waiting to launch the installer.</summary>
    public string Settings_MidiInstallAfterUninstaller => Get("Settings_MidiInstallAfterUninstaller");
    /// <summary>Detail under the MIDI Services card when its InBox install failed. {0}=a log file name.</summary>
    public string Settings_MidiInBoxFailed_Format => Get("Settings_MidiInBoxFailed_Format");
    /// <summary>Status badge in MIDI card · standalone Legacy MIDI driver detected.</summary>
    public string Settings_MidiStatusLegacy => Get("Settings_MidiStatusLegacy");
    /// <summary>Detail line under MIDI services card when legacy is active.</summary>
    public string Settings_MidiLegacy => Get("Settings_MidiLegacy");
    /// <summary>Tooltip on the Install bundle button in the MIDI Services card.</summary>
    public string Settings_MidiInstallTooltip => Get("Settings_MidiInstallTooltip");
    /// <summary>Yes/No dialog title · confirming removal of the bundled components.</summary>
    public string Settings_MidiUninstallBundle_Title => Get("Settings_MidiUninstallBundle_Title");
    /// <summary>Yes/No dialog message  · confirming removal of the bundled components.</summary>
    public string Settings_MidiUninstallBundleConfirm_Message => Get("Settings_MidiUninstallBundleConfirm_Message");
    /// <summary>Setting · path of the settings file</summary>
    public string Settings_SettingsFile => Get("Settings_SettingsFile");
    /// <summary>Detail under the path setting.</summary>
    public string Settings_SettingsFileDesc => Get("Settings_SettingsFileDesc");
    /// <summary>Secondary button to reload the on-disk settings file over the open Settings page.</summary>
    public string Settings_Reload => Get("Settings_Reload");
    /// <summary>Section heading on settings page · reset all settings.</summary>
    public string Settings_ResetToDefaults => Get("Settings_ResetToDefaults");
    /// <summary>Secondary button · open the settings folder.</summary>
    public string Settings_OpenFolder => Get("Settings_OpenFolder");
    /// <summary>Badge shown on the Settings page header when there are unsaved changes.</summary>
    public string Settings_UnsavedChanges => Get("Settings_UnsavedChanges");
    /// <summary>Section heading·Settings → Diagnostics block</summary>
    public string Settings_Diagnostics => Get("Settings_Diagnostics");
    /// <summary>Sub-label under Diagnostics heading.</summary>
    public string Settings_DiagnosticsDesc => Get("Settings_DiagnosticsDesc");
    /// <summary>Diagnostics setting · diagnostic logging</summary>
    public string Settings_DiagnosticsLogging => Get("Settings_DiagnosticsLogging");
    /// <summary>Tooltip on the diagnostics logging toggle.</summary>
    public string Settings_DiagnosticsLoggingTooltip => Get("Settings_DiagnosticsLoggingTooltip");
    /// <summary>Diagnostics setting · diagnostics snapshot</summary>
    public string Settings_DiagnosticsSnapshot => Get("Settings_DiagnosticsSnapshot");
    /// <summary>Tooltip on the diagnostics snapshot button.</summary>
    public string Settings_DiagnosticsSnapshotTooltip => Get("Settings_DiagnosticsSnapshotTooltip");
    /// <summary>Secondary button to open the folder containing snapshot zip files.</summary>
    public string Settings_DiagnosticsOpenFolder => Get("Settings_DiagnosticsOpenFolder");
    /// <summary>Label next to the version number under Settings → About.</summary>
    public string Settings_AppVersion => Get("Settings_AppVersion");
    /// <summary>Label next to .Net runtime identifier under Settings → About.</summary>
    public string Settings_DotNetRuntime => Get("Settings_DotNetRuntime");
    /// <summary>Label under settings About for the SDL version number</summary>
    public string Settings_SdlVersion => Get("Settings_SdlVersion");
    /// <summary>Setting·The Language the app is displayed in</summary>
    public string Settings_Language => Get("Settings_Language");
    /// <summary>Detail under the Language setting.</summary>
    public string Settings_LanguageDesc => Get("Settings_LanguageDesc");
    /// <summary>About page heading.</summary>
    public string About_Title => Get("About_Title");
    /// <summary>Label under settings about for the logo text</summary>
    public string About_Subtitle => Get("About_Subtitle");
    /// <summary>Label under settings about for the logo text</summary>
    public string About_Tagline => Get("About_Tagline");
    /// <summary>Settings About description paragraph</summary>
    public string About_Description => Get("About_Description");
    /// <summary>Heading under settings About · overview</summary>
    public string About_Overview => Get("About_Overview");
    /// <summary>Heading under settings About · lists out license attributions for software used to make the app</summary>
    public string About_BuiltWith => Get("About_BuiltWith");
    /// <summary>Name under settings about built with</summary>
    public string About_DotNet10 => Get("About_DotNet10");
    /// <summary>Description under settings about built with</summary>
    public string About_DotNet10Desc => Get("About_DotNet10Desc");
    /// <summary>Name under settings about built with</summary>
    public string About_SDL3 => Get("About_SDL3");
    /// <summary>Description under settings about built with</summary>
    public string About_SDL3Desc => Get("About_SDL3Desc");
    /// <summary>Name under settings about built with</summary>
    public string About_RawInput => Get("About_RawInput");
    /// <summary>Description under settings about built with</summary>
    public string About_RawInputDesc => Get("About_RawInputDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_MidiServices => Get("About_MidiServices");
    /// <summary>Description under settings about built with</summary>
    public string About_MidiServicesDesc => Get("About_MidiServicesDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_HelixToolkit => Get("About_HelixToolkit");
    /// <summary>Description under settings about built with</summary>
    public string About_HelixToolkitDesc => Get("About_HelixToolkitDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_ModernWpf => Get("About_ModernWpf");
    /// <summary>Description under settings about built with</summary>
    public string About_ModernWpfDesc => Get("About_ModernWpfDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_MvvmToolkit => Get("About_MvvmToolkit");
    /// <summary>Description under settings about built with</summary>
    public string About_MvvmToolkitDesc => Get("About_MvvmToolkitDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_ZackslyIcons => Get("About_ZackslyIcons");
    /// <summary>Description under settings about built with</summary>
    public string About_ZackslyIconsDesc => Get("About_ZackslyIconsDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_QDollar => Get("About_QDollar");
    /// <summary>Description under settings about built with</summary>
    public string About_QDollarDesc => Get("About_QDollarDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_Qmk => Get("About_Qmk");
    /// <summary>Description under settings about built with</summary>
    public string About_QmkDesc => Get("About_QmkDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_GestureSign => Get("About_GestureSign");
    /// <summary>Description under settings about built with</summary>
    public string About_GestureSignDesc => Get("About_GestureSignDesc");
    /// <summary>Setting on audio page.</summary>
    public string Pad_Audio_Reset_All => Get("Pad_Audio_Reset_All");
    /// <summary>Label for crossfeed intensity setting in audio page</summary>
    public string Pad_Audio_Crossfeed => Get("Pad_Audio_Crossfeed");
    /// <summary>Setting on audio page.</summary>
    public string Pad_Audio_CrossfeedCut => Get("Pad_Audio_CrossfeedCut");
    /// <summary>Tooltip for cutoff frequency parameter of crossfeed settings (audio page)</summary>
    public string Pad_Audio_CrossfeedCut_Tooltip => Get("Pad_Audio_CrossfeedCut_Tooltip");
    /// <summary>Setting on the audio page.</summary>
    public string Pad_Audio_CrossfeedFeed => Get("Pad_Audio_CrossfeedFeed");
    /// <summary>Tooltip for crossfeed level parameter of crossfeed settings (audio page)</summary>
    public string Pad_Audio_CrossfeedFeed_Tooltip => Get("Pad_Audio_CrossfeedFeed_Tooltip");
    /// <summary>Audio crossfeed intensity setting.</summary>
    public string Pad_Audio_Crossfeed_Custom => Get("Pad_Audio_Crossfeed_Custom");
    /// <summary>Audio crossfeed intensity setting.</summary>
    public string Pad_Audio_Crossfeed_High => Get("Pad_Audio_Crossfeed_High");
    /// <summary>Audio crossfeed intensity setting.</summary>
    public string Pad_Audio_Crossfeed_HighEasy => Get("Pad_Audio_Crossfeed_HighEasy");
    /// <summary>Audio crossfeed intensity setting.</summary>
    public string Pad_Audio_Crossfeed_Low => Get("Pad_Audio_Crossfeed_Low");
    /// <summary>Audio crossfeed intensity setting.</summary>
    public string Pad_Audio_Crossfeed_LowEasy => Get("Pad_Audio_Crossfeed_LowEasy");
    /// <summary>Audio crossfeed intensity setting.</summary>
    public string Pad_Audio_Crossfeed_Middle => Get("Pad_Audio_Crossfeed_Middle");
    /// <summary>Audio crossfeed intensity setting.</summary>
    public string Pad_Audio_Crossfeed_MiddleEasy => Get("Pad_Audio_Crossfeed_MiddleEasy");
    /// <summary>Audio crossfeed intensity setting.</summary>
    public string Pad_Audio_Crossfeed_Off => Get("Pad_Audio_Crossfeed_Off");
    /// <summary>Tooltip explaining the crossfeed option under the audio config page.</summary>
    public string Pad_Audio_Crossfeed_Tooltip => Get("Pad_Audio_Crossfeed_Tooltip");
    /// <summary>Setting on the audio page.</summary>
    public string Pad_Audio_Eq => Get("Pad_Audio_Eq");
    /// <summary>Setting on the audio page.</summary>
    public string Pad_Audio_EqAdd => Get("Pad_Audio_EqAdd");
    /// <summary>Setting on the audio page.</summary>
    public string Pad_Audio_EqClear => Get("Pad_Audio_EqClear");
    /// <summary>Freq column header, (hz)·Setting on the audio page.</summary>
    public string Pad_Audio_EqCol_Freq => Get("Pad_Audio_EqCol_Freq");
    /// <summary>Gain column header.</summary>
    public string Pad_Audio_EqCol_Gain => Get("Pad_Audio_EqCol_Gain");
    /// <summary>On column header.</summary>
    public string Pad_Audio_EqCol_On => Get("Pad_Audio_EqCol_On");
    /// <summary>Q column header, (quality factor).·Setting on the audio page.</summary>
    public string Pad_Audio_EqCol_Q => Get("Pad_Audio_EqCol_Q");
    /// <summary>Setting on the audio page.</summary>
    public string Pad_Audio_EqCol_Type => Get("Pad_Audio_EqCol_Type");
    /// <summary>Setting on the audio page.</summary>
    public string Pad_Audio_EqHowTo => Get("Pad_Audio_EqHowTo");
    /// <summary>Setting on the audio page.</summary>
    public string Pad_Audio_EqImport => Get("Pad_Audio_EqImport");
    /// <summary>Button under the audio page (EQ setting).</summary>
    public string Pad_Audio_EqImportFile => Get("Pad_Audio_EqImportFile");
    /// <summary>Button under the audio page (EQ setting).</summary>
    public string Pad_Audio_EqImportFile_Tooltip => Get("Pad_Audio_EqImportFile_Tooltip");
    /// <summary>Clipboard label in the EQ Import Preview flyout.</summary>
    public string Pad_Audio_EqImport_ClipboardLabel => Get("Pad_Audio_EqImport_ClipboardLabel");
    /// <summary>Dialog text</summary>
    public string Pad_Audio_EqImport_Empty => Get("Pad_Audio_EqImport_Empty");
    /// <summary>Dialog text</summary>
    public string Pad_Audio_EqImport_NoFilters => Get("Pad_Audio_EqImport_NoFilters");
    /// <summary>Dialog text</summary>
    public string Pad_Audio_EqImport_Ok_Format => Get("Pad_Audio_EqImport_Ok_Format");
    /// <summary>Status line in the EQ Import Preview flyout when the clipboard or file can't be read. {0}=error detail.</summary>
    public string Pad_Audio_EqImport_ReadFailed_Format => Get("Pad_Audio_EqImport_ReadFailed_Format");
    /// <summary>Button under the audio page (EQ setting).</summary>
    public string Pad_Audio_EqImport_Tooltip => Get("Pad_Audio_EqImport_Tooltip");
    /// <summary>Slider that goes under the EQ curve graph on the audio page.</summary>
    public string Pad_Audio_EqPreamp => Get("Pad_Audio_EqPreamp");
    /// <summary>Tooltip for the EQ preamp control on the audio page.</summary>
    public string Pad_Audio_EqPreamp_Tooltip => Get("Pad_Audio_EqPreamp_Tooltip");
    /// <summary>Setting on the audio page.</summary>
    public string Pad_Audio_EqRemove => Get("Pad_Audio_EqRemove");
    /// <summary>EQ filter type option.</summary>
    public string Pad_Audio_EqType_HighPass => Get("Pad_Audio_EqType_HighPass");
    /// <summary>EQ filter type option.</summary>
    public string Pad_Audio_EqType_HighShelf => Get("Pad_Audio_EqType_HighShelf");
    /// <summary>EQ filter type option.</summary>
    public string Pad_Audio_EqType_LowPass => Get("Pad_Audio_EqType_LowPass");
    /// <summary>EQ filter type option.</summary>
    public string Pad_Audio_EqType_LowShelf => Get("Pad_Audio_EqType_LowShelf");
    /// <summary>EQ filter type option.</summary>
    public string Pad_Audio_EqType_Notch => Get("Pad_Audio_EqType_Notch");
    /// <summary>EQ filter type option.</summary>
    public string Pad_Audio_EqType_Peaking => Get("Pad_Audio_EqType_Peaking");
    /// <summary>Tooltip for the EQ setting (audio page).</summary>
    public string Pad_Audio_Eq_Tooltip => Get("Pad_Audio_Eq_Tooltip");
    /// <summary>Setting on the audio page.</summary>
    public string Pad_Audio_Limiter => Get("Pad_Audio_Limiter");
    /// <summary>Setting on the audio page.</summary>
    public string Pad_Audio_LimiterCeiling => Get("Pad_Audio_LimiterCeiling");
    /// <summary>Tooltip for the audio limiter output ceiling setting.</summary>
    public string Pad_Audio_LimiterCeiling_Tooltip => Get("Pad_Audio_LimiterCeiling_Tooltip");
    /// <summary>Tooltip for the audio limiter checkbox.</summary>
    public string Pad_Audio_Limiter_Tooltip => Get("Pad_Audio_Limiter_Tooltip");
    /// <summary>Setting reset button (audio page).</summary>
    public string Pad_Audio_Reset_Crossfeed => Get("Pad_Audio_Reset_Crossfeed");
    /// <summary>Setting reset button (audio page).</summary>
    public string Pad_Audio_Reset_CrossfeedCut => Get("Pad_Audio_Reset_CrossfeedCut");
    /// <summary>Setting reset button (audio page).</summary>
    public string Pad_Audio_Reset_CrossfeedFeed => Get("Pad_Audio_Reset_CrossfeedFeed");
    /// <summary>Setting reset button (audio page).</summary>
    public string Pad_Audio_Reset_Eq => Get("Pad_Audio_Reset_Eq");
    /// <summary>Setting reset button (audio page).</summary>
    public string Pad_Audio_Reset_EqPreamp => Get("Pad_Audio_Reset_EqPreamp");
    /// <summary>Setting reset button (audio page).</summary>
    public string Pad_Audio_Reset_Limiter => Get("Pad_Audio_Reset_Limiter");
    /// <summary>Setting reset button (audio page).</summary>
    public string Pad_Audio_Reset_LimiterCeiling => Get("Pad_Audio_Reset_LimiterCeiling");
    /// <summary>Tooltip on the EQ frequency-response curve graph on the audio page.</summary>
    public string Pad_Audio_EqCurve_Tooltip => Get("Pad_Audio_EqCurve_Tooltip");
    /// <summary>Name under settings about built with</summary>
    public string About_Bs2b => Get("About_Bs2b");
    /// <summary>Description under settings about built with</summary>
    public string About_Bs2bDesc => Get("About_Bs2bDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_Interhaptics => Get("About_Interhaptics");
    /// <summary>Description under settings about built with</summary>
    public string About_InterhapticsDesc => Get("About_InterhapticsDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_ValveCad => Get("About_ValveCad");
    /// <summary>Description under settings about built with</summary>
    public string About_ValveCadDesc => Get("About_ValveCadDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_MingwRuntime => Get("About_MingwRuntime");
    /// <summary>Description under settings about built with</summary>
    public string About_MingwRuntimeDesc => Get("About_MingwRuntimeDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_TritonLib => Get("About_TritonLib");
    /// <summary>Description under settings about built with</summary>
    public string About_TritonLibDesc => Get("About_TritonLibDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_Colore => Get("About_Colore");
    /// <summary>Description under settings about built with</summary>
    public string About_ColoreDesc => Get("About_ColoreDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_LogitechLedRefs => Get("About_LogitechLedRefs");
    /// <summary>Description under settings about built with</summary>
    public string About_LogitechLedRefsDesc => Get("About_LogitechLedRefsDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_Opentrack => Get("About_Opentrack");
    /// <summary>Description under settings about built with</summary>
    public string About_OpentrackDesc => Get("About_OpentrackDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_LegionToolkit => Get("About_LegionToolkit");
    /// <summary>Description under settings about built with</summary>
    public string About_LegionToolkitDesc => Get("About_LegionToolkitDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_InputPlumber => Get("About_InputPlumber");
    /// <summary>Description under settings about built with</summary>
    public string About_InputPlumberDesc => Get("About_InputPlumberDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_Linuxmotehook => Get("About_Linuxmotehook");
    /// <summary>Description under settings about built with</summary>
    public string About_LinuxmotehookDesc => Get("About_LinuxmotehookDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_OpenXrRefs => Get("About_OpenXrRefs");
    /// <summary>Description under settings about built with</summary>
    public string About_OpenXrRefsDesc => Get("About_OpenXrRefsDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_PeripheralOutputRefs => Get("About_PeripheralOutputRefs");
    /// <summary>Description under settings about built with</summary>
    public string About_PeripheralOutputRefsDesc => Get("About_PeripheralOutputRefsDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_PortMidiRtMidi => Get("About_PortMidiRtMidi");
    /// <summary>Description under settings about built with</summary>
    public string About_PortMidiRtMidiDesc => Get("About_PortMidiRtMidiDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_LogitechGKeyRefs => Get("About_LogitechGKeyRefs");
    /// <summary>Description under settings about built with</summary>
    public string About_LogitechGKeyRefsDesc => Get("About_LogitechGKeyRefsDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_AnalogKeyboardRefs => Get("About_AnalogKeyboardRefs");
    /// <summary>Description under settings about built with</summary>
    public string About_AnalogKeyboardRefsDesc => Get("About_AnalogKeyboardRefsDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_BlissBoxRefs => Get("About_BlissBoxRefs");
    /// <summary>Description under settings about built with</summary>
    public string About_BlissBoxRefsDesc => Get("About_BlissBoxRefsDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_UsbipWin2 => Get("About_UsbipWin2");
    /// <summary>Description under settings about built with</summary>
    public string About_UsbipWin2Desc => Get("About_UsbipWin2Desc");
    /// <summary>Name under settings about built with</summary>
    public string About_Concentus => Get("About_Concentus");
    /// <summary>Description under settings about built with</summary>
    public string About_ConcentusDesc => Get("About_ConcentusDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_SAxense => Get("About_SAxense");
    /// <summary>Description under settings about built with</summary>
    public string About_SAxenseDesc => Get("About_SAxenseDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_DsBtHaptics => Get("About_DsBtHaptics");
    /// <summary>Description under settings about built with</summary>
    public string About_DsBtHapticsDesc => Get("About_DsBtHapticsDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_DualSenseY => Get("About_DualSenseY");
    /// <summary>Description under settings about built with</summary>
    public string About_DualSenseYDesc => Get("About_DualSenseYDesc");
    /// <summary>Setting button under the profiles page · export profile</summary>
    public string Profiles_Export => Get("Profiles_Export");
    /// <summary>Setting button under the profiles page · import profile</summary>
    public string Profiles_Import => Get("Profiles_Import");
    /// <summary>Status line · Export succeeded. {0}=the saved file's name.</summary>
    public string Status_ProfileExported_Format => Get("Status_ProfileExported_Format");
    /// <summary>Status line · Import succeeded. {0}=the imported profile's name.</summary>
    public string Status_ProfileImported_Format => Get("Status_ProfileImported_Format");
    /// <summary>Status line · Import failed.</summary>
    public string Status_ProfileImportFailed => Get("Status_ProfileImportFailed");
    /// <summary>Guidance toward the Pick button in the sound-file flyout. {0}=the package name.</summary>
    public string Macro_Sound_PickFromPackage_Format => Get("Macro_Sound_PickFromPackage_Format");
    /// <summary>Caption in the sound-file picker flyout.</summary>
    public string Macro_Sound_Pick_Description => Get("Macro_Sound_Pick_Description");
    /// <summary>Button that lets a user browse for a sound file on disk.</summary>
    public string Macro_Sound_BrowseFiles => Get("Macro_Sound_BrowseFiles");
    /// <summary>File-dialog title for the "Browse" fallback.</summary>
    public string PickSound_Title => Get("PickSound_Title");
    /// <summary>Name under settings about built with</summary>
    public string About_DsTester => Get("About_DsTester");
    /// <summary>Description under settings about built with</summary>
    public string About_DsTesterDesc => Get("About_DsTesterDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_Ds4Audio => Get("About_Ds4Audio");
    /// <summary>Description under settings about built with</summary>
    public string About_Ds4AudioDesc => Get("About_Ds4AudioDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_NAudio => Get("About_NAudio");
    /// <summary>Description under settings about built with</summary>
    public string About_NAudioDesc => Get("About_NAudioDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_Vosk => Get("About_Vosk");
    /// <summary>Description under settings about built with</summary>
    public string About_VoskDesc => Get("About_VoskDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_BouncyCastle => Get("About_BouncyCastle");
    /// <summary>Description under settings about built with</summary>
    public string About_BouncyCastleDesc => Get("About_BouncyCastleDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_BthPS3 => Get("About_BthPS3");
    /// <summary>Description under settings about built with</summary>
    public string About_BthPS3Desc => Get("About_BthPS3Desc");
    /// <summary>Name under settings about built with</summary>
    public string About_DsHidMini => Get("About_DsHidMini");
    /// <summary>Description under settings about built with</summary>
    public string About_DsHidMiniDesc => Get("About_DsHidMiniDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_NefariusDevMgmt => Get("About_NefariusDevMgmt");
    /// <summary>Description under settings about built with</summary>
    public string About_NefariusDevMgmtDesc => Get("About_NefariusDevMgmtDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_Libusb => Get("About_Libusb");
    /// <summary>Description under settings about built with</summary>
    public string About_LibusbDesc => Get("About_LibusbDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_Nipplejs => Get("About_Nipplejs");
    /// <summary>Description under settings about built with</summary>
    public string About_NipplejsDesc => Get("About_NipplejsDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_GameControllerDb => Get("About_GameControllerDb");
    /// <summary>Description under settings about built with</summary>
    public string About_GameControllerDbDesc => Get("About_GameControllerDbDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_Xbledctl => Get("About_Xbledctl");
    /// <summary>Description under settings about built with</summary>
    public string About_XbledctlDesc => Get("About_XbledctlDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_JoyShockMapper => Get("About_JoyShockMapper");
    /// <summary>Description under settings about built with</summary>
    public string About_JoyShockMapperDesc => Get("About_JoyShockMapperDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_GamepadMotionHelpers => Get("About_GamepadMotionHelpers");
    /// <summary>Description under settings about built with</summary>
    public string About_GamepadMotionHelpersDesc => Get("About_GamepadMotionHelpersDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_SteamControllerSinger => Get("About_SteamControllerSinger");
    /// <summary>Description under settings about built with</summary>
    public string About_SteamControllerSingerDesc => Get("About_SteamControllerSingerDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_SteamHapticsSinger => Get("About_SteamHapticsSinger");
    /// <summary>Description under settings about built with</summary>
    public string About_SteamHapticsSingerDesc => Get("About_SteamHapticsSingerDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_Hitboxer => Get("About_Hitboxer");
    /// <summary>Description under settings about built with</summary>
    public string About_HitboxerDesc => Get("About_HitboxerDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_SteamKit2 => Get("About_SteamKit2");
    /// <summary>Description under settings about built with</summary>
    public string About_SteamKit2Desc => Get("About_SteamKit2Desc");
    /// <summary>Name under settings about built with</summary>
    public string About_ProtobufNet => Get("About_ProtobufNet");
    /// <summary>Description under settings about built with</summary>
    public string About_ProtobufNetDesc => Get("About_ProtobufNetDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_ZstdSharp => Get("About_ZstdSharp");
    /// <summary>Description under settings about built with</summary>
    public string About_ZstdSharpDesc => Get("About_ZstdSharpDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_Dolphin => Get("About_Dolphin");
    /// <summary>Description under settings about built with</summary>
    public string About_DolphinDesc => Get("About_DolphinDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_Ds4Windows => Get("About_Ds4Windows");
    /// <summary>Description under settings about built with</summary>
    public string About_Ds4WindowsDesc => Get("About_Ds4WindowsDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_XoneXow => Get("About_XoneXow");
    /// <summary>Description under settings about built with</summary>
    public string About_XoneXowDesc => Get("About_XoneXowDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_WiimoteLib => Get("About_WiimoteLib");
    /// <summary>Description under settings about built with</summary>
    public string About_WiimoteLibDesc => Get("About_WiimoteLibDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_JoyconSinger => Get("About_JoyconSinger");
    /// <summary>Description under settings about built with</summary>
    public string About_JoyconSingerDesc => Get("About_JoyconSingerDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_Libinput => Get("About_Libinput");
    /// <summary>Description under settings about built with</summary>
    public string About_LibinputDesc => Get("About_LibinputDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_HandheldCompanion => Get("About_HandheldCompanion");
    /// <summary>Description under settings about built with</summary>
    public string About_HandheldCompanionDesc => Get("About_HandheldCompanionDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_GamepadAssetPack => Get("About_GamepadAssetPack");
    /// <summary>Description under settings about built with</summary>
    public string About_GamepadAssetPackDesc => Get("About_GamepadAssetPackDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_ForgePlay => Get("About_ForgePlay");
    /// <summary>Description under settings about built with</summary>
    public string About_ForgePlayDesc => Get("About_ForgePlayDesc");
    /// <summary>Name under settings about built with</summary>
    public string About_Ds4Mac => Get("About_Ds4Mac");
    /// <summary>Description under settings about built with</summary>
    public string About_Ds4MacDesc => Get("About_Ds4MacDesc");
    /// <summary>License heading under settings About.</summary>
    public string About_License => Get("About_License");
    /// <summary>License text under settings About.</summary>
    public string About_LicenseText => Get("About_LicenseText");
    /// <summary>Device type value.</summary>
    public string DeviceType_Gamepad => Get("DeviceType_Gamepad");
    /// <summary>Device type value.</summary>
    public string DeviceType_Joystick => Get("DeviceType_Joystick");
    /// <summary>Device type value.</summary>
    public string DeviceType_Wheel => Get("DeviceType_Wheel");
    /// <summary>Device type value.</summary>
    public string DeviceType_FlightStick => Get("DeviceType_FlightStick");
    /// <summary>Device type value.</summary>
    public string DeviceType_FirstPerson => Get("DeviceType_FirstPerson");
    /// <summary>Device type value.</summary>
    public string DeviceType_Supplemental => Get("DeviceType_Supplemental");
    /// <summary>Device type value.</summary>
    public string DeviceType_Mouse => Get("DeviceType_Mouse");
    /// <summary>Device type value.</summary>
    public string DeviceType_Keyboard => Get("DeviceType_Keyboard");
    /// <summary>Device type value.</summary>
    public string DeviceType_Touchpad => Get("DeviceType_Touchpad");
    /// <summary>Source-picker group for MIDI controllers.</summary>
    public string DeviceType_Midi => Get("DeviceType_Midi");
    /// <summary>Source-picker row for a MIDI note input. {0}=display name, {1}=note number.</summary>
    public string Mapping_MidiNote_Format => Get("Mapping_MidiNote_Format");
    /// <summary>Source-picker row for a MIDI CC input. {0}=display name, {1}=CC number.</summary>
    public string Mapping_MidiCc_Format => Get("Mapping_MidiCc_Format");
    /// <summary>Source-picker row for a named MIDI CC. {0}=name, {1}=number.</summary>
    public string Mapping_MidiCcNamed_Format => Get("Mapping_MidiCcNamed_Format");
    /// <summary>Source-picker row for the up half of a bidirectional MIDI CC. {0}=display name, {1}=CC number.</summary>
    public string Mapping_MidiCcUp_Format => Get("Mapping_MidiCcUp_Format");
    /// <summary>Source-picker row for the down half of a bidirectional MIDI CC. {0}=display name, {1}=CC number.</summary>
    public string Mapping_MidiCcDown_Format => Get("Mapping_MidiCcDown_Format");
    /// <summary>Source for the MIDI pitch-wheel bend axis.</summary>
    public string Mapping_MidiPitchBend => Get("Mapping_MidiPitchBend");
    /// <summary>Device type value.</summary>
    public string DeviceType_Device => Get("DeviceType_Device");
    /// <summary>Header label in the source device picker for an NFC reader.</summary>
    public string DeviceType_Nfc => Get("DeviceType_Nfc");
    /// <summary>Header label in the source device picker for a microphone.</summary>
    public string DeviceType_Microphone => Get("DeviceType_Microphone");
    /// <summary>Name shown for the any-phrase entry.</summary>
    public string Voice_AnyPhrase => Get("Voice_AnyPhrase");
    /// <summary>Voice control panel title.</summary>
    public string Voice_Title => Get("Voice_Title");
    /// <summary>'Manage Voice' button label.</summary>
    public string Voice_ManageButton => Get("Voice_ManageButton");
    /// <summary>Toggle label for voice control enable.</summary>
    public string Voice_EnableLabel => Get("Voice_EnableLabel");
    /// <summary>Tooltip for voice control enable.</summary>
    public string Voice_EnableTooltip => Get("Voice_EnableTooltip");
    /// <summary>Label for listen mode setting.</summary>
    public string Voice_ModeLabel => Get("Voice_ModeLabel");
    /// <summary>Tooltip for listen mode setting.</summary>
    public string Voice_ModeTooltip => Get("Voice_ModeTooltip");
    /// <summary>Listen mode: always listening.</summary>
    public string Voice_ModeAlways => Get("Voice_ModeAlways");
    /// <summary>Listen mode: push-to-talk.</summary>
    public string Voice_ModePushToTalk => Get("Voice_ModePushToTalk");
    /// <summary>Confidence slider label.</summary>
    public string Voice_ConfidenceLabel => Get("Voice_ConfidenceLabel");
    /// <summary>Confidence slider tooltip.</summary>
    public string Voice_ConfidenceTooltip => Get("Voice_ConfidenceTooltip");
    /// <summary>Listening-status indicator when nothing is recognized yet.</summary>
    public string Voice_ListeningIdle => Get("Voice_ListeningIdle");
    /// <summary>Status: accepted phrase. {0}=phrase.</summary>
    public string Voice_HeardFired_Format => Get("Voice_HeardFired_Format");
    /// <summary>Status: below-threshold word. {0}=word, {1}=confidence %.</summary>
    public string Voice_HeardIgnored_Format => Get("Voice_HeardIgnored_Format");
    /// <summary>Label above the phrase entry box.</summary>
    public string Voice_PhraseLabel => Get("Voice_PhraseLabel");
    /// <summary>Label above the command-name entry box.</summary>
    public string Voice_NameLabel => Get("Voice_NameLabel");
    /// <summary>Button to register the typed phrase.</summary>
    public string Voice_RegisterButton => Get("Voice_RegisterButton");
    /// <summary>Header above the registered-phrase list.</summary>
    public string Voice_RegisteredHeader => Get("Voice_RegisteredHeader");
    /// <summary>One-line summary of the registered phrases. {0}=phrase count.</summary>
    public string Voice_Registered_Format => Get("Voice_Registered_Format");
    /// <summary>Device type value.</summary>
    public string DeviceType_ConsumerControl => Get("DeviceType_ConsumerControl");
    /// <summary>Device type value.</summary>
    public string DeviceType_HeadsetMotion => Get("DeviceType_HeadsetMotion");
    /// <summary>Macro action type display name.</summary>
    public string MacroAction_Type_DisconnectController => Get("MacroAction_Type_DisconnectController");
    /// <summary>Tooltip — picker for the Disconnect Controller macro action.</summary>
    public string MacroAction_DisconnectController_Tooltip => Get("MacroAction_DisconnectController_Tooltip");
    /// <summary>Catalog/timeline display of an action. {0} = target description.</summary>
    public string MacroAction_DisconnectController_Format => Get("MacroAction_DisconnectController_Format");
    /// <summary>Label above the disconnect target picker.</summary>
    public string MacroDisconnect_Target_Label => Get("MacroDisconnect_Target_Label");
    /// <summary>Disconnect target: the triggering controller.</summary>
    public string MacroDisconnect_TriggeringDevice => Get("MacroDisconnect_TriggeringDevice");
    /// <summary>Disconnect target: a specific chosen controller.</summary>
    public string MacroDisconnect_SpecificDevice => Get("MacroDisconnect_SpecificDevice");
    /// <summary>Disconnect target: the devices of the triggering controller's slot.</summary>
    public string MacroDisconnect_SlotDevices => Get("MacroDisconnect_SlotDevices");
    /// <summary>Disconnect target: every connected controller.</summary>
    public string MacroDisconnect_AllDevices => Get("MacroDisconnect_AllDevices");
}
