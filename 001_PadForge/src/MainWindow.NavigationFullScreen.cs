using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.ViewModels;

namespace PadForge
{
    public partial class MainWindow : FluentWindow
    {
        // ========================================================
        // Controller Type Selection Popup
        // ========================================================

        /// <summary>
        /// Adds one row per virtual controller type (Xbox, PlayStation, Nintendo, Extended,
        /// Keyboard + Mouse, MIDI, VR) to the popup stack. The MIDI and VR rows are disabled
        /// when their backends are unavailable or the slot cannot take another VR pad.
        /// </summary>
        private void AddRetypeButtons(StackPanel stack, Popup popup, int padIndex)
        {
            var pad = _viewModel.Pads[padIndex];
            var currentType = pad.OutputType;
            var midiAvailable = _viewModel.Settings.IsMidiAvailable;
            // VR availability and slot capacity are evaluated once, when the popup is built, not
            // on each click.
            bool vrUsable = PadForge.Common.Input.HMaestroVRController.IsAvailable();
            bool slotCanTakeVr = PadForge.Common.Input.SettingsManager.CanSlotTakeType(
                PadForge.Engine.VirtualControllerType.VR, t => _viewModel.Pads[t].OutputType, padIndex);

            var litColor = System.Windows.Media.Color.FromRgb(0xFF, 0xF3, 0xE8);
            var str = PadForge.Resources.Strings.Strings.Instance;

            // VR is appended last so it sits below the other types.
            AddRetypeButton(stack, popup, padIndex, currentType, litColor,
                PadForge.Engine.VirtualControllerType.Xbox,
                isOn => CreateRetypeIcon(PadForge.Engine.VirtualControllerType.Xbox, isOn),
                str.ControllerType_Xbox, str.ControllerType_Xbox, true, "Xbox");
            AddRetypeButton(stack, popup, padIndex, currentType, litColor,
                PadForge.Engine.VirtualControllerType.DualShock4,
                isOn => CreateRetypeIcon(PadForge.Engine.VirtualControllerType.DualShock4, isOn),
                str.ControllerType_PlayStation, str.ControllerType_PlayStation, true, "PlayStation");
            AddRetypeButton(stack, popup, padIndex, currentType, litColor,
                PadForge.Engine.VirtualControllerType.SwitchPro,
                isOn => CreateRetypeIcon(PadForge.Engine.VirtualControllerType.SwitchPro, isOn),
                str.ControllerType_Nintendo, str.ControllerType_Nintendo, true, "Nintendo");
            AddRetypeButton(stack, popup, padIndex, currentType, litColor,
                PadForge.Engine.VirtualControllerType.Xbox360,
                isOn => CreateRetypeIcon(PadForge.Engine.VirtualControllerType.Xbox360, isOn),
                str.ControllerType_Extended, str.ControllerType_Extended, true, "Extended");
            AddRetypeButton(stack, popup, padIndex, currentType, litColor,
                PadForge.Engine.VirtualControllerType.KeyboardMouse,
                isOn => CreateRetypeIcon(PadForge.Engine.VirtualControllerType.KeyboardMouse, isOn),
                str.ControllerType_KeyboardMouse, str.ControllerType_KeyboardMouse, true, "KeyboardMouse");
            // Only the second text changes when MIDI is unavailable; the first stays the type
            // name.
            AddRetypeButton(stack, popup, padIndex, currentType, litColor,
                PadForge.Engine.VirtualControllerType.MidiGamepad,
                isOn => CreateRetypeIcon(PadForge.Engine.VirtualControllerType.MidiGamepad, isOn),
                str.ControllerType_MIDI,
                midiAvailable ? str.ControllerType_MIDI : str.Main_MIDI_NotRunning,
                midiAvailable, "Midi");
            // Missing SteamVR takes precedence over the slot limit in the VR text, and either one
            // disables the row.
            AddRetypeButton(stack, popup, padIndex, currentType, litColor,
                PadForge.Engine.VirtualControllerType.VR,
                isOn => CreateRetypeIcon(PadForge.Engine.VirtualControllerType.VR, isOn),
                str.ControllerType_VR,
                !vrUsable ? str.Main_VR_RequiresSteamVR
                    : !slotCanTakeVr ? string.Format(str.Main_VR_Max_Format, 1)
                    : str.ControllerType_VR,
                vrUsable && slotCanTakeVr, "Vr");
        }

