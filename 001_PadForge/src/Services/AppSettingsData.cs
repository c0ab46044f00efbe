using System.Xml.Serialization;
using PadForge.Common.Input.Telemetry;
using PadForge.ViewModels;
using PadForge.Engine;
using PadForge.Engine.Data;

namespace PadForge.Services;

/// <summary>
/// The app-wide part of the settings file: slot topology and order, the active profile, the
/// window, the options of the Settings page, and the app-wide lists.
/// </summary>
public class AppSettingsData
{
    // ----- Slots -----

    public bool[]? SlotCreated { get; set; }
    public bool[]? SlotEnabled { get; set; }
    /// <summary>Each slot's <see cref="VirtualControllerType"/>, as its number.</summary>
    public int[]? SlotControllerTypes { get; set; }
    public string[]? SlotProfileIds { get; set; }
    public string[]? SlotModel3DAppearances { get; set; }
    /// <summary>Per controller type, its slots in the order they are shown and numbered.</summary>
    [XmlArray("SlotOrders"), XmlArrayItem("Order")]
    public SlotOrderData[]? SlotOrders { get; set; }

    [XmlArray("DeviceSlotConfigs"), XmlArrayItem("DeviceSlotConfig")]
    public DeviceSlotConfigData[]? DeviceSlotConfigs { get; set; }
    [XmlArray("KbmSlotConfigs"), XmlArrayItem("KbmSlotConfig")]
    public KbmSlotConfigData[]? KbmSlotConfigs { get; set; }
    /// <summary>The created MIDI slots' configs (their pads' <see cref="PadViewModel.MidiConfig"/>).</summary>
    [XmlArray("MidiSlotConfigs"), XmlArrayItem("MidiSlotConfig")]
    public MidiSlotConfigData[]? MidiSlotConfigs { get; set; }
    /// <summary>The saved part of each Bliss-Box port's Dreamcast screen data (<see cref="DreamcastScreenStore"/>).</summary>
    [XmlArray("BlissBoxPorts"), XmlArrayItem("Port")]
    public BlissBoxPortData[]? BlissBoxPorts { get; set; }

    /// <summary>The loaded profile; empty when the default settings are in use.</summary>
    public string? ActiveProfileId { get; set; }

    // ----- Window -----

    public double MainWindowLeft { get; set; } = double.NaN;
    public double MainWindowTop { get; set; } = double.NaN;
    public double MainWindowWidth { get; set; }
    public double MainWindowHeight { get; set; }
    public int MainWindowState { get; set; }
    public bool MainWindowFullScreen { get; set; }
    public bool FirstRunTourCompleted { get; set; }

    // ----- Settings page -----

    public bool AutoStartEngine { get; set; }
    public bool StartMinimized { get; set; }
    public bool MinimizeToTray { get; set; }
    public bool CloseToTray { get; set; }
    public bool AlwaysShowTrayIcon { get; set; }
    public int SelectedThemeIndex { get; set; }
    /// <summary>The chosen interface language's tag (<c>LanguageInfo.Tag</c>); empty follows the system's language.</summary>
    public string? LanguageTag { get; set; }
    public int PollingRateMs { get; set; } = 1;
    public bool EnablePollingOnFocusLoss { get; set; } = true;
    public bool EnableAutoProfileSwitching { get; set; }
    public bool EnableInputHiding { get; set; }
    public bool KeepHidHideCloaksBetweenLaunches { get; set; }
    public bool EnableExternalControl { get; set; }
    public bool EnableCommunityConfigLookup { get; set; }
    public bool ShowLegacyWorkshopConfigs { get; set; }
    public bool Use2DControllerView { get; set; }
    public bool DiagnosticsLoggingEnabled { get; set; }
    public bool CheckForUpdatesAutomatically { get; set; } = true;
    public bool InstallUpdatesAutomatically { get; set; }
    public bool IncludePreReleaseUpdates { get; set; }
    public bool AssignOfferNewDevice { get; set; }
    public bool AssignOfferEmptySlot { get; set; }
    /// <summary>The address of the release list the update check reads; no check is made while it is empty.</summary>
    public string? UpdateSource { get; set; }
    public bool BatteryNotifyEnabled { get; set; }
    public bool BatteryNotifyFull { get; set; }
    public int BatteryNotifyThreshold { get; set; } = 20;
    public int BatteryNotifyRepeatMinutes { get; set; }
    public bool BatteryNotifyVibrate { get; set; }
    public int HmInactivityDestroyTimeoutSeconds { get; set; }
    public bool AnalogKeyboardsEnabled { get; set; }
    public bool KeyboardScreensEnabled { get; set; }
    public bool GKeysEnabled { get; set; }
    public bool HandheldButtonsEnabled { get; set; }
    public bool BlissBoxEnabled { get; set; }
    public bool NovintFalconEnabled { get; set; }
    public bool FlydigiEnhancedProtocol { get; set; }
    public string? UsioLayout { get; set; }
    public string? FalconLibraryPath { get; set; }
    public string? Strike7LibraryPath { get; set; }
    public string? SteamVrInstallDir { get; set; }
    public string? DjiRemoteHosts { get; set; }
    public string? DefaultProfileKeyboardScreenPicture { get; set; }
    public string? DefaultProfileDreamcastPicture { get; set; }

