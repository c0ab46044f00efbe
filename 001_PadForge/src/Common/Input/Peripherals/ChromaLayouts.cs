using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The Chroma grids. The keyboard is 22 columns by 6 rows, a mouse 7 by 9 and the keypad 5 by 4, a code being (row &lt;&lt; 8) | column.
/// The keyboard uses CHROMA_CUSTOM_KEY, where a key's flag bit (0x01000000) says the low 24 bits are the colour for that key. Colours
/// in every body are BGR, 0x00BBGGRR, which ToBgr gives. A mouse takes CHROMA_CUSTOM2 and the keypad CHROMA_CUSTOM over its grid; the
/// fill covers every cell no light addresses.
/// </summary>
internal static class ChromaLayouts
{
    /// <summary>The commit of the keyboard layouts the key names in here were checked against.</summary>
    internal const string SampleCommit = "fe641c4deb849d86a7a0aeb311fc480192dbba40";
    /// <summary>
    /// ToBgr never sets bits above 0x00FFFFFF, so ORing in this flag never overlaps a colour.
    /// </summary>
    internal const int KeyFlag = 0x01000000;
    /// <summary>
    /// Cell counts are 6 × 22 = 132 for the keyboard, 9 × 7 = 63 for a mouse and 4 × 5 = 20 for the
    /// keypad. The LED counts size the plain lists.
    /// </summary>
    internal const int KeyboardRows = 6, KeyboardColumns = 22, MouseRows = 9, MouseColumns = 7, KeypadRows = 4, KeypadColumns = 5,
                       HeadsetLeds = 5, MousepadLeds = 15, ChromaLinkLeds = 5;
    /// <summary>
    /// These codes are in row 0, so each cell equals its code: logo 20, previous track 18,
    /// play/pause 19. No KeyboardKeys entry uses them.
    /// </summary>
    internal const ushort KeyboardLogo = 20, PreviousTrack = 18, PlayPause = 19;

    /// <summary>
    /// The maps are built once, on first use. If BuildMaps throws, Lazy keeps the exception and
    /// rethrows it from every later MapOf and Maps.
    /// </summary>
    private static readonly Lazy<Dictionary<string, LightMap>> s_maps = new(BuildMaps);

    /// <summary>Null for a category with no Chroma layout.</summary>
    internal static LightMap? MapOf(string category) =>
        category != null && s_maps.Value.TryGetValue(category, out var map) ? map : null;

    /// <summary>Every Chroma category's map, for the UI. Keyed by the category a Light carries.</summary>
    internal static IEnumerable<KeyValuePair<string, LightMap>> Maps => s_maps.Value;

    /// <summary>
    /// The comparer is ordinal, so "Keyboard" finds no map and gets a flat colour.
    /// </summary>
    private static Dictionary<string, LightMap> BuildMaps() => new(StringComparer.Ordinal)
    {
        ["keyboard"] = new(KeyboardLights(), "Chroma SDK RzChromaSDKTypes.h, RZKEY grid"),
        ["mouse"] = new(MouseLights(), "Chroma SDK RzChromaSDKTypes.h, RZLED2 grid"),
        ["headset"] = new(Zones(HeadsetLeds), "Chroma SDK RzChromaSDKTypes.h, headset LEDs"),
        ["mousepad"] = new(Zones(MousepadLeds), "Chroma SDK RzChromaSDKTypes.h, mousepad LEDs"),
        ["keypad"] = new(Zones(KeypadRows * KeypadColumns), "Chroma SDK RzChromaSDKTypes.h, keypad grid"),
        ["chromalink"] = new(Zones(ChromaLinkLeds), "Chroma SDK RzChromaSDKTypes.h, Chroma Link LEDs"),
    };

