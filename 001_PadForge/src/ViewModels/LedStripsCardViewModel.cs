using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PadForge.Common.Input.Peripherals;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

/// <summary>
/// The LED strips card's entry: one row per strip the connected device's light
/// map declares. Leds clamp to the strip's length.
/// </summary>
public sealed class LedStripsCardViewModel : ObservableObject
{
    private DeviceSlotConfig? _config;

    public ObservableCollection<LedStripRow> Rows { get; } = [];

    /// <summary>Follows the connected device's strip declaration: a strip the
    /// list no longer names is dropped, one it newly names appears. Unchanged
    /// numbers and maxima keep their row.</summary>
    internal void Attach(DeviceSlotConfig? config, LightMap? map)
    {
        var strips = map?.Strips ?? [];
        // A null map counts as no strips. The rows are kept when the config is the same and the
        // strips keep their order, numbers and maxima.
        if (ReferenceEquals(_config, config) && Rows.Count == strips.Count &&
            strips.Select((s, i) => (s, i)).All(t => Rows[t.i].Number == t.s.Number && Rows[t.i].Maximum == t.s.MaxLeds))
            return;

        // Unhooks the previous config first, so its changes no longer refresh these rows. A null
        // config leaves the card empty.
        Detach();
        _config = config;
        if (config is null) return;

        foreach (var strip in strips)
            Rows.Add(new LedStripRow(config, strip.Number, strip.MaxLeds));
        config.PropertyChanged += OnConfigChanged;
    }

    internal void Detach()
    {
        if (_config is not null) _config.PropertyChanged -= OnConfigChanged;
        _config = null;
        Rows.Clear();
    }

    private void OnConfigChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(DeviceSlotConfig.LedStripCounts)) return;
        // One setting holds every strip's count, so any change refreshes all rows.
        foreach (var row in Rows) row.Refresh();
    }
}

/// <summary>
/// One strip: a number box and its reset. Writes go through
/// <see cref="DeviceSlotConfig"/>. The box clamps at the strip's length rather
/// than rejecting.
/// </summary>
public sealed class LedStripRow : ObservableObject
{
    private readonly DeviceSlotConfig _config;

    internal LedStripRow(DeviceSlotConfig config, int number, int maximum)
    {
        _config = config;
        Number = number;
        Maximum = maximum;
        // Goes through the same setter, so 0 is written only if the count differs.
        ResetCountCommand = new RelayCommand(() => Leds = 0);
        Strings.CultureChanged += OnCultureChanged;
    }

    private void OnCultureChanged() => OnPropertyChanged(nameof(Label));

    /// <summary>The device's own number for the strip, e.g. 1 for Strip 1.</summary>
    public int Number { get; }

    /// <summary>The strip's length in leds; the number box's ceiling.</summary>
    public int Maximum { get; }

    public string Label => string.Format(CultureInfo.CurrentCulture,
        Strings.Instance.Pad_Lighting_LedStrips_Header_Format, Number);

    public double? Leds
    {
        get => StripCounts.At(_config.LedStripCountsParsed, Number);
        set
        {
            // Null becomes 0. Rounding is to even, so 2.5 gives 2. A value of 75 with a maximum of
            // 60 gives 60.
            int count = (int)Math.Clamp(Math.Round(value ?? 0), 0, Maximum);
            if (count != StripCounts.At(_config.LedStripCountsParsed, Number))
                _config.SetLedStripCount(Number, count);
            // Raised even when nothing was written, so the box shows the clamped value in place of
            // what was typed.
            OnPropertyChanged();
        }
    }

    public IRelayCommand ResetCountCommand { get; }

    internal void Refresh() => OnPropertyChanged(nameof(Leds));
}
