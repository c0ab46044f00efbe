namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Maps HID++ lighting zones and per-key types to lights: keys by their HID usage, and the named
/// media, G-key, logo and indicator lights.
/// </summary>
internal static class HidppKeyMap
{
    /// <summary>The model ID of the board whose media zones are numbered on their own.</summary>
    internal const ushort ProXTklRapid = 50011;

    /// <summary>The zone location that marks a logo light.</summary>
    internal const ushort LogoLocation = 2;

    static readonly int[] G810Extras = [4097, 16385, 16386, 16387, 16388, 16389, 693, 694, 695, 717, 738];
    static readonly int[] G512Extras = [16386, 16387];
    static readonly int[] G910Extras = [1025, 1026, 1027, 1028, 1029, 1030, 1031, 1032, 1033, 4097, 4098];
    static readonly int[] GProExtras = [4097, 16385, 16386, 16387, 16388];
    static readonly int[] G410Extras = [16385, 16386];

    /// <summary>The non-keyboard light addresses a board lights, by model ID.</summary>
    static readonly Dictionary<ushort, int[]> s_extras = new()
    {
        [0xC331] = G810Extras,
        [0xC337] = G810Extras,
        [0xC333] = G810Extras,
        [0xC338] = G810Extras,
        [0xC342] = G512Extras,
        [0xC33C] = G512Extras,
        [0xC32B] = G910Extras,
        [0xC335] = G910Extras,
        [0xC339] = GProExtras,
        [0xC330] = G410Extras,
    };

    /// <summary>Which of the layout-dependent keys a keyboard layout has.</summary>
    [Flags]
    internal enum RegionKeys
    {
        None = 0,

        /// <summary>The \ | key (usage 0x31).</summary>
        Backslash = 1,

        /// <summary>The non-US # ~ key (usage 0x32).</summary>
        Pound = 2,

        /// <summary>The non-US key left of Z (usage 0x64).</summary>
        LeftOfZ = 4,
    }

    /// <summary>
    /// The non-keyboard light addresses a board lights, by its model IDs; null on a board with no list,
    /// which keeps them all.
    /// </summary>
    internal static int[]? ExtrasOf(HidppUnit unit)
    {
        // Model IDs are tried in order and the first with a list wins. With no match the result is
        // null, and KeyLightOf then keeps every light.
        foreach (ushort modelId in unit.ModelIds)
            if (s_extras.TryGetValue(modelId, out int[]? extras)) return extras;
        return null;
    }

    /// <summary>The layout-dependent keys a layout code has.</summary>
    internal static RegionKeys KeysOf(int code) => code switch
    {
        // Layouts with both the # ~ key and the key left of Z.
        2 or 3 or 4 or 5 or 8 or 13 or 14 or 15 or 17 or 20 or 22 or 25 or 26 or 29 or 31 or 33 or 36
            or 55 or 56 or 65
            => RegionKeys.Pound | RegionKeys.LeftOfZ,

        // The # ~ key without the key left of Z.
        7 or 10 => RegionKeys.Pound,

        _ => RegionKeys.Backslash,
    };

    /// <summary>The HID usage of a zone that is a key, or 0.</summary>
    internal static ushort UsageOf(int zone) => zone switch
    {
        >= 1 and <= 98 => (ushort)(zone + 3),
        >= 104 and <= 111 => (ushort)(zone + 120),
        _ => 0,
    };

    /// <summary>A unit's light map, or null where it has no per-key lights to map.</summary>
    internal static LightMap? Of(HidppUnit unit)
    {
        // A non-keyboard gets a map only from 0x8081 with at least two zones. A keyboard gets one
        // from 0x8081 with any zones, or from 0x8080 with key types. Anything else gets null.
        if (unit == null) return null;

        // A device that isn't a keyboard: its per-key zones as plain zones, where it has more than one.
        if (!unit.IsKeyboardKind)
            return unit.PerKeyFeatureId == 0x8081 && unit.PerKeyZones.Length > 1
                ? OfDeviceZones(unit) : null;

        // A keyboard answering the per-key zone feature.
        if (unit.PerKeyFeatureId == 0x8081 && unit.PerKeyZones.Length != 0)
            return OfZones(unit);

        // A keyboard answering the per-key feature with key types.
        if (unit.PerKeyFeatureId == 0x8080 && unit.KeyTypes.Length != 0)
            return OfKeyTypes(unit);

        return null;
    }

