using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;
using System.Linq;
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;
using PadForge.Resources.Strings;
using PadForge.Views;

namespace PadForge.ViewModels;

/// <summary>
/// Picks the keys and lights that a macro action's colour is written to, on a
/// generic full-size keyboard shape.
/// </summary>
public sealed class KeyTargetPickerViewModel : ObservableObject, IKeyLightsSource
{
    private readonly MacroAction _action;
    private readonly LightMap _map;
    private bool _all;
    private bool _writing;
    private bool _pickByPressing;

    internal const int MinZones = 4;

    /// <summary>Keys and lights in application order. Empty while
    /// <see cref="_all"/> is set.</summary>
    private readonly List<int> _order = [];

    /// <summary>Targets in the text that this feature's map cannot place.
    /// Carried through every write: a target is ignored, not discarded.</summary>
    private readonly List<KeyColorTarget> _unplaced = [];

    /// <summary>
    /// Subscribes before Reload so colour and style changes redraw the lights from the start;
    /// Reload then fills the selection from the action's saved text.
    /// </summary>
    internal KeyTargetPickerViewModel(MacroAction action)
    {
        _action = action;
        _map = GenericMap();

        _action.PropertyChanged += OnActionChanged;

        // Only lights of kind Key; edge, logo, status, other and zone lights are left out.
        SelectAllKeysCommand = new RelayCommand(() => SetSelection(Indexes(l => l.Kind == LightKind.Key)));
        SelectNumberRowCommand = new RelayCommand(() => SetSelection(UsageIndexes(KeyColorsCardViewModel.NumberRow)));
        SelectFunctionKeysCommand = new RelayCommand(() => SetSelection(UsageIndexes(KeyColorsCardViewModel.FunctionKeys)));
        SelectNumberPadCommand = new RelayCommand(() => SetSelection(UsageIndexes(KeyColorsCardViewModel.NumberPad)));
        SelectArrowsCommand = new RelayCommand(() => SetSelection(UsageIndexes(KeyColorsCardViewModel.Arrows)));
        SelectWasdCommand = new RelayCommand(() => SetSelection(UsageIndexes(KeyColorsCardViewModel.Wasd)));
        ClearSelectionCommand = new RelayCommand(() => SetSelection([]));

        Reload();
    }

    // Quick-select buttons.
    public RelayCommand SelectAllKeysCommand { get; }
    public RelayCommand SelectNumberRowCommand { get; }
    public RelayCommand SelectFunctionKeysCommand { get; }
    public RelayCommand SelectNumberPadCommand { get; }
    public RelayCommand SelectArrowsCommand { get; }
    public RelayCommand SelectWasdCommand { get; }
    public RelayCommand ClearSelectionCommand { get; }

    public event System.Action? LightsChanged;

    internal LightMap Map => _map;

    LightMap IKeyLightsSource.Map => _map;
    IReadOnlyCollection<int> IKeyLightsSource.Selection => _order;
    string IKeyLightsSource.BaseLayerName => string.Empty;

    /// <summary>Every light. Turning it on drops the individual selection.</summary>
    public bool AllLights
    {
        get => _all;
        set
        {
            if (_all == value) return;
            _all = value;
            // Switching off does not restore the old picks, so Write then writes only the unplaced
            // targets.
            if (value) _order.Clear();
            Write();
        }
    }

    /// <summary>Lighting's transient "Click Key" selection toggle mirrored on
    /// the view-model so the XAML ToggleButton can bind to it.</summary>
    public bool PickByPressing
    {
        get => _pickByPressing;
        set => SetProperty(ref _pickByPressing, value);
    }

    /// <summary>
    /// A light's own colour: the action's colour as 0x00RRGGBB for a selected
    /// light (or any light under <see cref="AllLights"/>), none otherwise.
    /// </summary>
    int? IKeyLightsSource.OwnColorOf(int index)
    {
        if (!_all && !_order.Contains(index)) return null;
        // Packs the three channels into one int, e.g. R 255, G 128, B 0 gives 0xFF8000.
        return (_action.LightbarR << 16) | (_action.LightbarG << 8) | _action.LightbarB;
    }

