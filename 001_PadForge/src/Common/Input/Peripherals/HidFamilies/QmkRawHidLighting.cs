using System.Linq;

namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>
/// A QMK keyboard lit over its RawHID channel, through either VIA's lighting commands or
/// QMK's OpenRGB protocol. A keyboard whose firmware speaks neither lights nothing.
/// </summary>
internal sealed class QmkRawHidLighting : IHidLightingFamily
{
    public static readonly QmkRawHidLighting Instance = new();

    public string Name => "QMK";

    internal const ushort RawPage = 0xFF60;
    internal const ushort RawUsage = 0x61;

    internal const int OpenRgbPacket = 64;

    private readonly Dictionary<(ushort, ushort), HidLightingModel> _models = [];

    public HidLightingModel Match(HidCollectionInfo collection)
    {
        // Only the raw-HID usage page and usage are taken, with reports of at least 32 bytes.
        if (collection is null || collection.UsagePage != RawPage || collection.Usage != RawUsage) return null;
        if (collection.OutputReportLength < 32) return null;

        var key = (collection.VendorId, collection.ProductId);
        // Models are cached per vendor and product id, so every collection of one keyboard shares
        // one model. The lock guards the cache against concurrent Match calls.
        lock (_models)
        {
            if (_models.TryGetValue(key, out var model)) return model;
            string product = QmkLighting.Product(key.VendorId, key.ProductId);
            return _models[key] = new HidLightingModel
            {
                Family = this,
                Name = "QMK Keyboard",
                Map = new LightMap([WholeLight()], "QMK, from the keyboard") { Product = product },
                RepaintMs = 33,
                Begin = (io, wait) => Begin(io, wait, product),
            };
        }
    }

    /// <summary>
    /// The whole keyboard as one light.
    /// </summary>
    internal static LightInfo WholeLight() => new(0, LightKind.Zone, 0, LightKeySource.None) { Zone = 1 };

    /// <summary>
    /// Opens whichever channel the keyboard's firmware speaks, or null when it speaks neither.
    /// A report longer than 33 bytes is asked in the OpenRGB protocol; a shorter one is asked
    /// as Vial first, then VIA.
    /// </summary>
    internal static HidLightingSession Begin(IHidReportChannel io, System.Action<int> wait, string product)
    {
        if (io is null) return null;
        // The 64-byte OpenRGB packet needs a report longer than 33 bytes.
        if (io.OutputReportLength > 33)
            return OpenRgbProtocolSession.Begin(io, product);
        // VIA is asked only when the Vial session returns null.
        return QmkLighting.VialSession.Begin(io, product) ?? ViaSession.Begin(io, product);
    }

    /// <summary>
    /// QMK's VIA dialect of RawHID lighting. Firmware from protocol 11 on is asked by channel
    /// (rgb_matrix, rgblight, backlight, and the custom channel for known vendors); older
    /// firmware from protocol 9 on is asked in the single-channel commands. A value is probed
    /// twice with differing trailing bytes, and an unhandled command answers 0xFF.
    /// </summary>
    internal sealed class ViaSession : HidLightingSession
    {
        private const byte GetVersion = 0x01;
        private const byte ViaSet = 0x07;
        private const byte ViaGet = 0x08;
        private const byte Unhandled = 0xFF;

        /// <summary>
        /// The first protocol version asked by channel; below the oldest one nothing is asked.
        /// </summary>
        private const int ChannelsFrom = 0x0B;
        private const int OldestVersion = 0x09;

        private static readonly byte[] Probes = [0x5A, 0xA5];

        /// <summary>
        /// Products whose custom channel is also read with the Wilba layout.
        /// </summary>
        private static readonly string[] WilbaVendors = ["qmk:6582:", "qmk:5241:", "qmk:5A45:"];
        private const byte CustomChannel = 0x00;
        private const byte BacklightChannel = 0x01;
        private const byte RgbLightChannel = 0x02;

        /// <summary>
        /// The single-channel system of older protocols.
        /// </summary>
        private const byte OldBrightness = 0x80;
        private const byte OldEffect = 0x81;
        private const byte OldColor = 0x83;