    /// <summary>A non-keyboard device's per-key zones, numbered as zones in the order it reports them.</summary>
    static LightMap OfDeviceZones(HidppUnit unit)
    {
        var lights = new List<LightInfo>(unit.PerKeyZones.Length);
        int channel = 0;
        foreach (byte zone in unit.PerKeyZones)
        {
            // Skipped zones take no channel, so channels run 1, 2, 3 with no gaps.
            if (zone is < 1 or > 254) continue;
            lights.Add(new LightInfo(zone, LightKind.Zone) { Zone = ++channel });
        }

        return new LightMap(lights, "HID++ 0x8081") { Product = ProductOf(unit) };
    }

    static LightMap OfZones(HidppUnit unit)
    {
        // A match on any of the unit's model IDs selects the separate media numbering, not only on
        // the first.
        bool proXTklRapid = Array.IndexOf(unit.ModelIds, ProXTklRapid) >= 0;
        var layout = KeysOf(unit.KeyboardLayout);
        var lights = new List<LightInfo>(unit.PerKeyZones.Length);

        foreach (byte zone in unit.PerKeyZones)
            if (LightOf(zone, layout, proXTklRapid) is LightInfo info)
                lights.Add(info);

        return new LightMap(lights, "HID++ 0x8081") { Product = ProductOf(unit) };
    }

    /// <summary>One zone's light: what it's called, and whether it's a key at all.</summary>
    internal static LightInfo? LightOf(int zone, RegionKeys region, bool proXTklRapid)
    {
        // Zones 1-98 map to usage zone + 3 (zone 1 gives 4), and zones 104-111 to zone + 120 (zone
        // 104 gives 224). Every other zone gives 0, meaning not a key.
        ushort usage = UsageOf(zone);
        // Zones with a key usage are settled here, so zones 1-98 and 104-111 never reach the named
        // zones below. A layout-dependent key the layout lacks is dropped, not renamed.
        if (usage != 0)
            return Has(usage, region)
                ? new LightInfo(zone, LightKind.Key, usage, LightKeySource.Vendor) : null;

        // Zones below 1, from 99 to 103 and above 253 aren't lights.
        if (zone is < 1 or (>= 99 and <= 103) or > 253) return null;

        // This board's media zones are numbered on their own; its other zones aren't lights.
        if (proXTklRapid) return zone switch
        {
            150 => Named(zone, LightLabel.Brightness),
            152 => Named(zone, LightLabel.PlayPause),
            153 => Named(zone, LightLabel.Mute),
            154 => Named(zone, LightLabel.Next),
            155 => Named(zone, LightLabel.Previous),
            _ => null,
        };

        // On other boards the named media zones sit at 153 and 155-158. Zones 180-188 are G keys
        // numbered from 1 (180 - 179 = 1). Any zone not listed is still kept, as a key with no
        // usage.
        return zone switch
        {
            153 => Named(zone, LightLabel.Brightness),
            155 => Named(zone, LightLabel.PlayPause),
            156 => Named(zone, LightLabel.Mute),
            157 => Named(zone, LightLabel.Next),
            158 => Named(zone, LightLabel.Previous),

            >= 180 and <= 188 => Named(zone, LightLabel.GKey) with { LabelNumber = zone - 179 },

            210 => new LightInfo(zone, LightKind.Logo),

            _ => new LightInfo(zone, LightKind.Key),
        };
    }

    /// <summary>
    /// Named lights carry usage 0, so the label alone tells them apart.
    /// </summary>
    static LightInfo Named(int zone, LightLabel label)
        => new(zone, LightKind.Other, 0, LightKeySource.Vendor) { Label = label };

    /// <summary>Whether a keyboard's layout has a key, for the keys not every layout has.</summary>
    static bool Has(ushort usage, RegionKeys region) => usage switch
    {
        0x31 => region.HasFlag(RegionKeys.Backslash),
        0x32 => region.HasFlag(RegionKeys.Pound),
        0x64 => region.HasFlag(RegionKeys.LeftOfZ),
        _ => true,
    };

    /// <summary>
    /// A unit's lighting zones in index order, numbered as zones, with a zone at the logo location
    /// as the logo; null on a unit with fewer than two zones.
    /// </summary>
    internal static LightMap? Zones(HidppUnit unit)
    {
        if (unit == null || unit.Zones.Length < 2) return null;

        var lights = new List<LightInfo>(unit.Zones.Length);
        int channel = 0;
        for (int i = 0; i < unit.Zones.Length; i++)
        {
            byte zone = unit.Zones[i].Zone;
            ushort location = i < unit.ZoneLocations.Length ? unit.ZoneLocations[i] : (ushort)0;
            // Logo zones take no channel number: locations [1, 2, 1] give channel 1, logo, channel
            // 2. A zone past the end of ZoneLocations reads location 0, so it is never the logo.
            lights.Add(location == LogoLocation ? new LightInfo(zone, LightKind.Logo)
                : new LightInfo(zone, LightKind.Zone) { Zone = ++channel });
        }

        return new LightMap(lights, "HID++ zones");
    }

