using System;
using System.Linq;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.ViewModels;

namespace PadForge.Services;

/// <summary>
/// Device assignment and the slot lifecycle: which device feeds which slot, and deleting or
/// switching a slot on and off.
/// </summary>
public sealed class DeviceService
{
    private readonly MainViewModel _viewModel;
    private readonly SettingsService? _settingsService;

    public DeviceService(MainViewModel viewModel, SettingsService? settingsService)
    {
        _viewModel = viewModel;
        _settingsService = settingsService;
    }

    /// <summary>Raised after a device was assigned to a slot.</summary>
    public event EventHandler? DeviceAssignmentChanged;

    /// <summary>Raised after a device was hidden from games or shown again.</summary>
    public event EventHandler? DeviceHidingStateChanged;

    /// <summary>Raised with a slot the window should show.</summary>
    public event EventHandler<int>? NavigateToSlotRequested;

    private bool _wired;

    /// <summary>Starts passing the device events on (the window subscribes after this).</summary>
    public void WireEvents() => _wired = true;

    /// <summary>Stops passing the device events on.</summary>
    public void UnwireEvents() => _wired = false;

    /// <summary>Announces a change of a device's hiding while wired.</summary>
    internal void NoteDeviceHidingChanged()
    {
        if (_wired) DeviceHidingStateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The Devices page's hide toggle: marks the device hidden from games (or shown again), saves
    /// the mark and announces the change, so hiding follows it.
    /// </summary>
    public void SetDeviceHidden(Guid instanceGuid, bool hidden)
    {
        if (SettingsManager.FindDeviceByInstanceGuid(instanceGuid) is not { } device || device.HidHideEnabled == hidden) return;
        device.HidHideEnabled = hidden;
        _settingsService?.MarkDirty();
        NoteDeviceHidingChanged();
    }

    /// <summary>Asks the window to show the slot while wired.</summary>
    internal void RequestNavigateToSlot(int padIndex)
    {
        if (_wired) NavigateToSlotRequested?.Invoke(this, padIndex);
    }

    /// <summary>
    /// An edit of a mapping's sources in the editor: the slot's mapping set keeps a row of its
    /// own for the target (and its negative direction) on the layer, and the set becomes the
    /// slot's authority over its mapping. False when there is no such slot or target.
    /// </summary>
    public static bool KeepAuthoredRow(int padIndex, string? layerMask, string? target, string? negTarget)
    {
        if (padIndex < 0 || padIndex >= SettingsManager.MaxSlots || string.IsNullOrEmpty(target)) return false;
        var set = SettingsManager.SlotMappingSets[padIndex] ??= new MappingSet();
        bool isBase = string.IsNullOrEmpty(layerMask) || layerMask == InputManager.BaseLayer;
        foreach (var t in new[] { target, negTarget })
        {
            if (string.IsNullOrEmpty(t)) continue;
            bool has = set.Rows.Any(r => r != null && r.Target == t
                && (isBase ? string.IsNullOrEmpty(r.LayerMask) || r.LayerMask == InputManager.BaseLayer : r.LayerMask == layerMask));
            if (!has) set.Rows.Add(new MappingRow { Target = t, LayerMask = isBase ? null : layerMask });
        }
        set.Authoritative = true;
        return true;
    }

    /// <summary>
    /// Assigns the device to the slot, beside the other slots it is on: its setting for the slot, or
    /// one assigned to no slot, goes there, or a new one with an empty pad setting is made. On a
    /// gamepad slot that maps nothing yet, a device without reads of its own takes the default
    /// gamepad reads (<see cref="SettingsManager.AutoMapAssignedDevice"/>); a device new to the slot
    /// brings its own reads into this slot's rows.
    /// </summary>
    public void AssignDeviceToSlot(Guid instanceGuid, int padIndex)
    {
        if (padIndex < 0 || padIndex >= SettingsManager.MaxSlots) return;
        UserSetting? setting;
        int from = -1;
        lock (SettingsManager.UserSettings.SyncRoot)
        {
            setting = SettingsManager.UserSettings.Items.FirstOrDefault(u => u != null && u.InstanceGuid == instanceGuid && (u.MapTo == padIndex || u.MapTo < 0));
            if (setting == null)
            {
                setting = new UserSetting { InstanceGuid = instanceGuid };
                var device = SettingsManager.FindDeviceByInstanceGuid(instanceGuid);
                if (device != null) setting.ProductGuid = device.ProductGuid;
                var pad = new PadSetting();
                pad.UpdateChecksum();
                setting.SetPadSetting(pad);
                SettingsManager.UserSettings.Items.Add(setting);
            }
            else from = setting.MapTo;
            setting.MapTo = padIndex;
        }
        bool mapped = SettingsManager.AutoMapAssignedDevice(padIndex, setting);
        if (from != padIndex)
        {
            if (!mapped && setting.GetPadSetting() is { HasAnyMapping: true } own) SettingsService.RefreshSlotRowsFromDevice(padIndex, instanceGuid, own);
        }
        if ((mapped || from != padIndex) && padIndex < _viewModel.Pads.Count
            && _viewModel.Pads[padIndex].MappingsViewLoaded)
            InputService.RefreshMappingsToViewModel(_viewModel.Pads[padIndex]);
        _settingsService?.MarkDirty();
        DeviceAssignmentChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The Devices page's slot toggle: a device assigned to the slot is taken off it, its sources
    /// off the slot's rows on every layer, and its inputs off the slot's layer activators and menus
    /// (its setting stays, assigned to no slot); any other is assigned to it
    /// too, and stays on its other slots.
    /// </summary>
    public void ToggleDeviceAssignment(Guid instanceGuid, int padIndex)
    {
        var assigned = SettingsManager.FindSettingByInstanceGuidAndSlot(instanceGuid, padIndex);
        if (assigned == null)
        {
            AssignDeviceToSlot(instanceGuid, padIndex);
            return;
        }
        assigned.MapTo = -1;
        SettingsService.RefreshSlotRowsFromDevice(padIndex, instanceGuid, new PadSetting());
        FreedButtonCleanup.ClearSet(SettingsManager.SlotMappingSets[padIndex], (g, d) => !string.IsNullOrEmpty(d) && Guid.TryParse(g, out var named) && named == instanceGuid);
        if (padIndex < _viewModel.Pads.Count && _viewModel.Pads[padIndex].MappingsViewLoaded)
            InputService.RefreshMappingsToViewModel(_viewModel.Pads[padIndex]);
        _settingsService?.MarkDirty();
        DeviceAssignmentChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Deletes the slot: it is no longer created, leaves its group's order, and loses its
    /// mapping set, macros and device assignments. Returns its type and the place it had in its group.
    /// </summary>
    public SlotDeletionInfo DeleteSlot(int padIndex)
    {
        if (padIndex < 0 || padIndex >= SettingsManager.MaxSlots) return new SlotDeletionInfo(VirtualControllerType.Xbox, -1);
        var type = SettingsManager.SlotControllerTypes[padIndex];
        int position = SettingsManager.SlotOrders.GetOrderFor(type).IndexOf(padIndex);

        SettingsManager.SlotCreated[padIndex] = false;
        SettingsManager.SlotEnabled[padIndex] = true;
        SettingsManager.SlotProfileIds[padIndex] = null;
        SettingsManager.SlotMappingSets[padIndex] = null!;
        SettingsManager.SlotOrders.Remove(padIndex);
        lock (SettingsManager.UserSettings.SyncRoot)
            SettingsManager.UserSettings.Items.RemoveAll(u => u != null && u.MapTo == padIndex);
        lock (SettingsManager.Macros)
            SettingsManager.Macros.RemoveAll(m => m != null && m.PadIndex == padIndex);
        // The pad's macros go too: the next save builds the list from the pads.
        if (padIndex < _viewModel.Pads.Count)
        {
            _viewModel.Pads[padIndex].Macros.Clear();
            _viewModel.Pads[padIndex].SelectedMacro = null;
        }

        _settingsService?.MarkDirty();
        _viewModel.RefreshNavControllerItems();
        return new SlotDeletionInfo(type, position);
    }

    /// <summary>Switches the slot's virtual controller on or off; the engine follows at its next poll.</summary>
    public void SetSlotEnabled(int padIndex, bool enabled)
    {
        if (padIndex < 0 || padIndex >= SettingsManager.MaxSlots) return;
        if (SettingsManager.SlotEnabled[padIndex] == enabled) return;
        SettingsManager.SlotEnabled[padIndex] = enabled;
        _settingsService?.MarkDirty();
    }
}
