using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;
using Shell = System.Windows.Shell;
using PadForge.Common;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Resources;
using Strings = PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.ViewModels;
using PadForge.Views;
using Wpf.Ui.Controls;

namespace PadForge
{
    public partial class MainWindow : FluentWindow
    {
        #region Fields

        /// <summary>
        /// Pairs of property-change sources and their handlers, kept so each handler can later be
        /// removed from the same source.
        /// </summary>
        private readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> _navItemHandlers = new();

        /// <summary>
        /// -1 lies outside every slot index.
        /// </summary>
        private int _dragSwapTargetPadIndex = -1;

        private double _cardDragSourcePriorOpacity = 1.0;

        /// <summary>
        /// Zero means the notification is not registered.
        /// </summary>
        private nint _hidNotify = nint.Zero;
        private nint _comPortNotify = nint.Zero;

        /// <summary>
        /// -1 lies before the first step.
        /// </summary>
        private int _tourStep = -1;

        #endregion

        #region Constructor

        public MainWindow()
        {
            // Named XAML elements used throughout the constructor exist only after this call.
            InitializeComponent();

            // Bind FullScreenIcon (outside TitleBar) to TitleBar's ButtonsForeground
            // so it stays in sync when theme changes.
            FullScreenIcon.SetBinding(System.Windows.Controls.TextBlock.ForegroundProperty,
                new Binding(nameof(AppTitleBar.ButtonsForeground)) { Source = AppTitleBar });

            UpdateSteelLayer();

            // First-run panel.
            Loaded += MaybeShowFirstRun;

            // Suppress the TitleBar's synthetic touch→mouse promotion so pen hover or
            // touch can't start a window drag. Caption buttons still work through
            // their Click events.
            AppTitleBar.PreviewTouchDown += (_, e) => e.Handled = true;
            AppTitleBar.PreviewTouchUp   += (_, e) => e.Handled = true;

            // Any click that lands on something other than a focusable control
            // pushes focus back to the main window.
            PreviewMouseDown += MainWindow_PreviewMouseDown_ClearFocus;

            // NavView navigation events
            NavView.SelectionChanged += NavView_SelectionChanged;
            NavView.ItemInvoked      += NavView_ItemInvoked;
            NavView.PaneClosed += (_, _) =>
            {
                // _isCardFading locks out controller-section rebuilds while the nav cards fade.
                // Clearing the running animation first lets the local Opacity of 0 take effect.
                _isCardFading = true;
                foreach (var item in NavView.MenuItems)
                    if (item is NavigationViewItem nvi && IsCardFadeItem(nvi))
                    {
                        nvi.BeginAnimation(OpacityProperty, null);
                        nvi.Opacity = 0;
                    }
                UpdateAllControllerCardMode(compact: true);
                // Timeline: cards hide at 0 ms and start fading in at 200 ms. The fade ends at 400
                // ms, and the lock is released at 420 ms, 20 ms after the fade.
                var delayTimer = new System.Windows.Threading.DispatcherTimer
                    { Interval = TimeSpan.FromMilliseconds(200) };
                delayTimer.Tick += (_, _) =>
                {
                    delayTimer.Stop();
                    foreach (var item in NavView.MenuItems)
                        if (item is NavigationViewItem nvi && IsCardFadeItem(nvi))
                            nvi.BeginAnimation(OpacityProperty,
                                new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)));
                    // Unlock after fade completes, then rebuild if needed
                    var unlockTimer = new System.Windows.Threading.DispatcherTimer
                        { Interval = TimeSpan.FromMilliseconds(220) };
                    unlockTimer.Tick += (_, _) =>
                    {
                        unlockTimer.Stop();
                        _isCardFading = false;
                        // A rebuild flagged as pending while the lock was held runs now, once.
                        if (_rebuildPendingAfterFade)
                        {
                            _rebuildPendingAfterFade = false;
                            RebuildControllerSection();
                        }
                    };
                    unlockTimer.Start();
                };
                delayTimer.Start();
            };
            NavView.PaneOpened += (_, _) =>
            {
                // Mirror of PaneClosed with the full card layout. The same 200/200/220 ms timing
                // applies.
                _isCardFading = true;
                foreach (var item in NavView.MenuItems)
                    if (item is NavigationViewItem nvi && IsCardFadeItem(nvi))
                    {
                        nvi.BeginAnimation(OpacityProperty, null);
                        nvi.Opacity = 0;
                    }
                UpdateAllControllerCardMode(compact: false);
                var delayTimer = new System.Windows.Threading.DispatcherTimer
                    { Interval = TimeSpan.FromMilliseconds(200) };
                delayTimer.Tick += (_, _) =>
                {
                    delayTimer.Stop();
                    foreach (var item in NavView.MenuItems)
                        if (item is NavigationViewItem nvi && IsCardFadeItem(nvi))
                            nvi.BeginAnimation(OpacityProperty,
                                new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)));
                    var unlockTimer = new System.Windows.Threading.DispatcherTimer
                        { Interval = TimeSpan.FromMilliseconds(220) };
                    unlockTimer.Tick += (_, _) =>
                    {
                        unlockTimer.Stop();
                        _isCardFading = false;
                        if (_rebuildPendingAfterFade)
                        {
                            _rebuildPendingAfterFade = false;
                            RebuildControllerSection();
                        }
                    };
                    unlockTimer.Start();
                };
                delayTimer.Start();
            };

            // Mouse fallback: walks up the tree to find the NavigationViewItem
            // ancestor of the click and activates it.
            NavView.PreviewMouseLeftButtonUp += (s, e) =>
            {
                for (DependencyObject? current = e.OriginalSource as DependencyObject;
                     current != null;
                     current = TreeWalk.Parent(current))
                {
                    // Only items carrying a Tag are navigation targets. The walk stops at the
                    // first one found.
                    if (current is NavigationViewItem { Tag: not null } nvi)
                    {
                        ActivateNavItem(nvi);
                        break;
                    }
                }
            };

            // Keyboard fallback: catch Enter and Space on any focused nav item.
            NavView.PreviewKeyDown += (s, e) =>
            {
                // Only unmodified Enter or Space activates an item, so modifier shortcuts pass
                // through.
                if (e.Key is Key.Enter or Key.Space
                    && Keyboard.Modifiers == ModifierKeys.None)
                {
                    var nvi = Keyboard.FocusedElement as NavigationViewItem;
                    if (nvi != null && nvi.Tag is not null)
                    {
                        ActivateNavItem(nvi);
                        e.Handled = true;
                    }
                }
            };

            // Dismiss popup on window move/resize/deactivate
            LocationChanged += (_, _) => CloseControllerPopup();
            SizeChanged += (_, _) => CloseControllerPopup();
            Deactivated += (_, _) => CloseControllerPopup();

            // ViewModel + DataContext
            _viewModel = new MainViewModel();
            DataContext = _viewModel;

            // Wire page views to their sub-VM DataContexts
            DashboardPageView.DataContext = _viewModel.Dashboard;
            DevicesPageView.DataContext = _viewModel.Devices;
            SettingsPageView.DataContext = _viewModel.Settings;
            ProfilesPageView.DataContext = _viewModel.Settings;
            // The pad page starts bound to the first pad, and only when at least one pad exists.
            if (_viewModel.Pads.Count > 0)
                PadPageView.DataContext = _viewModel.Pads[0];

            // Services
            _settingsService = new SettingsService(_viewModel);
            _inputService = new InputService(_viewModel);
            _inputService.SettingsService = _settingsService;

            // Panic hotkey: quiesce all outputs.
            App.PanicQuiesce = () => _inputService.PanicQuiesceOutputs();

            // Recorder
            _recorderService = new RecorderService(_viewModel);

            // Give views direct access to services — bindings handle all data.
            PadPage.Recorder = _recorderService;
            PadPage.InputService = _inputService;

            // Device management — owns assign/unassign/slot lifecycle
            _deviceService = new DeviceService(_viewModel, _settingsService);
            // DeviceService is created after the settings service it depends on, and is handed to
            // the input service before any slot work begins.
            _inputService.DeviceAssignments = _deviceService;
            WireOnScreenKeyboards();
            WireScreenOverlays();

            DevicesPage.InputService = _inputService;
            SettingsPage.InputService = _inputService;
            ProfilesPageView.InputService = _inputService;
            ProfilesPageView.OnShortcutsChanged = SaveProfileShortcuts;
            ProfilesPageView.ImportProfileFile = ImportProfileFromFile;
            ProfilesPageView.Recorder = _recorderService;

            // Battery notifications come from the tray.
            _inputService.ShowNotification = ShowTrayBalloon;

            // Toggle main window visibility (global hotkey — restore from tray or minimize)
            _inputService.ToggleMainWindow = () =>
            {
                // Invoke runs the toggle synchronously on the UI thread, so the hotkey caller
                // waits until it finishes.
                Dispatcher.Invoke(() =>
                {
                    var hWnd = new WindowInteropHelper(this).Handle;
                    bool visible = IsVisible;
                    if (!visible)
                    {
                        // Hotkey fired while hidden: restore from tray and bring to foreground.
                        RestoreFromTray();
                        ForceToForeground(hWnd);
                    }
                    else if (WindowState == WindowState.Minimized || !IsActive)
                    {
                        // Show if minimized, or pull to foreground if visible but not focused.
                        if (_isFullScreen)
                        {
                            WindowStyle = WindowStyle.None;
                            WindowState = WindowState.Maximized;
                        }
                        else
                        {
                            WindowState = WindowState.Normal;
                        }
                        Activate();
                        ForceToForeground(hWnd);
                    }
                    else if (_viewModel.Settings.MinimizeToTray)
                    {
                        Hide();
                        // The tray icon is shown so the hidden window stays reachable.
                        _notifyIcon.Visible = true;
                    }
                    else
                    {
                        WindowState = WindowState.Minimized;
                    }
                });
            };

            // Toggle the VCs-disabled mode (global hotkey): if any slot is live,
            // disable all created slots; otherwise enable them all.
            _inputService.ToggleVCsDisabled = () =>
            {
                Dispatcher.Invoke(() =>
                {
                    bool anyLive = false;
                    // Both loops cover slot indices 0 to 15 and touch only created slots.
                    for (int i = 0; i < 16; i++)
                    {
                        if (SettingsManager.SlotCreated[i] && SettingsManager.SlotEnabled[i])
                        {
                            anyLive = true;
                            break;
                        }
                    }

                    // If any slot is live, every slot is disabled. Otherwise every slot is
                    // enabled. For example, slot 0 on and slot 3 off gives anyLive true: both end
                    // off, and only slot 0 gets a SetSlotEnabled call, because slot 3 already
                    // matches.
                    bool enable = !anyLive;
                    for (int i = 0; i < 16; i++)
                    {
                        if (SettingsManager.SlotCreated[i] &&
                            SettingsManager.SlotEnabled[i] != enable)
                        {
                            _deviceService.SetSlotEnabled(i, enable);
                        }
                    }
                    RefreshSlotPowerViews();
                });
            };

            // Push per-kind slot/device predicates into the Settings view model.
            _viewModel.Settings.HasAnyMidiSlots = () =>
                SettingsManager.HasCreatedSlotOfType(VirtualControllerType.Midi);
            _viewModel.Settings.HasAnyVrSlots   = () =>
                SettingsManager.HasCreatedSlotOfType(VirtualControllerType.VrController);
            _viewModel.Settings.HasAnyHidHideDevices = () =>
            {
                var coll = SettingsManager.UserDevices;
                if (coll == null) return false;

                // The device collection is enumerated under its SyncRoot so it cannot change
                // mid-loop.
                lock (coll.SyncRoot)
                {
                    foreach (var ud in coll.Items)
                        if (ud.HidHideEnabled) return true;
                }

                return false;
            };

            // Settings actions
            _viewModel.StartEngineRequested += (s, e) =>
            {
                _inputService.Start();
            };

            _viewModel.StopEngineRequested += (s, e) =>
            {
                _inputService.Stop();
            };

            _viewModel.Settings.SaveRequested += (s, e) =>
            {
                _settingsService.Save(announce: true);
                // With no profile loaded, the saved settings are the default, so the default
                // snapshot is refreshed. With a profile active, the snapshot is left alone.
                if (SettingsManager.ActiveProfileId == null)
                    _inputService.RefreshDefaultSnapshot();
                // Apply HidHide device hiding if HidHide is installed.
                _inputService.ApplyDeviceHiding();
            };

            // Auto-save: refresh the default snapshot when no profile is loaded.
            _settingsService.AutoSaved += (s, e) =>
            {
                if (SettingsManager.ActiveProfileId == null)
                    _inputService.RefreshDefaultSnapshot();
                _inputService.ApplyAutomaticDeviceHiding();
            };

            _viewModel.Settings.ReloadRequested += (s, e) =>
            {
                _settingsService.Reload();
                _inputService.RefreshDeviceList();
                // Shortcuts are cleared before reloading so the reload doesn't append duplicates.
                _viewModel.Settings.ProfileShortcuts.Clear();
                LoadProfileShortcuts();
            };

            _viewModel.Settings.ResetRequested += (s, e) =>
            {
                // Navigate to Dashboard before rebuilding NavView.
                if (_viewModel.SelectedPadIndex >= 0)
                    SelectNavItemByTag("Dashboard");

                // Tear down all slot runtime state before wiping settings.
                for (int i = SettingsManager.MaxSlots - 1; i >= 0; i--)
                {
                    if (SettingsManager.SlotCreated[i])
                    {
                        // wasHmVc is read before DeleteSlot, so it reflects the slot as it
                        // existed.
                        bool wasHmVc = _inputService.IsHmVcAt(i);
                        var info = _deviceService.DeleteSlot(i);
                        _inputService.OnSlotDeleted(i, info.Type, info.OldGroupPosition, wasHmVc);
                    }
                }

                _settingsService.ResetToDefaults();
                // The defaults keep no shortcuts: the page's list goes too, so no edit saves it back.
                _viewModel.Settings.ProfileShortcuts.Clear();

                // Release stale HidHide cloaks now that no slots or profile remain.
                _inputService.PurgeStaleHidHideCloaks();
                _inputService.ApplyDeviceHiding();
                _viewModel.Devices.RefreshSlotButtons();
                _inputService.RefreshDeviceList();
                _viewModel.RefreshNavControllerItems();
            };

            _viewModel.Settings.OpenSettingsFolderRequested += OnOpenSettingsFolder;
            _viewModel.Settings.ThemeChanged += OnThemeChanged;
            _viewModel.Settings.ShowTourRequested += (s, e) => StartFirstRunTour();

            _viewModel.Settings.NewProfileRequested += OnNewProfile;
            _viewModel.Settings.SaveAsProfileRequested += OnSaveAsProfile;
            _viewModel.Settings.DeleteProfileRequested += OnDeleteProfile;
            _viewModel.Settings.ExportProfileRequested += OnExportProfile;
            _viewModel.Settings.ImportProfileRequested += OnImportProfile;
            _viewModel.Settings.EditProfileRequested += OnEditProfile;
            _viewModel.Settings.LoadProfileRequested += OnLoadProfile;
            _viewModel.Settings.RevertToDefaultRequested += OnRevertToDefault;
            _viewModel.Settings.BrowseCommunityConfigsRequested += OnBrowseCommunityConfigs;
            _viewModel.Settings.BrowseStarterProfilesRequested += OnBrowseStarterProfiles;
            _viewModel.Settings.ClearWorkshopCacheRequested += OnClearWorkshopCache;
            _viewModel.Settings.CheckWorkshopUpdatesRequested += OnCheckWorkshopUpdates;

            // Registry-backed settings and auto-save.
            _viewModel.Settings.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(SettingsViewModel.StartAtLogin))
                    StartupHelper.SetStartupEnabled(_viewModel.Settings.StartAtLogin);
                if (e.PropertyName == nameof(SettingsViewModel.DiagnosticsLoggingEnabled))
                    DiagnosticsLogControl.Apply(_viewModel.Settings.DiagnosticsLoggingEnabled);
                if (e.PropertyName == nameof(SettingsViewModel.FlydigiEnhancedProtocol))
                    PadForge.Common.Input.InputManager.ApplyFlydigiEnhancedProtocol(_viewModel.Settings.FlydigiEnhancedProtocol);
                if (e.PropertyName == nameof(SettingsViewModel.KeyboardScreensEnabled))
                    _inputService?.KeyboardScreensSwitched(_viewModel.Settings.KeyboardScreensEnabled);
                if (e.PropertyName == nameof(SettingsViewModel.Use2DControllerView))
                    PadPageView.ControllerView.Enabled = _viewModel.Settings.Use2DControllerView;
                // The icon follows this setting only while the window is shown. While hidden to
                // the tray it stays visible.
                if (e.PropertyName == nameof(SettingsViewModel.AlwaysShowTrayIcon) && _notifyIcon is not null && IsVisible)
                    _notifyIcon.Visible = _viewModel.Settings.AlwaysShowTrayIcon;

                // Only the properties listed here trigger auto-save. A new persisted setting must
                // be added to this list or it won't be saved on change.
                switch (e.PropertyName)
                {
                case nameof(SettingsViewModel.SelectedThemeIndex):
                case nameof(SettingsViewModel.AlwaysShowTrayIcon):
                case nameof(SettingsViewModel.AutoStartEngine):
                case nameof(SettingsViewModel.BlissBoxEnabled):
                case nameof(SettingsViewModel.MinimizeToTray):
                case nameof(SettingsViewModel.StartMinimized):
                case nameof(SettingsViewModel.CloseToTray):
                case nameof(SettingsViewModel.CheckForUpdatesAutomatically):
                case nameof(SettingsViewModel.InstallUpdatesAutomatically):
                case nameof(SettingsViewModel.EnableCommunityConfigLookup):
                case nameof(SettingsViewModel.IncludePreReleaseUpdates):
                case nameof(SettingsViewModel.EnablePollingOnFocusLoss):
                case nameof(SettingsViewModel.DiagnosticsLoggingEnabled):
                case nameof(SettingsViewModel.ShowLegacyWorkshopConfigs):
                case nameof(SettingsViewModel.StartAtLogin):
                case nameof(SettingsViewModel.GKeysEnabled):
                case nameof(SettingsViewModel.PollingRateMs):
                case nameof(SettingsViewModel.HmInactivityDestroyTimeoutSeconds):
                case nameof(SettingsViewModel.EnableInputHiding):
                case nameof(SettingsViewModel.BatteryNotifyFull):
                case nameof(SettingsViewModel.HandheldButtonsEnabled):
                case nameof(SettingsViewModel.BatteryNotifyThreshold):
                case nameof(SettingsViewModel.AnalogKeyboardsEnabled):
                case nameof(SettingsViewModel.KeyboardScreensEnabled):
                case nameof(SettingsViewModel.AssignOfferNewDevice):
                case nameof(SettingsViewModel.AssignOfferEmptySlot):
                case nameof(SettingsViewModel.BatteryNotifyEnabled):
                case nameof(SettingsViewModel.BatteryNotifyVibrate):
                case nameof(SettingsViewModel.BatteryNotifyRepeatMinutes):
                case nameof(SettingsViewModel.EnableAutoProfileSwitching):
                case nameof(SettingsViewModel.KeepHidHideCloaksBetweenLaunches):
                case nameof(SettingsViewModel.FlydigiEnhancedProtocol):
                case nameof(SettingsViewModel.NovintFalconEnabled):
                case nameof(SettingsViewModel.Use2DControllerView):
                case nameof(SettingsViewModel.EnableExternalControl):
                case nameof(SettingsViewModel.SteamVrInstallDir):
                    _settingsService.MarkDirty();
                    break;
                }
            };

            // Dashboard settings: auto-save via MarkDirty.
            _viewModel.Dashboard.PropertyChanged += (s, e) =>
            {
                // Same rule as the Settings list: a Dashboard property missing from this switch is
                // not auto-saved.
                switch (e.PropertyName)
                {
                case nameof(DashboardViewModel.EnableDsuMotionServer):
                case nameof(DashboardViewModel.HeadTrackingFreeTrack):
                case nameof(DashboardViewModel.SelectedOpenXrRuntime):
                case nameof(DashboardViewModel.HeadTrackingRangeRoll):
                case nameof(DashboardViewModel.EnableTouchpadOverlay):
                case nameof(DashboardViewModel.TouchpadOverlayHeight):
                case nameof(DashboardViewModel.DsuMotionServerPort):
                case nameof(DashboardViewModel.EnableGameModServer):
                case nameof(DashboardViewModel.EnableGameTelemetry):
                case nameof(DashboardViewModel.TouchpadOverlayLeft):
                case nameof(DashboardViewModel.GameTelemetryFormat):
                case nameof(DashboardViewModel.HeadTrackingEnabled):
                case nameof(DashboardViewModel.HeadTrackingUdpPort):
                case nameof(DashboardViewModel.EnableWebController):
                case nameof(DashboardViewModel.GameModServerPort):
                case nameof(DashboardViewModel.GameModDsxStandIn):
                case nameof(DashboardViewModel.GameTelemetryPort):
                case nameof(DashboardViewModel.TwitchChatChannel):
                case nameof(DashboardViewModel.WebControllerPort):
                case nameof(DashboardViewModel.EnableMenuOverlay):
                case nameof(DashboardViewModel.GameTelemetryCustomFormat):
                case nameof(DashboardViewModel.HeadTrackingRotationRange):
                case nameof(DashboardViewModel.GameTelemetryForwardPort):
                case nameof(DashboardViewModel.GameTelemetryFullSpeed):
                case nameof(DashboardViewModel.HeadTrackingRangePitch):
                case nameof(DashboardViewModel.TouchpadOverlayOpacity):
                case nameof(DashboardViewModel.TouchpadOverlayMonitor):
                case nameof(DashboardViewModel.EnableShiftLayerFlyout):
                case nameof(DashboardViewModel.GameTelemetryFormats):
                case nameof(DashboardViewModel.HeadTrackingRangeYaw):
                case nameof(DashboardViewModel.TouchpadOverlayWidth):
                case nameof(DashboardViewModel.EnableProfileOverlay):
                case nameof(DashboardViewModel.EnableTwitchChat):
                case nameof(DashboardViewModel.EnableRemoteLink):
                case nameof(DashboardViewModel.TwitchChatClaimApprovalIndex):
                case nameof(DashboardViewModel.HeadTrackingTranslationRange):
                case nameof(DashboardViewModel.EnableWebControllerPlainHttp):
                case nameof(DashboardViewModel.HeadTrackingOpenXr):
                case nameof(DashboardViewModel.HeadTrackingRangeX):
                case nameof(DashboardViewModel.HeadTrackingRangeY):
                case nameof(DashboardViewModel.HeadTrackingRangeZ):
                case nameof(DashboardViewModel.TouchpadOverlayTop):
                case nameof(DashboardViewModel.WebControllerPlainHttpPort):
                case nameof(DashboardViewModel.WebControllerPlainHttpLocalOnly):
                case nameof(DashboardViewModel.WebControllerAccessCode):
                case nameof(DashboardViewModel.AutoReconnect):
                case nameof(DashboardViewModel.RemoteLinkPort):
                case nameof(DashboardViewModel.ScreenOverlays):
                    _settingsService.MarkDirty();
                    break;
                }
            };
            // The chat command words are saved with the settings.
            PadForge.Common.Input.Twitch.ChatCommandRegistry.RegistryChanged += (_, _) => _settingsService.MarkDirty();

            // Install HidHide button
            _viewModel.Settings.InstallHidHideRequested += async (s, e) =>
            {
                await RunDriverOperationAsync(
                    Strings.Strings.Instance.Status_InstallingHidHide,
                    DriverInstaller.InstallHidHide,
                    RefreshHidHideStatus);
            };

            // Uninstall HidHide button - removes HidHide driver
            _viewModel.Settings.UninstallHidHideRequested += async (s, e) =>
            {
                await RunDriverOperationAsync(
                    Strings.Strings.Instance.Status_UninstallingHidHide,
                    DriverInstaller.UninstallHidHide,
                    RefreshHidHideStatus);
            };

            // Uninstall HIDMaestro button - removes HIDMaestro driver stack
            _viewModel.Settings.UninstallHIDMaestroRequested += async (s, e) =>
            {
                await UninstallHIDMaestroAsync();
            };

            // Uninstall BthPS3 button
            _viewModel.Settings.UninstallBthPS3Requested += async (s, e) =>
            {
                await UninstallBthPS3Async();
            };

            // Add whitelist path button - opens file dialog
            _viewModel.Settings.AddWhitelistPathRequested += (s, e) =>
            {
                var dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = Strings.Strings.Instance.FileDialog_SelectWhitelist,
                    Filter = Strings.Strings.Instance.FileDialog_ExeFilter,
                    CheckFileExists = true
                };
                if (dialog.ShowDialog(this) == true)
                {
                    var path = dialog.FileName;
                    // Paths are compared ignoring case, so a path already listed in different
                    // casing is not added again. The change event is raised only on an actual add.
                    if (!_viewModel.Settings.HidHideWhitelistPaths.Contains(path, StringComparer.OrdinalIgnoreCase))
                    {
                        _viewModel.Settings.HidHideWhitelistPaths.Add(path);
                        _viewModel.Settings.RaiseWhitelistChanged();
                    }
                }
            };

            // Whitelist modified - refresh HidHide
            _viewModel.Settings.WhitelistChanged += (s, e) =>
            {
                _inputService?.ApplyDeviceHiding();
                _settingsService?.MarkDirty();
            };

            // Serial-port controller allowlist modified - open/close the live ports.
            _viewModel.Settings.SerialControllersChanged += (s, e) =>
            {
                PadForge.Common.Input.InputManager.ApplySerialControllers(_viewModel.Settings.SerialControllers);
                _settingsService?.MarkDirty();
            };

            // DJI remote host list modified.
            _viewModel.Settings.DjiRemoteHostsChanged += (s, e) =>
            {
                PadForge.Common.Input.InputManager.ApplyDjiRemoteHosts(_viewModel.Settings.DjiRemoteHosts);
                _settingsService?.MarkDirty();
            };

            // Install SteamVR driver.
            _viewModel.Settings.InstallSteamVrRequested += async (s, e) =>
            {
                _viewModel.SetStatus(Strings.Strings.Instance.Status_DownloadingSteamVR, isBusy: true);
                DriverOverlayText.Text = Strings.Strings.Instance.Status_DownloadingInstallingSteamVR;
                DriverOverlay.Visibility = Visibility.Visible;
                try
                {
                    await DriverInstaller.InstallSteamVRAsync(_viewModel.Settings.SteamVrInstallDir);
                    _viewModel.StatusText = Strings.Strings.Instance.Common_Ready;
                }
                catch (Exception ex)
                {
                    LogDriverFailure(ex);
                    _viewModel.SetStatus(string.Format(Strings.Strings.Instance.Status_SteamVRInstallFailed_Format, DescribeDriverFailure(ex)), isError: true);
                }
                finally
                {
                    // The overlay is hidden and the status refreshed whether the install succeeded
                    // or failed.
                    DriverOverlay.Visibility = Visibility.Collapsed;
                    RefreshMidiServicesStatus();
                }
            };

            // Uninstall SteamVR driver. Refused while vrserver is running.
            _viewModel.Settings.UninstallSteamVrRequested += async (s, e) =>
            {
                if (ProcessPresence.RunningAmong("vrserver").Count > 0)
                {
                    _viewModel.SetStatus(Strings.Strings.Instance.Status_SteamVRRunningCloseFirst, isError: true);
                    return;
                }
                var ownedDir = DriverInstaller.GetOwnedSteamVrDir();
                // With no owned install directory there is nothing to remove. The status is
                // refreshed and no dialog is shown.
                if (ownedDir == null) { RefreshMidiServicesStatus(); return; }
                var go = ConfirmDialog.Show(this,
                    Strings.Strings.Instance.Settings_SteamVRUninstall_Title,
                    string.Format(Strings.Strings.Instance.Settings_SteamVRUninstallConfirm_Message, ownedDir),
                    Strings.Strings.Instance.Common_Uninstall);
                if (!go) return;
                await RunDriverOperationAsync(
                    Strings.Strings.Instance.Status_UninstallingSteamVR,
                    DriverInstaller.UninstallSteamVR,
                    RefreshMidiServicesStatus);
            };

            // Install MIDI runtime, then switch the MIDI API.
            _viewModel.Settings.InstallMidiRuntimeRequested += async (s, e) =>
            {
                await RunDriverOperationAsync(
                    Strings.Strings.Instance.Status_DownloadingInstallingMidi,
                    () => MidiRuntimeSwitch.RunInstall(
                        DriverInstaller.InstallMidiRuntime,
                        () => _inputService?.SwitchMidiApi()),
                    RefreshMidiServicesStatus);
            };

            // Uninstall the MIDI services bundle. A confirm leads when it can't be reversed.
            _viewModel.Settings.UninstallMidiServicesRequested += async (s, e) =>
            {
                // The confirmation dialog appears only for an irreversible uninstall. If the user
                // declines, nothing runs.
                if (DriverInstaller.MidiUninstallIsIrreversible(DriverInstaller.FindMidiRuntime().Kind) &&
                    !ConfirmDialog.Show(this,
                        Strings.Strings.Instance.Settings_MidiUninstallBundle_Title,
                        Strings.Strings.Instance.Settings_MidiUninstallBundleConfirm_Message,
                        Strings.Strings.Instance.Common_Uninstall))
                    return;
                await RunDriverOperationAsync(
                    Strings.Strings.Instance.Status_UninstallingMidi,
                    () => MidiRuntimeSwitch.RunUninstall(
                        () => { Task? ah; return (DriverInstaller.UninstallMidiRuntime(out ah), ah); },
                        // Shut MIDI inputs down before the uninstall ...
                        () => _inputService?.ShutdownMidiInputs(),
                        // ... and resume them afterwards.
                        () => _inputService?.ResumeMidiInputs(),
                        () => Dispatcher.BeginInvoke(new Action(RefreshMidiServicesStatus))),
                    RefreshMidiServicesStatus);
            };

            WireKeyboardScreens();
            WireFalcon();

            // Device management events
            _deviceService.WireEvents();
            _deviceService.DeviceAssignmentChanged += (s, e) =>
            {
                _inputService.RefreshAfterDeviceAssignmentChange();
            };
            _deviceService.DeviceHidingStateChanged += (s, e) =>
            {
                _inputService.ApplyDeviceHiding();
                _inputService.RefreshMappingDropdowns();
                // Refresh the driver banner state.
                _viewModel.Settings.RefreshDriverGuards();
            };

            _deviceService.NavigateToSlotRequested += (s, slotIndex) =>
            {
                NavigateToSlot(slotIndex);
            };

            // Slot inactivity timeout — handled on the UI thread.
            _inputService.SlotInactivityTimedOut += (s, padIndex) =>
            {
                Dispatcher.BeginInvoke(() => _inputService.OnSlotInactivityTimedOut(padIndex));
            };

            // Devices tab commands
            _viewModel.Devices.RefreshRequested += (s, e) =>
            {
                _inputService.RefreshDeviceList();
                _viewModel.StatusText = Strings.Strings.Instance.Status_DeviceListRefreshed;
            };

            _viewModel.Devices.DriverBindRequested += async (s, e) =>
            {
                await SwitchDriverAsync(bind: true);
            };

            _viewModel.Devices.ICadeModeRequested += (s, asPad) => SetICadeMode(asPad);

            _viewModel.Devices.UsioLayoutRequested += (s, layout) => SetUsioLayout(layout);

            _viewModel.Devices.BlissBoxActionRequested += async (sender, action) =>
                await OnBlissBoxActionAsync(action);

            _viewModel.Devices.DriverRestoreRequested += async (s, e) =>
            {
                await SwitchDriverAsync(bind: false);
            };

            _viewModel.Devices.PairRequested += (s, e) =>
            {
                var dialog = new PairDeviceDialog(_viewModel.Settings) { Owner = this };
                dialog.ShowDialog();

                // ShowDialog blocks until the dialog closes. Wii controllers are rescanned only if
                // one was paired, but the device list is refreshed either way.
                if (dialog.PairedWii)
                    _inputService.RescanWiiControllers();

                _inputService.RefreshDeviceList();
                _viewModel.StatusText = Strings.Strings.Instance.Status_DeviceListRefreshed;
            };

            // Start SDL pump timer.
            _sdlPumpTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _sdlPumpTimer.Tick += (s, e) => _inputService.PumpSdlEvents();
            _sdlPumpTimer.Start();

            // Automatic profile switching follows the program in the foreground, once a second.
            var autoProfileTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            autoProfileTimer.Tick += (s, e) => _inputService.CheckAutoProfileSwitch();
            autoProfileTimer.Start();

            // Wire per-pad events (tests, calibration, recording).
            foreach (var pad in _viewModel.Pads)
            {
                // Assign offer accepted — assign the device to this slot.
                pad.AssignOfferAccepted += (s, guid) =>
                {
                    if (s is PadViewModel pvm)
                        _deviceService.AssignDeviceToSlot(guid, pvm.PadIndex);
                };

                // Test Force Feedback.
                pad.TestRumbleRequested += (s, e) =>
                {
                    if (s is PadViewModel pvm)
                        _inputService.SendTestRumble(pvm.PadIndex, pvm.SelectedMappedDevice?.InstanceGuid);
                };

                // Per-motor tests (left vs right).
                pad.TestLeftMotorRequested += (s, e) =>
                {
                    if (s is PadViewModel pvm)
                        _inputService.SendTestRumble(pvm.PadIndex, null, testLeft: true, testRight: false);
                };
                pad.TestRightMotorRequested += (s, e) =>
                {
                    if (s is PadViewModel pvm)
                        _inputService.SendTestRumble(pvm.PadIndex, null, testLeft: false, testRight: true);
                };

                // Impulse trigger tests (left / right).
                pad.TestLeftImpulseTriggerRequested += (s, e) =>
                {
                    if (s is PadViewModel pvm)
                        _inputService.SendTestImpulseTrigger(pvm.PadIndex, pvm.SelectedMappedDevice?.InstanceGuid, testLeft: true, testRight: false);
                };
                pad.TestRightImpulseTriggerRequested += (s, e) =>
                {
                    if (s is PadViewModel pvm)
                        _inputService.SendTestImpulseTrigger(pvm.PadIndex, pvm.SelectedMappedDevice?.InstanceGuid, testLeft: false, testRight: true);
                };

                // Gyro: re-run calibration for the selected mapped device.
                pad.GyroCalibrateRequested += async (s, e) =>
                {
                    if (s is not PadViewModel pvm) return;
                    var selectedMapped = pvm.SelectedMappedDevice;
                    if (selectedMapped is null || selectedMapped.InstanceGuid == Guid.Empty) return;
                    var ud = SettingsManager.FindDeviceByInstanceGuid(selectedMapped.InstanceGuid);
                    if (ud is null || !ud.HasGyro) return;

                    var proxyDeviceGuid = SettingsManager.ResolveProxyDeviceGuid(pvm.PadIndex);
                    // When the slot resolves to a proxy device, the pad config is looked up under
                    // the proxy's GUID. Calibration itself still runs against the selected
                    // device's GUID.
                    var padCfg = proxyDeviceGuid != Guid.Empty
                        ? (SettingsManager.FindSettingByInstanceGuidAndSlot(proxyDeviceGuid, pvm.PadIndex)?.GetPadSetting())
                        : (SettingsManager.FindSettingByInstanceGuidAndSlot(ud.InstanceGuid, pvm.PadIndex)?.GetPadSetting());
                    if (padCfg is null) return;

                    // The current label is kept so it can be restored after the transient status.
                    var label = pvm.GyroCalibrationLabel;
                    pvm.GyroCalibrationLabel = Strings.Strings.Instance.Calibration_Recentering;
                    string result;
                    // Clamp to >=1 s so the measurement is never negative.
                    double rigDurationSec = Math.Max(1.0, SettingsManager.GyroCalibrationPeriod);
                    try
                    {
                        // Calibration runs on a pool thread. An exception from it resurfaces at
                        // the await and is handled by the catch below.
                        result = await Task.Run(() => GryoCalibration.CalibrateRig(ud.InstanceGuid, padCfg));
                        // The measurement is recorded only when calibration returned without
                        // throwing.
                        _inputService.RecordGyroCalibrationMeasurement(ud.InstanceGuid, rigDurationSec);
                    }
                    // A failed recenter drops the live rig calibration before surfacing the failure.
                    catch (Exception ex)
                    {
                        _inputService.ResetRigCalibrationForFailedReset(pvm.PadIndex, padCfg);
                        FormattedStatus.CalibrationFailed(pvm, ex);
                        return;
                    }
                    // Success is detected by finding the localized success string in the result
                    // text, ignoring case. Any other text is treated as a failure.
                    if (result.Contains(Strings.Strings.Instance.Calibration_Success, StringComparison.OrdinalIgnoreCase))
                    {
                        _inputService.ArmGyroAutoCalibrationCooldown();
                        // The status shows half the rig duration. For example, a 4 s period
                        // formats 2.0.
                        FormattedStatus.SetTimed(pvm, "Status_Calibrating_Seconds_Format", 6, rigDurationSec / 2.0);
                        pvm.BeginGyroPostCalCooldown(rigDurationSec);
                    }
                    else
                    {
                        FormattedStatus.SetTimed(pvm, "Calibration_Failed_Format", 6, result);
                    }
                    // Restore the previous label after the 6-second transient.
                    _ = Task.Run(async () =>
                    {
                        // 6300 ms is the 6 s status plus 300 ms. The label is set through the
                        // dispatcher because this continuation runs on a pool thread.
                        await Task.Delay(6300);
                        Dispatcher.BeginInvoke(() => pvm.GyroCalibrationLabel = label);
                    });
                };

                // Reset calibration: drops the calibration for this slot's device
                // and queues automatic recalibration.
                pad.GyroResetCalibrationRequested += (s, e) =>
                {
                    if (s is not PadViewModel pvm) return;
                    var selectedMapped = pvm.SelectedMappedDevice;
                    if (selectedMapped is null || selectedMapped.InstanceGuid == Guid.Empty) return;
                    var ud = SettingsManager.FindDeviceByInstanceGuid(selectedMapped.InstanceGuid);
                    if (ud is null || !ud.HasGyro) return;

                    var padCfg = SettingsManager.FindSettingByInstanceGuidAndSlot(selectedMapped.InstanceGuid, pvm.PadIndex)?.GetPadSetting();
                    if (padCfg is null) return;

                    // Invalidate any in-flight label hold so the reset isn't reverted.
                    pvm.GyroCalibrationGeneration++;
                    // A hold set to DateTime.MaxValue is left in place. Any finite hold is ended.
                    if (pvm.GyroCalibrationLabelHoldUntilUtc != DateTime.MaxValue)
                        pvm.GyroCalibrationLabelHoldUntilUtc = DateTime.MinValue;
                    _inputService.GyroCalibrator.ResetCalibration(padCfg);
                    // Clear the auto-calibration latch so the next still period
                    // re-runs calibration for this device.
                    _inputService.ClearGyroAutoCalibLatch(ud.InstanceGuid, pvm.PadIndex);
                    pvm.GyroCalibrationLabel = Strings.Strings.Instance.Settings_GyroNeverCalibrated;
                    // Auto-calibration is requested only after the latch is cleared, so it will
                    // run for this device again.
                    _inputService.RequestGyroAutoCalibration();
                };

                // Engage button: press-once capture.
                pad.GyroAimEngageRecordRequested += (s, e) =>
                {
                    if (s is not PadViewModel pvm) return;
                    // Engage-button recorders toggle. A second click while recording cancels. The
                    // callback clears the flag, stores a null descriptor or device as an empty
                    // string, and marks settings dirty.
                    if (pvm.GyroAimEngageRecording)
                    {
                        _recorderService.CancelRecording();
                        pvm.GyroAimEngageRecording = false;
                        return;
                    }
                    pvm.GyroAimEngageRecording = true;
                    _recorderService.StartRecordingFreeform(pvm.PadIndex, (deviceGuid, descriptor) =>
                    {
                        pvm.GyroAimEngageButton = descriptor ?? "";
                        pvm.GyroAimEngageDeviceGuid = deviceGuid ?? "";
                        pvm.GyroAimEngageRecording = false;
                        _settingsService.MarkDirty();
                    });
                };

                // Menu host-button recording; clicking again cancels.
                pad.MenuHostRecordRequested += (s, e) =>
                {
                    if (s is not PadViewModel pvm) return;
                    var menu = pvm.SelectedMenu;
                    if (menu is null) return;
                    if (menu.HostRecording)
                    {
                        _recorderService.CancelRecording();
                        menu.HostRecording = false;
                        return;
                    }
                    var recTarget = menu.PendingRecordTarget;
                    // The target is captured at click time, so the recorded value goes to the row
                    // that was pending when recording started. The callback returns whether the
                    // recorder actually started.
                    menu.BeginRecordAfterStart(recTarget, () =>
                    {
                        _recorderService.StartRecordingFreeform(pvm.PadIndex, (deviceGuid, descriptor) =>
                        {
                            menu.HostRecording = false;
                            if (menu.TryApplyRecorded(recTarget, descriptor))
                                _settingsService.MarkDirty();
                        });
                        return _recorderService.IsRecording;
                    });
                };

                pad.MenuKeyboardRecordRequested += (s, row) =>
                {
                    if (s is not PadViewModel pvm) return;
                    var menu = pvm.SelectedMenu;
                    if (menu is null || row is null) return;

                    // This is read before the cancel block below clears RecordingKeyboardRow.
                    // Clicking the row that is already recording, outside Map All, only stops it.
                    // Clicking any other row stops the current recording and starts the new one.
                    bool wasTogglingThisRow = menu.RecordingKeyboardRow is { } active
                                              && ReferenceEquals(active, row)
                                              && !menu.KeyboardMapAllActive;

                    if (menu.RecordingKeyboardRow is not null || menu.HostRecording)
                    {
                        _recorderService.CancelRecording();
                        menu.HostRecording = false;
                        menu.RecordingKeyboardRow = null;
                        menu.KeyboardMapAllActive = false;
                        if (wasTogglingThisRow) return;
                    }
                    RecordKeyboardRow(pvm, menu, row, isMapAll: false);
                };

                // The pad page's open button opens the keyboard menu on its slot at the engine's next poll.
                pad.MenuOpenRequested += (s, menu) =>
                {
                    if (s is PadViewModel pvm) _inputService?.Engine?.Osk.Open(pvm.PadIndex, menu.MenuId);
                };

                pad.MenuKeyboardMapAllRequested += (s, e) =>
                {
                    if (s is not PadViewModel pvm) return;
                    var menu = pvm.SelectedMenu;
                    if (menu is null || !menu.IsKeyboard) return;

                    // Any active recording makes this click a cancel only. A new Map All never
                    // starts in the same click.
                    if (menu.KeyboardMapAllActive || menu.RecordingKeyboardRow is not null || menu.HostRecording)
                    {
                        _recorderService.CancelRecording();
                        menu.HostRecording = false;
                        menu.RecordingKeyboardRow = null;
                        menu.KeyboardMapAllActive = false;
                        return;
                    }
                    // With no keyboard rows there is nothing to map. Map All always begins at the
                    // first row.
                    if (menu.KeyboardControlRows.Count == 0) return;
                    RecordKeyboardRow(pvm, menu, menu.KeyboardControlRows[0], isMapAll: true);
                };

                // Mouse gesture engage-button recorder (same pattern as Gyro AIM).
                pad.MouseGestureCustomEngageRecordRequested += (s, e) =>
                {
                    if (s is not PadViewModel pvm) return;
                    if (pvm.MouseGestureCustomEngageRecording)
                    {
                        _recorderService.CancelRecording();
                        pvm.MouseGestureCustomEngageRecording = false;
                        return;
                    }
                    pvm.MouseGestureCustomEngageRecording = true;
                    _recorderService.StartRecordingFreeform(pvm.PadIndex, (deviceGuid, descriptor) =>
                    {
                        pvm.MouseGestureCustomEngageButton = descriptor ?? "";
                        pvm.MouseGestureCustomEngageDeviceGuid = deviceGuid ?? "";
                        pvm.MouseGestureCustomEngageRecording = false;
                        _settingsService.MarkDirty();
                    });
                };

                pad.MirrorEngageRecordRequested += (s, e) =>
                {
                    if (s is not PadViewModel pvm) return;
                    if (pvm.MirrorEngageRecording)
                    {
                        _recorderService.CancelRecording();
                        pvm.MirrorEngageRecording = false;
                        return;
                    }
                    pvm.MirrorEngageRecording = true;
                    _recorderService.StartRecordingFreeform(pvm.PadIndex, (deviceGuid, descriptor) =>
                    {
                        // With no DeviceConfig the captured descriptor is dropped, but the
                        // recording flag is still cleared and settings are still marked dirty.
                        if (pvm.DeviceConfig != null)
                        {
                            pvm.DeviceConfig.AudioMirrorEngageButton = descriptor ?? "";
                            pvm.DeviceConfig.AudioMirrorEngageDeviceGuid = deviceGuid ?? "";
                            pvm.OnMirrorEngageSelectedInputRefresh();
                        }
                        pvm.MirrorEngageRecording = false;
                        _settingsService.MarkDirty();
                    });
                };

                pad.LeftTriggerRouteActivatorRecordRequested += (s, e) =>
                {
                    if (s is not PadViewModel pvm) return;
                    if (pvm.LeftTriggerRouteActivatorRecording)
                    {
                        _recorderService.CancelRecording();
                        pvm.LeftTriggerRouteActivatorRecording = false;
                        return;
                    }
                    pvm.LeftTriggerRouteActivatorRecording = true;
                    _recorderService.StartRecordingFreeform(pvm.PadIndex, (deviceGuid, descriptor) =>
                    {
                        pvm.LeftTriggerRouteActivator = descriptor ?? "";
                        pvm.LeftTriggerRouteActivatorDeviceGuid = deviceGuid ?? "";
                        pvm.LeftTriggerRouteActivatorRecording = false;
                        _settingsService.MarkDirty();
                    });
                };

                pad.RightTriggerRouteActivatorRecordRequested += (s, e) =>
                {
                    if (s is not PadViewModel pvm) return;
                    if (pvm.RightTriggerRouteActivatorRecording)
                    {
                        _recorderService.CancelRecording();
                        pvm.RightTriggerRouteActivatorRecording = false;
                        return;
                    }
                    pvm.RightTriggerRouteActivatorRecording = true;
                    _recorderService.StartRecordingFreeform(pvm.PadIndex, (deviceGuid, descriptor) =>
                    {
                        pvm.RightTriggerRouteActivator = descriptor ?? "";
                        pvm.RightTriggerRouteActivatorDeviceGuid = deviceGuid ?? "";
                        pvm.RightTriggerRouteActivatorRecording = false;
                        _settingsService.MarkDirty();
                    });
                };
            }

            // Wire MappingItem events for all pads (including those added later via CollectionChanged).
            foreach (var pad in _viewModel.Pads)
            {
                var capturedPad = pad; // Capture for closure.
                foreach (var item in pad.Mappings)
                    WireMappingItemEvents(item, capturedPad);

                pad.Mappings.CollectionChanged += (s, e) =>
                {
                    if (e.NewItems != null)
                        foreach (MappingItem newItem in e.NewItems)
                            WireMappingItemEvents(newItem, capturedPad);
                };

                // Wire config item dirty callback for diff-based save.
                pad.PropertyChanged += (pcSender, pcE) =>
                {
                    // Replacing DeviceConfig marks dirty. Edits inside it arrive through
                    // ActiveDeviceConfigPropertyChanged below.
                    if (pcE.PropertyName == nameof(PadViewModel.DeviceConfig))
                        _settingsService.MarkDirty();
                };

                pad.ConfigItemDirtyCallback = () => _settingsService.MarkDirty();

                // Push the UI's current extra-sources map into the live slot mapping sets.
                pad.MenusStructureChanged = () =>
                {
                    // The keyboard menu refresh is committed before the push, so the push reads
                    // the refreshed sources.
                    pad.CommitKeyboardMenuRefresh();
                    _settingsService.PushUiExtraSourcesIntoSlotMappingSets();
                };
                pad.SteeringModeChangedCallback = () => _settingsService.PushUiExtraSourcesIntoSlotMappingSets();

                pad.ExtendedConfig.PropertyChanged += (s, e) => _settingsService.MarkDirty();
                pad.KbmConfig.PropertyChanged += (s, e) => _settingsService.MarkDirty();
                pad.MidiConfig.PropertyChanged += (s, e) => _settingsService.MarkDirty();

                pad.ActiveDeviceConfigPropertyChanged += (s, e) =>
                {
                    // Transient macro lightbar overrides are not saved.
                    bool isMacroOverride = e.PropertyName is "MacroOverrideR"
                        or "MacroOverrideG"
                        or "MacroOverrideB"
                        or "MacroOverrideStartUtc"
                        or "MacroOverrideHoldMode"
                        or "MacroOverrideHoldEndUtc"
                        or "MacroOverrideExpiresAtUtc";
                    if (!isMacroOverride)
                        _settingsService.MarkDirty();

                    // These side effects run whether or not the change was saved.
                    if (e.PropertyName == "AudioLightbarEnabled")
                        _inputService.SyncAudioBassDetector();

                    if (e.PropertyName is "GuideLedMode" or "GuideLedBrightness")
                        _inputService.ApplyGuideLeds();
                };
            }

            // Wire recording events.
            _recorderService.RecordingCompleted += (sender, result) =>
            {
                // MarkDirty runs before the selected-pad check, so the capture is saved even when
                // no pad is selected.
                _settingsService.MarkDirty();
                var pad = _viewModel.SelectedPad;
                if (pad == null) return;

                // Discard an in-flight kind-direction chain if the recorder completed
                // for a different mapping.
                if (_kindRecordMapping != null && result.Mapping != _kindRecordMapping)
                {
                    _kindRecordMapping.IsRecording = false;
                    _kindRecordMapping = null;
                    _kindRecordStage = KindRecStage.None;
                }

                var recDev = pad.SelectedMappedDevice;
                var targetGuid = recDev?.InstanceGuid ?? Guid.Empty;

                // ExtraSource recording (additional source).
                if (result.ExtraSource != null)
                {
                    var targetMapping = result.Mapping;
                    // Parameter recordings feed the kind chain and are not added as extra sources.
                    // Contains prevents the same source from being added twice.
                    if (!result.IsParamRecording && targetMapping != null && !targetMapping.ExtraSources.Contains(result.ExtraSource))
                        targetMapping.ExtraSources.Add(result.ExtraSource);
                    RecomputeHasExtras();

                    // Kind chain: after the Up stage, chain into the Down stage.
                    if (result.IsParamRecording && _kindRecordMapping != null && ReferenceEquals(_kindRecordMapping, targetMapping))
                    {
                        // The kind chain records an Up parameter and then a Down parameter on the
                        // same mapping. If the Down recorder fails to start, control falls through
                        // and the chain state is cleared.
                        if (_kindRecordStage == KindRecStage.Up)
                        {
                            _kindRecordStage = KindRecStage.Down;
                            _recorderService.StartRecordingExtraSourceParam(targetMapping, result.ExtraSource, pad.PadIndex, RecorderService.ParamTarget.Down);
                            if (_recorderService.IsRecording)
                            {
                                pad.CurrentRecordingTarget = targetMapping.TargetSettingName;
                                _viewModel.SetStatus(string.Format(Strings.Strings.Instance.Status_RecordKindDown_Format, targetMapping.TargetLabel), isBusy: true);
                                return;
                            }
                            // Fall through if Stage Down failed to start — clean up below.
                        }

                        // Stage Down just finished or aborted — clean up state.
                        _kindRecordStage = KindRecStage.None;
                        if (_kindRecordMapping != null)
                        {
                            _kindRecordMapping.IsRecording = false;
                            _kindRecordMapping = null;
                        }
                    }

                    // Map All flow: advance to next target after ExtraSource recording.
                    if (pad.IsMapAllActive)
                    {
                        pad.OnMapAllItemCompleted();
                        return;
                    }

                    pad.CurrentRecordingTarget = null;
                    return;
                }

                // Negative direction capture of an axis pair.
                if (_pendingNegMapping != null)
                {
                    var pendingMapping = _pendingNegMapping;
                    _pendingNegMapping = null;

                    // An analog capture covers both directions; no Neg chaining.
                    if (result.Type == MapType.Analog && pendingMapping.HasNegDirection)
                    {
                        pendingMapping.LoadDescriptor(result.Descriptor);
                        pendingMapping.NegSourceDescriptor = string.Empty;
                        _savedPosDescriptor = null;

                        var analogTarget = UpdateLaunchedDevice(pendingMapping, targetGuid);
                        if (analogTarget != Guid.Empty)
                            InputService.ResolveDisplayText(pendingMapping, analogTarget);

                        pendingMapping.SyncSelectedInputFromDescriptor();
                        RecomputeHasExtras();
                        _viewModel.StatusText = string.Format(Strings.Strings.Instance.Status_Recorded_Format, pendingMapping.TargetLabel, pendingMapping.SourceDisplayText);

                        if (pad.IsMapAllActive)
                        {
                            pad.OnMapAllItemCompleted();
                            return;
                        }

                        pad.CurrentRecordingTarget = null;
                        return;
                    }

                    pendingMapping.NegSourceDescriptor = result.Descriptor;

                    // Restore the positive direction saved before the Neg capture.
                    var posDescRestored = _savedPosDescriptor != null;
                    if (posDescRestored)
                    {
                        pendingMapping.SourceDescriptor = _savedPosDescriptor!;
                        _savedPosDescriptor = null;
                    }
                    else
                    {
                        // The negative capture comes from result.Descriptor. The primary
                        // descriptor goes back to the saved positive, or is emptied when none was
                        // saved.
                        pendingMapping.SourceDescriptor = string.Empty;
                    }

                    var launchedTarget = UpdateLaunchedDevice(pendingMapping, targetGuid);
                    // Resolve friendly display text for both directions.
                    if (launchedTarget != Guid.Empty)
                    {
                        InputService.ResolveDisplayText(pendingMapping, launchedTarget);
                        InputService.ResolveNegDisplayText(pendingMapping, launchedTarget);
                    }

                    pendingMapping.SyncSelectedInputFromDescriptor();
                    // Display text for both directions is resolved before the negative descriptor
                    // is promoted into an extra source.
                    pendingMapping.PromoteNegDescriptorToExtraSource();

                    // Restore the positive side's recording device identity.
                    if (posDescRestored)
                    {
                        // The positive side's device identity is restored after the promotion, so
                        // the primary source keeps the device it was recorded from.
                        pendingMapping.PrimarySourceDeviceGuid = _savedPosDeviceGuid;
                        pendingMapping.PrimarySourceDeviceLabel = _savedPosDeviceLabel;
                        if (Guid.TryParse(_savedPosDeviceGuid, out var restoreGuid) && restoreGuid != Guid.Empty)
                            InputService.ResolveDisplayText(pendingMapping, restoreGuid);
                    }
                    _savedPosDeviceGuid = null;
                    _savedPosDeviceLabel = null;

                    // Neg captured first with no positive yet: chain into the other direction.
                    if (!posDescRestored && pendingMapping.HasNegDirection && !pad.IsMapAllActive)
                    {
                        var chainDir = pendingMapping.TargetSettingName.Contains("AxisX") || pendingMapping.TargetLabel.EndsWith(" X", StringComparison.Ordinal)
                            ? Strings.Strings.Instance.Status_DirectionRight
                            : Strings.Strings.Instance.Status_DirectionDown;
                        _viewModel.SetStatus(string.Format(Strings.Strings.Instance.Status_NowMap_Format, pendingMapping.TargetLabel, chainDir), isBusy: true);
                        pad.SelectedConfigTab = 0;
                        pad.CurrentRecordingTarget = pendingMapping.TargetSettingName;
                        _savedPosDescriptor = null;
                        _negChainCompletedMapping = pendingMapping;
                        _recorderService.StartRecording(pendingMapping, pad.PadIndex, targetGuid, isContinuation: true);
                        return;
                    }

                    RecomputeHasExtras();
                    _viewModel.StatusText = string.Format(Strings.Strings.Instance.Status_Recorded_Format, pendingMapping.TargetLabel, pendingMapping.SourceDisplayText);
                    if (pad.IsMapAllActive)
                    {
                        // In Map All there is no in-place chain. MapAllRecordingNeg tells the Map
                        // All flow whether the pair still lacks its positive side.
                        if (!posDescRestored)
                        {
                            pad.MapAllRecordingNeg = true;
                        }
                        else
                        {
                            // Both directions captured.
                            pad.MapAllRecordingNeg = false;
                        }
                        pad.OnMapAllItemCompleted();
                        return;
                    }

                    pad.CurrentRecordingTarget = null;
                    return;
                }

                // _negChainCompletedMapping marks the mapping whose positive side is being
                // recorded after its negative side. When that capture completes, this flag stops
                // the handler from chaining back into the negative side again. It is cleared on
                // every completion that reaches this point.
                bool completesNegChain = result.Mapping == _negChainCompletedMapping;
                _negChainCompletedMapping = null;

                // Update SourceDisplayText on the mapping item.
                var deviceGuid = UpdateLaunchedDevice(result.Mapping, targetGuid);
                if (deviceGuid != Guid.Empty)
                    InputService.ResolveDisplayText(result.Mapping, deviceGuid);
                result.Mapping.SyncSelectedInputFromDescriptor();

                // After a positive recording with a Neg direction, chain into the
                // negative recording.
                if (result.Type != MapType.Analog
                    && result.Mapping.HasNegDirection
                    && string.IsNullOrEmpty(result.Mapping.NegSourceDescriptor)
                    && !completesNegChain)
                {
                    // Save the positive descriptor and its recording-device identity;
                    // they are restored once the Neg is captured.
                    _savedPosDescriptor = result.Mapping.SourceDescriptor;
                    _savedPosDeviceGuid = result.Mapping.PrimarySourceDeviceGuid;
                    _savedPosDeviceLabel = result.Mapping.PrimarySourceDeviceLabel;
                    _pendingNegMapping = result.Mapping;
                    // Targets ending in AxisX or " X", and MotionYaw or MotionRoll, ask for Left
                    // first. Everything else, including pitch and Y axes, asks for Up first.
                    bool isHorizontal = result.Mapping.TargetSettingName.Contains("AxisX")
                        || result.Mapping.TargetLabel.EndsWith(" X", StringComparison.Ordinal)
                        || result.Mapping.TargetSettingName is "MotionYaw" or "MotionRoll";
                    var firstDir = isHorizontal
                        ? Strings.Strings.Instance.Status_DirectionLeft
                        : Strings.Strings.Instance.Status_DirectionUp;
                    _viewModel.SetStatus(string.Format(Strings.Strings.Instance.Status_NowMap_Format, result.Mapping.TargetLabel, firstDir), isBusy: true);

                    if (pad.IsMapAllActive)
                    {
                        // Stay on the same item until both directions are captured.
                        pad.MapAllRecordingNeg = true;
                        int displayIdx = pad.MapAllCurrentIndex;
                        pad.MapAllPromptText = string.Format(Strings.Strings.Instance.Status_MapPrompt_Format,
                            result.Mapping.TargetLabel,
                            firstDir,
                            displayIdx + 1, pad.Mappings.Count);
                    }

                    pad.SelectedConfigTab = 0;
                    // The highlighted target switches to the negative setting name while the
                    // negative side records.
                    pad.CurrentRecordingTarget = result.Mapping.NegSettingName;
                    _recorderService.StartRecording(result.Mapping, pad.PadIndex, targetGuid, isContinuation: true, isNegDirection: true);
                    return;
                }

                // Clear stale NegSourceDescriptor when an analog capture covers both directions.
                if (result.Mapping.HasNegDirection
                    && result.Type == MapType.Analog)
                {
                    result.Mapping.NegSourceDescriptor = string.Empty;
                }

                RecomputeHasExtras();
                _viewModel.StatusText = string.Format(Strings.Strings.Instance.Status_Recorded_Format, result.Mapping.TargetLabel, result.Mapping.SourceDisplayText);

                // Map All: advance to next target.
                if (pad.IsMapAllActive)
                {
                    pad.OnMapAllItemCompleted();
                    return;
                }

                pad.CurrentRecordingTarget = null;
            };

            // Clear recording state on cancel.
            _recorderService.RecordingCanceled += (sender, e) =>
            {
                _viewModel.ClearMenuRecordings();
            };

            // Clear recording state on timeout — reset pending neg-chain state so a stale
            // capture doesn't leak into the next recording.
            _recorderService.RecordingTimedOut += (sender, e) =>
            {
                // On timeout the saved positive descriptor is written back, because the negative
                // capture never completed and the mapping would otherwise keep whatever the
                // recorder left.
                if (_pendingNegMapping != null && _savedPosDescriptor != null)
                    _pendingNegMapping.SourceDescriptor = _savedPosDescriptor;
                _pendingNegMapping = null;
                _savedPosDescriptor = null;
                _negChainCompletedMapping = null;

                // Tear down any kind-chain state.
                if (_kindRecordMapping != null)
                {
                    _kindRecordMapping.IsRecording = false;
                    _kindRecordMapping = null;
                    _kindRecordStage = KindRecStage.None;
                }

                var pad = _viewModel.SelectedPad;
                if (pad == null) return;

                // A timed-out Map All target is skipped, not retried.
                if (pad.IsMapAllActive)
                {
                    // Skip this target and move to the next one.
                    pad.OnMapAllItemCompleted();
                }
                else
                {
                    pad.CurrentRecordingTarget = null;
                }

                // Every freeform recording flag is cleared, since the timeout does not say which
                // recorder was active.
                if (pad.GyroAimEngageRecording)
                    pad.GyroAimEngageRecording = false;

                if (pad.LeftTriggerRouteActivatorRecording)
                    pad.LeftTriggerRouteActivatorRecording = false;
                if (pad.RightTriggerRouteActivatorRecording)
                    pad.RightTriggerRouteActivatorRecording = false;

                if (pad.MirrorEngageRecording)
                    pad.MirrorEngageRecording = false;

                if (pad.MouseGestureCustomEngageRecording)
                    pad.MouseGestureCustomEngageRecording = false;

                if (pad.MacroTriggerRecording)
                    pad.MacroTriggerRecording = false;
                if (pad.LayerActivatorRecording)
                    pad.LayerActivatorRecording = false;
                foreach (var variable in pad.Macros.SelectMany(m => m.TriggerExpressionVariables).Where(v => v.IsRecording))
                    (variable.IsRecording, variable.LiveText) = (false, "");

                if (pad.SelectedMenu?.HostRecording == true)
                    pad.SelectedMenu.HostRecording = false;

                if (pad.SelectedMenu != null)
                {
                    pad.SelectedMenu.RecordingKeyboardRow = null;
                    pad.SelectedMenu.KeyboardMapAllActive = false;
                }
            };

            // PadPage element-record action.
            PadPageView.ControllerElementRecordRequested += (s, targetName) =>
            {
                var pad = _viewModel.SelectedPad;
                if (pad == null) return;

                // Cancel any prior neg-chain state.
                _negChainCompletedMapping = null;

                // Toggle: if already recording this element, cancel it.
                if (pad.CurrentRecordingTarget == targetName)
                {
                    _recorderService.CancelRecording();
                    pad.CurrentRecordingTarget = null;
                    _pendingNegMapping = null;
                    _savedPosDescriptor = null;
                    return;
                }

                // "{Target}Neg" names record the negative direction of the target mapping.
                var isNegTarget = targetName.EndsWith("Neg", StringComparison.Ordinal);
                // A "Neg" suffix is stripped to find the mapping. For example, "AxisXNeg" becomes
                // "AxisX". The lookup ignores case.
                var posTargetName = isNegTarget ? targetName[..^3] : targetName;
                var mapping = pad.Mappings.FirstOrDefault(m =>
                    string.Equals(m.TargetSettingName, posTargetName, StringComparison.OrdinalIgnoreCase));
                if (mapping == null) return;

                // Determine target device.
                var targetGuid = pad.SelectedMappedDevice?.InstanceGuid ?? Guid.Empty;

                // Bidirectional mapping already bound to an analog axis: record an extra source.
                if (mapping.HasNegDirection && DescriptorIsAnalogAxis(mapping.SourceDescriptor))
                {
                    var synthSource = new MappingSourceItem
                    {
                        Kind = "Direct",
                        DeadZone = mapping.MappingDeadZone,
                    };
                    _recorderService.StartRecordingExtraSource(
                        mapping, synthSource, pad.PadIndex,
                        isParamRecording: false, isNegDirection: isNegTarget);
                    // The target is highlighted only if the recorder actually started.
                    if (_recorderService.IsRecording)
                        pad.CurrentRecordingTarget = targetName;
                    return;
                }

                // A direct "Neg" recording is routed through the pending-negative branch on
                // completion.
                if (isNegTarget)
                {
                    _pendingNegMapping = mapping;
                }

                _recorderService.StartRecording(mapping, pad.PadIndex, targetGuid,
                    isContinuation: false, isNegDirection: isNegTarget);

                if (_recorderService.IsRecording)
                    pad.CurrentRecordingTarget = targetName;
            };

            // Wire per-pad Map All events.
            foreach (var pad in _viewModel.Pads)
            {
                var capturedPad = pad; // Capture for closure.

                pad.MapAllRecordRequested += (s, mapping) =>
                {
                    var mapGuid = capturedPad.SelectedMappedDevice?.InstanceGuid ?? Guid.Empty;

                    // Y axes and MotionPitch count as pitch pairs. While MapAllRecordingNeg is
                    // false, a pitch pair records its negative direction first through
                    // _pendingNegMapping.
                    bool isPitchAxis = mapping.HasNegDirection
                        && (mapping.TargetSettingName.Contains("AxisY")
                        || mapping.TargetLabel.EndsWith(" Y", StringComparison.Ordinal)
                        || mapping.TargetSettingName == "MotionPitch");
                    bool isPairedNegFollowup = isPitchAxis
                        && !capturedPad.MapAllRecordingNeg;

                    // New capturing target → forget completion from a previous control.
                    _negChainCompletedMapping = null;
                    if (isPairedNegFollowup)
                        _pendingNegMapping = mapping;

                    // Other bidirectional pairs start from the positive side with the old negative
                    // cleared, so the completion handler chains into the negative.
                    if (mapping.HasNegDirection && !isPitchAxis)
                        mapping.NegSourceDescriptor = string.Empty;
                    _recorderService.StartRecording(mapping, capturedPad.PadIndex, mapGuid,
                        isContinuation: false, isNegDirection: isPairedNegFollowup);
                };

                pad.MapAllCancelRequested += (s, e) =>
                {
                    _recorderService.CancelRecording();
                };
            }

            // Wire per-pad macro recording events for all pads (including those added later).
            foreach (var pad in _viewModel.Pads)
            {
                var capturedPad = pad; // Capture for closure.
                foreach (var macro in pad.Macros)
                {
                    WireMacroRecording(macro, capturedPad.PadIndex);
                    WireMacroDirty(macro);
                }

                pad.Macros.CollectionChanged += (s, e) =>
                {
                    if (e.NewItems != null)
                        foreach (MacroItem newMacro in e.NewItems)
                        {
                            WireMacroRecording(newMacro, capturedPad.PadIndex);
                            WireMacroDirty(newMacro);
                        }
                    // Any change to the macro list marks settings dirty, including removals.
                    _settingsService.MarkDirty();
                };

                // The macro trigger's record button: output buttons for an output-controller
                // trigger, else the next input of the slot's devices; clicking again cancels.
                pad.MacroTriggerRecordRequested += (s, macro) =>
                {
                    if (capturedPad.MacroTriggerRecording)
                    {
                        _recorderService.CancelRecording();
                        capturedPad.MacroTriggerRecording = false;
                        return;
                    }
                    if (macro.TriggerSource == MacroTriggerSource.OutputController)
                        _recorderService.StartRecordingOutputButtons(capturedPad.PadIndex, buttons => capturedPad.ApplyRecordedTriggerButtons(macro, buttons));
                    else
                        _recorderService.StartRecordingFreeform(capturedPad.PadIndex, (deviceGuid, descriptor) => capturedPad.ApplyRecordedTriggerInput(macro, deviceGuid, descriptor));
                    capturedPad.MacroTriggerRecording = _recorderService.IsRecording;
                };

                // The shown shift layer's activator: the next input of the slot's devices.
                pad.LayerActivatorRecordRequested += (s, e) =>
                {
                    if (capturedPad.LayerActivatorRecording)
                    {
                        _recorderService.CancelRecording();
                        capturedPad.LayerActivatorRecording = false;
                        return;
                    }
                    _recorderService.StartRecordingFreeform(capturedPad.PadIndex, capturedPad.ApplyRecordedLayerActivator);
                    capturedPad.LayerActivatorRecording = _recorderService.IsRecording;
                };

                // Picking a layer tab shows that layer's mappings in the grid.
                pad.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(PadViewModel.ActiveLayerMask))
                        InputService.RefreshMappingsToViewModel(capturedPad);
                };
            }

            // Wire PadViewModel copy/paste requests (per-pad settings clipboard).
            foreach (var pad in _viewModel.Pads)
            {
                var capturedPad = pad;
                pad.CopySettingsRequested += (s, e) => OnCopySettings(capturedPad);
                pad.PasteSettingsRequested += (s, e) => OnPasteSettings(capturedPad);
                pad.CopyFromRequested += (s, e) => OnCopyFrom(capturedPad);
                pad.CopyMacroRequested += (s, e) => OnCopyMacro(capturedPad);
                pad.PasteMacroRequested += (s, e) => OnPasteMacro(capturedPad);
                pad.CopyMacroFromRequested += (s, e) => OnCopyMacroFrom(capturedPad);
            }

            RefreshMidiServicesStatus();

            BuildNavigationItems();

            // Dashboard "Add controller" card opens the controller type popup.
            DashboardPageView.AddControllerRequested += (_, _) =>
                ShowControllerTypePopup(DashboardPageView.AddControllerCardElement, PlacementMode.Bottom);

            // Status profile pill opens the profile switcher popup.
            StatusProfilePill.Clicked += (_, _) =>
                ShowProfileSwitcherPopup(StatusProfilePill, PlacementMode.Top);

            // Auto-profile-switch fired: flare the pill.
            _inputService.AutoProfileSwitchApplied += () => StatusProfilePill.Flare();

            // Delete a slot from the Dashboard, dispatched to the UI thread.
            DashboardPageView.DeleteSlotRequested += (s, slotIndex) =>
            {
                // Deletion is queued to the dispatcher so it runs after the current Dashboard
                // event completes.
                Dispatcher.BeginInvoke(() =>
                {
                    // If the user was viewing the deleted slot's config, navigate away.
                    if (_viewModel.SelectedPadIndex == slotIndex)
                        SelectNavItemByTag("Dashboard");

                    // Read before DeleteSlot, which tears down the slot's runtime state.
                    bool wasHmVc = _inputService.IsHmVcAt(slotIndex);
                    // Tear down slot runtime state, then update navigation.
                    var info = _deviceService.DeleteSlot(slotIndex);
                    _inputService.OnSlotDeleted(slotIndex, info.Type, info.OldGroupPosition, wasHmVc);
                    _viewModel.Devices.RefreshSlotButtons();
                    _inputService.RefreshDeviceList();
                });
            };

            // Per-card enable toggle.
            DashboardPageView.SlotEnabledToggled += (s, args) =>
            {
                _deviceService.SetSlotEnabled(args.Index, args.IsOn);
                RefreshSlotPowerViews();
            };

            // Dashboard's Start/Stop button toggles the engine. Stop runs on a
            // background task so the UI doesn't freeze; the Dashboard then shows the
            // stopped engine and the controller section is rebuilt.
            DashboardPageView.EngineToggleRequested += (s, e) =>
            {
                if (_viewModel.IsEngineRunning)
                {
                    ShowEngineStopping();
                    // Stop runs on a pool thread. The rebuild continuation is scheduled back on
                    // the UI thread.
                    _engineStopTask = Task.Run(() => _inputService.Stop());
                    _engineStopTask.ContinueWith(_ => { _viewModel.ShowEngineState(); RebuildControllerSection(); },
                        TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    // Start runs synchronously here, so the rebuild sees the running engine.
                    _inputService.Start();
                    RebuildControllerSection();
                }
            };

            // --- Slot type chip click → show popup ---
            DashboardPageView.SlotTypeChipClicked += (s, args) =>
                ShowControllerTypePopup(args.Chip, PlacementMode.Bottom, args.Index, args.Label);

            // --- Slot swap ---
            DashboardPageView.SlotSwapRequested += (s, args) =>
            {
                _inputService.SwapSlots(args.Index1, args.Index2);
                _settingsService.MarkDirty();
            };

            // --- Slot move ---
            DashboardPageView.SlotMoveRequested += (s, args) =>
            {
                _inputService.MoveSlot(args.Index1, args.Index2);
                _settingsService.MarkDirty();
            };

            DashboardPageView.SlotCardClicked += (s, slotIndex) =>
                NavigateToSlot(slotIndex);

            // Window events
            Loaded += OnLoaded;
            Closing += OnClosing;
            StateChanged += OnStateChanged;
            LocationChanged += OnLocationOrSizeChanged;
            SizeChanged += OnLocationOrSizeChanged;
            Strings.Strings.CultureChanged += OnCultureChanged;

            // Load settings. What the user should know about a load or save (the defaults in use,
            // a failed save) goes to the status line; a missing file on a first run fades.
            bool firstLoad = true;
            _settingsService.Message += (s, text) =>
                _viewModel.SetStatus(text, isError: !firstLoad || _settingsService.LastLoadOutcome != SettingsLoadOutcome.Missing);
            _settingsService.Initialize();
            firstLoad = false;
            // ThemeChanged fires only on a change, so the loaded theme and the accent are applied once here.
            OnThemeChanged(this, _viewModel.Settings.SelectedThemeIndex);
            StartGameModServer();
            _inputService?.SeedIdentityProtectionDisplay();
            LoadProfileShortcuts();

            // Non-blocking offer to clean up leftover legacy drivers.
            Dispatcher.BeginInvoke(new Action(MaybeOfferLegacyDriverCleanup), DispatcherPriority.Loaded);

            // Restore window position/size from settings.
            var loaded = _viewModel.Settings;
            {
                // Only apply position if it's within a visible screen area.
                if (loaded.MainWindowLeft != -1 || loaded.MainWindowTop != -1)
                {
                    double w = loaded.MainWindowWidth > 0 ? loaded.MainWindowWidth : Width;
                    double h = loaded.MainWindowHeight > 0 ? loaded.MainWindowHeight : Height;
                    var saved = new Rect(loaded.MainWindowLeft, loaded.MainWindowTop, w, h);
                    var virtualScreen = new Rect(
                        SystemParameters.VirtualScreenLeft,
                        SystemParameters.VirtualScreenTop,
                        SystemParameters.VirtualScreenWidth,
                        SystemParameters.VirtualScreenHeight);
                    // A saved rectangle that lies entirely off the current virtual screen is
                    // ignored, and the default position is kept. For example, a window saved at
                    // Left 3000 is ignored when the virtual screen spans 0 to 1920. The saved size
                    // still applies.
                    if (saved.IntersectsWith(virtualScreen))
                    {
                        Left = loaded.MainWindowLeft;
                        Top = loaded.MainWindowTop;
                    }
                }
                if (loaded.MainWindowWidth > 0)
                    Width = loaded.MainWindowWidth;
                if (loaded.MainWindowHeight > 0)
                    Height = loaded.MainWindowHeight;
                // Maximized is restored only outside full-screen mode.
                if (!loaded.MainWindowFullScreen && loaded.MainWindowState == (int)WindowState.Maximized)
                    WindowState = WindowState.Maximized;
            }

            // Sync StartAtLogin UI with the actual Registry value.
            _viewModel.Settings.StartAtLogin = StartupHelper.IsStartupEnabled();

            // The notify icon must exist before its Visible property is set below and before the
            // hotkey or settings handlers can touch it.
            SetupNotifyIcon();
            ShouldStartMinimized = _viewModel.Settings.StartMinimized;
            // Starting in the tray requires both StartMinimized and MinimizeToTray.
            ShouldStartMinimizedToTray = _viewModel.Settings.StartMinimized && _viewModel.Settings.MinimizeToTray;
            if (ShouldStartMinimizedToTray || _viewModel.Settings.AlwaysShowTrayIcon)
                _notifyIcon.Visible = true;

            // On ARM64, remove dangling filter entries in the background.
            if (PlatformSupport.IsArm64Machine)
            {
                // Fire-and-forget; startup does not wait for this cleanup.
                System.Threading.Tasks.Task.Run(HidHideArm64Installer.RemoveDanglingFilters);
            }

            // Update driver status indicators (after settings loaded so we can use saved path)
            RefreshHidHideStatus();
            RefreshHIDMaestroStatus();
            RefreshBthPS3Status();
            StartDriverStatusTimer();
            SetupHidArrivalHook();

            // Update nav items when controller state changes, and flash status on update.
            _viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(MainViewModel.StatusText))
                {
                    // Any running fade is cleared so a new status shows at full opacity.
                    StatusMessageText.BeginAnimation(OpacityProperty, null);
                    StatusMessageText.Opacity = 1;
                    // Announce non-empty status text for screen readers.
                    if (!string.IsNullOrEmpty(_viewModel.StatusText))
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, AnnounceStatus);
                }
                else if (e.PropertyName is nameof(MainViewModel.HasActiveSlots)
                    or nameof(MainViewModel.IsEngineRunning))
                    RefreshAllControllerNavItems();
                else if (e.PropertyName == nameof(MainViewModel.SelectedNavTag))
                    // Re-open a pending assign offer on navigation.
                    _inputService?.ReEvaluateAssignOffersForNav();
            };
            _viewModel.RefreshNavControllerItems();
            RefreshDashboardActiveSlots();

            // Hand back touchpads that nothing keeps.
            _inputService.GiveBackTouchpadsNobodyKept(_viewModel.Settings.AutoStartEngine);

            StartPeripherals();

            // Auto-start engine if configured.
            if (_viewModel.Settings.AutoStartEngine)
                _inputService.Start();

            // Check for opted-in driver updates.
            CheckOptedInDrivers();

            // Launch overlay: cover the UI while the startup orphan sweep is still running.
            var _orphanSweepTask = App.OrphanSweepTask;
            // The overlay is shown only while the sweep is still running. If the sweep already
            // finished, the overlay is never shown. It is hidden on the UI thread when the sweep
            // completes.
            if (_orphanSweepTask is not null && !_orphanSweepTask.IsCompleted)
            {
                StartupOverlay.Visibility = Visibility.Visible;
                _orphanSweepTask.ContinueWith(_ =>
                {
                    StartupOverlay.Visibility = Visibility.Collapsed;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }

            // Auto-update.
            _updateController = new UpdateController(_viewModel, ExitForUpdate);
            _updateController.Start();
        }

        #endregion
    }
}
