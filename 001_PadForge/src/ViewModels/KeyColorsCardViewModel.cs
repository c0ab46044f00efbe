using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PadForge.Common;
using PadForge.Common.Input.Peripherals;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>
/// Per-key lighting editor: a lit map of the device and a panel of colours beside it.
/// </summary>
public sealed partial class KeyColorsCardViewModel : ObservableObject, IKeyLightsSource
{
    private DeviceSlotConfig? _config;

    /// <summary>True while this card's own write is round-tripping through the config, so the
    /// PropertyChanged it triggers doesn't re-read and clear the selection being edited.</summary>
    private bool _writing;

    private KeyBackgroundChoice[]? _backgroundChoices;

    private bool _pickByPressing;
    private LightMap? _map = LightMap.Empty;

    /// <summary>Indexes into <see cref="Map"/>.Lights; cleared when Attach brings a different device.</summary>
    private readonly HashSet<int> _selection = new();

    private int _paint = 0xFF0000;

    internal LightMap Map => _map!;

    LightMap IKeyLightsSource.Map => _map!;
    IReadOnlyCollection<int> IKeyLightsSource.Selection => _selection;
    int? IKeyLightsSource.OwnColorOf(int index) => OwnColorOf(index);
    int? IKeyLightsSource.BaseColorOf(int index) => BaseColorOf(index);
    string IKeyLightsSource.BaseLayerName => BaseLayerName;
    int IKeyLightsSource.OrderOf(int index) => 0;
    string? IKeyLightsSource.LegendOf(int index) => null;
    void IKeyLightsSource.Toggle(int index) => Toggle(index);
    void IKeyLightsSource.SetSelection(IEnumerable<int> indexes) => SetSelection(indexes);
    bool IKeyLightsSource.TogglePressed(ushort usage) => TogglePressed(usage);
    internal DeviceSlotConfig? Config => _config;

    #region Properties

    /// <summary>A card with nothing to show is left out of the list.</summary>
    public bool IsVisible => _config != null && _map!.PerLight;

    /// <summary>Keyboards and mice say "Key Colors", gamepads say "Zone Colors" – the same lighting,
    /// with more places to paint.</summary>
    public string Title => _map!.HasKeys
        ? Strings.Instance.Pad_Lighting_KeyColors
        : Strings.Instance.Pad_Lighting_ZoneColors;

    /// <summary>The card's sentence, chosen the same way as <see cref="Title"/>.</summary>
    public string Description => _map!.HasKeys
        ? Strings.Instance.Pad_Lighting_KeyColors_Description
        : Strings.Instance.Pad_Lighting_ZoneColors_Description;

    public bool HasKeys => _map!.HasKeys;

    public bool HasEdge => _map!.Lights.Any(l => l.Kind == LightKind.Edge);

    public bool HasLogo => _map!.Lights.Any(l => l.Kind == LightKind.Logo);

    /// <summary>The map holds keys it couldn't name.</summary>
    public bool HasUnnamedKeys => _map!.UnnamedKeyCount > 0;

    public bool HasSelection => _selection.Count > 0;

    public string SelectionSummary => _selection.Count == 0
        ? Strings.Instance.Pad_Lighting_KeyColors_NoneSelected
        : string.Format(System.Globalization.CultureInfo.CurrentCulture,
            Strings.Instance.Pad_Lighting_KeyColors_Selected_Format, _selection.Count);

    /// <summary>The paint applied while choosing – picked from the map's own keys with the eye, or typed.</summary>
    public byte PaintRed
    {
        get => (byte)(_paint >> 16);
        set => SetPaint(WithChannel(_paint, 0, value));
    }

    public byte PaintGreen
    {
        get => (byte)(_paint >> 8);
        set => SetPaint(WithChannel(_paint, 1, value));
    }

    public byte PaintBlue
    {
        get => (byte)_paint;
        set => SetPaint(WithChannel(_paint, 2, value));
    }

    public string PaintHex
    {
        get => Hex(_paint);
        set { if (TryHex(value, out int rgb)) SetPaint(rgb); else OnPropertyChanged(nameof(PaintHex)); }
    }