        /// <summary>
        /// Opens the profile-switcher popup anchored to the given element.
        /// Clicking the trigger again while the popup is open closes it.
        /// </summary>
        private void ShowProfileSwitcherPopup(UIElement anchor, PlacementMode placement = PlacementMode.Bottom)
        {
            // Toggle behavior — clicking the trigger again closes the popup.
            if (_profileSwitcherPopup != null && _profileSwitcherPopup.IsOpen)
            {
                // Clearing the field means the next click builds a fresh popup instead of
                // reopening this one.
                _profileSwitcherPopup.IsOpen = false;
                _profileSwitcherPopup = null;
                return;
            }
            // Suppress reopen if it just closed — the click that dismissed the popup
            // would otherwise immediately reopen it.
            if ((DateTime.UtcNow - _profilePopupClosedAt).TotalMilliseconds < 300) return;

            var popup = new Popup
            {
                StaysOpen = false,
                Placement = placement,
                PlacementTarget = anchor,
                AllowsTransparency = true
            };
            popup.Closed += OnProfileSwitcherPopupClosed;
            _profileSwitcherPopup = popup;

            var grid = new Grid { Margin = new Thickness(10) };

            // Drop shadow border behind the popup content.
            var shadowBorder = new Border { CornerRadius = new CornerRadius(6) };
            shadowBorder.Effect = new DropShadowEffect
            {
                BlurRadius = 8,
                Opacity = 0.3,
                ShadowDepth = 2
            };
            grid.Children.Add(shadowBorder);

            // Opaque border with theme background — must match the popup to obscure content behind.
            var border = new Border
            {
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(6),
                BorderThickness = new Thickness(1)
            };
            border.SetResourceReference(Border.BorderBrushProperty, "ControlStrokeColorDefaultBrush");
            grid.Children.Add(border);

            // Close popup on any mouse press outside the popup.
            _profilePopupDismissHandler = (_, _) => popup.IsOpen = false;
            PreviewMouseDown += _profilePopupDismissHandler;

            popup.Closed += OnProfilePopupLifecycleClosed;

            ApplyPopupChromeColors();
            ApplicationThemeManager.Changed += OnProfilePopupThemeChanged;
            popup.Closed += OnProfilePopupThemeUnsubscribe;

            var list = new StackPanel();

            foreach (var item in _viewModel.Settings.ProfileItems)
            {
                var capturedItem = item;

                // Indicator: flame outline. Active rows show the ember fill + glow,
                // inactive rows an empty outline in the tertiary text color.
                // Forced LTR so the shape isn't mirrored in right-to-left locales.
                var indicatorShape = new Path
                {
                    FlowDirection = FlowDirection.LeftToRight,
                    Data = TryFindResource("FlameOuterGeometry") as Geometry,
                    Width = 11,
                    Height = 13,
                    Stretch = Stretch.Uniform,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 6, 0) // Trailing gap before profile name.
                };
                if (item.IsActive)
                {
                    indicatorShape.SetResourceReference(Shape.FillProperty, "EmberBrush");
                    indicatorShape.Effect = new DropShadowEffect
                    {
                        Color = System.Windows.Media.Color.FromRgb(0xFF, 0x6B, 0x2C),
                        BlurRadius = 8, ShadowDepth = 0, Opacity = 0.5
                    };
                }
                else
                {
                    indicatorShape.Fill = Brushes.Transparent;
                    indicatorShape.StrokeThickness = 1.1;
                    indicatorShape.SetResourceReference(Shape.StrokeProperty, "TextFillColorTertiaryBrush");
                }

                // FindResource throws if BodyFontFamily is missing, unlike the TryFindResource
                // lookup for the indicator geometry, which just leaves the shape empty.
                var nameText = new System.Windows.Controls.TextBlock
                {
                    Text = item.Name,
                    FontFamily = (System.Windows.Media.FontFamily)FindResource("BodyFontFamily"),
                    MaxWidth = 240,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    ToolTip = item.Name,
                    VerticalAlignment = VerticalAlignment.Center
                };
                // Resource references keep the brush following theme changes while the popup is
                // open.
                nameText.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty,
                    item.IsActive ? "EmberHotBrush" : "TextFillColorPrimaryBrush");

