using System;
using System.Collections.Generic;
using System.IO;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Lenovo Legion laptops. The per-key LEDs (the RGB keyboard, perimeter trim, lid logo and
/// vents) are driven over the HID vendor interface 0xFF89/0x0007 with 960-byte feature
/// reports, the frame format OpenRGB's LenovoDevices.cpp mirrors. The Gen 7 family (Gen 7-9)
/// and the Gen 10 share the opcodes and differ in how a frame states its length. Before
/// painting, the active profile's stored picture is backed up per product; it is written back
/// when the session hands the device back, and on the next start after a crash. Gen 7 models
/// stream direct colour frames; Gen 10 models write the picture as colour groups.
/// </summary>
internal sealed partial class LenovoLegionLighting : IHidLightingFamily
{
    public static readonly LenovoLegionLighting Instance = new();

    public string Name => "Lenovo Legion";
    internal const ushort VendorId = 0x048D;
    internal const ushort UsagePage = 0xFF89;
    internal const ushort Usage = 0x0007;
    internal const int PacketSize = 960;
    internal const byte ReportId = 0x07;
    internal const byte DirectFrameOpcode = 0xA1;

    // Opcodes shared by every controller these answer on.
    internal const byte KeyCount = 0xC4;
    internal const byte KeyPage = 0xC5;
    internal const byte SwitchProfile = 0xC8;
    internal const byte GetActiveProfile = 0xCA;
    internal const byte SaveProfile = 0xCB;
    internal const byte GetProfile = 0xCC;
    internal const byte SetDirectMode = 0xD0;

    // Product ids.
    internal const ushort Legion7SGen7 = 0xC977;
    internal const ushort Legion7Gen7 = 0xC978;
    internal const ushort Legion7Gen8 = 0xC988;
    internal const ushort Legion7SGen8 = 0xC987;
    internal const ushort Legion7Gen9 = 0xC997;
    internal const ushort Legion7Gen9H = 0xC998;
    internal const ushort Legion7Gen10 = 0xC197;
    internal const ushort Legion5Gen10 = 0xC195;

    // The highest profile number accepted from the device.
    internal const byte MaxProfile = 0x06;

    // Static models hold 150 ms after a frame and repaint every 500 ms; streaming models
    // repaint every 60 ms.
    internal const int HoldMs = 150;
    internal const int RepaintMs = 500;
    internal const int StreamRepaintMs = 60;

    // Fully addressable lights one direct frame can name: (len - 4) / 5.
    internal const int MaxDirectLights = 191;

    // Answers are polled every 20 ms, for at most 300 ms.
    internal const int AnswerPollMs = 20;
    internal const int AnswerWaitMs = 300;

    /// <summary>The quiet time after a restore write and after a profile switch before reading back.</summary>
    internal const int SettleMs = 100;

    // While the device is on another profile, the owner re-checks at 2 s.
    internal const int AwayMs = 2000;

    internal const int SavingMs = 100;

    /// <summary>
    /// Restore attempts before a kept backup is no longer retried.
    /// </summary>
    internal const int RepairTries = 3;

    internal const int RecheckMs = 2000;
    internal const int MaxKeyPageWidth = 32;
    internal const int MaxKeyRows = 16;
    internal const int KeyboardZone = 0;

    // The effect headers written in front of each colour group; they differ in the length
    // byte only.
    internal static ReadOnlySpan<byte> StaticHeader =>
    [
        0x06, 0x01, 0x0B,
        0x02, 0x00,
        0x03, 0x00,
        0x04, 0x03,
        0x05, 0x02,
        0x06, 0x00,
    ];

    internal static ReadOnlySpan<byte> StreamHeader =>
    [
        0x06, 0x01, 0x0D,
        0x02, 0x00,
        0x03, 0x00,
        0x04, 0x03,
        0x05, 0x02,
        0x06, 0x00,
    ];

    private static readonly Dictionary<ushort, Lazy<HidLightingModel>> s_models = new()
    {
        [Legion7SGen7] = new(() => Model("Lenovo Legion 7S Gen 7", Legion7SGen7, Gen7Lights(Legion7SGen7), Format.Gen7, true)),
        [Legion7Gen7] = new(() => Model("Lenovo Legion 7 Gen 7", Legion7Gen7, Gen7Lights(Legion7Gen7), Format.Gen7, true)),
        [Legion7Gen8] = new(() => Model("Lenovo Legion 7 Gen 8", Legion7Gen8, Gen7Lights(Legion7Gen8), Format.Gen7, true)),
        [Legion7SGen8] = new(() => Model("Lenovo Legion 7S Gen 8", Legion7SGen8, Gen7Lights(Legion7SGen8), Format.Gen7, true)),
        [Legion7Gen9] = new(() => Model("Lenovo Legion 7 Gen 9", Legion7Gen9, Gen7Lights(Legion7Gen9), Format.Gen7, true)),
        [Legion7Gen9H] = new(() => Model("Lenovo Legion 7 Gen 9", Legion7Gen9H, Gen7Lights(Legion7Gen9H), Format.Gen7, true)),
        [Legion7Gen10] = new(() => Model("Lenovo Legion 7 Gen 10", Legion7Gen10, Gen10Lights(), Format.Gen10, false)),
        [Legion5Gen10] = new(() => Model("Lenovo Legion 5 Gen 10", Legion5Gen10, Legion5Gen10Lights(), Format.Gen10, false)),
    };

    /// <summary>
    /// Key addresses added to every board that reads its key map; the layout-specific
    /// keys among them are only kept where the device reports them.
    /// </summary>
    internal static readonly int[] RegionKeys =
    [
        0x00A8, 0x0060, 0x00A9, 0x00AA, 0x00AB,
    ];

    /// <summary>
    /// The HID usages of the keys that differ on an ISO board, by address.
    /// </summary>
    internal static readonly IReadOnlyDictionary<int, ushort> IsoUsages = new Dictionary<int, ushort>
    {
        [0x004E] = 0x0064,
        [0x00A8] = 0x0032,
    };

    /// <summary>
    /// The HID usages of the keys that differ on a JIS board, by address; a usage of 0
    /// names no key.
    /// </summary>
    internal static readonly IReadOnlyDictionary<int, ushort> JisUsages = new Dictionary<int, ushort>
    {
        [0x0060] = 0x002F,
        [0x004C] = 0x0030,
        [0x004D] = 0x0032,
        [0x004E] = 0x0000,
        [0x00A8] = 0x0089,
        [0x00A9] = 0x008B,
        [0x00AA] = 0x008A,
        [0x00AB] = 0x0088,
    };

    internal sealed record Spec(string Product, Format Format, bool Stream, bool ReadsKeyMap, ISet<int> Addresses, ISet<int> Base, IReadOnlyList<LightInfo> Lights);

    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        // Frames are PacketSize bytes, so a collection with shorter feature reports is not driven.
        if (collection is null || collection.VendorId != VendorId || collection.UsagePage != UsagePage || collection.Usage != Usage)
            return null;
        if (collection.FeatureReportLength < PacketSize)
            return null;
        // Lazy builds a model's light tables only when its product is first matched.
        return s_models.TryGetValue(collection.ProductId, out var model) ? model.Value : null;
    }

    private static HidLightingModel Model(string name, ushort productId, IReadOnlyList<LightInfo> baseLights,
        Format format, bool stream)
    {
        // This is the product key, e.g. "lenovo:048D:C977"; it keys the backups and the light
        // maps.
        var product = $"lenovo:{VendorId:X4}:{productId:X4}";

        // Every board but the Legion 5 Gen 10's zoned keyboard reads its key map and
        // carries the region keys on top of its zone lights.
        var readsKeyMap = productId != Legion5Gen10;
        IReadOnlyList<LightInfo> lights = readsKeyMap ? WithRegionKeys(baseLights) : baseLights;
        // Addresses covers the region keys too, while Base holds only the zone lights, so
        // Session.Lights paints a region key only when the device reported it.
        var spec = new Spec(product, format, stream, readsKeyMap, LenovoLights.Addresses(lights), LenovoLights.Addresses(baseLights), lights);
        return new()
        {
            Family = Instance,
            Name = name,
            Map = new LightMap(lights, "OpenRGB LenovoDevices.h") { Product = product },
            LitBesideWindows = true,
            Programs = VendorPrograms.LenovoSpectrum,
            HoldMs = stream ? 0 : HoldMs,
            RepaintMs = stream ? StreamRepaintMs : RepaintMs,
            RecheckMs = AwayMs,
            Begin = (io, wait) => Begin(io, wait, spec),
            Owed = _ => KeyboardProfileBackups.Get(product).HasValue && KeyboardProfileBackups.Failures(product) < RepairTries,
            Repair = (io, wait) => Repair(io, wait, spec),
        };
    }

    internal static IReadOnlyList<LenovoLed> Keys => LenovoLights.Legion7Gen7and8AnsiLeds;

    /// <summary>
    /// The Legion 7 Gen 10 lights: keyboard, trim, lid logo and vents.
    /// </summary>
    internal static IReadOnlyList<LightInfo> Gen10Lights() => LenovoLights.Build([
        (LenovoLights.Legion7Gen7and8KbdAnsi, LightKind.Key),
        (LenovoLights.Legion7Gen7and8Neon, LightKind.Key),
        (LenovoLights.LenovoLegion7gen7Logo, LightKind.LidLogo),
        (LenovoLights.LenovoLegion7gen10Vents, LightKind.Key),
    ]);

    /// <summary>
    /// The Gen 7 family: the shared keyboard and trim zones, plus the logo and vents on
    /// the Legion 7 Gen 7 only.
    /// </summary>
    internal static IReadOnlyList<LightInfo> Gen7Lights(ushort productId)
    {
        var zones = new List<(LenovoZone Zone, LightKind Kind)>
        {
            (LenovoLights.Legion7Gen7and8KbdAnsi, LightKind.Key),
            (LenovoLights.Legion7Gen7and8Neon, LightKind.Key),
        };
        if (productId == Legion7Gen7)
        {
            zones.Add((LenovoLights.LenovoLegion7gen7Logo, LightKind.LidLogo));
            zones.Add((LenovoLights.LenovoLegion7gen7Vents, LightKind.Key));
        }
        return LenovoLights.Build(zones);
    }

    internal static IReadOnlyList<LightInfo> Legion5Gen10Lights() => LenovoLights.Build(
        [(LenovoLights.Legion5gen10Kbd24zone, LightKind.Keyboard)]);

    /// <summary>
    /// RegionKeys on top of a keyboard light list, as keys without a usage.
    /// </summary>
    internal static IReadOnlyList<LightInfo> WithRegionKeys(IReadOnlyList<LightInfo> lights)
    {
        var result = new List<LightInfo>(lights);
        foreach (var address in RegionKeys)
            result.Add(new LightInfo(address, LightKind.Key, 0, LightKeySource.None));
        return result;
    }

    /// <summary>
    /// Which physical layout a key map reads as: JIS when it holds 0x00A9, ISO when it
    /// holds 0x00A8, ANSI otherwise.
    /// </summary>
    internal static Layout LayoutOf(ISet<int> keys) =>
        keys.Contains(0x00A9) ? Layout.Jis : keys.Contains(0x00A8) ? Layout.Iso : Layout.Ansi;

    /// <summary>
    /// The light map for a measured key map: lights outside the per-key range stay, keys the
    /// device did not report are dropped, layout-specific keys get their usages, and
    /// reported keys no light names are appended in address order.
    /// </summary>
    internal static LightMap RegionMap(IReadOnlyList<LightInfo> lights, ISet<int> keys, string product)
    {
        var layout = LayoutOf(keys);
        var usages = layout switch
        {
            Layout.Iso => IsoUsages,
            Layout.Jis => JisUsages,
            _ => null,
        };

        var mapped = new List<LightInfo>(lights.Count);
        var done = new HashSet<int>();
        foreach (var light in lights)
        {
            // Addresses of 0x100 and above lie outside the per-key range and are kept unchanged.
            if (light.Address >> 8 != 0)
            {
                mapped.Add(light);
                continue;
            }
            var address = light.Address;
            // Per-key lights the device did not report are dropped, whatever their kind.
            if (!keys.Contains(address))
                continue;
            done.Add(address);
            if (usages is not null && usages.TryGetValue(address, out var usage))
                mapped.Add(new LightInfo(address, LightKind.Key, usage,
                    usage == 0 ? LightKeySource.None : LightKeySource.Device));
            else if (light.Kind == LightKind.Key)
                mapped.Add(light with { KeySource = light.Usage == 0 ? LightKeySource.None : LightKeySource.Device });
            else
                mapped.Add(light);
        }

        var extra = new List<int>();
        foreach (var address in keys)
        {
            if (address >> 8 == 0 && !done.Contains(address))
                extra.Add(address);
        }
        // HashSet order is not defined, so the extras are sorted to keep the map stable.
        extra.Sort();
        foreach (var address in extra)
            mapped.Add(new LightInfo(address, LightKind.Key, 0, LightKeySource.None));

        return new LightMap(mapped, $"Lenovo Legion Toolkit key map, {layout}") { Product = product };
    }

    internal static byte[] Frame(byte opcode, ReadOnlySpan<byte> payload, Format format = Format.Gen10)
    {
        var frame = new byte[PacketSize];
        frame[0] = ReportId;
        frame[1] = opcode;
        if (format == Format.Gen10)
        {
            // Gen 10 states the payload length little-endian: a two-byte payload gives 02 00.
            frame[2] = (byte)(payload.Length & 0xFF);
            frame[3] = (byte)(payload.Length >> 8);
        }
        else
        {
            // Gen 7 writes 192, 3 whatever the payload.
            frame[2] = 192;
            frame[3] = 3;
        }
        payload.CopyTo(frame.AsSpan(4));
        return frame;
    }

    internal static byte[] ProfileSwitch(byte profile, Format format = Format.Gen10) => Frame(SwitchProfile, [profile], format);

    /// <summary>
    /// 0xD0: 0x02 turns direct streaming off for a profile, 0x01 turns it on.
    /// </summary>
    internal static byte[] StreamOff(byte profile, Format format = Format.Gen10) => Frame(SetDirectMode, [0x02, profile], format);

    internal static byte[] StreamOn(byte profile) => Frame(SetDirectMode, [0x01, profile], Format.Gen7);

    internal static byte[] ContentsQuery(byte profile, Format format = Format.Gen10)
    {
        var frame = Frame(GetProfile, [profile], format);
        if (format == Format.Gen10)
        {
            // The length field reads 0x03BC here, the report past its four header bytes.
            frame[2] = 0xBC;
            frame[3] = 0x03;
        }
        return frame;
    }

    internal static byte[] KeyCountQuery() => Frame(KeyCount, [0x07], Format.Gen7);

    internal static byte[] KeyPageQuery(byte row, bool outside = false) => Frame(KeyPage, [(byte)(outside ? 0x08 : 0x07), row], Format.Gen7);

    internal static byte[] RestoreFrame(byte[] contents, Format format = Format.Gen10)
    {
        // 0xCB carries a stored bank back. On the Gen 10 the bank, its length field
        // included, follows the opcode as read; on the Gen 7 the length is restated.
        var frame = new byte[PacketSize];
        frame[0] = ReportId;
        frame[1] = SaveProfile;
        if (format == Format.Gen10)
        {
            // The bank keeps its own length field and lands at offset 2, where it was read from;
            // ContentsOf caps it at PacketSize - 2 bytes, so the copy fits.
            contents.CopyTo(frame, 2);
        }
        else
        {
            // The bank starts at the answer's length field, so contents.Length + 2 is the end
            // offset in the frame, as GroupFrame writes it. The old length bytes are skipped and
            // the rest lands at offset 4.
            frame[2] = (byte)(contents.Length + 2);
            frame[3] = 0x03;
            contents.AsSpan(2).CopyTo(frame.AsSpan(4));
        }
        return frame;
    }

    internal static byte[] StaticFrame(byte profile, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors, Format format = Format.Gen10)
        => GroupFrame(profile, lights, Groups(lights, colors), StaticHeader, format);

    /// <summary>
    /// Under streaming, every light goes into one black group under the stream header;
    /// the direct frames then colour them.
    /// </summary>
    internal static byte[] StreamGroupFrame(byte profile, IReadOnlyList<LightInfo> lights, Format format)
    {
        var all = new List<int>(lights.Count);
        for (var i = 0; i < lights.Count; i++)
            all.Add(i);
        return GroupFrame(profile, lights, [(0, all)], StreamHeader, format);
    }

    private static byte[] GroupFrame(byte profile, IReadOnlyList<LightInfo> lights,
        List<(int Color, List<int> Members)> groups, ReadOnlySpan<byte> header, Format format)
    {
        // Layout: report id, opcode 0xCB, two length bytes, profile, 0x01, 0x01. Each group then
        // has its 1-based index, the 13-byte header, a colour count of 1, three colour bytes, a
        // light count and two little-endian bytes per light. One group of 10 lights ends at 7 + 19
        // + 20 = 46.
        var frame = new byte[PacketSize];
        var pos = 0;
        frame[pos++] = ReportId;
        frame[pos++] = SaveProfile;
        pos += 2;                       // length, written below
        frame[pos++] = profile;
        frame[pos++] = 0x01;
        frame[pos++] = 0x01;
        for (var g = 0; g < groups.Count; g++)
        {
            var (color, members) = groups[g];
            frame[pos++] = (byte)(g + 1);
            header.CopyTo(frame.AsSpan(pos));
            pos += header.Length;
            frame[pos++] = 0x01;
            // one colour, three bytes
            frame[pos++] = (byte)(color >> 16);
            frame[pos++] = (byte)(color >> 8);
            frame[pos++] = (byte)color;
            frame[pos++] = (byte)members.Count;
            foreach (var i in members)
            {
                frame[pos++] = (byte)(lights[i].Address & 0xFF);
                frame[pos++] = (byte)(lights[i].Address >> 8);
            }
        }
        if (format == Format.Gen10)
        {
            // Gen 10 counts the bytes after the four-byte prefix: the 46-byte example gives 42,
            // written 2A 00.
            var length = pos - 4;
            frame[2] = (byte)(length & 0xFF);
            frame[3] = (byte)(length >> 8);
        }
        else
        {
            // Gen 7 states the end offset itself in one byte, followed by 0x03; RestoreFrame
            // restates it the same way.
            frame[2] = (byte)pos;
            frame[3] = 0x03;
        }
        return frame;
    }

    internal static byte[] DirectFrame(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        // opcode + packed (addr_lo,addr_hi,r,g,b) list; at most MaxDirectLights per frame
        var frame = Frame(DirectFrameOpcode, [], Format.Gen7);
        var count = Math.Min(Math.Min(lights?.Count ?? 0, colors?.Count ?? 0), MaxDirectLights);
        // (960 - 4) / 5 = 191 entries of five bytes each; the rest of the frame stays zero.
        var pos = 4;
        for (var i = 0; i < count; i++)
        {
            var address = lights[i].Address;
            var color = colors[i];
            frame[pos++] = (byte)(address & 0xFF);
            frame[pos++] = (byte)(address >> 8);
            frame[pos++] = (byte)(color >> 16);
            frame[pos++] = (byte)(color >> 8);
            frame[pos++] = (byte)color;
        }
        return frame;
    }

    /// <summary>
    /// Batches a frame's lights by colour, so each colour is written once. Black lights are
    /// left out unless every light is black, in which case they all form one black group.
    /// While the groups outgrow a feature report, the two closest colours fold together,
    /// keeping the colour of the larger group.
    /// </summary>
    internal static List<(int Color, List<int> Members)> Groups(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        var count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
        var groups = new List<(int Color, List<int> Members)>();
        var seen = new Dictionary<int, int>();
        for (var i = 0; i < count; i++)
        {
            // The top byte of a colour is masked off, so colours that differ only there share a
            // group.
            var color = colors[i] & 0xFFFFFF;
            // Black lights get no group, so a frame with any other colour does not write them.
            if (color == 0)
                continue;
            if (!seen.TryGetValue(color, out var g))
            {
                seen[color] = g = groups.Count;
                groups.Add((color, []));
            }
            groups[g].Members.Add(i);
        }
        // All-black input becomes one black group; empty input returns no groups.
        if (groups.Count == 0)
        {
            var all = new List<int>(count);
            for (var i = 0; i < count; i++)
                all.Add(i);
            if (all.Count > 0)
                groups.Add((0, all));
            return groups;
        }

        while (groups.Count > 1 && SizeOf(groups) > PacketSize)
        {
            var ia = 0;
            var ib = 1;
            var closest = int.MaxValue;
            for (var a = 0; a < groups.Count; a++)
            {
                for (var b = a + 1; b < groups.Count; b++)
                {
                    var d = Distance(groups[a].Color, groups[b].Color);
                    // Strict < keeps the first closest pair found on a tie.
                    if (d < closest)
                    {
                        closest = d;
                        ia = a;
                        ib = b;
                    }
                }
            }
            var (color, members) = groups[ia];
            var (other, otherMembers) = groups[ib];
            // On equal counts, the colour of the earlier group, ia, wins.
            var winner = otherMembers.Count > members.Count ? other : color;
            members.AddRange(otherMembers);
            // Sorting keeps members in light order after a merge.
            members.Sort();
            groups[ia] = (winner, members);
            groups.RemoveAt(ib);
        }
        return groups;
    }

    internal static int SizeOf(List<(int Color, List<int> Members)> groups)
    {
        // There are seven prefix bytes, then 19 + 2n per group of n lights; StreamHeader has the
        // same length, so the count holds for both headers. Two groups of 5 and 3 lights: 7 + 29 +
        // 25 = 61.
        var needed = 7;
        foreach (var (_, members) in groups)
            needed += 1 + StaticHeader.Length + 1 + 3 + 1 + 2 * members.Count;
        return needed;
    }

    /// <summary>Squared distance between two colours by their channels.</summary>
    private static int Distance(int x, int y)
    {
        var dr = ((x >> 16) & 0xFF) - ((y >> 16) & 0xFF);
        var dg = ((x >> 8) & 0xFF) - ((y >> 8) & 0xFF);
        var db = (x & 0xFF) - (y & 0xFF);
        // The result is at most 3 × 255² = 195075, well inside int.
        return dr * dr + dg * dg + db * db;
    }

    /// <summary>The profile an active-profile answer names -- or null from a foreign answer.</summary>
    internal static byte? ProfileOf(byte[] answer)
        => answer is null || answer.Length <= 4 || answer[0] != ReportId || answer[1] != GetActiveProfile ? null : answer[4];

    /// <summary>
    /// The stored bank in a contents answer for the queried profile: from the length field
    /// through the last whole effect group; null when the answer is foreign, a group is cut
    /// off, or the bank would not fit a restore frame.
    /// </summary>
    internal static byte[]? ContentsOf(byte[] answer, byte profile)
    {
        if (answer is null || answer.Length < 7 || answer[0] != ReportId || answer[1] != GetProfile || answer[4] != profile)
            return null;
        var end = EffectsEnd(answer, 7, out var whole);
        // The bank runs from answer offset 2 to the end of the last whole group. More than
        // PacketSize - 2 bytes would not fit RestoreFrame's copy at offset 2.
        return !whole || end - 2 > PacketSize - 2 ? null : answer.AsSpan(2, end - 2).ToArray();
    }

    /// <summary>
    /// The end of a run of effect groups starting at start: each opens with its index (never
    /// below the one before) and an effect header, then a colour count with three bytes per
    /// colour, then a light count with two bytes per light. whole is false when a group runs
    /// past the bytes read.
    /// </summary>
    private static int EffectsEnd(byte[] bytes, int start, out bool whole)
    {
        whole = true;
        var pos = start;
        var index = 1;
        // Fifteen bytes cover the index, the 13-byte header and the colour count. Trailing zero
        // padding stops the walk, since an index of 0 is below the first allowed 1.
        while (pos + 15 <= bytes.Length && bytes[pos] >= index && IsEffectHeader(bytes, pos + 1))
        {
            var colors = pos + 15 + 3 * bytes[pos + 14];
            // bytes[colors] is the light count, so it must lie inside the bytes read.
            if (colors >= bytes.Length) { whole = false; break; }
            var end = colors + 1 + 2 * bytes[colors];
            if (end > bytes.Length) { whole = false; break; }
            index = bytes[pos];
            pos = end;
        }
        return pos;
    }

    /// <summary>
    /// Bytes 2, 4, 6, 8, 10 and 12 are not compared, so both the static and the stream header pass,
    /// whatever their values.
    /// </summary>
    private static bool IsEffectHeader(byte[] bytes, int at) =>
        bytes[at] == 0x06 && bytes[at + 1] == 0x01 && bytes[at + 3] == 0x02 && bytes[at + 5] == 0x03
        && bytes[at + 7] == 0x04 && bytes[at + 9] == 0x05 && bytes[at + 11] == 0x06;

    /// <summary>
    /// Whether a stored bank is a picture the engine wrote: numbered groups under the static
    /// or the stream header, one colour each, every light among the given addresses (or any
    /// light with anyLight) and named once, under the profile asked about; on the Gen 10 the
    /// length field must agree too.
    /// </summary>
    internal static bool IsOwnPicture(byte[] contents, byte profile, ISet<int>? addresses, Format format = Format.Gen10, bool anyLight = false)
    {
        if (contents is null || contents.Length < 5)
            return false;
        // The bank starts at the frame's length field, so its offsets are the frame's minus 2, and
        // GroupFrame's pos - 4 equals contents.Length - 2. A 44-byte bank must read 2A 00.
        if (format == Format.Gen10 && (contents[0] | contents[1] << 8) != contents.Length - 2)
            return false;
        if (contents[2] != profile || contents[3] != 0x01 || contents[4] != 0x01)
            return false;

        var seen = new HashSet<int>();
        var pos = 5;
        var group = 0;
        while (pos < contents.Length)
        {
            // Group indices must run 1, 2, 3 with no gap, and each group must hold exactly one
            // colour; pos + 19 reaches past the light count at pos + 18.
            if (pos + 19 > contents.Length || contents[pos] != group + 1 || contents[pos + 14] != 0x01)
                return false;
            var header = contents.AsSpan(pos + 1, StaticHeader.Length);
            if (!header.SequenceEqual(StaticHeader) && !header.SequenceEqual(StreamHeader))
                return false;
            // contents[pos + 18] is the group's light count; a group naming no light fails the
            // check.
            int colors = contents[pos + 18];
            if (colors == 0 || pos + 19 + 2 * colors > contents.Length)
                return false;
            for (var i = 0; i < colors; i++)
            {
                var address = contents[pos + 19 + 2 * i] | contents[pos + 20 + 2 * i] << 8;
                // seen spans all groups, so an address named twice, even in different groups,
                // fails.
                if ((!anyLight && (addresses is null || !addresses.Contains(address))) || !seen.Add(address))
                    return false;
            }
            group++;
            pos += 19 + 2 * colors;
        }
        // A bank with the prefix alone and no group is not counted as the engine's picture.
        return group > 0;
    }

    /// <summary>
    /// Whether a stored bank is the engine's own picture written under the stream header --
    /// what a session killed mid-stream leaves behind, so streaming is turned off before
    /// the bank is restored.
    /// </summary>
    internal static bool HoldsStream(byte[] contents, byte profile, ISet<int>? addresses, Format format = Format.Gen10)
        => IsOwnPicture(contents, profile, addresses, format) && contents.AsSpan(6, StreamHeader.Length).SequenceEqual(StreamHeader);

    /// <summary>
    /// A key-page answer's keys, merged into a set; <c>true</c> when the matching page
    /// answered at all (zero addresses are skipped).
    /// </summary>
    internal static bool KeysOf(byte[] answer, byte parameter, byte row, int width, ISet<int> into)
    {
        // Each key entry takes three bytes from offset 7, the first two the little-endian address;
        // the length test covers the last address byte read, at 5 + 3 × width.
        if (answer is null || answer.Length < 6 + 3 * width || answer[0] != ReportId || answer[1] != KeyPage || answer[4] != parameter || answer[5] != row)
            return false;
        for (var i = 0; i < width; i++)
        {
            var address = answer[7 + 3 * i] | answer[8 + 3 * i] << 8;
            if (address != 0)
                into.Add(address);
        }
        return true;
    }

    /// <summary>
    /// Null on either side never compares equal.
    /// </summary>
    private static bool Same(byte[] x, byte[] y) => x is not null && y is not null && x.AsSpan().SequenceEqual(y);

    /// <summary>
    /// Whether two banks are the same: the Gen 10 compares them whole, the Gen 7 past the
    /// length field.
    /// </summary>
    private static bool SameProfile(byte[] x, byte[] y, Format format)
        => format == Format.Gen10 ? Same(x, y) : x is not null && y is not null && x.Length >= 2 && y.Length >= 2 && x.AsSpan(2).SequenceEqual(y.AsSpan(2));

    /// <summary>
    /// The active profile, asked up to three times, 20 ms apart; null when a transfer fails
    /// or no answer names a profile up to MaxProfile.
    /// </summary>
    internal static byte? ReadActiveProfile(IHidReportChannel io, Action<int> wait, Format format = Format.Gen10)
    {
        if (io is null)
            return null;
        var buffer = new byte[Math.Max(PacketSize, io.FeatureReportLength)];
        for (var attempt = 0; attempt < 3; attempt++)
        {
            if (attempt > 0)
                wait(AnswerPollMs);
            if (!io.SetFeature(ActiveProfileQuery(format)) || !io.GetFeature(ReportId, buffer))
                return null;
            var profile = ProfileOf(buffer);
            // A null profile fails this pattern, so a foreign answer is asked again; a failed
            // transfer returns at once.
            if (profile is <= MaxProfile)
                return profile;
        }
        return null;
    }

    private static bool Ask(IHidReportChannel io, Action<int> wait, byte[] request, Func<byte[], bool> accept)
    {
        // The buffer is at least PacketSize, so accept callbacks such as ReadKeyMap's, which reads
        // a[6] unchecked, stay in range.
        var buffer = new byte[Math.Max(PacketSize, io.FeatureReportLength)];
        if (!io.SetFeature(request))
            return false;
        // Reads happen after 0, 20, … 300 ms of waiting: 16 reads and 15 waits of AnswerPollMs
        // before giving up.
        for (int waited = 0; ; waited += AnswerPollMs)
        {
            if (!io.GetFeature(ReportId, buffer))
                return false;
            if (accept(buffer))
                return true;
            if (waited >= AnswerWaitMs)
                return false;
            wait(AnswerPollMs);
        }
    }

    /// <summary>The stored lighting picture of one profile, read only while it is the active one.</summary>
    internal static byte[]? ReadContents(IHidReportChannel io, Action<int> wait, byte profile, Format format = Format.Gen10)
    {
        if (ReadActiveProfile(io, wait, format) != profile)
            return null;
        byte[]? contents = null;
        // ContentsOf copies the bank out, so later reads into Ask's reused buffer don't change it.
        return Ask(io, wait, ContentsQuery(profile, format), a => (contents = ContentsOf(a, profile)) is not null) ? contents : null;
    }

    /// <summary>
    /// The controller's key addresses read off its key pages plus the extra page, or null
    /// when a read fails or the reported dimensions are out of range.
    /// </summary>
    internal static HashSet<int>? ReadKeyMap(IHidReportChannel io, Action<int> wait)
    {
        var rows = 0;
        var width = 0;
        if (!Ask(io, wait, KeyCountQuery(), a =>
        {
            if (a[0] != ReportId || a[1] != KeyCount || a[4] != 0x07) return false;
            rows = a[5];
            width = a[6];
            return true;
        }))
            return null;
        // These bounds match MaxKeyRows and MaxKeyPageWidth.
        if (rows is < 1 or > 16 || width is < 1 or > 32)
            return null;
        var keys = new HashSet<int>();
        for (byte row = 0; row < rows; row++)
        {
            var r = row;
            if (!Ask(io, wait, KeyPageQuery(r), a => KeysOf(a, 0x07, r, width, keys)))
                return null;
        }
        // The extra page, parameter 0x08 row 0, is merged into the same set.
        return Ask(io, wait, KeyPageQuery(0, true), a => KeysOf(a, 0x08, 0, width, keys)) ? keys : null;
    }

    /// <summary>Sets and verifies a profile, with the 100 ms rest and the readback between.</summary>
    private static bool SwitchTo(IHidReportChannel io, Action<int> wait, byte profile, Format format)
    {
        if (!io.SetFeature(ProfileSwitch(profile, format)))
            return false;
        wait(SettleMs);
        return ReadActiveProfile(io, wait, format) == profile;
    }

    /// <summary>
    /// Writes the restore, rests, and reads the bank back: it succeeded when the bank now
    /// matches the backup or no longer reads as the engine's own picture.
    /// </summary>
    private static bool Restore(IHidReportChannel io, Action<int> wait,
        byte profile, byte[] contents, ISet<int>? addresses, Spec spec)
    {
        if (!io.SetFeature(RestoreFrame(contents, spec.Format)))
            return false;
        wait(SettleMs);
        var read = ReadContents(io, wait, profile, spec.Format);
        // Gen 7 compares past the length field, which RestoreFrame restates, so a restored bank
        // can match with other length bytes.
        return read is not null && (SameProfile(read, contents, spec.Format) || !IsOwnPicture(read, profile, addresses, spec.Format));
    }

    /// <summary>
    /// Turns direct streaming off when the bank holds the engine's stream picture.
    /// </summary>
    private static bool StopStream(IHidReportChannel io, byte profile, byte[] contents, ISet<int>? addresses, Spec spec)
        => !HoldsStream(contents, profile, addresses, spec.Format) || io.SetFeature(StreamOff(profile, spec.Format));

    /// <summary>
    /// The address set a stored bank is read against: the engine's own set, unless the bank
    /// reads as an engine picture only with lights past that set -- then the device's key
    /// map joins in (null when that read fails).
    /// </summary>
    private static ISet<int>? OwnAddresses(IHidReportChannel io, Action<int> wait, Spec spec, byte[] contents, byte profile)
    {
        // The key map is read only when the bank passes as the engine's picture with any address
        // but fails with the engine's own set, as it does when it names device-reported keys
        // RegionMap appended.
        if (!spec.ReadsKeyMap || IsOwnPicture(contents, profile, spec.Addresses, spec.Format) || !IsOwnPicture(contents, profile, null, spec.Format, true))
            return spec.Addresses;
        var read = ReadKeyMap(io, wait);
        read?.UnionWith(spec.Addresses);
        // This is null when the key-map read fails; Begin then refuses the session and Settle
        // leaves the backup unsettled.
        return read;
    }

    /// <summary>
    /// Puts the backup back in place: switches to the backed-up profile if needed, reads the
    /// bank, restores it where it still holds the engine's picture, drops the backup once
    /// settled, and switches back. Returns false when that couldn't be proven, so the backup
    /// is kept and tried again.
    /// </summary>
    private static bool Settle(IHidReportChannel io, Action<int> wait, Spec spec, KeyboardProfileBackups.Backup backup, byte active)
    {
        var profile = backup.Profile;
        if (profile > MaxProfile)
        {
            // A profile past the readable ones can't be switched to or settled.
            KeyboardProfileBackups.Drop(spec.Product);
            return true;
        }
        // A backup on another profile is handled there, and the device is then switched back to
        // the profile that was active.
        var switched = profile != active;
        if (switched && !SwitchTo(io, wait, profile, spec.Format))
            return false;

        var read = ReadContents(io, wait, profile, spec.Format);
        // When the bank already equals the backup, nothing is written.
        var settled = read is not null && SameProfile(read, backup.Contents, spec.Format);
        // A bank that differs from the backup is left alone unless it is the engine's own
        // picture, which is turned off and restored.
        if (read is not null && !settled)
        {
            var addresses = OwnAddresses(io, wait, spec, read, profile);
            if (addresses is not null)
                settled = !IsOwnPicture(read, profile, addresses, spec.Format) || (StopStream(io, profile, read, addresses, spec) && Restore(io, wait, profile, backup.Contents, addresses, spec));
        }
        if (settled)
            KeyboardProfileBackups.Drop(spec.Product);
        // Failing to switch back returns false even after a settled bank.
        return switched && !SwitchTo(io, wait, active, spec.Format) ? false : settled;
    }

    private static HidLightingSession? Begin(IHidReportChannel io, Action<int> wait, Spec spec)
    {
        var product = spec.Product;
        if (ReadActiveProfile(io, wait, spec.Format) is not { } active)
            return null;

        var held = KeyboardProfileBackups.Get(product);
        // A backup on another profile is settled first. Settling returns the device to active, and
        // held is cleared so the checks below see no backup.
        if (held is { } previous && previous.Profile != active)
        {
            // Once RepairTries settles have failed, no session starts while the backup is held.
            if (KeyboardProfileBackups.Failures(product) >= RepairTries)
                return null;
            // a restore that doesn't settle is tried again on the next start, up to
            // RepairTries times
            if (!Settle(io, wait, spec, previous, active))
            {
                KeyboardProfileBackups.NoteFailure(product);
                return null;
            }
            held = null;
        }

        var original = ReadContents(io, wait, active, spec.Format);
        if (original is null)
            return null;
        var kept = original;
        var ours = false;
        if (held is { } backup)
        {
            // Equal banks keep the backup's bytes, so a Gen 7 length field that differs stays as
            // first filed.
            if (SameProfile(original, backup.Contents, spec.Format))
                kept = backup.Contents;
            else if (OwnAddresses(io, wait, spec, original, active) is not { } mine)
                return null;
            else if (HoldsStream(original, active, mine, spec.Format))
            {
                // a session that died mid-stream left the device carrying its stream
                // picture: restore it first
                if (KeyboardProfileBackups.Failures(product) >= RepairTries)
                    return null;
                if (!Settle(io, wait, spec, backup, active))
                {
                    KeyboardProfileBackups.NoteFailure(product);
                    return null;
                }
                kept = backup.Contents;
            }
            else if (IsOwnPicture(original, active, mine, spec.Format))
            {
                // crashed under the same profile with our picture still on; the kept
                // state is owed back all the same
                kept = backup.Contents;
                // ours makes HandBack settle even if this session never paints.
                ours = true;
            }
            else
                KeyboardProfileBackups.Drop(product);
        }

        // A failed key-map read leaves keys null, and the session then builds no region map.
        var keys = spec.ReadsKeyMap ? ReadKeyMap(io, wait) : null;
        return new Session(spec, active, kept, ours, keys);
    }

    private static bool Repair(IHidReportChannel io, Action<int> wait, Spec spec)
    {
        if (KeyboardProfileBackups.Get(spec.Product) is not { } backup)
            return true;
        // a failed read or an unsettled restore alike leaves the restoration owing
        if (ReadActiveProfile(io, wait, spec.Format) is { } profile && Settle(io, wait, spec, backup, profile))
            return true;
        KeyboardProfileBackups.NoteFailure(spec.Product);
        return false;
    }

    internal enum Format
    {
        /// Legion 7 / 7S (Gen 7-9): fixed length bytes (192, 3) in requests, direct streaming.
        Gen7,
        /// Legion 7 / 5 (Gen 10): little-endian payload length in requests, group frames.
        Gen10,
    }

    internal enum Layout { Ansi, Iso, Jis }

    /// <summary>
    /// A lighting session on one profile, with the device's original bank to give back and
    /// the frames that restore it after a crash.
    /// </summary>
    internal sealed class Session : HidLightingSession
    {
        private readonly Spec _spec;
        private bool _ours;
        private bool _away;
        // Whether streaming has been switched on for this session; cleared when the
        // device moves to another profile.
        private bool _entered;
        private bool _repaintDue;
        private byte[][] _crash = [];

        public Session(Spec spec, byte profile, byte[] original, bool ours, HashSet<int>? keys)
        {
            _spec = spec;
            Profile = profile;
            Original = original;
            _ours = ours;
            Keys = keys;
            // Without a key map, Map stays null.
            if (keys is not null)
            {
                Layout = LayoutOf(keys);
                Map = LenovoLegionLighting.RegionMap(spec.Lights, keys, spec.Product);
            }
            Track();
        }

        public byte Profile { get; }

        public byte[] Original { get; }

        public IReadOnlySet<int>? Keys { get; }

        public Layout Layout { get; }

        public override LightMap? Map { get; }

        public override bool Feature => true;

        internal override bool RepaintDue => _repaintDue;

        public override byte[][] CrashFrames => _crash;

        /// <summary>
        /// Whether a light is one this controller paints: one of its zone lights or a key
        /// the device reported.
        /// </summary>
        internal bool Lights(int address) =>
            _spec.Base.Contains(address) || (Keys?.Contains(address) ?? false);

        /// <summary>
        /// Files the original bank as a backup unless it is kept already, and paints one
        /// frame of the colours given, skipping lights the controller doesn't own. Nothing
        /// is drawn until the backup is persisted, nor while the device is on another
        /// profile. Static models write a group frame; streaming models switch streaming on
        /// once and then send direct frames.
        /// </summary>
        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // The backup is filed on the first paint, not in Begin. It is refiled when the stored
            // one is for another profile or holds other bytes.
            if (KeyboardProfileBackups.Get(_spec.Product) is not { } kept
                || kept.Profile != Profile || !LenovoLegionLighting.Same(kept.Contents, Original))
                KeyboardProfileBackups.Take(_spec.Product, Profile, Original);
            if (!KeyboardProfileBackups.IsPersisted(_spec.Product))
            {
                // Nothing is drawn until the bank is on disk: a picture no crash could
                // restore would strand the device with nobody owing it back. Every turn
                // retries the write.
                LaterMs = 100;
                return HidLightingPaint.Later;
            }
            var (chosenLights, chosenColors) = Pick(lights, colors);
            // Static models check the profile before every frame. Streaming models check only
            // until streaming is on; after that, Recheck watches the profile.
            if (!_spec.Stream || !_entered)
            {
                if (LenovoLegionLighting.ReadActiveProfile(io, wait, _spec.Format) is not { } now)
                    return HidLightingPaint.Failed;
                _away = now != Profile;
                if (_away)
                {
                    // The device is on another profile: the frame is withheld and the
                    // re-check waits AwayMs at a time.
                    Track();
                    LaterMs = AwayMs;
                    return HidLightingPaint.Later;
                }
                // _ours is set and the crash frames are built before the first write, so a crash
                // during or right after that write already has restore frames to send.
                _ours = true;
                Track();
                if (!_spec.Stream)
                {
                    if (!io.SetFeature(LenovoLegionLighting.StaticFrame(Profile, chosenLights, chosenColors, _spec.Format)))
                        return HidLightingPaint.Failed;
                    return HidLightingPaint.Sent;
                }
                // StreamOn precedes the black group frame under the stream header; the direct
                // frame below is still sent in this same call.
                if (!io.SetFeature(LenovoLegionLighting.StreamOn(Profile))
                    || !io.SetFeature(LenovoLegionLighting.StreamGroupFrame(Profile, chosenLights, _spec.Format)))
                    return HidLightingPaint.Failed;
                _entered = true;
                _repaintDue = false;
            }
            // A direct frame carries at most MaxDirectLights lights; any past that are not sent.
            return !io.SetFeature(LenovoLegionLighting.DirectFrame(chosenLights, chosenColors))
                ? HidLightingPaint.Failed : HidLightingPaint.Sent;
        }

        private (IReadOnlyList<LightInfo>, IReadOnlyList<int>) Pick(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            var count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
            var chosenLights = new List<LightInfo>(count);
            var chosenColors = new List<int>(count);
            for (var i = 0; i < count; i++)
            {
                if (Lights(lights[i].Address))
                {
                    chosenLights.Add(lights[i]);
                    chosenColors.Add(colors[i]);
                }
            }
            return (chosenLights, chosenColors);
        }

        public override bool Recheck(IHidReportChannel io, Action<int> wait)
        {
            // With nothing painted, there is nothing to watch.
            if (!_ours)
                return true;
            // A failed read isn't proof the device has been handed back
            if (LenovoLegionLighting.ReadActiveProfile(io, wait, _spec.Format) is not { } now)
                return false;
            var away = _away;
            _away = now != Profile;
            if (_away)
                // streaming is entered again once the profile is back
                _entered = false;
            else if (away && _spec.Stream)
                // back from another profile: a repaint is due
                _repaintDue = true;
            Track();
            return true;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            if (!_ours)
            {
                // The picture was never put on; the kept copy is dropped.
                if (KeyboardProfileBackups.Get(_spec.Product) is { } dangling && dangling.Profile == Profile && LenovoLegionLighting.Same(dangling.Contents, Original))
                    KeyboardProfileBackups.Drop(_spec.Product);
                return true;
            }
            if (LenovoLegionLighting.ReadActiveProfile(io, wait, _spec.Format) is not { } now)
                return false;
            // The current profile is passed as active, so Settle switches to the session's profile
            // and back if the device is elsewhere.
            if (!LenovoLegionLighting.Settle(io, wait, _spec, new KeyboardProfileBackups.Backup(Profile, Original), now))
                return false;
            _ours = false;
            Track();
            return true;
        }

        private void Track()
        {
            // Crash frames are held only while the picture is ours and the device is on the
            // session's profile; while it is away, none are held.
            var held = _ours && !_away;
            // Relational > binds tighter than ==, so this compares held with whether crash frames
            // exist; the arrays are rebuilt only when that state flips.
            if (held == _crash.Length > 0)
                return;
            if (!held)
            {
                _crash = [];
                return;
            }
            if (_spec.Stream)
                _crash = [LenovoLegionLighting.StreamOff(Profile, _spec.Format), LenovoLegionLighting.RestoreFrame(Original, _spec.Format)];
            else
                _crash = [LenovoLegionLighting.RestoreFrame(Original, _spec.Format)];
        }
    }
}
