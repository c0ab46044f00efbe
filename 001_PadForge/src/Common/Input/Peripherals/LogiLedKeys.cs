/*
 * Builds the light maps of the Logitech LED SDK device types once, on first use, and hands them
 * out by type name. The keyboard map holds one light per Keys entry plus numbered zone lights, and
 * every other type holds zone lights only. Zone addresses start at ZoneBase, so after the sort by
 * address the keys always come before the zones. The keyboard map is also split lazily into key
 * lights and zone lights, and KeyboardOf picks the part an HID++ unit lights from whether it
 * reports a per-key feature.
 */
using System;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The Logitech LED SDK layout, held once: the KeyName codes of LogitechLEDLib.h with their HID usages, and the
/// lighting zones of each device type the SDK lights. Zones start at ZoneBase, above every KeyName.
/// </summary>
internal static class LogiLedKeys
{
    /// <summary>
    /// The first lighting zone code, which keeps a zone clear of every KeyName.
    /// </summary>
    internal const int ZoneBase = 0x100000;
    /// <summary>The sha256 of LogitechLEDLib.h.</summary>
    internal const string HeaderSha256 = "115b86c373a45d229681965806f1e5f6c9eaff32a329fe1ed26664d707fd0c77";

    /// <summary>
    /// Lazy's default thread safety runs BuildMaps at most once, even when MapOf and Maps are first
    /// reached from several threads.
    /// </summary>
    static readonly Lazy<Dictionary<string, LightMap>> s_maps = new(BuildMaps);
    static readonly Lazy<(LightMap Keys, LightMap Logo)> s_keyboardParts = new(
        () => {
            // Takes the keyboard map BuildMaps made; the split below reads it, so this part is
            // only built after the maps are.
            LightMap all = MapOf("keyboard")!;
            List<LightInfo> keys = [];
            List<LightInfo> logo = [];
            // Sorts by IsKey, so G_LOGO and G_BADGE land in the key part: their codes 0xFFFF1 and
            // 0xFFFF2 lie below ZoneBase 0x100000. Only zone lights make up the second part.
            foreach (LightInfo light in all.Lights)
                (IsKey(in light) ? keys : logo).Add(light);
            return (
                new LightMap(keys, "Logitech LED SDK 9.00 LogitechLEDLib.h, KeyName"),
                new LightMap(logo, "Logitech LED SDK 9.00, keyboard zones"));
        });

    /// <summary>The light map for a backend category, or null when it has none.</summary>
    internal static LightMap? MapOf(string? type) =>
        type != null && s_maps.Value.TryGetValue(type, out LightMap? map) ? map : null;

    /// <summary>Every type the SDK lights, with its light map.</summary>
    internal static IEnumerable<KeyValuePair<string, LightMap>> Maps => s_maps.Value;

    static Dictionary<string, LightMap> BuildMaps()
    {
        // Type names are matched exactly and case-sensitively.
        Dictionary<string, LightMap> maps = new(StringComparer.Ordinal);
        foreach (string type in PeripheralLinker.LedSdkTypes)
        {
            (int deviceType, int zones) = LedSdkBackend.TypeOf(type);
            // A type that TypeOf answers with a negative device type is one the SDK does not light
            // here, so it gets no map.
            if (deviceType < 0)
                continue;
            List<LightInfo> lights = [];
            if (type == "keyboard")
                foreach ((int code, ushort usage, string name) in Keys)
                    lights.Add(KeyLight(code, usage, name));
            // Zone i gets address ZoneBase + i and a one-based Zone number; three zones give
            // addresses 0x100000 to 0x100002, numbered 1 to 3.
            for (int i = 0; i < zones; i++)
                lights.Add(new LightInfo(ZoneBase + i, LightKind.Zone, 0, LightKeySource.None) { Zone = i + 1 });
            // A type with fewer than two lights, such as a single-zone device other than the
            // keyboard, gets no map, so MapOf answers null for it.
            if (lights.Count < 2)
                continue;
            // The lights go out in address order.
            lights.Sort((a, b) => a.Address.CompareTo(b.Address));
            maps[type] = new LightMap(lights, type == "keyboard"
                ? "Logitech LED SDK 9.00 LogitechLEDLib.h, KeyName and keyboard zones"
                : "Logitech LED SDK 9.00, " + type + " zones");
        }
        return maps;
    }

    /// <summary>
    /// True for every Keys entry, G keys and logo included, and false for every zone light.
    /// </summary>
    internal static bool IsKey(in LightInfo light) => light.Address < ZoneBase;

    /// <summary>
    /// The part of the keyboard map its answering protocol lights, for the preview to show.
    /// </summary>
    internal static LightMap? KeyboardOf(HidppUnit? unit)
    {
        // With no unit, or one without RGB, the preview shows the whole keyboard map, keys and
        // zones together.
        if (unit == null || !unit.HasRgb)
            return MapOf("keyboard");
        // A nonzero PerKeyFeatureId means the unit lights keys one by one, so the key part is
        // shown; otherwise only the zone part is.
        return unit.PerKeyFeatureId != 0 ? s_keyboardParts.Value.Keys : s_keyboardParts.Value.Logo;
    }

    /// <summary>
    /// A nonzero usage makes a vendor-sourced key light. With usage zero, G_LOGO and G_BADGE become
    /// logo lights, and a name of G_ with one digit becomes a G-key light; "G_7" gives LabelNumber
    /// 7. Any other zero-usage name throws, which makes the map build fail on first use.
    /// </summary>
    static LightInfo KeyLight(int code, ushort usage, string name) => usage != 0
        ? new LightInfo(code, LightKind.Key, usage, LightKeySource.Vendor)
        : name is "G_LOGO" or "G_BADGE"
            ? new LightInfo(code, LightKind.Logo, 0, LightKeySource.None)
            : name.StartsWith("G_", StringComparison.Ordinal) && name.Length == 3 && char.IsDigit(name[2])
                ? new LightInfo(code, LightKind.Other, 0, LightKeySource.Vendor)
                    { Label = LightLabel.GKey, LabelNumber = name[2] - '0' }
                : throw new InvalidOperationException("KeyName without a light: " + name);

