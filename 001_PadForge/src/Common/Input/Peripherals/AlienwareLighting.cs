/*
 * Drives Alienware light-bar lighting through 34-byte HID feature reports. Match recognises a
 * collection through the OpenRGB registrations and caches one model per product ID, with a
 * provisional map built from the default platform. The model's Begin then asks the device for its
 * configuration and builds a Session whose map follows the reported platform and zone count.
 * Session.Paint sends a dim of 0 percent once, then opens an unsaved animation, selects and
 * colours each zone in turn and finishes the animation. Every write goes through Exchange, which
 * reads a feature report back, and Took judges whether that answer accepted the write.
 */
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Alienware light bars (OpenRGB <c>AlienwareController</c>). Every report is a feature report of
/// 34 bytes with 0x03 in byte 1.
/// </summary>
internal sealed class AlienwareLighting : IHidLightingFamily
{
    // Constants.
    internal const string OpenRgbFamily = "AlienwareController";
    /// <summary>
    /// Every frame built by Report has this length, and Exchange reads back the same size; Match
    /// skips collections whose feature report length is smaller.
    /// </summary>
    internal const int ReportSize = 34;
    /// <summary>
    /// Bounds how many zone ids one Select or Dim frame carries: ids start at byte 6, so 25 of them
    /// end at byte 30, inside the 34-byte frame.
    /// </summary>
    internal const int MaxZonesPerReport = 25;

    internal const byte CommandReport = 0x20;
    internal const byte CommandUserAnimation = 0x21;
    internal const byte CommandSelectZones = 0x23;
    internal const byte CommandAddAction = 0x24;
    internal const byte CommandDim = 0x26;

    internal const byte ReportConfig = 0x02;

    /// <summary>
    /// Animation writes step and slot big-endian; Paint always uses the unsaved slot, first with
    /// the new step and then with finish-play.
    /// </summary>
    internal const ushort AnimationNew = 0x0001;
    internal const ushort AnimationFinishPlay = 0x0003;
    internal const ushort UnsavedSlot = 0xFFFF;

    // Mode 0x00 is basic colour mode.
    internal const byte ModeColor = 0x00;
    /// <summary>
    /// ColorAction writes tempo and duration as big-endian 16-bit fields: 250 becomes 00 FA and
    /// 2000 becomes 07 D0.
    /// </summary>
    internal const ushort TempoMax = 250;
    internal const ushort ColorDuration = 2000;

    /// <summary>
    /// Platforms whose zone count replaces the count byte the device reports; see ZoneCount.
    /// </summary>
    internal static readonly (int Platform, int Zones)[] ZoneQuirks =
    [
        (0x0C01, 4),
        (0x0A01, 16),
        (0x0E03, 4),
        (0x0E07, 4),
        (0x0E0A, 4),
    ];

    /// <summary>
    /// Looked up by ZoneNamesOf; only names starting with "Light Bar" become edges in Lights.
    /// </summary>
    internal static readonly (int Platform, string[] Names)[] ZoneNames =
    [
        (0x0C01, ["Left", "Middle", "Right", "Numpad"]),
        (
            0x0A01,
            [
                "Left", "Center Left", "Center Right", "Right", "Light Bar 1", "Light Bar 2",
                "Light Bar 3", "Light Bar 4", "Light Bar 5", "Light Bar 6", "Light Bar 7",
                "Light Bar 8", "Light Bar 9", "Light Bar 10", "Light Bar 11", "Light Bar 12",
            ]
        ),
        (0x0E03, ["Left", "Middle", "Right", "Numpad"]),
        (0x0E07, ["Left", "Middle", "Right", "Numpad"]),
        (0x0E0A, ["Left", "Middle", "Right", "Numpad"]),
    ];

    /// <summary>The zones each model names as 0…3, the rear-bar family as 0x10…0x13.</summary>
    internal static readonly (int Platform, byte[] Ids)[] ZoneIds =
    [
        (0x0C01, [0x00, 0x01, 0x02, 0x03]),
        (0x0E03, [0x00, 0x01, 0x02, 0x03]),
        (0x0E07, [0x10, 0x11, 0x12, 0x13]),
        (0x0E0A, [0x10, 0x11, 0x12, 0x13]),
    ];
    // Constants.
    internal const int ReportWaitMs = 60;

