/*
 * Describes keyboards and mice by their USB ids, HID interface, usage and light tables, and turns
 * an array of colors into the ordered steps each device's report layout needs: output or feature
 * writes, reads and waits. Many devices choose their board in AskVariant. They match the product
 * string, or a name read back from the device, against a library table by exact model, then pair
 * that board's key table with a picture function. Picture functions are iterators, so nothing is
 * built until a caller enumerates them, and the steps must be sent in the order they are yielded.
 * Three device groups share NuvotonStart, NuvotonZones and NuvotonPicture, differing in report
 * number, waits and closing packets.
 */
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

internal sealed partial class PluginDeviceLighting : IHidLightingFamily
{
    /// <summary>
    /// Yields one 64-byte output. Led n's color starts at byte 6 + 3n, so led 0 lands at byte 6 and
    /// led 2 at byte 12. The header bytes match the Asus single-light mouse frame except for byte
    /// 1.
    /// </summary>
    internal static IEnumerable<PluginStep> OmniMousePicture(int[] colors)
    {
        var frame = Frame(64, 3, RamaLeds, 0x29, 0xFF, 0, 0);
        for (var led = 0; led < colors.Length; led++)
            PutRgb(frame, 6 + (led * 3), colors[led]);
        yield return PluginStep.Output(frame);
    }

    /// <summary>
    /// The match is ordinal and case-sensitive on Model, and the first matching board wins. When
    /// nothing matches, the result is null, and every AskVariant here then returns null for the
    /// device.
    /// </summary>
    private static PluginBoard? BoardNamed(IReadOnlyList<PluginBoard> boards, string model)
        => boards.FirstOrDefault(b => string.Equals(b.Model, model, StringComparison.Ordinal));

    /// <summary>
    /// The list is indexed only when the returned function runs, so the lights come from the first
    /// board in the table, not from the board AskVariant picks later.
    /// </summary>
    private static Func<IReadOnlyList<LightInfo>> FirstBoardLights(IReadOnlyList<PluginBoard> boards)
        => () => boards[0].Table().Lights();

    // -------------------------------------------------------------------
    // HID SONIX Keyboard Controller 2 (Sonix/SONIX_Keyboard_Controller_2.js)
    // -------------------------------------------------------------------

    private static IEnumerable<PluginDevice> Sonix2() => new ushort[]
    {
        0x8006, 0x8009, 0x800A, 0x80B1, 0x8801,
    }.Select(product => new PluginDevice
    {
        Name = "SONIX keyboard", VendorId = 0x0C45,
        ProductId = product, Plugin = "Sonix/SONIX_Keyboard_Controller_2.js",
        Interface = 3, UsagePage = 0xFF13, Usage = 0x1,
        FeatureLength = 0x41,
        BuildLights = FirstBoardLights(PluginLibraryTables.Sonix2),
        Slots = 256,
        AskVariant = (io, _, _) =>
        {
            // The product string reported by the HID device must equal a table model exactly.
            // Otherwise no variant is offered.
            var board = BoardNamed(PluginLibraryTables.Sonix2, io.ProductString);
            if (board is null)
                return null;
            var table = board.Table();
            // The picture captures the matched table, so only that board's led indexes are
            // written.
            return VariantOf(table, colors => Sonix2Picture(table.Indexes, colors));
        },
    });

