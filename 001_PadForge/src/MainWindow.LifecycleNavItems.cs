using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PadForge.Common.Input;
using WinUsbKeyboards = PadForge.Common.Input.WinUsbKeyboards;
using PadForge.Controls;
using PadForge.Engine;
using PadForge.Services;
using PadForge.ViewModels;
using Wpf.Ui.Controls;

namespace PadForge;

/// <summary>
/// Main application window with FluentWindow chrome.
/// Navigation between Dashboard, Profiles, Devices, and Settings pages.
/// </summary>
public partial class MainWindow : FluentWindow
{
    public bool ShouldStartMinimized { get; private set; }
    public bool ShouldStartMinimizedToTray { get; private set; }

    /// <summary>
    /// Checks in the background for keyboard takeovers and opted-in devices left behind by an earlier session,
    /// restores what it can and reports devices that were moved back to another driver.
    /// </summary>
    private void CheckOptedInDrivers()
    {
        // A snapshot is used because the background task reads it after this method returns.
        var ids = _viewModel.Settings.WinUsbOptIns.ToList();
        // Own a copy: the work below runs detached from the live settings list.
        var takeovers = _viewModel.Settings.KeyboardTakeovers.Select(WinUsbKeyboards.KeyboardTakeovers.Copy).ToList();
        Action<string> log = m => SdlDiagLog.WriteLine("VendorUSB: " + m);

        Task.Run(async () =>
        {
            // Orphans are looked for before the early return below, so adoption happens even when
            // no opt-ins or takeovers were saved. Adoption is marshalled to the UI thread.
            var orphans = WinUsbKeyboardBinding.FindOrphans(ids);
            if (orphans != null && orphans.Count > 0)
                Dispatcher.BeginInvoke(() => _inputService.AdoptTakeovers(orphans));

            if (ids.Count == 0 && takeovers.Count == 0)
                return; // no legacy leftovers to restore

            // Restore pending keyboards now and drop their entries.
            foreach (var entry in WinUsbKeyboardBinding.PendingToRestore(takeovers, VendorUsbDriverInstaller.ListPresentUsbNodes()))
                if (VendorUsbDriverInstaller.Restore(entry.NodeId, log))
                {
                    // Dropping restored entries keeps them out of the moved-back report after the
                    // wait.
                    takeovers.Remove(entry);
                    Dispatcher.BeginInvoke(() =>
                    {
                        EndKeyboardTakeoverAsync(entry.NodeId, log);
                        _viewModel.SetStatus(string.Format(
                            PadForge.Resources.Strings.Strings.Instance.Status_DriverKeepExpired_Format,
                            string.IsNullOrWhiteSpace(entry.Name)
                                ? VendorUsbDriverInstaller.NameOf(entry.IsMouse ? VendorUsbDriverInstaller.OptInKind.Mouse : VendorUsbDriverInstaller.OptInKind.Keyboard)
                                : entry.Name), sticky: true);
                    });
                }

            // The node list is read again after this 8-second wait, so the moved-back check sees
            // the devices after the restores above.
            await Task.Delay(8000);

            var nodes = VendorUsbDriverInstaller.ListPresentUsbNodes();
            // With no opt-in ids, MovedBack is not called and the list is empty.
            var stillOptedIn = ids.Count == 0 ? new List<string>() : VendorUsbDriverInstaller.MovedBack(ids, nodes);
            var movedKeyboards = WinUsbKeyboardBinding.MovedBack(takeovers, nodes);
            if (stillOptedIn.Count == 0 && movedKeyboards.Count == 0)
                return; // nothing to report

            // Opt-in ids whose kind cannot be resolved are skipped. Keyboards without a name fall
            // back to the generic keyboard name. Distinct collapses repeats, so two unnamed
            // keyboards appear once.
            var names = string.Join(", ", stillOptedIn.Select(VendorUsbDriverInstaller.KindOfId)
                .Where(k => k.HasValue).Select(k => VendorUsbDriverInstaller.NameOf(k.Value))
                .Concat(movedKeyboards.Select(e => string.IsNullOrWhiteSpace(e.Name)
                    ? VendorUsbDriverInstaller.NameOf(VendorUsbDriverInstaller.OptInKind.Keyboard)
                    : e.Name)).Distinct());
            // This chooses between the "moved back" and "left" message formats for the whole
            // joined list.
            bool onWindowsDriver = WinUsbKeyboardBinding.AllOnWindowsDriver(movedKeyboards, nodes);
            Dispatcher.BeginInvoke(() =>
            {
                DropMovedTakeovers(movedKeyboards);
                _viewModel.SetStatus(string.Format(onWindowsDriver
                    ? PadForge.Resources.Strings.Strings.Instance.Status_DriverMovedBack_Format
                    : PadForge.Resources.Strings.Strings.Instance.Status_DriverLeft_Format, names), sticky: true);
            });
        });
    }