    /// <summary>
    /// Handed to each model as its RepaintMs.
    /// </summary>
    internal const int RepaintMs = 2000;
    /// <summary>
    /// Platform for the provisional map that Match builds before any device exchange; Begin
    /// replaces it with the reported platform.
    /// </summary>
    internal const int DefaultPlatform = 0x0C01;

    /// <summary>
    /// Created by Begin with the map for the reported platform; it remembers whether the one-time
    /// dim step has succeeded.
    /// </summary>
    internal sealed class Session(LightMap map) : HidLightingSession
    {
        /// <summary>
        /// Set only when every Dim chunk was answered and accepted, so a dim that was partly
        /// rejected is sent again on the next Paint.
        /// </summary>
        private bool _dimmed;

        public override LightMap Map { get; } = map;

        /// <summary>
        /// Feature reports, matching the SetFeature and GetFeature calls in Exchange.
        /// </summary>
        public override bool Feature => true;

        public override byte[][] CrashFrames { get; } = [];

        /// <summary>
        /// One <c>new</c> animation, then per light select and colour, then the finish that plays
        /// it. Each write is answered by a fresh feature read before the next write.
        /// </summary>
        public override HidLightingPaint Paint(
            IHidReportChannel io,
            Action<int> wait,
            IReadOnlyList<LightInfo> lights,
            IReadOnlyList<int> colors)
        {
            // Lights and colours pair by index, the shorter list sets the count, and a null list
            // counts as empty; with no lights, only the new and finish animation frames go out.
            int count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
            // Zone ids are the lights' addresses cut to one byte, because Select and Dim carry one
            // byte per zone.
            byte[] zones = new byte[count];
            for (int i = 0; i < count; i++)
                zones[i] = (byte)lights[i].Address;

            if (!_dimmed)
            {
                bool took = true;
                // Dim frames go out in chunks: 30 zones give one frame of 25 and one of 5, while
                // 16 zones fit in one.
                for (int i = 0; i < count; i += MaxZonesPerReport)
                {
                    byte[] dim = AlienwareLighting.Dim(0, zones, i, Math.Min(MaxZonesPerReport, count - i));
                    byte[]? answer = AlienwareLighting.Exchange(io, wait, dim);
                    if (answer is null)
                        return HidLightingPaint.Failed;
                    // A rejected chunk does not stop painting; it only keeps _dimmed false.
                    took &= AlienwareLighting.Took(dim, answer);
                }

                _dimmed = took;
            }

            byte[]? created = AlienwareLighting.Exchange(io, wait,
                AlienwareLighting.Animation(AlienwareLighting.AnimationNew, AlienwareLighting.UnsavedSlot));
            // A zero in byte 1 of the read-back counts as refusal to start the animation.
            if (created is null || created[1] == 0)
                return HidLightingPaint.Failed;

            for (int i = 0; i < count; i++)
            {
                // Each light gets its own one-zone select followed by its colour action, so each
                // action covers just that zone.
                byte[] select = AlienwareLighting.Select(zones, i, 1);
                if (!AlienwareLighting.Took(select, AlienwareLighting.Exchange(io, wait, select)))
                    return HidLightingPaint.Failed;

                // colors is non-null here, because count is positive only when both lists are.
                byte[] action = AlienwareLighting.ColorAction(colors![i]);
                if (!AlienwareLighting.Took(action, AlienwareLighting.Exchange(io, wait, action)))
                    return HidLightingPaint.Failed;
            }

            byte[]? finish = AlienwareLighting.Exchange(io, wait,
                AlienwareLighting.Animation(AlienwareLighting.AnimationFinishPlay, AlienwareLighting.UnsavedSlot));
            // The finish counts only when byte 1 of its answer is non-zero and byte 5 is zero.
            if (finish is null || finish[1] == 0 || finish[5] != 0)
                return HidLightingPaint.Failed;
            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
            => true;
    }

