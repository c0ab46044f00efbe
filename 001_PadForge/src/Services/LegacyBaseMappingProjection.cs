using System;
using System.Collections.Generic;
using System.Globalization;
using PadForge.Common.Input;
using PadForge.Engine.Data;
using PadForge.Engine.Common.Mapping;
using PadForge.ViewModels;

namespace PadForge.Services;

/// <summary>
/// Copies a slot's live Base mapping rows into the slot's own devices' legacy
/// per-target PadSetting descriptors.
/// </summary>
/// <remarks>
/// Scope: only a <see cref="SettingsManager.UserSettings"/> row mapped to the slot
/// (MapTo == slot), only the Base layer's rows whose first source is direct.
/// A source on a device that is not a row for this slot is skipped outright.
/// </remarks>
internal static class LegacyBaseMappingProjection
{
    /// <summary>
    /// Writes a slot's Base-layer mapping rows into its own devices' legacy
    /// per-target PadSetting descriptors, clearing each device's descriptors first.
    /// </summary>
    /// <param name="pad">the slot's live PadViewModel; its loaded mappings must be the source</param>
    /// <param name="fallbackDevice">the device that owns sources naming no device, else Guid.Empty</param>
    internal static void Write(PadViewModel? pad, Guid fallbackDevice)
    {
        // Nothing is written while the view-model's mappings are unloaded or stale, or while
        // mapping edit pushes are suppressed.
        if (pad == null || !pad.MappingsViewLoaded
            || InputService.VmMappingsStale || InputService.SuppressMappingEditPush)
            return;

        int slot = pad.PadIndex;
        MappingSet[] sets = SettingsManager.SlotMappingSets;
        // The slot must fall within the mapping sets and be created; otherwise nothing is written
        // or cleared.
        if (sets == null || slot < 0 || slot >= sets.Length || !SettingsManager.SlotCreated[slot])
            return;

        List<MappingRow>? rows = sets[slot]?.Rows;
        if (rows == null)
            return;

        // Rows assigned to this slot, with their legacy setting containers.
        var devices = new List<(Guid DeviceGuid, PadSetting Setting)>();
        // Only the device list is gathered under the lock; the writes below run after it is
        // released.
        lock (SettingsManager.UserSettings.SyncRoot)
        {
            foreach (var us in SettingsManager.UserSettings.Items)
            {
                if (us == null || us.MapTo != slot)
                    continue;
                var setting = us.GetPadSetting();
                if (setting != null)
                    devices.Add((us.InstanceGuid, setting));
            }
        }

        // With no device on this slot there is nowhere to write, so no descriptor is cleared.
        if (devices.Count == 0)
            return;

        // Base-layer rows by target name.
        var baseRows = new Dictionary<string, MappingRow>(StringComparer.Ordinal);
        foreach (MappingRow r in rows)
        {
            // A row with no LayerMask counts as Base. A later row with the same target replaces an
            // earlier one.
            if (r != null && !string.IsNullOrEmpty(r.Target)
                && string.Equals(r.LayerMask ?? "Base", "Base", StringComparison.Ordinal))
                baseRows[r.Target] = r;
        }

        var desc = new Dictionary<PadSetting, Dictionary<string, string>>();
        var dzs  = new Dictionary<PadSetting, Dictionary<string, string>>();
        var bidis = new Dictionary<PadSetting, Dictionary<string, string>>();
        PadSetting? fallback = null;
        foreach (var (g, setting) in devices)
        {
            // Devices sharing one PadSetting share one set of change maps, so that setting is
            // cleared only once.
            if (!desc.ContainsKey(setting))
            {
                desc[setting] = new Dictionary<string, string>(StringComparer.Ordinal);
                dzs[setting] = new Dictionary<string, string>(StringComparer.Ordinal);
                bidis[setting] = new Dictionary<string, string>(StringComparer.Ordinal);
            }
            if (g == fallbackDevice)
                fallback = setting;
        }

        foreach (MappingItem item in pad.Mappings)
        {
            if (item == null || string.IsNullOrEmpty(item.TargetSettingName))
                continue;
            if (!baseRows.TryGetValue(item.TargetSettingName, out MappingRow? row))
                continue;

            List<MappingSource> sources = row.Sources;
            // Only the first source decides. An empty or missing source list counts as not direct.
            MappingSource? src = sources is { Count: > 0 } ? sources[0] : null;
            if (!IsDirect(src))
                continue;

            // Owner device: by guid when the source names one that is ours, else
            // the fallback device.
            PadSetting? owner = fallback;
            // A named guid that fails to parse, or that is not one of this slot's devices, drops
            // the row instead of using the fallback.
            if (!string.IsNullOrEmpty(src!.DeviceGuid))
            {
                owner = null;
                if (Guid.TryParse(src.DeviceGuid, out Guid sg))
                    foreach (var (g, setting) in devices)
                        if (g == sg) { owner = setting; break; }
            }

            if (owner == null)
                continue;

            string target = item.TargetSettingName!;
            // Example: an inverted half-axis source with descriptor X encodes as "IHX", unless the
            // descriptor is prefix-exempt.
            desc[owner][target] = Encode(src, src.Invert);
            // A dead zone of zero or less is written as an empty string, as is a false
            // bidirectional flag.
            dzs[owner][target] = src.DeadZone > 0
                ? src.DeadZone.ToString(CultureInfo.InvariantCulture) : "";
            bidis[owner][target] = src.Bidirectional ? "1" : "";

            // A custom axis pair also authors the partner from its own row source,
            // inverse-aware.
            if (item.NegSettingName != null && sources.Count > 1 && IsDirect(sources[1])
                && !(row.CombineMode == "Custom" && row.SuppressBipolarPair)
                && string.Equals(src.DeviceGuid ?? "", sources[1].DeviceGuid ?? "", StringComparison.OrdinalIgnoreCase)
                && src.Invert != sources[1].Invert)
            {
                // The partner gets only a descriptor, with its own invert flag flipped. Its dead
                // zone and bidirectional flag are left as cleared.
                desc[owner][item.NegSettingName] = Encode(sources[1], !sources[1].Invert);
            }
        }

        foreach (var (setting, changes) in desc)
        {
            // Each setting is cleared with this pass's descriptors, dead zones and flags before
            // each new descriptor is set.
            setting.ClearMappingDescriptors(changes, dzs[setting], bidis[setting]);
            foreach (var (name, value) in changes)
                SettingsService.SetPadSettingProperty(setting, name, value);
        }
    }

    /// <summary>
    /// A missing Kind counts as Direct, but a source with an empty descriptor never does.
    /// </summary>
    private static bool IsDirect(MappingSource? source) =>
        source is { Descriptor: { Length: > 0 } }
        && string.Equals(source.Kind ?? "Direct", "Direct", StringComparison.Ordinal);

    /// <summary>The legacy mapping-type prefix the live resolver reads, from a source's own flags.</summary>
    private static string Encode(MappingSource source, bool invert) =>
        SourceCoercion.IsPrefixExemptDescriptor(source.Descriptor)
            ? source.Descriptor
            : (invert ? "I" : "") + (source.HalfAxis ? "H" : "") + source.Descriptor;
}