        /// <summary>
        /// The Wilba layout: brightness at 9, effect at 10 and colour at 12.
        /// </summary>
        private const byte WilbaBrightness = 0x09;
        private const byte WilbaEffect = 0x0A;
        private const byte WilbaColor = 0x0C;

        private const byte SolidColor = 0x01;
        private const byte NoBreathing = 0x00;

        /// <summary>
        /// How long the paint's answers are read for.
        /// </summary>
        private const int PaintAnswerMs = 20;

        private readonly List<Target> _targets;

        /// <summary>
        /// The frames which put every target back as it was read.
        /// </summary>
        private readonly byte[][] _restore;

        private bool _started;

        private ViaSession(List<Target> targets, LightMap map)
        {
            _targets = targets;
            Map = map;
            _restore = [.. Restore(targets)];
        }

        public override bool Feature => false;
        public override LightMap Map { get; }

        public override int? HoldMs => 0;

        public override int? RepaintMs => 33;

        /// <summary>
        /// The restore frames are offered only after a paint has fully succeeded.
        /// </summary>
        public override byte[][] CrashFrames =>
            _started ? _restore : [];

        /// <summary>
        /// The keyboard's targets, as read.
        /// </summary>
        internal IReadOnlyList<Target> Targets => _targets;

        /// <summary>
        /// Asks the keyboard's VIA protocol version and reads its targets, or null when it
        /// answers none or is too old.
        /// </summary>
        internal static HidLightingSession Begin(IHidReportChannel io, string product)
        {
            byte[] reply = QmkLighting.Exchange(io, QmkLighting.Packet(GetVersion), out int length);
            // The reply must echo the command in byte 0 before its version is trusted.
            if (reply is null || length <= 0 || reply[0] != GetVersion) return null;
            // The version is big-endian in bytes 1 and 2, so 0x00, 0x0B reads as 11 and is asked
            // by channel.
            int version = reply[1] << 8 | reply[2];
            if (version < OldestVersion) return null;

            // Groups the board does not answer come back as null and are dropped. With none left
            // there is no session.
            var targets = (version >= ChannelsFrom ? ByChannel(io, product) : WithoutChannels(io))
                .Where(target => target is not null)
                .ToList();
            if (targets.Count == 0) return null;

            return new ViaSession(targets, new LightMap([WholeLight()], "QMK VIA, from the keyboard") { Product = product });
        }

        /// <remarks>
        /// The first light's colour is sent to every target: its effect is set to solid once,
        /// then its hue and saturation where it has a colour, then its brightness.
        /// </remarks>
        public override HidLightingPaint Paint(
            IHidReportChannel io, System.Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // Only the first colour is used; a null or empty list paints colour 0.
            var (hue, saturation, brightness) = QmkLighting.Hsv(colors is { Count: > 0 } ? colors[0] : 0);
            foreach (var target in _targets)
            {
                // Solid is set only before the first full paint. _started is set only after every
                // target answered, so a paint that fails partway sends solid again next time.
                if (!_started && !Send(io, Set(target, target.Effect, target.Solid)))
                    return HidLightingPaint.Failed;
                if (target.Color is byte color && !Send(io, Set(target, color, hue, saturation)))
                    return HidLightingPaint.Failed;
                if (!Send(io, Set(target, target.Brightness, brightness)))
                    return HidLightingPaint.Failed;
            }
            _started = true;
            return HidLightingPaint.Sent;
        }

        /// <summary>
        /// Puts every target back as it was read.
        /// </summary>
        public override bool HandBack(IHidReportChannel io, System.Action<int> wait)
        {
            if (!_started) return true;
            foreach (var frame in _restore)
                if (!Send(io, frame)) return false;
            // _started stays set when a restore frame fails. A later HandBack or crash then sends
            // every restore frame again.
            _started = false;
            return true;
        }

        /// <summary>
        /// Writes one frame and drains its answer within a short bounded read.
        /// </summary>
        internal static bool Send(IHidReportChannel io, byte[] frame)
        {
            if (!io.WriteOutput(frame, 1000))
                return false;
            // The answer is drained so a later exchange does not read it as its own reply. Only
            // the write decides the result; the read's length is ignored.
            io.ReadInput(new byte[System.Math.Max(33, io.InputReportLength)], PaintAnswerMs);
            return true;
        }

