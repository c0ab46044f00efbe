using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Pure helpers behind the iCUE SDK paths: the SDK's own device-type values,
/// LED maps and colors, and shared-device detection.
/// </summary>
internal static class IcueRoute
{
    // CorsairError
    internal const int Success = 0, NotConnected = 1, InvalidArguments = 4, InvalidOperation = 5, DeviceNotFound = 6;

    // CorsairSessionState
    internal const int StateTimeout = 3, StateConnectionRefused = 4, StateConnectionLost = 5, StateConnected = 6;

    internal const int AccessShared = 0, DeviceCountMax = 64, LedCountMax = 512, StringSizeM = 128;

    internal const byte Opaque = 0xFF, Clear = 0x00;

    /// <summary>Bit of each SDK device type, by tag.</summary>
    internal static readonly (string Key, int Value)[] Types =
    {
        ("keyboard", 1), ("mouse", 2), ("mousemat", 4), ("headset", 8), ("headsetstand", 16),
    };

    /// <summary>
    /// Recomputed on each read by ORing every bit in Types; with the table as it stands that is
    /// 1|2|4|8|16 = 31.
    /// </summary>
    internal static int TypeMask { get { int mask = 0; foreach (var t in Types) mask |= t.Value; return mask; } }

    internal static string KeyOf(int deviceType)
    {
        // Only an exact single-bit match returns a key, so a combined mask or an unlisted value
        // gives null.
        foreach (var t in Types) if (t.Value == deviceType) return t.Key;
        return null;
    }

    /// <summary>
    /// Every type not listed, including unknown values, reads as a keyboard.
    /// </summary>
    internal static string KeyOf(CorsairDeviceType type) => type switch
    {
        CorsairDeviceType.Mouse => "mouse",
        CorsairDeviceType.Mousemat => "mousemat",
        CorsairDeviceType.Headset => "headset",
        CorsairDeviceType.HeadsetStand => "headsetstand",
        _ => "keyboard",
    };

    /// <summary>
    /// The row a peripheral distributes under: the SDK rows read their own tag, the
    /// iCUE-NET path(V1) rows theirs, and a keyboard the SDK didn't claim is a
    /// keyboard rather than the default Mouse.
    /// </summary>
    internal static CorsairDeviceType RowType(ushort productId, int capType)
    {
        // The order matters: the SDK table wins, then the V1 sections, and only a device in
        // neither falls back to its capabilities.
        var sdk = CorsairPeripheralV2Lighting.DeviceOf(productId);
        if (sdk != null) return sdk.Type;
        foreach (var s in CorsairLights.V1Sections)
            if (s.Pid == productId) return CorsairPeripheralLighting.TypeOf(productId);
        return PeripheralLinker.IsKeyboard(capType) ? CorsairDeviceType.Keyboard : CorsairDeviceType.Mouse;
    }

    /// <summary>
    /// The iCUE-SDK rows the SDK and the vendor original both drive: Corsair rows,
    /// while iCUE holds them and its SDK is present.
    /// </summary>
    internal static void AddShared(List<OutputPath> shared, VendorProgram holder,
        PeripheralPresence presence, LinkRow row)
    {
        // A null presence counts as no SDK, so nothing is added.
        if (holder != VendorPrograms.CorsairIcue || presence?.CorsairIcueSdk != true) return;
        // Rows with any other vendor id are never shared.
        if (row.VendorId != 0x1B1C) return;
        var path = new OutputPath(OutputFamily.IcueDevice, KeyOf(RowType(row.ProductId, row.CapType)));
        // Several rows can map to one device type, and each path is listed once.
        if (!shared.Contains(path)) shared.Add(path);
    }