    int? IKeyLightsSource.BaseColorOf(int index) => null; // single layer

    /// <summary>
    /// 1-based place in application order; an unselected light gets 0 because IndexOf returns -1.
    /// </summary>
    int IKeyLightsSource.OrderOf(int index) => _all ? 0 : _order.IndexOf(index) + 1;

    string? IKeyLightsSource.LegendOf(int index) =>
        index >= 0 && index < _map.Lights.Count && _map.Lights[index].Kind == LightKind.Other
            ? Strings.Instance.Pad_Lighting_KeyColors_OtherGroup
            : null;

    void IKeyLightsSource.Toggle(int index)
    {
        if (index < 0 || index >= _map.Lights.Count) return;
        _all = false;
        // Removes a selected light, otherwise appends it, so the list keeps the order of picking.
        if (!_order.Remove(index)) _order.Add(index);
        Write();
    }

    /// <summary>Replaces the selection with these light indexes. Used by the
    /// quick-select buttons (Number row, WASD, ...) and any other callers that
    /// want to snap to a curated subset rather than toggle individually.</summary>
    public void SetSelection(IEnumerable<int>? indexes)
    {
        // Copied before the clear so a lazy sequence built on the current selection still sees it.
        // Null clears the selection; out-of-range and repeated indexes are skipped.
        int[]? indexList = indexes?.ToArray();
        _all = false;
        _order.Clear();
        if (indexList != null)
            foreach (int index in indexList)
                if (index >= 0 && index < _map.Lights.Count && !_order.Contains(index))
                    _order.Add(index);
        Write();
    }

    bool IKeyLightsSource.TogglePressed(ushort usage)
    {
        var pressed = _map.IndexesOf(usage);
        if (pressed.Count == 0) return false;
        _all = false;
        // A key with several lights is removed only when all of them are selected. A partly
        // selected key is completed instead.
        bool remove = pressed.All(_order.Contains);
        foreach (int index in pressed)
            if (remove) _order.Remove(index);
            else if (!_order.Contains(index)) _order.Add(index);
        Write();
        return true;
    }

    /// <summary>
    /// Rebuilds the selection from the text. Skipped while the card itself is
    /// writing, which is how every Modify that this card causes comes around:
    /// reloading would drop the targets the card chose not to place.
    /// </summary>
    internal void Reload()
    {
        // Also runs from outside on text changes, so every field is reset before parsing.
        if (_writing) return;
        _order.Clear();
        _unplaced.Clear();
        _all = false;
        foreach (KeyColorTarget target in KeyColorTarget.Parse(_action.KeyColorTargets))
        {
            if (target.IsAll) { _all = true; continue; }
            int at = IndexOf(target);
            if (at >= 0) _order.Add(at);
            else _unplaced.Add(target);
        }
        // A "*" anywhere in the text wins over the individual targets parsed before or after it.
        if (_all) _order.Clear();
        OnPropertyChanged(nameof(AllLights));
        LightsChanged?.Invoke();
    }

    /// <summary>User intent, written as targets: "*" for all, else each selected
    /// light's usage (a key) or its group name (any other light). Unplaced
    /// targets are kept.</summary>
    private void Write()
    {
        var target = _all
            ? new[] { KeyColorTarget.All }
            : _order.Select(TargetOf).Concat(_unplaced).ToArray();
        // The setter can come back here through change notifications; the flag keeps Reload from
        // running mid-write. The finally clears it even if the write throws.
        _writing = true;
        try { _action.KeyColorTargets = KeyColorTarget.Format(target); }
        finally { _writing = false; }
        // Raised on every write, because Toggle, SetSelection and TogglePressed change _all
        // without going through the setter.
        OnPropertyChanged(nameof(AllLights));
        LightsChanged?.Invoke();
    }

