// The HID side of the OpenRGB RazerController tables as data: which products are detected, what zones each one has, and which
// source line each row comes from.
namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>
/// A single named part of a device's lights. Rows and Columns give the part's grid. Lights reads
/// only Name and Count from it, so Type has no effect on the light list built here.
/// </summary>
internal sealed record RazerHidZone(string Name, RazerHidZoneType Type, int Rows, int Columns)
{
    /// <summary>
    /// The zone's light count. "Fan 1" is 1 by 18, so it gives 18 lights, and Lights adds that many
    /// entries for the zone.
    /// </summary>
    public int Count => Rows * Columns;
}

/// <summary>
/// One product row, keyed by ProductId. Rows and Columns describe the whole matrix, and in every
/// row here they agree with the zone sizes: Hanbo has 16+18+18+18=70 against 1 by 70, and Kitty V3
/// Pro has 9+1 against 1 by 10. Lights is built from Zones alone, so a row whose matrix and zones
/// disagreed would be mapped by its zones.
/// </summary>
internal sealed record RazerHidDevice(
    ushort ProductId, string Name, byte TransactionId, byte LedId, int Rows, int Columns,
    RazerHidZone[] Zones, string Source);

/// <summary>
/// Two arrays are held as data: detector registrations and per-product device rows. Device looks
/// products up through a lazily built index, Match and Of filter registrations by detector name,
/// and MapOf turns a product's zones into a LightMap.
/// </summary>
internal static class RazerHidTable
{
    internal const string FamilyName = "RazerController";
    /// <summary>
    /// This is the same vendor value that every row in Registrations carries.
    /// </summary>
    internal const ushort VendorId = 0x1532;
    internal const string OpenRgbCommit = "b9d903b544a40486709c4ca097d0b234b617db9c";

    /// <summary>
    /// Builds the product-id index over Devices. It runs at most once, through s_devices.
    /// </summary>
    private static System.Collections.Generic.Dictionary<ushort, RazerHidDevice> Index()
    {
        var d = new System.Collections.Generic.Dictionary<ushort, RazerHidDevice>();
        // The indexer is used rather than Add, so a duplicated ProductId would not throw: the
        // later row would replace the earlier one.
        foreach (RazerHidDevice device in Devices) d[device.ProductId] = device;
        return d;
    }
    /// <summary>
    /// Returns null for ids without a Devices row. 0x0501 and 0x0506 are registered but have no
    /// row, so Device(0x0501) is null. MapOf then falls back to one light.
    /// </summary>
    internal static RazerHidDevice Device(ushort productId)
        => s_devices.Value.TryGetValue(productId, out RazerHidDevice d) ? d : null;

    // Only the first registration that matches the collection counts; it is returned only if it belongs to the given detector.
    internal static OpenRgbRegistration Match(HidCollectionInfo collection, string detector)
    {
        // A null collection or a null Path gives null before any registration is examined.
        if (collection?.Path == null) return null;
        // The body returns on its first pass, so the enumeration is advanced at most once. If
        // nothing matches, the loop ends and the method returns null.
        foreach (OpenRgbRegistration r in OpenRgbRegistrations.Match(collection, -1, Registrations))
            return r.Detector == detector ? r : null;
        return null;
    }

    /// <summary>
    /// A lazy iterator that re-filters Registrations on each enumeration and keeps the file's
    /// order. An unknown detector name yields an empty sequence.
    /// </summary>
    internal static System.Collections.Generic.IEnumerable<OpenRgbRegistration> Of(string detector)
    {
        foreach (OpenRgbRegistration r in Registrations) if (r.Detector == detector) yield return r;
    }

    /// <summary>
    /// Product keys come from RazerLightTable, not from this table, so MapOf sets a key even for
    /// ids missing from Devices.
    /// </summary>
    internal static string Product(ushort productId) => RazerLightTable.ProductKey(productId);

    /// <summary>
    /// Flattens the zones into one list. Each light's index is its position in the flat list, and
    /// Zone is the 1-based zone index. For Kitty V3 Pro, "Headset" gives indices 0–8 with Zone 1,
    /// and "Ears" gives index 9 with Zone 2. An empty list of zones gives an empty list of lights.
    /// </summary>
    internal static System.Collections.Generic.IReadOnlyList<LightInfo> Lights(
        System.Collections.Generic.IReadOnlyList<RazerHidZone> zones)
    {
        var lights = new System.Collections.Generic.List<LightInfo>();
        for (int z = 0; z < zones.Count; z++)
        {
            // The kind is computed once per zone, and every light in the zone shares it.
            LightKind kind = KindOf(zones[z].Name);
            // lights.Count is read before each Add, so it works as a running index across zones. A
            // zone with Count 0 adds no lights but still uses up its zone number.
            for (int i = 0; i < zones[z].Count; i++)
                lights.Add(new LightInfo(lights.Count, kind, 0, LightKeySource.None) { Zone = z + 1 });
        }
        return lights;
    }