        /// <summary>
        /// One writable LED group: its channel address, its value ids, and what it read as
        /// before anything was written, which is what is written back.
        /// </summary>
        internal sealed record Target(
            byte[] Head, byte Brightness, byte Effect, byte? Color, byte Solid,
            byte OldBrightness, byte OldEffect, byte OldHue, byte OldSaturation);

        /// <summary>
        /// One VIA SET with the target's address: command, channel head, value id, values.
        /// </summary>
        internal static byte[] Set(Target target, byte id, params byte[] values)
        {
            // For example, a head of [0x03], id 0x04 and values h, s give [0x07, 0x03, 0x04, h,
            // s]. With no head the id follows the command directly.
            var bytes = new byte[1 + target.Head.Length + 1 + values.Length];
            bytes[0] = ViaSet;
            target.Head.CopyTo(bytes, 1);
            bytes[1 + target.Head.Length] = id;
            values.CopyTo(bytes, 2 + target.Head.Length);
            return QmkLighting.Packet(bytes);
        }

        /// <summary>
        /// The frames which put each target's light back as it stood: its effect, then its
        /// colour, then its brightness.
        /// </summary>
        internal static IEnumerable<byte[]> Restore(IEnumerable<Target> targets)
        {
            foreach (var target in targets)
            {
                // A target is written back in the same order it is painted: effect, then colour,
                // then brightness.
                yield return Set(target, target.Effect, target.OldEffect);
                if (target.Color is byte colour)
                    yield return Set(target, colour, target.OldHue, target.OldSaturation);
                yield return Set(target, target.Brightness, target.OldBrightness);
            }
        }

        /// <summary>
        /// Reads the channels of a board from protocol 11 on: rgb_matrix, rgblight and
        /// backlight, and the custom channel for the known vendors.
        /// </summary>
        private static IEnumerable<Target> ByChannel(IHidReportChannel io, string product)
        {
            const byte rgbMatrixChannel = 0x03;
            const byte brightness = 0x01;
            const byte effect = 0x02;
            const byte color = 0x04;
            yield return Read(io, [rgbMatrixChannel], brightness, effect, color, solid: SolidColor);
            yield return Read(io, [RgbLightChannel], brightness, effect, color, solid: SolidColor);
            // Backlight has no colour, and its solid effect value is 0.
            yield return Read(io, [BacklightChannel], brightness, effect, color: null, solid: NoBreathing);
            // Products are matched by ordinal prefix. A null product never adds the custom
            // channel.
            if (product is not null && WilbaVendors.Any(vendor => product.StartsWith(vendor, System.StringComparison.Ordinal)))
                yield return Read(io, [CustomChannel], WilbaBrightness, WilbaEffect, WilbaColor, solid: SolidColor);
        }

        /// <summary>
        /// Reads a board without channels: the old single-channel system, the Vial layout when
        /// the board answers as Vial, and the Wilba layout with or without a colour.
        /// </summary>
        private static IEnumerable<Target> WithoutChannels(IHidReportChannel io)
        {
            var none = System.Array.Empty<byte>();
            yield return Read(io, none, OldBrightness, OldEffect, OldColor, solid: 0x01);
            if (IsVial(io)) yield return Read(io, none, 0x01, 0x02, 0x04, solid: 0x01);
            var custom = Read(io, none, WilbaBrightness, WilbaEffect, WilbaColor, solid: 0x01);
            // The Wilba layout with a colour is tried first, then the same ids without one.
            yield return custom ?? Read(io, none, WilbaBrightness, WilbaEffect, color: null, solid: 0);
        }

        private static bool IsVial(IHidReportChannel io)
        {
            byte[] packet = QmkLighting.Exchange(io, QmkLighting.Packet(0xFE, 0x00), out int length);
            // The board counts as Vial when its answer is neither unhandled nor an echo of 0xFE.
            return packet is not null && length > 0 && packet[0] != Unhandled && packet[0] is not 0xFE;
        }