    private void StartDriverStatusTimer()
    {
        // Calling this again is a no-op while the timer exists.
        if (_driverStatusTimer != null) return;
        // The status sweep shares this 5-second tick, so a due message can linger up to 5 seconds
        // before fading.
        _driverStatusTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        _driverStatusTimer.Tick += (s, ev) =>
        {
            RefreshHidHideStatus();
            RefreshHIDMaestroStatus();
            _inputService?.RetryOwedGiveBacks();
            RefreshBthPS3Status();
            RefreshMidiServicesStatus();
            SweepStatusMessage();
        };
        _driverStatusTimer.Start();
    }

    /// <summary>Fades the status message out once its display time has lapsed.</summary>
    private void SweepStatusMessage()
    {
        if (!_viewModel.IsStatusDecayDue)
            return;
        // Animations disabled: no fade — drop the message directly.
        if (!MotionEnabled)
        {
            _viewModel.ClearDecayedStatus();
            return;
        }
        // A 250 ms fade from fully opaque to transparent.
        var fade = new System.Windows.Media.Animation.DoubleAnimation(1.0, 0.0, TimeSpan.FromMilliseconds(250));
        fade.Completed += (_, _) =>
        {
            _viewModel.ClearDecayedStatus();
            // Removing the animation is required before resetting Opacity. Otherwise the finished
            // fade holds the value at 0 and the next status message stays invisible.
            StatusMessageText.BeginAnimation(OpacityProperty, null);
            StatusMessageText.Opacity = 1.0;
        };
        StatusMessageText.BeginAnimation(OpacityProperty, fade);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Restore full screen state from settings.
        if (_viewModel.Settings.MainWindowFullScreen)
        {
            _isFullScreen = true;
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
            FullScreenIcon.Text = "\uE73F"; // BackToWindow
            FullScreenBtn.IsOn = true;
        }

        // Ambient motion follows window activation and visibility.
        Activated += (_, _) => SetAmbientMotion(true);
        // Ambient motion runs only while the window is active.
        Deactivated += (_, _) => SetAmbientMotion(false);
        StateChanged += (_, _) => UpdateWindowRenderability();
        IsVisibleChanged += (_, _) => UpdateWindowRenderability();

        SetupNativeTooltip();

        // Show application version.
        _viewModel.Settings.ApplicationVersion = BuildIdentity.Display;

        // Runtime version.
        _viewModel.Settings.RuntimeVersion = Environment.Version.ToString();

        // SDL version (or error if not found).
        try
        {
            // A missing native library is reported separately with a sticky status. Any other
            // failure only shows the unknown text.
            int version = global::SDL.SDL3.SDL_GetVersion();
            var (major, minor, patch) = (version / 1000000, version / 1000 % 1000, version % 1000);
            _viewModel.Settings.SdlVersion = $"SDL {major}.{minor}.{patch}";
        }
        catch (DllNotFoundException)
        {
            _viewModel.Settings.SdlVersion = PadForge.Resources.Strings.Strings.Instance.Status_SDL3NotFound;
            _viewModel.SetStatus(PadForge.Resources.Strings.Strings.Instance.Status_SDL3NotFoundDetail, sticky: true);
        }
        catch
        {
            _viewModel.Settings.SdlVersion = PadForge.Resources.Strings.Strings.Instance.Common_Unknown;
        }

        // Set initial page to Dashboard (first item in the menu).
        if (NavView.MenuItems.Count > 0 &&
            NavView.MenuItems[0] is NavigationViewItem dashNav &&
            dashNav.Tag?.ToString() is string tag)
        {
            // Selection goes through the tag, the same path used by rebuilds.
            SetNavActiveByTag(tag);
        }
    }

