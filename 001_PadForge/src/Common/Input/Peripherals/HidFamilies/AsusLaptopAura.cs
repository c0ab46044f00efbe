/*
 * Drives laptop keyboard lighting over a vendor-defined HID report. It claims matching
 * collections, asks the device for its lighting type and feature bits, picks a Kind from that
 * answer plus the machine and board tables, and sends opening frames. Begin, or Open when the
 * answer is already known, returns a Session. The Session's Paint turns lights and colors into
 * 64-byte frames through Frames and sends them in order, stopping at the first failure. The Kind
 * chosen at open time fixes both the light map handed out and the frame builder used for every
 * later paint.
 */
using System.Text;

namespace PadForge.Common.Input.Peripherals.HidFamilies;

internal static class AsusLaptopAura
{
    internal const ushort VendorId = 0x0B05;

    internal const ushort FirstVendorPage = 0xFF00;

    internal const byte Report = 0x5D;

    internal const int Length = 64;

    internal const ushort RearLightProduct = 0x18C6;

    internal const byte KindZones = 2;

    internal const byte KindPerKey = 3;

    internal const byte KindOneZone = 4;

    private const byte FeatureLightbar = 0x02;

    private const byte FeatureRearStrip = 0x80;

    private const byte FeatureRedOnly = 0x10;

    internal const int ZonesLightbarFirst = 6;

    internal const int ZonesLightbarLights = 6;

    internal const int PerKeyLeds = 178;

    internal const int RearStripLeds = 39;

    internal const int RearStripPerFrame = 16;

    internal const int RearStripFirstAddress = 178;

    internal const int StaticRepaintMs = 300;

    private const byte StaticSpeed = 0xEB;

    internal static readonly ushort[] Products =
    [
        0x1A30, 0x19B6, 0x1822, 0x1837, 0x184A, 0x183D, 0x8502, 0x1807, 0x17E0, 0x1B6E, 0x1B2C, 0x8854,
        0x1CE7, 0x1CE6, 0x1BF2, 0x1BF3, 0x1CD7, 0x1CD8, 0x4B42
    ];

    /// <summary>
    /// A collection is taken only when it has the vendor id, a usage page at or above 0xFF00, a
    /// nonzero feature report length, and either the rear light product id or one listed in
    /// Products.
    /// </summary>
    internal static bool Takes(HidCollectionInfo collection)
    {
        return collection != null
            && collection.VendorId == VendorId
            && collection.UsagePage >= FirstVendorPage
            && collection.FeatureReportLength > 0
            && (collection.ProductId == RearLightProduct || Array.IndexOf(Products, collection.ProductId) >= 0);
    }

    internal static bool AnswersAura(IHidReportChannel io)
    {
        // The buffer is at least Length bytes, so a device reporting a shorter feature length is
        // still read into a full frame-sized buffer.
        return io != null && io.GetFeature(Report, new byte[Math.Max(Length, io.FeatureReportLength)]);
    }

    internal static AsusLaptopBoard BoardOf(string board, int productId)
    {
        if (string.IsNullOrEmpty(board))
            return null;

        string product = productId.ToString("x4");
        // Scans from the end so later table rows win. A row matches when its Name occurs in the
        // board string and its Product is empty or equals the id as four hex digits; 0x19B6
        // becomes "19b6", compared ignoring case.
        for (int index = AsusLaptopTables.Boards.Length - 1; index >= 0; index--)
        {
            AsusLaptopBoard row = AsusLaptopTables.Boards[index];
            if (!board.Contains(row.Name, StringComparison.Ordinal))
                continue;
            if (row.Product.Length == 0 || string.Equals(row.Product, product, StringComparison.OrdinalIgnoreCase))
                return row;
        }

        return null;
    }

    internal static byte[] Frame(params byte[] head)
    {
        // Every frame is Length bytes: the head at the start, zeros after it.
        byte[] report = new byte[Length];
        head.CopyTo(report, 0);
        return report;
    }

    internal static List<byte[]> Query()
    {
        // The second query frame carries ASCII text right after the report id; Ask sends all three
        // frames in this order.
        byte[] signature = new byte[Length];
        signature[0] = Report;
        Encoding.ASCII.GetBytes("ASUS Tech.Inc.").CopyTo(signature, 1);
        return
        [
            Frame(Report, 0xB9),
            signature,
            Frame(Report, 0x05, 0x20, 0x31, 0x00, 0x20),
        ];
    }

    internal static bool Send(IHidReportChannel io, byte[] frame)
    {
        // Tries a feature report first and falls back to an output report, with a 1000 timeout,
        // only when the device has output reports. SendOutputFirst below does the same in reverse
        // order.
        return io.SetFeature(frame) || (io.OutputReportLength > 0 && io.WriteOutput(frame, 1000));
    }