    /// <summary>
    /// Every led index in leds must be below colors.Length, because the record buffer is sized from
    /// colors and each led owns the 4-byte record at led * 4. Slots for leds not in the table stay
    /// zero and are still sent.
    /// </summary>
    internal static IEnumerable<PluginStep> Sonix2Picture(int[] leds, int[] colors)
    {
        // A header on Feature report 0
        yield return PluginStep.Feature(Frame(0x41,
            0, 4, 0x20, 0, 0, 0, 0, 0, 0, 0x08));
        yield return PluginStep.ReadFeature();
        // 32-bit records: the led's index first
        var data = new byte[colors.Length * 4];
        foreach (var led in leds)
        {
            // With 256 slots every index fits the single index byte.
            data[led * 4] = (byte)led;
            // The color follows its index byte, so led 5's record occupies bytes 20 to 23.
            PutRgb(data, (led * 4) + 1, colors[led]);
        }
        // 64 bytes a frame, a short wait after each
        for (var at = 0; at < data.Length; at += 64)
        {
            // Byte 0 of each 0x41-byte feature frame stays zero, and the data starts at byte 1.
            var frame = new byte[0x41];
            // Math.Min covers a short last chunk. For example, 100 colors give 400 bytes, which
            // are sent at offsets 0, 64 and so on up to 384, and the last frame carries 16 bytes.
            Array.Copy(data, at, frame, 1, Math.Min(64, data.Length - at));
            yield return PluginStep.Feature(frame);
            yield return PluginStep.Wait(2);
        }
        // an empty frame, then the apply
        yield return PluginStep.Feature(new byte[0x41]);
        yield return PluginStep.Feature(Frame(0x41, 0, 4, 0x02));
        yield return PluginStep.ReadFeature();
    }

    // -------------------------------------------------------------------
    // HID EVision Keyboard Controller (EVision/EVision_Keyboard_Controller.js)
    // -------------------------------------------------------------------

    private static IEnumerable<PluginDevice> EVisionBoards() => new ushort[] { 0x5055, 0x5088 }.Select(product => new PluginDevice
    {
        Name = "EVision keyboard", VendorId = 0x320F,
        ProductId = product, Plugin = "EVision/EVision_Keyboard_Controller.js",
        UsagePage = SonixPage, Usage = SonixUsage, OutputLength = 64,
        BuildLights = FirstBoardLights(PluginLibraryTables.EVision),
        Slots = 256,
        AskVariant = (io, _, _) =>
        {
            // This picture ignores the board's led indexes and writes every color slot in order.
            // The board only decides whether a variant exists and which lights it shows.
            var board = BoardNamed(PluginLibraryTables.EVision, io.ProductString);
            return board is null ? null
                : VariantOf(board.Table(), colors => EVisionPicture(colors));
        },
    });

    internal static IEnumerable<PluginStep> EVisionPicture(int[] colors)
    {
        // Three bytes per color, packed back to back, are then cut into 56-byte chunks.
        var bytes = new byte[colors.Length * 3];
        for (var led = 0; led < colors.Length; led++)
            PutRgb(bytes, led * 3, colors[led]);
        // The loop runs while the chunk start is inside the buffer. For example, 256 colors make
        // 768 bytes, which gives 14 frames, the last holding 40 bytes.
        for (var index = 0; index * 56 < bytes.Length; index++)
        {
            var frame = new byte[64];
            var count = Math.Min(56, bytes.Length - (index * 56));
            // The payload starts at frame byte 8, and byte 7 stays zero.
            Array.Copy(bytes, index * 56, frame, 8, count);
            var sum = 0;
            for (var i = 0; i < count; i++)
                sum += frame[8 + i];
            // The value is the payload's byte sum plus a constant that depends on the chunk index.
            // Index 0 adds 74, index 1 adds 130, index 5 adds 99 and index 6 adds 155.
            var value = sum + (index >= 5 ? ((index - 5) * 56) + 99 : (index * 56) + 74);
            var offset = index * 56;
            frame[0] = 4;
            // The value goes out low byte first in bytes 1 and 2, and the chunk offset is stored
            // the same way in bytes 5 and 6.
            frame[1] = (byte)value; frame[2] = (byte)(value >> 8);
            frame[3] = 18;
            // The length field is always 56, even when the last chunk carries fewer bytes.
            frame[4] = 56;
            frame[5] = (byte)offset; frame[6] = (byte)(offset >> 8);
            yield return PluginStep.Output(frame);
            yield return PluginStep.Wait(1);
        }
    }

    // -------------------------------------------------------------------
    // HID BYTech Keyboard Controller (BYTech/BYTech_Keyboard_Controller.js)
    // -------------------------------------------------------------------

