using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using PadForge.Common.Input;
using PadForge.Engine.Data;

namespace PadForge.ViewModels;

// The mapping grid, its shift-layer tabs and the slot's keyboard SOCD settings.
public partial class PadViewModel
{
    /// <summary>The rows of the mapping grid.</summary>
    public ObservableCollection<MappingItem> Mappings { get; } = new();

    /// <summary>
    /// Makes the grid's rows those of <paramref name="targets"/>, in order; an axis with a "Neg"
    /// target (<see cref="PadSetting.MappingTargets"/>) records that direction on its own row. The
    /// rows stay as they are while the targets are the same.
    /// </summary>
    public void SetMappingTargets(IReadOnlyList<string> targets)
    {
        if (Mappings.Select(m => m.TargetSettingName).SequenceEqual(targets)) return;
        Mappings.Clear();
        foreach (var target in targets)
        {
            string neg = target + "Neg";
            Mappings.Add(new MappingItem(target, MappingItem.LabelOf(target), PadSetting.MappingTargets.Contains(neg) ? neg : null));
        }
    }

    /// <summary>The layer tabs above the mapping grid: the base layer, then one per shift layer.</summary>
    public ObservableCollection<ShiftLayerInfo> LayerTabs { get; } = new() { new ShiftLayerInfo { IsActive = true } };

    /// <summary>
    /// Rebuilds the layer tabs from the slot's shift activators: the base layer and each layer
    /// they switch to, once, in order. An active layer that is gone falls back to the base.
    /// </summary>
    public void RebuildLayerTabs(IEnumerable<ShiftActivator>? activators)
    {
        LayerTabs.Clear();
        LayerTabs.Add(new ShiftLayerInfo());
        foreach (var activator in activators ?? Enumerable.Empty<ShiftActivator>())
        {
            if (activator == null || string.IsNullOrEmpty(activator.LayerMask)) continue;
            if (LayerTabs.Any(t => t.LayerMask == activator.LayerMask)) continue;
            LayerTabs.Add(new ShiftLayerInfo
            {
                LayerMask = activator.LayerMask,
                LayerName = string.IsNullOrEmpty(activator.LayerName) ? activator.LayerMask : activator.LayerName,
            });
        }
        if (ActiveLayerMask.Length > 0 && !LayerTabs.Any(t => t.LayerMask == ActiveLayerMask))
            ActiveLayerMask = string.Empty;
        MarkActiveLayerTab();
    }

    private void MarkActiveLayerTab()
    {
        foreach (var tab in LayerTabs)
            tab.IsActive = tab.IsBase ? ActiveLayerMask.Length == 0 : tab.LayerMask == ActiveLayerMask;
    }

    // ----- SOCD (keyboard slots) -----

    private bool _loadingSocd;

    /// <summary>How opposite keys held together resolve; "Off" leaves them alone.</summary>
    [ObservableProperty] private string _socdMode = "Off";

    /// <summary>The opposite key pairs, as "vk:vk" joined by "|".</summary>
    [ObservableProperty] private string _socdPairs = new KbmSlotConfigData().SocdPairs;

    /// <summary>Reads the slot's SOCD settings from the saved keyboard-slot configuration.</summary>
    public void ReloadSocd()
    {
        var config = KbmConfigOf(create: false) ?? new KbmSlotConfigData { SlotIndex = PadIndex };
        _loadingSocd = true;
        try
        {
            SocdMode = config.SocdMode;
            SocdPairs = config.SocdPairs;
        }
        finally
        {
            _loadingSocd = false;
        }
    }

    partial void OnSocdModeChanged(string value) => WriteSocd(c => c.SocdMode = value);

    partial void OnSocdPairsChanged(string value) => WriteSocd(c => c.SocdPairs = value);

    private void WriteSocd(Action<KbmSlotConfigData> write)
    {
        if (_loadingSocd) return;
        write(KbmConfigOf(create: true)!);
        ConfigItemDirtyCallback?.Invoke();
    }

    /// <summary>The slot's saved keyboard-and-mouse settings, made when the slot has none.</summary>
    public KbmSlotConfigData KbmConfig => KbmConfigOf(create: true)!;

    private KbmSlotConfigData? KbmConfigOf(bool create)
    {
        var app = SettingsManager.Settings;
        var configs = app.KbmSlotConfigs ?? Array.Empty<KbmSlotConfigData>();
        var config = configs.FirstOrDefault(c => c != null && c.SlotIndex == PadIndex);
        if (config == null && create)
        {
            config = new KbmSlotConfigData { SlotIndex = PadIndex };
            app.KbmSlotConfigs = configs.Append(config).ToArray();
        }
        return config;
    }
}