    /// <summary>
    /// The key codes, KeyName and the matching HID usage. A key with no usage lights only through the SDK.
    /// </summary>
    internal static readonly (int Code, ushort Usage, string Name)[] Keys =
    [
        (1, 0x29, "ESC"),
        (59, 0x3A, "F1"), (60, 0x3B, "F2"), (61, 0x3C, "F3"), (62, 0x3D, "F4"), (63, 0x3E, "F5"), (64, 0x3F, "F6"),
        (65, 0x40, "F7"), (66, 0x41, "F8"), (67, 0x42, "F9"), (68, 0x43, "F10"), (87, 0x44, "F11"), (88, 0x45, "F12"),
        (311, 0x46, "PRINT_SCREEN"), (70, 0x47, "SCROLL_LOCK"), (325, 0x48, "PAUSE_BREAK"),
        (41, 0x35, "TILDE"), (2, 0x1E, "ONE"), (3, 0x1F, "TWO"), (4, 0x20, "THREE"), (5, 0x21, "FOUR"),
        (6, 0x22, "FIVE"), (7, 0x23, "SIX"), (8, 0x24, "SEVEN"), (9, 0x25, "EIGHT"), (10, 0x26, "NINE"), (11, 0x27, "ZERO"),
        (12, 0x2D, "MINUS"), (13, 0x2E, "EQUALS"), (14, 0x2A, "BACKSPACE"),
        (338, 0x49, "INSERT"), (327, 0x4A, "HOME"), (329, 0x4B, "PAGE_UP"),
        (69, 0x53, "NUM_LOCK"), (309, 0x54, "NUM_SLASH"), (55, 0x55, "NUM_ASTERISK"), (74, 0x56, "NUM_MINUS"),
        (15, 0x2B, "TAB"), (16, 0x14, "Q"), (17, 0x1A, "W"), (18, 0x08, "E"), (19, 0x15, "R"), (20, 0x17, "T"),
        (21, 0x1C, "Y"), (22, 0x18, "U"), (23, 0x0C, "I"), (24, 0x12, "O"), (25, 0x13, "P"),
        (26, 0x2F, "OPEN_BRACKET"), (27, 0x30, "CLOSE_BRACKET"), (43, 0x31, "BACKSLASH"),
        (339, 0x4C, "KEYBOARD_DELETE"), (335, 0x4D, "END"), (337, 0x4E, "PAGE_DOWN"),
        (71, 0x5F, "NUM_SEVEN"), (72, 0x60, "NUM_EIGHT"), (73, 0x61, "NUM_NINE"), (78, 0x57, "NUM_PLUS"),
        (58, 0x39, "CAPS_LOCK"), (30, 0x04, "A"), (31, 0x16, "S"), (32, 0x07, "D"), (33, 0x09, "F"), (34, 0x0A, "G"),
        (35, 0x0B, "H"), (36, 0x0D, "J"), (37, 0x0E, "K"), (38, 0x0F, "L"), (39, 0x33, "SEMICOLON"),
        (40, 0x34, "APOSTROPHE"), (28, 0x28, "ENTER"),
        (75, 0x5C, "NUM_FOUR"), (76, 0x5D, "NUM_FIVE"), (77, 0x5E, "NUM_SIX"),
        (42, 0xE1, "LEFT_SHIFT"), (44, 0x1D, "Z"), (45, 0x1B, "X"), (46, 0x06, "C"), (47, 0x19, "V"), (48, 0x05, "B"),
        (49, 0x11, "N"), (50, 0x10, "M"), (51, 0x36, "COMMA"), (52, 0x37, "PERIOD"), (53, 0x38, "FORWARD_SLASH"),
        (54, 0xE5, "RIGHT_SHIFT"), (328, 0x52, "ARROW_UP"),
        (79, 0x59, "NUM_ONE"), (80, 0x5A, "NUM_TWO"), (81, 0x5B, "NUM_THREE"), (284, 0x58, "NUM_ENTER"),
        (29, 0xE0, "LEFT_CONTROL"), (347, 0xE3, "LEFT_WINDOWS"), (56, 0xE2, "LEFT_ALT"), (57, 0x2C, "SPACE"),
        (312, 0xE6, "RIGHT_ALT"), (348, 0xE7, "RIGHT_WINDOWS"), (349, 0x65, "APPLICATION_SELECT"), (285, 0xE4, "RIGHT_CONTROL"),
        (331, 0x50, "ARROW_LEFT"), (336, 0x51, "ARROW_DOWN"), (333, 0x4F, "ARROW_RIGHT"),
        (82, 0x62, "NUM_ZERO"), (83, 0x63, "NUM_PERIOD"),
        (0xFFF1, 0, "G_1"), (0xFFF2, 0, "G_2"), (0xFFF3, 0, "G_3"), (0xFFF4, 0, "G_4"), (0xFFF5, 0, "G_5"),
        (0xFFF6, 0, "G_6"), (0xFFF7, 0, "G_7"), (0xFFF8, 0, "G_8"), (0xFFF9, 0, "G_9"),
        (0xFFFF1, 0, "G_LOGO"), (0xFFFF2, 0, "G_BADGE"),
    ];
}
