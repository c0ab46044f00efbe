using PadForge.Common.Input;
using PadForge.Engine.Common.Mapping;
using PadForge.Engine.Data;
using PadForge.ViewModels;

namespace PadForge.Services;

/// <summary>
/// Keeps the slots' live mapping sets in step with the mapping editor and with the legacy
/// per-target descriptors of the slots' devices.
/// </summary>
public partial class SettingsService
{
    /// <summary>
    /// Pushes each loaded pad's mapping rows (primary source plus its extra sources) on the pad's
    /// shown layer into the slot's live mapping set, so the engine reads them at once, and the
    /// slot's base rows into its devices' legacy descriptors.
    /// </summary>
    public void PushUiExtraSourcesIntoSlotMappingSets()
    {
        if (_viewModel == null) return;
        foreach (PadViewModel pad in _viewModel.Pads)
        {
            int slot = pad.PadIndex;
            if (!pad.MappingsViewLoaded || slot < 0 || slot >= SettingsManager.MaxSlots) continue;
            string? layer = string.IsNullOrEmpty(pad.ActiveLayerMask) ? null : pad.ActiveLayerMask;
            var set = SettingsManager.SlotMappingSets[slot] ??= new MappingSet();
            foreach (MappingItem item in pad.Mappings)
            {
                if (item == null || string.IsNullOrEmpty(item.TargetSettingName)) continue;
                var row = set.Rows.FirstOrDefault(r => r != null && r.Target == item.TargetSettingName
                    && (layer == null ? string.IsNullOrEmpty(r.LayerMask) || r.LayerMask == InputManager.BaseLayer : r.LayerMask == layer));
                var primary = item.ToPrimarySource(row?.Sources.FirstOrDefault());
                if (row == null)
                {
                    // A target with nothing on it needs no row.
                    if (primary == null && item.ExtraSources.Count == 0) continue;
                    row = new MappingRow { Target = item.TargetSettingName, LayerMask = layer };
                    set.Rows.Add(row);
                }
                // The row's primary source comes first, then the extra sources in the editor's order.
                var sources = new List<MappingSource>();
                if (primary != null) sources.Add(primary);
                for (int i = 0; i < item.ExtraSources.Count; i++)
                    sources.Add(item.ExtraSources[i].ToSource(i + 1 < row.Sources.Count ? row.Sources[i + 1] : null));
                row.Sources = sources.Select((s, i) => Unchanged(s, i < row.Sources.Count ? row.Sources[i] : null)).ToList();
            }
            // The devices' legacy descriptors follow the base rows.
            LegacyBaseMappingProjection.Write(pad, pad.SelectedMappedDevice?.InstanceGuid ?? Guid.Empty);
        }
    }

    /// <summary>
    /// After the pad page changed a row's extra sources without a recording (one removed, or its
    /// kind or input changed): keeps the slot's own row and pushes the rows, as a recording does,
    /// so the engine reads the new sources at once.
    /// </summary>
    public void PushEditedSources(PadViewModel pad, MappingItem item)
    {
        DeviceService.KeepAuthoredRow(pad.PadIndex, pad.ActiveLayerMask, item.TargetSettingName, item.NegSettingName);
        PushUiExtraSourcesIntoSlotMappingSets();
    }

    /// <summary>
    /// The stored source when the pushed one reads the same in every field, so what the engine
    /// holds for it (an Incremental or Ramped value) is kept; else the pushed one.
    /// </summary>
    private static MappingSource Unchanged(MappingSource pushed, MappingSource? stored) =>
        stored != null && typeof(MappingSource).GetProperties().All(p => Equals(p.GetValue(pushed), p.GetValue(stored))) ? stored : pushed;

    /// <summary>
    /// Rebuilds the Base-layer rows of every created slot whose mapping set is not authoritative
    /// from the legacy per-target descriptors of the slot's devices (after a re-auto-map wrote
    /// them). Rows on other layers, and authoritative sets, are left alone.
    /// </summary>
    public static void RefreshMappingSetsFromLegacy()
    {
        var sets = SettingsManager.SlotMappingSets;
        for (int slot = 0; slot < sets.Length && slot < SettingsManager.MaxSlots; slot++)
        {
            if (!SettingsManager.SlotCreated[slot]) continue;
            var set = sets[slot] ??= new MappingSet();
            if (set.Authoritative) continue;

            var devices = new List<(Guid DeviceGuid, PadSetting Setting)>();
            lock (SettingsManager.UserSettings.SyncRoot)
            {
                foreach (var us in SettingsManager.UserSettings.Items)
                {
                    if (us == null || us.MapTo != slot) continue;
                    var setting = us.GetPadSetting();
                    if (setting != null) devices.Add((us.InstanceGuid, setting));
                }
            }

            set.Rows.RemoveAll(r => r == null || string.IsNullOrEmpty(r.LayerMask) || r.LayerMask == InputManager.BaseLayer);
            foreach (string target in PadSetting.MappingTargets)
            {
                MappingRow? row = null;
                foreach (var (g, setting) in devices)
                    if (LegacySource(setting, target, g) is { } source)
                        (row ??= new MappingRow { Target = target }).Sources.Add(source);
                if (row != null) set.Rows.Add(row);
            }
        }
    }

    /// <summary>
    /// After a copy wrote a device's legacy descriptors: the slot's Base-layer rows read them, each
    /// as the first source of its target's row, in place of the sources that read that device.
    /// </summary>
    public static void RefreshSlotRowsFromDevice(int slot, Guid device, PadSetting setting)
    {
        var set = SettingsManager.SlotMappingSets[slot] ??= new MappingSet();
        var baseRows = set.Rows.Where(r => r != null && (string.IsNullOrEmpty(r.LayerMask) || r.LayerMask == InputManager.BaseLayer)).ToList();
        foreach (var row in baseRows)
            row.Sources.RemoveAll(s => s != null && Guid.TryParse(s.DeviceGuid, out var g) && g == device);
        foreach (string target in PadSetting.MappingTargets)
        {
            if (LegacySource(setting, target, device) is not { } source) continue;
            var row = baseRows.FirstOrDefault(r => r.Target == target);
            if (row == null) set.Rows.Add(row = new MappingRow { Target = target });
            row.Sources.Insert(0, source);
        }
        set.Rows.RemoveAll(r => baseRows.Contains(r) && r.Sources.Count == 0 && !r.NoInherit);
    }

    /// <summary>The direct source a device's legacy descriptor for the target reads, or null when it has none.</summary>
    private static MappingSource? LegacySource(PadSetting setting, string target, Guid device)
    {
        if (typeof(PadSetting).GetProperty(target)?.GetValue(setting) is not string desc || string.IsNullOrEmpty(desc)) return null;
        string bare = SourceCoercion.StripLegacyPrefix(desc.Trim(), out bool inverted, out bool halfAxis);
        return new MappingSource { Descriptor = bare, DeviceGuid = device.ToString(), Kind = "Direct", Invert = inverted, HalfAxis = halfAxis };
    }
}
