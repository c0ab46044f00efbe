using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.ViewModels;
using PadForge.Views;
using Wpf.Ui.Controls;
using KeyboardTakeoverEntry = PadForge.Common.Input.WinUsbKeyboards.KeyboardTakeoverEntry;
using KeyboardTakeovers = PadForge.Common.Input.WinUsbKeyboards.KeyboardTakeovers;

namespace PadForge;

public partial class MainWindow : FluentWindow
{
    private void ExitForUpdate()
    {
        PrepareForExit();
        Close();
    }

    // Binds a device to the WinUSB driver, or gives it back to Windows. A keyboard or
    // mouse bind only stays if the user confirms it before the keep dialog runs out.
    private async Task SwitchDriverAsync(bool bind)
    {
        var devices = _viewModel.Devices;

        if (devices.TouchpadSwitch is not null)
        {
            await SwitchTouchpadAsync(bind);
            return;
        }

        // Nothing to do without an offer, while another switch is running, or when the requested
        // direction isn't offered.
        if (devices.DriverOffer is not { } offer || devices.DriverBusy || (bind ? offer.Bind is null : !offer.Restore))
            return;

        bool mouse = offer.Kind == VendorUsbDriverInstaller.OptInKind.Mouse;
        bool taken = mouse || offer.Kind == VendorUsbDriverInstaller.OptInKind.Keyboard;
        var row = devices.SelectedDevice;

        // Keyboards and mice show the row's own name. Other kinds, or a row without a name, use
        // the kind's generic name.
        string name = taken && !string.IsNullOrWhiteSpace(row?.DeviceName)
            ? row.DeviceName
            : VendorUsbDriverInstaller.NameOf(offer.Kind);

        void Log(string m) => SdlDiagLog.WriteLine("VendorUSB: " + m);

        // Set before the first await, so a second click while this runs stops at the guard above.
        // Every return after this point clears it again.
        devices.DriverBusy = true;

        // Listed before the confirm box because TakesOthersAlong needs the present nodes.
        var nodes = await Task.Run(VendorUsbDriverInstaller.ListPresentUsbNodes);

        // A keyboard or mouse lists everything else the bind takes away from Windows.
        string? message = null;
        if (bind)
        {
            message = taken
                ? TakeoverCost(offer.Kind, await Task.Run(() => WinUsbKeyboardBinding.WhatLeaves(offer.NodeId, offer.Kind)))
                : DriverCost(offer.Kind);
        }

        // Short-circuits, so the confirm box never opens when other plugged-in devices would go
        // along.
        if (bind && (TakesOthersAlong(offer, nodes, Log) || !ConfirmDialog.Show(this, Strings.Instance.Devices_DriverConfirmTitle, message, Strings.Instance.Devices_DriverSwitch, taken ? name : null))) { devices.DriverBusy = false; return; }

        _viewModel.SetStatus(string.Format(Strings.Instance.Status_DriverSwitching_Format, name), false);

        if (bind)
        {
            // Devices may have come or gone while the confirm box was open.
            nodes = await Task.Run(VendorUsbDriverInstaller.ListPresentUsbNodes);
            if (TakesOthersAlong(offer, nodes, Log)) { devices.DriverBusy = false; return; }
        }

        KeyboardTakeoverEntry? takeover = null;
        if (bind && taken && row is not null)
        {
            // The takeover is recorded as pending and saved to disk before any driver changes, and
            // the give-back task must register first. If registration fails, the record is dropped
            // and the bind is never tried.
            takeover = new() { NodeId = offer.NodeId, BindId = offer.Bind!.Value.BindId, RowId = row.InstanceGuid.ToString(), Name = row.DeviceName, VendorId = row.VendorId, ProductId = row.ProductId, Kind = mouse ? "Mouse" : null, Pending = true };
            AddKeyboardTakeover(takeover);
            _settingsService?.Save();
            string bindId = takeover.BindId;
            if (!await Task.Run(() => GiveBackTask.RegisterKeyboard(bindId, Log)))
            {
                RemoveKeyboardTakeover(offer.NodeId);
                _settingsService?.Save();
                devices.DriverBusy = false;
                _viewModel.SetStatus(string.Format(Strings.Instance.Status_DriverBindFailed_Format, name), true);
                return;
            }
        }

        bool takenBack = false;
        bool ok = await Task.Run(() =>
        {
            if (!bind)
                return VendorUsbDriverInstaller.Restore(offer.NodeId, Log, default);

            if (VendorUsbDriverInstaller.Bind(offer.Bind!.Value, offer.NodeId, nodes, Log, default, offer.From, offer.Kind))
                return true;

            // A failed bind puts the original driver back rather than leaving the device dead.
            takenBack = VendorUsbDriverInstaller.Restore(offer.NodeId, Log, default);
            return false;
        });

        string format = bind
            ? ok ? Strings.Instance.Status_DriverBound_Format : Strings.Instance.Status_DriverBindFailed_Format
            : ok ? Strings.Instance.Status_DriverRestored_Format : Strings.Instance.Status_DriverRestoreFailed_Format;
        // Failure messages persist, success messages don't.
        bool persist = !ok;

        if (taken)
        {
            // If the bind failed but the restore worked, the whole takeover ends. If the restore
            // also failed, only the record is removed and the give-back task is not deleted.
            if (bind && !ok && takeover is not null)
            {
                if (takenBack) await EndKeyboardTakeoverAsync(offer.NodeId, Log);
                else
                {
                    RemoveKeyboardTakeover(offer.NodeId);
                    _settingsService?.Save();
                }
            }
            else if (!bind && ok)
            {
                await EndKeyboardTakeoverAsync(offer.NodeId, Log);
            }

            if (bind && ok)
            {
                // True only when the user confirms in time. Keeping deletes the give-back task and
                // clears the pending flag. Otherwise the driver is restored, and the takeover ends
                // only if that restore succeeded.
                if (KeepDriverDialog.Show(this, name, KeepDriverSeconds, mouse, false))
                {
                    string kept = offer.Bind!.Value.BindId;
                    await Task.Run(() => GiveBackTask.Delete(kept, Log));
                    ConfirmKeyboardTakeovers(kept);
                }
                else
                {
                    _viewModel.SetStatus(string.Format(Strings.Instance.Status_DriverSwitching_Format, name), false);
                    bool restored = await Task.Run(() => VendorUsbDriverInstaller.Restore(offer.NodeId, Log, default));
                    if (restored) await EndKeyboardTakeoverAsync(offer.NodeId, Log);

                    format = restored ? Strings.Instance.Status_DriverKeepExpired_Format : Strings.Instance.Status_DriverRestoreFailed_Format;
                    persist = true;
                }
            }

            // The keep-expired format is set only after a timed-out keep whose restore worked. So
            // this runs after a successful unbind or that restore.
            if (ok && (!bind || format == Strings.Instance.Status_DriverKeepExpired_Format))
                await DropTakeoversWindowsHasBackAsync();
        }
        else if (ok)
        {
            var list = _viewModel.Settings.WinUsbOptIns;
            // Added once only, compared case-insensitively.
            if (bind) { if (!list.Contains(offer.Bind!.Value.BindId, StringComparer.OrdinalIgnoreCase)) list.Add(offer.Bind.Value.BindId); }
            else
            {
                // If the device is no longer listed, FirstOrDefault gives a default node whose
                // InstanceId is null, and no opt-in is removed.
                var node = nodes.FirstOrDefault(n => string.Equals(n.InstanceId, offer.NodeId, StringComparison.OrdinalIgnoreCase));
                // ToList takes a copy, so removing from the settings list doesn't disturb the
                // enumeration.
                foreach (string id in list.Where(i => node.InstanceId is not null && VendorUsbDriverInstaller.Names(node, i)).ToList())
                    list.Remove(id);
            }
            _settingsService?.MarkDirty();
        }

        // Reached on every path past the bind or restore, so busy is cleared and the offer is
        // refreshed.
        devices.DriverBusy = false;
        _viewModel.SetStatus(string.Format(format, name), persist);
        devices.RefreshDriverOffer();
    }

