using System.Reflection;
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
                row.Sources = sources;
            }
            // The devices' legacy descriptors follow the base rows.
            LegacyBaseMappingProjection.Write(pad, pad.SelectedMappedDevice?.InstanceGuid ?? Guid.Empty);
        }
    }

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
                PropertyInfo? prop = typeof(PadSetting).GetProperty(target);
                if (prop == null) continue;
                MappingRow? row = null;
                foreach (var (g, setting) in devices)
                {
                    if (prop.GetValue(setting) is not string desc || string.IsNullOrEmpty(desc)) continue;
                    row ??= new MappingRow { Target = target };
                    string bare = SourceCoercion.StripLegacyPrefix(desc.Trim(), out bool inverted, out bool halfAxis);
                    row.Sources.Add(new MappingSource
                    {
                        Descriptor = bare, DeviceGuid = g.ToString(), Kind = "Direct", Invert = inverted, HalfAxis = halfAxis,
                    });
                }
                if (row != null) set.Rows.Add(row);
            }
        }
    }
}
