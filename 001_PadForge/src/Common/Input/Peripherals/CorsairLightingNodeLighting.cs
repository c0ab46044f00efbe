/*
 * Drives the strips of Corsair lighting node controllers over HID. Match accepts a collection
 * registered under the OpenRGB family only when its reports are long enough, and it caches one
 * model per name and product. Begin sends a firmware request and opens a Session only if a reply
 * arrives. The Session builds the light map from strip counts. Paint sends each channel's port
 * state, its direct color planes and a commit, and KeepAlive sends a lone commit. HandBack returns
 * the strips to hardware mode, but only after a paint.
 */
namespace PadForge.Common.Input.Peripherals;

using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;
using static PadForge.Common.Input.Peripherals.LightReports;

/// <summary>Corsair LT100 / LS100 — direct LED strips over HID (OpenRGB CorsairLightingNodeController).</summary>
internal sealed class CorsairLightingNodeLighting : IHidLightingFamily
{
    /// <summary>Family name OpenRGB registers these devices under.</summary>
    internal const string OpenRgbFamily = "CorsairLightingNodeController";
    internal const ushort Ls100 = 0x0c1e;
    internal const ushort Lt100 = 0x0c23;
    /// <summary>
    /// Every frame is this long: byte 0 stays zero as the report id, and the command starts at byte
    /// 1.
    /// </summary>
    internal const int WriteLength = 65;
    internal const int ReadLength = 17;
    internal const int ReadMs = 15;
    internal const int BeginReadMs = 1000;
    internal const byte FirmwareRequest = 0x02;
    internal const byte Direct = 0x32;
    internal const byte Commit = 0x33;
    internal const byte PortState = 0x38;
    internal const byte Hardware = 0x01;
    internal const byte Software = 0x02;
    /// <summary>
    /// A direct packet carries its data from byte 6 on, after the five header bytes at 1–5. So 108
    /// leds go out as packets starting at 0, 50 and 100, with counts 50, 50 and 8.
    /// </summary>
    internal const int ColorsPerReport = 50;
    internal const int TowerLeds = 27;
    internal const int Lt100Leds = 108;
    internal const int Ls100Leds = 138;
    /// <summary>Interval of the keep-alive commits that hold the strips in software mode.</summary>
    internal const int KeepAliveMs = 5000;

