/*
 * Maps 16-bit USB product IDs for one peripheral vendor's mice, keyboards, headsets, mouse pads
 * and speakers to display names. Each entry also records where the name came from, and pinned
 * commit identifiers fix which snapshot of the three third-party source projects the table
 * reflects. The table is a single static array of tuples with no lookup method of its own, so
 * callers scan or index it themselves. It holds no vendor ID, so a product ID only identifies a
 * device once the vendor has already been matched. No state changes after type initialization, and
 * no particular call order is required.
 */
namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// SteelSeries PID → friendly-name lookup snapshotted from the OpenRGB,
/// rivalcfg and SignalRGB plugin projects. Source modules in the third
/// element; the commits used are pinned below so the snapshot can be refreshed.
/// </summary>
internal static class SteelSeriesNames
{
    /// <summary>
    /// Commit identifier for the first source project, the one cited as "OpenRGB" in the Source
    /// column. Like the two constants below, it is a 40-character hexadecimal string, the length of
    /// a Git SHA-1 commit hash. To refresh the table, check that project out at this commit,
    /// regenerate the matching rows, and then move the constant forward together with the changed
    /// rows. The line numbers in the Source strings only make sense at the pinned revision. If the
    /// constant is updated without regenerating the rows, or the rows without the constant, the
    /// cited locations stop matching.
    /// </summary>
    internal const string OpenRgbCommit = "b9d903b544a40486709c4ca097d0b234b617db9c";
    internal const string RivalcfgCommit = "779ea52c68cbf8d21234d9e0d81718225f680819";
    internal const string SignalPluginsCommit = "95031635526054e267124fb32cf04509375f34ea";