    private static IEnumerable<PluginDevice> ByTech() => [
        new()
    {
        Name = "BY Tech keyboard", VendorId = 0x372E,
        ProductId = 0x103E, Plugin = "BYTech/BYTech_Keyboard_Controller.js",
        Interface = 2, UsagePage = 0xFF60, Usage = 0x61, OutputLength = 64,
        BuildLights = FirstBoardLights(PluginLibraryTables.ByTech),
        Slots = 256,
        AskVariant = (io, _, _) =>
        {
            var board = BoardNamed(PluginLibraryTables.ByTech, io.ProductString);
            if (board is null)
                return null;
            var table = board.Table();
            return VariantOf(table, colors => ByTechPicture(table.Indexes, colors));
        },
    }];

    /// <summary>
    /// One frame per write, at most 56 bytes each. With more than 40 colors the nearest
    /// colors merge.
    /// </summary>
    internal static IEnumerable<PluginStep> ByTechPicture(int[] leds, int[] colors)
    {
        // Leds are grouped by exact color, in the order each color first appears. FindIndex makes
        // this a linear search per led.
        var groups = new List<(int Color, List<byte> Indexes)>();
        foreach (var led in leds)
        {
            var at = groups.FindIndex(g => g.Color == colors[led]);
            if (at < 0)
            {
                groups.Add((colors[led], []));
                at = groups.Count - 1;
            }
            groups[at].Indexes.Add((byte)led);
        }
        // Past 40 groups, a greedy pass runs. Each group not yet absorbed takes every later
        // unabsorbed group whose summed per-channel distance from its own color is at most 15, and
        // keeps its own color. The pass stops at 40 entries, so groups not reached or absorbed by
        // then are not sent.
        if (groups.Count > 40)
        {
            var merged = new List<(int, List<byte>)>();
            var used = new bool[groups.Count];
            for (var i = 0; i < groups.Count && merged.Count < 40; i++)
            {
                if (used[i])
                    continue;
                var entry = (groups[i].Color, new List<byte>(groups[i].Indexes));
                for (var j = i + 1; j < groups.Count; j++)
                {
                    // Distance is measured from group i's original color, not from the growing
                    // entry. Colors at distances 10 and 14 from it both merge even if they are 24
                    // apart from each other.
                    if (!used[j] && Math.Abs(R(groups[i].Color) - R(groups[j].Color))
                        + Math.Abs(G(groups[i].Color) - G(groups[j].Color))
                        + Math.Abs(B(groups[i].Color) - B(groups[j].Color)) <= 15)
                    {
                        entry.Item2.AddRange(groups[j].Indexes);
                        used[j] = true;
                    }
                }
                merged.Add(entry);
                used[i] = true;
            }
            groups = merged;
        }
        // Each record holds three bytes taken from R, G and B of the color, a byte with the led
        // count, and then the led indexes. A group of n leds therefore takes 4 + n bytes.
        var data = new List<byte>();
        foreach (var (color, indexes) in groups)
        {
            data.Add(R(color)); data.Add(G(color)); data.Add(B(color));
            data.Add((byte)indexes.Count);
            data.AddRange(indexes);
        }
        // This is ceiling division: 56 bytes need one frame and 57 need two. No leds means no
        // frames at all.
        var total = (data.Count + 55) / 56;
        for (var index = 0; index < total; index++)
        {
            var count = Math.Min(56, data.Count - (index * 56));
            // The seven header bytes sit at offsets 0 to 6 and end with total, index and count.
            // The payload then fills bytes 7 to 62 at most.
            var frame = Frame(64, 9, 8, 1, 0, (byte)total, (byte)index, (byte)count);
            data.CopyTo(index * 56, frame, 7, count);
            // The checksum covers only the header and payload bytes. Byte 63 holds 255 minus the
            // low byte of the sum, so a sum of 300 gives 255 - 44 = 211.
            int sum = 0; for (var i = 0; i < 7 + count; i++) sum += frame[i];
            frame[63] = (byte)(255 - (sum & 255));
            yield return PluginStep.Output(frame);
            yield return PluginStep.Wait(1);
        }
    }

