using System.Linq;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// SteelSeries Apex layouts and SKUs. Layout data is from OpenRGB, commit
/// see <see cref="OpenRgbCommit"/>.
/// </summary>
internal static class SteelSeriesApexLayouts
{
    /// <summary>Device rows — from OpenRGB <c>SteelSeriesApexController::RowCount</c>.</summary>
    internal const int Rows = 6;

    /// <summary>Device columns — from OpenRGB <c>SteelSeriesApexController::ColCount</c>.</summary>
    internal const int Columns = 22;

    /// <summary>
    /// The key code the Fn light is reported under.
    /// </summary>
    internal const byte FnCode = 240;

    /// <summary>
    /// The key code the play/pause light is reported under.
    /// </summary>
    internal const byte PlayPauseCode = 251;

    /// <summary>The Apex 3 TKL — <c>APEX_3_TKL</c>, presumed US.</summary>
    internal const string TklUsSku = "64865";

    /// <summary>
    /// The command byte of the serial probe.
    /// </summary>
    internal const byte SerialCommand = 0xFF;

    /// <summary>
    /// The command byte of the region query, which a region reply starts with.
    /// </summary>
    internal const byte RegionCommand = 0xF5;

    /// <summary>
    /// OpenRGB commit the layout and SKU tables were taken from — <see cref="Skus"/> and
    /// <see cref="Grid"/> below.
    /// </summary>
    internal const string OpenRgbCommit = "b9d903b544a40486709c4ca097d0b234b617db9c";

    /// <summary>
    /// Tkl and Mini name the cut applied when the SKU gives no layout of its own: TklUs and MiniUs.
    /// </summary>
    internal enum Form
    {
        /// <summary>The full-size board — the grid as it stands.</summary>
        Full,

        Tkl,
        Mini,
    }

    /// <summary>
    /// The layout's region codes as a <c>6 × 22</c> grid — <c>-1</c> for the slots that stay dark.
    /// </summary>
    /// <param name="sku">
    /// The SKU the firmware named, or <see langword="null"/> when the device never spoke for itself.
    /// </param>
    internal static sbyte[] Grid(string? sku, Form form)
    {
        // Apply writes into the grid it is given, so patching Ansi directly would change the base
        // for every later call.
        var grid = (sbyte[])Ansi.Clone();
        // This shape is used when the SKU is null or has no row in Skus.
        Patch[]? fallback = form switch
        {
            Form.Tkl => TklUs,
            Form.Mini => MiniUs,
            _ => null,
        };
        var entry = (Patch[]?)null;
        if (sku != null)
        {
            // The first matching row wins, so a duplicated SKU only ever uses its first row.
            foreach (var (known, layout, extra) in Skus)
            {
                if (known != sku)
                {
                    continue;
                }
                // A matched row replaces the model's shape even when its layout is null, so a
                // full-grid SKU stays full on a TKL model.
                fallback = layout;
                entry = extra;
                break;
            }
        }
        // The extra patch goes on after the layout so its values win on any slot both touch.
        Apply(grid, fallback);
        Apply(grid, entry);
        return grid;
    }

    private static void Apply(sbyte[] grid, Patch[]? patch)
    {
        // A null patch leaves the grid as it is.
        if (patch == null)
        {
            return;
        }
        foreach (var (row, column, value) in patch)
        {
            // Slots are row-major, so (2, 14) lands at 2 × 22 + 14 = 58. Values must lie in
            // -1..111 to fit an sbyte and index Keys.
            grid[row * Columns + column] = (sbyte)value;
        }
    }

    /// <summary>Whether the SKU has its own row in <see cref="Skus"/>.</summary>
    internal static bool Knows(string? sku) => sku != null && System.Array.Exists(Skus, row => row.Sku == sku);

    /// <summary>
    /// The lights of a grid, in the grid's order, skipping the dark slots.
    /// </summary>
    internal static System.Collections.Generic.IReadOnlyList<LightInfo> Lights(sbyte[] grid) =>
        [.. grid.Where(column => column >= 0).Select(column => Light(Keys[column]))];

