using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using PadForge.Common.Input.KeyboardScreens;
using PadForge.Services;
using PadForge.ViewModels;
using PadForge.Views;
using Wpf.Ui.Controls;

namespace PadForge;

/// <summary>
/// The Dashboard's screen overlays on the desktop: one borderless, topmost window per enabled
/// overlay, at the overlay's place, size and opacity on its monitor, redrawn with the keyboard
/// screens' refresh. Dragging or resizing a window stores its place and size.
/// </summary>
public partial class MainWindow : FluentWindow
{
    private readonly Dictionary<int, (Window Window, ScreenOverlayContentView View, Rect Placed)> _overlayWindows = new();

    /// <summary>Draws the overlays from now on. Runs once the input service exists.</summary>
    private void WireScreenOverlays()
    {
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(KeyboardScreenService.RefreshMs) };
        timer.Tick += (_, _) => DrawScreenOverlays();
        timer.Start();
    }

    private void DrawScreenOverlays()
    {
        if (_inputService == null) return;
        var overlays = _viewModel.Dashboard.ScreenOverlays;
        _inputService.KeyboardScreens.DrawOverlays(overlays.ToArray(), Environment.TickCount64, ShowScreenOverlay);
        foreach (int gone in _overlayWindows.Keys.Where(n => overlays.All(o => o.Number != n)).ToArray())
        {
            _overlayWindows[gone].Window.Close();
            _overlayWindows.Remove(gone);
        }
    }

    private void ShowScreenOverlay(ScreenOverlayItem item, byte[]? frame)
    {
        _overlayWindows.TryGetValue(item.Number, out var open);
        if (!item.Enabled)
        {
            open.Window?.Hide();
            return;
        }
        if (open.Window == null)
        {
            var view = new ScreenOverlayContentView();
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false,
                ResizeMode = ResizeMode.CanResizeWithGrip,
                Content = view,
            };
            window.MouseLeftButtonDown += (_, _) =>
            {
                try { window.DragMove(); } catch (InvalidOperationException) { }
                Placed(item.Number, window);
                (item.Left, item.Top) = (window.Left, window.Top);
            };
            window.SizeChanged += (_, _) =>
            {
                Placed(item.Number, window);
                (item.Width, item.Height) = (window.Width, window.Height);
            };
            open = (window, view, Rect.Empty);
        }
        // A place never set is the middle of the overlay's monitor.
        var place = new Rect(item.Left, item.Top, item.Width, item.Height);
        if (item.Left <= new ScreenOverlayData().Left)
        {
            var screens = System.Windows.Forms.Screen.AllScreens;
            var area = screens[Math.Clamp(item.Monitor, 0, screens.Length - 1)].WorkingArea;
            place = new Rect(area.Left + (area.Width - item.Width) / 2, area.Top + (area.Height - item.Height) / 2, item.Width, item.Height);
        }
        if (place != open.Placed)
        {
            (open.Window.Left, open.Window.Top, open.Window.Width, open.Window.Height) = (place.Left, place.Top, place.Width, place.Height);
            open.Placed = place;
        }
        _overlayWindows[item.Number] = open;
        open.Window.Opacity = item.Opacity;
        open.View.Show(frame == null ? null : KeyboardScreenRenderer.ToBitmap(frame, KeyboardScreenKind.Overlay));
        if (!open.Window.IsVisible) open.Window.Show();
    }

    /// <summary>Keeps the window's own place as the one applied, so the next draw leaves it there.</summary>
    private void Placed(int number, Window window)
    {
        if (_overlayWindows.TryGetValue(number, out var open))
            _overlayWindows[number] = open with { Placed = new Rect(window.Left, window.Top, window.Width, window.Height) };
    }
}