        /// <summary>
        /// Reads one value with each probe, or null when the board does not handle it.
        /// </summary>
        private static byte[] Value(IHidReportChannel io, byte[] head, byte id)
        {
            // The value's byte in an answer follows the command, the head and the id. With a
            // one-byte head it is at index 3; with no head it is at index 2.
            int reply = 1 + head.Length + 1; // command, head, channel
            foreach (var probe in Probes)
            {
                var request = new byte[reply + 1];
                request[0] = ViaGet;
                head.CopyTo(request, 1);
                request[reply - 1] = id;
                request[reply] = probe;
                byte[] packet = QmkLighting.Exchange(io, QmkLighting.Packet(request), out int length);
                // A 0xFF first byte means the command is unhandled, so the second probe is not
                // tried.
                if (packet is null || length <= 0 || packet[0] == Unhandled) return null;
                // The probe sits where the value's byte comes back. An answer that still holds the
                // probe there was echoed, not filled. A value equal to 0x5A is told apart by the
                // second probe, 0xA5. A board that echoes both probes is taken as not handling the
                // value.
                if (packet[reply] != probe) return packet;
            }
            return null;
        }

        /// <summary>
        /// Reads one LED group's current state, or null when any of its values is not answered.
        /// </summary>
        private static Target Read(IHidReportChannel io, byte[] head, byte brightness, byte effect, byte? color, byte solid)
        {
            int reply = 1 + head.Length + 1;
            byte[] effectValue = Value(io, head, effect);
            if (effectValue is null) return null;
            byte[] colorValue = color is byte s ? Value(io, head, s) : null;
            // One missing value drops the whole group, so a partial target is never written.
            if (color is not null && colorValue is null) return null;
            byte[] brightnessValue = Value(io, head, brightness);
            // The hue is read at the value index and the saturation just after it. A target
            // without a colour stores 0 for both, and Restore never writes them.
            return brightnessValue is null ? null : new Target(head, brightness, effect, color, solid,
                brightnessValue[reply], effectValue[reply],
                colorValue is not null ? colorValue[reply] : (byte)0,
                colorValue is not null ? colorValue[reply + 1] : (byte)0);
        }
    }

    /// <summary>
    /// QMK's OpenRGB protocol over RawHID. Direct mode is switched on before the first frame,
    /// each frame sends one colour per reported light, and the mode the keyboard stood in is
    /// put back when it is handed back.
    /// </summary>
    internal sealed class OpenRgbProtocolSession : HidLightingSession
    {
        private const byte CmdVersion = 0x01;
        private const byte CmdDeviceInfo = 0x03;
        private const byte CmdModeInfo = 0x04;
        private const byte CmdLedInfo = 0x05;
        private const byte CmdModes = 0x06;
        private const byte CmdSetMode = 0x07;
        private const byte CmdSetLeds = 0x09;
        private const byte Failure = 0x19;
        private const byte Success = 0x32;
        private const byte Rev9 = 0x09;
        private const byte RevB = 0x0B;
        private const byte RevC = 0x0C;
        private const byte RevD = 0x0D;
        private const byte RevE = 0x0E;
        private const byte DirectModeId = 0x01;
        private const int Rev9FailureAt = 62;

        /// <summary>
        /// LEDs per SET_LEDS frame: revisions D and E carry an index per LED, the older ones
        /// a start and a count.
        /// </summary>
        internal const int LedsPerFrameD = 15;
        internal const int LedsPerFrameOlder = 20;

        /// <summary>
        /// LEDs asked per LED-info request; revision 9 is asked one at a time.
        /// </summary>
        internal const int LedInfoPerFrame = 8;

        private readonly byte _revision;
        private readonly byte[] _direct;
        private readonly byte[][] _restore;
        private bool _started;

        private OpenRgbProtocolSession(byte revision, LightMap map, byte direct, byte[] mode)
        {
            _revision = revision;
            Map = map;
            _direct = SetMode(0, 0xFF, 0xFF, direct, 0x7F);
            // The saved mode reply holds mode at 1, speed at 2 and hue, saturation and value at 3
            // to 5. They are reordered here into SetMode's argument order.
            _restore = [SetMode(mode[3], mode[4], mode[5], mode[1], mode[2])];
        }

        public override bool Feature => false;
        public override LightMap Map { get; }

        public override int? HoldMs => 0;

        public override int? RepaintMs => 33;