                var content = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                content.Children.Add(indicatorShape);
                content.Children.Add(nameText);

                var btn = new System.Windows.Controls.Button
                {
                    Content = content,
                    Background = Brushes.Transparent,
                    BorderThickness = new Thickness(0),
                    Padding = new Thickness(8, 6, 8, 6),
                    MinWidth = 0,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                    Cursor = Cursors.Hand
                };
                // The default profile uses "Default" instead of its Id, giving
                // "SwitchProfileBtn_Default".
                System.Windows.Automation.AutomationProperties.SetAutomationId(btn,
                    $"SwitchProfileBtn_{(item.IsDefault ? "Default" : item.Id)}");

                btn.Click += (s, ev) =>
                {
                    // The popup closes before the profile switch runs.
                    popup.IsOpen = false;
                    ActivateProfileFromSwitcher(capturedItem);
                };

                list.Children.Add(btn);
            }

            var scrollViewer = new ScrollViewer
            {
                Content = list,
                MaxHeight = 320,
                VerticalScrollBarVisibility = ScrollBarVisibility.Visible
            };

            border.Child = scrollViewer;
            popup.Child = grid;
            PadForge.Common.KeyboardPopup.Wire(popup, anchor, grid);
            // Opened only after the whole content tree is in place.
            popup.IsOpen = true;
        }

        /// <summary>
        /// Click handler for a profile row in the switcher popup.
        /// Routes Default → revert, else load + update header.
        /// </summary>
        private void ActivateProfileFromSwitcher(ProfileListItem item)
        {
            // A null item or a click on the already active row does nothing.
            if (item == null || item.IsActive) return;

            // Recorded before both branches, so reverting to the default also counts as a manual
            // switch.
            _inputService.NoteManualProfileSwitch();
            if (item.IsDefault)
            {
                OnRevertToDefault(this, EventArgs.Empty);
                return;
            }

            _inputService.LoadProfile(item.Id);

            // Refresh header label + status banner from the freshly-loaded profile.
            var loaded = SettingsManager.Profiles.Find(p => p.Id == item.Id);
            if (loaded != null)
            {
                _viewModel.Settings.ActiveProfileInfo = loaded.Name;
                _viewModel.StatusText = string.Format(
                    PadForge.Resources.Strings.Strings.Instance.Status_ProfileLoaded_Format, loaded.Name);
            }

            _settingsService.MarkDirty();
        }

        /// <summary>
        /// Routes a slot-pill click to the slot's controller page.
        /// </summary>
        private void NavigateToSlot(int slotIndex)
        {
            // Nav tags are 1-based: slot 0 maps to "Pad1".
            SelectNavItemByTag($"Pad{slotIndex + 1}");
        }

        /// <summary>
        /// Last active slot of the given type in the current order, or -1 if none.
        /// </summary>
        private int FindLastSlotOfType(VirtualControllerType type)
        {
            var order = SettingsManager.SlotOrders.GetOrderFor(type);
            // Walking backward returns the last matching slot in the order; entries outside 0–15
            // are skipped.
            for (int i = order.Count - 1; i >= 0; i--)
            {
                int idx = order[i];
                if (idx >= 0 && idx < 16
                    && SettingsManager.SlotCreated[idx] && _viewModel.Pads[idx].OutputType == type)
                    return idx;
            }
            // Safety net for when the order list is out of sync.
            int best = -1;
            // The fallback ignores the order and returns the highest matching slot index.
            for (int i = 0; i < 16; i++)
                if (SettingsManager.SlotCreated[i] && _viewModel.Pads[i].OutputType == type)
                    best = i;
            return best;
        }

        /// <summary>
        /// Programmatically select a NavigationViewItem by its Tag value, clearing other selections,
        /// and switch to the matching page.
        /// </summary>
        private bool SelectNavItemByTag(string tag)
        {
            // Navigation happens even when no item matched; the return value only reports the
            // match.
            bool found = SetNavActiveByTag(tag);
            NavigateToTag(tag);
            return found;
        }

        /// <summary>
        /// Sets NavigationViewItem.IsActive for the item matching the given tag.
        /// Must be called AFTER all structural changes (layout updates, collection rebuilds) are complete,
        /// so WPF doesn't reset IsActive during ApplyTemplate/MeasureOverride.
        /// </summary>
        private bool SetNavActiveByTag(string tag)
        {
            return ApplyNavActive(NavView.MenuItems, NavView.FooterMenuItems, tag);
        }

        /// <summary>
        /// Clears <see cref="NavigationViewItem.IsActive"/> on every menu and footer item, then
        /// activates the first item whose Tag matches <paramref name="tag"/>.
        /// Returns <c>true</c> when a match was found; an empty tag or no match leaves
        /// every item cleared and returns <c>false</c>.
        /// </summary>
        internal static bool ApplyNavActive(
            System.Collections.IEnumerable menuItems,
            System.Collections.IEnumerable footerItems,
            string tag)
        {
            // Both lists are cleared before searching, so at most one item ends up active across
            // menu and footer.
            foreach (var obj in menuItems)
            {
                if (obj is NavigationViewItem nvi) nvi.IsActive = false;
            }
            foreach (var obj in footerItems)
            {
                if (obj is NavigationViewItem nvi) nvi.IsActive = false;
            }

            if (string.IsNullOrEmpty(tag))
                return false;

            // Menu items are searched before footer items, so a tag present in both activates the
            // menu one; non-NavigationViewItem entries and null tags never match.
            foreach (var obj in menuItems)
            {
                if (obj is NavigationViewItem nvi && nvi.Tag?.ToString() == tag)
                {
                    nvi.IsActive = true;
                    return true;
                }
            }
            foreach (var obj in footerItems)
            {
                if (obj is NavigationViewItem nvi && nvi.Tag?.ToString() == tag)
                {
                    nvi.IsActive = true;
                    return true;
                }
            }

            return false;
        }

        // ========================================================
        // Event Handlers
        // ========================================================

        private void NavView_ItemInvoked(NavigationView sender, RoutedEventArgs args)
        {
            if (sender.SelectedItem is NavigationViewItem selected)
            {
                // An untagged item falls back to the Dashboard page.
                var tag = selected.Tag?.ToString() ?? "Dashboard";
                // SelectionChanged checks the same flag, so during a rebuild neither handler
                // navigates.
                if (!_rebuildingControllerSection)
                    NavigateToTag(tag);
            }
        }
        /// <summary>
        /// Updates header content on existing controller nav items in-place (no structural change).
        /// Called during FlushUpdate when only names/emulation changed (status or Main tab updates).
        /// </summary>
        private void RefreshControllerNavItemsInPlace()
        {
            var items = _viewModel.NavControllerItems;
            if (items == null) return;

            foreach (var item in items)
            {
                // Only MenuItems are searched, not footer items; the first item per tag gets the
                // update.
                foreach (var obj in NavView.MenuItems)
                {
                    if (obj is NavigationViewItem nvi && nvi.Tag?.ToString() == item.Tag)
                    {
                        UpdateControllerNavItemContent(nvi, item);
                        break;
                    }
                }
            }
        }

        // ---- Controller type popup management ----

        private void CloseControllerPopup()
        {
            // An already closed popup leaves the field set; only an open popup is closed and
            // cleared.
            if (_controllerTypePopup != null && _controllerTypePopup.IsOpen)
            {
                _controllerTypePopup.IsOpen = false;
                _controllerTypePopup = null;
            }
        }

        /// <summary>
        /// Fires a screen-reader live-region announcement for the current
        /// status message so users relying on Narrator hear the alert even
        /// when focus is elsewhere.
        /// </summary>
        private void AnnounceStatus()
        {
            PadForge.Common.LiveText.Announce(StatusMessageText);
        }

        // Closing the pane drops the glow adorners; reopening reapplies the
        // selection glow once layout has settled.
        private void PaneToggleBtn_Click(object sender, RoutedEventArgs e)
        {
            NavView.IsPaneOpen = !NavView.IsPaneOpen;

            if (!NavView.IsPaneOpen)
            {
                RemoveSelectionGlowAdorner();
                RemoveHoverGlowAdorner();
                return;
            }

            // Loaded priority runs after layout, so the nav item's visuals exist when the glow is
            // reapplied.
            Dispatcher.BeginInvoke(new System.Action(ReshowSelectionGlow),
                System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void ReshowSelectionGlow()
        {
            var tag = _viewModel.SelectedNavTag;
            // Only controller pages have a selection glow to restore.
            if (tag == null || !tag.StartsWith("Pad")) return;

            foreach (var obj in NavView.MenuItems)
            {
                if (obj is not NavigationViewItem nvi) continue;
                if (nvi.Tag?.ToString() != tag) continue;

                PadForge.ViewModels.NavControllerItemViewModel? match = null;
                if (_viewModel.NavControllerItems != null)
                {
                    foreach (var c in _viewModel.NavControllerItems)
                    {
                        if (c.Tag == tag) { match = c; break; }
                    }
                }
                // No view model for this tag: stop without touching the item.
                if (match == null) break;
                UpdateControllerNavItemContent(nvi, match);
                return;
            }
        }

        // ========================================================
        // Branding Bar
        // ========================================================

        private void BrandingBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void UpdateWindowRenderability()
        {
            bool cannotRender = PadForge.Common.AmbientMotionProbe.ComputeCannotRender(
                WindowState == WindowState.Minimized, IsVisible);
            PadForge.Common.AmbientMotionProbe.Instance.IsWindowMinimized = cannotRender;

            if (cannotRender)
            {
                // Sleep the ambient animation timers while nothing can be rendered.
                SetAmbientMotion(false);
            }
            else if (IsActive)
            {
                // Resumed only for the active window; a renderable but inactive window keeps its
                // current motion state.
                SetAmbientMotion(true);
            }
        }

        // Registers for HID and COM-port device-interface notifications and hooks
        // WM_DEVICECHANGE and WM_QUERYENDSESSION on the window's message loop.
        private void SetupHidArrivalHook()
        {
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle();
            var source = System.Windows.Interop.HwndSource.FromHwnd(hwnd);
            if (source == null) return;

            // HID device notification
            var hidFilter = new DEV_BROADCAST_DEVICEINTERFACE
            {
                dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE,
                dbcc_classguid = GUID_DEVINTERFACE_HID
            };
            // dbcc_size is taken from the marshalled layout once the struct exists; the API reads
            // it to know how much of the buffer is the filter.
            hidFilter.dbcc_size = Marshal.SizeOf(hidFilter);

            // One buffer serves both registrations and is freed in the finally, so every
            // RegisterDeviceNotification call has to stay inside the try.
            IntPtr buffer = Marshal.AllocHGlobal(hidFilter.dbcc_size);
            try
            {
                Marshal.StructureToPtr(hidFilter, buffer, false);
                _hidNotify = RegisterDeviceNotification(source.Handle, buffer, DEVICE_NOTIFY_WINDOW_HANDLE);

                // COM port notification (for rescanning serial devices)
                hidFilter.dbcc_classguid = GUID_DEVINTERFACE_COMPORT;
                Marshal.StructureToPtr(hidFilter, buffer, false);
                _comPortNotify = RegisterDeviceNotification(source.Handle, buffer, DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            // The device-change hook depends only on the HID handle; the COM-port registration
            // result is not checked here.
            if (_hidNotify != IntPtr.Zero)
                source.AddHook(OnDeviceChangeMessage);

            // Added whether or not either registration succeeded.
            source.AddHook(OnQueryEndSession);
        }

        private nint OnQueryEndSession(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            // Only queries with the close-app bit are marked handled, which stops WPF's own
            // processing of them; the return value is zero in every case.
            if (msg == WM_QUERYENDSESSION && (lParam & 1) != 0) // ENDSESSION_CLOSEAPP
            {
                handled = true;
                return nint.Zero;
            }
            return nint.Zero;
        }

        private nint OnDeviceChangeMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Newly arrived devices get the automatic hiding rules applied.
            if (msg == WM_DEVICECHANGE
                && (int)wParam == DBT_DEVICEARRIVAL)
            {
                // Exceptions are swallowed so nothing thrown by the service escapes the
                // window-procedure hook; a null service is skipped.
                try { _inputService?.ApplyAutomaticDeviceHiding(null); } catch { }
            }
            // Arrivals and removals both trigger a peripheral rescan.
            if (msg == WM_DEVICECHANGE
                && ((int)wParam == DBT_DEVICEARRIVAL
                    || (int)wParam == DBT_DEVICEREMOVECOMPLETE))
            {
                try { _inputService?.RequestPeripheralRescan(); } catch { }
                try { _peripherals?.Rescan(); } catch { }
            }
            return nint.Zero;
        }

        // ========================================================
        // Native Tooltip for FullScreenBtn
        // ========================================================

        private void SetupNativeTooltip()
        {
            var source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            if (source == null) return;

            // WS_EX_TOPMOST keeps the tooltip above the main window, its owner; the zero size is
            // fine because the control sizes itself.
            _nativeTooltip = CreateWindowEx(
                WS_EX_TOPMOST, "tooltips_class32", "",
                unchecked((int)0x80000003), // WS_POPUP | TTS_ALWAYSTIP | TTS_NOPREFIX
                0, 0, 0, 0,
                source.Handle, nint.Zero, nint.Zero, nint.Zero);

            // If creation fails, no tool is added and no mouse relays are wired, so nothing is
            // ever sent to a zero handle.
            if (_nativeTooltip == nint.Zero) return;

            AddNativeTooltipTool(source.Handle);

            // Re-register on window resize (the button moves) and on DPI changes.
            SizeChanged += (s, ev) => AddNativeTooltipTool(source.Handle);
            DpiChanged += (s, ev) => AddNativeTooltipTool(source.Handle);
            // uFlags is 0 (no TTF_SUBCLASS), so the tooltip only learns of mouse movement through
            // TTM_RELAYEVENT; these relays are what make it show and hide.
            FullScreenBtn.MouseMove += (s, ev) => RelayMouseMessage(source.Handle, 0x0200); // WM_MOUSEMOVE
            FullScreenBtn.MouseLeave += (s, ev) => RelayMouseMessage(source.Handle, 0x02A3); // WM_MOUSELEAVE
        }

        private void AddNativeTooltipTool(nint hwnd)
        {
            var source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            // TransformToDevice maps DIPs to physical pixels: at 150% scaling a button at X=100
            // DIP gets left=150. Without a composition target the scale falls back to 1.
            double dpiScaleX = source?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
            double dpiScaleY = source?.CompositionTarget?.TransformToDevice.M22 ?? 1.0;

            var topLeft = FullScreenBtn.TransformToAncestor(this).Transform(new System.Windows.Point(0, 0));
            var size = FullScreenBtn.RenderSize;

            var ti = new TOOLINFO();
            ti.cbSize = Marshal.SizeOf(typeof(TOOLINFO));
            ti.uFlags = 0;
            ti.hwnd = hwnd;
            // Any fixed id works here, but it must stay the same across calls so the delete below
            // finds the previous entry.
            ti.uId = 9999;
            // The casts truncate toward zero, so an edge can land up to one pixel inside the
            // button.
            ti.rect.left = (int)(topLeft.X * dpiScaleX);
            ti.rect.top = (int)(topLeft.Y * dpiScaleY);
            ti.rect.right = (int)((topLeft.X + size.Width) * dpiScaleX);
            ti.rect.bottom = (int)((topLeft.Y + size.Height) * dpiScaleY);
            ti.lpszText = PadForge.Resources.Strings.Strings.Instance.Main_FullScreen;

            IntPtr tiPtr = Marshal.AllocHGlobal(ti.cbSize);
            try
            {
                Marshal.StructureToPtr(ti, tiPtr, false);
                // With uFlags 0 the tool is keyed by hwnd and uId, so deleting first replaces the
                // earlier rect instead of adding a second tool for the same button.
                SendMessage(_nativeTooltip, TTM_DELTOOLW, IntPtr.Zero, tiPtr);
                SendMessage(_nativeTooltip, TTM_ADDTOOLW, IntPtr.Zero, tiPtr);
            }
            finally
            {
                // StructureToPtr made an unmanaged copy of the lpszText string; DestroyStructure
                // releases that copy, which FreeHGlobal alone would leak.
                Marshal.DestroyStructure<TOOLINFO>(tiPtr);
                Marshal.FreeHGlobal(tiPtr);
            }
        }

        private void RelayMouseMessage(nint hwnd, int msgType)
        {
            GetCursorPos(out var screenPt);
            var clientPt = screenPt;
            // The tool rect is in client pixels of this window, so the cursor is converted into
            // the same space.
            ScreenToClient(hwnd, ref clientPt);
            var msg = new MSG
            {
                hwnd = hwnd,
                message = msgType,
                wParam = IntPtr.Zero,
                lParam = (clientPt.Y << 16) | (clientPt.X & 0xFFFF),
                time = GetMessageTime(),
                pt_x = screenPt.X,
                pt_y = screenPt.Y,
            };

            IntPtr msgPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MSG)));
            try
            {
                Marshal.StructureToPtr(msg, msgPtr, false);
                SendMessage(_nativeTooltip, TTM_RELAYEVENT, IntPtr.Zero, msgPtr);
            }
            finally
            {
                Marshal.FreeHGlobal(msgPtr);
            }
        }

        // ========================================================
        // Full Screen Toggle
        // ========================================================

        private void FullScreenBtn_Click(object sender, RoutedEventArgs e)
        {
            // Debounce duplicate invocations.
            long now = Environment.TickCount64;
            // TickCount64 is monotonic, so clock changes can't break the 400 ms window; the
            // maximize button keeps its own separate tick.
            if (now - _lastFullScreenClickTick < 400) return;
            _lastFullScreenClickTick = now;

            if (_isFullScreen)
            {
                // Exit: restore window from borderless
                _isFullScreen = false;
                // The frame comes back before the state is restored, mirroring the enter order.
                WindowStyle = WindowStyle.SingleBorderWindow;
                WindowState = _preFullScreenState;
                FullScreenIcon.Text = "\uE740"; // Expand icon
                FullScreenBtn.IsOn = false;
            }
            else
            {
                // Enter: borderless maximized (borderless BEFORE maximizing).
                _preFullScreenState = WindowState;
                _isFullScreen = true;
                var path = FullScreenEnterPath(WindowState);
                // The style must be None before any state step, so the maximize is applied to the
                // borderless frame.
                WindowStyle = WindowStyle.None;
                // The path was computed from the state before the style change; an already
                // maximized window steps Normal, then Maximized.
                foreach (var step in path)
                    WindowState = step;
                FullScreenIcon.Text = "\uE73F"; // Collapse icon
                FullScreenBtn.IsOn = true;
            }

            // Persist notify-only.
            _viewModel.Settings.MainWindowFullScreen = _isFullScreen;
            _settingsService.MarkDirty();
        }

        /// <summary>
        /// Window states to step through when entering full screen. A window that is not
        /// maximized is maximized directly; an already maximized window is restored first
        /// and maximized again so the borderless style takes effect.
        /// </summary>
        internal static WindowState[] FullScreenEnterPath(WindowState current)
        {
            if (current != WindowState.Maximized)
                return new[] { WindowState.Maximized };
            return new[] { WindowState.Normal, WindowState.Maximized };
        }

        private void TitleBar_MaximizeClicked(Wpf.Ui.Controls.TitleBar sender, RoutedEventArgs args)
        {
            long now = Environment.TickCount64;
            if (now - _lastMaximizeClickTick < 400) return;
            _lastMaximizeClickTick = now;

            // If in full screen, exit it properly before the maximize state changes.
            if (_isFullScreen)
            {
                // Only the full-screen flag, frame and icon are reset; the window state is left to
                // the title bar's maximize action and the saved pre-full-screen state is not
                // applied.
                _isFullScreen = false;
                WindowStyle = WindowStyle.SingleBorderWindow;
                FullScreenIcon.Text = "\uE740"; // Expand icon
                FullScreenBtn.IsOn = false;
                // Notify-only persist; see FullScreenBtn_Click.
                _viewModel.Settings.MainWindowFullScreen = false;
                _settingsService.MarkDirty();
            }
        }

        // ========================================================
        // Title Bar Close
        // ========================================================

        private void TitleBar_CloseClicked(TitleBar sender, RoutedEventArgs args)
        {
        }

        // ========================================================
        // Navigation Selection Changed
        // ========================================================

        private void NavView_SelectionChanged(NavigationView sender, RoutedEventArgs args)
        {
            CloseControllerPopup();

            // Suppress while the controller section is being rebuilt — that
            // path manages its own selection logic (ApplyNavActive + NavigateToTag).
            if (_rebuildingControllerSection) return;

            // Reflect user's NavView selection into page visibility.
            if (NavView.SelectedItem is NavigationViewItem selected)
                NavigateToTag(selected.Tag?.ToString() ?? "Dashboard");
        }

        /// <summary>
        /// Switches visible page panel based on nav item tag.
        /// Also notifies InputService of device-page visibility to toggle elevated polling.
        /// </summary>
        private void NavigateToTag(string tag)
        {
            _viewModel.SelectedNavTag = tag;
            RefreshControllerSelectionVisuals();

            DashboardPageView.Visibility = tag == "Dashboard" ? Visibility.Visible : Visibility.Collapsed;
            DevicesPageView.Visibility = tag == "Devices"
                ? Visibility.Visible
                : Visibility.Collapsed;
            ProfilesPageView.Visibility = tag == "Profiles"
                ? Visibility.Visible
                : Visibility.Collapsed;
            SettingsPageView.Visibility = tag == "Settings" ? Visibility.Visible : Visibility.Collapsed;
            AboutPageView.Visibility = tag == "About" ? Visibility.Visible : Visibility.Collapsed;

            // Controller page — shown when tag starts with "Pad"
            bool isPadPage = tag.StartsWith("Pad") && tag.Length >= 4 && int.TryParse(tag.AsSpan(3), out _);
            PadPageView.Visibility = isPadPage ? Visibility.Visible : Visibility.Collapsed;

            // Track the active pad. Other pages → -1 (off); Controller N → N-1.
            int activePadIndex = -1;
            if (isPadPage && int.TryParse(tag.AsSpan(3), out int padNumber))
                activePadIndex = padNumber - 1;
            _viewModel.Dashboard?.SetSelectedPad(activePadIndex);

            if (isPadPage)
            {
                var selectedPad = _viewModel.SelectedPad;
                if (selectedPad != null)
                {
                    // Always refresh mappings so the view model reflects the saved mapping data.
                    Services.InputService.RefreshMappingsToViewModel(selectedPad);

                    // Capture the device's available inputs so source dropdowns can
                    // populate. Skipped when no device is mapped (no InstanceGuid).
                    var mapped = selectedPad.SelectedMappedDevice;
                    if (mapped != null && mapped.InstanceGuid != Guid.Empty)
                        _inputService.RefreshAvailableInputsForSlot(selectedPad);

                    // Assigned after the refreshes so the page binds to updated mappings; with no
                    // selected pad the previous DataContext stays.
                    PadPageView.DataContext = selectedPad;
                }
            }

            // Set on every navigation, so leaving either page turns its flag off.
            _inputService.IsDevicesPageVisible = tag == "Devices";
            _inputService.IsPadPageVisible = isPadPage;
        }

        // ========================================================
        // Menu Event Handlers
        // ========================================================

        private void OnOpenSettingsFolder(object sender, EventArgs e)
        {
            var settingsDir = System.IO.Path.GetDirectoryName(_settingsService.SettingsFilePath);
            // GetDirectoryName returns null for a root or null path; the folder is opened through
            // the shell only when it exists.
            if (!string.IsNullOrEmpty(settingsDir) && System.IO.Directory.Exists(settingsDir))
                PadForge.Common.ShellLaunch.Start(new System.Diagnostics.ProcessStartInfo { FileName = settingsDir, UseShellExecute = true });
        }

        // ========================================================
        // Profile Event Handlers
        // ========================================================

        /// <summary>
        /// Asks for a profile name and executables, creates an empty profile and
        /// adds it to the profile list.
        /// </summary>
        private void OnNewProfile(object sender, EventArgs e)
        {
            var dialog = new PadForge.Views.ProfileDialog { Owner = this };
            // ShowDialog returns bool?, so both cancel and closing the dialog leave it not true.
            if (dialog.ShowDialog() != true) return;

            string profileName = dialog.ProfileName;
            // Executable paths are stored as one "|"-separated string, e.g. two paths become
            // "first|second".
            string paths = string.Join("|", dialog.ExecutablePaths);
            var newProfile = _inputService.CreateEmptyProfile(
                profileName, paths, dialog.PollingOverrideMs);

            var item = new ProfileListItem
            {
                Id = newProfile.Id,
                Name = newProfile.Name,
                Executables = Services.InputService.FormatExePaths(paths),
                ExecutablePaths = paths
            };
            // Counts come from the new profile's own slot data and are set before the item appears
            // in the list.
            Services.SettingsService.UpdateTopologyCounts(item, newProfile.SlotCreated, newProfile.SlotControllerTypes);
            _viewModel.Settings.ProfileItems.Add(item);
            _settingsService.MarkDirty();

            _viewModel.StatusText = string.Format(PadForge.Resources.Strings.Strings.Instance.Status_ProfileCreatedEmpty_Format, profileName);
        }
    }
}
