/*
 * Holds a hand-written table of lighting layouts keyed by a 16-bit product id and turns a row into
 * a LightMap when asked. Map finds the row through a dictionary built once from s_rows. It then
 * either composes a key grid with Compose or takes the row's explicit Lights as written, and
 * caches the result per product and keyboard layout in a concurrent dictionary. Compose walks the
 * key grid, names cells through a layout recipe when the row has one, skips addresses the row
 * lists itself, then appends copied cells and the row's own lights.
 */
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Static class with no instance state; its only mutable state is the s_maps cache, which Map fills
/// on demand. s_rows and s_byProductId are built once during type initialization and only read
/// afterwards. s_maps is a ConcurrentDictionary, so Map can be called from several threads at once.
/// Outside code reads the table through Rows, Find, ProductKey, Map and Compose; the factory
/// helpers at the bottom are private and exist so the table can be written compactly.
/// </summary>
internal static class RazerLightTable
{
    // A keyboard row resolves differently by layout, so the cache key has to carry it.
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<
        (ushort Id, KeyboardLayout Region), LightMap> s_maps = new();

    /// <summary>
    /// Internal constant string that other code can read. This class does not parse or compare it;
    /// the free-text Source strings in several rows below quote its first eight characters after
    /// the word "at".
    /// </summary>
    internal const string OpenRgbCommit = "b9d903b544a40486709c4ca097d0b234b617db9c";

    /// <summary>
    /// One entry per product id. PerLed entries list loose lights whose Address is the number
    /// passed to Zone, Logo or Edge, with no grid position. Frame entries describe a Rows by
    /// Columns grid in which cell (r, c) has address r * Columns + c. For example, in the 9 by 22
    /// frame At(Edge(132), 6, 0) gives 6 * 22 + 0 = 132. Entries that set KeyRows and KeyColumns
    /// get a generated key grid from Compose, and KeyboardRecipe, when set, names those keys.
    /// KeyBase and DeviceColumns re-fold the grid onto the frame. Lights always override and add to
    /// the generated cells.
    /// </summary>
    private static readonly RazerLightRow[] s_rows =
    [
        new() { ProductId = 0x0037, Plan = RazerLightPlan.PerLed,
            Lights = [Zone(1, 1), Logo(0x04)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },
        new() { ProductId = 0x003E, Plan = RazerLightPlan.PerLed,
            Lights = [Zone(1, 1), Zone(5, 2)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },
        new() { ProductId = 0x003F, Plan = RazerLightPlan.PerLed,
            Lights = [Zone(1, 1), Zone(5, 2)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },
        new() { ProductId = 0x0043, Plan = RazerLightPlan.PerLed,
            Lights = [Zone(1, 1), Logo(0x04)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },

        new() { ProductId = 0x0044, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 15,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14)],
            Source = "OpenRGB RazerDevices.cpp:6693 at b9d903b5" },

        new() { ProductId = 0x0045, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 15,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14)],
            Source = "OpenRGB RazerDevices.cpp:6729 at b9d903b5" },

        new() { ProductId = 0x0046, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 16,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Logo(14), Zone(15, 1)],
            Source = "OpenRGB RazerDevices.cpp:6971 at b9d903b5" },