    // -------------------------------------------------------------------
    // HID Nuvoton keyboards and the boards over them
    // -------------------------------------------------------------------

    /// <summary>
    /// The handshake a Nuvoton session opens with; the first report goes out only when
    /// <paramref name="first"/> is set.
    /// </summary>
    private static PluginStep[] NuvotonStart(byte report, bool first = true)
    {
        // The packets must go in this order. Passing first as false drops only the opening packet;
        // the other two are always sent.
        var steps = new List<PluginStep>();
        if (first)
            steps.Add(PluginStep.Output(Frame(64, report, 0x07, 0x00, 0x00, 0x00, 0x0E, 0x00, 0x04, 0x03, 0xFF)));
        steps.Add(PluginStep.Output(Frame(64, report, 0x17, 0x00, 0x00, 0x00, 0x01, 0x01)));
        steps.Add(PluginStep.Output(Frame(64, report, 0x08, 0x00, 0x00, 0x00, 0x0D, 0x02, 0x03, 0x03,
            0xFF, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01)));
        return [.. steps];
    }

    /// <summary>The board name a packet 13 answer carries - its fifth comma-separated field.</summary>
    internal static string? NuvotonModel(IHidReportChannel io, byte report)
    {
        // The request uses a 1000 ms write timeout, and the answer gets 100 ms. Either failure
        // returns null, so BoardNamed then finds no board and AskVariant returns null.
        if (!io.WriteOutput(Frame(64, report, 13), 1000))
            return null;
        // The buffer is at least 64 bytes even when the reported input length is smaller.
        var answer = new byte[Math.Max(io.InputReportLength, 64)];
        if (io.ReadInput(answer, 100) <= 0)
            return null;
        // The whole buffer is decoded, trailing bytes included, and split on commas. For example,
        // the answer "a,b,c,d,NAME,e" yields "NAME". Fewer than five fields yields null.
        var comma = System.Text.Encoding.ASCII.GetString(answer).Split(',');
        return comma.Length > 4 ? comma[4] : null;
    }

    /// <summary>The zones to write: each zone's highest led plus one.</summary>
    internal static int[] NuvotonZones(PluginKeyTable table)
    {
        // Index / 256 picks the zone and index % 256 the position inside it. For example, indexes
        // {3, 257, 300} give two zones with lengths 4 and 45. A zone with no leds stays 0 and gets
        // no packets. An empty Indexes array makes Max throw.
        var zones = new int[table.Indexes.Max() / 256 + 1];
        foreach (var index in table.Indexes)
            zones[index / 256] = Math.Max(zones[index / 256], (index % 256) + 1);
        return zones;
    }

    internal static IEnumerable<PluginStep> NuvotonPicture(
        byte report, int[] zones, int[] colors, bool wait, IEnumerable<PluginStep> after)
    {
        // The loop condition reduces to packet * 18 < zones[zone]. A zone of length 45 therefore
        // sends packets 0, 1 and 2 holding 18, 18 and 9 leds.
        for (var zone = 0; zone < zones.Length; zone++)
            for (var packet = 0; zone * 256 + packet * 18 < zone * 256 + zones[zone]; packet++)
            {
                var led = packet * 18;
                var count = Math.Min(18, zones[zone] - led);
                // The header holds the report, 15, the zone, 0, the packet number and the color
                // byte count. That count is 54 for a full packet and 27 for 9 leds.
                var frame = Frame(65, report, 15, (byte)zone, 0, (byte)packet, (byte)(count * 3));
                for (var i = 0; i < count; i++)
                    PutRgb(frame, 6 + (i * 3), colors[(zone * 256) + led + i]);
                yield return PluginStep.Output(frame);
                if (wait)
                    yield return PluginStep.Wait(1);
            }
        // The closing steps run once, after every zone has been sent.
        foreach (var step in after)
            yield return step;
    }