    internal static bool SendOutputFirst(IHidReportChannel io, byte[] frame)
    {
        return (io.OutputReportLength > 0 && io.WriteOutput(frame, 1000)) || io.SetFeature(frame);
    }

    internal static Answer? Ask(IHidReportChannel io)
    {
        // Any failed query frame, failed read or reply that does not echo the third query frame's
        // first four bytes gives null. Otherwise byte 9 is the type, 12 the layout, and 13 and 14
        // the feature bytes.
        foreach (byte[] frame in Query())
        {
            if (!Send(io, frame))
                return null;
        }

        byte[] reply = new byte[Math.Max(Length, io.FeatureReportLength)];
        if (!io.GetFeature(Report, reply))
            return null;

        if (reply[0] != Report || reply[1] != 0x05 || reply[2] != 0x20 || reply[3] != 0x31)
            return null;

        return new Answer(reply[9], reply[12], reply[13], reply[14]);
    }

    internal static Kind KindOf(Answer? answer, AsusLaptopMachine machine, AsusLaptopBoard row)
    {
        // Precedence: a reported per-key or zone type, then a per-key board row, then white-only
        // or no-direct-color machines as Static, then a zones row only when no type was reported,
        // else Whole. For example, type 4 with a zones row and no machine flags gives Whole,
        // because type 4 is not zero.
        if (answer?.Type == KindPerKey)
            return Kind.PerKey;
        if (answer?.Type == KindZones)
            return Kind.Zones;

        if (row?.PerKey == true)
            return Kind.PerKey;

        if (WhiteOnly(answer, machine) || machine.NoDirectColor)
            return Kind.Static;

        if (answer == null || answer.Value.Type == 0)
        {
            if (row?.Zones == true)
                return Kind.Zones;
        }

        return Kind.Whole;
    }

    private static bool WhiteOnly(Answer? answer, AsusLaptopMachine machine)
    {
        // White when the machine says so, or when a type was reported and Features2 has bit 0x10
        // set.
        return machine.WhiteOnly || (answer != null && answer.Value.Type != 0 && (answer.Value.Features2 & RearStripPerFrame) != 0);
    }

    internal static bool Says(Answer? answer, AsusLaptopBoard row)
    {
        byte? type = answer?.Type;
        return type is KindZones or KindPerKey or KindOneZone || row?.PerKey == true;
    }

    private static bool OldStrix(Answer? answer, AsusLaptopMachine machine)
    {
        // This case picks opening byte 0 for zones and forces the lightbar lights into the zones
        // map.
        return answer != null && answer.Value.Features1 == 0 && machine.Strix;
    }

    internal static byte OpeningByte(Kind kind, Answer? answer, AsusLaptopMachine machine)
    {
        return kind switch
        {
            Kind.Zones => (byte)(OldStrix(answer, machine) ? 0 : 1),
            Kind.PerKey => 0,
            _ => 1
        };
    }

    internal static List<byte[]> Opening(Kind kind, Answer? answer, AsusLaptopMachine machine)
    {
        List<byte[]> frames = [];
        // Z13 machines get an extra first frame. Static stops after it, since its per-paint frames
        // set the mode themselves.
        if (machine.Z13)
            frames.Add(Frame(Report, 0xC0, 0x03, 0x01));
        if (kind == Kind.Static)
            return frames;

        byte[] mode = Frame(Report, 0xBC, OpeningByte(kind, answer, machine));
        frames.Add(mode);
        frames.Add(Frame(Report, 0xBA, 0xC5, 0xC4, 0x03));
        // The mode frame is sent again after the 0xBA frame; the clone keeps the list entries as
        // separate arrays.
        frames.Add((byte[])mode.Clone());
        return frames;
    }

    private static string ProductKey(int productId, string detail)
    {
        return $"asus:{VendorId:X4}:{productId:X4}:{detail}";
    }

    internal static LightMap WholeMap(int productId, string detail = "laptop-whole")
    {
        // One zone light at address 0, zone 1, which WholeFrame paints with the first color.
        return new LightMap(
            [new LightInfo(0, LightKind.Zone) { Zone = 1 }],
            "G-Helper app/USB/Aura.cs") { Product = ProductKey(productId, detail) };
    }

    internal static LightMap ZonesMap(int productId, bool lightbar)
    {
        List<LightInfo> lights = [];
        for (int zone = 0; zone < 4; zone++)
            lights.Add(new LightInfo(zone, LightKind.Zone) { Zone = zone + 1 });
        // Lightbar lights take addresses 6 through 11, the top of the 0 to 11 range that
        // ZonesFrame accepts.
        if (lightbar)
        {
            for (int index = 0; index < ZonesLightbarLights; index++)
                lights.Add(new LightInfo(ZonesLightbarFirst + index, LightKind.Edge));
        }

        return new LightMap(lights, "G-Helper app/USB/Aura.cs")
        {
            Product = ProductKey(productId, lightbar ? "laptop-zones-bar" : "laptop-zones")
        };
    }

