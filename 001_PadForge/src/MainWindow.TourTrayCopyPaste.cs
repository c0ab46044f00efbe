using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using PadForge.Common;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Services;
using PadForge.ViewModels;
using PadForge.Resources.Strings;

namespace PadForge;

/// <summary>
/// Main application window with NavigationView sidebar.
/// </summary>
public partial class MainWindow : FluentWindow
{
    /// <summary>
    /// Applies the selected theme through Wpf.Ui.Appearance (index 1 = Light, 2 = Dark, otherwise
    /// follow the system theme), then re-applies the accent and the steel layer.
    /// </summary>
    private void OnThemeChanged(object? sender, int themeIndex)
    {
        if (themeIndex == 1)
        {
            Wpf.Ui.Appearance.ApplicationThemeManager.Apply(Wpf.Ui.Appearance.ApplicationTheme.Light, WindowBackdropType.Mica, true);
        }
        else if (themeIndex == 2)
        {
            Wpf.Ui.Appearance.ApplicationThemeManager.Apply(Wpf.Ui.Appearance.ApplicationTheme.Dark, WindowBackdropType.Mica, true);
        }
        else
        {
            ApplicationThemeManager.ApplySystemTheme();
        }
        // Accent and steel layer are re-applied after every branch, including the system-theme
        // one.
        PadForge.Common.EmberTheme.ApplyAccent();
        UpdateSteelLayer();
    }

    /// <summary>
    /// The Steel atmosphere layer behind the window: visible only while the dark theme is active.
    /// </summary>
    private void UpdateSteelLayer()
    {
        // This checks the theme actually in effect, so a system theme that resolves to dark also
        // shows the steel layer.
        bool isSteelDark = Wpf.Ui.Appearance.ApplicationThemeManager.GetAppTheme() == Wpf.Ui.Appearance.ApplicationTheme.Dark;
        SteelLayer.Visibility = isSteelDark ? Visibility.Visible : Visibility.Collapsed;
    }


    /// <summary>Marker filename used by the previous first-run design. The tour overlay is skipped if the marker exists, so existing installs don't see the tour again.</summary>
    private static string LegacyFirstRunMarkerPath
        => System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PadForge.firstrun");

    /// <summary>The highlight targets and narration for the first-run tour, in visit order. Built per run so the strings are read from the Strings catalogue at the moment the tour starts.</summary>
    private (FrameworkElement Target, string Title, string Body)[] BuildTourStops() =>
    [
        ((FrameworkElement)DashboardPageView.EngineCard,   Strings.Instance.Tour_Engine_Title,   Strings.Instance.Tour_Engine_Body),
        ((FrameworkElement)DashboardPageView.SlotsItemsControl, Strings.Instance.Tour_Cards_Title,    Strings.Instance.Tour_Cards_Body),
        (NavView,                                                Strings.Instance.Tour_Slots_Title,    Strings.Instance.Tour_Slots_Body),
        ((FrameworkElement)DashboardPageView.ServicesSection,    Strings.Instance.Tour_Services_Title, Strings.Instance.Tour_Services_Body),
        (StatusBarBorder,                                        Strings.Instance.Tour_Status_Title,   Strings.Instance.Tour_Status_Body),
    ];