    /// <summary>
    /// The M750's lights, each addressed by its position in <see cref="M750"/>.
    /// </summary>
    internal static System.Collections.Generic.IReadOnlyList<LightInfo> M750Lights()
    {
        // Unlike Lights, each light keeps its raw table position as its address, so the dark slots
        // leave holes in the numbering.
        var lights = new System.Collections.Generic.List<LightInfo>();
        for (var i = 0; i < M750.Length; i++)
        {
            if (M750[i] < 0)
            {
                continue;
            }
            var light = Light(Keys[M750[i]]);
            // For example, index 3 is -1, so the lights run 0, 1, 2, then 4.
            light.Address = i;
            lights.Add(light);
        }
        return lights;
    }

    /// <summary>
    /// Fn and play/pause have no standard key code of their own, so they are marked Other with no
    /// key source. Every other code doubles as its own key.
    /// </summary>
    internal static LightInfo Light(byte code) => code switch
    {
        FnCode => new(code, LightKind.Other, 0, LightKeySource.None) { Label = LightLabel.Fn },
        PlayPauseCode => new(code, LightKind.Other, 0, LightKeySource.None) { Label = LightLabel.PlayPause },
        _ => new(code, LightKind.Key, code, LightKeySource.Vendor),
    };

    /// <summary>
    /// The SKU a model always reports, or <see langword="null"/> when the PID leaves its name to the device.
    /// </summary>
    internal static string? FixedSku(ushort productId) => productId switch
    {
        0x1634 => "64847", // Apex 5 TKL
        0x1620 => "64837", // Apex Pro Mini
        0x1628 or 0x1630 or 0x1632 or 0x1644 or 0x1646 => TklUsSku,
        _ => null,
    };

    /// <summary>The shape a model's grid is cut to.</summary>
    internal static Form FormOf(ushort productId) => productId switch
    {
        0x1610 or 0x1612 or 0x161C or 0x1640 => Form.Full,
        0x1620 => Form.Mini,
        _ => Form.Tkl, // every other model
    };

    /// <summary>
    /// Models whose SKU is read with the serial probe.
    /// </summary>
    internal static bool AsksSerial(ushort productId) => productId switch
    {
        0x1610 or 0x1612 or 0x1614 or 0x1618 or 0x161C or 0x1640 => true,
        _ => false,
    };

    /// <summary>Models whose SKU is read with the region query.</summary>
    internal static bool AsksRegion(ushort productId) => productId == 0x1642;

    /// <summary>
    /// The SKU a serial reply starts with — five ASCII digits, or <see langword="null"/> when
    /// the reply holds none.
    /// </summary>
    internal static string? SkuOfSerial(System.ReadOnlySpan<byte> reply)
    {
        // Fewer than five bytes cannot hold a SKU.
        if (reply.Length < 5)
        {
            return null;
        }
        var sku = new char[5];
        for (var i = 0; i < 5; i++)
        {
            // Any non-digit among the first five bytes rejects the whole reply. Bytes after the
            // fifth are ignored.
            if (reply[i] is < (byte)'0' or > (byte)'9')
            {
                return null;
            }
            sku[i] = (char)reply[i];
        }
        return new(sku);
    }

    /// <summary>
    /// The SKU behind a region reply — octet 2 numbers the firmware's keyboard configs.
    /// </summary>
    internal static string? SkuOfRegion(System.ReadOnlySpan<byte> reply)
    {
        // A reply must echo the query's command byte. Octet 1 is not read.
        if (reply.Length < 3 || reply[0] != RegionCommand)
        {
            return null;
        }
        // An unlisted config gives null. 64741 and 64744 have no row in Skus, so those boards get
        // their model's shape with no extra patch.
        return reply[2] switch
        {
            0x01 => "64740", // US
            0x03 => "64741", // UK
            0x04 => "64743", // Canada, French
            0x06 => "64744", // Japan with kanji
            0x0A => "64742", // Germany
            0x0D => "64745", // Japan with katakana
            _ => null,
        };
    }