    /// <summary>Marks the next close as a real exit instead of a hide to the tray.</summary>
    internal void PrepareForExit() => _exitRequested = true;

    internal void ReleaseTouchpadsForSessionEnd()
    {
        _inputService?.ReleaseTouchpadsNow(1500);
    }

    private async void OnClosing(object sender, CancelEventArgs e)
    {
        if (_shutdownComplete)
            return;
        // Every close is cancelled first. An async void handler cannot keep the close pending
        // across the await, so the real close is the second Close() call once _shutdownComplete is
        // set, which returns early above.
        e.Cancel = true;
        // Re-entrancy guard: the body awaits background dispose, and a second close
        // request can arrive while the await is suspended.
        if (_shutdownStarted)
            return;

        // Close to tray instead of exiting.
        if (!_exitRequested && _notifyIcon?.Icon != null && _viewModel.Settings.CloseToTray)
        {
            // The focused text edit is committed here too, because a hidden window never loses
            // focus to commit it.
            if (System.Windows.Input.Keyboard.FocusedElement is System.Windows.Controls.TextBox trayFocused)
                trayFocused.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateSource();
            if (_settingsService.IsDirty)
                _settingsService.Save();
            // The tray icon is the only way back to the hidden window, so it must be visible.
            _notifyIcon.Visible = true;
            Hide();
            return;
        }

        _shutdownStarted = true;
        try
        {
            // Device notifications are unregistered first so none arrive while services are being
            // disposed.
            if (_comPortNotify != IntPtr.Zero)
            {
                try { UnregisterDeviceNotification(_comPortNotify); } catch { }
                _comPortNotify = IntPtr.Zero;
            }
            if (_hidNotify != IntPtr.Zero)
            {
                try { UnregisterDeviceNotification(_hidNotify); } catch { }
                _hidNotify = IntPtr.Zero;
            }

            ShutdownOverlay.Visibility = Visibility.Visible;
            // The window is brought back from the tray or from minimized so the shutdown overlay
            // is visible during the wait.
            if (WindowState == WindowState.Minimized || !IsVisible)
            {
                // Show() throws InvalidOperationException once the window is already closing, and
                // that case is ignored.
                try { Show(); } catch (InvalidOperationException) { }
                WindowState = WindowState.Normal;
            }

            // Commit a pending text edit before saving.
            if (System.Windows.Input.Keyboard.FocusedElement is System.Windows.Controls.TextBox focused)
                focused.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateSource();
            if (_settingsService.IsDirty)
                _settingsService.Save();

            _driverStatusTimer?.Stop();
            _driverStatusTimer = null;
            _workshopUpdateCts?.Cancel();
            _updateController?.Dispose();
            _sdlPumpTimer?.Stop();
            _sdlPumpTimer = null;

            if (_notifyIcon != null)
            {
                // Hiding before disposal takes the icon out of the notification area.
                _notifyIcon.Visible = false;
                _notifyIcon.Dispose();
                _notifyIcon = null;
            }
            if (_trayMenuHost != null)
            {
                _trayMenuHost.Close();
                _trayMenuHost = null;
            }

            _deviceService?.UnwireEvents();
            StopGameModServer();
            // Disposal runs off the UI thread so the overlay keeps rendering while services shut
            // down.
            await Task.Run(() =>
            {
                _recorderService?.Dispose();
                _inputService?.Dispose();
                _peripherals?.Dispose();
                MidiVirtualController.ShutdownForExit(8000);
            });

            _shutdownComplete = true;
            Close();
        }
        catch
        {
            // Clearing the flag lets a later close attempt run the shutdown again after a failure;
            // the exception still propagates.
            _shutdownStarted = false;
            throw;
        }
    }

    // ------------------------------------------------------------------
    // Navigation setup
    // ------------------------------------------------------------------