    /// <summary>The keyboard-map folder, as <c>SettingsManager.MakeKeyboardMapStoredPath</c> stores it.</summary>
    public string? KeyboardMapRoot { get; set; }
    /// <summary>The keyboard map used last.</summary>
    public string? KeyboardMapLastUse { get; set; }

    // ----- Dashboard -----

    public bool AutoReconnect { get; set; }
    public bool EnableDsuMotionServer { get; set; }
    public int DsuMotionServerPort { get; set; } = 26760;
    public bool EnableGameModServer { get; set; }
    public int GameModServerPort { get; set; }
    public bool GameModDsxStandIn { get; set; }
    public bool EnableGameTelemetry { get; set; }
    /// <summary>A <see cref="Common.Input.Telemetry.GameTelemetryFormat"/> name; empty reads as Auto.</summary>
    public string? GameTelemetryFormat { get; set; }
    /// <summary>The custom format received with when the format is Custom, by name.</summary>
    public string? GameTelemetryCustomFormat { get; set; }
    public int GameTelemetryPort { get; set; } = GameTelemetryRuntime.DefaultPort;
    public int GameTelemetryForwardPort { get; set; }
    /// <summary>The speed, in km/h, a speed axis reaches its maximum at.</summary>
    public int GameTelemetryFullSpeed { get; set; } = GameTelemetryRuntime.DefaultFullSpeedKmh;
    [XmlArray("GameTelemetryFormats"), XmlArrayItem("Format")] public CustomTelemetryFormat[]? GameTelemetryFormats { get; set; }
    public bool EnableMenuOverlay { get; set; }
    public bool EnableProfileOverlay { get; set; }
    public bool EnableShiftLayerFlyout { get; set; }
    [XmlArray("ScreenOverlays"), XmlArrayItem("Overlay")] public ScreenOverlayData[]? ScreenOverlays { get; set; }
    public bool EnableTouchpadOverlay { get; set; }
    public int TouchpadOverlayMonitor { get; set; }
    public double TouchpadOverlayLeft { get; set; }
    public double TouchpadOverlayTop { get; set; }
    public double TouchpadOverlayWidth { get; set; }
    public double TouchpadOverlayHeight { get; set; }
    public double TouchpadOverlayOpacity { get; set; } = 1;
    public bool EnableWebController { get; set; }
    public int WebControllerPort { get; set; }
    public string? WebControllerAccessCode { get; set; }
    public bool EnableWebControllerPlainHttp { get; set; }
    public int WebControllerPlainHttpPort { get; set; }
    public bool WebControllerPlainHttpLocalOnly { get; set; } = true;
    public bool EnableRemoteLink { get; set; }
    public int RemoteLinkPort { get; set; }
    public bool EnableTwitchChat { get; set; }
    public string? TwitchChatChannel { get; set; }
    /// <summary>A <see cref="Common.Input.Twitch.TwitchClaimApproval"/>, as its number.</summary>
    public int TwitchChatClaimApprovalIndex { get; set; }
    public bool HeadTrackingEnabled { get; set; }
    public bool HeadTrackingFreeTrack { get; set; }
    public bool HeadTrackingOpenXr { get; set; }
    public string? SelectedOpenXrRuntime { get; set; }
    public int HeadTrackingUdpPort { get; set; }
    public double HeadTrackingRangeYaw { get; set; }
    public double HeadTrackingRangePitch { get; set; }
    public double HeadTrackingRangeRoll { get; set; }
    public double HeadTrackingRangeX { get; set; }
    public double HeadTrackingRangeY { get; set; }
    public double HeadTrackingRangeZ { get; set; }
    public double HeadTrackingRotationRange { get; set; }
    public double HeadTrackingTranslationRange { get; set; }