    private void SetICadeMode(bool asPad)
    {
        var row = _viewModel.Devices.SelectedDevice;
        // A row without a vendor id can't be keyed into the pad list.
        if (row is null || row.VendorId == 0)
            return;

        var pads = _viewModel.Settings.ICadePads;
        if (asPad)
        {
            // Skips the add when the vendor and product pair is already listed.
            if (!ICadePads.Lists(pads, row.VendorId, row.ProductId))
                pads.Add(ICadePads.Entry(row.VendorId, row.ProductId));
        }
        else
        {
            // Removes every entry that parses to this vendor and product. ToList copies first so
            // removal is safe during the loop.
            foreach (string entry in pads.Where(p => ICadePads.TryParse(p, out ushort vid, out ushort pid) && vid == row.VendorId && pid == row.ProductId).ToList())
                pads.Remove(entry);
        }

        InputManager.ApplyICadePads(pads);
        _settingsService?.MarkDirty();
        // The menu now offers the opposite mode.
        row.ShowReadAsICade = !asPad;
        row.ShowReadAsKeyboard = asPad;
        _viewModel.SetStatus(string.Format(asPad ? Strings.Instance.Status_ICadeOn_Format : Strings.Instance.Status_ICadeOff_Format, row.DeviceName), false);
    }