    private void BuildNavigationItems()
    {
        static FontIcon EmberNavIcon(string glyph)
        {
            var icon = new DecorativeFontIcon { FontFamily = new FontFamily("Segoe MDL2 Assets"), Glyph = glyph };
            // A resource reference keeps the icon following theme changes of EmberBrush.
            icon.SetResourceReference(IconElement.ForegroundProperty, "EmberBrush");
            return icon;
        }

        // Card drag-and-drop reordering in the nav list.
        NavView.PreviewMouseMove += OnNavViewDragMove;
        NavView.PreviewMouseLeftButtonUp += OnNavViewDragEnd;
        NavView.PreviewKeyDown += OnNavViewDragKeyDown;

        // Order matters: RebuildControllerSection keeps indices 0 to 2 and removes everything
        // after them.
        NavView.MenuItems.Clear();

        // Top section
        _navDashboard = new NavigationViewItem
        {
            Content = PadForge.Resources.Strings.Strings.Instance.Dashboard_Title,
            Tag = "Dashboard",
            Icon = EmberNavIcon("\uF404"), // Games
        };
        SetNavAutomationId(_navDashboard, "Dashboard");
        NavView.MenuItems.Add(_navDashboard);

        _navProfiles = new NavigationViewItem
        {
            Tag = "Profiles",
            Icon = EmberNavIcon("\uE8F1"), // Page2
            Content = PadForge.Resources.Strings.Strings.Instance.Profiles_Title,
        };
        SetNavAutomationId(_navProfiles, "Profiles");
        NavView.MenuItems.Add(_navProfiles);

        _navDevices = new NavigationViewItem
        {
            Content = PadForge.Resources.Strings.Strings.Instance.Devices_Title,
            Tag = "Devices",
            Icon = EmberNavIcon("\uE772"), // Devices
        };
        SetNavAutomationId(_navDevices, "Devices");
        NavView.MenuItems.Add(_navDevices);

        // Controller section (repopulated from ViewModel.NavControllerItems)
        RebuildControllerSection();
        _viewModel.NavControllerItemsRefreshed += (s, e) =>
        {
            // The event may come from another thread. The work is queued on the dispatcher at
            // Background priority, after pending input and render work.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
            {
                RebuildControllerSection();
                RefreshDashboardActiveSlots();
                _viewModel.Devices.RefreshSlotButtons();
                _viewModel.Devices.RefreshAllSlotBadges();
                // Topology changed (slot added/removed/reset): refresh the
                // engine's profile topology.
                _inputService.RefreshProfileTopology();
            });
        };