    /// <summary>A code's index in the row-major grid: row times the grid width, plus the column.</summary>
    internal static int KeyboardCell(ushort code) => (code >> 8) * KeyboardColumns + (code & 0xFF);
    /// <summary>
    /// For example, RZLED2_LOGO is 0x0703: row 7, column 3, cell 7 × 7 + 3 = 52. Neither function
    /// checks ranges, so a column past the width lands in the next row.
    /// </summary>
    internal static int MouseCell(ushort code) => (code >> 8) * MouseColumns + (code & 0xFF);

    /// <summary>
    /// For example, RZKEY_NUMPAD_ENTER is 0x0415, cell 4 × 22 + 21 = 109. A Synapse of 0 is allowed
    /// only for RZKEY_FN and the RZKEY_MACRO names; any other throws in KeyboardLights.
    /// </summary>
    internal static readonly (ushort Code, ushort Synapse, string Name)[] KeyboardKeys =
    {
        (0x0001, 0x0029, "RZKEY_ESC"),
        (0x0003, 0x003A, "RZKEY_F1"), (0x0004, 0x003B, "RZKEY_F2"), (0x0005, 0x003C, "RZKEY_F3"), (0x0006, 0x003D, "RZKEY_F4"),
        (0x0007, 0x003E, "RZKEY_F5"), (0x0008, 0x003F, "RZKEY_F6"), (0x0009, 0x0040, "RZKEY_F7"), (0x000A, 0x0041, "RZKEY_F8"),
        (0x000B, 0x0042, "RZKEY_F9"), (0x000C, 0x0043, "RZKEY_F10"),(0x000D, 0x0044, "RZKEY_F11"),(0x000E, 0x0045, "RZKEY_F12"),
        (0x0102, 0x001E, "RZKEY_1"), (0x0103, 0x001F, "RZKEY_2"), (0x0104, 0x0020, "RZKEY_3"), (0x0105, 0x0021, "RZKEY_4"),
        (0x0106, 0x0022, "RZKEY_5"), (0x0107, 0x0023, "RZKEY_6"), (0x0108, 0x0024, "RZKEY_7"), (0x0109, 0x0025, "RZKEY_8"),
        (0x010A, 0x0026, "RZKEY_9"), (0x010B, 0x0027, "RZKEY_0"),

        (0x0302, 0x0004, "RZKEY_A"), (0x0407, 0x0005, "RZKEY_B"), (0x0405, 0x0006, "RZKEY_C"), (0x0304, 0x0007, "RZKEY_D"),
        (0x0204, 0x0008, "RZKEY_E"), (0x0305, 0x0009, "RZKEY_F"), (0x0306, 0x000A, "RZKEY_G"), (0x0307, 0x000B, "RZKEY_H"),
        (0x0209, 0x000C, "RZKEY_I"), (0x0308, 0x000D, "RZKEY_J"), (0x0309, 0x000E, "RZKEY_K"), (0x030A, 0x000F, "RZKEY_L"),
        (0x0409, 0x0010, "RZKEY_M"), (0x0408, 0x0011, "RZKEY_N"), (0x020A, 0x0012, "RZKEY_O"), (0x020B, 0x0013, "RZKEY_P"),
        (0x0202, 0x0014, "RZKEY_Q"), (0x0205, 0x0015, "RZKEY_R"), (0x0303, 0x0016, "RZKEY_S"), (0x0206, 0x0017, "RZKEY_T"),
        (0x0208, 0x0018, "RZKEY_U"), (0x0406, 0x0019, "RZKEY_V"), (0x0203, 0x001A, "RZKEY_W"), (0x0404, 0x001B, "RZKEY_X"),
        (0x0207, 0x001C, "RZKEY_Y"), (0x0403, 0x001D, "RZKEY_Z"),

        (0x0112, 0x0053, "RZKEY_NUMLOCK"),
        (0x0513, 0x0062, "RZKEY_NUMPAD0"), (0x0412, 0x0059, "RZKEY_NUMPAD1"), (0x0413, 0x005A, "RZKEY_NUMPAD2"), (0x0414, 0x005B, "RZKEY_NUMPAD3"),
        (0x0312, 0x005C, "RZKEY_NUMPAD4"), (0x0313, 0x005D, "RZKEY_NUMPAD5"), (0x0314, 0x005E, "RZKEY_NUMPAD6"), (0x0212, 0x005F, "RZKEY_NUMPAD7"),
        (0x0213, 0x0060, "RZKEY_NUMPAD8"), (0x0214, 0x0061, "RZKEY_NUMPAD9"), (0x0113, 0x0054, "RZKEY_NUMPAD_DIVIDE"), (0x0114, 0x0055, "RZKEY_NUMPAD_MULTIPLY"),
        (0x0115, 0x0056, "RZKEY_NUMPAD_SUBTRACT"), (0x0215, 0x0057, "RZKEY_NUMPAD_ADD"), (0x0415, 0x0058, "RZKEY_NUMPAD_ENTER"), (0x0514, 0x0063, "RZKEY_NUMPAD_DECIMAL"),

        (0x000F, 0x0046, "RZKEY_PRINTSCREEN"), (0x0010, 0x0047, "RZKEY_SCROLL"), (0x0011, 0x0048, "RZKEY_PAUSE"),
        (0x010F, 0x0049, "RZKEY_INSERT"), (0x0110, 0x004A, "RZKEY_HOME"), (0x0111, 0x004B, "RZKEY_PAGEUP"),
        (0x020F, 0x004C, "RZKEY_DELETE"), (0x0210, 0x004D, "RZKEY_END"), (0x0211, 0x004E, "RZKEY_PAGEDOWN"),
        (0x0410, 0x0052, "RZKEY_UP"), (0x050F, 0x0050, "RZKEY_LEFT"), (0x0510, 0x0051, "RZKEY_DOWN"), (0x0511, 0x004F, "RZKEY_RIGHT"),

        (0x0201, 0x002B, "RZKEY_TAB"), (0x0301, 0x0039, "RZKEY_CAPSLOCK"), (0x010E, 0x002A, "RZKEY_BACKSPACE"), (0x030E, 0x0028, "RZKEY_ENTER"),
        (0x0501, 0x00E0, "RZKEY_LCTRL"), (0x0502, 0x00E3, "RZKEY_LWIN"), (0x0503, 0x00E2, "RZKEY_LALT"), (0x0507, 0x002C, "RZKEY_SPACE"),
        (0x050B, 0x00E6, "RZKEY_RALT"), (0x050C, 0, "RZKEY_FN"), (0x050D, 0x0065, "RZKEY_RMENU"), (0x050E, 0x00E4, "RZKEY_RCTRL"),
        (0x0401, 0x00E1, "RZKEY_LSHIFT"), (0x040E, 0x00E5, "RZKEY_RSHIFT"),

        (0x0100, 0, "RZKEY_MACRO1"), (0x0200, 0, "RZKEY_MACRO2"), (0x0300, 0, "RZKEY_MACRO3"), (0x0400, 0, "RZKEY_MACRO4"),
        (0x0500, 0, "RZKEY_MACRO5"),

        (0x0101, 0x0035, "RZKEY_OEM_1"), (0x010C, 0x002D, "RZKEY_OEM_2"), (0x010D, 0x002E, "RZKEY_OEM_3"), (0x020C, 0x002F, "RZKEY_OEM_4"),
        (0x020D, 0x0030, "RZKEY_OEM_5"), (0x020E, 0x0031, "RZKEY_OEM_6"), (0x030B, 0x0033, "RZKEY_OEM_7"), (0x030C, 0x0034, "RZKEY_OEM_8"),
        (0x040A, 0x0036, "RZKEY_OEM_9"), (0x040B, 0x0037, "RZKEY_OEM_10"), (0x040C, 0x0038, "RZKEY_OEM_11"),

        (0x030D, 0x0032, "RZKEY_EUR_1"), (0x0402, 0x0064, "RZKEY_EUR_2"),

        (0x0015, 0x0089, "RZKEY_JPN_1"), (0x040D, 0x0087, "RZKEY_JPN_2"), (0x0504, 0x008B, "RZKEY_JPN_3"), (0x0509, 0x008A, "RZKEY_JPN_4"), (0x050A, 0x0088, "RZKEY_JPN_5"),
    };

