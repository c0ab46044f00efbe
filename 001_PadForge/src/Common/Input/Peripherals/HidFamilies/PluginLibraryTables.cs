namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>
/// The boards each keyboard controller family names itself as, with their key tables. No file
/// gives a board's key table, so every list is empty and the devices that pick their board from
/// these lists stay out of <see cref="PluginDeviceLighting"/>'s device list (README).
/// </summary>
internal static class PluginLibraryTables
{
    public static readonly IReadOnlyList<PluginBoard> Sonix2 = [];
    public static readonly IReadOnlyList<PluginBoard> EVision = [];
    public static readonly IReadOnlyList<PluginBoard> ByTech = [];
    public static readonly IReadOnlyList<PluginBoard> Nuvoton = [];
    public static readonly IReadOnlyList<PluginBoard> Kbm = [];
    public static readonly IReadOnlyList<PluginBoard> Xiaohua = [];
    public static readonly IReadOnlyList<PluginBoard> Nuvoton2 = [];
}

/// <summary>
/// The QMK boards flashed with the plugin firmware. No file gives a board, so the list is empty
/// (README).
/// </summary>
internal static class PluginQmkTables
{
    public static readonly IReadOnlyList<PluginQmkBoard> Boards = [];
}