        // Output type changes also require a topology refresh.
        foreach (var pad in _viewModel.Pads)
        {
            // Only pads present when the navigation is built get this handler.
            pad.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(PadViewModel.OutputType))
                {
                    _viewModel.RefreshNavControllerItems();
                    _inputService.RefreshProfileTopology();
                }
            };
        }
    }

    private void OnCultureChanged()
    {
        if (_navDashboard != null) _navDashboard.Content = PadForge.Resources.Strings.Strings.Instance.Dashboard_Title;
        if (_navProfiles != null) _navProfiles.Content = PadForge.Resources.Strings.Strings.Instance.Profiles_Title;
        if (_navDevices != null) _navDevices.Content = PadForge.Resources.Strings.Strings.Instance.Devices_Title;
        NavSettings.Content = PadForge.Resources.Strings.Strings.Instance.Settings_Title;
        NavAbout.Content = PadForge.Resources.Strings.Strings.Instance.About_Title;

        // The Default row's name, the rows' auto-switch rules and the active profile's name follow.
        foreach (var item in _viewModel.Settings.ProfileItems)
        {
            if (item.IsDefault) item.Name = PadForge.Resources.Strings.Strings.Instance.Profile_Default;
            item.RaiseCultureDependentText();
        }
        SettingsService.ShowActiveProfile(_viewModel.Settings);

        // Refresh controller nav items.
        RebuildControllerSection();

        _settingsService.MarkDirty();
    }

    /// <summary>Clears and repopulates the controller portion of the nav items after the list
    /// itself changes (controller count, output type, slot status).</summary>
    private void RebuildControllerSection()
    {
        // Re-entrancy guard.
        if (_rebuildingControllerSection)
            return;
        // Defer while a card is being dragged or fading; the rebuild runs again afterwards.
        if (_isDraggingCard)
        {
            // The deferred rebuild is recorded in the same flag as a fade.
            _rebuildPendingAfterFade = true;
            return;
        }
        if (_isCardFading)
        {
            _rebuildPendingAfterFade = true;
            return;
        }

        // The selection is read before the items are removed, because removal clears it.
        string prevKey = (NavView.SelectedItem as NavigationViewItem)?.Tag?.ToString();

        // The finally block clears the guard even if a card fails to build, so later rebuilds are
        // not blocked.
        _rebuildingControllerSection = true;
        try
        {
            // Remove old controller item handlers.
            foreach (var (src, h) in _navItemHandlers)
                src.PropertyChanged -= h;
            _navItemHandlers.Clear();

            // Remove all items beyond the first three (Dashboard, Profiles, Devices)
            while (NavView.MenuItems.Count > 3)
                NavView.MenuItems.RemoveAt(3);

            // Rebuild from ViewModel
            foreach (var navItem in _viewModel.NavControllerItems)
            {
                var capturedMenuItem = CreateControllerNavItem(navItem);
                NavView.MenuItems.Add(capturedMenuItem);

                // Subscribe only to properties the nav item renders (Tag, AccentBrush, ChargeFill, AvatarGlyph, IsEnabled, and the live state the engine's slot shows); other PropertyChanged events would fire RefreshIcon on the hot path, rebuilding the whole icon Border per event with no visual change.
                var capturedNavItem = navItem;
                // The handler closes over this iteration's menu item and view model, so each card
                // updates only itself.
                PropertyChangedEventHandler handler = (s, e) =>
                {
                    if (e.PropertyName != nameof(NavControllerItemViewModel.Tag) &&
                        e.PropertyName != nameof(NavControllerItemViewModel.AccentBrush) &&
                        e.PropertyName != nameof(NavControllerItemViewModel.ChargeFill) &&
                        e.PropertyName != nameof(NavControllerItemViewModel.AvatarGlyph) &&
                        e.PropertyName != nameof(NavControllerItemViewModel.IsEnabled) &&
                        e.PropertyName != nameof(NavControllerItemViewModel.IsInitializing) &&
                        e.PropertyName != nameof(NavControllerItemViewModel.IsCreateFailed) &&
                        e.PropertyName != nameof(NavControllerItemViewModel.IsVirtualControllerConnected))
                        return;
                    bool lit, cooling;
                    ComputeFlameHeat(capturedNavItem, out lit, out cooling);
                    capturedNavItem.FlameLit = lit;
                    capturedNavItem.FlameCooling = cooling;
                    UpdateControllerNavItemContent(capturedMenuItem, capturedNavItem);
                    // When the pane is collapsed the card is shown through its icon, so the icon
                    // is re-rendered. When expanded, the content update above is enough.
                    if (!NavView.IsPaneOpen)
                        capturedMenuItem.Icon = RenderCompactCardIcon(capturedNavItem);
                };
                navItem.PropertyChanged += handler;
                _navItemHandlers.Add((navItem, handler));
            }

            // Add "Add Controller" item.
            if (HasAnyControllerTypeCapacity())
            {
                NavView.MenuItems.Add(BuildAddControllerNavItem());
            }
        }
        finally
        {
            _rebuildingControllerSection = false;
        }

        // Re-select the previous item, or fall back to Dashboard
        if (!string.IsNullOrEmpty(prevKey) && !SetNavActiveByTag(prevKey))
            SetNavActiveByTag("Dashboard");

        // Sync SelectedNavKey to whichever item is now selected. Skip the write when unchanged.
        {
            var currentKey = (NavView.SelectedItem as NavigationViewItem)?.Tag?.ToString() ?? "";
            // Writing only on change avoids a property change notification on every rebuild.
            if (SelectedNavKey != currentKey)
                SelectedNavKey = currentKey;
        }

        // Refresh driver guard warnings after nav items change
        _viewModel.Settings.RefreshDriverGuards();
    }

    /// <summary>Creates a NavigationViewItem for one controller in the left nav.</summary>
    private NavigationViewItem CreateControllerNavItem(NavControllerItemViewModel navItem)
    {
        bool collapsed = !NavView.IsPaneOpen;
        var menuItem = new NavigationViewItem
        {
            Tag = navItem.Tag,
            Margin = collapsed ? new Thickness(0) : new Thickness(-40, 0, 0, 0),
        };

        SuppressBuiltInSelectionVisual(menuItem);
        AttachCollapsedIconHover(menuItem);
        AutomationProperties.SetName(menuItem, PadForge.Common.AccessibleNames.SlotTitle(navItem.SlotNumber));
        SetNavAutomationId(menuItem, navItem.Tag);
        UpdateControllerNavItemContent(menuItem, navItem);

        if (collapsed)
        {
            menuItem.Icon = RenderCompactCardIcon(navItem);
            SyncCollapsedIconSelection(menuItem);
        }

        return menuItem;
    }

    /// <summary>Maps a controller slot's state to its flame: lit when live or initializing,
    /// cooling when it has devices but the engine, the virtual controller or active slots are missing,
    /// cold when disabled or without devices.</summary>
    private void ComputeFlameHeat(NavControllerItemViewModel navItem, out bool lit, out bool cooling)
    {
        // A disabled slot is cold.
        if (!navItem.IsEnabled)
        {
            lit = false;
            cooling = false;
        }
        else if (navItem.IsInitializing)
        {
            lit = true;
            cooling = false;
        }
        else if (navItem.MappedDeviceCount == 0)
        {
            lit = false;
            cooling = false;
        }
        else if (!_viewModel.IsEngineRunning)
        {
            lit = false;
            cooling = true;
        }
        else if (!navItem.IsVirtualControllerConnected)
        {
            lit = false;
            cooling = true;
        }
        else if (!_viewModel.HasActiveSlots)
        {
            lit = false;
            cooling = true;
        }
        else
        {
            lit = true;
            cooling = false;
        }
    }

    /// <summary>A small flame: hot glow when lit, amber when cooling, outline only when cold.</summary>
    private static System.Windows.Controls.Grid BuildFlameGlyph(double size, bool lit, bool cooling)
    {
        System.Windows.Controls.Grid grid = new System.Windows.Controls.Grid { Width = size, Height = size };
        // Flame silhouette from the shared application resources.
        var outer = new System.Windows.Shapes.Path
        {
            FlowDirection = System.Windows.FlowDirection.LeftToRight,
            Data = (System.Windows.Media.Geometry)Application.Current.Resources["FlameOuterGeometry"],
            Stretch = System.Windows.Media.Stretch.Uniform,
        };

        if (lit)
        {
            outer.Fill = new SolidColorBrush(Color.FromRgb(0xFF, 0x6B, 0x2C));   // hot glow
            outer.Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = Color.FromRgb(0xFF, 0x6B, 0x2C), BlurRadius = 8, ShadowDepth = 0, Opacity = 0.5,
            };
        }
        else if (cooling)
        {
            outer.Fill = new SolidColorBrush(Color.FromRgb(0xE8, 0xB4, 0x34));   // amber cooling
            outer.Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = Color.FromRgb(0xE8, 0xB4, 0x34), BlurRadius = 8, ShadowDepth = 0, Opacity = 0.35,
            };
        }
        else
        {
            // Cold flames draw only an outline, in a theme brush that follows theme changes.
            outer.Fill = System.Windows.Media.Brushes.Transparent;             // cold: outline only.
            outer.StrokeThickness = 1.1;
            outer.SetResourceReference(System.Windows.Shapes.Path.StrokeProperty, "TextFillColorTertiaryBrush");
        }
        grid.Children.Add(outer);

        return grid;
    }

    /// <summary>
    /// This follows the Windows client-area animation setting; when it is off, status messages
    /// clear without a fade.
    /// </summary>
    private static bool MotionEnabled => SystemParameters.ClientAreaAnimation;
}