    /// <summary>The grid cells that hold a key, the only cells CHROMA_CUSTOM_KEY is given a flagged colour for.</summary>
    private static readonly Lazy<HashSet<int>> s_keyCells = new(() =>
    {
        // The logo and media lights are not in KeyboardKeys, so cells 18 to 20 are never key
        // cells.
        var set = new HashSet<int>();
        foreach (var k in KeyboardKeys) set.Add(KeyboardCell(k.Code));
        return set;
    });

    /// <summary>The mouse LEDs by their code in the RZLED2 grid.</summary>
    internal static readonly (ushort Cell, string Name)[] MouseLeds =
    {
        (0x0203, "RZLED2_SCROLLWHEEL"), (0x0703, "RZLED2_LOGO"), (0x0403, "RZLED2_BACKLIGHT"),
        (0x0100, "RZLED2_LEFT_SIDE1"), (0x0200, "RZLED2_LEFT_SIDE2"), (0x0300, "RZLED2_LEFT_SIDE3"),
        (0x0400, "RZLED2_LEFT_SIDE4"), (0x0500, "RZLED2_LEFT_SIDE5"), (0x0600, "RZLED2_LEFT_SIDE6"), (0x0700, "RZLED2_LEFT_SIDE7"),
        (0x0801, "RZLED2_BOTTOM1"),    (0x0802, "RZLED2_BOTTOM2"),    (0x0803, "RZLED2_BOTTOM3"),    (0x0804, "RZLED2_BOTTOM4"),    (0x0805, "RZLED2_BOTTOM5"),
        (0x0106, "RZLED2_RIGHT_SIDE1"),(0x0206, "RZLED2_RIGHT_SIDE2"),(0x0306, "RZLED2_RIGHT_SIDE3"),(0x0406, "RZLED2_RIGHT_SIDE4"),(0x0506, "RZLED2_RIGHT_SIDE5"),
        (0x0606, "RZLED2_RIGHT_SIDE6"),(0x0706, "RZLED2_RIGHT_SIDE7"),
    };