        /// <summary>
        /// The saved mode is put back only if direct mode was switched on.
        /// </summary>
        public override byte[][] CrashFrames =>
            _started ? _restore : [];

        private static byte[] Packet(params byte[] bytes)
        {
            // Byte 0 stays 0 for the report ID, and the command starts at byte 1.
            var packet = new byte[QmkRawHidLighting.OpenRgbPacket + 1];
            bytes.CopyTo(packet, 1);
            return packet;
        }

        /// <summary>
        /// SET_MODE, with the report ID in byte 0: hue, saturation, value, mode, speed.
        /// </summary>
        internal static byte[] SetMode(byte hue, byte saturation, byte value, byte mode, byte speed) =>
            Packet([CmdSetMode, hue, saturation, value, mode, speed, 0]);

        /// <summary>
        /// One request and its reply, or null when either is missing.
        /// </summary>
        private static byte[] Ask(IHidReportChannel io, params byte[] bytes)
        {
            if (!io.WriteOutput(Packet(bytes), 1000))
                return null;

            // Ask drops byte 0, the report ID, so reply[0] is the first byte after it. Bytes that
            // did not arrive stay 0; a 33-byte read fills reply[0..31] only.
            var buffer = new byte[System.Math.Max(QmkRawHidLighting.OpenRgbPacket + 1, io.InputReportLength)];
            int length = io.ReadInput(buffer, 1000);
            // A length of 1 or less carries nothing past the report ID.
            if (length <= 1) return null;

            var reply = new byte[QmkRawHidLighting.OpenRgbPacket];
            // Only what actually arrived.
            System.Array.Copy(buffer, 1, reply, 0, System.Math.Min(QmkRawHidLighting.OpenRgbPacket, length - 1));
            return reply;
        }

        /// <summary>
        /// The keyboard's direct mode, or 0 when it has none.
        /// </summary>
        private static byte DirectMode(IHidReportChannel io, byte revision)
        {
            if (revision == Rev9)
            {
                // Revision 9 is asked for the direct mode itself.
                var reply = Ask(io, CmdModes, DirectModeId);
                return reply is not null && reply[1] == Success ? DirectModeId : (byte)0;
            }

            var listing = Ask(io, CmdModes);
            if (listing is null) return 0;
            bool direct = false;
            // The listing ends at the first zero byte or at the end of the reply.
            for (int at = 1; at < listing.Length && listing[at] is not 0x00; at++)
            {
                direct |= listing[at] == DirectModeId;
            }
            return direct ? DirectModeId : (byte)0;
        }

        /// <summary>
        /// Asks the protocol revision, device and mode info, the direct mode and the LED
        /// listing, or returns null when any of them is missing.
        /// </summary>
        internal static HidLightingSession Begin(IHidReportChannel io, string product)
        {
            var version = Ask(io, CmdVersion);
            // A missing reply gives revision 0, which is rejected.
            byte revision = version?[1] ?? 0;
            if (revision is not (Rev9 or RevB or RevC or RevD or RevE))
                return null;

            var device = Ask(io, CmdDeviceInfo);
            var modeInfo = Ask(io, CmdModeInfo);
            if (device is null || modeInfo is null) return null;

            byte direct = DirectMode(io, revision);
            if (direct == 0) return null;

            var lights = new List<LightInfo>();
            // The LED count is the larger of the two device-info counts.
            int count = System.Math.Max(device[1], device[2]);
            int per = revision == Rev9 ? 1 : LedInfoPerFrame;
            // Revision 9 asks one LED per request, the others eight. For example, 20 LEDs are
            // asked as 8, 8 and 4.
            for (int first = 0; first < count; first += per)
            {
                int nCount = System.Math.Min(per, count - first);
                byte[] reply = revision == Rev9
                    ? Ask(io, CmdLedInfo, (byte)first)
                    : Ask(io, CmdLedInfo, (byte)first, (byte)nCount);
                if (reply is null) return null;
                for (int i = 0; i < nCount; i++)
                {
                    // LED entry i occupies bytes 7i+1 to 7i+7: X, Y and flags first, and the key
                    // index last. Eight entries reach byte 56 of the 64.
                    int at = i * 7;
                    byte flags = reply[at + 3];
                    // Revision 9 reports failure at a fixed byte, other revisions in the flags. A
                    // skipped LED leaves no gap, because lights are numbered by lights.Count.
                    if ((revision == Rev9 ? reply[Rev9FailureAt] : flags) is Failure) continue;
                    byte index = reply[at + 7];
                    // Key index 0 is passed on as no key.
                    lights.Add(QmkLighting.Light(lights.Count, index is not 0, index, flags) with
                    {
                        X = reply[at + 1], Y = reply[at + 2], HasPosition = true,
                    });
                }
            }
            if (lights.Count == 0) return null;

            return new OpenRgbProtocolSession(
                revision, new LightMap(lights, "QMK OpenRGB, from the keyboard") { Product = product }, direct, modeInfo);
        }