    /// <summary>
    /// Read and filled only under the lock in Match.
    /// </summary>
    private readonly Dictionary<ushort, HidLightingModel> _models = [];
    public string Name => "Alienware";

    // Entry.
    public static readonly AlienwareLighting Instance = new();

    /// <summary>The model is built from what the collection says; no device exchange happens here.</summary>
    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        // Collections whose feature reports cannot hold a 34-byte frame are skipped before the
        // registration lookup.
        if (collection is null || collection.FeatureReportLength < ReportSize)
            return null;

        var matches = OpenRgbRegistrations.Match(OpenRgbFamily, collection, -1);
        if (matches.Count == 0)
            return null;

        lock (_models)
        {
            // A cached model is returned as it is, so later collections with the same product ID
            // share the first model and its captured Begin.
            if (_models.TryGetValue(collection.ProductId, out var cached))
                return cached;

            var model = new HidLightingModel
            {
                Family = this,
                Name = matches[0].Name,
                Map = MapOf(DefaultPlatform, ZoneCount(DefaultPlatform, 0), collection.ProductId),
                Programs = [VendorPrograms.AlienwareCommandCenter],
                RepaintMs = AlienwareLighting.RepaintMs,
                Begin = (io, wait) => Begin(io, wait, collection.ProductId),
            };
            _models[collection.ProductId] = model;
            return model;
        }
    }
    /// <summary>
    /// The quirk count wins over the device's: platform 0x0A01 gives 16 whatever byte 6 of the
    /// configuration says. An unknown platform keeps the reported count, and when that is 0, Begin
    /// returns no session.
    /// </summary>
    internal static int ZoneCount(int platform, int reported)
    {
        foreach (var quirk in ZoneQuirks)
        {
            if (quirk.Platform == platform)
                return quirk.Zones;
        }

        return reported;
    }
    /// <summary>
    /// Known platforms return their table names whatever count is; other platforms get count copies
    /// of "Unknown".
    /// </summary>
    internal static string[] ZoneNamesOf(int platform, int count)
    {
        foreach (var quirk in ZoneNames)
        {
            if (quirk.Platform == platform)
                return quirk.Names;
        }

        var unknown = new string[count];
        Array.Fill(unknown, "Unknown");
        return unknown;
    }
    /// <summary>
    /// For 0x0E07, zone 2 maps to 0x12; zones past the table, and platforms without a table such as
    /// 0x0A01, use the zone index itself.
    /// </summary>
    internal static byte ZoneId(int platform, int zone)
    {
        foreach (var quirk in ZoneIds)
        {
            if (quirk.Platform == platform)
                return zone < quirk.Ids.Length ? quirk.Ids[zone] : (byte)zone;
        }
        return (byte)zone;
    }

    /// <summary>Light bars are edges; every other zone is its own numbered <see cref="LightKind.Zone"/>.</summary>
    internal static IReadOnlyList<LightInfo> Lights(int platform, int count)
    {
        // The names array can be shorter than count, hence the per-index "Unknown" fallback below.
        string[] names = ZoneNamesOf(platform, count);
        var lights = new List<LightInfo>(count);
        int zone = 0;
        for (int i = 0; i < count; i++)
        {
            string name = i < names.Length ? names[i] : "Unknown";
            byte address = ZoneId(platform, i);
            // For platform 0x0A01, the first four names become zones numbered 1 to 4, and the
            // twelve light bars become unnumbered edges with addresses 4 to 15.
            lights.Add(name.StartsWith("Light Bar", StringComparison.Ordinal)
                ? new LightInfo(address, LightKind.Edge)
                : new LightInfo(address, LightKind.Zone) { Zone = ++zone });
        }

        return lights;
    }