    /// <summary>An RGB colour, 0xRRGGBB, to the 0x00BBGGRR the Chroma bodies use.</summary>
    internal static int ToBgr(int rgb) => ((rgb >> 16) & 0xFF) | (rgb & 0x0000FF00) | ((rgb & 0xFF) << 16);

    /// <summary>The body that sets one flat colour.</summary>
    internal static string StaticBody(int rgb) =>
        "{\"effect\":\"CHROMA_STATIC\",\"param\":{\"color\":" + ToBgr(rgb).ToString(CultureInfo.InvariantCulture) + "}}";

    /// <summary>
    /// What a category's Light needs to say, in the effect the SDK has for it:
    /// <list type="bullet">
    /// <item>a keyboard's <c>CHROMA_CUSTOM_KEY</c>, a colour grid and, over it, a colour per key;</item>
    /// <item>a grid category's <c>CHROMA_CUSTOM2</c> for a mouse and <c>CHROMA_CUSTOM</c> for the keypad, the colour grid with the fill
    /// underneath;</item>
    /// <item>any other category's <c>CHROMA_CUSTOM</c> list of colours, one per LED;</item>
    /// <item>a flat colour when there is no per-light map or no key frame.</item>
    /// </list>
    /// </summary>
    internal static string EffectBody(string category, int rgb, KeyFrame? keys)
    {
        var map = MapOf(category);
        // A null category, a map that is not per light, or a null or empty key frame all give the
        // flat body.
        if (map == null || !map.PerLight || keys == null || keys.IsEmpty) return StaticBody(rgb);

        // Canvas and KeyboardBody read colors[i] as the colour of map.Lights[i], so this array
        // must not be longer than map.Lights. The colours and the fill stay RGB until a body
        // converts them.
        var colors = LightRenderer.Render(map, rgb, keys);
        int fill = LightRenderer.Fill(rgb, keys);
        // Only these three categories are grids; headset, mousepad and Chroma Link fall through to
        // the list.
        return category switch
        {
            "keyboard" => KeyboardBody(map, colors, fill),
            "mouse" => GridBody("CHROMA_CUSTOM2", map, colors, fill, MouseRows, MouseColumns),
            "keypad" => GridBody("CHROMA_CUSTOM", map, colors, fill, KeypadRows, KeypadColumns),
            _ => ListBody(colors),
        };
    }

