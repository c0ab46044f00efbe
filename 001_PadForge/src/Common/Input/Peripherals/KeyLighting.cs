using System.Globalization;

namespace PadForge.Common.Input.Peripherals;

/// <summary>A per-device keyboard lighting layer. It is identified by its mask: the trigger binding that engages it, or <c>"Base"</c>
/// for the always-on top layer.</summary>
/// <remarks>A mask is engaged while its trigger is held. The engaged layer is rendered over the base colouring.</remarks>
internal sealed class KeyLightingLayer
{
    /// <summary>The engagement trigger's binding text, or <c>"Base"</c>: the top layer, always on.</summary>
    public string Mask { get; init; } = "Base";

    /// <summary>The mask's own background. An unset value means <see cref="KeyLightingLayer.DefaultRule(string)"/>.</summary>
    private readonly KeyBackgroundRule? _background;

    /// <summary>The mask's background rule. An unset rule reads as <see cref="DefaultRule(string)"/>, and
    /// <see cref="KeyBackgroundRule.BaseLayer"/> reads as <see cref="KeyBackgroundRule.Same"/> on the base layer.</summary>
    public KeyBackgroundRule Background
    {
        get
        {
            var rule = _background ?? DefaultRule(Mask);
            // The base has nothing beneath it, so a BaseLayer rule there reads as Same. IsEmpty
            // and Format then treat it as the base's default and neither report nor write it.
            return rule == KeyBackgroundRule.BaseLayer && IsBase ? KeyBackgroundRule.Same : rule;
        }

        init => _background = value;
    }

    public bool IsBase => Mask == "Base";

    /// <summary>The colour of a <see cref="KeyBackgroundRule.Color"/> background, packed RGB 0xRRGGBB. It is ignored for Same, Off and
    /// BaseLayer.</summary>
    public int BackgroundRgb { get; init; }

    /// <summary>The background a mask uses when none was set: Same for the base, BaseLayer for any other mask.</summary>
    public static KeyBackgroundRule DefaultRule(string mask) => mask == "Base"
        ? KeyBackgroundRule.Same
        : KeyBackgroundRule.BaseLayer;

    /// <summary>Keys addressed by HID usage: usage -> rgb 0xRRGGBB.</summary>
    public IReadOnlyDictionary<ushort, int> Keys { get; init; } = new Dictionary<ushort, int>();

    /// <summary>Keys addressed by the keyboard's own group names: name -> rgb.</summary>
    public IReadOnlyDictionary<string, int> Groups { get; init; } = new Dictionary<string, int>(StringComparer.Ordinal);

    /// <summary>Lights addressed by numeric id: id -> rgb.</summary>
    public IReadOnlyDictionary<int, int> Lights { get; init; } = new Dictionary<int, int>();

    /// <summary>True when this mask would paint nothing.</summary>
    public bool IsEmpty => Background == DefaultRule(Mask) && Keys.Count == 0 && Groups.Count == 0 && Lights.Count == 0;

    /// <summary>The layer's paint as a frame. <see cref="KeyBackgroundRule.Off"/> and <see cref="KeyBackgroundRule.Color"/> set the
    /// background colour, and <see cref="KeyBackgroundRule.BaseLayer"/> carries <paramref name="baseFrame"/>. Any other rule leaves the
    /// background unset. The method returns a new frame.</summary>
    public KeyFrame ToFrame(KeyFrame? baseFrame = null) => new(Keys, Groups, Lights, Background switch
    {
        KeyBackgroundRule.Off => 0,
        KeyBackgroundRule.Color => BackgroundRgb & 0xFFFFFF,
        _ => null
    }, Background == KeyBackgroundRule.BaseLayer ? baseFrame : null);
}

/// <summary>The device's whole key lighting setting: its layers by mask, each mask at most once. It holds the base
/// (<see cref="BaseMask"/>, always on) and one layer per engagement trigger.</summary>
internal sealed class KeyLightingSettings
{
    /// <summary>The base layer's mask: the top layer, always on.</summary>
    public const string BaseMask = "Base";

    /// <summary>All defined layers by mask, at most one layer per mask. Layers that paint nothing are not stored.</summary>
    public IReadOnlyDictionary<string, KeyLightingLayer> Layers { get; }

    /// <summary>True when no layer paints anything.</summary>
    public bool IsEmpty => Layers.Values.All(l => l.IsEmpty);