    internal static LightMap PerKeyMap(int productId, PluginKeyTable table, bool iso, bool rearStrip)
    {
        List<LightInfo> lights = [.. PluginKeyNames.Lights(table, 0)];

        // On ISO boards the keys at 0x60 and 0x6a are the ISO pair.
        if (iso)
        {
            // Those two entries become generated keys with HID usages 0x32 and 0x64.
            for (int index = 0; index < lights.Count; index++)
            {
                LightInfo light = lights[index];
                if (light.Address == 0x60)
                    lights[index] = light with { Kind = LightKind.Key, Usage = 0x32, KeySource = LightKeySource.Generated };
                else if (light.Address == 0x6A)
                    lights[index] = light with { Kind = LightKind.Key, Usage = 0x64, KeySource = LightKeySource.Generated };
            }
        }

        if (rearStrip)
        {
            // Strip lights take addresses 178 through 216, right after the PerKeyLeds per-key
            // addresses.
            for (int led = 0; led < RearStripLeds; led++)
                lights.Add(new LightInfo(RearStripFirstAddress + led, LightKind.Edge));
        }

        // Each layout and strip combination gets its own product key, for example a suffix of
        // ":iso:rear".
        string detail = "laptop-" + table.Plugin + (iso ? ":iso" : ":ansi") + (rearStrip ? ":rear" : "");
        return new LightMap(lights, table.Plugin) { Product = ProductKey(productId, detail) };
    }

    internal static PluginKeyTable PerKeyTable(AsusLaptopBoard row)
    {
        // Falls back to the default table when there is no row or the row's layout is not found.
        return (row == null ? null : AsusLaptopTables.Layout(row.Layout)) ?? AsusLaptopTables.Default();
    }

    internal static LightMap FirstMap(int productId, AsusLaptopMachine machine)
    {
        // Needs no device answer, only the board row, so a per-key row gives an ANSI per-key map
        // without a rear strip.
        AsusLaptopBoard row = BoardOf(machine.Board, productId);
        return row?.PerKey == true
            ? PerKeyMap(productId, PerKeyTable(row), iso: false, rearStrip: false)
            : WholeMap(productId);
    }

    internal static byte[] WholeFrame(int rgb)
    {
        byte[] frame = Frame(Report, 0xBC, 0x01, 0x01);
        AsusAuraUsbLighting.Put(frame, 9, rgb);
        return frame;
    }

    internal static byte[] ZonesFrame(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        byte[] frame = Frame(Report, 0xBC, 0x00, 0x01, 0x04);
        // Only pairs present in both lists are used. Colors sit at a stride of three bytes from
        // offset 9, so address 11 lands at offset 42; addresses outside 0 to 11 are dropped.
        int count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
        for (int index = 0; index < count; index++)
        {
            int address = lights[index].Address;
            if (address >= 0 && address < 12)
                AsusAuraUsbLighting.Put(frame, 9 + (address * 3), colors[index]);
        }

        return frame;
    }