    internal static readonly (ushort Pid, string Name, string Source)[] All = new[]
    {
        ( (ushort)0x0616, "SteelSeries Apex M750", "OpenRGB SteelSeriesControllerDetect.cpp:558" ),
        ( (ushort)0x1202, "SteelSeries Apex (OG)/Apex Fnatic", "OpenRGB SteelSeriesControllerDetect.cpp:559" ),
        ( (ushort)0x1206, "SteelSeries Apex 350", "OpenRGB SteelSeriesControllerDetect.cpp:560" ),
        ( (ushort)0x1229, "SteelSeries Siberia 350", "OpenRGB SteelSeriesControllerDetect.cpp:522" ),
        ( (ushort)0x1250, "SteelSeries Arctis 5", "OpenRGB SteelSeriesControllerDetect.cpp:524" ),
        ( (ushort)0x1252, "SteelSeries Arctis Pro", "SignalRGB Steelseries_Arctis_Pro_Headset.js:1" ),
        ( (ushort)0x1280, "SteelSeries Arctis Pro GameDAC", "SignalRGB Steelseries_Arctis_Pro_GameDAC_Headset.js:1" ),
        ( (ushort)0x12AA, "SteelSeries Arctis 5", "OpenRGB SteelSeriesControllerDetect.cpp:525" ),
        ( (ushort)0x12EC, "SteelSeries Arctis Nova 3", "OpenRGB SteelSeriesControllerDetect.cpp:523" ),
        ( (ushort)0x1362, "SteelSeries Sensei [RAW] Diablo III Edition", "rivalcfg devices/sensei_raw.py:13" ),
        ( (ushort)0x1366, "SteelSeries Kinzu v2", "rivalcfg devices/kinzuv2.py:7" ),
        ( (ushort)0x1369, "SteelSeries Sensei [RAW]", "rivalcfg devices/sensei_raw.py:7" ),
        ( (ushort)0x136D, "SteelSeries Sensei [RAW] Guild Wars 2 Edition", "rivalcfg devices/sensei_raw.py:19" ),
        ( (ushort)0x136F, "SteelSeries Sensei [RAW] CoD Black Ops II Edition", "rivalcfg devices/sensei_raw.py:25" ),
        ( (ushort)0x1378, "SteelSeries Kinzu v2", "rivalcfg devices/kinzuv2.py:13" ),
        ( (ushort)0x137A, "SteelSeries Kana v2", "rivalcfg devices/kanav2.py:7" ),
        ( (ushort)0x1380, "SteelSeries Sensei [RAW] World of Tanks Edition", "rivalcfg devices/sensei_raw.py:31" ),
        ( (ushort)0x1384, "SteelSeries Rival", "rivalcfg devices/rival300.py:7" ),
        ( (ushort)0x1390, "SteelSeries Sensei [RAW] Heroes of the Storm Edition", "rivalcfg devices/sensei_raw.py:37" ),
        ( (ushort)0x1392, "SteelSeries Rival 300 Dota 2 Edition", "OpenRGB SteelSeriesControllerDetect.cpp:499" ),
        ( (ushort)0x1394, "SteelSeries Rival 300 CS:GO Fade Edition", "OpenRGB SteelSeriesControllerDetect.cpp:496" ),
        ( (ushort)0x1507, "SteelSeries QcK Prism", "SignalRGB Steelseries_Qck_Prism_Mousepad.js:1" ),
        ( (ushort)0x150A, "SteelSeries QCK Prism Cloth Medium", "OpenRGB SteelSeriesControllerDetect.cpp:530" ),
        ( (ushort)0x150D, "SteelSeries QCK Prism Cloth XL", "OpenRGB SteelSeriesControllerDetect.cpp:531" ),
        ( (ushort)0x1514, "SteelSeries QCK Prism Cloth XL CS:GO Neon Rider Ed.", "OpenRGB SteelSeriesControllerDetect.cpp:534" ),
        ( (ushort)0x1516, "SteelSeries QCK Prism Cloth 3XL", "OpenRGB SteelSeriesControllerDetect.cpp:536" ),
        ( (ushort)0x1518, "SteelSeries QCK Prism Cloth 4XL", "OpenRGB SteelSeriesControllerDetect.cpp:537" ),
        ( (ushort)0x151A, "SteelSeries QCK Prism Cloth 5XL", "OpenRGB SteelSeriesControllerDetect.cpp:538" ),
        ( (ushort)0x151C, "SteelSeries QCK Prism Cloth XL CS:GO Neo Noir Ed.", "OpenRGB SteelSeriesControllerDetect.cpp:535" ),
        ( (ushort)0x151E, "SteelSeries QCK Prism Cloth XL Destiny Ed.", "OpenRGB SteelSeriesControllerDetect.cpp:532" ),
        ( (ushort)0x1520, "SteelSeries QCK Prism Cloth XL Destiny 2 Lightfall Ed.", "OpenRGB SteelSeriesControllerDetect.cpp:533" ),
        ( (ushort)0x1610, "SteelSeries Apex Pro", "OpenRGB SteelSeriesControllerDetect.cpp:550" ),
        ( (ushort)0x1612, "SteelSeries Apex 7", "OpenRGB SteelSeriesControllerDetect.cpp:546" ),
        ( (ushort)0x1614, "SteelSeries Apex Pro TKL", "OpenRGB SteelSeriesControllerDetect.cpp:551" ),
        ( (ushort)0x1618, "SteelSeries Apex 7 TKL", "OpenRGB SteelSeriesControllerDetect.cpp:547" ),
        ( (ushort)0x161A, "SteelSeries Apex 3", "OpenRGB SteelSeriesControllerDetect.cpp:543" ),
        ( (ushort)0x161C, "SteelSeries Apex 5", "OpenRGB SteelSeriesControllerDetect.cpp:545" ),
        ( (ushort)0x1620, "SteelSeries Apex 9 Mini", "OpenRGB SteelSeriesControllerDetect.cpp:549" ),
        ( (ushort)0x1622, "SteelSeries Apex 3 TKL", "OpenRGB SteelSeriesControllerDetect.cpp:544" ),
        ( (ushort)0x1628, "SteelSeries Apex Pro TKL 2023 Wired", "OpenRGB SteelSeriesControllerDetect.cpp:552" ),
        ( (ushort)0x1630, "SteelSeries Apex Pro TKL 2023 Wireless", "OpenRGB SteelSeriesControllerDetect.cpp:553" ),
        ( (ushort)0x1632, "SteelSeries Apex Pro TKL 2023 Wireless", "OpenRGB SteelSeriesControllerDetect.cpp:554" ),
        ( (ushort)0x1634, "SteelSeries Apex 9 TKL", "OpenRGB SteelSeriesControllerDetect.cpp:548" ),
        ( (ushort)0x1640, "SteelSeries Apex Pro 3", "OpenRGB SteelSeriesControllerDetect.cpp:561" ),
        ( (ushort)0x1642, "SteelSeries Apex Pro TKL Gen 3 Wired", "OpenRGB SteelSeriesControllerDetect.cpp:555" ),
        ( (ushort)0x1644, "SteelSeries Apex Pro TKL Gen 3 Wireless", "OpenRGB SteelSeriesControllerDetect.cpp:556" ),
        ( (ushort)0x1646, "SteelSeries Apex Pro TKL Gen 3 Wireless", "OpenRGB SteelSeriesControllerDetect.cpp:557" ),
        ( (ushort)0x1700, "SteelSeries Rival 700", "OpenRGB SteelSeriesControllerDetect.cpp:509" ),
        ( (ushort)0x1702, "SteelSeries Rival 100", "OpenRGB SteelSeriesControllerDetect.cpp:489" ),
        ( (ushort)0x1704, "SteelSeries Rival 95 PC Bang", "rivalcfg devices/rival95.py:19" ),
        ( (ushort)0x1706, "SteelSeries Rival 95", "rivalcfg devices/rival95.py:7" ),
        ( (ushort)0x1707, "SteelSeries Rival 95 MSI Edition", "rivalcfg devices/rival95.py:13" ),
        ( (ushort)0x1708, "SteelSeries Rival 100 PC Bang", "rivalcfg devices/rival95.py:25" ),
        ( (ushort)0x170A, "SteelSeries Rival 100 (Dell China)", "rivalcfg devices/rival100.py:13" ),
        ( (ushort)0x170B, "SteelSeries Rival 100 Dota 2 Edition (retail)", "rivalcfg devices/rival100.py:19" ),
        ( (ushort)0x170C, "SteelSeries Rival 100 DotA 2 Edition", "OpenRGB SteelSeriesControllerDetect.cpp:490" ),
        ( (ushort)0x170E, "SteelSeries Rival 500", "rivalcfg devices/rival500.py:20" ),
        ( (ushort)0x1710, "SteelSeries Rival 300", "OpenRGB SteelSeriesControllerDetect.cpp:494" ),
        ( (ushort)0x1712, "SteelSeries Rival 300 Fallout 4 Edition", "rivalcfg devices/rival300.py:25" ),
        ( (ushort)0x1714, "Acer Predator Gaming Mouse (Rival 300)", "OpenRGB SteelSeriesControllerDetect.cpp:495" ),
        ( (ushort)0x1716, "SteelSeries Rival 300 CS:GO Fade Edition (stm32)", "OpenRGB SteelSeriesControllerDetect.cpp:497" ),
        ( (ushort)0x1718, "SteelSeries Rival 300 HP Omen Edition", "OpenRGB SteelSeriesControllerDetect.cpp:500" ),
        ( (ushort)0x171A, "SteelSeries Rival 300 CS:GO Hyperbeast Edition", "OpenRGB SteelSeriesControllerDetect.cpp:498" ),
        ( (ushort)0x171C, "SteelSeries Rival 300 Evil Geniuses Edition", "rivalcfg devices/rival300.py:31" ),
        ( (ushort)0x171E, "SteelSeries Rival 310 CS:GO Howl Edition", "OpenRGB SteelSeriesControllerDetect.cpp:503" ),
        ( (ushort)0x1720, "SteelSeries Rival 310", "OpenRGB SteelSeriesControllerDetect.cpp:502" ),
        ( (ushort)0x1722, "SteelSeries Sensei 310", "OpenRGB SteelSeriesControllerDetect.cpp:517" ),
        ( (ushort)0x1724, "SteelSeries Rival 600", "OpenRGB SteelSeriesControllerDetect.cpp:505" ),
        ( (ushort)0x1726, "SteelSeries Rival 650 Wireless", "OpenRGB SteelSeriesControllerDetect.cpp:508" ),
        ( (ushort)0x1729, "SteelSeries Rival 110", "OpenRGB SteelSeriesControllerDetect.cpp:493" ),
        ( (ushort)0x172B, "SteelSeries Rival 650", "OpenRGB SteelSeriesControllerDetect.cpp:507" ),
        ( (ushort)0x172E, "SteelSeries Rival 600 Dota 2 Edition", "OpenRGB SteelSeriesControllerDetect.cpp:506" ),
        ( (ushort)0x1730, "SteelSeries Rival 710", "OpenRGB SteelSeriesControllerDetect.cpp:510" ),
        ( (ushort)0x1736, "SteelSeries Rival 310 PUBG Edition", "OpenRGB SteelSeriesControllerDetect.cpp:504" ),
        ( (ushort)0x1810, "SteelSeries Rival 300S", "rivalcfg devices/rival300s.py:8" ),
        ( (ushort)0x1814, "SteelSeries Rival 105", "OpenRGB SteelSeriesControllerDetect.cpp:491" ),
        ( (ushort)0x1816, "SteelSeries Rival 106", "OpenRGB SteelSeriesControllerDetect.cpp:492" ),
        ( (ushort)0x1824, "SteelSeries Rival 3 (Old Firmware)", "OpenRGB SteelSeriesControllerDetect.cpp:511" ),
        ( (ushort)0x182A, "SteelSeries Prime Rainbow 6 Siege Black Ice Edition", "rivalcfg devices/prime.py:13" ),
        ( (ushort)0x182C, "SteelSeries Prime+", "rivalcfg devices/prime_plus.py:7" ),
        ( (ushort)0x182E, "SteelSeries Prime", "rivalcfg devices/prime.py:7" ),
        ( (ushort)0x1830, "SteelSeries Rival 3 Wireless", "OpenRGB SteelSeriesControllerDetect.cpp:513" ),
        ( (ushort)0x1832, "SteelSeries Sensei TEN", "OpenRGB SteelSeriesControllerDetect.cpp:515" ),
        ( (ushort)0x1834, "SteelSeries Sensei TEN CS:GO Neon Rider Edition", "OpenRGB SteelSeriesControllerDetect.cpp:516" ),
        ( (ushort)0x1836, "SteelSeries Aerox 3 Wired", "OpenRGB SteelSeriesControllerDetect.cpp:479" ),
        ( (ushort)0x1838, "SteelSeries Aerox 3 Wireless", "OpenRGB SteelSeriesControllerDetect.cpp:474" ),
        ( (ushort)0x183A, "SteelSeries Aerox 3 Wireless Wired", "OpenRGB SteelSeriesControllerDetect.cpp:475" ),
        ( (ushort)0x183C, "SteelSeries Rival 5", "OpenRGB SteelSeriesControllerDetect.cpp:514" ),
        ( (ushort)0x183E, "SteelSeries Rival 5 Destiny Edition", "rivalcfg devices/rival5.py:14" ),
        ( (ushort)0x1840, "SteelSeries Prime Wireless (2.4 GHz wireless mode)", "rivalcfg devices/prime_wireless_wireless.py:23" ),
        ( (ushort)0x1842, "SteelSeries Prime Wireless (wired mode)", "rivalcfg devices/prime_wireless_wired.py:11" ),
        ( (ushort)0x1848, "SteelSeries Prime Mini Wireless (2.4 GHz wireless mode)", "rivalcfg devices/prime_wireless_wireless.py:29" ),
        ( (ushort)0x184A, "SteelSeries Prime Mini Wireless (wired mode)", "rivalcfg devices/prime_wireless_wired.py:17" ),
        ( (ushort)0x184C, "SteelSeries Rival 3", "OpenRGB SteelSeriesControllerDetect.cpp:512" ),
        ( (ushort)0x184D, "SteelSeries Prime Mini", "rivalcfg devices/prime_mini.py:7" ),
        ( (ushort)0x1850, "SteelSeries Aerox 5 Wired", "OpenRGB SteelSeriesControllerDetect.cpp:486" ),
        ( (ushort)0x1852, "SteelSeries Aerox 5 Wireless", "OpenRGB SteelSeriesControllerDetect.cpp:480" ),
        ( (ushort)0x1854, "SteelSeries Aerox 5 Wireless Wired", "OpenRGB SteelSeriesControllerDetect.cpp:481" ),
        ( (ushort)0x1856, "SteelSeries Prime CS:GO Neo Noir Edition", "rivalcfg devices/prime.py:19" ),
        ( (ushort)0x1858, "SteelSeries Aerox 9 Wireless", "OpenRGB SteelSeriesControllerDetect.cpp:487" ),
        ( (ushort)0x185A, "SteelSeries Aerox 9 Wireless Wired", "OpenRGB SteelSeriesControllerDetect.cpp:488" ),
        ( (ushort)0x185C, "SteelSeries Aerox 5 Destiny 2 Edition Wireless", "OpenRGB SteelSeriesControllerDetect.cpp:482" ),
        ( (ushort)0x185E, "SteelSeries Aerox 5 Destiny 2 Edition Wireless Wired", "OpenRGB SteelSeriesControllerDetect.cpp:483" ),
        ( (ushort)0x1860, "SteelSeries Aerox 5 Diablo IV Edition Wireless", "OpenRGB SteelSeriesControllerDetect.cpp:484" ),
        ( (ushort)0x1862, "SteelSeries Aerox 5 Diablo IV Edition Wireless Wired", "OpenRGB SteelSeriesControllerDetect.cpp:485" ),
        ( (ushort)0x1870, "SteelSeries Rival 3 Gen 2", "rivalcfg devices/rival3_gen2.py:8" ),
        ( (ushort)0x1872, "SteelSeries Rival 3 Wireless Gen 2 (2.4 GHz mode)", "rivalcfg devices/rival3_wireless_gen2.py:8" ),
        ( (ushort)0x1874, "SteelSeries Aerox 9 Wireless WOW Edition (2.4 GHz wireless mode)", "rivalcfg devices/aerox9_wireless_wireless.py:29" ),
        ( (ushort)0x1876, "SteelSeries Aerox 9 Wireless WOW Edition (wired mode)", "rivalcfg devices/aerox9_wireless_wired.py:17" ),
        ( (ushort)0x1878, "SteelSeries Aerox 3 CS2 Dragon Lore Edition Wireless", "OpenRGB SteelSeriesControllerDetect.cpp:476" ),
        ( (ushort)0x187A, "SteelSeries Aerox 3 CS2 Dragon Lore Edition Wireless Wired", "OpenRGB SteelSeriesControllerDetect.cpp:477" ),
        ( (ushort)0x1890, "SteelSeries Aerox 3 Wireless Gen 2", "OpenRGB SteelSeriesControllerDetect.cpp:478" ),
        ( (ushort)0x1A00, "SteelSeries Arena 7", "SignalRGB Steelseries_Arena_7_Speakers.js:1" ),
        ( (ushort)0x1A05, "SteelSeries Arena 9", "SignalRGB Steelseries_Arena_9_Speakers.js:1" ),
        ( (ushort)0x233A, "SteelSeries Aerox 5 Diablo IV Edition", "SignalRGB Steelseries_Aerox_Wireless_Mouse.js:1" ),
        ( (ushort)0x3769, "SteelSeries QcK Prism XL Destiny Edition", "SignalRGB Steelseries_Qck_Mousepad.js:1" ),
    };
}