    public KeyLightingSettings(IReadOnlyDictionary<string, KeyLightingLayer> layers)
    {
        // Normalise at the door: invalid masks are dropped, a layer whose Mask disagrees with its key is renamed,
        // and a layer that paints nothing is not stored.
        var normalised = new Dictionary<string, KeyLightingLayer>(StringComparer.Ordinal);
        if (layers is not null)
        {
            foreach (var (mask, layer) in layers)
            {
                if (!ValidMask(mask) || layer is null)
                    continue;
                // Rename copies the resolved Background. A layer whose rule was unset keeps its
                // old mask's default under the new key: an unset Base layer stored under another
                // mask carries Same, not BaseLayer, so it no longer counts as empty.
                var normalisedLayer = layer.Mask == mask ? layer : Rename(layer, mask);
                if (!normalisedLayer.IsEmpty)
                    normalised[mask] = normalisedLayer;
            }
        }
        // Masks are compared ordinally, so they are case-sensitive.
        Layers = normalised;
    }

    /// <summary>A copy of <paramref name="layer"/> under the mask <paramref name="mask"/>.</summary>
    private static KeyLightingLayer Rename(KeyLightingLayer layer, string mask) => new()
    {
        Mask = mask,
        Background = layer.Background,
        BackgroundRgb = layer.BackgroundRgb,
        Keys = layer.Keys,
        Groups = layer.Groups,
        Lights = layer.Lights
    };

    /// <summary>
    /// These four characters are the separators of the text format: '|' between layers, '&gt;'
    /// after the mask, ',' between entries and '=' inside an entry. A mask holding one of them
    /// could not be read back by Parse.
    /// </summary>
    public static bool ValidMask(string? mask)
        => !string.IsNullOrWhiteSpace(mask) && mask.IndexOfAny(['|', '>', ',', '=']) < 0;

    /// <summary>The layer for <paramref name="mask"/>, or null when none is configured.</summary>
    public KeyLightingLayer? LayerOf(string? mask) =>
        mask is not null && Layers.TryGetValue(mask, out var layer) ? layer : null;

    /// <summary>The layer for <paramref name="mask"/>, or a fresh empty layer carrying it when the mask has none.</summary>
    public KeyLightingLayer LayerOrDefault(string mask) => LayerOf(mask) ?? new() { Mask = mask };

    /// <summary>The frame a device renders while <paramref name="engagedMask"/> is held: the engaged layer over the base frame. With
    /// nothing engaged it is the base frame alone.</summary>
    public KeyFrame FrameFor(string? engagedMask)
    {
        // The base carries nothing beneath it.
        var baseFrame = LayerOf(BaseMask)?.ToFrame(null) ?? KeyFrame.Empty;
        if (engagedMask is null || engagedMask == BaseMask)
            return baseFrame;
        // A held trigger with no layer configured shows the base frame unchanged.
        return LayerOf(engagedMask) is { } engaged
            ? engaged.ToFrame(baseFrame)
            : baseFrame;
    }

    /// <summary>A copy with <paramref name="layer"/> stored under its Mask, replacing any layer with the same mask. A layer that paints
    /// nothing removes that mask instead.</summary>
    public KeyLightingSettings With(KeyLightingLayer layer)
    {
        // An invalid or null layer leaves this instance unchanged and returns it.
        if (layer is null || !ValidMask(layer.Mask)) return this;
        var next = new Dictionary<string, KeyLightingLayer>(Layers, StringComparer.Ordinal);
        if (layer.IsEmpty)
            next.Remove(layer.Mask);
        else
            next[layer.Mask] = layer;
        // The constructor normalises again, so the result never stores an empty layer.
        return new(next);
    }

    /// <summary>A copy with every layer's light addressing removed. Keys and groups are kept unchanged.</summary>
    public KeyLightingSettings WithoutLights()
    {
        var next = new Dictionary<string, KeyLightingLayer>(StringComparer.Ordinal);
        foreach (var (mask, layer) in Layers)
            next[mask] = new()
            {
                Mask = layer.Mask, Background = layer.Background, BackgroundRgb = layer.BackgroundRgb,
                Keys = layer.Keys, Groups = layer.Groups
            };
        // A layer that only addressed lights becomes empty and is dropped by the constructor.
        return new(next);
    }

