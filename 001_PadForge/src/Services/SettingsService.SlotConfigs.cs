using System.Reflection;
using System.Text.Json;
using PadForge.Common.Input;
using PadForge.ViewModels;

namespace PadForge.Services;

/// <summary>
/// A slot's configs as Copy Settings and Copy From carry them: the per-device configs and the
/// keyboard-and-mouse config kept in the app settings, and the extended and MIDI configs of the
/// slot's pad. Snapshots are copies, so a later edit of the source does not reach them.
/// </summary>
public partial class SettingsService
{
    /// <summary>Copies of the per-device configs of <paramref name="slot"/>.</summary>
    public DeviceSlotConfigData[] BuildDeviceConfigSnapshotForSlot(int slot) =>
        (SettingsManager.Settings.DeviceSlotConfigs ?? Array.Empty<DeviceSlotConfigData>())
            .Where(c => c != null && c.SlotIndex == slot)
            .Select(Clone)
            .ToArray();

    /// <summary>Replaces the per-device configs of <paramref name="slot"/> with copies of <paramref name="configs"/>; null changes nothing.</summary>
    public void ApplyDeviceSlotConfigsToSlot(int slot, DeviceSlotConfigData[]? configs)
    {
        if (configs == null) return;
        var app = SettingsManager.Settings;
        var kept = (app.DeviceSlotConfigs ?? Array.Empty<DeviceSlotConfigData>()).Where(c => c != null && c.SlotIndex != slot);
        var pasted = configs.Where(c => c != null).Select(c => { var copy = Clone(c); copy.SlotIndex = slot; return copy; });
        app.DeviceSlotConfigs = kept.Concat(pasted).ToArray();
        MarkDirty();
    }

    /// <summary>A copy of the keyboard-and-mouse config of <paramref name="slot"/>, or null when it has none.</summary>
    public KbmSlotConfigData? BuildKbmConfigSnapshotForSlot(int slot)
    {
        var config = SettingsManager.Settings.KbmSlotConfigs?.FirstOrDefault(c => c != null && c.SlotIndex == slot);
        return config == null ? null : Clone(config);
    }

    /// <summary>Makes a copy of <paramref name="config"/> the keyboard-and-mouse config of <paramref name="slot"/>; null changes nothing.</summary>
    public void ApplyKbmConfigToSlot(int slot, KbmSlotConfigData? config)
    {
        if (config == null) return;
        var app = SettingsManager.Settings;
        var copy = Clone(config);
        copy.SlotIndex = slot;
        app.KbmSlotConfigs = (app.KbmSlotConfigs ?? Array.Empty<KbmSlotConfigData>())
            .Where(c => c != null && c.SlotIndex != slot)
            .Append(copy)
            .ToArray();
        MarkDirty();
    }

    /// <summary>A copy of the extended config of <paramref name="slot"/>'s pad, or null without a pad.</summary>
    public ExtendedSlotConfigData? BuildExtendedConfigSnapshotForSlot(int slot) =>
        PadOf(slot) is { } pad ? Clone(pad.ExtendedConfig) : null;

    /// <summary>Sets <paramref name="slot"/>'s pad's extended config to <paramref name="config"/>'s values; null changes nothing.</summary>
    public void ApplyExtendedConfigToSlot(int slot, ExtendedSlotConfigData? config)
    {
        if (config == null || PadOf(slot) is not { } pad) return;
        CopyValues(config, pad.ExtendedConfig);
        MarkDirty();
    }

    /// <summary>A copy of the MIDI config of <paramref name="slot"/>'s pad, or null without a pad.</summary>
    public MidiSlotConfigData? BuildMidiConfigSnapshotForSlot(int slot) =>
        PadOf(slot) is { } pad ? Clone(pad.MidiConfig) : null;

    /// <summary>Sets <paramref name="slot"/>'s pad's MIDI config to <paramref name="config"/>'s values; null changes nothing.</summary>
    public void ApplyMidiConfigToSlot(int slot, MidiSlotConfigData? config)
    {
        if (config == null || PadOf(slot) is not { } pad) return;
        CopyValues(config, pad.MidiConfig);
        MarkDirty();
    }

    /// <summary>Copies every config of slot <paramref name="source"/> onto slot <paramref name="target"/>.</summary>
    public void CopySlotConfigsAcrossSlots(int source, int target)
    {
        if (source == target) return;
        ApplyDeviceSlotConfigsToSlot(target, BuildDeviceConfigSnapshotForSlot(source));
        ApplyKbmConfigToSlot(target, BuildKbmConfigSnapshotForSlot(source));
        ApplyExtendedConfigToSlot(target, BuildExtendedConfigSnapshotForSlot(source));
        ApplyMidiConfigToSlot(target, BuildMidiConfigSnapshotForSlot(source));
    }

    private PadViewModel? PadOf(int slot) =>
        _viewModel != null && slot >= 0 && slot < _viewModel.Pads.Count ? _viewModel.Pads[slot] : null;

    // The copies go through JSON, the form the clipboard carries them in.
    private static T Clone<T>(T value) =>
        JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value))!;

    // Property by property, so the pad's config object stays the one its page is bound to and
    // each change is announced.
    private static void CopyValues<T>(T from, T to)
    {
        foreach (var p in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                p.SetValue(to, p.GetValue(from));
    }
}