    internal static List<byte[]> StaticFrames(int rgb, bool white, bool stored)
    {
        if (white)
            rgb = Math.Max(Math.Max((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF), rgb & 0xFF) << 16;

        byte[] frame = Frame(Report, 0xB3, 0x00, 0x00);
        AsusAuraUsbLighting.Put(frame, 4, rgb);
        frame[7] = StaticSpeed;
        frame[8] = 0x00;
        // The color is written at offsets 4 and 10. Byte 9 is 0xFF only for black.
        frame[9] = (rgb & 0xFFFFFF) == 0 ? (byte)0xFF : (byte)0x00;
        AsusAuraUsbLighting.Put(frame, 10, rgb);
        // A 0xB5 frame always follows, then a 0xB4 frame when stored.
        List<byte[]> frames = [frame, Frame(Report, 0xB5)];
        if (stored)
            frames.Add(Frame(Report, 0xB4));
        return frames;
    }

    internal static List<byte[]> RearStripFrames(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        // LEDs with no matching light stay 0.
        int[] newer = new int[RearStripLeds];
        int count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
        for (int index = 0; index < count; index++)
        {
            int led = lights[index].Address - RearStripFirstAddress;
            if (led >= 0 && led < RearStripLeds)
                newer[led] = colors[index];
        }

        List<byte[]> frames = [];
        // 39 LEDs split into frames of 16: starts 0, 16 and 32 give counts 16, 16 and 7, and the
        // one-based start bytes 1, 17 and 33.
        for (int first = 0; first < RearStripLeds; first += RearStripPerFrame)
        {
            int inFrame = Math.Min(RearStripPerFrame, RearStripLeds - first);
            byte[] frame = Frame(Report, 0xBC, 0x00, 0x01, 0x05, 0x00, (byte)(first + 1), (byte)inFrame);
            for (int entry = 0; entry < inFrame; entry++)
                AsusAuraUsbLighting.Put(frame, 9 + (entry * 3), newer[first + entry]);
            frames.Add(frame);
        }

        return frames;
    }

    internal static List<byte[]> Frames(Kind kind, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors, bool white, bool stored, bool rearStrip)
    {
        // Whole and Static use only the first color, black for an empty list. The default branch
        // serves PerKey.
        int rgb = colors?.Count > 0 ? colors[0] : 0;
        switch (kind)
        {
            case Kind.Whole:
                return [WholeFrame(rgb)];
            case Kind.Zones:
                return [ZonesFrame(lights, colors)];
            case Kind.Static:
                return StaticFrames(rgb, white, stored);
            default:
            {
                List<byte[]> frames = AsusAuraCoreLighting.LaptopFrames(lights, colors, PerKeyLeds);
                if (rearStrip)
                    frames.AddRange(RearStripFrames(lights, colors));
                return frames;
            }
        }
    }

    internal static HidLightingSession Begin(IHidReportChannel io, Action<int> wait, int productId, AsusLaptopMachine machine)
    {
        if (io == null)
            return null;

        // The Z13 rear light skips both the query and the opening frames and paints as stored
        // Static.
        if (productId == RearLightProduct && machine.Z13)
            return new Session(WholeMap(productId, "laptop-rear"), Kind.Static, machine.WhiteOnly, stored: true, rearStrip: false);

        return Open(io, wait, productId, machine, Ask(io));
    }

    internal static HidLightingSession Open(IHidReportChannel io, Action<int> wait, int productId, AsusLaptopMachine machine, Answer? answer)
    {
        AsusLaptopBoard row = BoardOf(machine.Board, productId);
        Kind kind = KindOf(answer, machine, row);

        byte features1 = answer?.Features1 ?? 0;
        // The rear strip only applies to per-key, with bit 0x80 of Features1; the lightbar comes
        // from bit 0x02 or the old Strix case, and layout 2 selects ISO.
        bool rearStrip = kind == Kind.PerKey && (features1 & FeatureRearStrip) != 0;

        LightMap map = kind switch
        {
            Kind.Zones => ZonesMap(productId, (features1 & FeatureLightbar) != 0 || OldStrix(answer, machine)),
            Kind.PerKey => PerKeyMap(productId, PerKeyTable(row), answer?.Layout == 2, rearStrip),
            _ => WholeMap(productId)
        };

        List<byte[]> opening = Opening(kind, answer, machine);
        foreach (byte[] frame in opening)
        {
            // The reference check sends only the Z13 first frame output-first. Any failed frame
            // returns null, and static mode gets no 50 settle wait.
            if (!(machine.Z13 && frame == opening[0] ? SendOutputFirst(io, frame) : Send(io, frame)))
                return null;
        }
        if (kind != Kind.Static)
            wait?.Invoke(50);

        return new Session(map, kind, WhiteOnly(answer, machine), stored: false, rearStrip);
    }

    /// <summary>
    /// Fields are in reply order: bytes 9, 12, 13 and 14.
    /// </summary>
    internal readonly record struct Answer(byte Type, byte Layout, byte Features1, byte Features2);

    internal enum Kind
    {
        Whole,
        Zones,
        PerKey,
        Static
    }

    /// <summary>
    /// Stored sessions, only the Z13 rear light, hold 150, repaint every 500 and send output-first.
    /// Static repaints every 300 and the rest every 33.
    /// </summary>
    internal sealed class Session(LightMap map, Kind kind, bool white, bool stored, bool rearStrip) : HidLightingSession
    {
        public override bool Feature => true;

        public override LightMap Map => map;

        public override int? HoldMs => stored ? 150 : 0;

        public override int? RepaintMs => stored ? 500 : kind == Kind.Static ? StaticRepaintMs : 33;

        public override byte[][] CrashFrames => [];

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            foreach (byte[] frame in Frames(kind, lights, colors, white, stored, rearStrip))
            {
                if (!(stored ? SendOutputFirst(io, frame) : Send(io, frame)))
                    return HidLightingPaint.Failed;
            }

            return HidLightingPaint.Sent;
        }

        /// <summary>
        /// Nothing is sent to hand the device back; it reports success.
        /// </summary>
        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }
}