    private void SetUsioLayout(string layout)
    {
        string normalized = InputManager.NormalizeUsioLayout(layout);
        _viewModel.Settings.UsioLayout = normalized;
        InputManager.ApplyUsioLayout(normalized, true);
        _settingsService?.MarkDirty();
        // Any normalized layout other than "tekken" shows the taiko message.
        _viewModel.SetStatus(normalized == "tekken" ? Strings.Instance.Status_UsioTekken : Strings.Instance.Status_UsioTaiko, false);
    }

    // True (and reported) when binding would also pull other plugged-in devices off Windows.
    private bool TakesOthersAlong(VendorUsbDriverInstaller.OptInOffer offer, IReadOnlyList<VendorUsbDriverInstaller.UsbNode> nodes, Action<string> log)
    {
        // Only the OthersPluggedIn refusal is reported here. Any other refusal, or none, returns
        // false. Requires offer.Bind to be set.
        if (VendorUsbDriverInstaller.WhyNotBind(offer.Bind!.Value, offer.NodeId, nodes, offer.From, out string detail, offer.Kind) != VendorUsbDriverInstaller.BindRefusal.OthersPluggedIn)
            return false;

        log(detail);
        _viewModel.SetStatus(offer.Kind == VendorUsbDriverInstaller.OptInKind.Keyboard
            ? Strings.Instance.Status_DriverBindOthersPluggedIn_Keyboard
            : Strings.Instance.Status_DriverBindOthersPluggedIn, true);
        return true;
    }

    internal static string TakeoverCost(VendorUsbDriverInstaller.OptInKind kind, WinUsbKeyboardBinding.Takes takes)
    {
        var s = Strings.Instance;
        bool isMouse = kind == VendorUsbDriverInstaller.OptInKind.Mouse;
        var parts = new List<string> { isMouse ? s.Devices_DriverConfirm_Mouse : s.Devices_DriverConfirm_Keyboard };

        var lost = new List<string>();
        if (takes.HasFlag(WinUsbKeyboardBinding.Takes.Keyboard)) lost.Add(s.Devices_DriverTakes_Keyboard);
        if (takes.HasFlag(WinUsbKeyboardBinding.Takes.Mouse)) lost.Add(s.Devices_DriverTakes_Mouse);
        if (takes.HasFlag(WinUsbKeyboardBinding.Takes.MediaKeys)) lost.Add(s.Devices_DriverTakes_MediaKeys);
        if (takes.HasFlag(WinUsbKeyboardBinding.Takes.SystemKeys)) lost.Add(s.Devices_DriverTakes_SystemKeys);
        if (takes.HasFlag(WinUsbKeyboardBinding.Takes.GameController)) lost.Add(s.Devices_DriverTakes_GameController);
        if (takes.HasFlag(WinUsbKeyboardBinding.Takes.VendorControls)) lost.Add(s.Devices_DriverTakes_VendorControls);
        if (takes.HasFlag(WinUsbKeyboardBinding.Takes.Other)) lost.Add(s.Devices_DriverTakes_Other);
        if (lost.Count > 0)
            parts.Add(string.Format(s.Devices_DriverTakes_Format, string.Join(", ", lost)));

        // Taking the other kind as well (a keyboard from a mouse, or a mouse from a keyboard)
        // widens the hide warning to keyboard or mouse.
        bool both = takes.HasFlag(isMouse ? WinUsbKeyboardBinding.Takes.Keyboard : WinUsbKeyboardBinding.Takes.Mouse);
        parts.Add(string.Format(s.Devices_WarnHide_Format,
            both ? s.Devices_DriverKind_KeyboardOrMouse : isMouse ? s.Devices_DeviceKind_Mouse : s.Devices_DeviceKind_Keyboard));
        parts.Add(string.Format(isMouse ? s.Devices_DriverKeepNote_Mouse_Format : s.Devices_DriverKeepNote_Format, KeepDriverSeconds));
        return string.Join("\n\n", parts);
    }

