using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input;
using PadForge.Common.Input.WinUsbKeyboards;
using PadForge.Engine;
using PadForge.Engine.Data;

namespace PadForge.Services;

// Copy Settings' per-device section, the USB takeovers found without a saved entry, and the
// gyro calibration the pages reset.
public sealed partial class InputService
{
    /// <summary>
    /// The settings of every device assigned to the slot, each copied, as Copy Settings carries
    /// them; null for a slot out of range.
    /// </summary>
    public static PerDeviceSettingsEntry[]? BuildPerDeviceSettingsSnapshot(int slot, VirtualControllerType outputType, bool isExtended)
    {
        if (!IsSlot(slot)) return null;
        lock (SettingsManager.UserSettings.SyncRoot)
            return SettingsManager.UserSettings.Items
                .Where(u => u != null && u.MapTo == slot && u.GetPadSetting() != null)
                .Select(u => new PerDeviceSettingsEntry { InstanceGuid = u.InstanceGuid, Layer = 0, PadSetting = u.GetPadSetting()!.CloneDeep() })
                .ToArray();
    }

    /// <summary>
    /// Gives each device the slot has assigned a copy of the settings the entry carries for it;
    /// entries for devices the slot does not have are skipped.
    /// </summary>
    public void ApplyPerDeviceSettingsToSlot(int slot, PerDeviceSettingsEntry[]? entries, VirtualControllerType sourceType,
        bool sourceFlag, VirtualControllerType targetType, bool targetFlag, SlotLayout? copiedFrom)
    {
        if (!IsSlot(slot) || entries == null) return;
        foreach (var entry in entries)
        {
            if (entry?.PadSetting == null) continue;
            SettingsManager.FindSettingByInstanceGuidAndSlot(entry.InstanceGuid, slot)?.SetPadSetting(entry.PadSetting.CloneDeep());
        }
        _viewModel.Pads[slot].RefreshCurrentPadSetting();
    }

    /// <summary>
    /// Adds the taken-over devices found with no saved entry to the settings' takeover list and
    /// publishes it, so they are read as taken over again.
    /// </summary>
    public void AdoptTakeovers(List<KeyboardTakeoverEntry> orphans)
    {
        if (orphans == null || orphans.Count == 0) return;
        var list = _viewModel.Settings.KeyboardTakeovers;
        foreach (var orphan in orphans)
            if (orphan != null && KeyboardTakeovers.ForNode(list, orphan.NodeId) == null)
                list.Add(orphan);
        KeyboardTakeovers.Apply(list);
        RefreshDeviceList();
    }

    /// <summary>The gyro calibrations the engine applies to the slots' settings.</summary>
    public GyroCalibrator GyroCalibrator { get; } = new();
}

/// <summary>
/// The gyro calibrations in force: the real-world calibration each slot setting carries, and
/// its reset.
/// </summary>
public sealed class GyroCalibrator
{
    /// <summary>Drops the setting's calibration, so the device reads uncalibrated until it is calibrated again.</summary>
    public void ResetCalibration(PadSetting setting)
    {
        if (setting == null) return;
        setting.GyroRealWorldCalibration = null;
    }
}