    // The kind of a light follows from its zone name.
    internal static LightKind KindOf(string name)
    {
        // These are exact, whole-name matches. "Left Logo" and "Right Logo" on Kitty V2 Pro become
        // Logo, while "Left Cat Ear" does not.
        if (name == "Logo" || name == "Logo Zone" || name == "Left Logo" || name == "Right Logo") return LightKind.Logo;
        // The substring tests are ordinal and case-sensitive: "LED Strip" and "Channel 1" through
        // "Channel 6" become Edge, but "Cat ears" does not. Contains is called on name, so a null
        // name throws here.
        if (name.Contains("Strip", System.StringComparison.Ordinal)
            || name.Contains("Underglow", System.StringComparison.Ordinal)
            || name.Contains("Chroma Zone", System.StringComparison.Ordinal)
            || name.Contains("Channel", System.StringComparison.Ordinal)
            || name.Contains("Speaker", System.StringComparison.Ordinal)
            || name == "Base" || name == "Mousemat" || name == "Case LEDs") return LightKind.Edge;
        // Everything else becomes Zone, for example "Headset", "Pump", "Fan 1" and "Ears".
        return LightKind.Zone;
    }

    /// <summary>
    /// Always returns a map. An unknown product gets a single Zone light with index 0 and zone 1.
    /// </summary>
    internal static LightMap MapOf(ushort productId)
    {
        RazerHidDevice device = Device(productId);
        System.Collections.Generic.IReadOnlyList<LightInfo> lights = device == null
            ? new LightInfo[] { new(0, LightKind.Zone, 0, LightKeySource.None) { Zone = 1 } }
            : Lights(device.Zones);
        // For 0x0F26 the source is "OpenRGB RazerDevices.cpp:9590". For an unknown id it names the
        // detector file instead.
        string source = device != null ? "OpenRGB " + device.Source : "OpenRGB RazerControllerDetect.cpp";
        return new LightMap(lights, source) { Product = Product(productId) };
    }

    /// <summary>
    /// Static fields initialize in text order, so Devices is still null when this field is created.
    /// Lazy stores Index without running it, and the dictionary is built only on the first Device
    /// call, after Devices has been filled. The default Lazy mode also keeps concurrent first calls
    /// from building it twice.
    /// </summary>
    private static readonly System.Lazy<System.Collections.Generic.Dictionary<ushort, RazerHidDevice>> s_devices = new(Index);