    /// <summary>
    /// With a single zone in use the second one is blanked: two zone-1 packets that carry
    /// no colors.
    /// </summary>
    private static IEnumerable<PluginStep> BlankSecondZone(byte report, int zones)
    {
        // Two or more zones produce nothing here.
        if (zones != 1)
            yield break;
        yield return PluginStep.Output(Frame(65, report, 15, 1, 0, 0, 54));
        yield return PluginStep.Output(Frame(65, report, 15, 1, 0, 1, 45));
    }

    private static IEnumerable<PluginDevice> Nuvoton() => [
        new()
    {
        Name = "Nuvoton keyboard", VendorId = 0x0416,
        ProductId = 0x7372, Plugin = "Nuvoton/Nuvoton_Keyboard_Controller.js",
        Interface = 2, UsagePage = 0xFF1B, Usage = 0x91,
        OutputLength = 64,
        BuildLights = FirstBoardLights(PluginLibraryTables.Nuvoton),
        Slots = 512,
        Start = NuvotonStart(1),
        // The board names itself in a packet 13 answer.
        AskVariant = (io, _, _) =>
        {
            // Report 0x01 serves the name query, the start packets and the picture.
            var model = NuvotonModel(io, 0x01);
            var board = BoardNamed(PluginLibraryTables.Nuvoton, model);
            if (board is null)
                return null;
            var table = board.Table();
            var zones = NuvotonZones(table);
            // The slot count zones.Length * 256 matches the indexing in NuvotonPicture: one zone
            // gives 256 slots and two give 512.
            return new PluginVariant(table.Lights(), zones.Length * 256, colors =>
                NuvotonPicture(0x01, zones, colors, true, NuvotonClose(zones.Length, board.Name)));
        },
    }];

    /// <summary>
    /// For more than one zone this yields nothing. For a single zone it yields the two blanking
    /// packets, one extra packet when the board's name matches one exact string, and a 1 ms wait.
    /// </summary>
    private static IEnumerable<PluginStep> NuvotonClose(int zones, string name)
    {
        foreach (var step in BlankSecondZone(0x01, zones))
            yield return step;
        if (zones != 1)
            yield break;
        if (name == "Ajazz AK820 MAX")
            yield return PluginStep.Output(Frame(65, 0x01, 0x0F, 0x00, 0x00, 0x07, 0x12));
        yield return PluginStep.Wait(1);
    }

    /// <summary>
    /// These boards are not queried. Each product id is tied to a fixed model, which is looked up
    /// once per entry and captured by that entry's lambdas.
    /// </summary>
    private static IEnumerable<PluginDevice> Kbm()
    {
        foreach (var (name, product, model) in new[]
        {
            ("KBM! TG700 Preto", (ushort)0xE987, "MK69_JLRGB"),
            ("KBM! TG600 Branco", (ushort)0xE989, "JLMK60V2RGB"),
        })
        {
            var board = BoardNamed(PluginLibraryTables.Kbm, model);
            yield return new PluginDevice
            {
                Name = name, VendorId = 0x4A4C, ProductId = product,
                Plugin = "KBM Gaming/KBM_Keyboard_Controller.js",
                Programs = [VendorPrograms.KbmTeclado],
                Interface = 2, UsagePage = 0xFF1B, Usage = 0x91, OutputLength = 64,
                BuildLights = () => board.Table().Lights(),
                Slots = 512,
                Start = NuvotonStart(1),
                Picture = colors =>
                {
                    // Zones are recomputed from the table on every picture. No wait follows each
                    // packet, and one fixed zone-1 packet closes the sequence.
                    var zones = NuvotonZones(board.Table());
                    return NuvotonPicture(0x01, zones, colors, false, [PluginStep.Output(
                        Frame(65, 0x01, 0x0F, 0x01, 0x00, 0x02, 0x1B))]);
                },
            };
        }
    }

