using System;
using System.Collections.Generic;
using PadForge.Common.Input;
using PadForge.Common.Input.OnScreenKeyboard;
using PadForge.Engine;
using PadForge.Services;
using PadForge.Views;
using Wpf.Ui.Controls;

namespace PadForge;

/// <summary>
/// The slots' on-screen keyboards on screen: one overlay per slot, redrawn from the engine's
/// keyboard whenever it changes, hidden when it closes. The overlay's clicks and its close
/// button go back to the engine; dragging and resizing it store the menu's place and scale.
/// </summary>
public partial class MainWindow : FluentWindow
{
    private readonly Dictionary<int, OnScreenKeyboardWindow> _oskWindows = new();

    /// <summary>Follows the engine's keyboards. Runs once the input service exists.</summary>
    private void WireOnScreenKeyboards()
    {
        if (_inputService == null) return;
        _inputService.OnScreenKeyboardChanged += slot => Dispatcher.InvokeAsync(() => ShowOnScreenKeyboard(slot));
    }

    private void ShowOnScreenKeyboard(int slot)
    {
        var host = _inputService?.Engine?.Osk;
        var family = SettingsManager.SlotControllerTypes[slot] switch
        {
            VirtualControllerType.PlayStation => OskFamily.PlayStation,
            VirtualControllerType.Nintendo => OskFamily.Nintendo,
            _ => OskFamily.Xbox,
        };
        var (view, menu) = host != null ? host.ViewOf(slot, family, Environment.TickCount64) : default;
        if (view is not { Open: true } || menu == null)
        {
            if (_oskWindows.TryGetValue(slot, out var open)) open.HideKeyboard();
            return;
        }
        if (!_oskWindows.TryGetValue(slot, out var window))
        {
            _oskWindows[slot] = window = new OnScreenKeyboardWindow(
                command => _inputService?.Engine?.Osk.Post(slot, command),
                (x, y) =>
                {
                    if (_inputService?.Engine?.Osk.ViewOf(slot, family, Environment.TickCount64).Menu is not { } m) return;
                    (m.PosXPercent, m.PosYPercent) = OnScreenKeyboardWindow.PercentOf(x, y);
                },
                scale =>
                {
                    if (_inputService?.Engine?.Osk.ViewOf(slot, family, Environment.TickCount64).Menu is { } m)
                        m.ScalePercent = scale;
                });
        }
        window.UpdateFromView(view, menu, null);
    }
}
