/*
 * Layer picker and whole-layer background controls for the per-key lighting editor. Layers mirrors
 * the device's Shift tabs, with the Base row first, and SelectedLayerMask chooses which one is
 * edited. Layer reads that layer's settings from the config's parsed key lighting, or from empty
 * settings when no config is attached. The background setters build a changed copy with Copy and
 * pass it to Write, which saves it into the config and then calls RaiseLayer to refresh every
 * dependent property.
 */
using System.Collections.ObjectModel;
using PadForge.Common;
using PadForge.Common.Input.Peripherals;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

public sealed partial class KeyColorsCardViewModel
{
    public ObservableCollection<KeyColorLayerItem> Layers { get; } = new ObservableCollection<KeyColorLayerItem>();

    private string _selectedLayerMask = "Base";

    /// <summary>
    /// SyncLayers always keeps the Base row, so a count above one means at least one Shift layer
    /// exists.
    /// </summary>
    public bool HasLayers => Layers.Count > 1;

    public string SelectedLayerMask
    {
        get => _selectedLayerMask;
        set
        {
            // Null or empty text means Base. A mask missing from Layers is ignored, and so is a
            // repeat of the current mask, since SetProperty then returns false.
            value = string.IsNullOrEmpty(value) ? "Base" : value;
            if (!Layers.Any(l => l.LayerMask == value) || !SetProperty(ref _selectedLayerMask, value))
                return;

            foreach (KeyColorLayerItem layer in Layers)
                layer.IsSelected = layer.LayerMask == value;

            RaiseLayer();
        }
    }

    public bool IsBaseLayer => _selectedLayerMask == "Base";

    /// <summary>Name of the Base row, as the layer list shows it.</summary>
    internal string BaseLayerName => Layers.FirstOrDefault(l => l.IsBase)?.LayerName
                                     ?? PadForge.Resources.Strings.Strings.Instance.Pad_Shift_BaseTabLabel;

    private KeyLightingSettings Settings => _config?.KeyLightingParsed ?? KeyLightingSettings.Empty;

    internal KeyLightingLayer Layer => Settings.LayerOrDefault(_selectedLayerMask);

    /// <summary>Whole-layer background choices, rebuilt only when their labels change.</summary>
    public IReadOnlyList<KeyBackgroundChoice> BackgroundChoices
    {
        get
        {
            var strings = PadForge.Resources.Strings.Strings.Instance;
            var choices = new List<KeyBackgroundChoice>(4);
            // Following Base only makes sense on a Shift layer, so Base gets three choices and a
            // Shift layer gets four, with the Base choice listed first.
            if (!IsBaseLayer)
                choices.Add(new KeyBackgroundChoice
                {
                    Rule = KeyBackgroundRule.BaseLayer,
                    Label = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                        strings.Pad_Lighting_KeyColors_Others_BaseLayer_Format, BaseLayerName),
                });
            choices.Add(new KeyBackgroundChoice
            {
                Rule = KeyBackgroundRule.Same,
                Label = strings.Pad_Lighting_KeyColors_Others_Mode,
            });
            choices.Add(new KeyBackgroundChoice
            {
                Rule = KeyBackgroundRule.Off,
                Label = strings.Pad_Lighting_KeyColors_Others_Off,
            });
            choices.Add(new KeyBackgroundChoice
            {
                Rule = KeyBackgroundRule.Color,
                Label = strings.Pad_Lighting_KeyColors_Others_Color,
            });

            KeyBackgroundChoice[]? current = _backgroundChoices;
            // When every rule and label matches the cached array, that same instance is returned,
            // so repeated reads give back the same object.
            if (current is { Length: var n } && n == choices.Count
                && current.Zip(choices).All(pair =>
                    pair.First.Rule == pair.Second.Rule && pair.First.Label == pair.Second.Label))
                return current;

            return _backgroundChoices = choices.ToArray();
        }
    }

    /// <summary>How everything the selection doesn't name is lit.</summary>
    public KeyBackgroundRule? BackgroundRule
    {
        get => Layer.Background;
        set
        {
            // This ignores null, values outside the enum, the Base choice while Base itself is
            // edited, and a rule equal to the current one.
            if (value is not { } rule || !Enum.IsDefined(rule)
                || rule == KeyBackgroundRule.BaseLayer && IsBaseLayer || rule == Layer.Background)
                return;

            Write(Copy(Layer, background: rule));
        }
    }

    public bool BackgroundIsColor => Layer.Background == KeyBackgroundRule.Color;

    public byte BackgroundRed
    {
        // Red sits in bits 16–23. For example, 0x12AB34 reads as red 0x12, green 0xAB and blue
        // 0x34.
        get => (byte)(Layer.BackgroundRgb >> 16);
        set => SetBackground(WithChannel(Layer.BackgroundRgb, 0, value));
    }

    public byte BackgroundGreen
    {
        get => (byte)(Layer.BackgroundRgb >> 8);
        set => SetBackground(WithChannel(Layer.BackgroundRgb, 1, value));
    }

    public byte BackgroundBlue
    {
        get => (byte)Layer.BackgroundRgb;
        set => SetBackground(WithChannel(Layer.BackgroundRgb, 2, value));
    }

    public string BackgroundHex
    {
        get => Hex(Layer.BackgroundRgb);
        set
        {
            if (TryHex(value, out int rgb))
                SetBackground(rgb);
            else
                OnPropertyChanged(nameof(BackgroundHex));
        }
    }

    private void SetBackground(int rgb)
    {
        // Only the low 24 bits are kept. Any change, even to the same colour while the rule is
        // Off, switches the rule to Color.
        rgb &= 0xFFFFFF;
        if (rgb == Layer.BackgroundRgb && BackgroundIsColor)
            return;

        Write(Copy(Layer, background: KeyBackgroundRule.Color, backgroundRgb: rgb));
    }

    internal IReadOnlyCollection<int> Selection => _selection;

    /// <summary>Fires whenever the pad's drawing changes in any way.</summary>
    public event Action? LightsChanged;
}