    private static IEnumerable<PluginDevice> Xiaohua() => [
        new()
    {
        Name = "Xiaohua keyboard", VendorId = 0x2E88,
        ProductId = 0xB30A, Plugin = "Xiaohua/Xiaohua_Keyboard_Controller.js",
        Interface = 0, UsagePage = 0xFF1B, Usage = 0x91, OutputLength = 64,
        BuildLights = FirstBoardLights(PluginLibraryTables.Xiaohua),
        Slots = 512,
        Start = NuvotonStart(0x06, first: false),
        // The board names itself in a packet 13 answer.
        AskVariant = (io, _, _) =>
        {
            // This device uses report 0x06 throughout, and its start skips the opening handshake
            // packet.
            var model = NuvotonModel(io, 0x06);
            var board = BoardNamed(PluginLibraryTables.Xiaohua, model);
            if (board is null)
                return null;
            var table = board.Table();
            var zones = NuvotonZones(table);
            return new PluginVariant(table.Lights(), zones.Length * 256, colors =>
                NuvotonPicture(0x06, zones, colors, false, BlankSecondZone(0x06, zones.Length)));
        },
    }];

    // -------------------------------------------------------------------
    // The second Nuvoton series
    // -------------------------------------------------------------------

    private static IEnumerable<PluginDevice> Nuvoton2() => [
        new()
    {
        Name = "Nuvoton keyboard", VendorId = 0x0416,
        ProductId = 0xA0F8, Plugin = "Nuvoton/Nuvoton_Keyboard2_Controller.js",
        Interface = 1, UsagePage = 0x01, Usage = 0x00, OutputLength = 32,
        BuildLights = FirstBoardLights(PluginLibraryTables.Nuvoton2),
        Slots = 256,
        // The board names itself in a packet 0x02 answer.
        AskVariant = (io, _, _) =>
        {
            // The query and every frame for this series use 32-byte reports on report 0x06.
            if (!io.WriteOutput(Frame(32, 0x06, 0xBE, 0x02), 1000))
                return null;
            var answer = new byte[Math.Max(io.InputReportLength, 32)];
            if (io.ReadInput(answer, 100) <= 0)
                return null;
            // The name is the 16 bytes from offset 4 with NUL characters removed. The buffer is at
            // least 32 bytes, so that range is always present.
            var model = System.Text.Encoding.ASCII.GetString(answer, 4, 16).Replace("\0", "");
            var board = BoardNamed(PluginLibraryTables.Nuvoton2, model);
            if (board is null)
                return null;
            var table = board.Table();
            return VariantOf(table, colors => Nuvoton2Picture(table.Indexes, colors));
        },
    }];

    /// <summary>
    /// Five leds a frame, each frame opened and closed by a packet 21.
    /// </summary>
    internal static IEnumerable<PluginStep> Nuvoton2Picture(int[] leds, int[] colors)
    {
        // Leds go in groups of five, so 12 leds send groups of 5, 5 and 2. Each group costs four
        // steps in a fixed order: an opening packet, the data frame, a 1 ms wait and a closing
        // packet.
        const byte lighting = 0x06;
        var at = 0;
        while (at < leds.Length)
        {
            var count = Math.Min(5, leds.Length - at);
            var frame = Frame(32, lighting, 0xBE, 25, 0x00, 0x01, 0x01, 14);
            for (var i = 0; i < count; i++)
            {
                // Indexes fill bytes 7 to 11. Colors start at byte 12 with a 4-byte stride, so the
                // fifth color begins at byte 28.
                frame[7 + i] = (byte)leds[at + i];
                PutRgb(frame, 12 + (i * 4), colors[leds[at + i]]);
            }
            yield return PluginStep.Output(Frame(32, lighting, 0xBE, 21, 0x00, 0x01, 0x01, 14, 5, 6,
                0, 0, 0, 0xFF));
            yield return PluginStep.Output(frame);
            yield return PluginStep.Wait(1);
            yield return PluginStep.Output(Frame(32, lighting, 0xBE, 21, 0x00, 0x02, 0x01, 0x01,
                5, 9, 0, 0, 0, 0xFF, 0, 0, 20, 0xFF, 0, 0, 0x01));
            at += count;
        }
    }

    // -------------------------------------------------------------------
    // HID ASUS keyboards and mice
    // (Asus/ASUS_Keyboard.js, Asus/Asus_Mouse.js)
    // -------------------------------------------------------------------