    /// <summary>Whether pressing a control on the device toggles its lights in the selection.</summary>
    public bool PickByPressing
    {
        get => _pickByPressing;
        set => SetProperty(ref _pickByPressing, value);
    }

    #endregion

    #region Commands

    public RelayCommand SelectAllKeysCommand { get; }
    public RelayCommand SelectNumberRowCommand { get; }
    public RelayCommand SelectFunctionKeysCommand { get; }
    public RelayCommand SelectNumberPadCommand { get; }
    public RelayCommand SelectArrowsCommand { get; }
    public RelayCommand SelectWasdCommand { get; }
    public RelayCommand SelectEdgeCommand { get; }
    public RelayCommand SelectLogoCommand { get; }
    public RelayCommand SelectAllLightsCommand { get; }
    public RelayCommand ClearSelectionCommand { get; }

    /// <summary>Removes the selection's own colours from the layer.</summary>
    public RelayCommand ClearSelectedColorsCommand { get; }

    public RelayCommand ClearLayerCommand { get; }
    public RelayCommand ApplyColorCommand { get; }

    #endregion

    public KeyColorsCardViewModel()
    {
        SelectAllKeysCommand = new RelayCommand(() => SelectWhere(l => l.Kind == LightKind.Key));
        SelectNumberRowCommand = new RelayCommand(() => SelectUsages(NumberRow));
        SelectFunctionKeysCommand = new RelayCommand(() => SelectUsages(FunctionKeys));
        SelectNumberPadCommand = new RelayCommand(() => SelectUsages(NumberPad));
        SelectArrowsCommand = new RelayCommand(() => SelectUsages(Arrows));
        SelectWasdCommand = new RelayCommand(() => SelectUsages(Wasd));
        SelectEdgeCommand = new RelayCommand(() => SelectWhere(l => l.Kind == LightKind.Edge));
        SelectLogoCommand = new RelayCommand(() => SelectWhere(l => l.Kind == LightKind.Logo));
        SelectAllLightsCommand = new RelayCommand(() => SelectWhere(_ => true));
        ClearSelectionCommand = new RelayCommand(() => SetSelection(Array.Empty<int>()));
        ClearSelectedColorsCommand = new RelayCommand(ClearSelectedColors);
        ClearLayerCommand = new RelayCommand(ClearLayer);
        ApplyColorCommand = new RelayCommand(() => ColorSelection(_paint));
    }

    #region Activation

    /// <summary>The page calls this each time the editor opens, so the card edits the device
    /// on screen – its own map, and that device's Shift layers.</summary>
    internal void Attach(DeviceSlotConfig? config, LightMap? map, IEnumerable<ShiftLayerInfo>? layers)
    {
        map ??= LightMap.Empty;
        // Compared by reference; a new config or a new map counts as a different device.
        bool deviceChanged = !ReferenceEquals(config, _config) || !ReferenceEquals(map, _map);

        // The old config is unhooked before the new one is hooked, so it stops driving this card;
        // reattaching the same config subscribes nothing twice.
        if (!ReferenceEquals(config, _config))
        {
            if (_config != null)
                _config.PropertyChanged -= OnConfigChanged;
            _config = config;
            if (_config != null)
                _config.PropertyChanged += OnConfigChanged;
        }
        _map = map;
        bool layersChanged = SyncLayers(layers);
        // Same device, same layers: nothing is raised.
        if (!deviceChanged && !layersChanged)
            return;

        if (deviceChanged)
        {
            // Selection indexes point into the old map's lights, so they can't carry over.
            _selection.Clear();
            // Picking by pressing is turned off on a map without keys.
            if (!_map.HasKeys)
                PickByPressing = false;
        }
        // The lit map reads everything through these and each other, so a fresh device means all of it.
        OnPropertyChanged(string.Empty);
        // Raised again after the blanket refresh, so the rule is read against the choices already
        // rebuilt (the Base-layer choice exists only off Base).
        OnPropertyChanged(nameof(BackgroundRule));
        LightsChanged?.Invoke();
    }

