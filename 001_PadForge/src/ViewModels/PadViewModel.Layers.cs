using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PadForge.Common.Input;
using PadForge.Engine.Data;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

// The mapping grid, its shift-layer tabs and the slot's keyboard SOCD settings.
public partial class PadViewModel
{
    /// <summary>The rows of the mapping grid.</summary>
    public ObservableCollection<MappingItem> Mappings { get; } = new();

    /// <summary>
    /// Makes the grid's rows those of <paramref name="targets"/>, in order; an axis with a "Neg"
    /// target (<see cref="PadSetting.MappingTargets"/>, a MIDI slot's pitch bend and the motion rates) records that
    /// direction on its own row. The
    /// rows stay as they are while the targets are the same.
    /// </summary>
    public void SetMappingTargets(IReadOnlyList<string> targets)
    {
        if (Mappings.Select(m => m.TargetSettingName).SequenceEqual(targets)) return;
        Mappings.Clear();
        foreach (var target in targets)
        {
            string neg = target + "Neg";
            Mappings.Add(new MappingItem(target, MappingItem.LabelOf(target), PadSetting.MappingTargets.Contains(neg) || target == InputManager.MidiPitchBendTarget
                || Array.IndexOf(InputManager.MotionTargets, target) >= 2 ? neg : null));
        }
    }

    /// <summary>The layer tabs above the mapping grid: the base layer, then one per shift layer.</summary>
    public ObservableCollection<ShiftLayerInfo> LayerTabs { get; } = new() { new ShiftLayerInfo { IsActive = true, LayerName = Strings.Instance.Pad_Shift_BaseTabLabel } };

    /// <summary>
    /// Rebuilds the layer tabs from the slot's shift activators: the base layer and each layer
    /// they switch to, once, in order. An active layer that is gone falls back to the base.
    /// </summary>
    public void RebuildLayerTabs(IEnumerable<ShiftActivator>? activators)
    {
        LayerTabs.Clear();
        LayerTabs.Add(new ShiftLayerInfo { LayerName = Strings.Instance.Pad_Shift_BaseTabLabel });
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
        foreach (var menu in Menus) menu.RaiseLayerOptions();
    }

    private void MarkActiveLayerTab()
    {
        foreach (var tab in LayerTabs)
            tab.IsActive = tab.IsBase ? ActiveLayerMask.Length == 0 : tab.LayerMask == ActiveLayerMask;
    }

    // ----- Editing the shift layers -----

    /// <summary>The activator of the shown shift layer in the slot's mapping set; null on the base layer.</summary>
    public ShiftActivator? ActiveLayerActivator => ActiveLayerMask.Length == 0 ? null
        : SettingsManager.SlotMappingSets[PadIndex]?.ShiftActivators.FirstOrDefault(a => a != null && a.LayerMask == ActiveLayerMask);

    /// <summary>Whether the shown layer's activator is being recorded.</summary>
    [ObservableProperty] private bool _layerActivatorRecording;

    /// <summary>Raised when the shown layer's activator record button is clicked.</summary>
    public event EventHandler? LayerActivatorRecordRequested;

    /// <summary>Shows the layer of <paramref name="tab"/>, whose mappings the grid then edits.</summary>
    [RelayCommand]
    private void SelectLayerTab(ShiftLayerInfo? tab)
    {
        if (tab != null) ActiveLayerMask = tab.IsBase ? string.Empty : tab.LayerMask;
    }

    /// <summary>Adds a shift layer ("ShiftN", held by its activator) to the slot and shows it.</summary>
    [RelayCommand]
    private void AddLayer()
    {
        var set = SettingsManager.SlotMappingSets[PadIndex] ??= new MappingSet();
        int n = 1;
        while (set.ShiftActivators.Any(a => a != null && a.LayerMask == "Shift" + n)) n++;
        set.ShiftActivators.Add(new ShiftActivator { LayerMask = "Shift" + n, Mode = "Hold" });
        RebuildLayerTabs(set.ShiftActivators);
        ActiveLayerMask = "Shift" + n;
        ConfigItemDirtyCallback?.Invoke();
    }

    /// <summary>Deletes the shown shift layer: its activators and its mapping rows; the base layer shows.</summary>
    [RelayCommand]
    private void DeleteLayer()
    {
        if (ActiveLayerMask.Length == 0 || SettingsManager.SlotMappingSets[PadIndex] is not { } set) return;
        string layer = ActiveLayerMask;
        set.ShiftActivators.RemoveAll(a => a != null && a.LayerMask == layer);
        set.Rows.RemoveAll(r => r != null && r.LayerMask == layer);
        RebuildLayerTabs(set.ShiftActivators);
        ConfigItemDirtyCallback?.Invoke();
    }

    [RelayCommand]
    private void RecordLayerActivator()
    {
        if (ActiveLayerActivator != null) LayerActivatorRecordRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>A recording of the shown layer's activator captured an input: the activator holds the layer on it.</summary>
    public void ApplyRecordedLayerActivator(string? deviceGuid, string? descriptor)
    {
        LayerActivatorRecording = false;
        if (ActiveLayerActivator is not { } activator || string.IsNullOrEmpty(descriptor)) return;
        activator.Descriptor = descriptor;
        activator.DeviceGuid = deviceGuid ?? "";
        OnPropertyChanged(nameof(ActiveLayerActivator));
        ConfigItemDirtyCallback?.Invoke();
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