        /// <summary>
        /// The SET_LEDS frames carrying one colour per light.
        /// </summary>
        /// <remarks>
        /// Revisions D and E carry each light's address beside its colour; the older ones are
        /// written in address order from a start index, and a colour whose address lies outside
        /// the lights is dropped.
        /// </remarks>
        internal static List<byte[]> Frames(byte revision, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // A null or shorter list caps the count, and 0 lights give no frames.
            int n = System.Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
            bool sixteenPer = revision is RevD or RevE;
            // Revisions D and E take 15 entries of address+RGB from offset 3, ending at byte 62.
            // The older ones take 20 RGB entries from offset 4, ending at byte 63. Both fit the
            // 65-byte packet.
            int per = sixteenPer ? LedsPerFrameD : LedsPerFrameOlder;
            // For older revisions the colours are reordered so that slot k holds the light with
            // address k. An address of n or more is dropped, a slot no light fills stays 0, and
            // the later of two lights with the same address wins.
            if (!sixteenPer)
            {
                var indexed = new int[n];
                for (int i = 0; i < n; i++)
                    if ((uint)lights[i].Address < (uint)n) indexed[lights[i].Address] = colors[i];
                colors = indexed;
            }
            var frames = new List<byte[]>();
            // For example, 50 lights on an older revision give frames starting at 0, 20 and 40,
            // with counts 20, 20 and 10.
            for (int first = 0; first < n; first += per)
            {
                int count = System.Math.Min(per, n - first);
                var frame = sixteenPer
                    ? Packet([CmdSetLeds, (byte)count])
                    : Packet([CmdSetLeds, (byte)first, (byte)count]);
                for (int i = 0; i < count; i++)
                {
                    int colour = colors[first + i];
                    int offset = sixteenPer ? 3 + i * 4 : 4 + i * 3;
                    if (sixteenPer) frame[offset++] = (byte)lights[first + i].Address;
                    // A colour is 0xRRGGBB, so 0x112233 is sent as 0x11, 0x22, 0x33.
                    frame[offset++] = (byte)(colour >> 16);
                    frame[offset++] = (byte)(colour >> 8);
                    frame[offset] = (byte)colour;
                }
                frames.Add(frame);
            }
            return frames;
        }

        /// <remarks>
        /// Direct mode is switched on once before the first frame, its answer drained within a
        /// short bounded read.
        /// </remarks>
        public override HidLightingPaint Paint(
            IHidReportChannel io, System.Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            if (!_started)
            {
                if (!io.WriteOutput(_direct, 1000)) return HidLightingPaint.Failed;
                // The answer to the direct-mode frame is drained for up to 50 ms, and its content
                // is ignored.
                io.ReadInput(new byte[System.Math.Max(QmkRawHidLighting.OpenRgbPacket + 1, io.InputReportLength)], 50);
                _started = true;
            }

            // A frame that fails leaves earlier frames shown and _started set, so the saved mode
            // is still restored.
            foreach (var frame in Frames(_revision, lights, colors))
                if (!io.WriteOutput(frame, 1000)) return HidLightingPaint.Failed;
            return HidLightingPaint.Sent;
        }

        /// <summary>
        /// Puts back the mode the keyboard was standing in, with the brightness and speed it had.
        /// </summary>
        public override bool HandBack(IHidReportChannel io, System.Action<int> wait)
        {
            if (!_started) return true;
            if (!io.WriteOutput(_restore[0], 1000)) return false;
            _started = false;
            return true;
        }
    }
}