    /// <summary>
    /// Unhooks the config, swaps in the empty map and clears the selection.
    /// </summary>
    internal void Detach() => Attach(null, null, null);

    /// <summary>Called each time the layers change under an open editor; the editor's
    /// own Shift selection is kept if that tab is still there.</summary>
    internal void UpdateLayers(IEnumerable<ShiftLayerInfo>? layers)
    {
        // Kept so the method can tell whether SyncLayers fell back to Base.
        string before = _selectedLayerMask;
        SyncLayers(layers);
        OnPropertyChanged(nameof(HasLayers));
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Description));
        OnPropertyChanged(nameof(SelectionSummary));
        // Same layer: only the choice labels (which carry the Base name) and the rule need
        // re-reading, choices first.
        if (before == _selectedLayerMask)
        {
            OnPropertyChanged(nameof(BackgroundChoices));
            OnPropertyChanged(nameof(BackgroundRule));
        }
        else
        {
            // The selected tab vanished, so everything tied to the layer is re-read.
            OnPropertyChanged(nameof(SelectedLayerMask));
            RaiseLayer();
        }
    }

    /// <summary>Keeps the editor's layer chips in step with the device's Shift tabs. Returns
    /// whether there is anything new to draw.</summary>
    private bool SyncLayers(IEnumerable<ShiftLayerInfo>? layers)
    {
        // Null entries are skipped; the "Base" row is always there.
        List<ShiftLayerInfo> source = layers?.Where(l => l != null).ToList() ?? new List<ShiftLayerInfo>();
        // Supplies the Base row's name and colour; with no entry or an empty name, the localized
        // Base label is used.
        ShiftLayerInfo? baseLayer = source.FirstOrDefault(l => l.LayerMask == "Base");
        var next = new List<KeyColorLayerItem>
        {
            new()
            {
                LayerMask = "Base",
                LayerName = string.IsNullOrEmpty(baseLayer?.LayerName)
                    ? Strings.Instance.Pad_Shift_BaseTabLabel : baseLayer!.LayerName,
                Color = baseLayer?.Color ?? string.Empty,
            },
        };
        foreach (ShiftLayerInfo layer in source)
        {
            // Base is already the first row; invalid masks are dropped, and for a repeated mask
            // the first one wins.
            if (layer.LayerMask == "Base" || !KeyLightingSettings.ValidMask(layer.LayerMask))
                continue;
            if (next.Any(l => l.LayerMask == layer.LayerMask))
                continue;
            next.Add(new KeyColorLayerItem { LayerMask = layer.LayerMask, LayerName = layer.LayerName, Color = layer.Color });
        }

        // Row by row on mask, name and colour, so the bound collection is rebuilt only on a real
        // change.
        bool changed = next.Count != Layers.Count;
        if (!changed)
            for (int i = 0; !changed && i < next.Count; i++)
                changed = next[i].LayerMask != Layers[i].LayerMask
                          || next[i].LayerName != Layers[i].LayerName
                          || next[i].Color != Layers[i].Color;
        if (changed)
        {
            Layers.Clear();
            foreach (KeyColorLayerItem item in next)
                Layers.Add(item);
        }

        // The selected layer is gone: fall back to Base.
        bool gone = !Layers.Any(l => l.LayerMask == _selectedLayerMask);
        // The field is set directly, so nothing is raised here; Attach and UpdateLayers raise what
        // is needed.
        if (gone)
            _selectedLayerMask = "Base";
        foreach (KeyColorLayerItem layer in Layers)
            layer.IsSelected = layer.LayerMask == _selectedLayerMask;

        // Falling back to Base also counts as something new to draw.
        return changed || gone;
    }

    private void OnConfigChanged(object? _, PropertyChangedEventArgs e)
    {
        // The card's own writes are skipped (they are followed by RaiseLayer), as is every other
        // config property.
        if (_writing || e.PropertyName != nameof(DeviceSlotConfig.KeyLighting))
            return;
        RaiseLayer();
    }

    /// <summary>Everything a different layer's settings can change.</summary>
    private void RaiseLayer()
    {
        OnPropertyChanged(nameof(IsBaseLayer));
        OnPropertyChanged(nameof(BackgroundChoices));
        OnPropertyChanged(nameof(BackgroundRule));
        OnPropertyChanged(nameof(BackgroundIsColor));
        OnPropertyChanged(nameof(BackgroundRed));
        OnPropertyChanged(nameof(BackgroundGreen));
        OnPropertyChanged(nameof(BackgroundBlue));
        OnPropertyChanged(nameof(BackgroundHex));
        LightsChanged?.Invoke();
    }

    #endregion

    #region Drawing

    /// <summary>The lit map asks each light what the active layer does to it.</summary>
    internal int? OwnColorOf(int index)
        => index < 0 || index >= _map!.Lights.Count ? null
            : ColorIn(Layer, _map.Lights[index]);

    /// <summary>What "Base" draws at a light the selected layer leaves to Base. Null on Base itself,
    /// where the layer doesn't follow Base, or where it has a colour of its own. Base is read from
    /// the saved settings.</summary>
    internal int? BaseColorOf(int index)
    {
        if (IsBaseLayer || index < 0 || index >= _map!.Lights.Count)
            return null;

        KeyLightingLayer layer = Layer;
        if (layer.Background != KeyBackgroundRule.BaseLayer
            || ColorIn(layer, _map.Lights[index]) is not null)
            return null;

        // Null when the saved settings hold no Base layer.
        return Settings.LayerOf("Base") is { } baseLayer
            ? ColorIn(baseLayer, _map.Lights[index])
            : null;
    }

    private static int? ColorIn(KeyLightingLayer layer, LightInfo light)
        => LightRenderer.ColorOf(layer.ToFrame(null), light);

    internal void SetSelection(IEnumerable<int>? indexes)
    {
        // Read in full before clearing, so a sequence built over the current selection still
        // yields its items. Out-of-range indexes are dropped and duplicates collapse.
        int[] chosen = indexes?.ToArray() ?? Array.Empty<int>();
        _selection.Clear();
        foreach (int i in chosen)
            if (i >= 0 && i < _map!.Lights.Count)
                _selection.Add(i);
        SelectionMoved();
    }

    internal void Toggle(int index)
    {
        if (index < 0 || index >= _map!.Lights.Count)
            return;

        // Remove returns false when the index is absent, and then it is added.
        if (!_selection.Remove(index))
            _selection.Add(index);
        SelectionMoved();
    }

    internal bool TogglePressed(ushort usage)
    {
        IReadOnlyList<int> indexes = _map!.IndexesOf(usage);
        if (indexes.Count == 0)
            return false;

        // A control can light several places. If any of them is unselected, all are selected; only
        // when all are selected are all removed.
        bool allSelected = indexes.All(_selection.Contains);
        foreach (int i in indexes)
            if (allSelected) _selection.Remove(i); else _selection.Add(i);
        SelectionMoved();
        return true;
    }

    /// <summary>
    /// Usages with no light on this map add nothing.
    /// </summary>
    private void SelectUsages(IEnumerable<ushort> usages) => SetSelection(usages.SelectMany(_map!.IndexesOf));

    private void SelectWhere(Func<LightInfo, bool> which)
        => SetSelection(Enumerable.Range(0, _map!.Lights.Count).Where(i => which(_map.Lights[i])));

    private void SelectionMoved()
    {
        // One light's colour is the pick; a crowd keeps the paint (and a single light that keeps
        // none falls back to what "Base" paints there, so the pick shows the real colour).
        if (_selection.Count == 1 &&
            (OwnColorOf(_selection.First()) ?? BaseColorOf(_selection.First())) is { } picked &&
            picked != _paint)
        {
            // The field is set, not SetPaint, so picking a light's colour never writes it back to
            // the selection.
            _paint = picked;
            RaisePaint();
        }

        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(SelectionSummary));
        LightsChanged?.Invoke();
    }

    #endregion

    #region Colours

    private void SetPaint(int rgb)
    {
        rgb &= 0xFFFFFF;
        if (rgb == _paint)
            return;

        _paint = rgb;
        RaisePaint();

        // With a selection, changing the paint colours it at once.
        if (_selection.Count > 0)
            ColorSelection(rgb);
    }

    private void RaisePaint()
    {
        OnPropertyChanged(nameof(PaintRed));
        OnPropertyChanged(nameof(PaintGreen));
        OnPropertyChanged(nameof(PaintBlue));
        OnPropertyChanged(nameof(PaintHex));
    }

    internal void ColorSelection(int rgb)
    {
        if (_config == null || _selection.Count == 0)
            return;

        KeyLightingLayer layer = Layer;
        // New dictionaries, so the layer read from the settings is never edited in place.
        var keys = new Dictionary<ushort, int>(layer.Keys);
        var groups = new Dictionary<string, int>(layer.Groups, StringComparer.Ordinal);
        var lights = new Dictionary<int, int>(layer.Lights);

        // A group selected all the way through takes one group entry, and its members' own
        // entries are dropped.
        HashSet<string> wholeGroups = WholeGroups();
        // For example, a group of three edge lights that are all selected gets one group entry,
        // and any light entries of those three are dropped.
        foreach (string group in wholeGroups)
        {
            groups[group] = rgb;
            foreach (LightInfo light in _map!.Lights)
                if (light.Group == group)
                    lights.Remove(light.Address);
        }

        foreach (int i in _selection)
        {
            LightInfo light = _map!.Lights[i];
            // A key is named by its usage; its own light entry goes.
            if (light.Kind == LightKind.Key && light.Usage != 0)
            {
                keys[light.Usage] = rgb;
                lights.Remove(light.Address);
                continue;
            }
            // Already coloured by its group entry.
            if (light.Group is { } g && wholeGroups.Contains(g))
                continue;

            lights[light.Address] = rgb;
        }

        Write(Copy(layer, keys: keys, groups: groups, lights: lights));
    }

    /// <summary>Drops the selected lights' own colours from the layer; a group entry they belong to
    /// is split up so the rest of the group keeps its colour.</summary>
    internal void ClearSelectedColors()
    {
        if (_config == null || _selection.Count == 0)
            return;

        KeyLightingLayer layer = Layer;
        var keys = new Dictionary<ushort, int>(layer.Keys);
        var groups = new Dictionary<string, int>(layer.Groups, StringComparer.Ordinal);
        var lights = new Dictionary<int, int>(layer.Lights);
        var selected = new HashSet<int>(_selection);

        foreach (int index in selected)
        {
            LightInfo light = _map!.Lights[index];
            // The light's own entry always goes, whatever else names it.
            lights.Remove(light.Address);
            if (light.Kind == LightKind.Key && light.Usage != 0)
                keys.Remove(light.Usage);
            else if (light.Group is { } group && groups.TryGetValue(group, out int colour))
            {
                // The entry names the whole group, so members left out of the selection take its
                // colour by themselves (the ones named on their own stay as they are).
                groups.Remove(group);
                for (int i = 0; i < _map!.Lights.Count; i++)
                {
                    LightInfo member = _map.Lights[i];
                    if (member.Group == group && !selected.Contains(i) && !lights.ContainsKey(member.Address))
                        lights[member.Address] = colour;
                }
            }
        }

        Write(Copy(layer, keys: keys, groups: groups, lights: lights));
    }

    /// <summary>Groups whose every light is selected.</summary>
    private HashSet<string> WholeGroups()
    {
        var whole = new HashSet<string>(StringComparer.Ordinal);
        // Per group: true while every member seen so far is selected.
        var memberCount = new Dictionary<string, bool>(StringComparer.Ordinal);
        for (int i = 0; i < _map!.Lights.Count; i++)
        {
            string? group = _map.Lights[i].Group;
            if (group == null)
                continue;
            bool selected = _selection.Contains(i);
            // For example, members at indexes 0, 1 and 2 with the selection {0, 2} end false; a
            // group is whole only if no member is left out.
            memberCount[group] = memberCount.TryGetValue(group, out bool all) ? all && selected : selected;
        }
        foreach (KeyValuePair<string, bool> entry in memberCount)
            if (entry.Value)
                whole.Add(entry.Key);
        return whole;
    }

    private void Write(KeyLightingLayer layer)
    {
        if (_config == null)
            return;

        // The flag makes OnConfigChanged skip this write's echo; finally resets it even if
        // formatting throws, and RaiseLayer then refreshes once.
        _writing = true;
        try { _config.KeyLighting = Settings.With(layer).Format(); }
        finally { _writing = false; }
        RaiseLayer();
    }

    internal void ClearLayer()
    {
        if (_config == null)
            return;

        // An empty layer in its place.
        Write(new KeyLightingLayer { Mask = _selectedLayerMask });
    }

    /// <summary>A copy of the edited layer with the given parts replaced.</summary>
    private KeyLightingLayer Copy(KeyLightingLayer from,
        KeyBackgroundRule? background = null, int? backgroundRgb = null,
        IReadOnlyDictionary<ushort, int>? keys = null,
        IReadOnlyDictionary<string, int>? groups = null,
        IReadOnlyDictionary<int, int>? lights = null)
        => new()
        {
            Mask = _selectedLayerMask,
            Background = background ?? from.Background,
            BackgroundRgb = backgroundRgb ?? from.BackgroundRgb,
            Keys = keys ?? from.Keys,
            Groups = groups ?? from.Groups,
            Lights = lights ?? from.Lights,
        };

    #endregion

    #region Helpers

    /// <summary>Replaces one byte of an RGB value: channel 0 is red, 1 green, 2 blue.</summary>
    private static int WithChannel(int rgb, int channel, byte value)
    {
        // Channel 0 shifts by 16, 1 by 8 and 2 by 0. For example, WithChannel(0x123456, 1, 0xAB)
        // gives 0x12AB56; bits above 24 are cleared.
        int shift = 16 - channel * 8;
        return (rgb & ~(0xFF << shift) & 0xFFFFFF) | (value << shift);
    }

    /// <summary>
    /// Always six upper-case digits: 0xFF gives "0000FF".
    /// </summary>
    private static string Hex(int rgb) => (rgb & 0xFFFFFF).ToString("X6", System.Globalization.CultureInfo.InvariantCulture);

    internal static bool TryHex(string? text, out int rgb)
    {
        rgb = 0;
        // Whitespace and one leading "#" are removed; exactly six hex digits must remain. For
        // example, " #ff8000" gives 0xFF8000. rgb is 0 when parsing fails.
        string t = (text ?? "").Trim();
        if (t.StartsWith("#", StringComparison.Ordinal))
            t = t[1..];
        return t.Length == 6 && int.TryParse(t, System.Globalization.NumberStyles.AllowHexSpecifier,
            System.Globalization.CultureInfo.InvariantCulture, out rgb);
    }

    /// <summary>HID keyboard usages for the quick selections: "1"…"0" are 30–39; F1–F12 are 58–69
    /// and F13–F24 104–115; the number pad is 83–99, 103, 133 and 134; the arrows are 79–82;
    /// W, A, S, D are 26, 4, 22, 7.</summary>
    internal static readonly ushort[] NumberRow = { 30, 31, 32, 33, 34, 35, 36, 37, 38, 39 };
    /// <summary>
    /// 58 to 69, then 104 to 115.
    /// </summary>
    internal static readonly ushort[] FunctionKeys = Enumerable.Range(58, 12).Select(u => (ushort)u)
        .Concat(Enumerable.Range(104, 12).Select(u => (ushort)u)).ToArray();
    /// <summary>
    /// 83 to 99, then 103, 133 and 134.
    /// </summary>
    internal static readonly ushort[] NumberPad = Enumerable.Range(83, 17).Select(u => (ushort)u)
        .Concat(new ushort[] { 103, 133, 134 }).ToArray();
    internal static readonly ushort[] Arrows = { 79, 80, 81, 82 };
    internal static readonly ushort[] Wasd = { 26, 4, 22, 7 };

    #endregion
}