    private async Task SwitchTouchpadAsync(bool take)
    {
        var devices = _viewModel.Devices;
        var offer = devices.TouchpadSwitch;
        // Ignored when busy or when the touchpad is already in the requested state.
        if (offer is null || devices.DriverBusy || take == offer.Taken)
            return;

        UserDevice? ud = SettingsManager.FindDeviceByInstanceGuid(offer.TouchpadRow);
        if (ud is null)
            return;

        string name = string.IsNullOrWhiteSpace(offer.Name) ? ud.InstanceName : offer.Name;

        if (take)
        {
            // Only the first missing requirement is reported, in this order. Giving the touchpad
            // back is never blocked.
            string? blocker = !_viewModel.Settings.IsHidHideInstalled ? Strings.Instance.Status_TouchpadNeedsHidHide
                : !_viewModel.Settings.EnableInputHiding ? Strings.Instance.Status_TouchpadNeedsInputHiding
                : !_viewModel.IsEngineRunning ? Strings.Instance.Status_TouchpadNeedsEngine
                : null;
            if (blocker is not null)
            {
                _viewModel.SetStatus(blocker, true);
                return;
            }
        }

        devices.DriverBusy = true;

        if (take && !ConfirmDialog.Show(this, Strings.Instance.Devices_DriverBind_OnlyInPadForge, TouchpadCost(), Strings.Instance.Devices_DriverBind_OnlyInPadForge, name)) { devices.DriverBusy = false; return; }

        _viewModel.SetStatus(string.Format(Strings.Instance.Status_TouchpadSwitching_Format, name), false);
        bool done = await SetTouchpadOnlyInPadForgeAsync(ud, take);

        string format = take
            ? done ? Strings.Instance.Status_TouchpadTaken_Format : Strings.Instance.Status_TouchpadTakeFailed_Format
            : done ? Strings.Instance.Status_TouchpadGivenBack_Format : Strings.Instance.Status_TouchpadGiveBackFailed_Format;
        bool persist = !done;

        if (take && !done)
        {
            // A failed take is undone, but the status still reports the take failure.
            await SetTouchpadOnlyInPadForgeAsync(ud, false);
        }
        else if (take && !KeepDriverDialog.Show(this, name, KeepDriverSeconds, false, true))
        {
            _viewModel.SetStatus(string.Format(Strings.Instance.Status_TouchpadSwitching_Format, name), false);
            bool givenBack = await SetTouchpadOnlyInPadForgeAsync(ud, false);
            format = givenBack ? Strings.Instance.Status_TouchpadKeepExpired_Format : Strings.Instance.Status_TouchpadGiveBackFailed_Format;
            persist = true;
        }
        else if (take)
        {
            // Kept, so the pending flag is cleared and saved at once.
            ud.TouchpadKeepPending = false;
            _settingsService?.Save();
        }

        devices.DriverBusy = false;
        _viewModel.SetStatus(string.Format(format, name), persist);
        devices.RefreshDriverOffer();
    }

    internal static string TouchpadCost()
    {
        var s = Strings.Instance;
        return string.Join("\n\n",
            s.Devices_TouchpadConfirm,
            string.Format(s.Devices_WarnHide_Format, s.Devices_DriverKind_MouseOrTouchpad),
            string.Format(s.Devices_TouchpadKeepNote_Format, KeepDriverSeconds));
    }