    /// <summary>Defers the first-run check until the window has loaded so the dashboard is painted before the overlay drops in. Also migrates the legacy marker file into the new settings flag.</summary>
    private void MaybeShowFirstRun(object sender, RoutedEventArgs e)
    {
        // The handler detaches itself, so the migration and the overlay check run once even if
        // Loaded fires again.
        Loaded -= MaybeShowFirstRun;

        // One-time migration: honour the legacy marker so users who saw the previous first-run
        // panel don't get the tour popping up. Once the flag lands in settings, the marker is no
        // longer needed and gets cleaned up.
        try
        {
            if (File.Exists(LegacyFirstRunMarkerPath))
            {
                if (!_viewModel.Settings.FirstRunTourCompleted)
                {
                    _viewModel.Settings.FirstRunTourCompleted = true;
                    _settingsService?.MarkDirty();
                }
                // The marker is deleted only after the flag is set. If deletion fails, the catch
                // keeps startup going and the next launch tries again.
                File.Delete(LegacyFirstRunMarkerPath);
            }
        }
        catch { /* best-effort */ }

        // Both Skip and the last step's Done set this flag through CompleteFirstRun, so the
        // overlay appears only until one of them is used.
        if (!_viewModel.Settings.FirstRunTourCompleted)
            FirstRunOverlay.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Re-runs the first-run tour on demand. Resets the overlay to the welcome panel state so the
    /// user gets the same "Begin / Skip" choice they saw on a fresh install. Does NOT touch
    /// the tour completion flag.
    /// </summary>
    public void StartFirstRunTour()
    {
        // Pull the user back to Dashboard so every highlight target is anchorable.
        SelectNavItemByTag("Dashboard");

        // Show the overlay in welcome-panel state and keep the spotlight canvas hidden until
        // the user clicks Begin. Reset the dim cutout so the overlay covers the background fully.
        WelcomePanel.Visibility = Visibility.Visible;
        TourCanvas.Visibility = Visibility.Collapsed;
        // Rect.Empty removes the cutout, so the dim layer covers everything behind the welcome
        // panel.
        TourDimHole.Rect = Rect.Empty;
        FirstRunOverlay.Visibility = Visibility.Visible;
    }

    private void FirstRunBegin_Click(object sender, RoutedEventArgs e)
    {
        // Tour starts on the Dashboard so the engine card / cards / Services / status bar all
        // anchor correctly.
        NavigateToTag("Dashboard");

        // Swap from welcome panel to spotlight canvas, then walk to the first stop.
        WelcomePanel.Visibility = Visibility.Collapsed;
        TourCanvas.Visibility = Visibility.Visible;
        ShowTourStep(0);
    }

    private void FirstRunSkip_Click(object sender, RoutedEventArgs e)
    {
        CompleteFirstRun();
    }

    private void TourNext_Click(object sender, RoutedEventArgs e)
    {
        ShowTourStep(_tourStep + 1);
    }

    /// <summary>
    /// Lay out the spotlight for the requested tour stop. The target is brought into view first,
    /// then the positioning runs in a Loaded-priority dispatch so layout has settled before the
    /// target is measured.
    /// </summary>
    private void ShowTourStep(int index)
    {
        var stops = BuildTourStops();
        // Next on the last stop, labelled Done, asks for index stops.Length and ends the tour
        // here.
        if (index >= stops.Length)
        {
            CompleteFirstRun();
            return;
        }
        _tourStep = index;
        var (target, title, body) = stops[index];

        // 1-based progress, e.g. "2 / 5" on the second of five stops.
        TourStepLabel.Text = $"{index + 1} / {stops.Length}";
        TourTitle.Text = title;
        TourBody.Text = body;
        TourNextBtn.Content = index == stops.Length - 1
            ? Strings.Instance.FirstRun_Done
            : Strings.Instance.FirstRun_Next;

        target.BringIntoView();

        // BringIntoView may scroll. Loaded priority runs after the layout pass, so ActualWidth and
        // the transform reflect the scrolled position.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => PositionTourStep(target)));
    }

    /// <summary>
    /// Position the spotlight, highlight, and tooltip for one tour stop. Coordinates are computed
    /// relative to the overlay grid; the Canvas children use Canvas.Left/Top from the grid origin.
    /// </summary>
    private void PositionTourStep(FrameworkElement target)
    {
        try
        {
            // 1. Bounds of the target relative to the overlay.
            double targetW = target.ActualWidth;
            double targetH = target.ActualHeight;
            var pos = target.TransformToVisual(FirstRunOverlay).Transform(new Point(0, 0));

            // 2. For the NavigationView we want the sidebar pane only — not the wide page
            //    container — so the width comes from the open or compact pane length.
            if (ReferenceEquals(target, NavView))
            {
                // The NavigationView element spans the page area too, so its width is replaced by
                // the pane length for the current open or compact state.
                targetW = NavView.IsPaneOpen
                    ? NavView.OpenPaneLength
                    : NavView.CompactPaneLength;
                targetH = NavView.ActualHeight;
            }

            // 3. Clamp the cutout so it can't extend past the status bar (or, for the status bar
            //    itself, past the bottom of the overlay).
            double overlayW = FirstRunOverlay.ActualWidth;
            double overlayH = FirstRunOverlay.ActualHeight;
            double statusBarTop = StatusBarBorder.TransformToVisual(FirstRunOverlay).Transform(new Point(0, 0)).Y;

            // 4. Spotlight cutout + highlight rect.
            double pad = 4;
            // Pad the target by 4 on each side but keep a 2 margin inside the overlay. Example:
            // pos.X 100 and targetW 200 give left 96 and right 304, unless overlayW - 2 is
            // smaller.
            double left = Math.Max(pos.X - pad, 2);
            double top = Math.Max(pos.Y - pad, 2);
            double right = Math.Min(pos.X + targetW + pad, overlayW - 2);
            // For every stop except the status bar, the cutout ends 6 above the status bar, so the
            // bar itself stays dimmed.
            double bottom = Math.Min(pos.Y + targetH + pad,
                (target == StatusBarBorder ? overlayH - 2 : statusBarTop - 6));

            Canvas.SetLeft(TourHighlight, left);
            Canvas.SetTop(TourHighlight, top);
            // Clamping can make right < left or bottom < top when the target lies outside the
            // overlay, so sizes are floored at 0.
            TourHighlight.Width = Math.Max(0, right - left);
            TourHighlight.Height = Math.Max(0, bottom - top);

            // EvenOdd geometry punches a hole — anything inside the rect renders transparent
            // so the highlighted element shows through.
            TourDimHole.Rect = new Rect(left, top, Math.Max(0, right - left), Math.Max(0, bottom - top));

            // 5. Speech bubble — place it to the right of the target when there's room,
            //    otherwise swing it under the target.
            double tipX = pos.X + targetW + 14;
            double tipY = pos.Y;
            // Rough estimate of bubble footprint — 320 wide + up to ~200 tall.
            if (tipX + 332 > overlayW)
            {
                tipX = Math.Max(12, Math.Min(pos.X, overlayW - 332));
                tipY = pos.Y + targetH + 12;
            }
            // The 212 is the estimated 200 height plus the 12 margin, so a bubble pushed up still
            // ends 12 above the overlay bottom.
            if (tipY + 200 > overlayH)
            {
                tipY = Math.Max(12, overlayH - 212);
            }
            // Floor at 12 so the bubble doesn't go above the window.
            if (tipY < 12) tipY = 12;

            Canvas.SetLeft(TourTip, tipX);
            Canvas.SetTop(TourTip, tipY);
        }
        catch
        {
            // Visual tree may not be realised yet — the next ShowTourStep / SizeChanged tick
            // re-runs the positioning.
        }
    }

    /// <summary>Recompute geometry when the overlay is resized (window maximise/restore, fullscreen toggle).</summary>
    private void FirstRunOverlay_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The full dim rect tracks the overlay size on every resize, even while no tour step is
        // shown.
        TourDimFull.Rect = new Rect(0, 0, FirstRunOverlay.ActualWidth, FirstRunOverlay.ActualHeight);
        // _tourStep is -1 whenever no tour is running; CompleteFirstRun resets it to that value.
        if (_tourStep >= 0 && TourCanvas.Visibility == Visibility.Visible)
        {
            var stops = BuildTourStops();
            if (_tourStep < stops.Length) PositionTourStep(stops[_tourStep].Target);
        }
    }