    /// <summary>
    /// The whole key table — a grid value is an index into it, and the byte there is the light's
    /// key code.
    /// </summary>
    internal static readonly byte[] Keys = [
    4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, // 0-25, A-Z
    30, 31, 32, 33, 34, 35, 36, 37, 38, 39, // 26-35, 1-0
    40, 41, 42, 43, 44, 45, 46, 47, 48, // 36-44, Enter to ]
    50, 51, 52, 53, 54, 55, 56, 57, // 45-52, non-US # to Caps Lock
    58, 59, 60, 61, 62, 63, 64, 65, 66, 67, 68, 69, // 53-64, F1-F12
    70, 71, 72, 73, 74, 75, 76, 77, 78, // 65-73, Print Screen to Page Down
    79, 80, 81, 82, // 74-77, arrows
    100, // 78, non-US backslash
    224, 225, 226, 227, 228, 229, 230, 231, // 79-86, modifiers
    FnCode, // 87
    49, // 88, backslash
    135, 136, 137, 138, 139, // 89-93, international keys
    83, 84, 85, 86, 87, 88, 89, 90, 91, 92, 93, 94, 95, 96, 97, 98, 99, // 94-110, keypad
    PlayPauseCode, // 111
    ];

    /// <summary>
    /// OpenRGB's ANSI table, as a <c>6 × 22</c> grid — the 64660's layout, and the base every
    /// other layout is patched from.
    /// </summary>
    /// <remarks>
    /// A <c>-1</c> slot takes no colour.
    /// </remarks>
    internal static readonly sbyte[] Ansi = [
        37, -1, 53, 54, 55, 56, -1, 57, 58, 59, 60, 61, 62, 63, 64, 65, 66, 67, -1, -1, -1, -1,
        48, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 41, 42, 38, -1, 68, 69, 70, 94, 95, 96, 97,
        39, -1, 16, 22, 4, 17, 19, 24, 20, 8, 14, 15, 43, 44, 88, 71, 72, 73, 106, 107, 108, 98,
        52, -1, 0, 18, 3, 5, 6, 7, 9, 10, 11, 46, 47, 36, -1, -1, -1, -1, 103, 104, 105, -1,
        80, -1, 25, 23, 2, 21, 1, 13, 12, 49, 50, 51, 84, -1, -1, -1, 77, -1, 100, 101, 102, 99,
        79, 82, 81, -1, -1, -1, -1, 40, -1, -1, -1, 85, 86, 87, 83, 75, 76, 74, 109, -1, 110, -1,
    ];

    /// One grid slot's override: <c>-1</c> darkens it, otherwise the value is a <see cref="Keys"/> index.
    internal readonly record struct Patch(int Row, int Column, int Value);

    /// <summary>
    /// The overrides that cut the full grid down to the US TKL.
    /// </summary>
    internal static readonly Patch[] TklUs = [
        new(0, 15, -1), new(0, 16, -1), new(0, 17, 111), // play/pause in the Pause slot
        new(1, 18, -1), new(1, 19, -1), new(1, 20, -1), new(1, 21, -1),
        new(2, 18, -1), new(2, 19, -1), new(2, 20, -1), new(2, 21, -1),
        new(3, 18, -1), new(3, 19, -1), new(3, 20, -1),
        new(4, 18, -1), new(4, 19, -1), new(4, 20, -1), new(4, 21, -1),
        new(5, 18, -1), new(5, 20, -1),
    ];

    /// <summary>
    /// This table darkens the whole top row, including slots already -1, and moves Esc (index 37)
    /// onto the grave slot at row 1, column 0.
    /// </summary>
    internal static readonly Patch[] MiniUs = [
        new(0, 0, -1), new(0, 2, -1), new(0, 3, -1), new(0, 4, -1), new(0, 5, -1), // gaps
        new(0, 7, -1), new(0, 8, -1), new(0, 9, -1), new(0, 10, -1), new(0, 11, -1), new(0, 12, -1),
        new(0, 13, -1), new(0, 14, -1), new(0, 15, -1), new(0, 16, -1), new(0, 17, -1),
        new(1, 0, 37), // Esc on the grave key
        new(1, 15, -1), new(1, 16, -1), new(1, 17, -1), new(1, 18, -1), new(1, 19, -1), new(1, 20, -1), new(1, 21, -1),
        new(2, 15, -1), new(2, 16, -1), new(2, 17, -1), new(2, 18, -1), new(2, 19, -1), new(2, 20, -1), new(2, 21, -1),
        new(3, 18, -1), new(3, 19, -1), new(3, 20, -1),
        new(4, 16, -1), new(4, 18, -1), new(4, 19, -1), new(4, 20, -1), new(4, 21, -1),
        new(5, 15, -1), new(5, 16, -1), new(5, 17, -1), new(5, 18, -1), new(5, 20, -1),
    ];

