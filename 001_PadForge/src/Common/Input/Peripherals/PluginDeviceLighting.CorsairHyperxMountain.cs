/*
 * Builds the plugin device descriptors for Corsair headsets, a HyperX mouse and the Mountain
 * Macropad, plus a ten-zone picture builder. Each descriptor ties a vendor and product id and a
 * HID interface to a Picture delegate that turns one colour per slot into output steps. Some
 * descriptors also carry Start steps to send before painting and HandBack steps to send when
 * giving the device back. The device lists are iterators, so nothing is built until a caller
 * enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

internal sealed partial class PluginDeviceLighting : IHidLightingFamily
{
    /// <summary>
    /// The Corsair headsets: the Virtuoso/HS80 family on the shared headset
    /// controller, the wired HS80, and the Void headsets.
    /// </summary>
    private static IEnumerable<PluginDevice> CorsairHeadsetPlugins()
    {
        // The HS80 report is the byte 203, then a count, then that many id/value pairs. Here the
        // count is 3, one pair each for red, green and blue of the single slot.
        yield return new PluginDevice
        {
            Name = "Corsair HS80 RGB Wired Gaming Headset",
            VendorId = 6940,
            ProductId = 2696,
            Plugin = "Corsair/Modern_Corsair/Corsair_HS80_RGB_Wired_Gaming_Headset.js",
            Interface = 3,
            UsagePage = 65477,
            Usage = 1,
            OutputLength = 16,
            Lights = new[] { Logo(0) },
            Slots = 1,
            Programs = s_icue,
            Picture = colors => new[]
            {
                PluginStep.Output(Frame(16, new byte[] { 203, 3, 28, R(colors[0]), 22, G(colors[0]), 23, B(colors[0]) })),
                PluginStep.Wait(1)
            }
        };

        // The Void entries share every setting except name, product id and script file, so they
        // are listed as tuples and expanded by the loop below. A name may repeat with different
        // product ids.
        var voids = new (string Name, ushort ProductId, string File)[]
        {
            ("Corsair Void Pro Headset", 2585, "Corsair_Void_Pro_HeadSet_0x0A19.js"),
            ("Corsair Void Pro Headset", 6947, "Corsair_Void_Pro_HeadSet_0x1B23.js"),
            ("Corsair Void Elite Headset", 2646, "Corsair_Void_Elite_HeadSet.js"),
            ("Corsair Void Elite Headset", 2642, "Corsair_Void_Elite_HeadSet_0x0A52.js"),
            ("Corsair Void Elite Wireless Headset", 2641, "Corsair_Void_Elite_HeadSet_Wireless_0x0A51.js"),
            ("Corsair Void Elite Wireless Headset", 2645, "Corsair_Void_Elite_HeadSet_Wireless_0x0A55.js"),
            ("Corsair Void Elite Wireless Headset", 2677, "Corsair_Void_Elite_HeadSet_Wireless_0x0A75.js")
        };
        // Each tuple yields one descriptor, so seven devices come out of this table.
        foreach (var (name, productId, file) in voids)
        {
            // Start sends the two-byte report ending in 1, and HandBack sends the same report
            // ending in 0. Picture uses the pair layout with a count of 6, one pair per channel
            // for each of the two zones. Colors must hold at least two entries, matching Slots.
            yield return new PluginDevice
            {
                Name = name,
                VendorId = 6940,
                ProductId = productId,
                Plugin = "Corsair/Void_HeadSets/" + file,
                Interface = 3,
                UsagePage = 65477,
                Usage = 1,
                OutputLength = AnswerMs,
                Lights = Zones(2),
                Slots = 2,
                Programs = s_icue,
                RepaintMs = 30,
                Start = new[] { PluginStep.Output(Frame(AnswerMs, new byte[] { AlienwareMonitorRepaintMs, 1 })) },
                Picture = colors => new[]
                {
                    PluginStep.Output(Frame(AnswerMs, new byte[]
                    {
                        203, 6,
                        28, R(colors[0]), 22, G(colors[0]), 23, B(colors[0]),
                        29, R(colors[1]), 24, G(colors[1]), 25, B(colors[1])
                    }))
                },
                HandBack = new[] { PluginStep.Output(Frame(AnswerMs, new byte[] { AlienwareMonitorRepaintMs, 0 })) }
            };
        }
    }

    /// <summary>
    /// Ten colours in one 64-byte report (four bytes per zone from offset 25),
    /// followed by the apply report.
    /// </summary>
    private static IEnumerable<PluginStep> TenZonePicture(int[] colors)
    {
        // Colors must hold at least ten entries, one per zone.
        byte[] report = new byte[64];
        new byte[] { 67, 189, 1, 16, 2 }.CopyTo(report, 0);
        // Bytes 5 to 22 (18 bytes) are set to 255, between the five-byte header and byte 23.
        Array.Fill(report, (byte)255, 5, 18);
        report[23] = 0;
        // Byte 24 holds 10, the same count the loop below writes.
        report[24] = 10;
        for (int i = 0; i < 10; i++)
        {
            // Zone i starts at 25 + 4i, so zone 0 is at 25 and zone 9 at 61, which leaves three
            // bytes up to index 63.
            PutRgb(report, 25 + i * 4, colors[i]);
        }
        yield return PluginStep.Output(report);
        // The colour report is followed by this short apply report, padded to 64 bytes.
        yield return PluginStep.Output(Frame(64, new byte[] { 67, 1 }));
    }

    /// <summary>The HyperX mice: PulseFire FPS Pro and both Pulsefire Haste Wireless ids.</summary>
    private static IEnumerable<PluginDevice> HyperxPlugins()
    {
        yield return new PluginDevice
        {
            Name = "HyperX PulseFire FPS Pro",
            VendorId = 2385,
            ProductId = 5929,
            Plugin = "HyperX/HyperX_Pulsefire_FPS_Pro.js",
            Interface = 2,
            OutputLength = 65,
            Lights = new[] { Wheel(0), Logo(1) },
            Slots = 2,
            Programs = new VendorProgram[] { VendorPrograms.Ngenuity },
            Picture = colors =>
            {
                // The first slot goes in bytes 5 to 7 and the second in bytes 8 to 10, so byte 11
                // comes just after both colours.
                byte[] report = Frame(65, new byte[] { 0, 216, 0, 0, 6 });
                PutRgb(report, 5, colors[0]);
                PutRgb(report, 8, colors[1]);
                report[11] = 100;
                return new[] { PluginStep.Output(report), PluginStep.Wait(1) };
            }
        };

    }

    /// <summary>The Mountain Macropad: twelve macro keys, three bytes each from offset 8.</summary>
    private static IEnumerable<PluginDevice> MountainPlugins()
    {
        // The third Start report is filled with 255, then its first six bytes are overwritten and
        // its last byte is cleared.
        byte[] init = new byte[65];
        Array.Fill(init, (byte)255);
        new byte[] { AnswerMs, 44, 10, 0, 255, 100 }.CopyTo(init, 0);
        init[64] = 0;
        // The twelve lights are macro keys numbered 1 to 12 for display, while their indexes run
        // from 0 to 11.
        yield return new PluginDevice
        {
            Name = "Mountain Macropad",
            VendorId = 12930,
            ProductId = 8,
            Plugin = "Mountain/Mountain_Macropad.js",
            Interface = 2,
            OutputLength = 65,
            Lights = Enumerable.Range(0, 12)
                .Select(i => new LightInfo(i, LightKind.Other, 0, LightKeySource.None)
                {
                    Label = LightLabel.MacroKey,
                    LabelNumber = i + 1
                })
                .ToArray(),
            Slots = 12,
            Start = new[]
            {
                PluginStep.Output(Frame(65, new byte[] { 0, 17 })),
                PluginStep.Output(Frame(65, new byte[] { 0, AnswerMs, 0, 0, 0, 1, 6 })),
                PluginStep.Output(init)
            },
            Picture = colors =>
            {
                byte[] report = Frame(65, new byte[] { 0, AnswerMs, 44, 0, 1, 0, 75, 0 });
                for (int i = 0; i < 12; i++)
                {
                    // Key i starts at 8 + 3i, so key 11 lands at 41 to 43, well inside the 65-byte
                    // report.
                    PutRgb(report, 8 + i * 3, colors[i]);
                }
                // Unlike the other pictures, this one returns a single report with no wait or
                // apply step.
                return new[] { PluginStep.Output(report) };
            }
        };
    }
}