    /// <summary>
    /// Keyed by "name:productId", so repeated matches of the same device share one model.
    /// </summary>
    readonly KeyboardLedNames.ModelCache _models = new();
    public static readonly CorsairLightingNodeLighting Instance = new();
    public string Name => "Corsair (LT100, LS100)";

    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        OpenRgbRegistration? r = Registered(OpenRgbFamily, collection);
        // Frames are written at 65 bytes and replies are read into at least 17 bytes, so shorter
        // collections are rejected.
        if (r is null || collection.OutputReportLength < WriteLength || collection.InputReportLength < ReadLength)
            return null;
        return _models.Get(
            $"{r.Name}:{r.ProductId}",
            () => Model(r.Name, (ushort)r.ProductId));
    }

    /// <summary>
    /// The first map uses StripCounts.None until SizeStrips is called. Begin ignores the second
    /// delegate argument.
    /// </summary>
    static HidLightingModel Model(string name, ushort productId) =>
        new()
        {
            Family = Instance,
            Name = name,
            Map = Map(productId, StripCounts.None),
            Programs = [VendorPrograms.CorsairIcue],
            RepaintMs = 33,
            KeepAliveMs = KeepAliveMs,
            KeepAliveIdleMs = KeepAliveMs,
            Begin = (io, _) => Begin(io, productId),
        };

    /// <summary>Leds on each channel: one 108-led channel on the LT100, two 138-led channels on the LS100.</summary>
    internal static int[] ChannelLeds(ushort productId) =>
        productId == Lt100 ? [Lt100Leds] : [Ls100Leds, Ls100Leds];

    /// <summary>The address of a strip's led: the strip goes in the bits above the led index.</summary>
    internal static int StripAddress(int strip, int led) => (strip << 8) | led;

    /// <summary>
    /// Channel i becomes zone i+1, and its strip count is capped at the channel's led total. For
    /// example, LS100 counts of 200 and 0 give zone 1 138 edge lights at 0x100–0x189. Zone 2 gets a
    /// single Zone light whose address is the channel index 1.
    /// </summary>
    internal static LightMap Map(ushort productId, IReadOnlyList<int> counts)
    {
        int[] leds = ChannelLeds(productId);
        List<LightInfo> lights = [];
        LightStrip[] strips = new LightStrip[leds.Length];
        for (int i = 0; i < leds.Length; i++)
        {
            int zone = i + 1;
            int count = Math.Min(StripCounts.At(counts, zone), leds[i]);
            strips[i] = new LightStrip(zone, leds[i], count);
            if (count == 0)
                lights.Add(new LightInfo(i, LightKind.Zone, 0, LightKeySource.None) { Zone = zone });
            for (int led = 0; led < count; led++)
                lights.Add(new LightInfo(StripAddress(zone, led), LightKind.Edge, 0, LightKeySource.None) { Zone = zone });
        }
        return new LightMap(lights,
            source: "OpenRGB RGBController_CorsairLightingNode.cpp")
        {
            Product = $"corsair:{(ushort)0x1b1c:X4}:{productId:X4}",
            Strips = strips,
        };
    }

    /// <summary>The colors of one channel, in the order its frames carry them.</summary>
    internal static List<int> ChannelColors(int channel, int most,
        IReadOnlyList<LightInfo>? lights, IReadOnlyList<int>? colors)
    {
        List<int> own = [];
        int zone = -1;
        // Lights and colors are paired by index, stopping at the shorter list; a null list counts
        // as empty.
        int count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
        for (int i = 0; i < count; i++)
        {
            // The strip bits of an edge address hold the zone, which is channel+1 as StripAddress
            // set it. The top byte of each color is masked off, and when several zone lights
            // match, the last one wins.
            if (lights![i].Kind == LightKind.Edge && lights[i].Address >> 8 == channel + 1)
                own.Add(colors![i] & 0xffffff);
            else if (lights[i].Kind == LightKind.Zone && lights[i].Zone == channel + 1)
                zone = colors![i] & 0xffffff;
        }
        // A channel with no edge lights but with a zone color is filled with `most` copies of it,
        // so the whole strip shows that color.
        if (own.Count == 0 && zone >= 0)
            for (int i = 0; i < most; i++)
                own.Add(zone);
        return own;
    }

    /// <summary>Pads a full-length report: the id at offset 0, packet id at offset 1.</summary>
    static byte[] Report(params byte[] bytes)
    {
        byte[] report = new byte[WriteLength];
        // The given bytes land from offset 1, and the rest of the report stays zero.
        Array.Copy(bytes, 0, report, 1, bytes.Length);
        return report;
    }

    internal static byte[] FirmwareReport() => Report([FirmwareRequest]);
    internal static byte[] PortStateReport(int channel, byte state) => Report([PortState, (byte)channel, state]);
    internal static byte[] CommitReport() => Report([Commit, 0xff]);

    /// <summary>One direct packet: up to 50 leds of one color plane, red first.</summary>
    internal static byte[] DirectReport(int channel, int start, int count, int color,
        IReadOnlyList<int> leds)
    {
        // Header: packet id, channel, first led, led count and color plane. The start fits a byte
        // because channels hold at most 138 leds.
        byte[] report = Report([Direct, (byte)channel, (byte)start, (byte)count, (byte)color]);
        // Plane 0 shifts by 16 for red, 1 by 8 for green and 2 by 0 for blue, out of 0xRRGGBB.
        int shift = 16 - 8 * color;
        for (int i = 0; i < count; i++)
            report[6 + i] = (byte)((leds[start + i] >> shift) & 0xff);
        return report;
    }

    /// <summary>One strip's frames, OpenRGB order: software port state, then three direct planes per packet, then the commit.</summary>
    internal static List<byte[]> ChannelFrames(int channel, IReadOnlyList<int> leds)
    {
        // The software port state comes first, so the direct packets that follow take effect.
        List<byte[]> frames = [PortStateReport(channel, Software)];
        // For 108 leds this gives 1 port state, 3 packets times 3 planes and 1 commit: 11 frames.
        for (int start = 0; start < leds.Count; start += ColorsPerReport)
        {
            int count = Math.Min(ColorsPerReport, leds.Count - start);
            for (int color = 0; color < 3; color++)
                frames.Add(DirectReport(channel, start, count, color, leds));
        }
        frames.Add(CommitReport());
        return frames;
    }

    /// <summary>Hardware mode back to every strip, committed — OpenRGB's DeviceShutdown.</summary>
    internal static byte[][] HandBackFrames(ushort productId)
    {
        // One hardware port state per channel plus a final commit. The Session builds this once,
        // in its constructor.
        int n = ChannelLeds(productId).Length;
        byte[][] frames = new byte[n + 1][];
        for (int i = 0; i < n; i++)
            frames[i] = PortStateReport(i, Hardware);
        frames[n] = CommitReport();
        return frames;
    }

    /// <summary>A command's acknowledgement: true when the write succeeds and the read does not fail.</summary>
    internal static bool Send(IHidReportChannel io, byte[] report)
    {
        // The write may wait up to BeginReadMs, but the reply gets only ReadMs. A read of zero
        // bytes still counts as acknowledged; only a negative result fails.
        if (!io.WriteOutput(report, BeginReadMs))
            return false;
        byte[] read = new byte[Math.Max(ReadLength, io.InputReportLength)];
        return io.ReadInput(read, ReadMs) >= 0;
    }

    internal static HidLightingSession? Begin(IHidReportChannel? io, ushort productId)
    {
        if (io is null || !io.WriteOutput(FirmwareReport(), BeginReadMs))
            return null;
        byte[] read = new byte[Math.Max(ReadLength, io.InputReportLength)];
        // Unlike Send, Begin needs a positive byte count: the firmware must actually answer before
        // a session opens.
        return io.ReadInput(read, BeginReadMs) <= 0 ? null : new Session(productId);
    }

    /// <summary>
    /// Owns the claimed device: paints every channel and keeps it alive with commits.
    /// </summary>
    internal sealed class Session : HidLightingSession
    {
        readonly ushort _productId;
        readonly byte[][] _handBack;
        LightMap? _map;
        /// <summary>Whether the strips were ever painted — only then is there anything to give back.</summary>
        bool _taken;

        public Session(ushort productId)
        {
            _productId = productId;
            _handBack = HandBackFrames(productId);
        }

        public override bool Feature => false;
        public override LightMap? Map => _map;

        public override bool SizeStrips(IHidReportChannel io, Action<int> wait, IReadOnlyList<int> counts)
        {
            _map = Map(_productId, counts);
            return true;
        }

        /// <summary>
        /// Empty until the first paint, since untouched strips need no hand-back.
        /// </summary>
        public override byte[][] CrashFrames => _taken ? _handBack : [];

        public override HidLightingPaint Paint(IHidReportChannel? io, Action<int> wait,
            IReadOnlyList<LightInfo>? lights, IReadOnlyList<int>? colors)
        {
            if (io is null)
                return HidLightingPaint.Failed;
            int[] channels = ChannelLeds(_productId);
            // Set before any frame is sent, so a paint that fails partway is still handed back.
            _taken = true;
            // Channels go in order. The first frame that fails stops the paint, and later channels
            // are not sent.
            for (int ch = 0; ch < channels.Length; ch++)
                foreach (byte[] frame in ChannelFrames(ch, ChannelColors(ch, channels[ch], lights, colors)))
                    if (!Send(io, frame))
                        return HidLightingPaint.Failed;
            return HidLightingPaint.Sent;
        }

        /// <summary>
        /// Sends only a commit; the lights and colors are ignored.
        /// </summary>
        public override bool KeepAlive(IHidReportChannel? io, Action<int> wait,
            IReadOnlyList<LightInfo>? lights, IReadOnlyList<int>? colors) => io is not null && Send(io, CommitReport());

        public override bool HandBack(IHidReportChannel? io, Action<int> wait)
        {
            // Never painted means nothing to restore, so this reports success without touching the
            // device.
            if (!_taken)
                return true;
            if (io is null)
                return false;
            foreach (byte[] frame in _handBack)
                if (!Send(io, frame))
                    return false;
            return true;
        }
    }
}
