/*
 * Holds the app-wide settings as observable properties for the Settings and Profiles pages.
 * LoadFrom copies them in from an AppSettingsData and SaveTo copies them back out. The view model
 * does no install, file or dialog work itself: each relay command only raises a matching Requested
 * event for the main window to handle. The main window in turn pushes in driver and runtime status
 * flags and the slot and device predicates. A few change hooks write straight into runtime statics
 * (the SDL event pump, the Falcon runtime, the culture of Strings), so a change takes effect at
 * once, also during LoadFrom. The CanUninstall properties are derived and are re-announced when an
 * input flag changes or a Refresh method runs.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PadForge.Common;
using PadForge.Resources.Strings;
using PadForge.Services;

namespace PadForge.ViewModels;

/// <summary>
/// View model of the Settings and Profiles pages: the app-wide settings stored in the settings
/// file, the window bounds, the driver and runtime status the main window pushes in, and the
/// requests the pages' buttons raise for the main window to carry out.
/// </summary>
public partial class SettingsViewModel : ViewModelBase
{
    /// <summary>The window bounds hold this value until the window has been placed once.</summary>
    public const double UnsetWindowBound = -1;

    /// <summary>
    /// The title comes from the localized strings of the culture active at construction.
    /// </summary>
    public SettingsViewModel()
    {
        // OnCultureChanged below sets the same title again, so the heading follows later language
        // switches.
        Title = Strings.Instance.Settings_Title;
    }

    /// <summary>
    /// Without this override the title would keep the language that was active when the view model
    /// was built.
    /// </summary>
    protected override void OnCultureChanged() => Title = Strings.Instance.Settings_Title;

    // ----- General -----

    [ObservableProperty] private bool _autoStartEngine;
    [ObservableProperty] private bool _startMinimized;
    [ObservableProperty] private bool _minimizeToTray;
    [ObservableProperty] private bool _closeToTray;
    [ObservableProperty] private bool _alwaysShowTrayIcon;
    [ObservableProperty] private bool _startAtLogin;
    /// <summary>
    /// A changed index raises ThemeChanged through the hook further down, and this includes an
    /// index assigned in LoadFrom.
    /// </summary>
    [ObservableProperty] private int _selectedThemeIndex;
    /// <summary>The chosen interface language's stored tag; empty follows the system's language.</summary>
    [ObservableProperty] private string _languageTag = string.Empty;
    [ObservableProperty] private int _pollingRateMs = 1;
    [ObservableProperty] private bool _enablePollingOnFocusLoss = true;
    /// <summary>
    /// The generated setter calls this hook only when the value actually changes. A stored true
    /// equal to the default true therefore makes no call at load, and the pump keeps whatever value
    /// it already had.
    /// </summary>
    partial void OnEnablePollingOnFocusLossChanged(bool value) => Engine.SdlEventPump.AllowBackgroundEvents = value;
    [ObservableProperty] private bool _enableAutoProfileSwitching;
    [ObservableProperty] private bool _enableInputHiding;
    [ObservableProperty] private bool _keepHidHideCloaksBetweenLaunches;
    [ObservableProperty] private bool _enableExternalControl;
    [ObservableProperty] private bool _enableCommunityConfigLookup;
    [ObservableProperty] private bool _showLegacyWorkshopConfigs;
    [ObservableProperty] private bool _use2DControllerView;
    [ObservableProperty] private bool _diagnosticsLoggingEnabled;
    [ObservableProperty] private bool _checkForUpdatesAutomatically = true;
    [ObservableProperty] private bool _installUpdatesAutomatically;
    [ObservableProperty] private bool _includePreReleaseUpdates;
    [ObservableProperty] private bool _assignOfferNewDevice;
    [ObservableProperty] private bool _assignOfferEmptySlot;

    /// <summary>The languages the Settings page offers.</summary>
    public IReadOnlyList<LanguageInfo> Languages => LanguageCatalog.All;

    /// <summary>The Settings page's language: the stored one, else the one the system's language resolves to.</summary>
    public LanguageInfo? SelectedLanguage
    {
        // A known stored tag wins. An empty or unknown tag falls back to the language the current
        // UI culture resolves to, so the page can show the system's language even though nothing
        // is stored.
        get => LanguageCatalog.Find(LanguageTag) ?? LanguageCatalog.Resolve(CultureInfo.CurrentUICulture);
        // Clearing the selection stores an empty tag, which means following the system's language
        // again.
        set => LanguageTag = value?.Tag ?? string.Empty;
    }

    // A stored language the app has becomes the interface culture at once (at start too, when the
    // settings load); while none is stored the start's system language stays.
    partial void OnLanguageTagChanged(string value)
    {
        // An empty or unknown tag leaves the current culture in place. SelectedLanguage is
        // announced in every case, because its getter reads LanguageTag.
        if (LanguageCatalog.Find(value) is { } language)
            Strings.ChangeCulture(language.Culture);
        OnPropertyChanged(nameof(SelectedLanguage));
    }

    // ----- Battery notifications -----

    [ObservableProperty] private bool _batteryNotifyEnabled;
    [ObservableProperty] private bool _batteryNotifyFull;
    /// <summary>
    /// The threshold is kept as a plain number. It is copied to and from the file with no range
    /// check.
    /// </summary>
    [ObservableProperty] private int _batteryNotifyThreshold = 20;
    [ObservableProperty] private int _batteryNotifyRepeatMinutes;
    [ObservableProperty] private bool _batteryNotifyVibrate;

    // ----- Devices and peripherals -----

    [ObservableProperty] private int _hmInactivityDestroyTimeoutSeconds;
    [ObservableProperty] private bool _analogKeyboardsEnabled;
    [ObservableProperty] private bool _keyboardScreensEnabled;
    [ObservableProperty] private bool _gKeysEnabled;
    [ObservableProperty] private bool _handheldButtonsEnabled;
    [ObservableProperty] private bool _blissBoxEnabled;
    [ObservableProperty] private bool _novintFalconEnabled;
    /// <summary>
    /// Like the other hooks, this runs only when the value differs, and it pushes the flag straight
    /// into the Falcon runtime.
    /// </summary>
    partial void OnNovintFalconEnabledChanged(bool value) => Common.Input.Falcon.FalconRuntime.Enabled = value;
    [ObservableProperty] private bool _flydigiEnhancedProtocol;
    [ObservableProperty] private string _usioLayout = string.Empty;
    [ObservableProperty] private string _falconLibraryPath = string.Empty;
    // An empty path leaves the Falcon on the installed library.
    partial void OnFalconLibraryPathChanged(string value) =>
        Common.Input.Falcon.FalconRuntime.PickedLibrary = string.IsNullOrWhiteSpace(value) ? null : IconPackageManager.ResolvePath(value);
    /// <summary>
    /// This path has no change hook. It is only held, loaded and saved, and the keyboard-screens
    /// card reports a change through SetColorKeyboardStatusToStrike7.
    /// </summary>
    [ObservableProperty] private string _strike7LibraryPath = string.Empty;
    [ObservableProperty] private string _steamVrInstallDir = string.Empty;
    [ObservableProperty] private string _defaultProfileKeyboardScreenPicture = string.Empty;
    [ObservableProperty] private string _defaultProfileDreamcastPicture = string.Empty;

    /// <summary>The colour-keyboard line of the keyboard-screens card.</summary>
    [ObservableProperty] private string _colorKeyboardStatus = string.Empty;

    /// <summary>Programs HidHide lets see the hidden devices.</summary>
    public ObservableCollection<string> HidHideWhitelistPaths { get; } = new();

    /// <summary>The phones allowed to drive the DJI remote link, as <c>IP[:Port]</c>.</summary>
    public ObservableCollection<string> DjiRemoteHosts { get; } = new();

    /// <summary>The profiles listed on the Profiles page and in the profile switcher.</summary>
    public ObservableCollection<ProfileListItem> ProfileItems { get; } = new();

    /// <summary>Devices the user moved onto the WinUSB driver, by bind id; restored at start if left bound.</summary>
    public ObservableCollection<string> WinUsbOptIns { get; } = new();

    /// <summary>iCade devices read as pads rather than keyboards, as vendor:product entries.</summary>
    public ObservableCollection<string> ICadePads { get; } = new();

    /// <summary>The profile shortcuts shown on the Profiles page.</summary>
    public ObservableCollection<string> ProfileShortcuts { get; } = new();

    // ----- Window -----

    private double _mainWindowLeft = UnsetWindowBound;
    /// <summary>
    /// Left and top start at the unset marker, while width and height start at zero.
    /// </summary>
    private double _mainWindowTop = UnsetWindowBound;
    private double _mainWindowWidth;
    private double _mainWindowHeight;

    // The bounds go through the finite-only setter: a window not laid out yet reports NaN,
    // which must not overwrite the last good bounds.
    public double MainWindowLeft { get => _mainWindowLeft; set => SetProperty(ref _mainWindowLeft, value); }
    public double MainWindowTop { get => _mainWindowTop; set => SetProperty(ref _mainWindowTop, value); }
    public double MainWindowWidth { get => _mainWindowWidth; set => SetProperty(ref _mainWindowWidth, value); }
    public double MainWindowHeight { get => _mainWindowHeight; set => SetProperty(ref _mainWindowHeight, value); }

    /// <summary>
    /// The window state is stored as a plain int and copied to and from the file unchanged.
    /// </summary>
    [ObservableProperty] private int _mainWindowState;
    [ObservableProperty] private bool _mainWindowFullScreen;
    /// <summary>
    /// This flag is loaded and saved with the window settings.
    /// </summary>
    [ObservableProperty] private bool _firstRunTourCompleted;

    // ----- Profiles and about -----

    [ObservableProperty] private string _activeProfileInfo = string.Empty;
    /// <summary>
    /// These text fields are filled from outside for display. LoadFrom and SaveTo never touch them.
    /// </summary>
    [ObservableProperty] private string _applicationVersion = string.Empty;
    [ObservableProperty] private string _runtimeVersion = string.Empty;
    [ObservableProperty] private string _sdlVersion = string.Empty;

    // ----- Driver and runtime status (pushed in by the main window) -----

    [ObservableProperty] private bool _isHidHideInstalled;
    /// <summary>
    /// The status flags and texts in this block are not part of the settings file. The main window
    /// sets them after probing.
    /// </summary>
    [ObservableProperty] private string _hidHideVersion = string.Empty;
    [ObservableProperty] private bool _isHIDMaestroInstalled;
    [ObservableProperty] private bool _isBthPS3Installed;
    [ObservableProperty] private bool _isMidiAvailable;
    [ObservableProperty] private bool _isMidiRuntimeInstalled;
    [ObservableProperty] private string _midiRuntimeVersion = string.Empty;
    [ObservableProperty] private bool _canInstallMidiRuntime;
    [ObservableProperty] private bool _midiApiNotStarted;
    [ObservableProperty] private string? _midiInBoxFailure;
    [ObservableProperty] private string? _midiNotRunningReason;
    [ObservableProperty] private bool _midiUninstallerRunning;
    [ObservableProperty] private bool _isSteamVrInstalled;
    [ObservableProperty] private bool _isSteamVrOwned;

    /// <summary>Whether a created slot is a MIDI controller; set by the main window.</summary>
    public Func<bool>? HasAnyMidiSlots { get; set; }

    /// <summary>Whether a created slot is a VR controller; set by the main window.</summary>
    public Func<bool>? HasAnyVrSlots { get; set; }

    /// <summary>Whether any device is marked for hiding; set by the main window.</summary>
    public Func<bool>? HasAnyHidHideDevices { get; set; }

    /// <summary>A MIDI slot exists, so the MIDI services must not be removed.</summary>
    public bool MidiSlotsExist => HasAnyMidiSlots?.Invoke() == true;

    /// <summary>A VR slot exists, so the SteamVR driver must not be removed.</summary>
    public bool VrSlotsExist => HasAnyVrSlots?.Invoke() == true;

    /// <summary>A device is hidden through HidHide, so HidHide must not be removed.</summary>
    public bool HidHideDevicesExist => HasAnyHidHideDevices?.Invoke() == true;

    /// <summary>The MIDI services may be removed: installed, not being removed, and no MIDI slot uses them.</summary>
    public bool CanUninstallMidiServices => IsMidiRuntimeInstalled && !MidiUninstallerRunning && !MidiSlotsExist;

    /// <summary>The SteamVR driver may be removed: PadForge owns the install and no VR slot uses it.</summary>
    public bool CanUninstallSteamVr => IsSteamVrInstalled && IsSteamVrOwned && !VrSlotsExist;

    /// <summary>HidHide may be removed: installed and no device is hidden through it.</summary>
    public bool CanUninstallHidHide => IsHidHideInstalled && !HidHideDevicesExist;

    /// <summary>Re-reads the slot and device predicates behind the uninstall buttons.</summary>
    public void RefreshDriverGuards()
    {
        // The predicates are delegates the toolkit cannot watch, so bound controls re-read them
        // only when these notifications fire. Call this after slots or hidden devices change.
        OnPropertyChanged(nameof(MidiSlotsExist));
        OnPropertyChanged(nameof(VrSlotsExist));
        OnPropertyChanged(nameof(HidHideDevicesExist));
        // The derived CanUninstall values are announced after the three predicates, because each
        // of them reads one predicate.
        OnPropertyChanged(nameof(CanUninstallMidiServices));
        OnPropertyChanged(nameof(CanUninstallSteamVr));
        OnPropertyChanged(nameof(CanUninstallHidHide));
    }

    /// <summary>Re-reads the SteamVR card's state after its status flags were pushed in.</summary>
    public void RefreshSteamVrStatus()
    {
        // Only the VR predicate and the SteamVR guard are announced here. The other guards keep
        // their last announced state.
        OnPropertyChanged(nameof(VrSlotsExist));
        OnPropertyChanged(nameof(CanUninstallSteamVr));
    }

    /// <summary>
    /// Each status flag feeding a CanUninstall property re-announces that property, so the
    /// uninstall buttons follow the flag without a manual refresh.
    /// </summary>
    partial void OnIsHidHideInstalledChanged(bool value) => OnPropertyChanged(nameof(CanUninstallHidHide));
    partial void OnIsMidiRuntimeInstalledChanged(bool value) => OnPropertyChanged(nameof(CanUninstallMidiServices));
    partial void OnMidiUninstallerRunningChanged(bool value) => OnPropertyChanged(nameof(CanUninstallMidiServices));
    partial void OnIsSteamVrInstalledChanged(bool value) => OnPropertyChanged(nameof(CanUninstallSteamVr));
    partial void OnIsSteamVrOwnedChanged(bool value) => OnPropertyChanged(nameof(CanUninstallSteamVr));

    /// <summary>Shows that the Strike 7 library was changed on the keyboard-screens card.</summary>
    public void SetColorKeyboardStatusToStrike7() =>
        ColorKeyboardStatus = Strings.Instance.KeyboardScreens_Status_Strike7Changed;

    // ----- Events the main window handles -----

    /// <summary>Raised with the new theme index when the theme choice changes.</summary>
    public event EventHandler<int>? ThemeChanged;

    /// <summary>
    /// The handler receives the new index directly as the event argument.
    /// </summary>
    partial void OnSelectedThemeIndexChanged(int value) => ThemeChanged?.Invoke(this, value);

    /// <summary>
    /// WhitelistChanged is raised by RaiseWhitelistChanged. DjiRemoteHostsChanged is raised by the
    /// add and remove host commands. Neither is raised by LoadFrom.
    /// </summary>
    public event EventHandler? WhitelistChanged;
    public event EventHandler? DjiRemoteHostsChanged;

    /// <summary>Tells the main window the HidHide whitelist was edited.</summary>
    public void RaiseWhitelistChanged() => WhitelistChanged?.Invoke(this, EventArgs.Empty);

    [RelayCommand]
    private void RemoveWhitelistPath(string? path)
    {
        // Remove returns false for a path that is not in the list, so a null or unknown path
        // raises no event.
        if (path != null && HidHideWhitelistPaths.Remove(path))
            RaiseWhitelistChanged();
    }

    [RelayCommand]
    private void AddDjiRemoteHost(string? text)
    {
        // Text that fails normalization is dropped silently, with no event and no message.
        if (text == null || !Common.Input.DjiRemoteHosts.TryNormalize(text, out var key)) return;
        // The cap and the duplicate check both use the normalized key, so two spellings that
        // normalize to the same key count as one entry.
        if (DjiRemoteHosts.Count >= Common.Input.DjiRemoteHosts.MaxHosts || DjiRemoteHosts.Contains(key)) return;
        // The event fires only after a real addition.
        DjiRemoteHosts.Add(key);
        DjiRemoteHostsChanged?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void RemoveDjiRemoteHost(string? key)
    {
        // As with the whitelist, no event is raised unless an entry was really removed.
        if (key != null && DjiRemoteHosts.Remove(key))
            DjiRemoteHostsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Asks the main window to run the first-run tour again.</summary>
    public event EventHandler? ShowTourRequested;
    /// <summary>
    /// Each of these events is raised by the command of the same name with empty arguments. If no
    /// handler is attached, the command does nothing.
    /// </summary>
    public event EventHandler? SaveRequested;
    public event EventHandler? ReloadRequested;
    public event EventHandler? ResetRequested;
    public event EventHandler? OpenSettingsFolderRequested;
    public event EventHandler? AddWhitelistPathRequested;

    public event EventHandler? NewProfileRequested;
    public event EventHandler? SaveAsProfileRequested;
    public event EventHandler? DeleteProfileRequested;
    public event EventHandler? ExportProfileRequested;
    public event EventHandler? ImportProfileRequested;
    public event EventHandler? EditProfileRequested;
    public event EventHandler? LoadProfileRequested;
    public event EventHandler? RevertToDefaultRequested;
    public event EventHandler? BrowseCommunityConfigsRequested;
    public event EventHandler? BrowseStarterProfilesRequested;
    public event EventHandler? ClearWorkshopCacheRequested;
    public event EventHandler? CheckWorkshopUpdatesRequested;

    /// <summary>
    /// These commands have no CanExecute, so each raises its event whenever it is invoked. Whatever
    /// gates them has to read the CanUninstall properties.
    /// </summary>
    public event EventHandler? InstallHidHideRequested;
    public event EventHandler? UninstallHidHideRequested;
    public event EventHandler? UninstallHIDMaestroRequested;
    public event EventHandler? UninstallBthPS3Requested;
    public event EventHandler? InstallSteamVrRequested;
    public event EventHandler? UninstallSteamVrRequested;
    public event EventHandler? InstallMidiRuntimeRequested;
    public event EventHandler? UninstallMidiServicesRequested;
    public event EventHandler? InstallFalconDriverRequested;
    public event EventHandler? OpenFalconDownloadRequested;
    public event EventHandler? PickFalconLibraryRequested;
    public event EventHandler? PickStrike7LibraryRequested;
    public event EventHandler? DownloadStrike7LibraryRequested;
    public event EventHandler? InstallVc2008RuntimeRequested;
    public event EventHandler? TestBatteryNotifyRequested;

    /// <summary>
    /// The RelayCommand attribute generates a command property from each method, named after the
    /// method with Command appended (ShowTour gives ShowTourCommand).
    /// </summary>
    [RelayCommand] private void ShowTour() => ShowTourRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void Save() => SaveRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void Reload() => ReloadRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void Reset() => ResetRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void OpenSettingsFolder() => OpenSettingsFolderRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void AddWhitelistPath() => AddWhitelistPathRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand] private void NewProfile() => NewProfileRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void SaveAsProfile() => SaveAsProfileRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void DeleteProfile() => DeleteProfileRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void ExportProfile() => ExportProfileRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void ImportProfile() => ImportProfileRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void EditProfile() => EditProfileRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void LoadProfile() => LoadProfileRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void RevertToDefault() => RevertToDefaultRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void BrowseCommunityConfigs() => BrowseCommunityConfigsRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void BrowseStarterProfiles() => BrowseStarterProfilesRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void ClearWorkshopCache() => ClearWorkshopCacheRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void CheckWorkshopUpdates() => CheckWorkshopUpdatesRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand] private void InstallHidHide() => InstallHidHideRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void UninstallHidHide() => UninstallHidHideRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void UninstallHIDMaestro() => UninstallHIDMaestroRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void UninstallBthPS3() => UninstallBthPS3Requested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void InstallSteamVr() => InstallSteamVrRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void UninstallSteamVr() => UninstallSteamVrRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void InstallMidiRuntime() => InstallMidiRuntimeRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void UninstallMidiServices() => UninstallMidiServicesRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void InstallFalconDriver() => InstallFalconDriverRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void OpenFalconDownload() => OpenFalconDownloadRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void PickFalconLibrary() => PickFalconLibraryRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void PickStrike7Library() => PickStrike7LibraryRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void DownloadStrike7Library() => DownloadStrike7LibraryRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void InstallVc2008Runtime() => InstallVc2008RuntimeRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void TestBatteryNotify() => TestBatteryNotifyRequested?.Invoke(this, EventArgs.Empty);

    // ----- Settings file -----

    /// <summary>Takes the loaded (or reset) app settings.</summary>
    internal void LoadFrom(AppSettingsData d)
    {
        // Every assignment goes through the generated setter. Any value that differs from the
        // current one fires its change hook: the theme event, the culture switch, the event pump,
        // and the Falcon runtime and library.
        AutoStartEngine = d.AutoStartEngine;
        StartMinimized = d.StartMinimized;
        MinimizeToTray = d.MinimizeToTray;
        CloseToTray = d.CloseToTray;
        AlwaysShowTrayIcon = d.AlwaysShowTrayIcon;
        SelectedThemeIndex = d.SelectedThemeIndex;
        // A missing tag becomes empty, which keeps the system's language rather than changing
        // culture.
        LanguageTag = d.LanguageTag ?? string.Empty;
        PollingRateMs = d.PollingRateMs;
        EnablePollingOnFocusLoss = d.EnablePollingOnFocusLoss;
        EnableAutoProfileSwitching = d.EnableAutoProfileSwitching;
        EnableInputHiding = d.EnableInputHiding;
        KeepHidHideCloaksBetweenLaunches = d.KeepHidHideCloaksBetweenLaunches;
        EnableExternalControl = d.EnableExternalControl;
        EnableCommunityConfigLookup = d.EnableCommunityConfigLookup;
        ShowLegacyWorkshopConfigs = d.ShowLegacyWorkshopConfigs;
        Use2DControllerView = d.Use2DControllerView;
        DiagnosticsLoggingEnabled = d.DiagnosticsLoggingEnabled;
        CheckForUpdatesAutomatically = d.CheckForUpdatesAutomatically;
        InstallUpdatesAutomatically = d.InstallUpdatesAutomatically;
        IncludePreReleaseUpdates = d.IncludePreReleaseUpdates;
        AssignOfferNewDevice = d.AssignOfferNewDevice;
        AssignOfferEmptySlot = d.AssignOfferEmptySlot;
        BatteryNotifyEnabled = d.BatteryNotifyEnabled;
        BatteryNotifyFull = d.BatteryNotifyFull;
        BatteryNotifyThreshold = d.BatteryNotifyThreshold;
        BatteryNotifyRepeatMinutes = d.BatteryNotifyRepeatMinutes;
        BatteryNotifyVibrate = d.BatteryNotifyVibrate;
        HmInactivityDestroyTimeoutSeconds = d.HmInactivityDestroyTimeoutSeconds;
        AnalogKeyboardsEnabled = d.AnalogKeyboardsEnabled;
        KeyboardScreensEnabled = d.KeyboardScreensEnabled;
        GKeysEnabled = d.GKeysEnabled;
        HandheldButtonsEnabled = d.HandheldButtonsEnabled;
        BlissBoxEnabled = d.BlissBoxEnabled;
        NovintFalconEnabled = d.NovintFalconEnabled;
        FlydigiEnhancedProtocol = d.FlydigiEnhancedProtocol;
        // Null strings from the file become empty strings, so these string properties are never
        // null.
        UsioLayout = d.UsioLayout ?? string.Empty;
        // Assigning a changed path here also resolves it and hands it to the Falcon runtime
        // through the hook above.
        FalconLibraryPath = d.FalconLibraryPath ?? string.Empty;
        Strike7LibraryPath = d.Strike7LibraryPath ?? string.Empty;
        SteamVrInstallDir = d.SteamVrInstallDir ?? string.Empty;
        DefaultProfileKeyboardScreenPicture = d.DefaultProfileKeyboardScreenPicture ?? string.Empty;
        DefaultProfileDreamcastPicture = d.DefaultProfileDreamcastPicture ?? string.Empty;

        // The file marks a window never placed with NaN; the window reads -1.
        MainWindowLeft = double.IsFinite(d.MainWindowLeft) ? d.MainWindowLeft : UnsetWindowBound;
        MainWindowTop = double.IsFinite(d.MainWindowTop) ? d.MainWindowTop : UnsetWindowBound;
        // Width and height are copied with no finite check, unlike left and top.
        MainWindowWidth = d.MainWindowWidth;
        MainWindowHeight = d.MainWindowHeight;
        MainWindowState = d.MainWindowState;
        MainWindowFullScreen = d.MainWindowFullScreen;
        FirstRunTourCompleted = d.FirstRunTourCompleted;

        // Refill clears the collection and then adds each non-empty path, raising collection
        // notifications but not WhitelistChanged.
        Refill(HidHideWhitelistPaths, d.HidHideWhitelistPaths);

        Refill(WinUsbOptIns, d.WinUsbOptIns);
        Refill(ICadePads, d.ICadePads);
        // KeyboardTakeovers is a plain List, so it is cleared and refilled in place. It is then
        // handed to the static Apply of the class with the same name, so the loaded takeovers are
        // applied at load.
        KeyboardTakeovers.Clear();
        if (d.KeyboardTakeovers != null) KeyboardTakeovers.AddRange(d.KeyboardTakeovers);
        Common.Input.WinUsbKeyboards.KeyboardTakeovers.Apply(KeyboardTakeovers);
        // Entries are added one at a time, each raising a collection notification.
        // SerialControllersChanged is not raised here.
        SerialControllers.Clear();
        foreach (var entry in d.SerialControllers ?? Array.Empty<Common.Input.SerialControllerEntry>())
            SerialControllers.Add(entry);

        // Hosts are stored as one string separated by semicolons. Empty parts are removed and
        // parts are trimmed. A part that fails normalization, or repeats a key already added, is
        // skipped. For example, "x;;y; x" yields the parts x, y, x and keeps at most two entries.
        DjiRemoteHosts.Clear();
        foreach (var host in (d.DjiRemoteHosts ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            if (Common.Input.DjiRemoteHosts.TryNormalize(host, out var key) && !DjiRemoteHosts.Contains(key))
                DjiRemoteHosts.Add(key);
    }

    /// <summary>Writes the settings into the app settings about to be saved.</summary>
    internal void SaveTo(AppSettingsData d)
    {
        // SaveTo writes back every value LoadFrom reads, so a load followed by a save returns the
        // same settings, apart from the clean-up LoadFrom does.
        d.AutoStartEngine = AutoStartEngine;
        d.StartMinimized = StartMinimized;
        d.MinimizeToTray = MinimizeToTray;
        d.CloseToTray = CloseToTray;
        d.AlwaysShowTrayIcon = AlwaysShowTrayIcon;
        d.SelectedThemeIndex = SelectedThemeIndex;
        d.LanguageTag = LanguageTag;
        d.PollingRateMs = PollingRateMs;
        d.EnablePollingOnFocusLoss = EnablePollingOnFocusLoss;
        d.EnableAutoProfileSwitching = EnableAutoProfileSwitching;
        d.EnableInputHiding = EnableInputHiding;
        d.KeepHidHideCloaksBetweenLaunches = KeepHidHideCloaksBetweenLaunches;
        d.EnableExternalControl = EnableExternalControl;
        d.EnableCommunityConfigLookup = EnableCommunityConfigLookup;
        d.ShowLegacyWorkshopConfigs = ShowLegacyWorkshopConfigs;
        d.Use2DControllerView = Use2DControllerView;
        d.DiagnosticsLoggingEnabled = DiagnosticsLoggingEnabled;
        d.CheckForUpdatesAutomatically = CheckForUpdatesAutomatically;
        d.InstallUpdatesAutomatically = InstallUpdatesAutomatically;
        d.IncludePreReleaseUpdates = IncludePreReleaseUpdates;
        d.AssignOfferNewDevice = AssignOfferNewDevice;
        d.AssignOfferEmptySlot = AssignOfferEmptySlot;
        d.BatteryNotifyEnabled = BatteryNotifyEnabled;
        d.BatteryNotifyFull = BatteryNotifyFull;
        d.BatteryNotifyThreshold = BatteryNotifyThreshold;
        d.BatteryNotifyRepeatMinutes = BatteryNotifyRepeatMinutes;
        d.BatteryNotifyVibrate = BatteryNotifyVibrate;
        d.HmInactivityDestroyTimeoutSeconds = HmInactivityDestroyTimeoutSeconds;
        d.AnalogKeyboardsEnabled = AnalogKeyboardsEnabled;
        d.KeyboardScreensEnabled = KeyboardScreensEnabled;
        d.GKeysEnabled = GKeysEnabled;
        d.HandheldButtonsEnabled = HandheldButtonsEnabled;
        d.BlissBoxEnabled = BlissBoxEnabled;
        d.NovintFalconEnabled = NovintFalconEnabled;
        d.FlydigiEnhancedProtocol = FlydigiEnhancedProtocol;
        d.UsioLayout = UsioLayout;
        d.FalconLibraryPath = FalconLibraryPath;
        d.Strike7LibraryPath = Strike7LibraryPath;
        d.SteamVrInstallDir = SteamVrInstallDir;
        d.DefaultProfileKeyboardScreenPicture = DefaultProfileKeyboardScreenPicture;
        d.DefaultProfileDreamcastPicture = DefaultProfileDreamcastPicture;

        // Bounds are written as held. A window never placed saves -1, and LoadFrom accepts that
        // unchanged because -1 is finite, while NaN in the file is also turned into -1.
        d.MainWindowLeft = MainWindowLeft;
        d.MainWindowTop = MainWindowTop;
        d.MainWindowWidth = MainWindowWidth;
        d.MainWindowHeight = MainWindowHeight;
        d.MainWindowState = MainWindowState;
        d.MainWindowFullScreen = MainWindowFullScreen;
        d.FirstRunTourCompleted = FirstRunTourCompleted;

        // ToArray takes snapshots, so later edits to the collections do not alter the data object
        // being saved.
        d.HidHideWhitelistPaths = HidHideWhitelistPaths.ToArray();
        d.WinUsbOptIns = WinUsbOptIns.ToArray();
        d.ICadePads = ICadePads.ToArray();
        d.KeyboardTakeovers = KeyboardTakeovers.ToArray();
        d.SerialControllers = SerialControllers.ToArray();
        // The host list is joined with the same semicolon that LoadFrom splits on. For example,
        // the entries a and b give "a;b", and an empty list gives an empty string, which loads
        // back as no hosts.
        d.DjiRemoteHosts = string.Join(";", DjiRemoteHosts);
    }

    /// <summary>
    /// A null array counts as empty. Null and empty strings are skipped, but whitespace-only
    /// strings are kept, since the test is IsNullOrEmpty.
    /// </summary>
    private static void Refill(ObservableCollection<string> list, string[]? items)
    {
        list.Clear();
        foreach (var item in items ?? Array.Empty<string>())
            if (!string.IsNullOrEmpty(item))
                list.Add(item);
    }
}