    /// <summary>
    /// Fifteen leds a frame, each written as its index followed by its color.
    /// </summary>
    internal static IEnumerable<PluginStep> AsusKeyboardPicture(int[] leds, int[] colors)
    {
        var at = 0;
        while (at < leds.Length)
        {
            // Byte 3 carries the number of leds still to send, not the number in this frame. For
            // example, 40 leds give frames marked 40, 25 and 10.
            var frame = Frame(65, 0x00, 0xC0, 0x81, (byte)(leds.Length - at), 0x00);
            for (var i = 0; i < 15 && at + i < leds.Length; i++)
            {
                // Each record is 4 bytes, an index followed by its color, so 15 records fill bytes
                // 5 to 64 of the 65-byte frame.
                frame[5 + (i * 4)] = (byte)leds[at + i];
                PutRgb(frame, 6 + (i * 4), colors[leds[at + i]]);
            }
            yield return PluginStep.Output(frame);
            at += 15;
        }
    }

    /// <summary>
    /// The third tuple item chooses a wheel light when true and a logo light when false. Each
    /// single-light mouse has one slot and is sent one start packet before any picture.
    /// </summary>
    private static IEnumerable<PluginDevice> AsusMice()
    {
        // The single-light mice: the wheel on the Harpe Ace, the logo on the Gladius.
        foreach (var hp in new[] {
            ("ASUS ROG Harpe Ace AIM LAB Edition", (ushort)0x1A92, true),
            ("ASUS ROG Harpe Ace AIM LAB Edition", (ushort)0x1A94, true),
            ("ASUS ROG Gladius III Aimpoint", (ushort)0x1B0C, false),
        })
        {
            // The first two entries share a name and differ only in product id.
            yield return new PluginDevice
            {
                Name = hp.Item1, VendorId = 0x0B05,
                ProductId = hp.Item2, Plugin = "Asus/Asus_Mouse.js",
                Programs = [VendorPrograms.ArmouryCrate],
                Interface = 0, UsagePage = 0xFF01, Usage = 0x0001, OutputLength = 65,
                Lights = hp.Item3 ? [Wheel(0)] : [Logo(0)],
                Slots = 1,
                Start = [PluginStep.Output(Frame(65, 0x00, 0x51, 0x28, 0x03, 0x00, 0x02, 0x64, 0x02))],
                Picture = colors =>
                {
                    // Only colors[0] is written, at byte 6, in a single output frame.
                    var frame = Frame(65, 0x00, 0x51, 0x29, 0xFF, 0x00, 0x00);
                    PutRgb(frame, 6, colors[0]);
                    return [PluginStep.Output(frame)];
                },
            };
        }
        // The Keris II Origin has three lights, one frame each.
        yield return new PluginDevice
        {
            Name = "ASUS ROG Keris II Origin", VendorId = 0x0B05,
            ProductId = 0x1C0C, Plugin = "Asus/Asus_Mouse.js",
            Programs = [VendorPrograms.ArmouryCrate],
            Interface = 0, UsagePage = 0xFF01, Usage = 0x0001, OutputLength = 65,
            Lights = [Logo(0), Wheel(1), Edge(2)],
            Slots = 3,
            Picture = colors => Enumerable.Range(0, 3).SelectMany(led => new[]
            {
                PluginStep.Output(Frame(65, 0x00, 0x51, 0x28, (byte)led, 0x00, 0x00, 0x64,
                    R(colors[led]), G(colors[led]), B(colors[led]))),
                PluginStep.Wait(1),
            }),
        };
    }

    // -------------------------------------------------------------------
    // Devices outside the plugin list: the GHelper mice, dock and headsets,
    // the libratbag mice and the Tuxedo lights
    // -------------------------------------------------------------------

    internal static byte[] GHelperMouseFrame(int length, byte report, byte zone, int color)
        => Frame(length, report, RamaLeds, 0x28, zone, 0x00, 0x00, 0x64, R(color), G(color), B(color));
}