    private static string KeyboardBody(LightMap map, int[] colors, int fill)
    {
        // "color" is the whole grid; "key" gives each key's cell its colour with the key flag set.
        var rows = Canvas(map, colors, fill, KeyboardRows * KeyboardColumns);
        // Cells left at 0 carry no flag bit, so only key cells get a per-key colour.
        var byKey = new int[rows.Length];
        var keyCells = s_keyCells.Value;
        for (int i = 0; i < colors.Length; i++)
        {
            int cell = map.Lights[i].Address;
            // Lights off the key cells, such as the logo and media lights, show only through the
            // "color" grid.
            if (keyCells.Contains(cell)) byKey[cell] = KeyFlag | ToBgr(colors[i]);
        }
        // Two 132-cell grids of numbers up to 8 digits come to about 2,400 characters, so 4096
        // avoids regrowth.
        var sb = new StringBuilder(4096);
        sb.Append("{\"effect\":\"CHROMA_CUSTOM_KEY\",\"param\":{\"color\":");
        AppendGrid(sb, rows, KeyboardRows, KeyboardColumns);
        sb.Append(",\"key\":");
        AppendGrid(sb, byKey, KeyboardRows, KeyboardColumns);
        sb.Append("}}");
        return sb.ToString();
    }

    private static string GridBody(string effect, LightMap map, int[] colors, int fill, int rows, int columns)
    {
        var sb = new StringBuilder(1024);
        // Unlike the keyboard body, "param" here is the grid itself, not an object.
        sb.Append("{\"effect\":\"").Append(effect).Append("\",\"param\":");
        AppendGrid(sb, Canvas(map, colors, fill, rows * columns), rows, columns);
        sb.Append('}');
        return sb.ToString();
    }

    private static string ListBody(int[] colors)
    {
        var sb = new StringBuilder(256);
        sb.Append("{\"effect\":\"CHROMA_CUSTOM\",\"param\":[");
        // For a Zones map the address equals the index, so list position i is LED i.
        for (int i = 0; i < colors.Length; i++)
        {
            if (i > 0) sb.Append(',');
            sb.Append(ToBgr(colors[i]).ToString(CultureInfo.InvariantCulture));
        }
        sb.Append("]}");
        return sb.ToString();
    }

    /// <summary>Every cell the map addresses takes its Light's colour, every other the fill.</summary>
    private static int[] Canvas(LightMap map, int[] colors, int fill, int cells)
    {
        var grid = new int[cells];
        // The fill is converted once, and every cell no light addresses keeps it.
        Array.Fill(grid, ToBgr(fill));
        // Every address must be below cells. If two lights share an address, the later one's
        // colour stays.
        for (int i = 0; i < colors.Length; i++) grid[map.Lights[i].Address] = ToBgr(colors[i]);
        return grid;
    }

    /// <summary><c>[[0,1,...],[22,23,...],...]</c>, the grid as JSON rows of cells.</summary>
    private static void AppendGrid(StringBuilder sb, int[] cells, int rows, int columns)
    {
        // cells must hold at least rows × columns entries, read row-major: row r, column c is
        // cells[r × columns + c].
        sb.Append('[');
        for (int r = 0; r < rows; r++)
        {
            if (r > 0) sb.Append(',');
            sb.Append('[');
            for (int c = 0; c < columns; c++)
            {
                if (c > 0) sb.Append(',');
                // The invariant culture keeps the number text independent of the thread's culture.
                sb.Append(cells[r * columns + c].ToString(CultureInfo.InvariantCulture));
            }
            sb.Append(']');
        }
        sb.Append(']');
    }

