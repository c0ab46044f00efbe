/*
 * Drives per-LED lighting on QMK keyboards over raw HID, for two firmware families. Match takes
 * the first registry entry for a collection that carries either detector and caches one model per
 * vendor, product, detector and plugin row. The model's Begin tries a flashed plugin path first,
 * then a Keychron or VialRGB session, then a plain raw-HID fallback. Each session's Begin reads
 * the LED layout and the current mode and sends no set command. Its first Paint switches the board
 * into a per-key or solid mode, and HandBack or the crash frames send the saved mode back. All
 * traffic goes through Packet and Exchange: one 33-byte write answered by one read.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

// QMK keyboards over raw HID, in two forms. Keychron's own commands ride bare at byte 0,
// and VialRGB sits behind VIA's get/set value commands. Every packet goes out at 32 bytes
// behind the output report identifier. Colours go to the board as hue, saturation and
// value, with hue 0-255 standing for 0-360 degrees.
internal sealed class QmkLighting : IHidLightingFamily
{
    /// <summary>
    /// Match compares each registration's Detector against the two detector names below; entries
    /// under this family with any other detector are passed over.
    /// </summary>
    internal const string FamilyName = "QMKController";
    internal const string KeychronDetector = "DetectQMKKeychronControllers";
    internal const string VialDetector = "DetectQMKVialRGBControllers";

    // 32 bytes, plus the output report identifier.
    internal const int PacketSize = 32;
    /// <summary>
    /// PacketSize plus one leading byte that Packet leaves at 0 as the report identifier.
    /// </summary>
    internal const int ReportSize = 33;
    /// <summary>
    /// Used as the timeout for both the write and the read in Exchange, so one unanswered exchange
    /// can hold a caller for about two seconds.
    /// </summary>
    internal const int ReadTimeoutMs = 1000;
    /// <summary>
    /// Integer division makes this 33 ms, about 30 repaints a second.
    /// </summary>
    internal const int RepaintMs = 1000 / 30;

    /// <summary>
    /// Built on first use by KeyName and then only read; it is published through Volatile so
    /// another thread never sees a half-filled dictionary.
    /// </summary>
    private static Dictionary<ushort, string> s_keyNames;
    /// <summary>
    /// Flags from a VialRGB LED-info reply. Light checks the underglow bit before the indicator
    /// bit, so an LED with both bits set counts as an edge.
    /// </summary>
    internal const byte FlagUnderglow = 0x02;
    internal const byte FlagIndicator = 0x08;

    // VIA's command set.
    internal const byte ViaGetKeycode = 0x04;
    /// <summary>
    /// Besides VIA values, these two bytes frame the VialRGB commands. The same second byte means a
    /// get or a set depending on which of the two comes first.
    /// </summary>
    internal const byte ViaSetValue = 0x07;
    internal const byte ViaGetValue = 0x08;

    // The whole-matrix RGB channel (`RGB_MATRIX_ENABLE`): brightness, effect, speed, colour.
    internal const byte RgbMatrixChannel = 0x03;
    /// <summary>
    /// Value identifiers on the matrix channel, sent after RgbMatrixChannel. ValueOf reads all four
    /// of them and KeychronState.Restore writes them back.
    /// </summary>
    internal const byte RgbBrightness = 0x01;
    internal const byte RgbEffect = 0x02;
    internal const byte RgbSpeed = 0x03;
    internal const byte RgbColor = 0x04;

    // Keychron's firmware extensions, over the same framing at byte 0.
    internal const byte KcSupportFeature = 0xA2;
    /// <summary>
    /// The Keychron RGB command; the sub-commands below follow it at byte 1 and are echoed there in
    /// the reply.
    /// </summary>
    internal const byte KcRgb = 0xA8;
    internal const byte KcWirelessDeviceInfo = 0xB2;
    /// <summary>
    /// Also compared with byte 1 of the wireless-info reply before the dongle and on-board product
    /// ids are read.
    /// </summary>
    internal const byte KcRgbProtocolVersion = 0x01;
    internal const byte KcRgbLedCount = 0x05;
    internal const byte KcRgbLedIndex = 0x06;
    internal const byte KcPerKeyGetType = 0x07;
    internal const byte KcPerKeySetType = 0x08;
    internal const byte KcPerKeySetColor = 0x0A;
    /// <summary>
    /// Bit 7 (0x80) of the feature word that KeychronSession.Begin reads from the support-feature
    /// reply.
    /// </summary>
    internal const ushort KcFeatureRgb = 1 << 7;

    // The effect and the per-key type a per-key colour needs.
    internal const byte KcPerKeyEffect = 23;
    /// <summary>
    /// Sent by KeychronDirect and compared with nothing; the type actually in force before painting
    /// is read back into KeychronState.PerKeyType.
    /// </summary>
    internal const byte KcPerKeySolid = 0x00;
    /// <summary>
    /// The number of LED-index requests Begin makes, one for each row number from 0 to 31.
    /// </summary>
    internal const int KcRows = 32;
    /// <summary>
    /// Nine LEDs at three bytes each is 27 bytes. Keychron frames use 4 header bytes (31 in all)
    /// and VialRGB frames use 5 (exactly 32).
    /// </summary>
    internal const int LedsPerReport = 9;

    // VIAL's framing and VialRGB's value identifiers.
    internal const byte VialCommand = 0xFE;
    internal const byte VialGetKeyboardId = 0x00;
    internal const byte GetProtocolVersion = 0x01;
    internal const byte VialRgbGetInfo = 0x40;
    internal const byte VialRgbGetMode = 0x41;
    internal const byte VialRgbGetSupported = 0x42;
    internal const byte VialRgbGetNumberLeds = 0x43;
    internal const byte VialRgbGetLedInfo = 0x44;

    // The set sides.
    internal const byte VialRgbSetMode = 0x41;
    /// <summary>
    /// Shares 0x42 with VialRgbGetSupported; the leading ViaSetValue or ViaGetValue byte tells them
    /// apart.
    /// </summary>
    internal const byte VialRgbDirectFastSet = 0x42;
    internal const ushort VialEffectDirect = 1;
    internal const ushort VialEffectSolid = 2;
    /// <summary>
    /// Ends the supported-effect list in VialSession.Begin.
    /// </summary>
    internal const ushort VialEffectSkip = 0xFFFF;
    private const byte LightingSet = 0x07;
    private const byte LightingGet = 0x08;

    public string Name => "QMK";

    /// <summary>
    /// One model per key, shared by every caller of Instance. Access goes through the lock in Match
    /// because lookups can come from several threads.
    /// </summary>
    private readonly Dictionary<(ushort Vendor, ushort Product, string Detector, PluginDevice Row), HidLightingModel> _models = [];

    /// <summary>
    /// The single instance whose model cache Match fills.
    /// </summary>
    public static readonly QmkLighting Instance = new();

    /// <summary>
    /// Returns null for a null collection and for a collection with no matching registration;
    /// otherwise it returns the cached or newly built model for the first matching registration.
    /// </summary>
    public HidLightingModel Match(HidCollectionInfo collection)
    {
        if (collection == null)
            return null;
        // The return inside the loop means only the first registration with a Keychron or VialRGB
        // detector is ever used.
        foreach (HidFamilies.OpenRgbRegistration found in HidFamilies.OpenRgbRegistrations.Match(FamilyName, collection))
            if (found.Detector is KeychronDetector or VialDetector)
            {
                // The row may be null; Model then sets no keep-alive and skips the flashed-plugin
                // path.
                PluginDevice row = PluginDeviceLighting.QmkRowOf(collection);
                (ushort, ushort, string, PluginDevice) key = (collection.VendorId, collection.ProductId, found.Detector, row);
                // Holding the lock across the lookup and the insertion keeps two threads from
                // building separate models for one key.
                lock (_models)
                {
                    if (_models.TryGetValue(key, out HidLightingModel cached))
                        return cached;
                    return _models[key] = Model(found, collection.VendorId, collection.ProductId, row);
                }
            }
        return null;
    }

    /// <summary>
    /// Four upper-case hex digits each: vendor 0x1 and product 0xAB give "qmk:0001:00AB".
    /// </summary>
    internal static string Product(ushort vendorId, ushort productId) => $"qmk:{vendorId:X4}:{productId:X4}";

    /// <summary>
    /// Builds a model whose map starts empty; a session's Begin supplies the real lights later.
    /// </summary>
    private HidLightingModel Model(HidFamilies.OpenRgbRegistration registration, ushort vendorId, ushort productId, PluginDevice row)
    {
        bool keychron = registration.Detector == KeychronDetector;
        string product = Product(vendorId, productId);
        // The row's repaint interval serves as both the keep-alive and the idle keep-alive period.
        int keepAlive = row is null ? 0 : PluginDeviceLighting.PictureAgainMsOf(row);
        // Begin is a fallback chain. A null from the flashed-plugin path, then a null from the
        // Keychron or VialRGB session, moves on to the next step, and QmkRawHidLighting.Begin gets
        // the last try.
        return new HidLightingModel
        {
            Family = this,
            Name = registration.Name,
            Map = new LightMap([], keychron ? "QMK Keychron, from the keyboard" : "QMK VialRGB, from the keyboard") { Product = product },
            RepaintMs = RepaintMs,
            KeepAliveMs = keepAlive,
            KeepAliveIdleMs = keepAlive,
            Begin = (io, wait) => (row is null ? null : PluginDeviceLighting.BeginIfFlashed(row, io, wait))
                ?? (keychron ? KeychronSession.Begin(io, vendorId, productId) : VialSession.Begin(io, product))
                     ?? QmkRawHidLighting.Begin(io, wait, product),
        };
    }

    // One 32-byte frame behind the output report identifier.
    internal static byte[] Packet(params byte[] bytes)
    {
        // Byte 0 stays 0 as the report identifier. Input longer than 32 bytes is cut, and shorter
        // input leaves the rest zero.
        byte[] report = new byte[ReportSize];
        Array.Copy(bytes, 0, report, 1, Math.Min(bytes.Length, PacketSize));
        return report;
    }

    // Sent whole, and answered: the 32 bytes that came back, and how many there were, or -1.
    internal static byte[] Exchange(IHidReportChannel io, byte[] packet, out int received)
    {
        // Stays -1 when the write fails, and null is returned.
        received = -1;
        if (!io.WriteOutput(packet, ReadTimeoutMs))
            return null;
        // At least 33 bytes, so the copy below never reads past the end even when the device
        // reports a shorter input length.
        byte[] input = new byte[Math.Max(ReportSize, io.InputReportLength)];
        int read = io.ReadInput(input, ReadTimeoutMs);
        byte[] response = new byte[PacketSize];
        // The report identifier at byte 0 is skipped. A read of 0 or 1 bytes leaves the response
        // all zero but still non-null.
        if (read > 1)
            Array.Copy(input, 1, response, 0, Math.Min(PacketSize, read - 1));
        // Counts payload bytes after the identifier: a 33-byte read gives 32, and a 0 or negative
        // read passes through unchanged.
        received = read > 0 ? read - 1 : read;
        return response;
    }

    /// <summary>
    /// Converts 0xRRGGBB to QMK's byte HSV. Red 0xFF0000 gives (0, 255, 255), green 0x00FF00 gives
    /// hue 120 and then 85, blue gives 240 and then 170, and any grey gives (0, 0, grey level).
    /// </summary>
    internal static (byte Hue, byte Saturation, byte Value) Hsv(int rgb)
    {
        int r = (rgb >> 16) & 0xFF, g = (rgb >> 8) & 0xFF, b = rgb & 0xFF;
        int mn = Math.Min(r, Math.Min(g, b)), mx = Math.Max(r, Math.Max(g, b)), delta = mx - mn;
        if (delta == 0)
            return (0, 0, (byte)mx);
        int hue;
        if (r == mx)
            hue = (g - b) * 60 / delta;
        else if (g == mx)
            hue = (b - r) * 60 / delta + 120;
        else
            hue = (r - g) * 60 / delta + 240;
        // Only the red-maximum branch can go negative. For magenta 0xFF00FF, hue is (0 - 255) * 60
        // / 255 = -60, which becomes 300.
        if (hue < 0)
            hue += 360;
        // Because delta never exceeds mx, this stays below 256. Full saturation comes out as
        // (65280 - 8) / 255 = 255.
        byte sat = (byte)((256 * delta - 8) / mx);
        // 0.7111111 is about 256/360, so hue 359 maps to 255 and every result fits a byte.
        return ((byte)(hue * 0.7111111f), sat, (byte)mx);
    }

    // A `KC_*` name, or empty.
    internal static string KeyName(ushort keycode)
    {
        // Two threads may each build the table on first use; both builds have the same content, so
        // whichever write lands last is harmless.
        Dictionary<ushort, string> names = Volatile.Read(ref s_keyNames);
        if (names is null)
        {
            names = new Dictionary<ushort, string>();
            foreach ((ushort Code, string Name) in QmkTables.KeyNames)
                names[Code] = Name;
            Volatile.Write(ref s_keyNames, names);
        }
        // Unknown keycodes give an empty string, which Light then passes to OpenRgbKeys.TryGet.
        return names.TryGetValue(keycode, out string name) ? name : "";
    }

    // The edges and the indicators by their flags, the keys among them by name.
    internal static LightInfo Light(int index, bool onKey, ushort keycode, byte flags)
    {
        // LEDs that are not on a key carry no key code; only their flags decide their kind.
        if (!onKey)
        {
            LightKind kind = (flags & FlagUnderglow) != 0 ? LightKind.Edge : (flags & FlagIndicator) != 0 ? LightKind.Status : LightKind.Other;
            return new LightInfo(index, kind, 0, LightKeySource.None);
        }
        // The return value is ignored; the out values alone decide between a device key code, a
        // keycap label, and a bare key with no code.
        OpenRgbKeys.TryGet(KeyName(keycode), out ushort code, out LightLabel keycap, out int number);
        if (code != 0)
            return new LightInfo(index, LightKind.Key, code, LightKeySource.Device);
        if (keycap != LightLabel.None)
            return new LightInfo(index, LightKind.Other, 0, LightKeySource.None) { Label = keycap, LabelNumber = number };
        return new LightInfo(index, LightKind.Key, 0, LightKeySource.None);
    }

    // -----------------------------------------------------------------------------------
    // Keychron's own commands, which ride at byte 0.

    internal static byte[] KeychronCommand(IHidReportChannel io, byte cmd, params byte[] data)
    {
        // The command goes at byte 0 of the payload, which is byte 1 of the report.
        byte[] buffer = new byte[1 + data.Length];
        buffer[0] = cmd;
        Array.Copy(data, 0, buffer, 1, data.Length);
        byte[] response = Exchange(io, Packet(buffer), out int received);
        // A reply counts only if it echoes the command and carries at least two payload bytes; a
        // failed write, a short read or a foreign reply all give null.
        return response is null || response[0] != cmd || received - 1 <= 0 ? null : response;
    }

    internal static byte[] KeychronSub(IHidReportChannel io, byte cmd, byte sub, params byte[] data)
    {
        byte[] buffer = new byte[2 + data.Length];
        buffer[0] = cmd;
        buffer[1] = sub;
        Array.Copy(data, 0, buffer, 2, data.Length);
        byte[] response = Exchange(io, Packet(buffer), out int received);
        // Same as KeychronCommand, but both the command and the sub-command must be echoed and at
        // least three payload bytes must come back.
        return response is null || response[0] != cmd || response[1] != sub || received - 2 <= 0 ? null : response;
    }

    // One packet of coloured LEDs, the three after the count being hue, saturation and value.
    internal static byte[] KeychronColors(byte start, byte count, IReadOnlyList<int> colors, int from)
    {
        // Layout is command, sub-command, first LED, count, then one hue-saturation-value triple
        // per LED from byte 4.
        byte[] buffer = new byte[PacketSize];
        buffer[0] = KcRgb;
        buffer[1] = KcPerKeySetColor;
        buffer[2] = start;
        buffer[3] = count;
        // The count byte is sent as given, but no more than nine triples are written, so a frame
        // never overruns the 32 bytes.
        int n = Math.Min((int)count, LedsPerReport);
        for (int i = 0; i < n; i++)
        {
            (byte h, byte s, byte v) = Hsv(colors[from + i]);
            buffer[4 + i * 3] = h;
            buffer[5 + i * 3] = s;
            buffer[6 + i * 3] = v;
        }
        return Packet(buffer);
    }

    // The frames from the first LED, nine a packet.
    internal static List<byte[]> KeychronFrames(int count, IReadOnlyList<int> colors)
    {
        // Twenty LEDs give three frames: start 0 with 9 LEDs, start 9 with 9, and start 18 with 2.
        List<byte[]> frames = [];
        for (int start = 0; start < count;)
        {
            int n = Math.Min(LedsPerReport, count - start);
            frames.Add(KeychronColors((byte)start, (byte)n, colors, start));
            start += n;
        }
        return frames;
    }

    // The per-key effect on the matrix, then the solid per-key type.
    internal static byte[][] KeychronDirect() => [Packet(ViaSetValue, RgbMatrixChannel, RgbEffect, KcPerKeyEffect),
                                                  Packet(KcRgb, KcPerKeySetType, KcPerKeySolid)];

    // The cells a product's LEDs move to, if it has any.
    internal static KeychronPatchCell[] PatchOf(ushort productId)
    {
        // Linear search over the patch table; null when the product has no entry.
        foreach ((ushort product, KeychronPatchCell[] cells) in QmkTables.KeychronPatches)
            if (product == productId)
                return cells;
        return null;
    }

    // -----------------------------------------------------------------------------------
    // VIA and VIAL.

    // A command and the 30 bytes of its answer after the echoed command.
    internal static byte[] VialCheck(IHidReportChannel io, byte cmd, byte sub, params byte[] data)
    {
        // Returns reply bytes 2 to 31, after the echoed command and sub-command. The result is
        // null only when the write fails; the echo and the read length are not checked, so a
        // silent device yields 30 zero bytes.
        byte[] buffer = new byte[2 + data.Length];
        buffer[0] = cmd;
        buffer[1] = sub;
        Array.Copy(data, 0, buffer, 2, data.Length);
        // The read length is discarded, so callers see zeros rather than null for an empty read.
        byte[] response = Exchange(io, Packet(buffer), out _);
        if (response is null)
            return null;
        byte[] body = new byte[PacketSize - 2];
        Array.Copy(response, 2, body, 0, body.Length);
        return body;
    }

    // A command and its whole answer, whatever it says.
    internal static byte[] VialSend(IHidReportChannel io, byte cmd, byte sub, params byte[] data)
    {
        // Unlike VialCheck, the whole 32-byte reply is returned, including the two echoed bytes.
        byte[] buffer = new byte[2 + data.Length];
        buffer[0] = cmd;
        buffer[1] = sub;
        Array.Copy(data, 0, buffer, 2, data.Length);
        return Exchange(io, Packet(buffer), out _);
    }

    // VIA's mode: the effect at `[2][3]`, then speed, hue, saturation and brightness.
    internal static byte[] VialMode(ushort mode, byte speed, byte hue, byte sat, byte val) =>
        Packet(ViaSetValue, VialRgbSetMode, (byte)mode, (byte)(mode >> 8), speed, hue, sat, val);

    // One packet of direct LEDs, up to nine after the start address and the count.
    internal static byte[] VialColors(ushort start, byte count, IReadOnlyList<int> colors, int from)
    {
        // Layout is set-value, direct fast set, start low byte, start high byte, count, then
        // triples from byte 5. Nine LEDs end exactly at byte 31.
        byte[] buffer = new byte[PacketSize];
        buffer[0] = ViaSetValue;
        buffer[1] = VialRgbDirectFastSet;
        buffer[2] = (byte)start;
        buffer[3] = (byte)(start >> 8);
        buffer[4] = count;
        int n = Math.Min((int)count, LedsPerReport);
        for (int i = 0; i < n; i++)
        {
            (byte h, byte s, byte v) = Hsv(colors[from + i]);
            buffer[5 + i * 3] = h;
            buffer[6 + i * 3] = s;
            buffer[7 + i * 3] = v;
        }
        return Packet(buffer);
    }

    internal static List<byte[]> VialFrames(int count, IReadOnlyList<int> colors)
    {
        // Same chunking as KeychronFrames, but the start goes out as a 16-bit little-endian
        // address.
        List<byte[]> frames = [];
        for (int start = 0; start < count;)
        {
            int n = Math.Min(LedsPerReport, count - start);
            frames.Add(VialColors((ushort)start, (byte)n, colors, start));
            start += n;
        }
        return frames;
    }

    // The mode as the keyboard holds it now: effect, speed, hue, saturation, value.
    private static byte[] VialState(IHidReportChannel io)
    {
        // Unlike VialCheck, an empty or failed read gives null here, so a session is never built
        // on an all-zero mode.
        byte[] response = Exchange(io, Packet(ViaGetValue, VialRgbGetMode), out int received);
        if (response is null || received <= 0)
            return null;
        // Body bytes 0-1 hold the effect in little-endian order, followed by speed, hue,
        // saturation and value in bytes 2 to 5.
        byte[] body = new byte[PacketSize - 2];
        Array.Copy(response, 2, body, 0, body.Length);
        return body;
    }

    // The board's lighting before per-key mode, and the packets that put it back.
    internal readonly record struct KeychronState(byte Effect, byte Hue, byte Saturation, byte Brightness, byte Speed, byte PerKeyType)
    {
        /// <summary>
        /// The per-key type goes back first, then the effect, colour, brightness and speed, which
        /// are the values Begin read through ValueOf.
        /// </summary>
        public byte[][] Restore() => [Packet(KcRgb, KcPerKeySetType, PerKeyType),
                                      Packet(ViaSetValue, RgbMatrixChannel, RgbEffect, Effect),
                                      Packet(ViaSetValue, RgbMatrixChannel, RgbColor, Hue, Saturation),
                                      Packet(ViaSetValue, RgbMatrixChannel, RgbBrightness, Brightness),
                                      Packet(ViaSetValue, RgbMatrixChannel, RgbSpeed, Speed)];
    }

    // Keychron's own commands, framed at byte 0.
    internal sealed class KeychronSession : HidLightingSession
    {
        /// <summary>
        /// The LED count from the board; Paint sends this many LEDs every frame.
        /// </summary>
        private readonly int _count;
        /// <summary>
        /// Built once from the saved state; reused by HandBack and by CrashFrames.
        /// </summary>
        private readonly byte[][] _restore;
        /// <summary>
        /// Set once both KeychronDirect packets have been sent, and cleared only after a full
        /// restore. CrashFrames and HandBack depend on it.
        /// </summary>
        private bool _direct;

        private KeychronSession(int count, LightMap map, KeychronState state)
        {
            _count = count;
            Map = map;
            State = state;
            _restore = state.Restore();
        }

        public KeychronState State { get; }

        public override LightMap Map { get; }

        public override bool Feature => false;

        // The restore frames, once the board has been put in per-key mode.
        public override byte[][] CrashFrames => !_direct ? Array.Empty<byte[]>() : _restore;

        /// <summary>
        /// Returns null when the board reports neither the RGB feature bit nor per-key support, or
        /// when any of the five saved values cannot be read. Otherwise the map and the saved state
        /// come only from get commands.
        /// </summary>
        public static HidLightingSession Begin(IHidReportChannel io, ushort vendorId, ushort productId)
        {
            // Starts as the connected product id; for a wireless link it is replaced by the
            // keyboard's own id, which drives the patch lookup and the map's product string.
            ushort keyboard = productId;
            byte[] wireless = KeychronCommand(io, KcWirelessDeviceInfo);
            if (wireless is not null && wireless[1] == KcRgbProtocolVersion)
            {
                // Bytes 2-3 and 4-5 are little-endian ids. Both must be nonzero before the
                // on-board id replaces the product id.
                ushort dongle = (ushort)(wireless[2] | (wireless[3] << 8));
                ushort onBoard = (ushort)(wireless[4] | (wireless[5] << 8));
                if (dongle != 0 && onBoard != 0)
                    keyboard = onBoard;
            }

            ushort features = 0;
            byte[] support = KeychronCommand(io, KcSupportFeature);
            // When byte 1 is zero, the feature word is read from bytes 2-3; otherwise from bytes
            // 1-2. In both cases the higher byte is the high half.
            if (support is not null)
                features = support[1] == 0 ? (ushort)((support[3] << 8) | support[2]) : (ushort)((support[2] << 8) | support[1]);
            ushort perKey = 0;
            byte[] rgbSupport = KeychronSub(io, KcRgb, KcRgbProtocolVersion);
            if (rgbSupport is not null)
                perKey = (ushort)((rgbSupport[2] << 8) | rgbSupport[3]);
            if ((features & KcFeatureRgb) == 0 && perKey == 0)
                return null;

            byte[] ledResponse = KeychronSub(io, KcRgb, KcRgbLedCount);
            // Big-endian from bytes 2-3; an unanswered request gives zero LEDs, and the session
            // then paints nothing.
            int count = ledResponse is null ? 0 : (ledResponse[2] << 8) | ledResponse[3];

            // The LED at each place of the matrix, one row a request. 0xFF is a place
            // without an LED.
            int[] row = new int[count], col = new int[count];
            // Marks LEDs whose matrix place has been found. The first place seen for an LED wins
            // and later ones are ignored.
            bool[] known = new bool[count];
            for (int column = 0; column < KcRows; column++)
            {
                // The loop variable is the row number sent in the request, and it is stored in
                // row[].
                byte[] response = Exchange(io, Packet(KcRgb, KcRgbLedIndex, (byte)column, 0xFF, 0xFF, 0xFF), out int received);
                if (response is null || response[0] != KcRgb || response[1] != KcRgbLedIndex)
                    continue;
                // LED ids are read from reply byte 3 onward. Reply byte 2 is skipped, and entry
                // counts columns from 0; a reply with 10 payload bytes yields columns 0 to 6.
                for (int index = 1; index < received - 2; index++)
                {
                    int led = response[2 + index];
                    int entry = index - 1;
                    // 0xFF, out-of-range ids and already placed LEDs are skipped.
                    if (led != 0xFF && led < count && !known[led])
                    {
                        known[led] = true;
                        row[led] = column;
                        col[led] = entry;
                    }
                }
            }

            // The key code of each placed LED, over VIA's get-keycode command.
            ushort[] keycode = new ushort[count];
            for (int led = 0; led < count; led++)
                if (known[led])
                {
                    // Sent as get-keycode, 0, row, column; only placed LEDs are asked.
                    byte[] response = KeychronCommand(io, ViaGetKeycode, 0, (byte)row[led], (byte)col[led]);
                    // Big-endian from reply bytes 4-5; a missing answer leaves keycode 0.
                    keycode[led] = response is null ? (ushort)0 : (ushort)((response[4] << 8) | response[5]);
                }

            // A product with a patch moves some of its LEDs to other cells.
            int[] cellRow = (int[])row.Clone(), cellCol = (int[])col.Clone();
            // Matching is against the original row and column, so a moved LED never matches a
            // second cell. Each cell moves at most the first LED found at its source.
            KeychronPatchCell[] patch = PatchOf(keyboard);
            if (patch is not null)
                foreach (KeychronPatchCell cell in patch)
                    for (int led = 0; led < count; led++)
                        if (known[led] && row[led] == cell.SourceRow && col[led] == cell.SourceCol)
                        {
                            cellRow[led] = cell.Row;
                            cellCol[led] = cell.Col;
                            break;
                        }

            List<LightInfo> lights = new(count);
            for (int led = 0; led < count; led++)
            {
                // Flags are 0 here, so an LED with no matrix place becomes LightKind.Other with no
                // position.
                LightInfo light = Light(led, known[led], keycode[led], 0);
                if (known[led])
                    // One cell a key wide.
                    light = light with { X = cellCol[led], Y = cellRow[led], Width = 1, Height = 1, HasPosition = true };
                lights.Add(light);
            }
            // Uses the on-board id when a dongle is in between, so the map's product can differ
            // from the model's product string.
            LightMap map = new(lights, "QMK Keychron, from the keyboard") { Product = QmkLighting.Product(vendorId, keyboard) };

            // Read the mode and the per-key type before changing anything, so they can be restored.
            if (!ValueOf(io, RgbEffect, out byte effect, out _) || !ValueOf(io, RgbColor, out byte hue, out byte saturation)
                || !ValueOf(io, RgbBrightness, out byte brightness, out _) || !ValueOf(io, RgbSpeed, out byte speed, out _))
                return null;
            // Byte 3 of the reply is saved as the per-key type that Restore writes back.
            byte[] perKeyType = KeychronSub(io, KcRgb, KcPerKeyGetType);
            if (perKeyType is null)
                return null;
            KeychronState original = new(effect, hue, saturation, brightness, speed, perKeyType[3]);
            return new KeychronSession(count, map, original);
        }

        /// <summary>
        /// Reads one matrix-channel value pair; false unless the reply echoes get-value, the
        /// channel and the id.
        /// </summary>
        private static bool ValueOf(IHidReportChannel io, byte id, out byte first, out byte second)
        {
            first = second = 0;
            byte[] response = KeychronCommand(io, ViaGetValue, RgbMatrixChannel, id);
            // KeychronCommand has already checked byte 0 and that enough payload bytes arrived.
            if (response is null || response[1] != RgbMatrixChannel || response[2] != id)
                return false;
            first = response[3];
            second = response[4];
            return true;
        }

        /// <summary>
        /// Nothing is resent between paints; the board keeps its per-key colours.
        /// </summary>
        public override bool KeepAlive(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors) => true;

        /// <summary>
        /// On the first paint the effect and per-key type are set, and _direct turns true only
        /// after both are sent, so a failure retries on the next paint.
        /// </summary>
        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            if (!_direct)
            {
                foreach (byte[] buffer in KeychronDirect())
                    if (!QmkRawHidLighting.ViaSession.Send(io, buffer))
                        return HidLightingPaint.Failed;
                _direct = true;
            }
            // LEDs that no light addresses stay 0 and are painted black. Every frame covers all
            // LEDs.
            byte leds = (byte)_count;
            int[] wanted = new int[leds];
            int n = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
            // Out-of-range addresses are dropped, and a later light with the same address
            // overwrites an earlier one.
            for (int i = 0; i < n; i++)
                if ((uint)lights[i].Address < leds)
                    wanted[lights[i].Address] = colors[i];
            // A failed frame stops the paint; frames already sent stay on the board.
            foreach (byte[] frame in KeychronFrames(leds, wanted))
                if (!QmkRawHidLighting.ViaSession.Send(io, frame))
                    return HidLightingPaint.Failed;
            return HidLightingPaint.Sent;
        }

        /// <summary>
        /// Returns true at once when per-key mode was never entered.
        /// </summary>
        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            if (!_direct)
                return true;
            foreach (byte[] buffer in _restore)
                if (!QmkRawHidLighting.ViaSession.Send(io, buffer))
                    return false;
            // Stays true if any restore packet fails, so CrashFrames still offers the restore and
            // a later HandBack tries again.
            _direct = false;
            return true;
        }
    }

    // A VialRGB firmware without direct mode: one colour over the solid effect.
    internal sealed class VialSolidSession : HidLightingSession
    {
        /// <summary>
        /// The board's speed when the session began; every solid-mode paint resends it unchanged.
        /// </summary>
        private readonly byte _speed;
        private readonly byte[][] _restore;
        private bool _started;

        /// <summary>
        /// mode is the VialState body: effect in bytes 0-1, then speed, hue, saturation and value.
        /// </summary>
        private VialSolidSession(LightMap map, byte[] mode)
        {
            Map = map;
            _speed = mode[2];
            _restore = [VialMode((ushort)(mode[0] | (mode[1] << 8)), mode[2], mode[3], mode[4], mode[5])];
        }

        public override LightMap Map { get; }

        public override bool Feature => false;

        /// <summary>
        /// Empty until a paint has gone through; after that, the saved mode.
        /// </summary>
        public override byte[][] CrashFrames => !_started ? Array.Empty<byte[]>() : _restore;

        /// <summary>
        /// Null when the current mode cannot be read. The map holds one light for the whole board.
        /// </summary>
        public static HidLightingSession Begin(IHidReportChannel io, string product)
        {
            byte[] mode = VialState(io);
            if (mode is null)
                return null;
            return new VialSolidSession(new LightMap([QmkRawHidLighting.WholeLight()], "QMK VialRGB, from the keyboard") { Product = product }, mode);
        }

        public override bool KeepAlive(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors) => true;

        /// <summary>
        /// Only the first colour is used; with no colours the board gets black, which Hsv turns
        /// into (0, 0, 0).
        /// </summary>
        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            (byte hue, byte sat, byte value) = Hsv(colors != null && colors.Count > 0 ? colors[0] : 0);
            // The whole mode packet goes out on every paint, so nothing is cached between frames.
            if (!QmkRawHidLighting.ViaSession.Send(io, VialMode(VialEffectSolid, _speed, hue, sat, value)))
                return HidLightingPaint.Failed;
            _started = true;
            return HidLightingPaint.Sent;
        }

        /// <summary>
        /// Sends the saved mode back; _started stays true on failure so the restore can be tried
        /// again.
        /// </summary>
        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            if (!_started)
                return true;
            if (!QmkRawHidLighting.ViaSession.Send(io, _restore[0]))
                return false;
            _started = false;
            return true;
        }
    }

    // VialRGB's direct mode, LED by LED.
    internal sealed class VialSession : HidLightingSession
    {
        /// <summary>
        /// LED count from the board; Paint always sends this many LEDs.
        /// </summary>
        private readonly int _count;
        private readonly byte[][] _restore;
        private bool _direct;

        /// <summary>
        /// The saved effect and parameters become the single restore packet.
        /// </summary>
        private VialSession(int count, LightMap map, (ushort Effect, byte Speed, byte Hue, byte Saturation, byte Value) original)
        {
            _count = count;
            Map = map;
            Original = original;
            _restore = [VialMode(original.Effect, original.Speed, original.Hue, original.Saturation, original.Value)];
        }

        public (ushort Effect, byte Speed, byte Hue, byte Saturation, byte Value) Original { get; }

        public override LightMap Map { get; }

        public override bool Feature => false;

        public override byte[][] CrashFrames => !_direct ? Array.Empty<byte[]>() : _restore;

        /// <summary>
        /// Returns null, or hands over to the solid session, at each check. Only VialRGB firmware
        /// that supports direct mode gets this per-LED session.
        /// </summary>
        public static HidLightingSession Begin(IHidReportChannel io, string product)
        {
            // VIA protocol 9 or later.
            byte[] version = VialCheck(io, GetProtocolVersion, 0);
            // Reply body bytes 0-1 are read little-endian; an empty read gives 0 and fails this
            // check.
            if (version is null || (version[0] | (version[1] << 8)) < 9)
                return null;

            // The keyboard id, which a VIAL firmware answers.
            byte[] definition = VialSend(io, VialCommand, VialGetKeyboardId);
            // Null only when the write fails.
            if (definition is null)
                return null;
            // The first four bytes of the whole reply, little-endian.
            uint definitionSize = (uint)definition[0] | ((uint)definition[1] << 8) | ((uint)definition[2] << 16) | ((uint)definition[3] << 24);
            // Needs a value of at least 4 and bit 0 of byte 12 set; otherwise the board is not
            // treated as VialRGB.
            if (definitionSize < 4 || (definition[12] & 1) == 0)
                return null;

            // VialRGB's info, only to prove the channel.
            if (VialCheck(io, ViaGetValue, VialRgbGetInfo) is null)
                return null;

            // The supported effects, fifteen a request after the last one seen, until the
            // list ends.
            List<ushort> supported = [0];
            // The last effect id seen, sent as the starting point of the next request.
            ushort growing = 0;
            bool effectDone = false;
            // At most 64 requests of 15 effects each, which is 960 ids, and it stops once growing
            // reaches 0xFFFF.
            for (int pass = 0; !effectDone && growing < 0xFFFF && pass < 64; pass++)
            {
                // Null only on a failed write. An all-zero reply adds effect 0 fifteen times and
                // asks again from 0, so the pass limit is what ends it.
                byte[] response = VialCheck(io, ViaGetValue, VialRgbGetSupported, (byte)growing, (byte)(growing >> 8));
                if (response is null)
                    return null;
                // The 30-byte body holds exactly fifteen little-endian ids.
                for (int i = 0; i < 15; i++)
                {
                    ushort effect = (ushort)(response[i * 2] | (response[i * 2 + 1] << 8));
                    // A reply of 1, 2, 0xFFFF leaves supported as {0, 1, 2} and ends the loop.
                    if (effect == VialEffectSkip)
                    {
                        effectDone = true;
                        break;
                    }
                    supported.Add(effect);
                    growing = effect;
                }
            }
            // Without direct mode, effect 2 is needed for the solid session, which reads the mode
            // again itself.
            if (!supported.Contains(VialEffectDirect))
            {
                // No direct mode: one colour over the solid effect, if there is one.
                return supported.Contains(VialEffectSolid) ? VialSolidSession.Begin(io, product) : null;
            }

            byte[] countResponse = VialCheck(io, ViaGetValue, VialRgbGetNumberLeds);
            // Little-endian from body bytes 0-1; a failed write gives zero LEDs.
            int count = countResponse is null ? 0 : countResponse[0] | (countResponse[1] << 8);
            List<LightInfo> lights = new(count);
            for (int led = 0; led < count; led++)
            {
                // A failed write falls back to zeros: position (0, 0), no flags, matrix place (0,
                // 0).
                byte[] info = VialCheck(io, ViaGetValue, VialRgbGetLedInfo, (byte)led, (byte)(led >> 8)) ?? new byte[6];
                byte x = info[0], y = info[1], flags = info[2];
                // The keycode is asked even for LEDs off the matrix, using their 0xFF place bytes.
                byte[] response = VialCheck(io, ViaGetKeycode, 0, info[3], info[4]) ?? new byte[5];
                // Big-endian from body bytes 2-3, which are reply bytes 4-5, as on the Keychron
                // path.
                ushort keycode = (ushort)((response[2] << 8) | response[3]);
                // An LED is on a key only when neither matrix byte is 0xFF.
                bool onKey = info[3] != 0xFF && info[4] != 0xFF;
                // X and Y are the raw bytes from the board, with no width or height set.
                lights.Add(Light(led, onKey, keycode, flags) with { X = x, Y = y, HasPosition = true });
            }

            // Read last, after the layout, so the saved mode is the one in force just before the
            // session is returned.
            byte[] mode = VialState(io);
            if (mode is null)
                return null;
            (ushort effect, byte speed, byte hue, byte sat, byte val) original =
                ((ushort)(mode[0] | (mode[1] << 8)), mode[2], mode[3], mode[4], mode[5]);
            LightMap map = new(lights, "QMK VialRGB, from the keyboard") { Product = product };
            return new VialSession(count, map, original);
        }

        // First the direct mode, then nine LEDs a packet from 0.
        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // Direct mode is entered once. _direct is set only after that packet goes out, so a
            // failure retries on the next paint.
            if (!_direct)
            {
                if (!QmkRawHidLighting.ViaSession.Send(io, VialMode(VialEffectDirect, 0, 0, 0, 0)))
                    return HidLightingPaint.Failed;
                _direct = true;
            }
            // Unaddressed LEDs stay black, and out-of-range addresses are dropped.
            int[] wanted = new int[_count];
            int n = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
            for (int i = 0; i < n; i++)
                if ((uint)lights[i].Address < _count)
                    wanted[lights[i].Address] = colors[i];
            // All LEDs are sent every frame; a failed frame stops the paint partway.
            foreach (byte[] frame in VialFrames(_count, wanted))
                if (!QmkRawHidLighting.ViaSession.Send(io, frame))
                    return HidLightingPaint.Failed;
            return HidLightingPaint.Sent;
        }

        public override bool KeepAlive(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors) => true;

        /// <summary>
        /// Nothing to send when direct mode was never entered.
        /// </summary>
        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            if (!_direct)
                return true;
            if (!QmkRawHidLighting.ViaSession.Send(io, _restore[0]))
                return false;
            // Cleared only after the restore packet is sent, so a failed send leaves CrashFrames
            // holding the restore.
            _direct = false;
            return true;
        }
    }
}
