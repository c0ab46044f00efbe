using System;
using System.Windows;
using System.Windows.Input;
using PadForge.Common;
using PadForge.Common.Input.KeyboardScreens;
using PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.ViewModels;
using PadForge.Views;
using Wpf.Ui.Controls;

namespace PadForge;

public partial class MainWindow : FluentWindow
{
    #region Settings Persistence

    public SettingsService SettingsService => _settingsService!;

    #endregion Settings Persistence

    #region Keyboard Screens

    private void ConfigureKeyboardScreen(Guid row)
    {
        KeyboardScreenService? keyboardScreens = _inputService?.KeyboardScreens;
        if (keyboardScreens?.ScreenOf(row) is { } screen)
            ConfigureScreen(keyboardScreens, screen, keyboardScreens.StatusLine(screen));
    }

    /// <summary>Opens the same picker used by a controller keyboard row.</summary>
    private void ConfigureScreenOverlay(ScreenOverlayItem item)
    {
        KeyboardScreenService? keyboardScreens = _inputService?.KeyboardScreens;
        if (keyboardScreens is not null)
            ConfigureScreen(keyboardScreens, KeyboardScreenInfo.Overlay(item.Number), detail: null);
    }

    private void ConfigureScreen(KeyboardScreenService service, KeyboardScreenInfo screen, string? detail)
    {
        var rowGuid = screen.RowGuid;
        System.Windows.Size? aspectSource = null;
        // The picker gets a dashboard overlay's width and height as its aspect source. It gets
        // null when no overlay has this number.
        var dashboardOverlay = _viewModel.Dashboard.FindScreenOverlay(screen.OverlayNumber);
        if (dashboardOverlay is not null)
            aspectSource = new System.Windows.Size(dashboardOverlay.Width, dashboardOverlay.Height);

        var profileId = PadForge.Common.Input.SettingsManager.ActiveProfileId;
        var profile = string.IsNullOrEmpty(profileId) ? null : PadForge.Common.Input.SettingsManager.Profiles.Find(p => p.Id == profileId);
        var currentProfilePicture = profile != null ? profile.KeyboardScreenPicture : _viewModel.Settings.DefaultProfileKeyboardScreenPicture;

        var choice = KeyboardScreenDialog.Show(this, service, screen, service.Get(rowGuid),
            DreamcastScreenService.ActiveProfileName(), currentProfilePicture, detail, aspectSource);
        // A null choice means the picker was dismissed, so neither the profile picture nor the row
        // binding changes and no status is set.
        if (choice == null) return;

        // The profile picture goes to the active profile when one is found. With an empty id, or
        // an id missing from the profile list, it goes to the default profile setting instead.
        if (profile is not null)
            profile.KeyboardScreenPicture = choice.ProfilePicture;
        else
            _viewModel.Settings.DefaultProfileKeyboardScreenPicture = choice.ProfilePicture;

        // All the chosen fields go into the row in one update callback.
        service.Update(rowGuid, bound =>
        {
            bound.Mode = choice.Mode;
            bound.Picture = choice.Picture;
            bound.PanX = choice.PanX;
            bound.PanY = choice.PanY;
            bound.Zoom = choice.Zoom;
            bound.LightbarSlot = choice.LightbarSlot;
        });
        _viewModel.SetStatus(string.Format(System.Globalization.CultureInfo.CurrentCulture,
            Strings.Instance.Status_KeyboardScreen_Format,
            KeyboardScreenService.ScreenName(screen),
            KeyboardScreenService.ModeName(choice.Mode)), false);
    }

    #endregion Keyboard Screens

    #region Window Foreground Activation

    /// <summary>
    /// Sets <see cref="Window.Topmost"/>, activates the window and defers the
    /// native foreground call to the dispatcher.
    /// </summary>
    private void ForceToForeground(nint hwnd)
    {
        Topmost = true;
        Activate();
        _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
            new Func<bool>(ForceHwndToForeground));
    }

    #endregion Window Foreground Activation

    #region Balloon Notifications

    /// <summary>
    /// Shows a balloon tip from the system tray. If the tray icon is hidden
    /// (minimize-to-tray disabled and window visible), it is temporarily shown
    /// and hidden again after 12 s.
    /// </summary>
    public void ShowTrayBalloon(string title, string text)
    {
        if (_notifyIcon == null) return;

        // Read before forcing the icon visible, so the timer is only set up when this call was the
        // one that made it visible.
        bool wasVisible = _notifyIcon.Visible;

        // Ensure tray icon is visible for the balloon.
        _notifyIcon.Visible = true;
        _notifyIcon.ShowBalloonTip(8000, title, text, System.Windows.Forms.ToolTipIcon.Warning);

        // If the icon was hidden, restore after balloon duration + buffer.
        if (!wasVisible)
        {
            // Twelve seconds is the 8000 ms balloon timeout plus a 4 s margin.
            var restore = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(12),
            };
            restore.Tick += (_, _) =>
            {
                // Stopped on the first tick so the restore runs once.
                restore.Stop();
                // Only hide again if the setting doesn't require persistent display.
                if (_notifyIcon != null && IsVisible && WindowState != WindowState.Minimized
                    && !_viewModel.Settings.AlwaysShowTrayIcon)
                    _notifyIcon.Visible = false;
            };
            restore.Start();
        }
    }

    #endregion Balloon Notifications

    #region Focus Management (extracted from PreviewMouseDown handler)

    private static void MainWindow_PreviewMouseDown_ClearFocus(object sender, MouseButtonEventArgs e)
    {
        // Clicks anywhere except a focus-keeping control drop keyboard focus. A null source walks
        // nothing and clears focus.
        if (ClickTargetPreservesFocus(e.OriginalSource as DependencyObject)) return;
        Keyboard.ClearFocus();
    }

    /// <summary>
    /// Whether clicking on <paramref name="d"/> should keep the existing
    /// keyboard focus (i.e., the click target is a widget that wants
    /// click-to-focus semantics).
    /// </summary>
    internal static bool ClickTargetPreservesFocus(DependencyObject? d)
    {
        // Walks from the click source up to the root, and stops at the first matching control.
        while (d != null)
        {
            if (d is System.Windows.Controls.ComboBox || d is System.Windows.Controls.Primitives.TextBoxBase ||
                d is System.Windows.Controls.PasswordBox || d is System.Windows.Controls.ListBox)
                return true;

            // Fall back to the logical tree for FrameworkElements without a parent.
            var next = TreeWalk.Parent(d);
            if (next == null && d is FrameworkElement fe)
                next = LogicalTreeHelper.GetParent(fe);
            d = next;
        }
        return false;
    }

    #endregion Focus Management
}
