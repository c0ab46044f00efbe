using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;
using PadForge.Resources.Strings;
using PadForge.Views;

namespace PadForge.ViewModels;

/// <summary>
/// Learns which key each of a keyboard's LEDs sits under. It lights one LED at a time, alone and white,
/// and asks for the key under the lit one. The answer is saved under the LED's address for the
/// keyboard's product.
/// </summary>
public sealed class MapKeyLightsViewModel : ObservableObject, IKeyLightsSource, IDisposable
{
    private readonly OutputPath _path;
    private LightMap _map;
    private bool _disposed;
    private readonly System.Windows.Threading.Dispatcher _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

    /// <summary>Raised when the map, or the key being asked about, changes and needs repainting.</summary>
    public event Action LightsChanged;

    /// <summary>The name of the keyboard being learnt.</summary>
    public string DeviceName { get; }

    /// <summary>The keyboard's product name, which learnt maps are saved under.</summary>
    internal string Product => _map.Product;

    /// <summary>Whether there is anything to learn: a keyboard behind a target, with keys in it.</summary>
    public bool CanLearn => !string.IsNullOrEmpty(_map.Product) && KeyIndexes().Any();

    /// <summary>Which LED is being asked for, or -1 between.</summary>
    internal int Current => _current;

    /// <summary>Whether a key is being asked about right now.</summary>
    public bool IsListening => _current >= 0;

    internal MapKeyLightsViewModel(OutputPath path, string deviceName)
    {
        _path = path;
        DeviceName = deviceName ?? string.Empty;
        // Empty stands in for a missing map, so _map is never null.
        _map = PeripheralLightMaps.For(path) ?? LightMap.Empty;
        PeripheralLightMaps.Changed += OnMapsChanged;
    }

    /// <summary>The map being learnt.</summary>
    LightMap IKeyLightsSource.Map => _map;

    /// <summary>The key being asked about is the only selection.</summary>
    IReadOnlyCollection<int> IKeyLightsSource.Selection
        => _current < 0 ? System.Array.Empty<int>() : new[] { _current };

    /// <summary>The key being asked about shows white; nothing else has a colour of its own.</summary>
    int? IKeyLightsSource.OwnColorOf(int index)
        => index == _current ? WhiteColor : (int?)null;

    int? IKeyLightsSource.BaseColorOf(int index) => null;
    string IKeyLightsSource.BaseLayerName => string.Empty;
    int IKeyLightsSource.OrderOf(int index) => 0;
    string IKeyLightsSource.LegendOf(int index) => null;

    bool IKeyLightsSource.PickByPressing => false;
    bool IKeyLightsSource.TogglePressed(ushort usage) => false;

    /// <summary>A click asks about the key clicked.</summary>
    void IKeyLightsSource.Toggle(int index)
    {
        if (IsKey(index)) Ask(index);
    }

    /// <summary>A rubber band asks about the first key in it other than the current one.</summary>
    void IKeyLightsSource.SetSelection(IEnumerable<int> indexes)
    {
        if (indexes == null) return;
        // The current key is skipped so a band that still covers it moves on to another key.
        foreach (int i in indexes)
            if (i != _current && IsKey(i)) { Ask(i); return; }
    }

    /// <summary>
    /// -1 means no key is being asked about, and everything that reads _current checks for it.
    /// </summary>
    private int _current = -1;

    /// <summary>How many keys have been named, with how many there are.</summary>
    public string Progress
    {
        get
        {
            List<int> keys = KeyIndexes().ToList();
            int named = keys.Count(i => _map.Lights[i].Usage != 0);
            return string.Format(CultureInfo.CurrentCulture, Strings.Instance.MapKeyLights_Progress_Format, named, keys.Count);
        }
    }

    public string Status
    {
        get
        {
            Strings s = Strings.Instance;
            if (!CanLearn) return s.MapKeyLights_NoLights;
            if (_current < 0) return s.MapKeyLights_Ready;
            LightInfo light = _map.Lights[_current];
            return string.Format(CultureInfo.CurrentCulture,
                light.Usage != 0 ? s.MapKeyLights_AskNamed_Format : s.MapKeyLights_Ask_Format,
                light.Address, light.Usage != 0 ? KeyLightsView.KeyLegend(light.Usage, KbmHidKeyMap.UiLayout()) : null);
        }
    }

    /// <summary>Starts at the first key not yet named, or the first key when all are.</summary>
    public void Start()
    {
        if (!CanLearn) return;
        List<int> keys = KeyIndexes().ToList();
        // keys[0] exists because CanLearn requires at least one key.
        Ask(keys.FirstOrDefault(i => _map.Lights[i].Usage == 0, keys[0]));
    }

    /// <summary>Stops asking and turns the probe off.</summary>
    public void Stop()
    {
        _current = -1;
        PeripheralOutputs.SetProbe(_path, null);
        Raise();
    }

    /// <summary>Asks about the next unnamed key, or — with none other left unnamed — the next one outright.</summary>
    public void Skip()
    {
        if (_current < 0) { Start(); return; }
        // The search looks for unnamed keys only when some key other than the current one is still
        // unnamed. Otherwise it moves to the plain next key, so Skip never stays put.
        Ask(NextAfter(_current, KeyIndexes().Any(i => _map.Lights[i].Usage == 0 && i != _current)));
    }

    /// <summary>Goes back a key (wrapping).</summary>
    public void Back()
    {
        List<int> keys = KeyIndexes().ToList();
        if (keys.Count == 0 || _current < 0) return;
        int at = keys.IndexOf(_current);
        // This wraps backwards. With 3 keys at position 0, it gives (0-1+3)%3 = 2.
        Ask(keys[(at - 1 + keys.Count) % keys.Count]);
    }