        new() { ProductId = 0x004c, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 21,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14), Edge(15),
                Edge(16), Edge(17), Edge(18), Logo(19), Zone(20, 1)],
            Source = "OpenRGB RazerDevices.cpp:6153 at b9d903b5" },

        new() { ProductId = 0x0050, Plan = RazerLightPlan.PerLed,
            Lights = [Zone(5, 1), Logo(0x04), Zone(1, 2)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },

        new() { ProductId = 0x0053, Plan = RazerLightPlan.PerLed,
            Lights = [Zone(5, 1), Logo(0x04), Zone(1, 2)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },

        new() { ProductId = 0x0054, Plan = RazerLightPlan.PerLed,
            Lights = [Zone(1, 1), Logo(0x04)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },

        new() { ProductId = 0x0059, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 16,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Logo(14), Zone(15, 1)],
            Source = "OpenRGB RazerDevices.cpp:6225 at b9d903b5" },

        new() { ProductId = 0x005a, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 16,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Logo(14), Zone(15, 1)],
            Source = "OpenRGB RazerDevices.cpp:6297 at b9d903b5" },

        new() { ProductId = 0x005b, Plan = RazerLightPlan.PerLed,
            Lights = [Zone(1, 1), Logo(0x04)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },

        new() { ProductId = 0x005c, Plan = RazerLightPlan.PerLed,
            Lights = [Logo(0x04), Zone(1, 1)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },

        new() { ProductId = 0x0060, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 16,
            Lights = [Zone(0, 1), Logo(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14), Edge(15)],
            Source = "OpenRGB RazerDevices.cpp:6513 at b9d903b5" },

        new() { ProductId = 0x0064, Plan = RazerLightPlan.PerLed,
            Lights = [Logo(0x04), Zone(1, 1)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },

        new() { ProductId = 0x0067, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 3,
            Lights = [Zone(0, 1), Logo(1), Zone(2, 2)],
            Source = "OpenRGB RazerDevices.cpp:7320 at b9d903b5" },

        new() { ProductId = 0x0068, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 14,
            Lights = [Zone(0, 1), Logo(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7), Edge(8),
                Edge(9), Edge(10), Edge(11), Edge(12), Edge(13)],
            Source = "OpenRGB RazerDevices.cpp:8032 at b9d903b5" },

        new() { ProductId = 0x0069, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 2,
            Lights = [Zone(0, 1), Logo(1)],
            Source = "OpenRGB RazerDevices.cpp:7020 at b9d903b5" },

        new() { ProductId = 0x006c, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 20,
            Lights = [Zone(0, 1), Logo(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14), Edge(15),
                Edge(16), Edge(17), Edge(18), Edge(19)],
            Source = "OpenRGB RazerDevices.cpp:6899 at b9d903b5" },

        new() { ProductId = 0x006e, Plan = RazerLightPlan.PerLed,
            Lights = [Logo(0x04), Zone(1, 1)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },

        new() { ProductId = 0x006f, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 16,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Logo(14), Zone(15, 1)],
            Source = "OpenRGB RazerDevices.cpp:6441 at b9d903b5" },

        new() { ProductId = 0x0070, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 16,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Logo(14), Zone(15, 1)],
            Source = "OpenRGB RazerDevices.cpp:6369 at b9d903b5" },

        new() { ProductId = 0x0071, Plan = RazerLightPlan.PerLed,
            Lights = [Logo(0x04), Zone(1, 1)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },

        new() { ProductId = 0x0072, Plan = RazerLightPlan.PerLed,
            Lights = [Logo(0x04), Zone(1, 1)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },

        new() { ProductId = 0x0073, Plan = RazerLightPlan.PerLed,
            Lights = [Logo(0x04), Zone(1, 1)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },

        new() { ProductId = 0x0084, Plan = RazerLightPlan.PerLed,
            Lights = [Logo(0x04), Zone(1, 1)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },

        new() { ProductId = 0x0085, Plan = RazerLightPlan.PerLed,
            Lights = [Logo(0x04), Zone(1, 1)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },

        new() { ProductId = 0x0086, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 14,
            Lights = [Zone(0, 1), Logo(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7), Edge(8),
                Edge(9), Edge(10), Edge(11), Edge(12), Edge(13)],
            Source = "OpenRGB RazerDevices.cpp:4746 at b9d903b5" },

        new() { ProductId = 0x0088, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 14,
            Lights = [Zone(0, 1), Logo(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7), Edge(8),
                Edge(9), Edge(10), Edge(11), Edge(12), Edge(13)],
            Source = "OpenRGB RazerDevices.cpp:4818 at b9d903b5" },

        new() { ProductId = 0x008d, Plan = RazerLightPlan.PerLed,
            Lights = [Logo(0x04), Zone(1, 1), Edge(16)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },

        new() { ProductId = 0x008f, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 3,
            Lights = [Zone(0, 1), Logo(1), Zone(2, 2)],
            Source = "OpenRGB RazerDevices.cpp:7380 at b9d903b5" },

        new() { ProductId = 0x0090, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 3,
            Lights = [Zone(0, 1), Logo(1), Zone(2, 2)],
            Source = "OpenRGB RazerDevices.cpp:7401 at b9d903b5" },

        new() { ProductId = 0x0093, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 3,
            Lights = [Logo(0), Zone(1, 1), Zone(2, 2)],
            Source = "OpenRGB RazerDevices.cpp:7140 at b9d903b5" },

        new() { ProductId = 0x0096, Plan = RazerLightPlan.PerLed,
            Lights = [Zone(1, 1), Edge(17)],
            Source = "openrazer LED IDs, razercommon.h:37-48" },

        new() { ProductId = 0x0098, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 2,
            Lights = [Logo(0), Zone(1, 1)],
            Source = "OpenRGB RazerDevices.cpp:5889 at b9d903b5" },

        new() { ProductId = 0x0099, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 11,
            Lights = [Logo(0), Zone(1, 1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7), Edge(8),
                Edge(9), Edge(10)],
            Source = "OpenRGB RazerDevices.cpp:4926 at b9d903b5" },

        new() { ProductId = 0x00a4, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 9,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7), Edge(8)],
            Source = "OpenRGB RazerDevices.cpp:9455 at b9d903b5" },

        new() { ProductId = 0x00a7, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 3,
            Lights = [Logo(0), Zone(1, 1)],
            Source = "OpenRGB RazerDevices.cpp:7449 at b9d903b5" },

        new() { ProductId = 0x00a8, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 3,
            Lights = [Logo(0), Zone(1, 1)],
            Source = "OpenRGB RazerDevices.cpp:7470 at b9d903b5" },

        new() { ProductId = 0x00aa, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 13,
            Lights = [Zone(0, 1), Logo(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12)],
            Source = "OpenRGB RazerDevices.cpp:5046 at b9d903b5" },

        new() { ProductId = 0x00ab, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 13,
            Lights = [Zone(0, 1), Logo(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12)],
            Source = "OpenRGB RazerDevices.cpp:5106 at b9d903b5" },

        new() { ProductId = 0x00af, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 11,
            Lights = [Logo(0), Zone(1, 1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10)],
            Source = "OpenRGB RazerDevices.cpp:5637 at b9d903b5" },

        new() { ProductId = 0x00b0, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 11,
            Lights = [Logo(0), Zone(1, 1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10)],
            Source = "OpenRGB RazerDevices.cpp:5697 at b9d903b5" },

        new() { ProductId = 0x00cb, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 11,
            Lights = [Logo(0), Zone(1, 1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10)],
            Source = "OpenRGB RazerDevices.cpp:4986 at b9d903b5" },

        new() { ProductId = 0x00cc, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 13,
            Lights = [Logo(0), Zone(1, 1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12)],
            Source = "OpenRGB RazerDevices.cpp:5166 at b9d903b5" },

        new() { ProductId = 0x00cd, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 13,
            Lights = [Logo(0), Zone(1, 1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12)],
            Source = "OpenRGB RazerDevices.cpp:5226 at b9d903b5" },

        new() { ProductId = 0x00d3, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 2,
            Lights = [Zone(0, 1), Zone(1, 2)],
            Source = "openrazer frame of 1 by 2, numbered" },

        new() { ProductId = 0x00d4, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 2,
            Lights = [Zone(0, 1), Zone(1, 2)],
            Source = "openrazer frame of 1 by 2, numbered" },

        new() { ProductId = 0x00d6, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 13,
            Lights = [Zone(0, 1), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6),
                Edge(7), Edge(8), Edge(9), Edge(10), Edge(11)],
            Source = "OpenRGB RazerDevices.cpp:5259 at b9d903b5" },

        new() { ProductId = 0x00d7, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 13,
            Lights = [Zone(0, 1), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6),
                Edge(7), Edge(8), Edge(9), Edge(10), Edge(11)],
            Source = "OpenRGB RazerDevices.cpp:5292 at b9d903b5" },

        new() { ProductId = 0x00e2, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 13,
            Lights = [Logo(0), Zone(1, 1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6)],
            Source = "OpenRGB RazerDevices.cpp:5481 at b9d903b5" },

        new() { ProductId = 0x00e3, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 13,
            Lights = [Logo(0), Zone(1, 1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6)],
            Source = "OpenRGB RazerDevices.cpp:5541 at b9d903b5" },

        new() { ProductId = 0x00e7, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 3,
            Lights = [Logo(0), Zone(1, 1), Zone(2, 2)],
            Source = "OpenRGB RazerDevices.cpp:7526 at b9d903b5" },

        new() { ProductId = 0x00e8, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 3,
            Lights = [Logo(0), Zone(1, 1), Zone(2, 2)],
            Source = "OpenRGB RazerDevices.cpp:7547 at b9d903b5" },

        new() { ProductId = 0x0203, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_blackwidow_chroma_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:1335 at b9d903b5" },

        new() { ProductId = 0x0204, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 12,
            Lights = [Zone(0, 1), Zone(1, 2), Zone(2, 3), Zone(3, 4), Zone(4, 5), Zone(5, 6),
                Zone(6, 7), Zone(7, 8), Zone(8, 9), Zone(9, 10), Zone(10, 11), Zone(11, 12)],
            Source = "OpenRGB RazerDevices.cpp:2624 at b9d903b5" },

        new() { ProductId = 0x0205, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_blade_stealth_2016_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "OpenRGB RazerDevices.cpp:4262 at b9d903b5" },

        new() { ProductId = 0x0207, Plan = RazerLightPlan.Frame, Rows = 5, Columns = 22,
            Lights = [Key(23), Key(24), Key(25), Key(26), Key(27),
                Key(45), Key(46), Key(47), Key(48), Key(49),
                Key(67), Key(68), Key(69), Key(70), Key(71),
                Key(89), Key(91), Key(92), Key(93), Key(94)],
            Source = "OpenRGB RazerDevices.cpp:7815 at b9d903b5" },

        new() { ProductId = 0x0209, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_blackwidow_chroma_te_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:1407 at b9d903b5" },

        new() { ProductId = 0x020f, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "OpenRGB RazerDevices.cpp:3255 at b9d903b5" },

        new() { ProductId = 0x0210, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 25,
            KeyBase = 0, KeyRows = 6, KeyColumns = 25, DeviceColumns = 25,
            Lights = [
                At(Named(2, 0x29), 0, 2), At(Named(3, 0x3a), 0, 3), At(Named(4, 0x3b), 0, 4),
                At(Named(5, 0x3c), 0, 5), At(Named(6, 0x3d), 0, 6), At(Named(7, 0x3e), 0, 7),
                At(Named(8, 0x3f), 0, 8), At(Named(9, 0x40), 0, 9), At(Named(10, 0x41), 0, 10),
                At(Named(11, 0x42), 0, 11), At(Named(12, 0x43), 0, 12), At(Named(13, 0x44), 0, 13),
                At(Named(14, 0x45), 0, 14), At(Named(15, 0x49), 0, 15), At(Named(17, 0x4c), 0, 17),
                At(Labeled(19, LightLabel.Previous), 0, 19), At(Labeled(20, LightLabel.Next), 0, 20),
                At(Labeled(23, LightLabel.PlayPause), 0, 23), At(Labeled(24, LightLabel.Mute), 0, 24),

                At(Named(0x1b, 0x35), 1, 2), At(Named(0x1c, 0x1e), 1, 3), At(Named(0x1d, 0x1f), 1, 4),
                At(Named(0x1e, 0x20), 1, 5), At(Named(0x1f, 0x21), 1, 6), At(Named(0x20, 0x22), 1, 7),
                At(Named(0x21, 0x23), 1, 8), At(Named(0x22, 0x24), 1, 9), At(Named(0x23, 0x25), 1, 10),
                At(Named(0x24, 0x26), 1, 11), At(Named(0x25, 0x27), 1, 12), At(Named(0x26, 0x2d), 1, 13),
                At(Named(0x27, 0x2e), 1, 14), At(Named(0x28, 0x2a), 1, 15), At(Named(0x29, 0x2a), 1, 16),
                At(Named(0x2a, 0x2a), 1, 17), At(Named(0x2b, 0x2a), 1, 18),

                At(Named(0x34, 0x2b), 2, 2), At(Named(0x35, 0x2b), 2, 3), At(Named(0x36, 0x14), 2, 4),
                At(Named(0x37, 0x1a), 2, 5), At(Named(0x38, 0x08), 2, 6), At(Named(0x39, 0x15), 2, 7),
                At(Named(0x3a, 0x17), 2, 8), At(Named(0x3b, 0x1c), 2, 9), At(Named(0x3c, 0x18), 2, 10),
                At(Named(0x3d, 0x0c), 2, 11), At(Named(0x3e, 0x12), 2, 12), At(Named(0x3f, 0x13), 2, 13),
                At(Named(0x40, 0x2f), 2, 14), At(Named(0x41, 0x30), 2, 15), At(Named(0x42, 0x31), 2, 16),
                At(Named(0x43, 0x31), 2, 17),

                At(Named(0x4c, 0x39), 3, 1), At(Named(0x4d, 0x39), 3, 2), At(Named(0x4e, 0x39), 3, 3),
                At(Named(0x4f, 0x04), 3, 4), At(Named(0x50, 0x16), 3, 5), At(Named(0x51, 0x07), 3, 6),
                At(Named(0x52, 0x09), 3, 7), At(Named(0x53, 0x0a), 3, 8), At(Named(0x54, 0x0b), 3, 9),
                At(Named(0x55, 0x0d), 3, 10), At(Named(0x56, 0x0e), 3, 11), At(Named(0x57, 0x0f), 3, 12),
                At(Named(0x58, 0x33), 3, 13), At(Named(0x59, 0x34), 3, 14),

                At(Named(0x5a, 0x28), 3, 15), At(Named(0x5b, 0x28), 3, 16), At(Named(0x5c, 0x28), 3, 17),
                At(Named(0x5d, 0x28), 3, 18),

                At(Named(0x64, 0xe1), 4, 0), At(Named(0x65, 0xe1), 4, 1),
                At(Named(0x66, 0xe1), 4, 2), At(Named(0x67, 0xe1), 4, 3), At(Named(0x68, 0x1d), 4, 4),
                At(Named(0x69, 0x1b), 4, 5), At(Named(0x6a, 0x06), 4, 6), At(Named(0x6b, 0x19), 4, 7),
                At(Named(0x6c, 0x05), 4, 8), At(Named(0x6d, 0x11), 4, 9), At(Named(0x6e, 0x10), 4, 10),
                At(Named(0x6f, 0x36), 4, 11), At(Named(0x70, 0x37), 4, 12), At(Named(0x71, 0x38), 4, 13),
                At(Named(0x72, 0x52), 4, 14), At(Named(0x73, 0xe5), 4, 15),
                At(Named(0x74, 0xe5), 4, 16), At(Named(0x75, 0xe5), 4, 17), At(Named(0x76, 0xe5), 4, 18),

                At(Named(0x7e, 0xe0), 5, 1), At(Named(0x81, 0xe3), 5, 4), At(Named(0x82, 0xe2), 5, 5),
                At(Named(0x83, 0x2c), 5, 6), At(Named(0x84, 0x2c), 5, 7), At(Named(0x85, 0x2c), 5, 8),
                At(Named(0x86, 0x2c), 5, 9), At(Named(0x87, 0x2c), 5, 10), At(Named(0x88, 0xe6), 5, 11),
                At(Named(0x89, 0xe4), 5, 12), At(Named(0x8a, 0x50), 5, 13), At(Named(0x8b, 0x51), 5, 14),
                At(Named(0x8c, 0x4f), 5, 15)],
            Source = "OpenRGB RazerDevices.cpp:4011 at b9d903b5, keys from uchroma uchroma/server/data/laptop.yaml ab05c7f, its own key_mapping, one source (Polychromatic has no US map named 'Razer Blade Pro (Late 2016)' or drawn for it)" },

        new() { ProductId = 0x0211, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:1371 at b9d903b5" },

        new() { ProductId = 0x0214, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Lights =
            [
                At(Named(1, 0x29), 0, 1), At(Named(3, 0x3a), 0, 3), At(Named(4, 0x3b), 0, 4),
                At(Named(5, 0x3c), 0, 5), At(Named(6, 0x3d), 0, 6), At(Named(7, 0x3e), 0, 7),
                At(Named(8, 0x3f), 0, 8), At(Named(9, 0x40), 0, 9), At(Named(10, 0x41), 0, 10),
                At(Named(11, 0x42), 0, 11), At(Named(12, 0x43), 0, 12), At(Named(13, 0x44), 0, 13),
                At(Named(14, 0x45), 0, 14), At(Named(15, 0x46), 0, 15), At(Named(16, 0x47), 0, 16),
                At(Named(17, 0x48), 0, 17),

                At(Named(23, 0x35), 1, 1), At(Named(24, 0x1e), 1, 2), At(Named(25, 0x1f), 1, 3),
                At(Named(26, 0x20), 1, 4), At(Named(27, 0x21), 1, 5), At(Named(28, 0x22), 1, 6),
                At(Named(29, 0x23), 1, 7), At(Named(30, 0x24), 1, 8), At(Named(31, 0x25), 1, 9),
                At(Named(32, 0x26), 1, 10), At(Named(33, 0x27), 1, 11), At(Named(34, 0x2d), 1, 12),
                At(Named(35, 0x2e), 1, 13), At(Named(36, 0x2a), 1, 14), At(Named(37, 0x49), 1, 15),
                At(Named(38, 0x4a), 1, 16), At(Named(39, 0x4b), 1, 17),

                At(Named(45, 0x2b), 2, 1), At(Named(46, 0x14), 2, 2), At(Named(47, 0x1a), 2, 3),
                At(Named(48, 0x08), 2, 4), At(Named(49, 0x15), 2, 5), At(Named(50, 0x17), 2, 6),
                At(Named(51, 0x1c), 2, 7), At(Named(52, 0x18), 2, 8), At(Named(53, 0x0c), 2, 9),
                At(Named(54, 0x12), 2, 10), At(Named(55, 0x13), 2, 11), At(Named(56, 0x2f), 2, 12),
                At(Named(57, 0x30), 2, 13), At(Named(58, 0x31), 2, 14), At(Named(59, 0x4c), 2, 15),
                At(Named(60, 0x4d), 2, 16), At(Named(61, 0x4e), 2, 17),

                At(Named(67, 0x39), 3, 1), At(Named(68, 0x04), 3, 2), At(Named(69, 0x16), 3, 3),
                At(Named(70, 0x07), 3, 4), At(Named(71, 0x09), 3, 5), At(Named(72, 0x0a), 3, 6),
                At(Named(73, 0x0b), 3, 7), At(Named(74, 0x0d), 3, 8), At(Named(75, 0x0e), 3, 9),
                At(Named(76, 0x0f), 3, 10), At(Named(77, 0x33), 3, 11), At(Named(78, 0x34), 3, 12),
                At(Named(79, 0x28), 3, 13), At(Named(80, 0x28), 3, 14),

                At(Named(89, 0xe1), 4, 1), At(Named(90, 0xe1), 4, 2), At(Named(91, 0x1d), 4, 3),
                At(Named(92, 0x1b), 4, 4), At(Named(93, 0x06), 4, 5), At(Named(94, 0x19), 4, 6),
                At(Named(95, 0x05), 4, 7), At(Named(96, 0x11), 4, 8), At(Named(97, 0x10), 4, 9),
                At(Named(98, 0x36), 4, 10), At(Named(99, 0x37), 4, 11), At(Named(100, 0x38), 4, 12),
                At(Named(101, 0xe5), 4, 13), At(Named(102, 0xe5), 4, 14), At(Named(104, 0x52), 4, 16),

                At(Named(111, 0xe0), 5, 1), At(Named(112, 0xe3), 5, 2), At(Named(113, 0xe2), 5, 3),
                At(Named(115, 0x2c), 5, 5), At(Named(116, 0x2c), 5, 6), At(Named(117, 0x2c), 5, 7),
                At(Named(118, 0x2c), 5, 8), At(Named(119, 0x2c), 5, 9),
                At(Named(121, 0xe6), 5, 11), At(Named(123, 0x65), 5, 13),
                At(Named(124, 0xe4), 5, 14), At(Named(125, 0x50), 5, 15), At(Named(126, 0x51), 5, 16),
                At(Named(127, 0x4f), 5, 17)
            ],
            Source = "openrazer frame of 6 by 22, keys from uchroma uchroma/server/data/keyboard.yaml ab05c7f, its parent's key_mapping, one source (Polychromatic has no US map named 'Razer BlackWidow Ultimate 2016' or drawn for it)" },

        new() { ProductId = 0x0215, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 9,
            Lights = [Zone(0, 1), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5),
                Edge(6), Edge(7), Edge(8)],
            Source = "OpenRGB RazerDevices.cpp:8903 at b9d903b5" },

        new() { ProductId = 0x0216, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_blackwidow_x_chroma_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:2192 at b9d903b5" },

        new() { ProductId = 0x0217, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "openrazer frame of 6 by 22, keys unnamed" },

        new() { ProductId = 0x021a, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_blackwidow_x_chroma_te_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:2228 at b9d903b5" },

        new() { ProductId = 0x021e, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_full_size_shifted_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:2372 at b9d903b5" },

        new() { ProductId = 0x021f, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "openrazer frame of 6 by 22, keys unnamed" },

        new() { ProductId = 0x0220, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Lights = [
                At(Named(1, 0x29), 0, 1), At(Named(2, 0x3a), 0, 2), At(Named(3, 0x3b), 0, 3),
                At(Named(4, 0x3c), 0, 4), At(Named(5, 0x3d), 0, 5), At(Named(6, 0x3e), 0, 6),
                At(Named(7, 0x3f), 0, 7), At(Named(8, 0x40), 0, 8), At(Named(9, 0x41), 0, 9),
                At(Named(10, 0x42), 0, 10), At(Named(11, 0x43), 0, 11), At(Named(12, 0x44), 0, 12),
                At(Named(13, 0x45), 0, 13), At(Named(14, 0x49), 0, 14), At(Named(15, 0x4c), 0, 15),

                At(Named(17, 0x35), 1, 1), At(Named(18, 0x1e), 1, 2), At(Named(19, 0x1f), 1, 3),
                At(Named(20, 0x20), 1, 4), At(Named(21, 0x21), 1, 5), At(Named(22, 0x22), 1, 6),
                At(Named(23, 0x23), 1, 7), At(Named(24, 0x24), 1, 8), At(Named(25, 0x25), 1, 9),
                At(Named(26, 0x26), 1, 10), At(Named(27, 0x27), 1, 11), At(Named(28, 0x2d), 1, 12),
                At(Named(29, 0x2e), 1, 13), At(Named(30, 0x2a), 1, 14), At(Named(31, 0x2a), 1, 15),

                At(Named(33, 0x2b), 2, 1), At(Named(34, 0x14), 2, 2), At(Named(35, 0x1a), 2, 3),
                At(Named(36, 0x08), 2, 4), At(Named(37, 0x15), 2, 5), At(Named(38, 0x17), 2, 6),
                At(Named(39, 0x1c), 2, 7), At(Named(40, 0x18), 2, 8), At(Named(41, 0x0c), 2, 9),
                At(Named(42, 0x12), 2, 10), At(Named(43, 0x13), 2, 11), At(Named(44, 0x2f), 2, 12),
                At(Named(45, 0x30), 2, 13), At(Named(46, 0x31), 2, 14), At(Named(47, 0x31), 2, 15),

                At(Named(49, 0x39), 3, 1), At(Named(50, 0x04), 3, 2), At(Named(51, 0x16), 3, 3),
                At(Named(52, 0x07), 3, 4), At(Named(53, 0x09), 3, 5), At(Named(54, 0x0a), 3, 6),
                At(Named(55, 0x0b), 3, 7), At(Named(56, 0x0d), 3, 8), At(Named(57, 0x0e), 3, 9),
                At(Named(58, 0x0f), 3, 10), At(Named(59, 0x33), 3, 11), At(Named(60, 0x34), 3, 12),
                At(Named(61, 0x28), 3, 13), At(Named(62, 0x28), 3, 14), At(Named(63, 0x28), 3, 15),

                At(Named(65, 0xe1), 4, 1), At(Named(66, 0xe1), 4, 2), At(Named(67, 0x1d), 4, 3),
                At(Named(68, 0x1b), 4, 4), At(Named(69, 0x06), 4, 5), At(Named(70, 0x19), 4, 6),
                At(Named(71, 0x05), 4, 7), At(Named(72, 0x11), 4, 8), At(Named(73, 0x10), 4, 9),
                At(Named(74, 0x36), 4, 10), At(Named(75, 0x37), 4, 11), At(Named(76, 0x38), 4, 12),
                At(Named(77, 0xe5), 4, 13), At(Named(78, 0xe5), 4, 14), At(Named(79, 0xe5), 4, 15),

                At(Named(81, 0xe0), 5, 1), At(Named(83, 0x65), 5, 3), At(Named(84, 0xe2), 5, 4),
                At(Named(85, 0x2c), 5, 5), At(Named(86, 0x2c), 5, 6), At(Named(87, 0x2c), 5, 7),
                At(Named(88, 0x2c), 5, 8), At(Named(89, 0xe6), 5, 9), At(Named(92, 0xe4), 5, 12),
                At(Named(93, 0x50), 5, 13), At(Named(94, 0x52), 5, 14), At(Named(95, 0x4f), 5, 15)],
            Source = "OpenRGB RazerDevices.cpp:4298 at b9d903b5, keys from uchroma uchroma/server/data/laptop.yaml ab05c7f, its own key_mapping and Polychromatic blade_stealth_2016_en_US.svg cd024b2 (drawn for it, commit bb9e51a), which agree but at row 5 column 2, row 5 column 10, row 5 column 11, left unnamed" },

        new() { ProductId = 0x0221, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_blackwidow_chroma_v2_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:1443 at b9d903b5" },

        new() { ProductId = 0x0224, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Lights = [
                At(Named(1, 0x29), 0, 1), At(Named(2, 0x3a), 0, 2), At(Named(3, 0x3b), 0, 3),
                At(Named(4, 0x3c), 0, 4), At(Named(5, 0x3d), 0, 5), At(Named(6, 0x3e), 0, 6),
                At(Named(7, 0x3f), 0, 7), At(Named(8, 0x40), 0, 8), At(Named(9, 0x41), 0, 9),
                At(Named(10, 0x42), 0, 10), At(Named(11, 0x43), 0, 11), At(Named(12, 0x44), 0, 12),
                At(Named(13, 0x45), 0, 13), At(Named(14, 0x49), 0, 14), At(Named(15, 0x4c), 0, 15),

                At(Named(17, 0x35), 1, 1), At(Named(18, 0x1e), 1, 2), At(Named(19, 0x1f), 1, 3),
                At(Named(20, 0x20), 1, 4), At(Named(21, 0x21), 1, 5), At(Named(22, 0x22), 1, 6),
                At(Named(23, 0x23), 1, 7), At(Named(24, 0x24), 1, 8), At(Named(25, 0x25), 1, 9),
                At(Named(26, 0x26), 1, 10), At(Named(27, 0x27), 1, 11), At(Named(28, 0x2d), 1, 12),
                At(Named(29, 0x2e), 1, 13), At(Named(30, 0x2a), 1, 14), At(Named(31, 0x2a), 1, 15),

                At(Named(33, 0x2b), 2, 1), At(Named(34, 0x14), 2, 2), At(Named(35, 0x1a), 2, 3),
                At(Named(36, 0x08), 2, 4), At(Named(37, 0x15), 2, 5), At(Named(38, 0x17), 2, 6),
                At(Named(39, 0x1c), 2, 7), At(Named(40, 0x18), 2, 8), At(Named(41, 0x0c), 2, 9),
                At(Named(42, 0x12), 2, 10), At(Named(43, 0x13), 2, 11), At(Named(44, 0x2f), 2, 12),
                At(Named(45, 0x30), 2, 13), At(Named(46, 0x31), 2, 14), At(Named(47, 0x31), 2, 15),

                At(Named(49, 0x39), 3, 1), At(Named(50, 0x04), 3, 2), At(Named(51, 0x16), 3, 3),
                At(Named(52, 0x07), 3, 4), At(Named(53, 0x09), 3, 5), At(Named(54, 0x0a), 3, 6),
                At(Named(55, 0x0b), 3, 7), At(Named(56, 0x0d), 3, 8), At(Named(57, 0x0e), 3, 9),
                At(Named(58, 0x0f), 3, 10), At(Named(59, 0x33), 3, 11), At(Named(60, 0x34), 3, 12),
                At(Named(61, 0x28), 3, 13), At(Named(62, 0x28), 3, 14), At(Named(63, 0x28), 3, 15),

                At(Named(65, 0xe1), 4, 1), At(Named(66, 0xe1), 4, 2), At(Named(67, 0x1d), 4, 3),
                At(Named(68, 0x1b), 4, 4), At(Named(69, 0x06), 4, 5), At(Named(70, 0x19), 4, 6),
                At(Named(71, 0x05), 4, 7), At(Named(72, 0x11), 4, 8), At(Named(73, 0x10), 4, 9),
                At(Named(74, 0x36), 4, 10), At(Named(75, 0x37), 4, 11), At(Named(76, 0x38), 4, 12),
                At(Named(77, 0xe5), 4, 13), At(Named(78, 0xe5), 4, 14), At(Named(79, 0xe5), 4, 15),

                At(Named(81, 0xe0), 5, 1), At(Named(83, 0xe3), 5, 3), At(Named(84, 0xe2), 5, 4),
                At(Named(85, 0x2c), 5, 5), At(Named(86, 0x2c), 5, 6), At(Named(87, 0x2c), 5, 7),
                At(Named(88, 0x2c), 5, 8), At(Named(89, 0x2c), 5, 9), At(Named(90, 0xe6), 5, 10),
                At(Named(91, 0xe7), 5, 11), At(Named(92, 0xe4), 5, 12), At(Named(93, 0x50), 5, 13),
                At(Named(94, 0x52), 5, 14), At(Named(95, 0x4f), 5, 15)],
            Source = "OpenRGB RazerDevices.cpp:3291 at b9d903b5, keys from uchroma uchroma/server/data/laptop.yaml ab05c7f, its own key_mapping, one source (Polychromatic has no US map named 'Razer Blade (Late 2016)' or drawn for it)" },

        new() { ProductId = 0x0225, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 25,
            KeyboardRecipe = "razer_blade_pro_2017_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 25, DeviceColumns = 25,
            Source = "OpenRGB RazerDevices.cpp:4047 at b9d903b5" },

        new() { ProductId = 0x0226, Plan = RazerLightPlan.Frame, Rows = 9, Columns = 22,
            KeyboardRecipe = "razer_huntsman_common_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Lights = [
                At(Edge(132), 6, 0), At(Edge(133), 6, 1), At(Edge(134), 6, 2), At(Edge(135), 6, 3), At(Edge(136), 6, 4), At(Edge(137), 6, 5), At(Edge(138), 6, 6), At(Edge(139), 6, 7), At(Edge(140), 6, 8), At(Edge(141), 6, 9), At(Edge(142), 6, 10), At(Edge(143), 6, 11), At(Edge(144), 6, 12), At(Edge(145), 6, 13), At(Edge(146), 6, 14), At(Edge(147), 6, 15), At(Edge(148), 6, 16), At(Edge(149), 6, 17), At(Edge(150), 6, 18), At(Edge(151), 6, 19), At(Edge(152), 6, 20), At(Edge(153), 6, 21),
                At(Edge(154), 7, 0), At(Edge(155), 7, 1), At(Edge(156), 7, 2), At(Edge(157), 7, 3), At(Edge(158), 7, 4), At(Edge(159), 7, 5), At(Edge(160), 7, 6), At(Edge(161), 7, 7), At(Edge(162), 7, 8), At(Edge(163), 7, 9), At(Edge(164), 7, 10), At(Edge(165), 7, 11), At(Edge(166), 7, 12), At(Edge(167), 7, 13), At(Edge(168), 7, 14), At(Edge(169), 7, 15), At(Edge(170), 7, 16), At(Edge(171), 7, 17), At(Edge(172), 7, 18), At(Edge(173), 7, 19), At(Edge(174), 7, 20), At(Edge(175), 7, 21),
                At(Edge(176), 8, 0), At(Edge(177), 8, 1), At(Edge(178), 8, 2), At(Edge(179), 8, 3), At(Edge(180), 8, 4), At(Edge(181), 8, 5), At(Edge(182), 8, 6), At(Edge(183), 8, 7), At(Edge(184), 8, 8), At(Edge(185), 8, 9), At(Edge(186), 8, 10), At(Edge(187), 8, 11), At(Edge(188), 8, 12), At(Edge(189), 8, 13), At(Edge(190), 8, 14), At(Edge(191), 8, 15), At(Edge(192), 8, 16), At(Edge(193), 8, 17), At(Edge(194), 8, 18), At(Edge(195), 8, 19), At(Edge(196), 8, 20), At(Edge(197), 8, 21)],
            Source = "OpenRGB RazerDevices.cpp:2875 at b9d903b5" },

        new() { ProductId = 0x0227, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_full_size_shifted_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:2827 at b9d903b5" },

        new() { ProductId = 0x0228, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_blackwidow_elite_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:1479 at b9d903b5" },

        new() { ProductId = 0x022a, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_cynosa_chroma_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:2264 at b9d903b5" },

        new() { ProductId = 0x022b, Plan = RazerLightPlan.Frame, Rows = 4, Columns = 6,
            KeyboardRecipe = "razer_tartarus_v2_layout",
            KeyBase = 0, KeyRows = 4, KeyColumns = 6, DeviceColumns = 6,
            Source = "OpenRGB RazerDevices.cpp:7931 at b9d903b5" },

        new() { ProductId = 0x022c, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "openrazer frame of 6 by 22, keys unnamed" },

        new() { ProductId = 0x022d, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Lights = [
                At(Named(1, 0x29), 0, 1), At(Named(2, 0x3a), 0, 2), At(Named(3, 0x3b), 0, 3),
                At(Named(4, 0x3c), 0, 4), At(Named(5, 0x3d), 0, 5), At(Named(6, 0x3e), 0, 6),
                At(Named(7, 0x3f), 0, 7), At(Named(8, 0x40), 0, 8), At(Named(9, 0x41), 0, 9),
                At(Named(10, 0x42), 0, 10), At(Named(11, 0x43), 0, 11), At(Named(12, 0x44), 0, 12),
                At(Named(13, 0x45), 0, 13), At(Named(14, 0x49), 0, 14), At(Named(15, 0x4c), 0, 15),

                At(Named(17, 0x35), 1, 1), At(Named(18, 0x1e), 1, 2), At(Named(19, 0x1f), 1, 3),
                At(Named(20, 0x20), 1, 4), At(Named(21, 0x21), 1, 5), At(Named(22, 0x22), 1, 6),
                At(Named(23, 0x23), 1, 7), At(Named(24, 0x24), 1, 8), At(Named(25, 0x25), 1, 9),
                At(Named(26, 0x26), 1, 10), At(Named(27, 0x27), 1, 11), At(Named(28, 0x2d), 1, 12),
                At(Named(29, 0x2e), 1, 13),

                At(Named(33, 0x2b), 2, 1), At(Named(34, 0x14), 2, 2), At(Named(35, 0x1a), 2, 3),
                At(Named(36, 0x08), 2, 4), At(Named(37, 0x15), 2, 5), At(Named(38, 0x17), 2, 6),
                At(Named(39, 0x1c), 2, 7), At(Named(40, 0x18), 2, 8), At(Named(41, 0x0c), 2, 9),
                At(Named(42, 0x12), 2, 10), At(Named(43, 0x13), 2, 11), At(Named(44, 0x2f), 2, 12),
                At(Named(45, 0x30), 2, 13), At(Named(46, 0x31), 2, 14),

                At(Named(49, 0x39), 3, 1), At(Named(50, 0x04), 3, 2), At(Named(51, 0x16), 3, 3),
                At(Named(52, 0x07), 3, 4), At(Named(53, 0x09), 3, 5), At(Named(54, 0x0a), 3, 6),
                At(Named(55, 0x0b), 3, 7), At(Named(56, 0x0d), 3, 8), At(Named(57, 0x0e), 3, 9),
                At(Named(58, 0x0f), 3, 10), At(Named(59, 0x33), 3, 11), At(Named(60, 0x34), 3, 12),
                At(Named(63, 0x28), 3, 15),

                At(Named(65, 0xe1), 4, 1), At(Named(67, 0x1d), 4, 3), At(Named(68, 0x1b), 4, 4),
                At(Named(69, 0x06), 4, 5), At(Named(70, 0x19), 4, 6), At(Named(71, 0x05), 4, 7),
                At(Named(72, 0x11), 4, 8), At(Named(73, 0x10), 4, 9), At(Named(74, 0x36), 4, 10),
                At(Named(75, 0x37), 4, 11), At(Named(76, 0x38), 4, 12), At(Named(79, 0xe5), 4, 15),

                At(Named(81, 0xe0), 5, 1), At(Labeled(82, LightLabel.Fn), 5, 2), At(Named(84, 0xe2), 5, 4),
                At(Named(89, 0xe6), 5, 9), At(Labeled(90, LightLabel.Fn), 5, 10), At(Named(91, 0xe4), 5, 11)],
            Source = "OpenRGB RazerDevices.cpp:4334 at b9d903b5, keys from Polychromatic blade_stealth_2016_en_US.svg cd024b2 (drawn for it, commit bb9e51a), one source (uchroma uchroma/server/data/laptop.yaml ab05c7f, its parent's key_mapping names cells outside its own 6x16)" },

        new() { ProductId = 0x022f, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 25,
            KeyBase = 0, KeyRows = 6, KeyColumns = 25, DeviceColumns = 25,
            Source = "OpenRGB RazerDevices.cpp:4083 at b9d903b5" },

        new() { ProductId = 0x0232, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Lights = [
                At(Named(1, 0x29), 0, 1), At(Named(2, 0x3a), 0, 2), At(Named(3, 0x3b), 0, 3),
                At(Named(4, 0x3c), 0, 4), At(Named(5, 0x3d), 0, 5), At(Named(6, 0x3e), 0, 6),
                At(Named(7, 0x3f), 0, 7), At(Named(8, 0x40), 0, 8), At(Named(9, 0x41), 0, 9),
                At(Named(10, 0x42), 0, 10), At(Named(11, 0x43), 0, 11), At(Named(12, 0x44), 0, 12),
                At(Named(13, 0x45), 0, 13), At(Named(14, 0x49), 0, 14), At(Named(15, 0x4c), 0, 15),

                At(Named(17, 0x35), 1, 1), At(Named(18, 0x1e), 1, 2), At(Named(19, 0x1f), 1, 3),
                At(Named(20, 0x20), 1, 4), At(Named(21, 0x21), 1, 5), At(Named(22, 0x22), 1, 6),
                At(Named(23, 0x23), 1, 7), At(Named(24, 0x24), 1, 8), At(Named(25, 0x25), 1, 9),
                At(Named(26, 0x26), 1, 10), At(Named(27, 0x27), 1, 11), At(Named(28, 0x2d), 1, 12),
                At(Named(29, 0x2e), 1, 13),

                At(Named(33, 0x2b), 2, 1), At(Named(34, 0x14), 2, 2), At(Named(35, 0x1a), 2, 3),
                At(Named(36, 0x08), 2, 4), At(Named(37, 0x15), 2, 5), At(Named(38, 0x17), 2, 6),
                At(Named(39, 0x1c), 2, 7), At(Named(40, 0x18), 2, 8), At(Named(41, 0x0c), 2, 9),
                At(Named(42, 0x12), 2, 10), At(Named(43, 0x13), 2, 11), At(Named(44, 0x2f), 2, 12),
                At(Named(45, 0x30), 2, 13), At(Named(46, 0x31), 2, 14),

                At(Named(49, 0x39), 3, 1), At(Named(50, 0x04), 3, 2), At(Named(51, 0x16), 3, 3),
                At(Named(52, 0x07), 3, 4), At(Named(53, 0x09), 3, 5), At(Named(54, 0x0a), 3, 6),
                At(Named(55, 0x0b), 3, 7), At(Named(56, 0x0d), 3, 8), At(Named(57, 0x0e), 3, 9),
                At(Named(58, 0x0f), 3, 10), At(Named(59, 0x33), 3, 11), At(Named(60, 0x34), 3, 12),
                At(Named(63, 0x28), 3, 15),

                At(Named(65, 0xe1), 4, 1), At(Named(67, 0x1d), 4, 3), At(Named(68, 0x1b), 4, 4),
                At(Named(69, 0x06), 4, 5), At(Named(70, 0x19), 4, 6), At(Named(71, 0x05), 4, 7),
                At(Named(72, 0x11), 4, 8), At(Named(73, 0x10), 4, 9), At(Named(74, 0x36), 4, 10),
                At(Named(75, 0x37), 4, 11), At(Named(76, 0x38), 4, 12), At(Named(79, 0xe5), 4, 15),

                At(Named(81, 0xe0), 5, 1), At(Labeled(82, LightLabel.Fn), 5, 2), At(Named(84, 0xe2), 5, 4),
                At(Named(89, 0xe6), 5, 9), At(Labeled(90, LightLabel.Fn), 5, 10), At(Named(91, 0xe4), 5, 11)],
            Source = "OpenRGB RazerDevices.cpp:4370 at b9d903b5, keys from Polychromatic blade_stealth_2016_en_US.svg cd024b2 (drawn for it, commit bb9e51a), one source (uchroma lists no product 0232)" },

        new() { ProductId = 0x0233, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Lights = [
                At(Named(1, 0x29), 0, 1), At(Named(2, 0x3a), 0, 2), At(Named(3, 0x3b), 0, 3),
                At(Named(4, 0x3c), 0, 4), At(Named(5, 0x3d), 0, 5), At(Named(6, 0x3e), 0, 6),
                At(Named(7, 0x3f), 0, 7), At(Named(8, 0x40), 0, 8), At(Named(9, 0x41), 0, 9),
                At(Named(10, 0x42), 0, 10), At(Named(11, 0x43), 0, 11), At(Named(12, 0x44), 0, 12),
                At(Named(13, 0x45), 0, 13), At(Named(14, 0x49), 0, 14), At(Named(15, 0x4c), 0, 15),

                At(Named(17, 0x35), 1, 1), At(Named(18, 0x1e), 1, 2), At(Named(19, 0x1f), 1, 3),
                At(Named(20, 0x20), 1, 4), At(Named(21, 0x21), 1, 5), At(Named(22, 0x22), 1, 6),
                At(Named(23, 0x23), 1, 7), At(Named(24, 0x24), 1, 8), At(Named(25, 0x25), 1, 9),
                At(Named(26, 0x26), 1, 10), At(Named(27, 0x27), 1, 11), At(Named(28, 0x2d), 1, 12),
                At(Named(29, 0x2e), 1, 13), At(Named(30, 0x2a), 1, 14), At(Named(31, 0x2a), 1, 15),

                At(Named(33, 0x2b), 2, 1), At(Named(34, 0x14), 2, 2), At(Named(35, 0x1a), 2, 3),
                At(Named(36, 0x08), 2, 4), At(Named(37, 0x15), 2, 5), At(Named(38, 0x17), 2, 6),
                At(Named(39, 0x1c), 2, 7), At(Named(40, 0x18), 2, 8), At(Named(41, 0x0c), 2, 9),
                At(Named(42, 0x12), 2, 10), At(Named(43, 0x13), 2, 11), At(Named(44, 0x2f), 2, 12),
                At(Named(45, 0x30), 2, 13), At(Named(46, 0x31), 2, 14), At(Named(47, 0x31), 2, 15),

                At(Named(49, 0x39), 3, 1), At(Named(50, 0x04), 3, 2), At(Named(51, 0x16), 3, 3),
                At(Named(52, 0x07), 3, 4), At(Named(53, 0x09), 3, 5), At(Named(54, 0x0a), 3, 6),
                At(Named(55, 0x0b), 3, 7), At(Named(56, 0x0d), 3, 8), At(Named(57, 0x0e), 3, 9),
                At(Named(58, 0x0f), 3, 10), At(Named(59, 0x33), 3, 11), At(Named(60, 0x34), 3, 12),
                At(Named(61, 0x28), 3, 13), At(Named(62, 0x28), 3, 14), At(Named(63, 0x28), 3, 15),

                At(Named(65, 0xe1), 4, 1), At(Named(66, 0xe1), 4, 2), At(Named(67, 0x1d), 4, 3),
                At(Named(68, 0x1b), 4, 4), At(Named(69, 0x06), 4, 5), At(Named(70, 0x19), 4, 6),
                At(Named(71, 0x05), 4, 7), At(Named(72, 0x11), 4, 8), At(Named(73, 0x10), 4, 9),
                At(Named(74, 0x36), 4, 10), At(Named(75, 0x37), 4, 11), At(Named(76, 0x38), 4, 12),
                At(Named(77, 0x52), 4, 13), At(Named(78, 0xe5), 4, 14), At(Named(79, 0xe5), 4, 15),

                At(Named(81, 0xe0), 5, 1), At(Labeled(82, LightLabel.Fn), 5, 2), At(Named(83, 0xe3), 5, 3),
                At(Named(84, 0xe2), 5, 4), At(Named(86, 0x2c), 5, 6), At(Named(87, 0x2c), 5, 7),
                At(Named(88, 0x2c), 5, 8), At(Named(90, 0xe6), 5, 10), At(Named(91, 0xe4), 5, 11),
                At(Named(92, 0x50), 5, 12), At(Named(93, 0x51), 5, 13), At(Named(94, 0x4f), 5, 14)],
            Source = "OpenRGB RazerDevices.cpp:3327 at b9d903b5, keys from uchroma uchroma/server/data/laptop.yaml ab05c7f, its own key_mapping and Polychromatic blade_2018_en_US.svg cd024b2 (drawn for it, commit bce7798), which agree but at row 5 column 5, row 5 column 9, row 5 column 15, left unnamed" },

        new() { ProductId = 0x0234, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "OpenRGB RazerDevices.cpp:4118 at b9d903b5" },

        new() { ProductId = 0x0237, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "openrazer frame of 6 by 22, keys unnamed" },

        new() { ProductId = 0x0239, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "OpenRGB RazerDevices.cpp:4406 at b9d903b5" },

        new() { ProductId = 0x023a, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Lights = [
                At(Named(1, 0x29), 0, 1), At(Named(2, 0x3a), 0, 2), At(Named(3, 0x3b), 0, 3),
                At(Named(4, 0x3c), 0, 4), At(Named(5, 0x3d), 0, 5), At(Named(6, 0x3e), 0, 6),
                At(Named(7, 0x3f), 0, 7), At(Named(8, 0x40), 0, 8), At(Named(9, 0x41), 0, 9),
                At(Named(10, 0x42), 0, 10), At(Named(11, 0x43), 0, 11), At(Named(12, 0x44), 0, 12),
                At(Named(13, 0x45), 0, 13), At(Named(14, 0x49), 0, 14), At(Named(15, 0x4c), 0, 15),

                At(Named(17, 0x35), 1, 1), At(Named(18, 0x1e), 1, 2), At(Named(19, 0x1f), 1, 3),
                At(Named(20, 0x20), 1, 4), At(Named(21, 0x21), 1, 5), At(Named(22, 0x22), 1, 6),
                At(Named(23, 0x23), 1, 7), At(Named(24, 0x24), 1, 8), At(Named(25, 0x25), 1, 9),
                At(Named(26, 0x26), 1, 10), At(Named(27, 0x27), 1, 11), At(Named(28, 0x2d), 1, 12),
                At(Named(29, 0x2e), 1, 13),

                At(Named(33, 0x2b), 2, 1), At(Named(34, 0x14), 2, 2), At(Named(35, 0x1a), 2, 3),
                At(Named(36, 0x08), 2, 4), At(Named(37, 0x15), 2, 5), At(Named(38, 0x17), 2, 6),
                At(Named(39, 0x1c), 2, 7), At(Named(40, 0x18), 2, 8), At(Named(41, 0x0c), 2, 9),
                At(Named(42, 0x12), 2, 10), At(Named(43, 0x13), 2, 11), At(Named(44, 0x2f), 2, 12),
                At(Named(45, 0x30), 2, 13), At(Named(47, 0x31), 2, 15),

                At(Named(49, 0x39), 3, 1), At(Named(50, 0x04), 3, 2), At(Named(51, 0x16), 3, 3),
                At(Named(52, 0x07), 3, 4), At(Named(53, 0x09), 3, 5), At(Named(54, 0x0a), 3, 6),
                At(Named(55, 0x0b), 3, 7), At(Named(56, 0x0d), 3, 8), At(Named(57, 0x0e), 3, 9),
                At(Named(58, 0x0f), 3, 10), At(Named(59, 0x33), 3, 11), At(Named(60, 0x34), 3, 12),
                At(Named(63, 0x28), 3, 15),

                At(Named(65, 0xe1), 4, 1), At(Named(67, 0x1d), 4, 3), At(Named(68, 0x1b), 4, 4),
                At(Named(69, 0x06), 4, 5), At(Named(70, 0x19), 4, 6), At(Named(71, 0x05), 4, 7),
                At(Named(72, 0x11), 4, 8), At(Named(73, 0x10), 4, 9), At(Named(74, 0x36), 4, 10),
                At(Named(75, 0x37), 4, 11), At(Named(76, 0x38), 4, 12), At(Named(79, 0xe5), 4, 15),

                At(Named(81, 0xe0), 5, 1), At(Labeled(82, LightLabel.Fn), 5, 2), At(Named(85, 0xe2), 5, 5),
                At(Named(89, 0xe6), 5, 9), At(Named(91, 0xe4), 5, 11), At(Labeled(95, LightLabel.Fn), 5, 15)],
            Source = "OpenRGB RazerDevices.cpp:3435 at b9d903b5, keys from Polychromatic blade_2018_en_US.svg cd024b2 (drawn for it, commit bce7798), one source (uchroma lists no product 023A)" },

        new() { ProductId = 0x023b, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Lights = [
                At(Named(1, 0x29), 0, 1), At(Named(2, 0x3a), 0, 2), At(Named(3, 0x3b), 0, 3),
                At(Named(4, 0x3c), 0, 4), At(Named(5, 0x3d), 0, 5), At(Named(6, 0x3e), 0, 6),
                At(Named(7, 0x3f), 0, 7), At(Named(8, 0x40), 0, 8), At(Named(9, 0x41), 0, 9),
                At(Named(10, 0x42), 0, 10), At(Named(11, 0x43), 0, 11), At(Named(12, 0x44), 0, 12),
                At(Named(13, 0x45), 0, 13), At(Named(14, 0x49), 0, 14), At(Named(15, 0x4c), 0, 15),

                At(Named(17, 0x35), 1, 1), At(Named(18, 0x1e), 1, 2), At(Named(19, 0x1f), 1, 3),
                At(Named(20, 0x20), 1, 4), At(Named(21, 0x21), 1, 5), At(Named(22, 0x22), 1, 6),
                At(Named(23, 0x23), 1, 7), At(Named(24, 0x24), 1, 8), At(Named(25, 0x25), 1, 9),
                At(Named(26, 0x26), 1, 10), At(Named(27, 0x27), 1, 11), At(Named(28, 0x2d), 1, 12),
                At(Named(29, 0x2e), 1, 13),

                At(Named(33, 0x2b), 2, 1), At(Named(34, 0x14), 2, 2), At(Named(35, 0x1a), 2, 3),
                At(Named(36, 0x08), 2, 4), At(Named(37, 0x15), 2, 5), At(Named(38, 0x17), 2, 6),
                At(Named(39, 0x1c), 2, 7), At(Named(40, 0x18), 2, 8), At(Named(41, 0x0c), 2, 9),
                At(Named(42, 0x12), 2, 10), At(Named(43, 0x13), 2, 11), At(Named(44, 0x2f), 2, 12),
                At(Named(45, 0x30), 2, 13), At(Named(47, 0x31), 2, 15),

                At(Named(49, 0x39), 3, 1), At(Named(50, 0x04), 3, 2), At(Named(51, 0x16), 3, 3),
                At(Named(52, 0x07), 3, 4), At(Named(53, 0x09), 3, 5), At(Named(54, 0x0a), 3, 6),
                At(Named(55, 0x0b), 3, 7), At(Named(56, 0x0d), 3, 8), At(Named(57, 0x0e), 3, 9),
                At(Named(58, 0x0f), 3, 10), At(Named(59, 0x33), 3, 11), At(Named(60, 0x34), 3, 12),
                At(Named(63, 0x28), 3, 15),

                At(Named(65, 0xe1), 4, 1), At(Named(67, 0x1d), 4, 3), At(Named(68, 0x1b), 4, 4),
                At(Named(69, 0x06), 4, 5), At(Named(70, 0x19), 4, 6), At(Named(71, 0x05), 4, 7),
                At(Named(72, 0x11), 4, 8), At(Named(73, 0x10), 4, 9), At(Named(74, 0x36), 4, 10),
                At(Named(75, 0x37), 4, 11), At(Named(76, 0x38), 4, 12), At(Named(79, 0xe5), 4, 15),

                At(Named(81, 0xe0), 5, 1), At(Labeled(82, LightLabel.Fn), 5, 2), At(Named(85, 0xe2), 5, 5),
                At(Named(89, 0xe6), 5, 9), At(Named(91, 0xe4), 5, 11), At(Labeled(95, LightLabel.Fn), 5, 15)],
            Source = "OpenRGB RazerDevices.cpp:3363 at b9d903b5, keys from Polychromatic blade_2018_en_US.svg cd024b2 (drawn for it, commit bce7798), one source (uchroma lists no product 023B)" },

        new() { ProductId = 0x0240, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Lights = [
                At(Named(1, 0x29), 0, 1), At(Named(2, 0x3a), 0, 2), At(Named(3, 0x3b), 0, 3),
                At(Named(4, 0x3c), 0, 4), At(Named(5, 0x3d), 0, 5), At(Named(6, 0x3e), 0, 6),
                At(Named(7, 0x3f), 0, 7), At(Named(8, 0x40), 0, 8), At(Named(9, 0x41), 0, 9),
                At(Named(10, 0x42), 0, 10), At(Named(11, 0x43), 0, 11), At(Named(12, 0x44), 0, 12),
                At(Named(13, 0x45), 0, 13), At(Named(14, 0x49), 0, 14), At(Named(15, 0x4c), 0, 15),

                At(Named(17, 0x35), 1, 1), At(Named(18, 0x1e), 1, 2), At(Named(19, 0x1f), 1, 3),
                At(Named(20, 0x20), 1, 4), At(Named(21, 0x21), 1, 5), At(Named(22, 0x22), 1, 6),
                At(Named(23, 0x23), 1, 7), At(Named(24, 0x24), 1, 8), At(Named(25, 0x25), 1, 9),
                At(Named(26, 0x26), 1, 10), At(Named(27, 0x27), 1, 11), At(Named(28, 0x2d), 1, 12),
                At(Named(29, 0x2e), 1, 13),

                At(Named(33, 0x2b), 2, 1), At(Named(34, 0x14), 2, 2), At(Named(35, 0x1a), 2, 3),
                At(Named(36, 0x08), 2, 4), At(Named(37, 0x15), 2, 5), At(Named(38, 0x17), 2, 6),
                At(Named(39, 0x1c), 2, 7), At(Named(40, 0x18), 2, 8), At(Named(41, 0x0c), 2, 9),
                At(Named(42, 0x12), 2, 10), At(Named(43, 0x13), 2, 11), At(Named(44, 0x2f), 2, 12),
                At(Named(45, 0x30), 2, 13), At(Named(47, 0x31), 2, 15),

                At(Named(49, 0x39), 3, 1), At(Named(50, 0x04), 3, 2), At(Named(51, 0x16), 3, 3),
                At(Named(52, 0x07), 3, 4), At(Named(53, 0x09), 3, 5), At(Named(54, 0x0a), 3, 6),
                At(Named(55, 0x0b), 3, 7), At(Named(56, 0x0d), 3, 8), At(Named(57, 0x0e), 3, 9),
                At(Named(58, 0x0f), 3, 10), At(Named(59, 0x33), 3, 11), At(Named(60, 0x34), 3, 12),
                At(Named(63, 0x28), 3, 15),

                At(Named(65, 0xe1), 4, 1), At(Named(67, 0x1d), 4, 3), At(Named(68, 0x1b), 4, 4),
                At(Named(69, 0x06), 4, 5), At(Named(70, 0x19), 4, 6), At(Named(71, 0x05), 4, 7),
                At(Named(72, 0x11), 4, 8), At(Named(73, 0x10), 4, 9), At(Named(74, 0x36), 4, 10),
                At(Named(75, 0x37), 4, 11), At(Named(76, 0x38), 4, 12), At(Named(79, 0xe5), 4, 15),

                At(Named(81, 0xe0), 5, 1), At(Labeled(82, LightLabel.Fn), 5, 2), At(Named(85, 0xe2), 5, 5),
                At(Named(89, 0xe6), 5, 9), At(Named(91, 0xe4), 5, 11), At(Labeled(95, LightLabel.Fn), 5, 15)],
            Source = "OpenRGB RazerDevices.cpp:3399 at b9d903b5, keys from Polychromatic blade_2018_en_US.svg cd024b2 (drawn for it, commit bce7798), one source (uchroma uchroma/server/data/laptop.yaml ab05c7f, its parent's key_mapping names cells outside its own 6x16)" },

        new() { ProductId = 0x0241, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_blackwidow_2019_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:1299 at b9d903b5" },

        new() { ProductId = 0x0243, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 18,
            KeyboardRecipe = "razer_huntsman_te_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 18, DeviceColumns = 18,
            Source = "OpenRGB RazerDevices.cpp:3031 at b9d903b5" },

        new() { ProductId = 0x0244, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 21,
            Lights = [Key(0), Key(1), Key(2), Key(3), Key(4), Key(5), Key(6), Key(7),
                Key(8), Key(9), Key(10), Key(11), Key(12), Key(13), Key(14), Key(15),
                Key(16), Key(17), Key(18), Key(19), Key(20)],
            Source = "OpenRGB RazerDevices.cpp:7895 at b9d903b5" },

        new() { ProductId = 0x0245, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Lights = [
                At(Named(1, 0x29), 0, 1), At(Named(2, 0x3a), 0, 2), At(Named(3, 0x3b), 0, 3),
                At(Named(4, 0x3c), 0, 4), At(Named(5, 0x3d), 0, 5), At(Named(6, 0x3e), 0, 6),
                At(Named(7, 0x3f), 0, 7), At(Named(8, 0x40), 0, 8), At(Named(9, 0x41), 0, 9),
                At(Named(10, 0x42), 0, 10), At(Named(11, 0x43), 0, 11), At(Named(12, 0x44), 0, 12),
                At(Named(13, 0x45), 0, 13), At(Named(14, 0x49), 0, 14), At(Named(15, 0x4c), 0, 15),

                At(Named(17, 0x35), 1, 1), At(Named(18, 0x1e), 1, 2), At(Named(19, 0x1f), 1, 3),
                At(Named(20, 0x20), 1, 4), At(Named(21, 0x21), 1, 5), At(Named(22, 0x22), 1, 6),
                At(Named(23, 0x23), 1, 7), At(Named(24, 0x24), 1, 8), At(Named(25, 0x25), 1, 9),
                At(Named(26, 0x26), 1, 10), At(Named(27, 0x27), 1, 11), At(Named(28, 0x2d), 1, 12),
                At(Named(29, 0x2e), 1, 13),

                At(Named(33, 0x2b), 2, 1), At(Named(34, 0x14), 2, 2), At(Named(35, 0x1a), 2, 3),
                At(Named(36, 0x08), 2, 4), At(Named(37, 0x15), 2, 5), At(Named(38, 0x17), 2, 6),
                At(Named(39, 0x1c), 2, 7), At(Named(40, 0x18), 2, 8), At(Named(41, 0x0c), 2, 9),
                At(Named(42, 0x12), 2, 10), At(Named(43, 0x13), 2, 11), At(Named(44, 0x2f), 2, 12),
                At(Named(45, 0x30), 2, 13), At(Named(47, 0x31), 2, 15),

                At(Named(49, 0x39), 3, 1), At(Named(50, 0x04), 3, 2), At(Named(51, 0x16), 3, 3),
                At(Named(52, 0x07), 3, 4), At(Named(53, 0x09), 3, 5), At(Named(54, 0x0a), 3, 6),
                At(Named(55, 0x0b), 3, 7), At(Named(56, 0x0d), 3, 8), At(Named(57, 0x0e), 3, 9),
                At(Named(58, 0x0f), 3, 10), At(Named(59, 0x33), 3, 11), At(Named(60, 0x34), 3, 12),
                At(Named(63, 0x28), 3, 15),

                At(Named(65, 0xe1), 4, 1), At(Named(67, 0x1d), 4, 3), At(Named(68, 0x1b), 4, 4),
                At(Named(69, 0x06), 4, 5), At(Named(70, 0x19), 4, 6), At(Named(71, 0x05), 4, 7),
                At(Named(72, 0x11), 4, 8), At(Named(73, 0x10), 4, 9), At(Named(74, 0x36), 4, 10),
                At(Named(75, 0x37), 4, 11), At(Named(76, 0x38), 4, 12), At(Named(79, 0xe5), 4, 15),

                At(Named(81, 0xe0), 5, 1), At(Labeled(82, LightLabel.Fn), 5, 2), At(Named(85, 0xe2), 5, 5),
                At(Named(89, 0xe6), 5, 9), At(Named(91, 0xe4), 5, 11), At(Labeled(95, LightLabel.Fn), 5, 15)],
            Source = "OpenRGB RazerDevices.cpp:3507 at b9d903b5, keys from Polychromatic blade_2018_en_US.svg cd024b2 (drawn for it, commit bce7798), one source (uchroma uchroma/server/data/laptop.yaml ab05c7f, its parent's key_mapping names cells outside its own 6x16)" },

        new() { ProductId = 0x024b, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Lights = [
                At(Named(1, 0x29), 0, 1), At(Named(2, 0x3a), 0, 2), At(Named(3, 0x3b), 0, 3),
                At(Named(4, 0x3c), 0, 4), At(Named(5, 0x3d), 0, 5), At(Named(6, 0x3e), 0, 6),
                At(Named(7, 0x3f), 0, 7), At(Named(8, 0x40), 0, 8), At(Named(9, 0x41), 0, 9),
                At(Named(10, 0x42), 0, 10), At(Named(11, 0x43), 0, 11), At(Named(12, 0x44), 0, 12),
                At(Named(13, 0x45), 0, 13), At(Named(14, 0x49), 0, 14), At(Named(15, 0x4c), 0, 15),

                At(Named(17, 0x35), 1, 1), At(Named(18, 0x1e), 1, 2), At(Named(19, 0x1f), 1, 3),
                At(Named(20, 0x20), 1, 4), At(Named(21, 0x21), 1, 5), At(Named(22, 0x22), 1, 6),
                At(Named(23, 0x23), 1, 7), At(Named(24, 0x24), 1, 8), At(Named(25, 0x25), 1, 9),
                At(Named(26, 0x26), 1, 10), At(Named(27, 0x27), 1, 11), At(Named(28, 0x2d), 1, 12),
                At(Named(29, 0x2e), 1, 13),

                At(Named(33, 0x2b), 2, 1), At(Named(34, 0x14), 2, 2), At(Named(35, 0x1a), 2, 3),
                At(Named(36, 0x08), 2, 4), At(Named(37, 0x15), 2, 5), At(Named(38, 0x17), 2, 6),
                At(Named(39, 0x1c), 2, 7), At(Named(40, 0x18), 2, 8), At(Named(41, 0x0c), 2, 9),
                At(Named(42, 0x12), 2, 10), At(Named(43, 0x13), 2, 11), At(Named(44, 0x2f), 2, 12),
                At(Named(45, 0x30), 2, 13), At(Named(47, 0x31), 2, 15),

                At(Named(49, 0x39), 3, 1), At(Named(50, 0x04), 3, 2), At(Named(51, 0x16), 3, 3),
                At(Named(52, 0x07), 3, 4), At(Named(53, 0x09), 3, 5), At(Named(54, 0x0a), 3, 6),
                At(Named(55, 0x0b), 3, 7), At(Named(56, 0x0d), 3, 8), At(Named(57, 0x0e), 3, 9),
                At(Named(58, 0x0f), 3, 10), At(Named(59, 0x33), 3, 11), At(Named(60, 0x34), 3, 12),
                At(Named(63, 0x28), 3, 15),

                At(Named(65, 0xe1), 4, 1), At(Named(67, 0x1d), 4, 3), At(Named(68, 0x1b), 4, 4),
                At(Named(69, 0x06), 4, 5), At(Named(70, 0x19), 4, 6), At(Named(71, 0x05), 4, 7),
                At(Named(72, 0x11), 4, 8), At(Named(73, 0x10), 4, 9), At(Named(74, 0x36), 4, 10),
                At(Named(75, 0x37), 4, 11), At(Named(76, 0x38), 4, 12), At(Named(79, 0xe5), 4, 15),

                At(Named(81, 0xe0), 5, 1), At(Labeled(82, LightLabel.Fn), 5, 2), At(Named(85, 0xe2), 5, 5),
                At(Named(89, 0xe6), 5, 9), At(Named(91, 0xe4), 5, 11), At(Labeled(95, LightLabel.Fn), 5, 15)],
            Source = "openrazer frame of 6 by 16, keys from Polychromatic blade_2018_en_US.svg cd024b2 (drawn for it, commit bce7798), one source (uchroma lists no product 024B)" },

        new() { ProductId = 0x024c, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "OpenRGB RazerDevices.cpp:4154 at b9d903b5" },

        new() { ProductId = 0x024d, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Lights = [
                At(Named(1, 0x29), 0, 1), At(Named(2, 0x3a), 0, 2), At(Named(3, 0x3b), 0, 3),
                At(Named(4, 0x3c), 0, 4), At(Named(5, 0x3d), 0, 5), At(Named(6, 0x3e), 0, 6),
                At(Named(7, 0x3f), 0, 7), At(Named(8, 0x40), 0, 8), At(Named(9, 0x41), 0, 9),
                At(Named(10, 0x42), 0, 10), At(Named(11, 0x43), 0, 11), At(Named(12, 0x44), 0, 12),
                At(Named(13, 0x45), 0, 13), At(Named(14, 0x49), 0, 14), At(Named(15, 0x4c), 0, 15),

                At(Named(17, 0x35), 1, 1), At(Named(18, 0x1e), 1, 2), At(Named(19, 0x1f), 1, 3),
                At(Named(20, 0x20), 1, 4), At(Named(21, 0x21), 1, 5), At(Named(22, 0x22), 1, 6),
                At(Named(23, 0x23), 1, 7), At(Named(24, 0x24), 1, 8), At(Named(25, 0x25), 1, 9),
                At(Named(26, 0x26), 1, 10), At(Named(27, 0x27), 1, 11), At(Named(28, 0x2d), 1, 12),
                At(Named(29, 0x2e), 1, 13),

                At(Named(33, 0x2b), 2, 1), At(Named(34, 0x14), 2, 2), At(Named(35, 0x1a), 2, 3),
                At(Named(36, 0x08), 2, 4), At(Named(37, 0x15), 2, 5), At(Named(38, 0x17), 2, 6),
                At(Named(39, 0x1c), 2, 7), At(Named(40, 0x18), 2, 8), At(Named(41, 0x0c), 2, 9),
                At(Named(42, 0x12), 2, 10), At(Named(43, 0x13), 2, 11), At(Named(44, 0x2f), 2, 12),
                At(Named(45, 0x30), 2, 13), At(Named(47, 0x31), 2, 15),

                At(Named(49, 0x39), 3, 1), At(Named(50, 0x04), 3, 2), At(Named(51, 0x16), 3, 3),
                At(Named(52, 0x07), 3, 4), At(Named(53, 0x09), 3, 5), At(Named(54, 0x0a), 3, 6),
                At(Named(55, 0x0b), 3, 7), At(Named(56, 0x0d), 3, 8), At(Named(57, 0x0e), 3, 9),
                At(Named(58, 0x0f), 3, 10), At(Named(59, 0x33), 3, 11), At(Named(60, 0x34), 3, 12),
                At(Named(63, 0x28), 3, 15),

                At(Named(65, 0xe1), 4, 1), At(Named(67, 0x1d), 4, 3), At(Named(68, 0x1b), 4, 4),
                At(Named(69, 0x06), 4, 5), At(Named(70, 0x19), 4, 6), At(Named(71, 0x05), 4, 7),
                At(Named(72, 0x11), 4, 8), At(Named(73, 0x10), 4, 9), At(Named(74, 0x36), 4, 10),
                At(Named(75, 0x37), 4, 11), At(Named(76, 0x38), 4, 12), At(Named(79, 0xe5), 4, 15),

                At(Named(81, 0xe0), 5, 1), At(Labeled(82, LightLabel.Fn), 5, 2), At(Named(85, 0xe2), 5, 5),
                At(Named(89, 0xe6), 5, 9), At(Named(91, 0xe4), 5, 11), At(Labeled(95, LightLabel.Fn), 5, 15)],
            Source = "OpenRGB RazerDevices.cpp:3543 at b9d903b5, keys from Polychromatic blade_2018_en_US.svg cd024b2 (drawn for it, commit bce7798), one source (uchroma lists no product 024D)" },

        new() { ProductId = 0x024e, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_blackwidow_v3_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:1515 at b9d903b5" },

        new() { ProductId = 0x0253, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "OpenRGB RazerDevices.cpp:3579 at b9d903b5" },

        new() { ProductId = 0x0255, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 16,
            Lights = [Zone(0, 1), Zone(1, 2), Zone(2, 3), Zone(3, 4), Zone(4, 5), Zone(5, 6),
                Zone(6, 7), Zone(7, 8), Zone(8, 9), Zone(9, 10), Zone(10, 11), Zone(11, 12),
                Zone(12, 13), Zone(13, 14), Zone(14, 15), Zone(15, 16)],
            Source = "OpenRGB RazerDevices.cpp:3615 at b9d903b5" },

        new() { ProductId = 0x0256, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "OpenRGB RazerDevices.cpp:4190 at b9d903b5" },

        new() { ProductId = 0x0257, Plan = RazerLightPlan.Frame, Rows = 5, Columns = 15,
            KeyboardRecipe = "razer_huntsman_mini_layout",
            KeyBase = 0, KeyRows = 5, KeyColumns = 15, DeviceColumns = 15,
            Source = "OpenRGB RazerDevices.cpp:2959 at b9d903b5" },

        new() { ProductId = 0x0258, Plan = RazerLightPlan.Frame, Rows = 5, Columns = 16,
            KeyboardRecipe = "razer_blackwidow_v3_mini_layout",
            KeyBase = 0, KeyRows = 5, KeyColumns = 16, DeviceColumns = 16,
            Source = "OpenRGB RazerDevices.cpp:1695 at b9d903b5" },

        new() { ProductId = 0x0259, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 16,
            Lights = [Zone(0, 1), Zone(1, 2), Zone(2, 3), Zone(3, 4), Zone(4, 5), Zone(5, 6),
                Zone(6, 7), Zone(7, 8), Zone(8, 9), Zone(9, 10), Zone(10, 11), Zone(11, 12),
                Zone(12, 13), Zone(13, 14), Zone(14, 15), Zone(15, 16)],
            Source = "OpenRGB RazerDevices.cpp:4514 at b9d903b5" },

        new() { ProductId = 0x025a, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_blackwidow_v3_pro_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:1551 at b9d903b5" },

        new() { ProductId = 0x025c, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_blackwidow_v3_pro_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:1623 at b9d903b5" },

        new() { ProductId = 0x025d, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_ornata_chroma_v2_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:2408 at b9d903b5" },

        new() { ProductId = 0x025e, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_cynosa_chroma_v2_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:2300 at b9d903b5" },

        new() { ProductId = 0x0266, Plan = RazerLightPlan.Frame, Rows = 9, Columns = 22,
            KeyboardRecipe = "razer_huntsman_common_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Lights = [
                At(Edge(132), 6, 0), At(Edge(133), 6, 1), At(Edge(134), 6, 2), At(Edge(135), 6, 3), At(Edge(136), 6, 4), At(Edge(137), 6, 5), At(Edge(138), 6, 6), At(Edge(139), 6, 7), At(Edge(140), 6, 8), At(Edge(141), 6, 9), At(Edge(142), 6, 10), At(Edge(143), 6, 11), At(Edge(144), 6, 12), At(Edge(145), 6, 13), At(Edge(146), 6, 14), At(Edge(147), 6, 15), At(Edge(148), 6, 16), At(Edge(149), 6, 17), At(Edge(150), 6, 18), At(Edge(151), 6, 19), At(Edge(152), 6, 20), At(Edge(153), 6, 21),
                At(Edge(154), 7, 0), At(Edge(155), 7, 1), At(Edge(156), 7, 2), At(Edge(157), 7, 3), At(Edge(158), 7, 4), At(Edge(159), 7, 5), At(Edge(160), 7, 6), At(Edge(161), 7, 7), At(Edge(162), 7, 8), At(Edge(163), 7, 9), At(Edge(164), 7, 10), At(Edge(165), 7, 11), At(Edge(166), 7, 12), At(Edge(167), 7, 13), At(Edge(168), 7, 14), At(Edge(169), 7, 15), At(Edge(170), 7, 16), At(Edge(171), 7, 17), At(Edge(172), 7, 18), At(Edge(173), 7, 19), At(Edge(174), 7, 20), At(Edge(175), 7, 21),
                At(Edge(176), 8, 0), At(Edge(177), 8, 1), At(Edge(178), 8, 2), At(Edge(179), 8, 3), At(Edge(180), 8, 4), At(Edge(181), 8, 5), At(Edge(182), 8, 6), At(Edge(183), 8, 7), At(Edge(184), 8, 8), At(Edge(185), 8, 9), At(Edge(186), 8, 10), At(Edge(187), 8, 11), At(Edge(188), 8, 12), At(Edge(189), 8, 13), At(Edge(190), 8, 14), At(Edge(191), 8, 15), At(Edge(192), 8, 16), At(Edge(193), 8, 17), At(Edge(194), 8, 18), At(Edge(195), 8, 19), At(Edge(196), 8, 20), At(Edge(197), 8, 21)],
            Source = "OpenRGB RazerDevices.cpp:2923 at b9d903b5" },

        new() { ProductId = 0x0268, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "OpenRGB RazerDevices.cpp:3651 at b9d903b5" },

        new() { ProductId = 0x0269, Plan = RazerLightPlan.Frame, Rows = 5, Columns = 15,
            KeyBase = 0, KeyRows = 5, KeyColumns = 15, DeviceColumns = 15,
            Source = "openrazer frame of 5 by 15, keys unnamed" },

        new() { ProductId = 0x026a, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyboardRecipe = "razer_laptop_common_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "OpenRGB RazerDevices.cpp:3975 at b9d903b5" },

        new() { ProductId = 0x026b, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 17,
            KeyboardRecipe = "razer_huntsman_v2_tkl_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 17, DeviceColumns = 17,
            Source = "OpenRGB RazerDevices.cpp:3067 at b9d903b5" },

        new() { ProductId = 0x026c, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_huntsman_v2_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:3103 at b9d903b5" },

        new() { ProductId = 0x026d, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Lights = [
                At(Named(1, 0x29), 0, 1), At(Named(2, 0x3a), 0, 2), At(Named(3, 0x3b), 0, 3),
                At(Named(4, 0x3c), 0, 4), At(Named(5, 0x3d), 0, 5), At(Named(6, 0x3e), 0, 6),
                At(Named(7, 0x3f), 0, 7), At(Named(8, 0x40), 0, 8), At(Named(9, 0x41), 0, 9),
                At(Named(10, 0x42), 0, 10), At(Named(11, 0x43), 0, 11), At(Named(12, 0x44), 0, 12),
                At(Named(13, 0x45), 0, 13), At(Named(14, 0x49), 0, 14), At(Named(15, 0x4c), 0, 15),

                At(Named(17, 0x35), 1, 1), At(Named(18, 0x1e), 1, 2), At(Named(19, 0x1f), 1, 3),
                At(Named(20, 0x20), 1, 4), At(Named(21, 0x21), 1, 5), At(Named(22, 0x22), 1, 6),
                At(Named(23, 0x23), 1, 7), At(Named(24, 0x24), 1, 8), At(Named(25, 0x25), 1, 9),
                At(Named(26, 0x26), 1, 10), At(Named(27, 0x27), 1, 11), At(Named(28, 0x2d), 1, 12),
                At(Named(29, 0x2e), 1, 13), At(Named(33, 0x2b), 2, 1), At(Named(34, 0x14), 2, 2),
                At(Named(35, 0x1a), 2, 3), At(Named(36, 0x08), 2, 4), At(Named(37, 0x15), 2, 5),
                At(Named(38, 0x17), 2, 6), At(Named(39, 0x1c), 2, 7), At(Named(40, 0x18), 2, 8),
                At(Named(41, 0x0c), 2, 9), At(Named(42, 0x12), 2, 10), At(Named(43, 0x13), 2, 11),
                At(Named(44, 0x2f), 2, 12), At(Named(45, 0x30), 2, 13), At(Named(47, 0x31), 2, 15),

                At(Named(49, 0x39), 3, 1), At(Named(50, 0x04), 3, 2), At(Named(51, 0x16), 3, 3),
                At(Named(52, 0x07), 3, 4), At(Named(53, 0x09), 3, 5), At(Named(54, 0x0a), 3, 6),
                At(Named(55, 0x0b), 3, 7), At(Named(56, 0x0d), 3, 8), At(Named(57, 0x0e), 3, 9),
                At(Named(58, 0x0f), 3, 10), At(Named(59, 0x33), 3, 11), At(Named(60, 0x34), 3, 12),
                At(Named(63, 0x28), 3, 15),

                At(Named(65, 0xe1), 4, 1), At(Named(67, 0x1d), 4, 3), At(Named(68, 0x1b), 4, 4),
                At(Named(69, 0x06), 4, 5), At(Named(70, 0x19), 4, 6), At(Named(71, 0x05), 4, 7),
                At(Named(72, 0x11), 4, 8), At(Named(73, 0x10), 4, 9), At(Named(74, 0x36), 4, 10),
                At(Named(75, 0x37), 4, 11), At(Named(76, 0x38), 4, 12), At(Named(79, 0xe5), 4, 15),

                At(Named(81, 0xe0), 5, 1), At(Labeled(82, LightLabel.Fn), 5, 2), At(Named(85, 0xe2), 5, 5),
                At(Named(89, 0xe6), 5, 9), At(Labeled(90, LightLabel.Fn), 5, 10), At(Named(91, 0xe4), 5, 11)
            ],
            Source = "OpenRGB RazerDevices.cpp:3687 at b9d903b5, keys from Polychromatic blade_advanced_2021_en_US.svg cd024b2 (drawn for it, commit c12135c), one source (uchroma uchroma/server/data/laptop.yaml ab05c7f, its parent's key_mapping names cells outside its own 6x16)" },

        new() { ProductId = 0x026e, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "openrazer frame of 6 by 16, keys unnamed" },

        new() { ProductId = 0x026f, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 16,
            Lights = [Zone(0, 1), Zone(1, 2), Zone(2, 3), Zone(3, 4), Zone(4, 5), Zone(5, 6),
                Zone(6, 7), Zone(7, 8), Zone(8, 9), Zone(9, 10), Zone(10, 11), Zone(11, 12),
                Zone(12, 13), Zone(13, 14), Zone(14, 15), Zone(15, 16)],
            Source = "OpenRGB RazerDevices.cpp:3723 at b9d903b5" },

        new() { ProductId = 0x0270, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyboardRecipe = "razer_laptop_common_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "OpenRGB RazerDevices.cpp:3831 at b9d903b5" },

        new() { ProductId = 0x0271, Plan = RazerLightPlan.Frame, Rows = 5, Columns = 16,
            KeyboardRecipe = "razer_blackwidow_v3_mini_layout",
            KeyBase = 0, KeyRows = 5, KeyColumns = 16, DeviceColumns = 16,
            Source = "OpenRGB RazerDevices.cpp:1723 at b9d903b5" },

        new() { ProductId = 0x0276, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyboardRecipe = "razer_blade_15_2021_advanced_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Lights = [
                At(Named(1, 0x29), 0, 1), At(Named(2, 0x3a), 0, 2), At(Named(3, 0x3b), 0, 3),
                At(Named(4, 0x3c), 0, 4), At(Named(5, 0x3d), 0, 5), At(Named(6, 0x3e), 0, 6),
                At(Named(7, 0x3f), 0, 7), At(Named(8, 0x40), 0, 8), At(Named(9, 0x41), 0, 9),
                At(Named(10, 0x42), 0, 10), At(Named(11, 0x43), 0, 11), At(Named(12, 0x44), 0, 12),
                At(Named(13, 0x45), 0, 13), At(Named(14, 0x49), 0, 14), At(Named(15, 0x4c), 0, 15)],
            SameKeyCells = [(2, 15, 2, 14), (3, 15, 3, 14)],
            Source = "OpenRGB RazerDevices.cpp:3795 at b9d903b5, row 0 keys from Polychromatic blade_advanced_2021_en_US.svg cd024b2" },

        new() { ProductId = 0x0279, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyboardRecipe = "razer_blade_17_pro_2021_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "OpenRGB RazerDevices.cpp:4226 at b9d903b5" },

        new() { ProductId = 0x0282, Plan = RazerLightPlan.Frame, Rows = 5, Columns = 15,
            KeyboardRecipe = "razer_huntsman_mini_layout",
            KeyBase = 0, KeyRows = 5, KeyColumns = 15, DeviceColumns = 15,
            Source = "OpenRGB RazerDevices.cpp:2995 at b9d903b5" },

        new() { ProductId = 0x0287, Plan = RazerLightPlan.Frame, Rows = 8, Columns = 23,
            KeyboardRecipe = "razer_blackwidow_v4_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 23, DeviceColumns = 23,
            Lights = [
                At(Edge(138), 6, 0), At(Edge(139), 6, 1), At(Edge(140), 6, 2), At(Edge(141), 6, 3), At(Edge(142), 6, 4), At(Edge(143), 6, 5), At(Edge(144), 6, 6), At(Edge(145), 6, 7), At(Edge(146), 6, 8), At(Edge(147), 6, 9), At(Edge(148), 6, 10), At(Edge(149), 6, 11), At(Edge(150), 6, 12), At(Edge(151), 6, 13), At(Edge(152), 6, 14), At(Edge(153), 6, 15), At(Edge(154), 6, 16), At(Edge(155), 6, 17)
            ],
            Source = "OpenRGB RazerDevices.cpp:1784 at b9d903b5" },

        new() { ProductId = 0x028a, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyboardRecipe = "razer_blade_15_2022_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "OpenRGB RazerDevices.cpp:3939 at b9d903b5" },

        new() { ProductId = 0x028b, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "openrazer frame of 6 by 16, keys unnamed" },

        new() { ProductId = 0x028c, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyboardRecipe = "razer_laptop_with_spacebar_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "OpenRGB RazerDevices.cpp:3867 at b9d903b5" },

        new() { ProductId = 0x028d, Plan = RazerLightPlan.Frame, Rows = 8, Columns = 23,
            KeyboardRecipe = "razer_blackwidow_v4_pro_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 23, DeviceColumns = 23,
            Lights = [
                At(Edge(138), 6, 0), At(Edge(139), 6, 1), At(Edge(140), 6, 2), At(Edge(141), 6, 3), At(Edge(142), 6, 4), At(Edge(143), 6, 5), At(Edge(144), 6, 6), At(Edge(145), 6, 7), At(Edge(146), 6, 8), At(Edge(147), 6, 9), At(Edge(148), 6, 10), At(Edge(149), 6, 11), At(Edge(150), 6, 12), At(Edge(151), 6, 13), At(Edge(152), 6, 14), At(Edge(153), 6, 15), At(Edge(154), 6, 16), At(Edge(155), 6, 17), At(Edge(161), 7, 0), At(Edge(162), 7, 1), At(Edge(163), 7, 2), At(Edge(164), 7, 3), At(Edge(165), 7, 4), At(Edge(166), 7, 5), At(Edge(167), 7, 6), At(Edge(168), 7, 7), At(Edge(169), 7, 8), At(Edge(170), 7, 9), At(Edge(171), 7, 10), At(Edge(172), 7, 11), At(Edge(173), 7, 12), At(Edge(174), 7, 13), At(Edge(175), 7, 14), At(Edge(176), 7, 15), At(Edge(177), 7, 16), At(Edge(178), 7, 17), At(Edge(179), 7, 18), At(Edge(180), 7, 19)
            ],
            Source = "OpenRGB RazerDevices.cpp:1868 at b9d903b5" },

        new() { ProductId = 0x028f, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 10,
            Lights = [Zone(0, 1), Zone(1, 2), Zone(2, 3), Zone(3, 4), Zone(4, 5), Zone(5, 6),
                Zone(6, 7), Zone(7, 8), Zone(8, 9), Zone(9, 10)],
            Source = "OpenRGB RazerDevices.cpp:2444 at b9d903b5" },

        new() { ProductId = 0x0290, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_deathstalker_v2_pro_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:2755 at b9d903b5" },

        new() { ProductId = 0x0292, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_deathstalker_v2_pro_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:2791 at b9d903b5" },

        new() { ProductId = 0x0293, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_blackwidow_v4_x_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:2012 at b9d903b5" },

        new() { ProductId = 0x0295, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_deathstalker_v2_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:2660 at b9d903b5" },

        new() { ProductId = 0x0296, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 17,
            KeyboardRecipe = "razer_deathstalker_v2_pro_tkl_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 17, DeviceColumns = 17,
            Source = "OpenRGB RazerDevices.cpp:2719 at b9d903b5" },

        new() { ProductId = 0x0298, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 17,
            KeyboardRecipe = "razer_deathstalker_v2_pro_tkl_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 17, DeviceColumns = 17,
            Source = "OpenRGB RazerDevices.cpp:2698 at b9d903b5" },

        new() { ProductId = 0x029d, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyboardRecipe = "razer_laptop_with_spacebar_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "OpenRGB RazerDevices.cpp:3903 at b9d903b5" },

        new() { ProductId = 0x029e, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "openrazer frame of 6 by 16, keys unnamed" },

        new() { ProductId = 0x029f, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Lights = [
                At(Named(1, 0x29), 0, 1), At(Named(2, 0x3a), 0, 2), At(Named(3, 0x3b), 0, 3),
                At(Named(4, 0x3c), 0, 4), At(Named(5, 0x3d), 0, 5), At(Named(6, 0x3e), 0, 6),
                At(Named(7, 0x3f), 0, 7), At(Named(8, 0x40), 0, 8), At(Named(9, 0x41), 0, 9),
                At(Named(10, 0x42), 0, 10), At(Named(11, 0x43), 0, 11), At(Named(12, 0x44), 0, 12),
                At(Named(13, 0x45), 0, 13), At(Named(14, 0x4c), 0, 14),

                At(Named(17, 0x35), 1, 1), At(Named(18, 0x1e), 1, 2), At(Named(19, 0x1f), 1, 3),
                At(Named(20, 0x20), 1, 4), At(Named(21, 0x21), 1, 5), At(Named(22, 0x22), 1, 6),
                At(Named(23, 0x23), 1, 7), At(Named(24, 0x24), 1, 8), At(Named(25, 0x25), 1, 9),
                At(Named(26, 0x26), 1, 10), At(Named(27, 0x27), 1, 11), At(Named(28, 0x2d), 1, 12),
                At(Named(29, 0x2e), 1, 13),

                At(Named(33, 0x2b), 2, 1), At(Named(34, 0x14), 2, 2), At(Named(35, 0x1a), 2, 3),
                At(Named(36, 0x08), 2, 4), At(Named(37, 0x15), 2, 5), At(Named(38, 0x17), 2, 6),
                At(Named(39, 0x1c), 2, 7), At(Named(40, 0x18), 2, 8), At(Named(41, 0x0c), 2, 9),
                At(Named(42, 0x12), 2, 10), At(Named(43, 0x13), 2, 11), At(Named(44, 0x2f), 2, 12),
                At(Named(45, 0x30), 2, 13), At(Named(47, 0x31), 2, 15),

                At(Named(49, 0x39), 3, 1), At(Named(50, 0x04), 3, 2), At(Named(51, 0x16), 3, 3),
                At(Named(52, 0x07), 3, 4), At(Named(53, 0x09), 3, 5), At(Named(54, 0x0a), 3, 6),
                At(Named(55, 0x0b), 3, 7), At(Named(56, 0x0d), 3, 8), At(Named(57, 0x0e), 3, 9),
                At(Named(58, 0x0f), 3, 10), At(Named(59, 0x33), 3, 11), At(Named(60, 0x34), 3, 12),
                At(Named(63, 0x28), 3, 15),

                At(Named(65, 0xe1), 4, 1), At(Named(67, 0x1d), 4, 3), At(Named(68, 0x1b), 4, 4),
                At(Named(69, 0x06), 4, 5), At(Named(70, 0x19), 4, 6), At(Named(71, 0x05), 4, 7),
                At(Named(72, 0x11), 4, 8), At(Named(73, 0x10), 4, 9), At(Named(74, 0x36), 4, 10),
                At(Named(75, 0x37), 4, 11), At(Named(76, 0x38), 4, 12), At(Named(79, 0xe5), 4, 15),

                At(Named(81, 0xe0), 5, 1), At(Labeled(82, LightLabel.Fn), 5, 2), At(Named(85, 0xe2), 5, 5),
                At(Named(89, 0xe6), 5, 9), At(Labeled(90, LightLabel.Fn), 5, 10), At(Named(91, 0xe4), 5, 11)],
            Source = "openrazer frame of 6 by 16, keys from Polychromatic blade_16_2023_en_US.svg cd024b2, one source (uchroma uchroma/server/data/laptop.yaml ab05c7f, its parent's key_mapping names cells outside its own 6x16)" },

        new() { ProductId = 0x02a0, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "openrazer frame of 6 by 16, keys unnamed" },

        new() { ProductId = 0x02a1, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 10,
            Lights = [Zone(0, 1), Zone(1, 2), Zone(2, 3), Zone(3, 4), Zone(4, 5), Zone(5, 6),
                Zone(6, 7), Zone(7, 8), Zone(8, 9), Zone(9, 10)],
            Source = "OpenRGB RazerDevices.cpp:2480 at b9d903b5" },

        new() { ProductId = 0x02a3, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 8,
            Lights = [Zone(0, 1), Zone(1, 2), Zone(2, 3), Zone(3, 4), Zone(4, 5), Zone(5, 6),
                Zone(6, 7), Zone(7, 8)],
            Source = "OpenRGB RazerDevices.cpp:2516 at b9d903b5" },

        new() { ProductId = 0x02a5, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 18,
            KeyboardRecipe = "razer_blackwidow_v4_pro_75_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 18, DeviceColumns = 18,
            Source = "OpenRGB RazerDevices.cpp:1976 at b9d903b5" },

        new() { ProductId = 0x02a6, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyboardRecipe = "razer_huntsman_v3_pro_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:3139 at b9d903b5" },

        new() { ProductId = 0x02a7, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 19,
            KeyboardRecipe = "razer_huntsman_v3_pro_tkl_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 19, DeviceColumns = 19,
            Source = "OpenRGB RazerDevices.cpp:3175 at b9d903b5" },

        new() { ProductId = 0x02b0, Plan = RazerLightPlan.Frame, Rows = 5, Columns = 15,
            KeyBase = 0, KeyRows = 5, KeyColumns = 15, DeviceColumns = 15,
            Source = "openrazer frame of 5 by 15, keys unnamed" },

        new() { ProductId = 0x02b3, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 18,
            KeyboardRecipe = "razer_blackwidow_v4_pro_75_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 18, DeviceColumns = 18,
            Source = "OpenRGB RazerDevices.cpp:1904 at b9d903b5" },

        new() { ProductId = 0x02b4, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 18,
            KeyboardRecipe = "razer_blackwidow_v4_pro_75_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 18, DeviceColumns = 18,
            Source = "OpenRGB RazerDevices.cpp:1940 at b9d903b5" },

        new() { ProductId = 0x02b6, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "openrazer frame of 6 by 16, keys unnamed" },

        new() { ProductId = 0x02b8, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "openrazer frame of 6 by 16, keys unnamed" },

        new() { ProductId = 0x02b9, Plan = RazerLightPlan.Frame, Rows = 5, Columns = 14,
            KeyBase = 0, KeyRows = 5, KeyColumns = 14, DeviceColumns = 14,
            Source = "openrazer frame of 5 by 14, keys unnamed" },

        new() { ProductId = 0x02ba, Plan = RazerLightPlan.Frame, Rows = 5, Columns = 14,
            KeyBase = 0, KeyRows = 5, KeyColumns = 14, DeviceColumns = 14,
            Source = "openrazer frame of 5 by 14, keys unnamed" },

        new() { ProductId = 0x02c5, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 16,
            KeyBase = 0, KeyRows = 6, KeyColumns = 16, DeviceColumns = 16,
            Source = "openrazer frame of 6 by 16, keys unnamed" },

        new() { ProductId = 0x02c6, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 17,
            KeyBase = 0, KeyRows = 6, KeyColumns = 17, DeviceColumns = 17,
            Source = "openrazer frame of 6 by 17, keys unnamed" },

        new() { ProductId = 0x02c7, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 19,
            KeyBase = 0, KeyRows = 6, KeyColumns = 19, DeviceColumns = 19,
            Source = "openrazer frame of 6 by 19, keys unnamed" },

        new() { ProductId = 0x02cf, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "openrazer frame of 6 by 22, keys unnamed" },

        new() { ProductId = 0x02d2, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 18,
            KeyboardRecipe = "razer_blackwidow_v4_tkl_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 18, DeviceColumns = 18,
            Source = "OpenRGB RazerDevices.cpp:2156 at b9d903b5" },

        new() { ProductId = 0x02d4, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 18,
            KeyboardRecipe = "razer_blackwidow_v4_tkl_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 18, DeviceColumns = 18,
            Source = "OpenRGB RazerDevices.cpp:2120 at b9d903b5" },

        new() { ProductId = 0x02d5, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 18,
            KeyboardRecipe = "razer_blackwidow_v4_tkl_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 18, DeviceColumns = 18,
            Source = "OpenRGB RazerDevices.cpp:2084 at b9d903b5" },

        new() { ProductId = 0x02d7, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 18,
            KeyboardRecipe = "razer_blackwidow_v4_tkl_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 18, DeviceColumns = 18,
            Source = "OpenRGB RazerDevices.cpp:2048 at b9d903b5" },

        new() { ProductId = 0x02e4, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 22,
            KeyBase = 0, KeyRows = 6, KeyColumns = 22, DeviceColumns = 22,
            Source = "OpenRGB RazerDevices.cpp:3215 at b9d903b5" },

        new() { ProductId = 0x0517, Plan = RazerLightPlan.Frame, Rows = 2, Columns = 24,
            Lights = [
                Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7), Edge(8),
                Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14), Edge(15), Edge(16),
                Edge(17), Edge(18), Edge(19), Edge(20), Edge(21), Edge(22), Edge(23), Edge(24),
                Edge(25), Edge(26), Edge(27), Edge(28), Edge(29), Edge(30), Edge(31), Edge(32),
                Edge(33), Edge(34), Edge(35), Edge(36), Edge(37), Edge(38), Edge(39), Edge(40),
                Edge(41), Edge(42), Edge(43), Edge(44), Edge(45), Edge(46), Edge(47)],
            Source = "OpenRGB RazerDevices.cpp:9553 at b9d903b5" },

        new() { ProductId = 0x0518, Plan = RazerLightPlan.Frame, Rows = 2, Columns = 8,
            Lights = [
                Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14), Edge(15)],
            Source = "OpenRGB RazerDevices.cpp:9504 at b9d903b5" },

        new() { ProductId = 0x0532, Plan = RazerLightPlan.Frame, Rows = 2, Columns = 9,
            Lights = [
                Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7), Edge(8),
                Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14), Edge(15), Edge(16), Edge(17)],
            Source = "OpenRGB RazerDevices.cpp:6549 at b9d903b5" },

        new() { ProductId = 0x054a, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 14,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6),
                Edge(7), Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13)],
            Source = "OpenRGB RazerDevices.cpp:6585 at b9d903b5" },

        new() { ProductId = 0x0a24, Plan = RazerLightPlan.Frame, Rows = 6, Columns = 18,
            KeyboardRecipe = "razer_blackwidow_v3_tkl_layout",
            KeyBase = 0, KeyRows = 6, KeyColumns = 18, DeviceColumns = 18,
            Source = "OpenRGB RazerDevices.cpp:1659 at b9d903b5" },

        new() { ProductId = 0x0c00, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 15,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7), Edge(8),
                Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14)],
            Source = "OpenRGB RazerDevices.cpp:7971 at b9d903b5" },

        new() { ProductId = 0x0c04, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 19,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14), Edge(15),
                Edge(16), Edge(17), Edge(18)],
            Source = "OpenRGB RazerDevices.cpp:8068 at b9d903b5" },

        new() { ProductId = 0x0c05, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 19,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14), Edge(15),
                Edge(16), Edge(17), Edge(18)],
            Source = "OpenRGB RazerDevices.cpp:8248 at b9d903b5" },

        new() { ProductId = 0x0c08, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 17,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7), Edge(8),
                Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14), Edge(15), Edge(16)],
            Source = "OpenRGB RazerDevices.cpp:8104 at b9d903b5" },

        new() { ProductId = 0x0f03, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 17,
            Lights = [Zone(0, 1), Zone(1, 2), Zone(2, 3), Zone(3, 4), Zone(4, 5), Zone(5, 6),
                Zone(6, 7), Zone(7, 8), Zone(8, 9), Zone(9, 10), Zone(10, 11), Zone(11, 12),
                Zone(12, 13), Zone(13, 14), Zone(14, 15), Zone(15, 16), Zone(16, 17)],
            Source = "OpenRGB RazerDevices.cpp:8851 at b9d903b5" },

        new() { ProductId = 0x0f07, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 15,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14)],
            Source = "OpenRGB RazerDevices.cpp:8987 at b9d903b5" },

        new() { ProductId = 0x0f08, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 15,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14)],
            Source = "OpenRGB RazerDevices.cpp:9239 at b9d903b5" },

        new() { ProductId = 0x0f09, Plan = RazerLightPlan.Frame, Rows = 4, Columns = 16,
            Lights = [
                Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7), Edge(8),
                Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14), Edge(15), Edge(16),
                Edge(17), Edge(18), Edge(19), Edge(20), Edge(21), Edge(22), Edge(23), Edge(24),
                Edge(25), Edge(26), Edge(27), Edge(28), Edge(29), Edge(30), Edge(31), Edge(32),
                Edge(33), Edge(34), Edge(35), Edge(36), Edge(37), Edge(38), Edge(39), Edge(40),
                Edge(41), Edge(42), Edge(43), Edge(44), Edge(45), Edge(46), Edge(47), Edge(48),
                Edge(49), Edge(50), Edge(51), Edge(52), Edge(53), Edge(54), Edge(55), Edge(56),
                Edge(57), Edge(58), Edge(59), Edge(60), Edge(61), Edge(62), Edge(63)],
            Source = "OpenRGB RazerDevices.cpp:9155 at b9d903b5" },

        new() { ProductId = 0x0f0d, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 15,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7), Edge(8),
                Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14)],
            Source = "OpenRGB RazerDevices.cpp:9347 at b9d903b5" },

        new() { ProductId = 0x0f0e, Plan = RazerLightPlan.Frame, Rows = 2, Columns = 16,
            Lights = [
                Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7), Edge(8),
                Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14), Edge(15), Edge(16), Edge(17),
                Edge(18), Edge(19), Edge(20), Edge(21), Edge(22), Edge(23), Edge(24), Edge(25), Edge(26),
                Edge(27), Edge(28), Edge(29), Edge(30), Edge(31)],
            Source = "OpenRGB RazerDevices.cpp:9203 at b9d903b5" },

        new() { ProductId = 0x0f13, Plan = RazerLightPlan.Frame, Rows = 4, Columns = 16,
            Lights = [
                Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7), Edge(8),
                Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14), Edge(15), Edge(16), Edge(17),
                Edge(18), Edge(19), Edge(20), Edge(21), Edge(22), Edge(23), Edge(24), Edge(25), Edge(26),
                Edge(27), Edge(28), Edge(29), Edge(30), Edge(31), Edge(32), Edge(33), Edge(34), Edge(35),
                Edge(36), Edge(37), Edge(38), Edge(39), Edge(40), Edge(41), Edge(42), Edge(43), Edge(44),
                Edge(45), Edge(46), Edge(47), Edge(48), Edge(49), Edge(50), Edge(51), Edge(52), Edge(53),
                Edge(54), Edge(55), Edge(56), Edge(57), Edge(58), Edge(59), Edge(60), Edge(61), Edge(62), Edge(63)],
            Source = "OpenRGB RazerDevices.cpp:9627 at b9d903b5" },

        new() { ProductId = 0x0f19, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 4,
            Lights = [Zone(0, 1), Zone(1, 2), Zone(2, 3), Zone(3, 4)],
            Source = "OpenRGB RazerDevices.cpp:8396 at b9d903b5" },

        new() { ProductId = 0x0f1a, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 16,
            Lights = [Zone(0, 1), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7),
                Edge(8), Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14), Edge(15)],
            Source = "OpenRGB RazerDevices.cpp:8951 at b9d903b5" },

        new() { ProductId = 0x0f1b, Plan = RazerLightPlan.Frame, Rows = 4, Columns = 16,
            Lights = [
                Zone(0, 1), Zone(1, 2), Zone(2, 3), Zone(3, 4), Zone(4, 5), Zone(5, 6), Zone(6, 7), Zone(7, 8), Zone(8, 9),
                Zone(9, 10), Zone(10, 11), Zone(11, 12), Zone(12, 13), Zone(13, 14), Zone(14, 15), Zone(15, 16), Zone(16, 17), Zone(17, 18), Zone(18, 19),
                Zone(19, 20), Zone(20, 21), Zone(21, 22), Zone(22, 23), Zone(23, 24), Zone(24, 25), Zone(25, 26), Zone(26, 27), Zone(27, 28), Zone(28, 29),
                Zone(29, 30), Zone(30, 31), Zone(31, 32), Zone(32, 33), Zone(33, 34), Zone(34, 35), Zone(35, 36), Zone(36, 37), Zone(37, 38), Zone(38, 39),
                Zone(39, 40), Zone(40, 41), Zone(41, 42), Zone(42, 43), Zone(43, 44), Zone(44, 45), Zone(45, 46), Zone(46, 47), Zone(47, 48), Zone(48, 49),
                Zone(49, 50), Zone(50, 51), Zone(51, 52), Zone(52, 53), Zone(53, 54), Zone(54, 55), Zone(55, 56), Zone(56, 57), Zone(57, 58), Zone(58, 59),
                Zone(59, 60), Zone(60, 61), Zone(61, 62), Zone(62, 63), Zone(63, 64)],
            Source = "OpenRGB RazerDevices.cpp:9664 at b9d903b5" },

        new() { ProductId = 0x0f1d, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 8,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7)],
            Source = "OpenRGB RazerDevices.cpp:9275 at b9d903b5" },

        new() { ProductId = 0x0f20, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 8,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7)],
            Source = "OpenRGB RazerDevices.cpp:9311 at b9d903b5" },

        new() { ProductId = 0x0f21, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 12,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7), Edge(8),
                Edge(9), Edge(10), Edge(11)],
            Source = "OpenRGB RazerDevices.cpp:9701 at b9d903b5" },

        new() { ProductId = 0x0f2b, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 15,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6), Edge(7), Edge(8),
                Edge(9), Edge(10), Edge(11), Edge(12), Edge(13), Edge(14)],
            Source = "OpenRGB RazerDevices.cpp:9383 at b9d903b5" },

        new() { ProductId = 0x0f52, Plan = RazerLightPlan.Frame, Rows = 1, Columns = 12,
            Lights = [Edge(0), Edge(1), Edge(2), Edge(3), Edge(4), Edge(5), Edge(6),
                Edge(7), Edge(8), Edge(9), Edge(10), Edge(11)],
            Source = "OpenRGB RazerDevices.cpp:9738 at b9d903b5" },
    ];

    /// <summary>
    /// Must stay below s_rows. Static field initializers run in textual order, so Index runs only
    /// after s_rows has been filled. If this field were moved above s_rows, Index would read a null
    /// array during type initialization, and the class would fail to initialize on first use.
    /// </summary>
    private static readonly Dictionary<ushort, RazerLightRow> s_byProductId = Index();

    /// <summary>
    /// Builds the product id lookup used by Find and, through it, by Map. It runs once, from the
    /// static initializer above, and walks s_rows in table order. When two rows share a product id,
    /// the later one replaces the earlier one, so Find and Map only ever see the last row. Rows
    /// still exposes both, because it returns the array itself.
    /// </summary>
    private static Dictionary<ushort, RazerLightRow> Index()
    {
        // Sized to the row count up front, so adding every row never makes the dictionary resize
        // while it is being filled. With no duplicate ids, the row count is exactly the final
        // entry count.
        var map = new Dictionary<ushort, RazerLightRow>(s_rows.Length);
        // Uses the indexer rather than Add. A repeated ProductId therefore overwrites the earlier
        // entry instead of throwing, which would otherwise abort type initialization for the whole
        // class.
        foreach (var row in s_rows) map[row.ProductId] = row;
        // The dictionary is only read after this point: this class never adds to or removes from
        // it again. That is why a plain Dictionary is enough here, while the map cache needs a
        // concurrent one.
        return map;
    }

    /// <summary>
    /// Exposes the table in declaration order as a read-only list view over the same array, with no
    /// copy. It includes every row, even one whose product id is shadowed in s_byProductId by a
    /// later row with the same id. The list cannot be written through this interface, but the
    /// LightInfo arrays inside each row are the same instances Map hands out for rows it does not
    /// compose.
    /// </summary>
    internal static IReadOnlyList<RazerLightRow> Rows => s_rows;

    /// <summary>
    /// Looks up the row for a product id, or returns null when the table has no entry for it. Map
    /// relies on this null to return null itself, so an unknown device gets no light map at all
    /// rather than an empty one.
    /// </summary>
    internal static RazerLightRow? Find(ushort productId)
    {
        // A single hash lookup in the index built at type initialization; no scan of s_rows
        // happens here. When a product id appears twice in the table, this returns the later row.
        return s_byProductId.TryGetValue(productId, out var row) ? row : null;
    }

    /// <summary>
    /// Formats a stable product key: a fixed lowercase prefix, then the constant 0x1532 printed as
    /// four upper-case hex digits, then the product id in the same format. For example, product id
    /// 0x026b gives the prefix followed by ":1532:026B". The X4 format pads small ids, so 0x0037
    /// prints as 0037. Map stamps this value on every LightMap it builds.
    /// </summary>
    internal static string ProductKey(ushort productId) => $"razer:{(ushort)0x1532:X4}:{productId:X4}";

    /// <summary>
    /// Returns the light map for a product id and keyboard layout, building it on first use and
    /// returning the stored instance on every later call with the same key. It returns null when
    /// Find has no row. The layout only affects rows that have a KeyboardRecipe. For all other
    /// rows, the layout is reset before the cache lookup, so every caller of such a product shares
    /// one cache entry no matter which layout it asked for.
    /// </summary>
    internal static LightMap? Map(ushort productId, KeyboardLayout region = KeyboardLayout.AnsiQwerty)
    {
        // Resolved before touching the cache. Unknown ids therefore never create a cache entry,
        // and a later call with the same unknown id repeats this cheap lookup and gets null again.
        var row = Find(productId);
        // Null means the table has no row for this id; no LightMap is built and nothing is cached.
        if (row == null) return null;
        // Without a recipe, neither Compose nor the source text uses the layout. Forcing the
        // default folds every layout onto one key, so a call with another layout reuses the map
        // already stored under (productId, AnsiQwerty) instead of building an identical one. The
        // lambda below captures this reassigned value, so the factory and the key always agree.
        if (row.KeyboardRecipe == null) region = KeyboardLayout.AnsiQwerty;
        // GetOrAdd stores at most one map per (productId, region) pair. If two threads ask for the
        // same missing key at once, the factory may run in both, but only one result is kept and
        // both callers receive that stored one. A factory that throws stores nothing, so the next
        // call tries again.
        return s_maps.GetOrAdd((productId, region), _ =>
        {
            // HasKeys is read from the row. When it is true, a fresh array is composed for this
            // region. Otherwise the row's own Lights array is handed to the LightMap as it stands,
            // with the positions written in the table, or none for entries that did not use At.
            var lights = row.HasKeys ? Compose(row, region) : row.Lights;
            // For recipe rows, the map's source text gets the recipe name and the layout appended
            // after a comma. This keeps two cached maps of the same product apart by their source
            // text. An enum interpolates as its member name, so with Source S and recipe R under
            // the default layout the result reads "S, R AnsiQwerty". Rows without a recipe keep
            // their Source unchanged.
            string source = row.KeyboardRecipe != null
                ? $"{row.Source}, {row.KeyboardRecipe} {region}" : row.Source;
            // Every map built here carries the product key from ProductKey, so consumers can tell
            // which product a cached map belongs to without the raw id.
            return new LightMap(lights, source) { Product = ProductKey(productId) };
        });
    }

    /// <summary>
    /// Builds the light list for a row that has a key grid, in three parts. First comes one light
    /// per grid cell that fits the frame and is not already listed in Lights. Then come the copies
    /// requested by SameKeyCells. Last come the row's explicit Lights. Map calls it once per cache
    /// key. Calling it directly builds a new array every time and bypasses the cache. The row must
    /// have a non-null Lights array, because its Length is read and it is enumerated.
    /// </summary>
    internal static LightInfo[] Compose(RazerLightRow row, KeyboardLayout region)
    {
        // With no recipe, recipe stays null and every grid cell in range becomes an unnamed key.
        // With a recipe, the recipe decides which cells hold a key and what each one is. The
        // region reaches nothing else in this method, which is why Map can drop it for rows
        // without a recipe.
        var recipe = row.KeyboardRecipe != null ? KeyboardLayouts.Build(row.KeyboardRecipe, region) : null;
        // The capacity is the grid size plus the explicit lights, which is the count when no cell
        // is skipped and SameKeyCells is empty. For a plain 6 by 22 row it is 6 * 22 + 0 = 132.
        // For a 9 by 22 frame with a 6 by 22 key grid and three listed rows of 22 lights, it is
        // 132 + 66 = 198. Skipped cells leave the list shorter, and SameKeyCells copies can make
        // it grow past this size.
        var cells = new List<LightInfo>(row.KeyRows * row.KeyColumns + row.Lights.Length);
        // Holds the addresses the row already lists in Lights, so the grid never produces a second
        // light for an address the table describes by hand.
        var placed = new HashSet<int>();
        // Filled before the grid loop so the Contains check below sees every explicit address,
        // including ones at grid positions the loop reaches early. A repeated address in Lights
        // adds to the set once, harmlessly.
        foreach (var light in row.Lights) placed.Add(light.Address);
        // Key rows are walked in row-major order. When KeyColumns equals DeviceColumns and KeyBase
        // is 0, which holds for every row in the table that sets them, the generated cells come
        // out in ascending address order.
        for (int r = 0; r < row.KeyRows; r++)
        {
            // Covers KeyColumns cells per key row. Column counts larger than the frame are caught
            // below by the bounds check, not here.
            for (int c = 0; c < row.KeyColumns; c++)
            {
                // Stays null whenever there is no recipe, through the null-conditional call, so
                // the skip below only applies to recipe rows.
                string? name = recipe?.GetKeyNameAt(r, c);
                // With a recipe, a null or empty name means the layout has no key at that cell,
                // and no light is produced for it. Without a recipe this check is bypassed, so
                // every in-range cell becomes a plain key. That is how rows with only a grid size
                // end up with one unnamed key per cell.
                if (recipe != null && string.IsNullOrEmpty(name)) continue;
                // Flattens the key cell to a linear index, offset by KeyBase. With KeyBase 0 and
                // KeyColumns 22, cell (2, 5) gives 0 + 2 * 22 + 5 = 49.
                int index = row.KeyBase + r * row.KeyColumns + c;
                // Folds the linear index back into a device row and column using DeviceColumns,
                // which may differ from KeyColumns. For example, with KeyColumns 22 and
                // DeviceColumns 16, key cell (0, 20) has index 20 and lands at device row 1,
                // column 4. When both widths are equal and KeyBase is 0, the device position
                // equals the key position.
                int deviceRow = index / row.DeviceColumns, deviceColumn = index % row.DeviceColumns;
                // Drops cells whose device position falls outside the Rows by Columns frame
                // without any error. This happens when the folded row reaches Rows, or when
                // DeviceColumns is wider than Columns. Such cells simply have no light.
                if (deviceRow >= row.Rows || deviceColumn >= row.Columns) continue;
                // Uses the frame width Columns, not DeviceColumns, matching the address rule used
                // by At in the table. For a row with Columns 22 and DeviceColumns 16, key cell (1,
                // 3) has index 1 * 16 + 3 = 19, device position (1, 3), and address 1 * 22 + 3 =
                // 25.
                int address = deviceRow * row.Columns + deviceColumn;
                // Explicit lights win over generated ones. In a 6 by 22 row that lists
                // At(Named(23, …), 1, 1), cell (1, 1) has address 23. That address is in placed,
                // so the grid makes nothing there, and the named light appears later when Lights
                // is appended.
                if (placed.Contains(address)) continue;
                // Set on each branch below, then positioned and added once after the branch.
                LightInfo light;
                // Without a recipe the cell becomes a key with usage 0 and source None. Only its
                // position, added below, tells such cells apart.
                if (recipe == null) light = Key(address);
                else
                {
                    // Asks the recipe for the same cell's key usage code, label and label number.
                    // These outputs choose the kind of light below: a non-zero usage wins, and the
                    // label values are used only for the fall-through case.
                    recipe.TryResolveAt(r, c, out var hid, out var label, out var labelNumber);
                    // Priority order: a non-zero usage makes a generated key; otherwise a name
                    // exactly equal to "Logo" makes a logo light; otherwise a name containing
                    // "Underglow" makes an edge light, matched with ordinal, case-sensitive
                    // comparison; anything else becomes an Other light carrying the recipe's label
                    // and number. name! is safe here because a recipe exists and the check above
                    // already skipped null or empty names.
                    light = hid != 0
                        ? new LightInfo(address, LightKind.Key, hid, LightKeySource.Generated)
                        : name == "Logo" ? Logo(address)
                        : name!.Contains("Underglow", StringComparison.Ordinal) ? Edge(address)
                        : new LightInfo(address, LightKind.Other, 0, LightKeySource.None)
                            { Label = label, LabelNumber = labelNumber };
                }
                // Every generated cell is positioned in device coordinates, with X as the device
                // column and Y as the device row, not in key-grid coordinates. It has size 1 by 1
                // and HasPosition set.
                cells.Add(At(light, deviceRow, deviceColumn));
            }
        }
        {
            // Each tuple reads as (target row, target column, key row, key column). It asks that
            // the light generated at the key cell also appear at the target cell. For example, (2,
            // 15, 2, 14) in a 16-column frame looks for address 2 * 16 + 14 = 46 and adds a light
            // at address 47 with X 15 and Y 2. A row without such pairs skips this loop.
            foreach (var (row_, column, keyRow, keyColumn) in row.SameKeyCells)
            {
                // A linear search over the cells built so far. Because row.Lights is only appended
                // after this loop, only grid-generated cells can match; a key cell the table lists
                // in Lights is never found here. The address uses row.Columns, the same frame
                // width as the grid.
                int index = cells.FindIndex(l => l.Address == keyRow * row.Columns + keyColumn);
                // When the key cell produced no light, the pair is skipped without error. This
                // covers a cell the recipe leaves unnamed, one outside the frame, or one whose
                // address was in Lights.
                if (index < 0) continue;
                // Takes the matched light as the template for the target cell, so it keeps the
                // key's kind, usage and labels.
                var lead = cells[index];
                // Gives it the target address, computed with the same row * Columns + column rule.
                // In the example above that is 2 * 16 + 15 = 47.
                lead.Address = row_ * row.Columns + column;
                // The position follows the target cell. Width, Height and HasPosition keep the
                // values At gave the matched light.
                lead.X = column;
                // Y is the target row, matching the At convention of Y for the row and X for the
                // column.
                lead.Y = row_;
                // Appended after all grid cells, so the final order is: grid cells, then these
                // copies in SameKeyCells order, then the explicit lights.
                cells.Add(lead);
            }
            // Explicit lights go last, exactly as the table wrote them: with the positions At gave
            // them, or with none for entries that did not use At.
            cells.AddRange(row.Lights);
            // The collection expression copies the list into a new array, so each call returns its
            // own array that the cached LightMap then holds.
            return [.. cells];
        }
    }

    /// <summary>
    /// A with expression produces a new LightInfo whose X, Y, size and HasPosition are set, and
    /// leaves the argument untouched. In the table, At(light, row, col) pairs with an address equal
    /// to row * Columns + col. For example, At(Named(27, …), 1, 2) in a 25-column frame matches 25
    /// + 2 = 27.
    /// </summary>
    private static LightInfo At(LightInfo light, int row, int col) => light with
    {
        X = col, Y = row, Width = 1, Height = 1, HasPosition = true
    };

    /// <summary>
    /// A lamp numbered by the row. The first argument is its address and the second is the zone
    /// number stored on the light, so Zone(0, 1) is address 0 in zone 1. It has no key usage, and
    /// its source is None.
    /// </summary>
    private static LightInfo Zone(int address, int zone) =>
        new(address, LightKind.Zone, 0, LightKeySource.None) { Zone = zone };

    /// <summary>
    /// A logo lamp at the given address, with no key usage and source None. Compose builds the same
    /// shape for recipe cells named "Logo".
    /// </summary>
    private static LightInfo Logo(int address) =>
        new(address, LightKind.Logo, 0, LightKeySource.None);

    /// <summary>
    /// An edge lamp at the given address, with no key usage and source None. Compose builds the
    /// same shape for recipe cells whose name contains "Underglow", and the table uses it for strip
    /// and underglow rows.
    /// </summary>
    private static LightInfo Edge(int address) =>
        new(address, LightKind.Edge, 0, LightKeySource.None);

    /// <summary>
    /// A key lamp with usage 0 and source None. The table uses it for keys it cannot name, and
    /// Compose uses it for every grid cell of a row without a recipe.
    /// </summary>
    private static LightInfo Key(int address) =>
        new(address, LightKind.Key, 0, LightKeySource.None);

    /// <summary>
    /// A key lamp carrying an explicit usage code, marked LightKeySource.Generated. This is the
    /// same shape Compose gives recipe keys with a non-zero usage, so keys named in the table and
    /// keys named by a recipe look alike to consumers.
    /// </summary>
    private static LightInfo Named(int address, ushort usage) =>
        new(address, LightKind.Key, usage, LightKeySource.Generated);

    /// <summary>
    /// A lamp of kind Other that carries a label instead of a usage code. This is the same shape
    /// Compose builds for recipe cells that resolve to no usage and no special name, except that
    /// Compose also sets LabelNumber.
    /// </summary>
    private static LightInfo Labeled(int address, LightLabel label) =>
        new(address, LightKind.Other, 0, LightKeySource.None) { Label = label };
}