    /// <summary>
    /// For platform 0x0C01, the Product string ends in ":0C01", after the product ID as four hex
    /// digits.
    /// </summary>
    internal static LightMap MapOf(int platform, int count, ushort productId)
        => new(Lights(platform, count), "OpenRGB AlienwareController")
        {
            Product = $"alienware:187C:{productId:X4}:{platform:X4}",
        };

    // Frames.
    private static byte[] Report(byte command, params byte[] data)
    {
        // Byte 0 stays zero as the report ID, byte 1 holds 0x03, byte 2 the command, and data
        // starts at byte 3.
        var report = new byte[ReportSize];
        report[1] = 0x03;
        report[2] = command;
        data.CopyTo(report, 3);
        return report;
    }
    internal static byte[] ConfigRequest()
        => Report(CommandReport, ReportConfig);
    /// <summary>
    /// A new animation in the unsaved slot puts 00 01 FF FF at bytes 3 to 6, followed by two zero
    /// bytes.
    /// </summary>
    internal static byte[] Animation(ushort step, ushort slot)
        => Report(CommandUserAnimation,
            (byte)(step >> 8), (byte)step, (byte)(slot >> 8), (byte)slot, 0x00, 0x00);
    internal static byte[] Select(IReadOnlyList<byte> zones, int offset, int count)
    {
        // Byte 3 is 0x01 and bytes 4 and 5 hold the zone count big-endian; the ids follow from
        // byte 6.
        var report = Report(CommandSelectZones, 0x01, (byte)(count >> 8), (byte)count);
        for (int z = 0; z < count; z++)
            report[3 + 3 + z] = zones[offset + z];
        return report;
    }
    /// <summary>
    /// Byte 3 holds the mode, bytes 4 to 7 the duration and tempo, and bytes 8 to 10 red, green and
    /// blue. unchecked is required because the constant 2000 does not fit a byte, and without it
    /// the constant cast would not compile.
    /// </summary>
    internal static byte[] ColorAction(int rgb)
        => Report(CommandAddAction,
            ModeColor, (byte)(ColorDuration >> 8), unchecked((byte)ColorDuration),
            (byte)(TempoMax >> 8), (byte)TempoMax,
            (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
    internal static byte[] Dim(
        byte percent,
        IReadOnlyList<byte> zones,
        int offset,
        int count)
    {
        // Same layout as Select, with the percent in byte 3; Paint sends 0.
        var report = Report(CommandDim, percent, (byte)(count >> 8), (byte)count);
        for (int z = 0; z < count; z++)
            report[3 + 3 + z] = zones[offset + z];
        return report;
    }

    /// <summary><c>null</c> when either the write or the read-back fails.</summary>
    private static byte[]? Exchange(IHidReportChannel io, Action<int> wait, byte[] report)
    {
        // A failed write or read yields null, which Paint treats as a failed paint.
        if (!io.SetFeature(report))
            return null;

        // The device is given 60 ms before its answer is read.
        wait(AlienwareLighting.ReportWaitMs);
        var buffer = new byte[ReportSize];
        // Reads with report ID 0 into a fresh 34-byte buffer.
        return io.GetFeature(0, buffer) ? buffer : null;
    }
    /// <summary>
    /// An answer counts as accepted when byte 1 holds 0x03 and the answer is not byte-for-byte the
    /// frame just written; a null answer is rejected.
    /// </summary>
    internal static bool Took(byte[] report, byte[] answer)
        => answer is not null && answer[1] == 0x03 && !answer.AsSpan().SequenceEqual(report);
    private static HidLightingSession? Begin(IHidReportChannel io, Action<int> wait, ushort productId)
    {
        // This is the first device exchange for the model.
        byte[]? config = Exchange(io, wait, ConfigRequest());
        if (config is null)
            return null;

        // Bytes 4 and 5 form the platform big-endian, and byte 6 is the reported zone count: 0x0E
        // and 0x07 give 0x0E07, which the quirk table fixes at 4 zones.
        int platform = (config[4] << 8) | config[5];
        int count = ZoneCount(platform, config[6]);
        // A count of zero means no session.
        return count == 0 ? null : new Session(MapOf(platform, count, productId));
    }
}