    // ----- App-wide lists -----

    [XmlArray("WinUsbOptIns"), XmlArrayItem("Id")] public string[]? WinUsbOptIns { get; set; }
    [XmlArray("ICadePads"), XmlArrayItem("Pad")] public string[]? ICadePads { get; set; }
    [XmlArray("KeyboardTakeovers"), XmlArrayItem("Takeover")] public PadForge.Common.Input.WinUsbKeyboards.KeyboardTakeoverEntry[]? KeyboardTakeovers { get; set; }
    [XmlArray("SerialControllers"), XmlArrayItem("Controller")] public PadForge.Common.Input.SerialControllerEntry[]? SerialControllers { get; set; }
    [XmlArray("HidHideWhitelistPaths"), XmlArrayItem("Path")] public string[]? HidHideWhitelistPaths { get; set; }
    [XmlArray("SoundPackages"), XmlArrayItem("Package")] public SoundPackageData[]? SoundPackages { get; set; }
    [XmlArray("IconPackages"), XmlArrayItem("Package")] public IconPackageData[]? IconPackages { get; set; }
    [XmlArray("NfcTags"), XmlArrayItem("Tag")] public NfcTagData[]? NfcTags { get; set; }
    [XmlArray("LearnedKeyMaps"), XmlArrayItem("Map")] public LearnedKeyMapData[]? LearnedKeyMaps { get; set; }
    [XmlArray("KeyboardProfileBackups"), XmlArrayItem("Backup")] public KeyboardProfileBackupData[]? KeyboardProfileBackups { get; set; }
    [XmlArray("ChatCommands"), XmlArrayItem("Command")] public ChatCommandData[]? ChatCommands { get; set; }
    [XmlArray("VoicePhrases"), XmlArrayItem("Phrase")] public VoicePhraseData[]? VoicePhrases { get; set; }
    /// <summary>What each keyboard screen shows, one entry per screen row.</summary>
    [XmlArray("KeyboardScreens"), XmlArrayItem("Screen")] public KeyboardScreenData[]? KeyboardScreens { get; set; }
    /// <summary>The Profiles page's shortcuts, as the page lists them.</summary>
    [XmlArray("ProfileShortcuts"), XmlArrayItem("Shortcut")] public string[]? ProfileShortcuts { get; set; }

    /// <summary>
    /// Brings the slot arrays of an older file to the current schema: see
    /// <see cref="SlotTopology.Migrate"/>.
    /// </summary>
    public void MigrateLegacySchema()
    {
        var created = SlotCreated;
        var enabled = SlotEnabled;
        var types = SlotControllerTypes;
        var ids = SlotProfileIds;
        SlotTopology.Migrate(ref created, ref enabled, ref types, ref ids);
        SlotCreated = created;
        SlotEnabled = enabled;
        SlotControllerTypes = types;
        SlotProfileIds = ids;
    }
}

/// <summary>The stored order of one controller type's slots.</summary>
public class SlotOrderData
{
    [XmlAttribute] public VirtualControllerType Type { get; set; }
    /// <summary>Comma-separated slot indices.</summary>
    [XmlAttribute] public string Slots { get; set; } = "";
}