    private static IReadOnlyList<LightInfo> KeyboardLights()
    {
        var lights = new List<LightInfo>(KeyboardKeys.Length + 1);
        foreach (var k in KeyboardKeys)
        {
            int cell = KeyboardCell(k.Code);
            if (k.Synapse != 0)
            {
                lights.Add(new LightInfo(cell, LightKind.Key, k.Synapse, LightKeySource.Vendor));
            }
            else if (k.Name == "RZKEY_FN")
            {
                lights.Add(new LightInfo(cell, LightKind.Other, 0, LightKeySource.Vendor) { Label = LightLabel.Fn });
            }
            else if (k.Name.StartsWith("RZKEY_MACRO", StringComparison.Ordinal))
            {
                // The number is the name's last character, so MACRO1 to MACRO5 give 1 to 5. Only
                // single digits come out right.
                lights.Add(new LightInfo(cell, LightKind.Other, 0, LightKeySource.Vendor) { Label = LightLabel.MacroKey, LabelNumber = k.Name[^1] - '0' });
            }
            else
            {
                // This is thrown during the lazy map build, so one bad table entry makes every
                // later MapOf call fail.
                throw new InvalidOperationException("RZKEY without a light: " + k.Name);
            }
        }
        // These three are added apart from KeyboardKeys, so they are not key cells and get no
        // "key" entry.
        lights.Add(new LightInfo(KeyboardCell(KeyboardLogo), LightKind.Logo, 0, LightKeySource.None));
        lights.Add(new LightInfo(KeyboardCell(PreviousTrack), LightKind.Other, 0, LightKeySource.Vendor) { Label = LightLabel.Previous });
        lights.Add(new LightInfo(KeyboardCell(PlayPause), LightKind.Other, 0, LightKeySource.Vendor) { Label = LightLabel.PlayPause });
        // Sorting puts the lights in cell order, not table order. RZKEY_ESC at cell 1 precedes
        // RZKEY_F1 at cell 3, and RZKEY_MACRO1 at cell 22 precedes RZKEY_OEM_1 at 23; colors[i] in
        // the bodies pairs with this order.
        lights.Sort((a, b) => a.Address.CompareTo(b.Address));
        return lights;
    }

    private static IReadOnlyList<LightInfo> MouseLights()
    {
        var lights = new List<LightInfo>(MouseLeds.Length);
        foreach (var led in MouseLeds)
        {
            int cell = MouseCell(led.Cell);
            lights.Add(led.Name switch
            {
                "RZLED2_SCROLLWHEEL" => new LightInfo(cell, LightKind.Zone, 0, LightKeySource.None) { Zone = 1 },
                "RZLED2_BACKLIGHT" => new LightInfo(cell, LightKind.Zone, 0, LightKeySource.None) { Zone = 2 },
                "RZLED2_LOGO" => new LightInfo(cell, LightKind.Logo, 0, LightKeySource.None),
                _ => new LightInfo(cell, LightKind.Edge, 0, LightKeySource.None),
            });
        }
        // For example, RZLED2_LEFT_SIDE1 at cell 7 sorts before RZLED2_SCROLLWHEEL at cell 17.
        lights.Sort((a, b) => a.Address.CompareTo(b.Address));
        return lights;
    }

    private static IReadOnlyList<LightInfo> Zones(int count)
    {
        var lights = new LightInfo[count];
        // Address is the 0-based index and Zone is 1-based. For the keypad, zone 7 has address 6,
        // which is row 1, column 1 of the 5-wide grid.
        for (int z = 0; z < count; z++) lights[z] = new LightInfo(z, LightKind.Zone, 0, LightKeySource.None) { Zone = z + 1 };
        return lights;
    }
}