    /// <summary>Reads the binding text written by <see cref="Format"/>.</summary>
    public static KeyLightingSettings Parse(string? text)
    {
        // Null or blank text yields the shared Empty instance.
        if (string.IsNullOrWhiteSpace(text))
            return Empty;
        var layers = new Dictionary<string, KeyLightingLayer>(StringComparer.Ordinal);
        foreach (var group in text.Split('|'))
        {
            var cut = group.IndexOf('>');
            if (cut <= 0) continue;
            var mask = group[..cut].Trim();
            // When a mask appears twice, the first group wins and later ones are skipped.
            if (!ValidMask(mask) || layers.ContainsKey(mask)) continue;
            var background = KeyLightingLayer.DefaultRule(mask);
            var backgroundRgb = 0;
            var keys = new Dictionary<ushort, int>();
            var groups = new Dictionary<string, int>(StringComparer.Ordinal);
            var lights = new Dictionary<int, int>();
            foreach (var item in group[(cut + 1)..].Split(','))
            {
                var entry = item.Trim();
                if (entry.Length == 0) continue;
                var equals = entry.IndexOf('=');
                // This also rejects an empty address, so address[0] below always exists.
                if (equals <= 0) continue;
                var address = entry[..equals];
                var value = entry[(equals + 1)..];
                if (address == "bg")
                {
                    if (value == "same")
                        background = KeyBackgroundRule.Same;
                    else if (value == "off")
                        background = KeyBackgroundRule.Off;
                    else if (value == "base")
                        background = KeyBackgroundRule.BaseLayer;
                    else if (TryColor(value, out var bgRgb)) { background = KeyBackgroundRule.Color; backgroundRgb = bgRgb; }
                    // An unrecognised bg value leaves the mask's default in place. The continue
                    // keeps "bg" from being read as an address.
                    continue;
                }
                if (!TryColor(value, out var rgb))
                    continue;
                // Entries with an unknown prefix, or with an address that fails its check, are
                // skipped silently.
                switch (address[0])
                {
                    // Usage is hex without a prefix, and zero is rejected. For example,
                    // "k04=FF0000" sets usage 4 to red.
                    case 'k' when ushort.TryParse(address.AsSpan(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var usage) && usage != 0:
                        keys[usage] = rgb;
                        break;
                    case 'g' when LightGroups.IsValid(address[1..]):
                        groups[address[1..]] = rgb;
                        break;
                    // NumberStyles.None admits decimal digits only, so signs, spaces and values
                    // beyond int fail.
                    case 'l' when int.TryParse(address.AsSpan(1), NumberStyles.None, CultureInfo.InvariantCulture, out var lightId) && lightId >= 0:
                        lights[lightId] = rgb;
                        break;
                }
            }
            // An empty layer may be built here. The constructor drops it.
            layers[mask] = new() { Mask = mask, Background = background, BackgroundRgb = backgroundRgb, Keys = keys, Groups = groups, Lights = lights };
        }
        // The shared Empty instance is returned when no group parsed.
        return layers.Count == 0 ? Empty : new(layers);
    }

    private static bool TryColor(string value, out int rgb)
    {
        rgb = 0;
        // Exactly six hex digits are required, in either case, so the value is always between 0
        // and 0xFFFFFF. For example, "ff8000" gives 0xFF8000.
        return value.Length == 6 && int.TryParse(value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out rgb);
    }

    public string Format()
    {
        var text = new System.Text.StringBuilder();
        // The base comes first, then the other masks in ordinal order, so equal settings always
        // format to the same text.
        foreach (var mask in Layers.Keys.OrderBy(m => m == BaseMask ? 0 : 1).ThenBy(m => m, StringComparer.Ordinal))
        {
            var layer = Layers[mask];
            if (text.Length > 0) text.Append('|');
            text.Append(mask).Append('>');
            var entries = new List<string>();
            if (layer.Background != KeyLightingLayer.DefaultRule(mask))
            {
                // An absent background is the mask's default; any other background is stated.
                entries.Add(layer.Background switch
                {
                    KeyBackgroundRule.Off => "bg=off",
                    KeyBackgroundRule.Color => "bg=" + Hex(layer.BackgroundRgb),
                    KeyBackgroundRule.BaseLayer => "bg=base",
                    _ => "bg=same"
                });
            }
            foreach (var (usage, rgb) in layer.Keys.OrderBy(p => p.Key))
                entries.Add("k" + usage.ToString("X2", CultureInfo.InvariantCulture) + "=" + Hex(rgb));
            foreach (var (name, rgb) in layer.Groups.OrderBy(p => p.Key, StringComparer.Ordinal))
                entries.Add("g" + name + "=" + Hex(rgb));
            foreach (var (id, rgb) in layer.Lights.OrderBy(p => p.Key))
                entries.Add("l" + id.ToString(CultureInfo.InvariantCulture) + "=" + Hex(rgb));
            text.Append(string.Join(",", entries));
        }
        return text.ToString();
    }

    /// <summary>
    /// Only the low 24 bits are written, keeping every colour at six digits.
    /// </summary>
    private static string Hex(int rgb) => (rgb & 0xFFFFFF).ToString("X6", CultureInfo.InvariantCulture);

    public static readonly KeyLightingSettings Empty = new(new Dictionary<string, KeyLightingLayer>(StringComparer.Ordinal));
}