    // The detector registrations, in the file's order.
    internal static readonly OpenRgbRegistration[] Registrations =
    {
        new(FamilyName, "Razer Kraken 7.1", "DetectRazerKrakenControllers", "REGISTER_HID_DETECTOR_IPU",
            OpenRgbTransport.Hid, 0x1532, 0x0501, 3, 12, 1, -1, true, false, "RazerControllerDetect.cpp:430"),
        new(FamilyName, "Razer Kraken 7.1", "DetectRazerKrakenControllers", "REGISTER_HID_DETECTOR_IPU",
            OpenRgbTransport.Hid, 0x1532, 0x0506, 3, 12, 1, -1, true, false, "RazerControllerDetect.cpp:431"),
        new(FamilyName, "Razer Kraken 7.1 Chroma", "DetectRazerKrakenControllers", "REGISTER_HID_DETECTOR_IPU",
            OpenRgbTransport.Hid, 0x1532, 0x0504, 3, 12, 1, -1, true, false, "RazerControllerDetect.cpp:432"),
        new(FamilyName, "Razer Kraken 7.1 V2", "DetectRazerKrakenControllers", "REGISTER_HID_DETECTOR_IPU",
            OpenRgbTransport.Hid, 0x1532, 0x0510, 3, 12, 1, -1, true, false, "RazerControllerDetect.cpp:433"),
        new(FamilyName, "Razer Kraken Kitty Black Edition V2", "DetectRazerKrakenControllers", "REGISTER_HID_DETECTOR_IPU",
            OpenRgbTransport.Hid, 0x1532, 0x0560, 3, 12, 1, -1, true, false, "RazerControllerDetect.cpp:436"),
        new(FamilyName, "Razer Kraken Ultimate", "DetectRazerKrakenControllers", "REGISTER_HID_DETECTOR_IPU",
            OpenRgbTransport.Hid, 0x1532, 0x0527, 3, 12, 1, -1, true, false, "RazerControllerDetect.cpp:437"),

        new(FamilyName, "Razer Kraken V3 HyperSense", "DetectRazerKrakenV3Controllers", "REGISTER_HID_DETECTOR_IPU",
            OpenRgbTransport.Hid, 0x1532, 0x0533, 3, 12, 1, -1, true, false, "RazerControllerDetect.cpp:438"),
        new(FamilyName, "Razer Kraken V3 X", "DetectRazerKrakenV3Controllers", "REGISTER_HID_DETECTOR_IPU",
            OpenRgbTransport.Hid, 0x1532, 0x0537, 3, 12, 1, -1, true, false, "RazerControllerDetect.cpp:439"),
        new(FamilyName, "Razer Kraken V3", "DetectRazerKrakenV3Controllers", "REGISTER_HID_DETECTOR_IPU",
            OpenRgbTransport.Hid, 0x1532, 0x0549, 3, 12, 1, -1, true, false, "RazerControllerDetect.cpp:440"),
        new(FamilyName, "Razer Kraken Kitty V2 Pro", "DetectRazerKrakenV3Controllers", "REGISTER_HID_DETECTOR_IPU",
            OpenRgbTransport.Hid, 0x1532, 0x0554, 3, 12, 1, -1, true, false, "RazerControllerDetect.cpp:441"),

        new(FamilyName, "Razer Kraken V4 (Wired)", "DetectRazerKrakenV4Controllers", "REGISTER_HID_DETECTOR_IPU",
            OpenRgbTransport.Hid, 0x1532, 0x056B, 5, 0xFF14, 1, -1, true, false, "RazerControllerDetect.cpp:442"),
        new(FamilyName, "Razer Kraken V4 (Wireless)", "DetectRazerKrakenV4Controllers", "REGISTER_HID_DETECTOR_IPU",
            OpenRgbTransport.Hid, 0x1532, 0x056C, 5, 0xFF14, 1, -1, true, false, "RazerControllerDetect.cpp:443"),
        new(FamilyName, "Razer Kraken Kitty V3 Pro (Wired)", "DetectRazerKrakenV4Controllers", "REGISTER_HID_DETECTOR_IPU",
            OpenRgbTransport.Hid, 0x1532, 0x0587, 5, 0xFF14, 1, -1, true, false, "RazerControllerDetect.cpp:444"),
        new(FamilyName, "Razer Kraken Kitty V3 Pro (Wireless)", "DetectRazerKrakenV4Controllers", "REGISTER_HID_DETECTOR_IPU",
            OpenRgbTransport.Hid, 0x1532, 0x0588, 5, 0xFF14, 1, -1, true, false, "RazerControllerDetect.cpp:445"),

        new(FamilyName, "Razer Charging Pad Chroma", "DetectRazerControllers", "REGISTER_HID_DETECTOR_IPU",
            OpenRgbTransport.Hid, 0x1532, 0x0F26, 0, 12, 1, -1, true, false, "RazerControllerDetect.cpp:465"),
        new(FamilyName, "Razer Chroma Addressable RGB Controller", "DetectRazerARGBControllers", "REGISTER_HID_DETECTOR_I",
            OpenRgbTransport.Hid, 0x1532, 0x0F1F, 0, -1, -1, -1, true, false, "RazerControllerDetect.cpp:466"),
        new(FamilyName, "Razer Hanbo Chroma", "DetectRazerHanboControllers", "REGISTER_HID_DETECTOR_IPU",
            OpenRgbTransport.Hid, 0x1532, 0x0F35, 0, 0xFF00, 1, -1, true, false, "RazerControllerDetect.cpp:483"),
    };

