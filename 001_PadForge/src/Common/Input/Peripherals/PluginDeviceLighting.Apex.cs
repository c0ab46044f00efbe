// First-commit rows of PluginDeviceLighting.cs, kept out of the build (PadForge.csproj): the
// SteelSeries Apex M750 TKL and Apex Pro Mini wait for their key tables (PluginKeyTables.ApexM750Tkl,
// PluginKeyTables.ApexProMini), which no file gives.
using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

internal sealed partial class PluginDeviceLighting
{
    /// <summary>
    /// Yields four rows. The two Apex M750 TKL product ids share one start sequence and one
    /// picture. The two Apex Pro Mini product ids differ in the interface they open and in the
    /// command byte their picture writes.
    /// </summary>
    private static IEnumerable<PluginDevice> SteelSeriesKeyboards()
    {
        // The M750 rows differ only in name and product id. Each start step is a 513-byte feature
        // report, the same size as FeatureLength, and Frame zero-fills it after the bytes given.
        foreach (var (name, pid) in new[]
        {
            ("SteelSeries Apex M750 TKL", (ushort)0x0617),
            ("SteelSeries Apex M750 TKL PUBG Edition", (ushort)0x0619),
        })
            yield return new PluginDevice
            {
                Name = name, VendorId = 0x1038, ProductId = pid,
                Plugin = PluginKeyTables.ApexM750Tkl.Plugin, Interface = 2, FeatureLength = 513,
                Lights = PluginKeyNames.Lights(PluginKeyTables.ApexM750Tkl), Slots = 168,
                Programs = [VendorPrograms.SteelSeriesGG],
                Start =
                [
                    PluginStep.Feature(Frame(513, 0, 0, 0, 0, 3, 0, 0x81)),
                    PluginStep.Feature(Frame(513, 0, 0, 0, 0, 1, 0, 0x04, 0x01)),
                    PluginStep.Feature(Frame(513, 0, 0, 0, 0, 5, 1, 1, 1, 0x00, 0xEB, 0x0C, 0x0C)),
                    PluginStep.Feature(Frame(513, 0, 0, 0, 0, 4, 1, 0, 0, 0, 1)),
                    PluginStep.Feature(Frame(513, 0, 0, 0, 0, 3, 1, 4, 0, 45, 1)),
                    PluginStep.Feature(Frame(513, 0, 0, 0, 0, 4, 1, 0, 0xFE, 0, 6)),
                ],
                Picture = ApexM750Picture,
            };

        // Each tuple pairs a Pro Mini product id with its own interface and command byte. The
        // lambda captures command, so each row's picture writes its own byte at offset 1.
        foreach (var (pid, iface, command) in new[]
        {
            ((ushort)0x1626, 3, (byte)0x21),
            ((ushort)0x161E, 1, (byte)0x40),
        })
            yield return new PluginDevice
            {
                Name = "SteelSeries Apex Pro Mini", VendorId = 0x1038, ProductId = pid,
                Plugin = PluginKeyTables.ApexProMini.Plugin, Interface = iface,
                FeatureLength = 642, Lights = PluginKeyNames.Lights(PluginKeyTables.ApexProMini),
                Slots = 256, Programs = [VendorPrograms.SteelSeriesGG],
                // one colour per key, {index, r, g, b}
                Picture = (colors) => ApexProMiniPicture(colors, command),
            };
    }

    // all key colours in one feature report, then the push-config report
    internal static IEnumerable<PluginStep> ApexM750Picture(int[] colors)
    {
        // Colours start at byte 9, and key index i fills bytes i*3+9 to i*3+11. For example, index
        // 10 fills bytes 39 to 41, and with Slots at 168 the highest index, 167, fills bytes 510
        // to 512, the last three of the report.
        var packet = Frame(513, 0, 0, 0, 0, 0xFF, 0x01, 3, 6, 0x12);
        foreach (var index in PluginKeyTables.ApexM750Tkl.Indexes)
            PutRgb(packet, index * 3 + 9, colors[index]);
        yield return PluginStep.Feature(packet);
        // After every picture, the same report as the fifth start step goes out again.
        yield return PluginStep.Feature(Frame(513, 0, 0, 0, 0, 3, 1, 4, 0, 45, 1)); // PUSH_CONFIG
        // A wait step of 2 closes each picture, so it also comes before whatever is sent next.
        yield return PluginStep.Wait(2);
    }

    // {0x00, command, count, then {index, r, g, b} per key}
    internal static IEnumerable<PluginStep> ApexProMiniPicture(int[] colors, byte command)
    {
        var key = PluginKeyTables.ApexProMini.Indexes;
        // Byte 2 holds the key count as a byte. Entries run four bytes each from byte 3, so entry
        // i takes bytes 3+4i to 6+4i, and a 642-byte report holds at most 159 entries.
        var packet = Frame(642, 0, command, (byte)key.Length);
        for (var i = 0; i < key.Length; i++)
        {
            // The key's index is stored as one byte, which covers the 256 slots the row declares.
            packet[3 + i * 4] = (byte)key[i];
            PutRgb(packet, 4 + i * 4, colors[key[i]]);
        }
        // The Pro Mini sends only this one report per paint, with no push-config report and no
        // wait step.
        yield return PluginStep.Feature(packet);
    }

}