    private void CompleteFirstRun()
    {
        FirstRunOverlay.Visibility = Visibility.Collapsed;
        // Reset spotlight state so a later re-run of the tour starts clean
        // rather than reusing a stale dim cutout from the previous run.
        WelcomePanel.Visibility = Visibility.Visible;
        TourCanvas.Visibility = Visibility.Collapsed;
        // Clearing the cutout and returning to the welcome panel means a re-run via
        // StartFirstRunTour starts from the same state as a fresh install.
        TourDimHole.Rect = Rect.Empty;
        _tourStep = -1;
        _viewModel.Settings.FirstRunTourCompleted = true;
        _settingsService?.MarkDirty();
    }

    /// <summary>Sets up the system tray NotifyIcon.</summary>
    private void SetupNotifyIcon()
    {
        _notifyIcon = new System.Windows.Forms.NotifyIcon();
        _notifyIcon.Text = Strings.Instance.Common_PadForge;
        // MainModule can be null; the icon image is then left unset and the tooltip text still
        // applies.
        var exePath = Process.GetCurrentProcess().MainModule?.FileName;
        if (!string.IsNullOrEmpty(exePath))
            _notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(exePath);

        _notifyIcon.MouseClick += (_, e) =>
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // The menu is opened through the WPF dispatcher rather than inside the WinForms
                // click handler.
                Dispatcher.BeginInvoke(() => ShowTrayContextMenu());
            }
        };

        _notifyIcon.DoubleClick += (_, _) => RestoreFromTray();
    }

    /// <summary>
    /// Tray context menu — a WPF ContextMenu placed at the mouse pointer, hosted by a zero-size,
    /// fully transparent borderless window that is created on first use and never shown in the
    /// taskbar. Offers "Show" and "Exit".
    /// </summary>
    private void ShowTrayContextMenu()
    {
        // Lazily construct the host: it must be alive before ContextMenu.PlacementTarget resolves.
        if (_trayMenuHost == null)
        {
            // Created once and reused by every later menu. It has zero size, is fully transparent
            // and stays out of the taskbar, so showing it leaves nothing visible.
            _trayMenuHost = new Window
            {
                Width = 0, Height = 0,
                WindowStyle = WindowStyle.None,
                ShowInTaskbar = false,
                AllowsTransparency = true,
                Opacity = 0
            };
            // The host is shown before it becomes the PlacementTarget, so the menu has a live
            // window to attach to.
            _trayMenuHost.Show();
        }

        // A new menu is built on each right-click, so its headers read the current strings.
        var menu = new System.Windows.Controls.ContextMenu
        {
            PlacementTarget = _trayMenuHost,
            Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint
        };

        var openApp = new System.Windows.Controls.MenuItem { Header = Strings.Instance.Main_ShowPadForge, FontWeight = FontWeights.SemiBold };
        openApp.Click += (_, _) => RestoreFromTray();
        menu.Items.Add(openApp);

        menu.Items.Add(new System.Windows.Controls.Separator());

        var exitApp = new System.Windows.Controls.MenuItem { Header = Strings.Instance.Tray_Exit };
        exitApp.Click += (_, _) =>
        {
            // Exit runs PrepareForExit and hides the tray icon before Close. Without hiding it,
            // the icon can linger in the notification area after the process ends.
            PrepareForExit();
            if (_notifyIcon != null)
                _notifyIcon.Visible = false;
            Close();
        };
        menu.Items.Add(exitApp);

        menu.IsOpen = true;
    }

    /// <summary>Handles window state changes (minimize to tray).</summary>
    private void OnStateChanged(object? sender, EventArgs e)
    {
        // The window is hidden only when MinimizeToTray is set. The null-forgiving use assumes
        // SetupNotifyIcon ran before any state change.
        if (WindowState == WindowState.Minimized && _viewModel.Settings.MinimizeToTray)
        {
            Hide();
            _notifyIcon!.Visible = true;
        }

        // Persist window state (normal/maximized) so restore works correctly.
        // Skip when minimized — we want to restore back to Normal, not to Minimized.
        if (WindowState != WindowState.Minimized)
        {
            _viewModel.Settings.MainWindowState = (int)WindowState;
            _settingsService!.MarkDirty();
        }

        // Window dimensions change during maximize/restore — recompute the slot-card glow.
        ScheduleSelectionGlowReattach();
    }

    /// <summary>Handles window location/size changes and persists them in Normal state.</summary>
    private void OnLocationOrSizeChanged(object? sender, EventArgs e)
    {
        // Only size changes re-arm the glow debounce; plain moves don't.
        var isSizeEvent = sender != null && e is SizeChangedEventArgs;
        if (isSizeEvent) ScheduleSelectionGlowReattach();

        // Only Normal-state bounds are saved, so maximised or minimised geometry never overwrites
        // the restore size and position.
        if (WindowState != WindowState.Normal) return;

        // Persist position/size when window moves or resizes in Normal state.
        _viewModel.Settings.MainWindowLeft = Left;
        _viewModel.Settings.MainWindowTop = Top;
        _viewModel.Settings.MainWindowWidth = Width;
        _viewModel.Settings.MainWindowHeight = Height;
        _settingsService!.MarkDirty();
    }

    /// <summary>
    /// Schedules a refresh of the controller selection visuals after a size change. Each call
    /// resets the 150 ms debounce so only the settled size reaches the glow. Does nothing when
    /// no glow is applied.
    /// </summary>
    private void ScheduleSelectionGlowReattach()
    {
        // With no glow applied there is nothing to recompute, so no timer is created or restarted.
        if (_glowSelectedControllerTag == null) return;

        if (_glowReattachTimer == null)
        {
            _glowReattachTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(150) };
            _glowReattachTimer.Tick += (_, _) =>
            {
                // The tick stops the timer so it fires once per burst. The tag is checked again
                // because the glow may have been cleared during the wait.
                _glowReattachTimer.Stop();
                if (_glowSelectedControllerTag == null) return;
                _glowSelectedControllerTag = null;
                RefreshControllerSelectionVisuals();
            };
        }

        // Stop then Start restarts the 150 ms interval. Resize events 20 ms apart produce one
        // refresh 150 ms after the last of them.
        _glowReattachTimer.Stop();
        _glowReattachTimer.Start();
    }

    /// <summary>Restores the window from the system tray.</summary>
    private void RestoreFromTray()
    {
        // Show, WindowState and Activate raise window events of their own. The flag makes a nested
        // call return at once, and finally always clears it.
        if (_isRestoring) return; // Prevent re-entrance.
        _isRestoring = true;
        try
        {
            // Detect tray-hidden state BEFORE we toggle WindowState, so a hidden window comes
            // back Maximized in fullscreen mode and Normal otherwise.
            bool wasTrayHidden = !IsVisible;

            // Restore WindowStyle before Show so the title bar isn't visible for a split second.
            if (_isFullScreen)
                WindowStyle = WindowStyle.None;

            if (wasTrayHidden) Show();
            if (wasTrayHidden || WindowState == WindowState.Minimized)
                WindowState = _isFullScreen ? WindowState.Maximized : WindowState.Normal;
            Activate();

            // After a restore the icon stays visible only when AlwaysShowTrayIcon is set.
            _notifyIcon!.Visible = _viewModel.Settings.AlwaysShowTrayIcon;

            // When restoring into fullscreen, force the window to the foreground.
            if (_isFullScreen)
            {
                var restHwnd = new WindowInteropHelper(this).Handle;
                ForceToForeground(restHwnd);
            }

            // Re-apply theme after tray restore so the title bar re-renders with the correct
            // caption button colors.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () =>
            {
                // Theme re-application is deferred to Loaded priority, after the window has been
                // shown and laid out again.
                OnThemeChanged(this, _viewModel.Settings.SelectedThemeIndex);
                // Re-bind the fullscreen glyph to the title bar's button colour.
                FullScreenIcon.SetBinding(System.Windows.Controls.TextBlock.ForegroundProperty,
                    new System.Windows.Data.Binding(nameof(TitleBar.ButtonsForeground))
                    {
                        Source = AppTitleBar,
                    });
            });
        }
        finally
        {
            _isRestoring = false;
        }
    }

    // --- Copy/Paste Settings ---

    private void OnCopySettings(PadViewModel padVm)
    {
        var setting = _inputService!.GetCurrentPadSetting(padVm.PadIndex);
        // Non-null setting OR configured slot — never copy true defaults.
        if (setting == null && !PadForge.Common.Input.SettingsManager.SlotCreated[padVm.PadIndex])
        {
            _viewModel.SetStatus(Strings.Instance.Status_NoDeviceToCopyFrom, isError: true);
            return;
        }

        try
        {
            setting = SlotAppearancePersistence.CreateClipboardSetting(padVm, setting);

            var outputType = padVm.OutputType;
            // The slot's extended flag (Extended and Nintendo), the flag paste compares with the
            // target's own (InputService.SlotLayoutOf).
            bool isExtended = InputService.SlotLayoutOf(padVm).IsExtended;
            // Carry the slot's profile id through.
            setting.SlotProfileId = padVm.ProfileId;
            // Carry every row of the slot's binding domain, not just one device's.
            setting.SlotMultiSourceRows = InputService.ExtractAllRowsForSlot(padVm.PadIndex);
            // Only the slot-wide rows set above travel on the clipboard; the device-scoped set is
            // cleared.
            setting.DeviceScopedMultiSourceRows = null;

            // Serialize extended config, device configs, and macros directly into the setting's JSON fields.
            // This ensures all tabs (including the active one) are captured from in-memory state.
            var jsonOpts = new System.Text.Json.JsonSerializerOptions { WriteIndented = false };

            var deviceConfigs = SlotAppearancePersistence.FilterClipboardDeviceConfigs(
                setting,
                _settingsService!.BuildDeviceConfigSnapshotForSlot(padVm.PadIndex));
            if (deviceConfigs != null && deviceConfigs.Length > 0)
                setting.SlotDeviceConfigsJson = System.Text.Json.JsonSerializer.Serialize(deviceConfigs, jsonOpts);

            var extConfig = _settingsService.BuildExtendedConfigSnapshotForSlot(padVm.PadIndex);
            if (extConfig != null)
                setting.SlotExtendedConfigJson = System.Text.Json.JsonSerializer.Serialize(extConfig, jsonOpts);

            var midiConfig = _settingsService.BuildMidiConfigSnapshotForSlot(padVm.PadIndex);
            if (midiConfig != null)
                setting.SlotMidiConfigJson = System.Text.Json.JsonSerializer.Serialize(midiConfig, jsonOpts);

            var kbmConfig = _settingsService.BuildKbmConfigSnapshotForSlot(padVm.PadIndex);
            if (kbmConfig != null)
                setting.SlotKbmConfigJson = System.Text.Json.JsonSerializer.Serialize(kbmConfig, jsonOpts);

            setting.SlotShiftActivatorsJson = InputService.BuildShiftLayerSnapshotJson(padVm.PadIndex);
            setting.SlotMenusJson = InputService.BuildMenusSnapshotJson(padVm.PadIndex);
            setting.SlotSetExtrasJson = InputService.BuildSlotSetExtrasJson(padVm.PadIndex);

            // Serialize macros with extended config round-trip fields.
            var macroDatas = new List<MacroData>(padVm.Macros.Count);
            foreach (var m in padVm.Macros)
                macroDatas.Add(SettingsService.BuildMacroDataForMacro(m, padVm.PadIndex));
            setting.SlotMacrosJson = SettingsService.SerializeMacrosToClipboard(macroDatas.ToArray());

            // Per-(device, layer) settings for the SOURCE slot.
            var perDeviceEntries = InputService.BuildPerDeviceSettingsSnapshot(
                padVm.PadIndex, outputType, isExtended);
            // Always written, as an empty array when there are no entries, unlike the other
            // sections, which are skipped when null.
            setting.SlotPerDeviceSettingsJson = System.Text.Json.JsonSerializer.Serialize(
                perDeviceEntries ?? Array.Empty<PerDeviceSettingsEntry>(), jsonOpts);

            // The output type and extended flag are written into the JSON; FromJson returns them on
            // paste as sourceOutputType and sourceWantSlotWide.
            ShellLaunch.SetClipboardText(setting.ToJson(outputType, isExtended));
            _viewModel.StatusText = Strings.Instance.Status_SettingsCopied;
        }
        catch (Exception ex)
        {
            _viewModel.SetStatus(string.Format(Strings.Instance.Status_CopyFailed_Format, ex.Message), isError: true);
        }
    }

    private void OnPasteSettings(PadViewModel padVm)
    {
        PadSetting parsedSetting;
        VirtualControllerType sourceOutputType = default;
        bool sourceWantSlotWide = default;
        try
        {
            var json = System.Windows.Clipboard.GetText();
            parsedSetting = PadSetting.FromJson(json, out sourceOutputType, out sourceWantSlotWide);
            if (parsedSetting == null)
            {
                _viewModel.SetStatus(Strings.Instance.Status_InvalidClipboard, isError: true);
                return;
            }

            SlotAppearancePersistence.ApplyClipboardSetting(padVm, parsedSetting);

            var target = padVm.OutputType;
            bool targetIsExtended = InputService.SlotLayoutOf(padVm).IsExtended;

            // (source, destination) shape classification.
            var targetLayout = InputService.SlotLayoutOf(padVm);
            var srcLayout = InputService.ClipboardSlotLayout(parsedSetting, sourceOutputType, sourceWantSlotWide);
            // The shape classification is computed once from the source and target layouts. It
            // gates shift layers and menus and is passed along with set extras.
            bool copyWhole = InputService.CopiesWhole(srcLayout, targetLayout);
            var wireMove = InputService.WireMoveOf(srcLayout, targetLayout);

            InputService.ApplySlotRowsFromClipboard(
                padVm.PadIndex, parsedSetting, sourceOutputType, sourceWantSlotWide,
                InputService.SlotLayoutOf(padVm));

            // Shift layers and menus are only applied when the clipboard copies whole onto this slot.
            if (!string.IsNullOrEmpty(parsedSetting.SlotShiftActivatorsJson) && copyWhole)
                InputService.ApplyShiftLayerSnapshotJson(padVm.PadIndex, parsedSetting.SlotShiftActivatorsJson);
            if (!string.IsNullOrEmpty(parsedSetting.SlotMenusJson) && copyWhole)
                InputService.ApplyMenusSnapshotJson(padVm.PadIndex, parsedSetting.SlotMenusJson);

            // Set extras are applied with the shape classification.
            if (!string.IsNullOrEmpty(parsedSetting.SlotSetExtrasJson))
                InputService.ApplySlotSetExtrasJson(padVm.PadIndex,
                    parsedSetting.SlotSetExtrasJson, copyWhole, wireMove);

            ApplySlotMacrosFromClipboard(padVm, parsedSetting.SlotMacrosJson);

            _inputService!.ApplyPadSettingToCurrentDeviceTranslated(
                padVm.PadIndex, parsedSetting, sourceOutputType, sourceWantSlotWide,
                target, targetIsExtended, null, srcLayout);

            // Each section deserialises in its own try, so one malformed section is skipped while
            // the others still apply. Absent or empty sections leave the slot's current config as
            // it is.
            if (!string.IsNullOrEmpty(parsedSetting.SlotDeviceConfigsJson))
            {
                try
                {
                    var configs = System.Text.Json.JsonSerializer.Deserialize<DeviceSlotConfigData[]>(
                        parsedSetting.SlotDeviceConfigsJson);
                    _settingsService!.ApplyDeviceSlotConfigsToSlot(
                        padVm.PadIndex,
                        SlotAppearancePersistence.FilterClipboardDeviceConfigs(parsedSetting, configs));
                }
                catch { /* bad JSON */ }
            }

            if (!string.IsNullOrEmpty(parsedSetting.SlotExtendedConfigJson))
            {
                try
                {
                    var extConfig = System.Text.Json.JsonSerializer.Deserialize<ExtendedSlotConfigData>(
                        parsedSetting.SlotExtendedConfigJson);
                    _settingsService!.ApplyExtendedConfigToSlot(padVm.PadIndex, extConfig);
                }
                catch { /* bad JSON */ }
            }

            if (!string.IsNullOrEmpty(parsedSetting.SlotMidiConfigJson))
            {
                try
                {
                    var midiConfig = System.Text.Json.JsonSerializer.Deserialize<MidiSlotConfigData>(
                        parsedSetting.SlotMidiConfigJson);
                    _settingsService!.ApplyMidiConfigToSlot(padVm.PadIndex, midiConfig);
                }
                catch { /* bad JSON */ }
            }

            if (!string.IsNullOrEmpty(parsedSetting.SlotKbmConfigJson))
            {
                try
                {
                    var kbmConfig = System.Text.Json.JsonSerializer.Deserialize<KbmSlotConfigData>(
                        parsedSetting.SlotKbmConfigJson);
                    _settingsService!.ApplyKbmConfigToSlot(padVm.PadIndex, kbmConfig);
                }
                catch { /* bad JSON */ }
            }

            // Per-(device, layer) settings.
            if (!string.IsNullOrEmpty(parsedSetting.SlotPerDeviceSettingsJson))
            {
                try
                {
                    var entries = System.Text.Json.JsonSerializer.Deserialize<PerDeviceSettingsEntry[]>(
                        parsedSetting.SlotPerDeviceSettingsJson);
                    _inputService.ApplyPerDeviceSettingsToSlot(
                        padVm.PadIndex, entries, sourceOutputType, sourceWantSlotWide,
                        target, targetIsExtended, srcLayout);
                }
                catch { /* bad JSON */ }
            }

            // Refresh the slot's view model from the freshly pasted state.
            var pastedSets = PadForge.Common.Input.SettingsManager.SlotMappingSets;
            // The index is range-checked, so a missing set rebuilds the layer tabs from null
            // activators.
            MappingSet? pastedSet = pastedSets != null
                && padVm.PadIndex >= 0 && padVm.PadIndex < pastedSets.Length
                    ? pastedSets[padVm.PadIndex] : null;
            padVm.RebuildLayerTabs(pastedSet?.ShiftActivators);
            padVm.ReloadMenus();
            InputService.RefreshMappingsToViewModel(padVm);
            padVm.ReloadRumbleAudio();
            padVm.ReloadSocd();
            padVm.ReloadKeepAwake();
            // Rumble audio is reconciled only when set extras were part of the paste.
            if (!string.IsNullOrEmpty(parsedSetting.SlotSetExtrasJson))
                Common.Input.RumbleAudioService.RequestReconcile();
            _settingsService!.MarkDirty();
            _viewModel.StatusText = Strings.Instance.Status_SettingsPasted;
        }
        catch (Exception ex)
        {
            _viewModel.SetStatus(string.Format(Strings.Instance.Status_PasteFailed_Format, ex.Message), isError: true);
        }
    }

    // --- Copy/Paste Macro ---

    private void OnCopyMacro(PadViewModel padVm)
    {
        try
        {
            var macro = padVm.SelectedMacro;
            if (macro == null) return;
            var md = SettingsService.BuildMacroDataForMacro(macro, padVm.PadIndex);
            ShellLaunch.SetClipboardText(SettingsService.SerializeMacrosToClipboard(new[] { md }));
            _viewModel.StatusText = Strings.Instance.Status_MacroCopied;
        }
        catch (Exception ex)
        {
            _viewModel.SetStatus(string.Format(Strings.Instance.Status_CopyFailed_Format, ex.Message), isError: true);
        }
    }

    /// <summary>
    /// Whether a pasted macro's <paramref name="mask"/> names a layer reachable from this slot.
    /// An empty mask or the base layer always counts. A mapping set whose shift activators
    /// declare the name (as its layer mask or among its cycle layers) counts when it is the
    /// slot's own set, or when the slot's set shares the import domain for that name.
    /// </summary>
    internal static bool DestinationDeclaresLayer(PadViewModel padVm, string? mask)
    {
        // An empty mask, "Base", or no mapping sets at all always keep the macro's mask.
        if (string.IsNullOrEmpty(mask)) return true;
        if (string.Equals(mask, "Base", StringComparison.Ordinal)) return true;
        var sets = PadForge.Common.Input.SettingsManager.SlotMappingSets;
        if (sets == null) return true;

        MappingSet? targetSet = padVm != null
                                && padVm.PadIndex >= 0 && padVm.PadIndex < sets.Length
            ? sets[padVm.PadIndex] : null;

        for (int i = 0; i < sets.Length; i++)
        {
            var set = sets[i];
            var acts = set?.ShiftActivators;
            if (acts == null) continue;

            bool nameInCandidate = false;
            foreach (var a in acts)
            {
                if (a == null) continue;
                if (string.Equals(a.LayerMask, mask, StringComparison.Ordinal)
                    || Common.Input.InputManager.PipeListContains(a.CycleLayers, mask))
                {
                    nameInCandidate = true;
                    break;
                }
            }
            if (!nameInCandidate) continue;

            // A set that declares the name counts only if it is the destination's own set, or if
            // the destination shares the import domain for that name.
            if (!ReferenceEquals(set, targetSet)
                && !(targetSet != null && Common.Input.InputManager.SlotSharesImportDomain(targetSet, mask)))
                continue;

            // True only when the pasted macro actually reaches the named layer.
            return true;
        }
        // No qualifying set declared the name, so the caller clears the mask.
        return false;
    }

    private void OnPasteMacro(PadViewModel padVm)
    {
        try
        {
            var envelope = SettingsService.TryParseMacroClipboard(System.Windows.Clipboard.GetText());
            if (envelope == null)
            {
                _viewModel.SetStatus(Strings.Instance.Status_MacroClipboardInvalid, isError: true);
                return;
            }

            MacroItem? lastAdded = null;
            foreach (var md in envelope.Macros)
            {
                var macro = SettingsService.LoadMacroFromData(
                    md, padVm.OutputType,
                    padVm.ExtendedConfig?.ButtonCount, padVm.ProfileId);
                macro.PadIndex = padVm.PadIndex;
                // Clipboard mask is dropped only when it names no layer the destination declares.
                if (!DestinationDeclaresLayer(padVm, macro.LayerMask)) macro.LayerMask = "";
                padVm.Macros.Add(macro);
                lastAdded = macro;
            }

            // The last pasted macro becomes the selection. An envelope with no macros leaves the
            // selection alone but still marks settings dirty.
            if (lastAdded != null) padVm.SelectedMacro = lastAdded;
            _settingsService!.MarkDirty();
            _viewModel.StatusText = Strings.Instance.Status_MacroPasted;
        }
        catch (Exception ex)
        {
            _viewModel.SetStatus(string.Format(Strings.Instance.Status_PasteFailed_Format, ex.Message), isError: true);
        }
    }

    /// <summary>
    /// Display name of a virtual controller slot: the global slot number, the controller type
    /// and, when the slot appears in that type's order, its position within the type.
    /// </summary>
    private static string FormatVcSlotName(int slotIndex, VirtualControllerType outputType)
    {
        int globalNumber = PadForge.Common.Input.SettingsManager.SlotOrders.GetGlobalSlotNumber(slotIndex);
        // A non-positive global number falls back to the 1-based slot index.
        if (globalNumber <= 0)
            globalNumber = slotIndex + 1;

        // IndexOf returns -1 when the slot is absent from this type's order, giving 0 and the name
        // without a type number. Example: order [5, 2] and slotIndex 2 gives typeNumber 2.
        int typeNumber = PadForge.Common.Input.SettingsManager.SlotOrders.GetOrderFor(outputType).IndexOf(slotIndex) + 1;
        string typeName = ControllerTypeDisplayName(outputType);
        // Replace substitutes only "{0}", so other braces in a translated format string cannot
        // make it throw the way string.Format would.
        string slotName = Strings.Instance.Main_VirtualController_Format.Replace("{0}", globalNumber.ToString());
        if (typeNumber <= 0)
            return slotName + " — " + typeName;
        return $"{slotName} — {typeName} {typeNumber}";
    }

}