    private void AddKeyboardTakeover(KeyboardTakeoverEntry entry)
    {
        var list = _viewModel.Settings.KeyboardTakeovers;
        // Runs backwards so RemoveAt doesn't skip entries. This leaves at most one entry per
        // NodeId, ignoring case.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if (string.Equals(list[i].NodeId, entry.NodeId, StringComparison.OrdinalIgnoreCase))
                list.RemoveAt(i);
        }
        list.Add(entry);
        KeyboardTakeovers.Apply(list);
        _settingsService?.MarkDirty();
    }

    private void RemoveKeyboardTakeover(string nodeId)
    {
        var list = _viewModel.Settings.KeyboardTakeovers;
        bool removed = false;
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if (string.Equals(list[i].NodeId, nodeId, StringComparison.OrdinalIgnoreCase))
            {
                list.RemoveAt(i);
                removed = true;
            }
        }
        // When nothing matched, nothing is applied or marked dirty.
        if (!removed)
            return;

        KeyboardTakeovers.Apply(list);
        _settingsService?.MarkDirty();
    }

    private async Task EndKeyboardTakeoverAsync(string nodeId, Action<string> log)
    {
        // Read before the record is removed, since the bind id is gone afterwards.
        string? bindId = _viewModel.Settings.KeyboardTakeovers
            .FirstOrDefault(e => string.Equals(e.NodeId, nodeId, StringComparison.OrdinalIgnoreCase))?.BindId;
        RemoveKeyboardTakeover(nodeId);
        _settingsService?.Save();
        if (bindId is not null)
            await Task.Run(() => GiveBackTask.Delete(bindId, log));
    }

    private void ConfirmKeyboardTakeovers(string bindId)
    {
        var list = _viewModel.Settings.KeyboardTakeovers;
        WinUsbKeyboardBinding.ConfirmKept(list, bindId);
        KeyboardTakeovers.Apply(list);
        _settingsService?.Save();
    }

    private void DropMovedTakeovers(IReadOnlyCollection<KeyboardTakeoverEntry> moved)
    {
        if (moved.Count == 0)
            return;

        foreach (var entry in moved)
            RemoveKeyboardTakeover(entry.NodeId);
        _settingsService?.Save();
    }

    // Windows may need a moment to pick the device up again, so look a few times.
    private async Task DropTakeoversWindowsHasBackAsync()
    {
        // Up to three looks 500 ms apart, stopping early once no takeovers remain.
        for (int look = 0; look < 3 && _viewModel.Settings.KeyboardTakeovers.Count > 0; look++)
        {
            await Task.Delay(500);
            var nodes = await Task.Run(VendorUsbDriverInstaller.ListPresentUsbNodes);
            // A copy is passed because dropping entries changes the settings list.
            DropMovedTakeovers(WinUsbKeyboardBinding.MovedBack(_viewModel.Settings.KeyboardTakeovers.ToList(), nodes));
        }
    }

    /// <summary>
    /// Throws for any kind without a message, so a new kind needs its own case here.
    /// </summary>
    private static string DriverCost(VendorUsbDriverInstaller.OptInKind kind) => kind switch
    {
        VendorUsbDriverInstaller.OptInKind.Xbox360Pad => Strings.Instance.Devices_DriverConfirm_Xbox360Pad,
        VendorUsbDriverInstaller.OptInKind.Xbox360Receiver => Strings.Instance.Devices_DriverConfirm_Xbox360Receiver,
        VendorUsbDriverInstaller.OptInKind.IntelBaseStation => Strings.Instance.Devices_DriverConfirm_IntelBaseStation,
        VendorUsbDriverInstaller.OptInKind.Prodikeys => Strings.Instance.Devices_DriverConfirm_Prodikeys,
        VendorUsbDriverInstaller.OptInKind.TouchSenseMouse => Strings.Instance.Devices_DriverConfirm_TouchSenseMouse,
        VendorUsbDriverInstaller.OptInKind.Keyboard => Strings.Instance.Devices_DriverConfirm_Keyboard,
        VendorUsbDriverInstaller.OptInKind.Mouse => Strings.Instance.Devices_DriverConfirm_Mouse,
        _ => throw new ArgumentOutOfRangeException(nameof(kind)),
    };
}