    /// <summary>The action's colour and its key colour style move the lights;
    /// a key's legend moves with them.</summary>
    private void OnActionChanged(object? _, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(MacroAction.LightbarR) or nameof(MacroAction.LightbarG)
            or nameof(MacroAction.LightbarB) or nameof(MacroAction.KeyColorStyle))
            LightsChanged?.Invoke();
    }

    /// <summary>The text that names a selected light: its usage for a key,
    /// its group for anything else.</summary>
    private KeyColorTarget TargetOf(int index)
    {
        var light = _map.Lights[index];
        return light.Kind == LightKind.Key
            ? new KeyColorTarget(light.Usage, null)
            : new KeyColorTarget(0, light.Group);
    }

    /// <summary>Where a target's text lands on this controller, or -1:
    /// a key's first place, a light's own place.</summary>
    private int IndexOf(KeyColorTarget target)
    {
        if (target.IsKey)
        {
            var keyLights = _map.IndexesOf(target.Usage);
            // Only a key's first light is returned, so a key with several lights reloads as one
            // selected light.
            return keyLights.Count > 0 ? keyLights[0] : -1;
        }

        for (int i = 0; i < _map.Lights.Count; i++)
            if (_map.Lights[i].Kind != LightKind.Key && _map.Lights[i].Group == target.Group)
                return i;

        return -1;
    }

    /// <summary>Light indexes where <paramref name="which"/> holds, for the
    /// quick-select buttons.</summary>
    private IEnumerable<int> Indexes(Func<LightInfo, bool> which) =>
        Enumerable.Range(0, _map.Lights.Count).Where(i => which(_map.Lights[i]));

    /// <summary>Light indexes for every key among the given usages.</summary>
    private IEnumerable<int> UsageIndexes(IEnumerable<ushort> usages) =>
        usages.SelectMany(u => _map.IndexesOf(u));

    /// <summary>A full-size keyboard in the OS layout's shape (ANSI for US
    /// English, ISO otherwise), with at least as many zones as any known
    /// peripheral declares.</summary>
    internal static LightMap GenericMap()
    {
        // Only the low 16 bits of the layout value are compared.
        var keys = (ushort)(KbmHidKeyMap.UiLayout() & 0xFFFF) == 1033 // en-US
            ? KeyboardFamilies.FullsizeAnsi
            : KeyboardFamilies.FullsizeIso;

        // With no known peripherals, DefaultIfEmpty gives 0 and the strip gets 4 zones. With
        // peripherals declaring 3 and 8, it gets 8.
        int zones = Math.Max(
            4,
            PeripheralLightMaps.All.Select(m => m.ZoneCount).DefaultIfEmpty(0).Max());

        return GenericMap(keys, zones);
    }

    /// <summary>
    /// A keyboard's shape: every key it has, then the named groups, then a strip
    /// of <paramref name="zones"/> segments numbered from 1.
    /// </summary>
    internal static LightMap GenericMap(IEnumerable<LayoutKey> keys, int zones)
    {
        var lights = new List<LightInfo>();

        var seen = new HashSet<ushort>();
        // Keeps HID keyboard-page keys with a nonzero id, once each. Each light's index is its
        // list position.
        foreach (var key in keys)
            if (key.Page == 7 && key.Id != 0 && seen.Add(key.Id)) // HID keyboard page
                lights.Add(new LightInfo(lights.Count, LightKind.Key, key.Id, LightKeySource.Generated));

        foreach (var kind in new[] { LightKind.Edge, LightKind.Logo, LightKind.Status, LightKind.Other })
            lights.Add(new LightInfo(lights.Count, kind, 0, LightKeySource.None));

        // Zones follow the four group lights and are numbered 1 to zones. For example, 104 keys
        // put the groups at 104–107 and zone 1 at 108.
        for (int z = 0; z < zones; z++)
            lights.Add(new LightInfo(lights.Count, LightKind.Zone, 0, LightKeySource.None) { Zone = z + 1 });

        return new LightMap(lights, "generic");
    }
}
