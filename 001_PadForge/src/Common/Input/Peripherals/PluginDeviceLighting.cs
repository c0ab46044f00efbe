/*
 * Lists built-in lighting devices as PluginDevice entries and supplies the generators that turn
 * colours into the report sequences that paint them. Each entry links its Picture, StripPicture,
 * Answers or AskVariant delegate to one of the static methods here. Each method is a lazy
 * iterator, so no report is built until the caller enumerates it and runs the yielded steps in
 * order. Strip methods take colours by address plus a LED count per strip, resolved through
 * StripLeds. Keyboard entries with raw-HID firmware query the board first to confirm it answers
 * and to pick a key-table variant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

// The built-in lighting devices: mice, keyboards, strip controllers and QMK boards,
// with the reports that paint, start and hand back each of them.
internal sealed partial class PluginDeviceLighting
{
    // four output reports of 65 bytes, each with a fixed layout block and the
    // colours of two or three zones, 22 bytes apart
    internal static IEnumerable<PluginStep> FunctionPicture(int[] colors, bool iso, bool mini)
    {
        // The header array is created on every call, so patching index 13 for the iso layout
        // cannot leak into later calls.
        byte[] header = [67, 189, 3, 16, 1, 1, 0, 3, 0, 3, 0, 3, 0, 0, 0, 3];
        header[13] = iso ? (byte)3 : (byte)1;
        var first = Frame(65, header);
        foreach (var (index, value) in new (int, byte)[]
        {
            (26, 1), (27, 6), (29, 12), (31, 12), (33, 12), (35, 12), (37, 4),
            (48, 1), (49, 96), (51, 192), (53, 192), (55, 192), (57, 192), (59, 32),
        })
            first[index] = value;
        // The colours are read in order across the four reports: indexes 0–1 here, 2–4, 5–7 and
        // 8–9 in the later ones. The caller must therefore pass at least ten colours. With zones
        // 22 bytes apart, the two colours here start at bytes 23 and 45.
        for (var i = 0; i < 2; i++)
            PutRgb(first, i * 22 + 23, colors[i]);
        yield return PluginStep.Output(first);

        var second = Frame(65, 67, 61, 2);
        foreach (var (index, value) in new (int, byte)[]
        {
            (9, 1), (10, 128), (11, 1), (13, 3), (15, 3), (17, 3), (19, 3),
            (31, 1), (44, 192), (46, 70), (47, 14), (53, 1),
        })
            second[index] = value;
        // The three zones start at bytes 6, 28 and 50, so a three-byte colour at 50 still fits
        // inside the 65-byte report.
        for (var i = 0; i < 3; i++)
            PutRgb(second, i * 22 + 6, colors[i + 2]);
        yield return PluginStep.Output(second);

        var third = Frame(65, 67, 61, 1, 0, 0, 50, 4, 176, 17);
        foreach (var (index, value) in new (int, byte)[]
        {
            (14, 1), (16, 64), (24, 64), (26, 64), (27, 8), (28, 67), (29, 8), (30, 64),
            (36, 1), (38, mini ? (byte)240 : (byte)48), (40, 64), (42, mini ? (byte)224 : (byte)96),
            (44, iso ? (byte)112 : (byte)96), (46, 32), (48, 52), (58, 1), (60, 14), (62, 28),
        })
            third[index] = value;
        // Zone starts are 11, 33 and 55. The mini and iso flags only change layout bytes 38, 42
        // and 44 above, not where colours go.
        for (var i = 0; i < 3; i++)
            PutRgb(third, i * 22 + 11, colors[i + 5]);
        yield return PluginStep.Output(third);

        var fourth = Frame(65, 67, 38, 0, 28, 0, 12, 0, 12, 0, 10);
        foreach (var (index, value) in new (int, byte)[]
        {
            (19, 1), (20, 24), (22, 48), (24, 48), (26, 48), (28, 48),
        })
            fourth[index] = value;
        // The last two colours, indexes 8 and 9, land at bytes 16 and 38.
        for (var i = 0; i < 2; i++)
            PutRgb(fourth, i * 22 + 16, colors[i + 8]);
        yield return PluginStep.Output(fourth);
    }

    private static IEnumerable<PluginDevice> Glorious()
    {
        // Two wireless entries share a name but differ by product id. Every model shares the
        // vendor id, and only the wired flag changes how it is painted and handed back.
        ValueTuple<string, ushort, string, bool>[] models =
        [
            ("Glorious Model O Wireless", 0x2024, "Glorious_Model_O_Wireless.js", false),
            ("Glorious Model O Wireless", 0x2026, "Glorious_Model_O_Wireless.js", false),
            ("Glorious Model D Wireless", 0x2025, "Glorious_Model_D_Wireless.js", false),
            ("Glorious Model O Wireless - Wired", 0x2013, "Glorious_Model_O_Wireless_-_Wired.js", true),
            ("Glorious Model D Wireless - Wired", 0x2014, "Glorious_Model_D_Wireless_-_Wired.js", true),
        ];
        foreach (var (name, pid, plugin, wired) in models)
            yield return new PluginDevice
            {
                Name = name, VendorId = 0x258A, ProductId = pid,
                Plugin = "Glorious/" + plugin, Interface = 2, FeatureLength = 65, Lights = Zones(1),
                Slots = 1, Programs = [VendorPrograms.GloriousCore],
                Picture = (colors) => GloriousPicture(colors, wired),
                // wired boards get no hand-back; wireless ones revert the profile
                // and end direct mode
                HandBack = wired
                    ? []
                    :
                    [
                        PluginStep.Feature(Frame(65, 0, 0, 0, 2, 5, 2, 0, 1, 0xFF, 1, 0, 9)),
                        PluginStep.Feature(Frame(65, 0, 0, 0, 2, 2, 2, 2, 1, 0xFF)),
                        PluginStep.Feature(Frame(65, 0, 0, 0, 2, 2, 2, 2, 0, 0xFF)),
                    ],
            };
    }

    // one colour for the whole board; wired boards follow it with two more reports
    internal static IEnumerable<PluginStep> GloriousPicture(int[] colors, bool wired)
    {
        // Only colors[0] is used, so the whole device shows a single colour.
        var lightingOn = Frame(65, 0, 0, 0, 2, 8, 2, 0, 1, 0xFF, 4, 0, 9);
        PutRgb(lightingOn, 12, colors[0]);
        yield return PluginStep.Feature(lightingOn);
        // Wireless devices stop after the colour report. Wired ones also get the two reports that
        // close the wireless hand-back list.
        if (!wired) yield break;
        yield return PluginStep.Feature(Frame(65, 0, 0, 0, 2, 2, 2, 2, 1, 0xFF));
        yield return PluginStep.Feature(Frame(65, 0, 0, 0, 2, 2, 2, 2, 0, 0xFF));
    }

    private static byte[] ChromaReport(params ValueTuple<int, byte>[] bytes)
    {
        // The checksum is taken over the already-filled report and stored at byte 89. Any byte
        // written after this line would not be covered by it.
        var report = Frame(91, bytes);
        report[89] = RazerCrc(report);
        return report;
    }

    private static IEnumerable<PluginDevice> StripControllers()
    {
        // Slots reserve StripSpan colours for each of the three strips. PictureWith returns null
        // for this entry, and painting goes through StripPicture with the LED counts.
        yield return new PluginDevice
        {
            Name = "Razer Chroma Light Strip Set", VendorId = 0x1532, Programs = VendorPrograms.Razer,
            ProductId = 0x0F2C, Plugin = "Razer/Razer_Chroma_Light_Strip_Set.js", Interface = 1,
            UsagePage = 12, Usage = 1, FeatureLength = 381, Slots = StripSpan * 3,
            StripMaxLeds = [120, 120, 120], StripDefaultLeds = 80,
            Siblings = [new HidSibling(0, 12)],
            PictureWith = _ => null,
            SiblingStart =
            [
                PluginStep.Feature(ChromaReport((2, 31), (6, 1), (8, 55), (9, 1))),
                PluginStep.Feature(ChromaReport((2, 159), (6, 2), (8, 71), (9, 1), (10, 1))),
                PluginStep.Feature(ChromaReport((2, 31), (6, 2), (8, 132), (10, 1))),
                PluginStep.Feature(ChromaReport((2, 31), (6, 2), (8, 4), (9, 3), (10, 1))),
            ],
            SiblingHandBack =
            [
                PluginStep.Feature(ChromaReport((2, 31), (6, 1), (8, 55))),
            ],
            StripPicture = ChromaStripPicture,
        };
        yield return new PluginDevice
        {
            Name = "Vertagear RGB LED Upgrade Kits", VendorId = 0x1E71, ProductId = 0x2004,
            Plugin = "Nzxt/Vertagear_RGB_LED_Upgrade_Kits.js", Interface = 0, OutputLength = 64,
            Slots = StripSpan * 2, StripMaxLeds = [40, 40], StripDefaultLeds = 40,
            StripPicture = VertagearPicture,
        };
        // The Start report is sent before any picture.
        yield return new PluginDevice
        {
            Name = "SRGBmods Pico LC", VendorId = 0x16D0, ProductId = 0x1123,
            Plugin = "SRGBmods.net/SRGBmods_Pico_LC.js", Interface = 2, OutputLength = 65,
            Slots = StripSpan * 2, StripMaxLeds = [512, 512], StripDefaultLeds = 90,
            Start = [PluginStep.Output(Frame(65, (2, 1)))],
            StripPicture = PicoPicture,
        };
        // Sizes check out: a 5-byte header plus 20 LEDs of 3 bytes fills the 65-byte report
        // exactly, and 800 LEDs need 40 reports.
        yield return new PluginDevice
        {
            Name = "SRGBmods LED Controller v1", VendorId = 0x16D0, ProductId = 0x1205,
            Plugin = "SRGBmods.net/SRGBmods_LC_v1.js", Interface = 2, OutputLength = 65,
            Slots = StripSpan, StripMaxLeds = [800], StripDefaultLeds = 512,
            // {0x00, report number, report count, 0x00, 0xAA}, 20 leds a report
            StripPicture = (colors, leds) => SrgbModsPicture(colors, leds[0], 20, 65,
                (current, total) => [0, current, total, 0, 0xAA]),
        };
        // A 6-byte header plus 169 LEDs of 3 bytes is 513 bytes. The 4056-LED maximum is exactly
        // 24 full reports, so the report count fits in a byte.
        yield return new PluginDevice
        {
            Name = "SRGBmods LED Controller v2", VendorId = 0x16D0, ProductId = 0x1201,
            Plugin = "SRGBmods.net/SRGBmods_LC_v2.js", Interface = 0, OutputLength = 513,
            Slots = StripSpan, StripMaxLeds = [4056], StripDefaultLeds = 1014,
            // {0x00, report number, 0x00, report count, 0x00, 0xAA}, 169 leds a report
            StripPicture = (colors, leds) => SrgbModsPicture(colors, leds[0], 169, 513,
                (current, total) => [0, current, 0, total, 0, 0xAA]),
        };
    }

    /// <summary>
    /// The sign of the count picks the boolean passed to StripColors. A negative count is passed as
    /// its magnitude with false, and zero or a positive count is passed unchanged with true.
    /// </summary>
    private static int[] StripLeds(int[] byAddress, int strip, int leds) => leds < 0
        ? StripColors(byAddress, strip, -leds, false)
        : StripColors(byAddress, strip, leds, true);

    // one feature report per strip, the third strip with its own command
    internal static IEnumerable<PluginStep> ChromaStripPicture(int[] byAddress, IReadOnlyList<int> leds)
    {
        // Each of the three strips gets its own 381-byte report. After 6 header bytes that leaves
        // 375 bytes, or 125 LEDs, which covers the 120-LED maximum. A 10 ms wait follows every
        // report.
        for (var strip = 0; strip < 3; strip++)
        {
            var colors = StripLeds(byAddress, strip, leds[strip]);
            // The strip index is written twice, at bytes 2 and 3. Byte 5 holds colors.Length - 1,
            // so 80 LEDs store 79.
            var packet = Frame(381, 0, (byte)(strip == 2 ? 0x84 : 0x04), (byte)strip, (byte)strip, 0,
                (byte)(colors.Length - 1));
            for (var i = 0; i < colors.Length; i++)
                PutRgb(packet, 6 + i * 3, colors[i]);
            yield return PluginStep.Feature(packet);
            yield return PluginStep.Wait(10);
        }
    }

    // 20 leds a report in green-red-blue order, each report answered, then the
    // apply report for the channel
    internal static IEnumerable<PluginStep> VertagearPicture(int[] byAddress, IReadOnlyList<int> leds)
    {
        for (var strip = 0; strip < 2; strip++)
        {
            var colors = StripLeds(byAddress, strip, leds[strip]);
            // The channel is a bit mask, so strip 0 uses 1 and strip 1 uses 2.
            var channel = (byte)(1 << strip);
            var sent = 0;
            byte number = 0;
            // The maximum of 40 LEDs takes two data reports, numbered 0x10 and 0x11. A strip with
            // no LEDs skips this loop and only sends the apply report.
            while (sent < colors.Length)
            {
                var packet = Frame(64, 0x22, (byte)(0x10 | number), channel, 0);
                var count = Math.Min(20, colors.Length - sent);
                for (var i = 0; i < count; i++)
                {
                    // Each LED takes 3 bytes after a 4-byte header, so 20 LEDs end exactly at byte
                    // 63 of the 64-byte report.
                    packet[4 + i * 3] = G(colors[sent + i]);
                    packet[5 + i * 3] = R(colors[sent + i]);
                    packet[6 + i * 3] = B(colors[sent + i]);
                }
                sent += count;
                yield return PluginStep.Output(packet);
                // An input report is read after every output, so each data report and the apply
                // report are paired with a reply before the next is sent.
                yield return PluginStep.ReadInput(AnswerMs);
                number++;
            }
            yield return PluginStep.Output(Frame(64, 0x22, 0xA0, channel, 0, 1, 0, 0, 10, 0, 0, 0x80, 0, 50, 0, 0, 1));
            yield return PluginStep.ReadInput(AnswerMs);
        }
    }

    // {0x00, report number, 0x00, report count, strip number} and 20 leds a report
    internal static IEnumerable<PluginStep> PicoPicture(int[] byAddress, IReadOnlyList<int> leds)
    {
        for (var strip = 0; strip < 2; strip++)
        {
            var colors = StripLeds(byAddress, strip, leds[strip]);
            // The report count is rounded up. For example, 90 LEDs give 5 reports, the last one
            // carrying only 10 colours, and 512 LEDs give 26.
            var total = (colors.Length + 19) / 20;
            for (var n = 0; n < total; n++)
            {
                // Report numbers start at 1 and strip numbers are 1 and 2. Colours start at byte
                // 5, so 20 LEDs fill the 65-byte report.
                var packet = Frame(65, 0, (byte)(n + 1), 0, (byte)total, (byte)(strip + 1));
                var count = Math.Min(20, colors.Length - n * 20);
                for (var i = 0; i < count; i++)
                    PutRgb(packet, 5 + i * 3, colors[n * 20 + i]);
                yield return PluginStep.Output(packet);
            }
        }
        // One 1 ms wait follows both strips, not each report.
        yield return PluginStep.Wait(1);
    }

    /// <summary>
    /// Paints only strip 0. The head callback builds each report's header from its 1-based number
    /// and the total, and colours start right after however many bytes that header has.
    /// </summary>
    internal static IEnumerable<PluginStep> SrgbModsPicture(int[] byAddress, int leds, int perReport, int length,
        Func<byte, byte, byte[]> head)
    {
        var colors = StripLeds(byAddress, 0, leds);
        // A ceiling division, so a partly filled last report still gets sent.
        var total = (colors.Length + perReport - 1) / perReport;
        for (var n = 0; n < total; n++)
        {
            var header = head((byte)(n + 1), (byte)total);
            var packet = Frame(length, header);
            // For the last report this is the remainder. For example, 1014 LEDs at 169 per report
            // give exactly 6 full reports.
            var count = Math.Min(perReport, colors.Length - n * perReport);
            for (var i = 0; i < count; i++)
                PutRgb(packet, header.Length + i * 3, colors[n * perReport + i]);
            yield return PluginStep.Output(packet);
        }
    }

    private static IEnumerable<PluginDevice> QmkBoards()
    {
        foreach (var board in PluginQmkTables.Boards)
            foreach (var product in board.Products)
            {
                // A new Lazy is created for each product id, so the key table is built at most
                // once per device entry. It is shared by BuildLights and the variant lookup, but
                // not across products of the same board.
                var table = new Lazy<PluginKeyTable>(board.Table);
                yield return new PluginDevice
                {
                    Name = board.Name, VendorId = board.Vendor, ProductId = product, Plugin = board.Plugin,
                    Interface = 1, UsagePage = 0xFF60, Usage = 0x61, OutputLength = 33, QmkFirmware = true,
                    BuildLights = () => PluginKeyNames.Lights(table.Value),
                    Slots = 256,
                    Answers = QmkAnswers,
                    Otherwise = (io, wait) => QmkRawHidLighting.Begin(io, wait, QmkLighting.Product(board.Vendor, product)),
                    AskVariant = (io, _, wait) => QmkVariant(board, table, io, wait),
                    Start = [PluginStep.Output(Frame(32, 0, 0x25)), PluginStep.Wait(30)],
                    Picture = (colors) => QmkPicture(colors, board.LedsPerReport, board.GreenBlueRed),
                    HandBack = [PluginStep.Output(Frame(32, 0, 0x26)), PluginStep.Wait(30)],
                };
            }
    }

    // the variant whose id matches the board's answer, else the one without an id,
    // else the board's own table
    internal static PluginVariant QmkVariant(PluginQmkBoard board, Lazy<PluginKeyTable> table, IHidReportChannel io,
        Action<int> wait)
    {
        Func<int[], IEnumerable<PluginStep>> picture =
            (colors) => QmkPicture(colors, board.LedsPerReport, board.GreenBlueRed);
        // Boards without variants use their own table without sending any query.
        if (board.Variants == null)
            return VariantOf(table.Value, picture);
        // A failed query returns null. The first pass then matches an id-less variant, which is
        // the same choice as the fallback pass.
        var unique = QmkUniqueByte(io, wait);
        foreach (var (id, build) in board.Variants)
            if (id == unique)
                return VariantOf(build(), picture);
        foreach (var (id, build) in board.Variants)
            if (id == null)
                return VariantOf(build(), picture);
        return VariantOf(table.Value, picture);
    }

    internal static byte? QmkUniqueByte(IHidReportChannel io, Action<int> wait)
    {
        // Nothing is read unless the request report is written within 1000 ms. The wait callback
        // may be null, in which case no pause happens.
        if (!io.WriteOutput(Frame(32, 0, 0x23), 1000))
            return null;
        wait?.Invoke(30);
        // The buffer is at least 33 bytes, so reading index 4 stays in range even when the
        // reported input length is smaller.
        var answer = new byte[Math.Max(io.InputReportLength, 33)];
        // Up to eight replies are read, skipping ones whose byte 1 is not the echoed command. A
        // read that returns nothing ends the probe at once with null.
        for (var attempt = 0; attempt < 8; attempt++)
        {
            if (io.ReadInput(answer, 10) <= 0)
                return null;
            if (answer[1] == 0x23)
                return answer[4];
        }
        return null;
    }

    /// <summary>
    /// Uses the same request-and-scan pattern as QmkUniqueByte, with a different command. The board
    /// counts as answering only when the matching reply carries 1 or 2 in byte 2.
    /// </summary>
    internal static bool QmkAnswers(IHidReportChannel io, Action<int> wait)
    {
        if (!io.WriteOutput(Frame(32, 0, 0x28), 1000))
            return false;
        wait?.Invoke(30);
        var answer = new byte[Math.Max(io.InputReportLength, 33)];
        for (var attempt = 0; attempt < 8; attempt++)
        {
            if (io.ReadInput(answer, 10) <= 0)
                return false;
            if (answer[1] == 0x28)
                return answer[2] is 1 or 2;
        }
        return false;
    }

    // {0x00, 0x24, first led, count, then r, g, b per led}
    internal static IEnumerable<PluginStep> QmkPicture(int[] colors, int ledsPerReport = 9, bool greenBlueRed = false)
    {
        // Sends chunks of ledsPerReport starting at LED 0. With the default of 9, 20 colours
        // become reports starting at 0, 9 and 18, the last holding 2 LEDs. The start index is cast
        // to a byte, which suits the 256 slots.
        for (var led = 0; led < colors.Length; led += ledsPerReport)
        {
            var count = Math.Min(ledsPerReport, colors.Length - led);
            var packet = Frame(33, 0, 0x24, (byte)led, (byte)count);
            for (var i = 0; i < count; i++)
            {
                var color = colors[led + i];
                if (greenBlueRed)
                    color = (color & 0xFFFF) << 8 | color >> 16 & 0xFF;
                // With the default of 9 LEDs, colours end at byte 31, inside the 33-byte report.
                PutRgb(packet, 4 + i * 3, color);
            }
            yield return PluginStep.Output(packet);
        }
    }

    private static IEnumerable<PluginDevice> RamaM65B()
    {
        yield return new PluginDevice
        {
            Name = "Rama Works M65-B", VendorId = 0x5241, ProductId = 0x065B, Plugin = "Rama/Rama_M65B.js",
            UsagePage = 0xFF60, Usage = 0x61, OutputLength = 64,
            Lights = Enumerable.Range(0, RamaLeds)
                .Select(i => new LightInfo(i, LightKind.Key, 0, LightKeySource.None)
                {
                    X = i % 15, Y = i / 15, Width = 1f, Height = 1f, HasPosition = true,
                })
                .ToArray(),
            Slots = RamaLeds,
            Picture = RamaPicture,
        };
    }

    // nine leds a report, then the commit report
    internal static IEnumerable<PluginStep> RamaPicture(int[] colors)
    {
        // Every report reads nine colours, so colors must hold RamaLeds rounded up to a multiple
        // of nine. The offset is sent as a byte in each report.
        for (var offset = 0; offset < RamaLeds; offset += 9)
        {
            var packet = Frame(64, 0, 7, 0x41, (byte)offset);
            for (var i = 0; i < 9; i++)
                PutRgb(packet, 4 + i * 3, colors[offset + i]);
            yield return PluginStep.Output(packet);
        }
        // Sent once after all colour reports.
        yield return PluginStep.Output(Frame(64, 0, 7, 0x42));
    }
}