    /// <summary>A key type's ID and its index in it, packed into one address for the map and the wire.</summary>
    internal static int AddressOf(ushort type, byte id) => (type << 8) | id;

    /// <summary>A light's address back into a key type's ID and its index in it.</summary>
    internal static (ushort Type, byte Id) KeyAt(int address) => ((ushort)(address >> 8), (byte)address);

    static LightMap OfKeyTypes(HidppUnit unit)
    {
        int[]? extras = ExtrasOf(unit);
        var lights = new List<LightInfo>();
        foreach (var type in unit.KeyTypes)
            foreach (byte id in type.Keys)
                if (KeyLightOf(type.Type, id, unit.KeyboardLayout, extras) is { } light)
                    lights.Add(light);
        return new LightMap(lights, "HID++ 0x8080") { Product = ProductOf(unit) };
    }

    /// <summary>
    /// One light by type and ID. Keyboard keys the layout doesn't have are left out, and where
    /// <paramref name="extras"/> is given, so is every other light it doesn't list.
    /// </summary>
    internal static LightInfo? KeyLightOf(ushort type, byte id, int layoutCode, int[]? extras)
    {
        // Packs the type and ID as type << 8 | id. Type 1 with ID 0x04 gives 0x104 = 260, and
        // KeyAt turns 260 back into (1, 0x04). Keyboard keys are filtered by layout and language
        // key only.
        int address = AddressOf(type, id);

        // Keyboard keys.
        if (type == 1)
            return Has(id, KeysOf(layoutCode)) && HasLanguageKey(id, layoutCode)
                ? new LightInfo(address, LightKind.Key, id, LightKeySource.Device) : null;

        // Extras filter every type but keyboard keys, which returned above. Entries are compared
        // as packed addresses from AddressOf, so a list holds type << 8 | id values.
        if (extras != null && Array.IndexOf(extras, address) < 0) return null;

        switch (type)
        {
            // Media keys.
            case 2:
                // Media IDs not listed stay as lights, but with no label and no key source.
                return id switch
                {
                    0xB5 => Named(address, LightLabel.Next),
                    0xB6 => Named(address, LightLabel.Previous),
                    0xB7 => Named(address, LightLabel.Stop),
                    0xCD => Named(address, LightLabel.PlayPause),
                    0xE2 => Named(address, LightLabel.Mute),
                    _ => new LightInfo(address, LightKind.Other, 0, LightKeySource.None),
                };

            // G keys.
            case 4:
                // A type-4 key's number is its ID as it stands, unlike zone G keys counted from
                // 180.
                return Named(address, LightLabel.GKey) with { LabelNumber = id };

            // Logo.
            case 16:
                return new LightInfo(address, LightKind.Logo);

            // Indicators.
            case 64:
                var status = new LightInfo(address, LightKind.Status, 0, LightKeySource.Vendor);
                // Indicator IDs 1-5 get a label. Any other ID stays a status light with no key
                // source.
                return id switch
                {
                    1 => status with { Label = LightLabel.Brightness },
                    2 => status with { Label = LightLabel.GameMode },
                    3 => status with { Label = LightLabel.CapsLock },
                    4 => status with { Label = LightLabel.ScrollLock },
                    5 => status with { Label = LightLabel.NumLock },
                    _ => status with { KeySource = LightKeySource.None },
                };

            default:
                // Unknown key types are kept as unlabelled lights unless an extras list leaves
                // them out.
                return new LightInfo(address, LightKind.Other, 0, LightKeySource.None);
        }
    }

    /// <summary>
    /// Whether a layout has one of the language keys: usages 135-139 on layout 10 only, 144 and 145
    /// on layout 9 only.
    /// </summary>
    static bool HasLanguageKey(ushort usage, int code) => usage switch
    {
        >= 135 and <= 139 => code == 10,
        144 or 145 => code == 9,
        _ => true,
    };

    /// <summary>A unit's product key: its first model ID, or else its name, and its keyboard layout.</summary>
    internal static string? ProductOf(HidppUnit unit)
    {
        // Model 0xC33C with layout 5 gives "hidpp:C33C:05". With no model ID the name is used
        // trimmed, and a blank name gives null.
        string id = unit.ModelIds.Length > 0
            ? unit.ModelIds[0].ToString("X4", System.Globalization.CultureInfo.InvariantCulture)
            : unit.Name;
        return string.IsNullOrWhiteSpace(id) ? null
            : "hidpp:" + id.Trim() + ":" + unit.KeyboardLayout.ToString("X2", System.Globalization.CultureInfo.InvariantCulture);
    }
}