    // The RazerDevices.cpp rows for the products above: transaction id, LED id, matrix size and zones.
    internal static readonly RazerHidDevice[] Devices =
    {
        new(0x0504, "Razer Kraken 7.1 Chroma", 0x00, 0x00, 1, 1,
            new[] { new RazerHidZone("Headset", RazerHidZoneType.Single, 1, 1) }, "RazerDevices.cpp:8288"),
        new(0x0510, "Razer Kraken 7.1 V2", 0x00, 0x00, 1, 1,
            new[] { new RazerHidZone("Headset", RazerHidZoneType.Single, 1, 1) }, "RazerDevices.cpp:8324"),
        new(0x0527, "Razer Kraken Ultimate", 0x00, 0x00, 1, 1,
            new[] { new RazerHidZone("Headset", RazerHidZoneType.Single, 1, 1) }, "RazerDevices.cpp:8360"),
        new(0x0533, "Razer Kraken V3 HyperSense", 0x00, 0x00, 1, 1,
            new[] { new RazerHidZone("Headset", RazerHidZoneType.Single, 1, 1) }, "RazerDevices.cpp:8484"),
        new(0x0537, "Razer Kraken V3 X", 0x00, 0x00, 1, 1,
            new[] { new RazerHidZone("Headset", RazerHidZoneType.Single, 1, 1) }, "RazerDevices.cpp:8520"),
        new(0x0549, "Razer Kraken V3", 0x00, 0x00, 1, 1,
            new[] { new RazerHidZone("Headset", RazerHidZoneType.Single, 1, 1) }, "RazerDevices.cpp:8556"),
        new(0x0554, "Razer Kraken Kitty V2 Pro", 0x00, 0x00, 1, 4, new[]
        {
            new RazerHidZone("Left Cat Ear", RazerHidZoneType.Single, 1, 1),
            new RazerHidZone("Right Cat Ear", RazerHidZoneType.Single, 1, 1),
            new RazerHidZone("Left Logo", RazerHidZoneType.Single, 1, 1),
            new RazerHidZone("Right Logo", RazerHidZoneType.Single, 1, 1),
        }, "RazerDevices.cpp:8622"),
        new(0x0560, "Razer Kraken Kitty Black Edition V2", 0x3F, 0x00, 1, 4, new[]
        {
            new RazerHidZone("Headset Left", RazerHidZoneType.Single, 1, 1),
            new RazerHidZone("Headset Right", RazerHidZoneType.Single, 1, 1),
            new RazerHidZone("Cat ears", RazerHidZoneType.Linear, 1, 2),
        }, "RazerDevices.cpp:8448"),
        new(0x056B, "Razer Kraken V4 (Wired)", 0x60, 0x00, 1, 9,
            new[] { new RazerHidZone("Headset", RazerHidZoneType.Linear, 1, 9) }, "RazerDevices.cpp:8659"),
        new(0x056C, "Razer Kraken V4 (Wireless)", 0x60, 0x00, 1, 9,
            new[] { new RazerHidZone("Headset", RazerHidZoneType.Linear, 1, 9) }, "RazerDevices.cpp:8695"),
        new(0x0587, "Razer Kraken Kitty V3 Pro (Wired)", 0x60, 0x00, 1, 10, new[]
        {
            new RazerHidZone("Headset", RazerHidZoneType.Linear, 1, 9),
            new RazerHidZone("Ears", RazerHidZoneType.Single, 1, 1),
        }, "RazerDevices.cpp:8743"),
        new(0x0588, "Razer Kraken Kitty V3 Pro (Wireless)", 0x60, 0x00, 1, 10, new[]
        {
            new RazerHidZone("Headset", RazerHidZoneType.Linear, 1, 9),
            new RazerHidZone("Ears", RazerHidZoneType.Single, 1, 1),
        }, "RazerDevices.cpp:8791"),
        new(0x0F1F, "Razer Chroma Addressable RGB Controller", 0x3F, 0x05, 6, 80, new[]
        {
            new RazerHidZone("Channel 1", RazerHidZoneType.Linear, 1, 80),
            new RazerHidZone("Channel 2", RazerHidZoneType.Linear, 1, 80),
            new RazerHidZone("Channel 3", RazerHidZoneType.Linear, 1, 80),
            new RazerHidZone("Channel 4", RazerHidZoneType.Linear, 1, 80),
            new RazerHidZone("Channel 5", RazerHidZoneType.Linear, 1, 80),
            new RazerHidZone("Channel 6", RazerHidZoneType.Linear, 1, 80),
        }, "RazerDevices.cpp:9083"),
        new(0x0F26, "Razer Charging Pad Chroma", 0x1F, 0x00, 1, 10,
            new[] { new RazerHidZone("LED Strip", RazerHidZoneType.Linear, 1, 10) }, "RazerDevices.cpp:9590"),
        new(0x0F35, "Razer Hanbo Chroma", 0x3F, 0x00, 1, 70, new[]
        {
            new RazerHidZone("Pump", RazerHidZoneType.Linear, 1, 16),
            new RazerHidZone("Fan 1", RazerHidZoneType.Linear, 1, 18),
            new RazerHidZone("Fan 2", RazerHidZoneType.Linear, 1, 18),
            new RazerHidZone("Fan 3", RazerHidZoneType.Linear, 1, 18),
        }, "RazerDevices.cpp:9811"),
    };
}