    /// <summary>
    /// Each entry is a Keys index. Enter (36) moves into the ANSI backslash slot, non-US # (45)
    /// takes the ANSI Enter slot, and non-US backslash (78) lights row 4, column 1, which is dark
    /// in ANSI.
    /// </summary>
    internal static readonly Patch[] Iso = [
        new(2, 14, 36), // NON_US_KEY_1 <- ENTER
        new(3, 13, 45), // NON_US_KEY_2 <- non-US #
        new(4, 1, 78),  // NON_US_KEY_3 <- non-US backslash
    ];

    /// <summary>
    /// This table is applied only as an extra, after the layout. It reuses the ISO Enter and non-US
    /// # moves and places the international keys (89-93).
    /// </summary>
    internal static readonly Patch[] Jp = [
        new(1, 13, 91), new(1, 14, 38),
        new(2, 14, 36),
        new(3, 13, 45),
        new(4, 12, 89), new(4, 13, 84),
        new(5, 3, 93), new(5, 10, 92), new(5, 11, 90), new(5, 12, 85),
    ];

    /// <summary>
    /// The firmware's SKU → layout table — every entry of OpenRGB's <c>skus[]</c> that names a shape
    /// of ours.
    /// </summary>
    /// <remarks>
    /// An entry with no layout keeps the full grid. An unknown SKU falls back to the shape of its model.
    /// </remarks>
    internal static readonly (string Sku, Patch[]? Layout, Patch[]? Extra)[] Skus = [
        ("64660", null, null),
        ("64740", TklUs, null), // US
        ("64742", TklUs, Iso), // Germany
        ("64743", TklUs, Iso), // Canada, French
        ("64745", TklUs, Jp), // Japan with katakana
        ("64871", TklUs, null),
        ("64913", MiniUs, null),
        ("64856", TklUs, null),
        ("64865", TklUs, null), // Apex 3 TKL — the US TKL, presumed
        ("64820", MiniUs, null),
        ("64842", MiniUs, null),
        ("64739", TklUs, Iso),
        ("64738", TklUs, Iso),
        ("64737", TklUs, Jp),
        ("64734", TklUs, null),
        ("64631", null, Iso),
        ("64634", null, Iso),
        ("64629", null, Jp),
        ("64847", TklUs, null), // Apex 5 TKL
        ("64848", TklUs, Iso),
        ("64849", TklUs, Iso),
        ("64837", MiniUs, null), // Apex Pro Mini
        ("64646", TklUs, null),
        ("64758", TklUs, null),
        ("64747", TklUs, null),
        ("64652", TklUs, Iso),
        ("64760", TklUs, Iso),
        ("64749", TklUs, Iso),
        ("64651", TklUs, Iso),
        ("64649", TklUs, Jp),
        ("64756", TklUs, Jp),
        ("64635", null, Iso),
        ("64778", null, Iso),
        ("64788", null, Iso),
        ("64641", null, Iso),
        ("64775", null, Iso),
        ("64787", null, Iso),
        ("64639", null, Jp),
        ("64772", null, Jp),
        ("64534", null, Iso),
        ("64537", null, Jp),
        ("64533", null, Iso),
    ];

    /// <summary>
    /// The M750's layout table, in the order the light addresses are numbered — <c>-1</c> for
    /// an address with no light.
    /// </summary>
    internal static readonly sbyte[] M750 = [
        79, 82, 81, -1, 40, -1, -1, -1, -1, 85, 86, 87, 83, -1, -1, 75, 76, 74, -1, 109, -1, 110,
        80, 25, 23, 2, 21, 1, 13, 12, 49, 50, 51, -1, 84, -1, -1, -1, 77, -1, 100, 101, 102, 99,
        52, 0, 18, 3, 5, 6, 7, 9, 10, 11, 46, 47, -1, 36, -1, -1, -1, -1, 103, 104, 105, -1,
        39, 16, 22, 4, 17, 19, 24, 20, 8, 14, 15, 43, 44, -1, 88, 71, 72, 73, 106, 107, 108, 98,
        48, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 41, 42, -1, 38, 68, 69, 70, 94, 95, 96, 97,
        37, 53, 54, 55, 56, -1, 57, 58, 59, 60, -1, 61, 62, 63, 64, 65, 66, 67, -1, -1, -1, -1,
    ];
}