    /// <summary>An SDK LED as a diagram light: the device-type byte picks the
    /// kind, the key bits are the firmware's own ids where known.</summary>
    internal static LightInfo LightOf(in IcueLedPosition led)
    {
        // The high 16 bits pick the kind and the low 16 bits are the code; for example, id
        // 0x00010005 is device 1 with code 5, a G-key labelled 5.
        int device = (int)(led.Id >> 16), code = (int)(led.Id & 0xFFFF);
        var light = device switch
        {
            0 => new LightInfo(unchecked((int)led.Id), LightKind.Key, 0, LightKeySource.None),
            1 => new LightInfo(unchecked((int)led.Id), LightKind.Other, 0, LightKeySource.None)
            {
                Label = LightLabel.GKey, LabelNumber = code,
            },
            2 => new LightInfo(unchecked((int)led.Id), LightKind.Edge, 0, LightKeySource.None),
            3 => new LightInfo(unchecked((int)led.Id), LightKind.Other, 0, LightKeySource.None),
            _ => new LightInfo(unchecked((int)led.Id), LightKind.Zone, 0, LightKeySource.None),
        };
        // A known keyboard code with a HID usage becomes a vendor-sourced key, and one without
        // becomes a labelled Other light. An unknown code stays a plain Key with no usage.
        if (device == 0)
        {
            foreach (var k in IcueLeds.KeyboardKeys)
                if (k.Id == code)
                {
                    light = k.HidCode != 0
                        ? new(unchecked((int)led.Id), LightKind.Key, k.HidCode, LightKeySource.Vendor)
                        : new LightInfo(unchecked((int)led.Id), LightKind.Other, 0, LightKeySource.None) { Label = k.Label };
                    break;
                }
        }
        // Every kind keeps its SDK position.
        light.X = (float)led.X; light.Y = (float)led.Y; light.HasPosition = true;
        return light;
    }

    /// <summary>The diagram and driving map of one SDK device type, by its
    /// reported LED set and positions.
    /// Null when the SDK names none of the device's physical LEDs.</summary>
    internal static LightMap Map(string key, IEnumerable<IReadOnlyList<IcueLedPosition>> devices)
    {
        // Sorting by id keeps light order and zone numbers the same whatever order the devices
        // arrive in; the first LED seen for an id is kept.
        var byId = new SortedDictionary<uint, IcueLedPosition>();
        foreach (var leds in devices)
        {
            if (leds == null) continue;
            foreach (var led in leds)
                if ((led.Id & 0xFFFF) != 0 && !byId.ContainsKey(led.Id)) byId.Add(led.Id, led);
        }
        if (byId.Count == 0) return null;

        var lights = new List<LightInfo>(byId.Count);
        int zone = 0;
        foreach (var led in byId.Values)
        {
            var light = LightOf(in led);
            // Zones are numbered from 1 in id order.
            if (light.Kind == LightKind.Zone) light.Zone = ++zone;
            lights.Add(light);
        }
        return new LightMap(lights, $"iCUE SDK LED positions, {key}")
        {
            Product = $"icue:{key}",
        };
    }

    internal static IcueLedColor[] Colors(IReadOnlyList<IcueLedPosition> leds,
        LightMap map, int[] colors, int fill)
    {
        var look = new Dictionary<int, int>(map.Lights.Count);
        // Addresses come from the LED ids, and if one repeats, the last index wins.
        for (var i = 0; i < map.Lights.Count; i++) look[map.Lights[i].Address] = i;
        var result = new IcueLedColor[leds.Count];
        for (var i = 0; i < leds.Count; i++)
        {
            // LEDs missing from the map take fill. Colours are packed 0xRRGGBB, so 0x336699 gives
            // R 0x33, G 0x66, B 0x99; the top byte is ignored and alpha is always opaque.
            var color = look.TryGetValue(unchecked((int)leds[i].Id), out var index) ? colors[index] : fill;
            result[i] = new IcueLedColor(leds[i].Id, (byte)(color >> 16), (byte)(color >> 8),
                (byte)color, Opaque);
        }
        return result;
    }

    /// <summary>Transparent black for every LED the device names.</summary>
    internal static IcueLedColor[] Cleared(IReadOnlyList<IcueLedPosition> leds)
    {
        var result = new IcueLedColor[leds.Count];
        for (var i = 0; i < leds.Count; i++) result[i] = new IcueLedColor(leds[i].Id, 0, 0, 0, Clear);
        return result;
    }
}