    /// <summary>
    /// Records the current key as emitting the usage given, then asks about the next unnamed key,
    /// or stops when every key is named.
    /// </summary>
    internal void Name(ushort usage)
    {
        // Usage 0 means unnamed, so it cannot be recorded as a name.
        if (_current < 0 || usage == 0 || string.IsNullOrEmpty(_map.Product)) return;
        LightInfo light = _map.Lights[_current];

        // The learning is saved under the LED's address for this keyboard's product.
        LearnedKeyMaps.Set(_map.Product, light.Address, usage, true);
        // The map is refreshed so the unnamed-key check below sees the usage just saved.
        _map = LearnedKeyMaps.Apply(_map);

        int named = _current;
        if (KeyIndexes().Any(i => _map.Lights[i].Usage == 0)) Ask(NextAfter(named, unnamedOnly: true));
        else Stop();
    }

    /// <summary>Takes the current key's naming back.</summary>
    public void Forget()
    {
        if (_current < 0 || string.IsNullOrEmpty(_map.Product)) return;
        LearnedKeyMaps.Set(_map.Product, _map.Lights[_current].Address, 0, false);
    }

    /// <summary>Deletes every learning saved for this keyboard.</summary>
    public void ForgetAll()
    {
        if (!string.IsNullOrEmpty(_map.Product)) LearnedKeyMaps.Replace(_map.Product, null);
    }

    internal ushort Choose(IReadOnlyList<ushort> usages)
    {
        if (usages == null || usages.Count == 0) return 0;
        if (usages.Count == 1) return usages[0];

        // A usage no key is named to yet is preferred when there is exactly one; otherwise the US layout
        // takes the first candidate and every other layout the last.
        HashSet<ushort> named = new(_map.Usages);
        List<ushort> unnamed = usages.Where(u => !named.Contains(u)).ToList();

        // With candidates [a,b] where a is already named, b is returned.
        if (unnamed.Count == 1) return unnamed[0];

        // The low word of the layout is its language id, and 0x0409 is US English.
        bool stock = (ushort)(KbmHidKeyMap.UiLayout() & 0xFFFF) == 0x0409;
        return stock ? usages[0] : usages[^1];
    }

    /// <summary>The next key after the given one — wrapping; with unnamed-only, the next one that still needs it.</summary>
    private int NextAfter(int index, bool unnamedOnly)
    {
        List<int> keys = KeyIndexes().ToList();
        if (keys.Count == 0) return -1;
        // A key not in the list counts as position 0. The loop runs a full lap, so the given key
        // itself is the last candidate. For keys [2,5,7] after 5, it tries 7, then 2, then 5.
        int at = Math.Max(0, keys.IndexOf(index));
        for (int step = 1; step <= keys.Count; step++)
        {
            int candidate = keys[(at + step) % keys.Count];
            if (unnamedOnly && _map.Lights[candidate].Usage != 0) continue;
            return candidate;
        }
        // This is reached only with unnamedOnly when every key is named, and then it falls back to
        // the plain next key.
        return keys[(at + 1) % keys.Count];
    }

    /// <summary>White, as KeyFrame colours are laid out (0x00RRGGBB).</summary>
    private const int WhiteColor = 0x00FFFFFF;

    /// <summary>Asks about a key: lights it alone, in white.</summary>
    private void Ask(int index)
    {
        if (!IsKey(index)) return;
        _current = index;
        LightInfo light = _map.Lights[index];
        // Everything else dark, so the one that comes on is the one being asked about.
        PeripheralOutputs.SetProbe(_path, new KeyFrame(null, null, new Dictionary<int, int> { [light.Address] = WhiteColor }, 0));
        Raise();
    }

    private bool IsKey(int index)
        => index >= 0 && index < _map.Lights.Count && _map.Lights[index].Kind == LightKind.Key;

    private IEnumerable<int> KeyIndexes()
        => System.Linq.Enumerable.Range(0, _map.Lights.Count).Where(IsKey);

    /// <summary>Adopts a map changed elsewhere, keeping the key being asked about when its address is still a key.</summary>
    private void OnMapsChanged()
    {
        // The map-change event can come from another thread, so it is re-run on the thread that
        // built this view model. The disposed check comes after that hop because Dispose may run
        // before the queued call does.
        if (!_dispatcher.CheckAccess()) { _dispatcher.BeginInvoke(OnMapsChanged); return; }
        if (_disposed) return;

        LightMap map = PeripheralLightMaps.For(_path);
        // A null map keeps the current one, and the same instance means nothing changed.
        if (map == null || ReferenceEquals(map, _map)) return;

        // The address is taken before the map is swapped because an LED's index can differ in the
        // new map, while its address identifies the same LED.
        int address = _current >= 0 && _current < _map.Lights.Count ? _map.Lights[_current].Address : -1;
        _map = map;
        if (address >= 0)
        {
            // A missing address gives -1, which IsKey rejects, so asking stops and the probe goes
            // dark.
            int found = Enumerable.Range(0, map.Lights.Count).FirstOrDefault(i => map.Lights[i].Address == address, -1);
            _current = IsKey(found) ? found : -1;
            if (_current < 0) PeripheralOutputs.SetProbe(_path, null);
        }
        Raise();
    }

    private void Raise()
    {
        OnPropertyChanged(nameof(IsListening));
        OnPropertyChanged(nameof(CanLearn));
        OnPropertyChanged(nameof(Progress));
        OnPropertyChanged(nameof(Status));
        LightsChanged?.Invoke();
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        PeripheralLightMaps.Changed -= OnMapsChanged;
        // This turns the probe off so the lit LED does not stay on after the screen closes.
        PeripheralOutputs.SetProbe(_path, null);
    }
}
