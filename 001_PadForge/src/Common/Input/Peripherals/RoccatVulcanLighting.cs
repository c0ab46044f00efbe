/*
 * Drives Roccat Vulcan keyboards and their Turtle Beach rebrands as one HID lighting family. Match
 * picks an OpenRGB registration and caches a model per device, and the model's BeginWith reads the
 * info report to build a Session. The Session enters direct mode on its first Paint and then
 * streams colour packets. Static helpers build the mode, switch and colour reports by product ID.
 * A default-mode profile is stored through KeyboardProfileBackups before direct mode is entered.
 * Hand-back, the crash frames and Repair all send the default mode and then the direct-off switch.
 */
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

// Roccat Vulcan keyboard lighting, the RoccatController family OpenRGB drives. Turtle
// Beach rebrands share the protocol under their own USB ID. Direct mode is entered with
// a mode report and then the direct switch, each waited out on the ready report; the
// colours go out as output reports on a second interface.
internal sealed class RoccatVulcanLighting : IHidLightingFamily
{
    /// <summary>
    /// FamilyName and Detector together decide which OpenRGB registrations Match accepts.
    /// </summary>
    internal const string FamilyName = "RoccatController";
    internal const string Detector = "DetectRoccatVulcanKeyboardControllers";
    internal const ushort RoccatVendorId = 0x1E7D;
    internal const ushort TurtleBeachVendorId = 0x10F5;

    internal const ushort Vulcan100Aimo = 0x307A;
    internal const ushort Vulcan120Aimo = 0x3098;
    internal const ushort VulcanTkl = 0x2FEE;
    internal const ushort VulcanPro = 0x30F7;
    internal const ushort VulcanTklPro = 0x311A;
    internal const ushort VulcanII = 0x2F4E;
    internal const ushort VulcanIIMini = 0x2F09;
    internal const ushort VulcanIIMax = 0x2EE2;

    internal const ushort Pyro = 0x314C;
    internal const ushort Magma = 0x3124;
    internal const ushort MagmaMini = 0x69A0;

    internal const ushort TurtleBeachVulcanII = 0x501B;
    internal const ushort TurtleBeachVulcanIITkl = 0x5023;
    internal const ushort TurtleBeachVulcanIITklPro = 0x5001;
    internal const ushort TurtleBeachVulcanIIMax = 0x501C;

    /// <summary>
    /// Second-generation boards take the nine-byte 0x09 info report and the five-byte direct
    /// switch, while the rest take the 0x0F report and the three-byte switch; the Turtle Beach
    /// Vulcan II TKL is not in this set.
    /// </summary>
    internal static bool SecondGeneration(ushort pid) => pid == VulcanII
        || pid == VulcanIIMax || pid == VulcanIIMini || pid == VulcanPro || pid == VulcanTklPro
        || pid == Magma || pid == Pyro || pid == MagmaMini
        || pid == TurtleBeachVulcanII || pid == TurtleBeachVulcanIITklPro;

    //Reports
    internal const byte ModeDirect = 0x0B;
    /// <summary>
    /// The mode sent on hand-back, plus the speed and brightness ModeReport writes when none are
    /// given.
    /// </summary>
    internal const byte ModeDefault = 0x02;
    internal const byte SpeedDefault = 0x06;
    internal const byte BrightnessDefault = 0x45;

    /// <summary>
    /// Feature report that WaitUntilReady polls up to 100 times, 25 ms apart, so one step waits at
    /// most about 2.5 s.
    /// </summary>
    internal const byte ReadyReport = 0x04;
    internal const int ReadyTries = 100;
    internal const int ReadyWaitMs = 25;
    /// <summary>
    /// AwaitMs is the final input wait after a paint. DrainLimit caps the drained reads and also
    /// sets the 64 data bytes per colour packet and the Magma zone count.
    /// </summary>
    internal const int AwaitMs = 20, DrainLimit = 64;
    internal const int RepaintMs = 50;

    /// <summary>
    /// Models keyed by registration name, the IDs after the Turtle Beach remap, and the Turtle
    /// Beach flag; every access goes through lock(_models).
    /// </summary>
    private readonly Dictionary<(string Name, ushort Vid, ushort Pid, bool Turtle), HidLightingModel> _models = new();

    /// <summary>
    /// Vulcan II Mini only: ColorPackets looks each light address up here to get its position in
    /// the colour stream, and addresses past the end are not painted.
    /// </summary>
    internal static readonly byte[] MiniSlots =
    [
         0,  1,  2,  3,  4,  5,  6,  7,  8,  9, 10, 11, 12, 13, 14, 15, 16, 18, 19,
        20, 21, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39,
        40, 42, 43, 45, 46, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 58, 59, 60, 61,
        62, 64, 65, 66, 68, 70, 71, 72, 73, 74, 75, 76
    ];

    public string Name => "Roccat Vulcan";

    /// <summary>
    /// Returns the cached model for a collection, or null when it has no path, no registration
    /// under FamilyName, or a first registration whose detector differs.
    /// </summary>
    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        if (collection?.Path == null) return null;

        // The Turtle Beach Vulcan II Max is matched as the Roccat Vulcan II Max.
        bool turtle = collection.VendorId == TurtleBeachVendorId;
        if (turtle && collection.ProductId == TurtleBeachVulcanIIMax)
            collection = collection with { VendorId = RoccatVendorId, ProductId = VulcanIIMax };

        HidFamilies.OpenRgbRegistration? registration = null;
        foreach (HidFamilies.OpenRgbRegistration match in HidFamilies.OpenRgbRegistrations.Match(
                     FamilyName, collection, -1))
        {
            registration = match;
            break;
        }

        // Only the first registration found is considered, so a collection whose first match has
        // another detector is rejected.
        if (registration is null || registration.Detector != Detector) return null;
        (string Name, ushort Vid, ushort Pid, bool Turtle) key = (registration.Name, collection.VendorId, collection.ProductId, turtle);
        lock (_models)
        {
            // turtle stays true after the remap, so the Turtle Beach Max gets its own model with
            // Turtle Beach programs but the Vulcan II Max report formats.
            if (!_models.TryGetValue(key, out HidLightingModel? model))
                _models[key] = model = Model(registration.Name, collection.VendorId, collection.ProductId,
                    turtle ? VendorPrograms.TurtleBeach : VendorPrograms.Roccat);

            return model;
        }
    }

    // Endpoint, usage page and usages of the interface the colours go out on.
    internal static (int Endpoint, int ControlPage, int ControlUsage, int Usage) Interfaces(ushort pid) =>
        pid switch
        {
            VulcanIIMax or VulcanIIMini or VulcanII or VulcanPro or VulcanTklPro
                or Magma or Pyro or MagmaMini or TurtleBeachVulcanII
                => (3, 0xFF00, 1, 0xFF01),
            TurtleBeachVulcanIITklPro => (4, 0xFF00, 1, 1),
            _ => (3, 1, 1, ModeDirect),
        };

    /// <summary>
    /// The map uses the product's layout table with reported layout 0 until a session reads the
    /// real one. One sibling interface is requested at the endpoint and usage page from Interfaces,
    /// and BeginWith gives up unless exactly one sibling was opened.
    /// </summary>
    internal HidLightingModel Model(string name, ushort vendorId, ushort productId,
        IReadOnlyList<VendorProgram>? programs = null)
    {
        string product = Product(vendorId, productId);
        string table = HidFamilies.RoccatVulcanLayouts.TableOf(vendorId, productId);
        (int endpoint, int controlPage, _, _) = Interfaces(productId);
        return new HidLightingModel
        {
            Family = this,
            Name = name,
            Map = MapOf(table, 0, product),
            Programs = programs ?? VendorPrograms.Roccat,
            RepaintMs = RepaintMs,
            Siblings = [new(endpoint, (ushort)controlPage)],
            BeginWith = (control, siblings, wait) =>
                siblings is null || siblings.Count != 1 ? null
                    : Begin(control, siblings[0], wait, productId, table, product),
            // Owed while a saved profile still waits to be handed back, for up to three
            // failed tries.
            Owed = path => KeyboardProfileBackups.Get(KeyboardProfileBackups.DeviceKey(product, path)) != null
                           && KeyboardProfileBackups.Failures(KeyboardProfileBackups.DeviceKey(product, path)) < 3,
            Repair = (control, wait) => Repair(control, wait, productId, KeyboardProfileBackups.DeviceKey(product, control?.Path)),
        };
    }

    /// <summary>
    /// Example: vendor 0x1E7D and product 0x307A give roccat:1E7D:307A; this string also keys the
    /// profile backups.
    /// </summary>
    internal static string Product(ushort vendorId, ushort productId) =>
        $"roccat:{vendorId:X4}:{productId:X4}";

    /// <summary>
    /// reported is the layout byte from the info report; Model passes 0 before any session exists.
    /// </summary>
    internal static LightMap MapOf(string table, int reported, string product)
    {
        HidFamilies.RoccatVulcanLayout layout = HidFamilies.RoccatVulcanLayouts.Find(table, reported);
        return new(HidFamilies.RoccatVulcanLayouts.Lights(layout), "OpenRGB " + layout.Source)
            { Product = product };
    }

    // The info report: byte two holds the firmware version, byte six the reported layout.
    internal static (byte Report, int Length) InfoReport(ushort pid) => SecondGeneration(pid)
        ? ((byte)0x09, 9)
        : ((byte)0x0F, 8);

    // Length of the ready report, which is read until its second byte is one.
    internal static int ReadyLength(ushort pid) => pid switch
    {
        MagmaMini or Magma or Pyro or VulcanTklPro or VulcanPro => 4,
        _ => 3,
    };

    /// <summary>
    /// on selects entering (1) or leaving (0) direct mode.
    /// </summary>
    internal static byte[] DirectSwitch(ushort pid, bool on) => SecondGeneration(pid)
        ? [0x0E, 0x05, (byte)(on ? 1 : 0), 0x00, 0x00]
        : [0x15, 0x00, (byte)(on ? 1 : 0)];

    /// <summary>
    /// Length and byte layout depend on the product. Default product: length 0x01BB (443) exceeds
    /// 0xFF, so bytes 1 and 2 hold 0xBB and 0x01, the fields start at 3 and byte 0 is 0x0D. Magma:
    /// length 26 fits in byte 1, the fields start at 2 and byte 0 is 0x11.
    /// </summary>
    internal static byte[] ModeReport(ushort pid, byte mode,
        byte speed = SpeedDefault, byte brightness = BrightnessDefault)
    {
        int length;
        int hasBrightness;
        switch (pid)
        {
            case Pyro: (length, hasBrightness) = (0x016D, 2); break;
            case Magma or MagmaMini: (length, hasBrightness) = (0x001A, 2); break;
            case VulcanPro or VulcanTklPro: (length, hasBrightness) = (0x0173, 2); break;
            case VulcanII or TurtleBeachVulcanII: (length, hasBrightness) = (0x0179, 2); break;
            case VulcanIIMax: (length, hasBrightness) = (0x021E, 2); break;
            case VulcanIIMini: (length, hasBrightness) = (0x014C, 2); break;
            case TurtleBeachVulcanIITklPro: (length, hasBrightness) = (0x011C, 2); break;
            default: (length, hasBrightness) = (0x01BB, 1); break;
        }

        byte[] report = new byte[length];
        int p = length > 0xFF ? 2 : 1;
        report[0] = (byte)(hasBrightness == 1 ? 0x0D : 0x11);
        if (p == 1) report[1] = (byte)length;
        else { report[1] = (byte)(length % 256); report[2] = (byte)(length / 256); }

        int q = p + 1;
        report[q] = 0x00;
        report[q + 1] = mode;
        report[q + 2] = speed;
        // With hasBrightness 1 the brightness sits one byte later than with 2.
        if (hasBrightness == 1)
        {
            report[q + 3] = 0x00;
            report[q + 4] = brightness;
            report[q + 5] = 0x00;
        }
        else
        {
            report[q + 3] = brightness;
            report[q + 4] = 0x00;
            report[q + 5] = 0x00;
        }

        // These fixed bytes overwrite the generic fields, so they must be written before the
        // checksum is taken.
        if (pid == VulcanIIMini) { report[q] = 0x02; report[q + 4] = 0xFB; }
        if (pid == TurtleBeachVulcanIITklPro) { report[q] = 0x03; report[q + 4] = 0x0B; report[q + 5] = 0x01; }

        // Little-endian sum of every byte but the last two.
        ushort sum = 0;
        // sum is a ushort, so it wraps modulo 65536; its low byte is written first, then its high
        // byte.
        for (int i = 0; i < length - 2; i++) sum += report[i];
        report[length - 2] = (byte)(sum & 0xFF);
        report[length - 1] = (byte)(sum >> 8);
        return report;
    }

    // Splits the colours into 65-byte output packets. Each row holds the red, green and
    // blue of its keys in turn; every packet starts with its header, and the first one
    // also carries the data length.
    internal static byte[][] ColorPackets(ushort pid, bool bigEndian,
        IReadOnlyList<(int Address, int Bgr)> colors)
    {
        // zoneCount is the data length written into the first packet, and casesPerRow is the
        // number of keys per row. casesMode 1 (default products only) runs one stream across the
        // packets; casesMode 2 gives every packet its own header.
        int zoneCount, casesPerRow, casesMode;
        switch (pid)
        {
            case Pyro:
                (zoneCount, casesPerRow, casesMode) = (378, 1, 2); break;
            case Magma or MagmaMini:
                (zoneCount, casesPerRow, casesMode) = (DrainLimit, 5, 2); break;
            case VulcanPro or VulcanTklPro:
                (zoneCount, casesPerRow, casesMode) = (384, 12, 2); break;
            case VulcanII or TurtleBeachVulcanII:
                (zoneCount, casesPerRow, casesMode) = (396, 1, 2); break;
            case VulcanIIMax:
                (zoneCount, casesPerRow, casesMode) = (567, 1, 2); break;

            case VulcanIIMini:
                (zoneCount, casesPerRow, casesMode) = (345, 1, 2); break;
            case TurtleBeachVulcanIITklPro:
                (zoneCount, casesPerRow, casesMode) = (320, 1, 2); break;
            default:
                (zoneCount, casesPerRow, casesMode) = (436, 12, 1); break;
        }

        // Example: the default count 436 needs ceil(436/64) = 7 packets, the Vulcan II Max's 567
        // needs 9, and Magma's 64 needs 1.
        int nrpackets = (int)Math.Ceiling(zoneCount / (double)DrainLimit);
        byte[][] bufs = new byte[nrpackets][];
        // Put drops any write that falls outside the packets instead of throwing.
        void Put(int packet, int at, byte value)
        {
            if (packet >= 0 && packet < nrpackets && at >= 0 && at < 65) bufs[packet][at] = value;
        }
        for (int i = 0; i < nrpackets; i++) bufs[i] = new byte[65];

        if (casesMode > 1)
            for (int j = 0; j < nrpackets; j++) { bufs[j][1] = 0xA1; bufs[j][2] = (byte)(j + 1); }
        else
        {
            bufs[0][1] = 0xA1;
            bufs[0][2] = 1;
        }

        // q is the last header byte: a count above 255 needs two length bytes, ordered by
        // bigEndian.
        int q = zoneCount > 0xFF ? 4 : 3;
        if (q == 3) bufs[0][3] = (byte)zoneCount;
        else if (bigEndian)
        {
            bufs[0][3] = (byte)((zoneCount >> 8) & 0xFF);
            bufs[0][4] = (byte)(zoneCount & 0xFF);
        }
        else
        {
            bufs[0][3] = (byte)(zoneCount & 0xFF);
            bufs[0][4] = (byte)((zoneCount >> 8) & 0xFF);
        }

        // p is the number of colour bytes each headered packet holds after bytes 1 to q; it is 60
        // when q is 4.
        int p = DrainLimit - q;
        int lastZones = 0;
        // The Turtle Beach TKL Pro takes all reds, then all greens, then all blues, and lastZones
        // (highest address plus one) is the gap between them. With lastZones 100, address 5 puts
        // red at packet 0 byte 10, green (105) at packet 1 byte 50 and blue (205) at packet 3 byte
        // 30.
        if (pid == TurtleBeachVulcanIITklPro)
            foreach ((int Address, int Bgr) in colors) if (Address > lastZones) lastZones = Address;
        lastZones++;
        foreach ((int i, int rgb) in colors)
        {
            // The colour is read with red in bits 16 to 23 and blue in the low byte.
            byte r = (byte)(rgb >> 16), g = (byte)(rgb >> 8), b = (byte)rgb;

            if (pid == TurtleBeachVulcanIITklPro)
            {
                if (i < lastZones) { int a = i, v = i + lastZones, c = i + 2 * lastZones; Put(a / p, a % p + q + 1, r); Put(v / p, v % p + q + 1, g); Put(c / p, c % p + q + 1, b); }
                continue;
            }

            int slot = i;
            if (pid == VulcanIIMini && slot < MiniSlots.Length) slot = MiniSlots[slot];
            else if (pid == VulcanIIMini) continue;

            // With casesPerRow 1 each key is its own row, so its three colour bytes are
            // consecutive. With 12, a row holds twelve reds, then twelve greens, then twelve
            // blues.
            int row = slot / casesPerRow, column = slot % casesPerRow;
            if (casesMode == 1)
            {
                // Example for the default product with q 4: slot 13 is row 1, column 1. Red lands
                // at stream 41 (packet 0 byte 42), green at 53 (byte 54) and blue at 65 (packet 1
                // byte 2).
                int at = row * 3 * casesPerRow + column + q;
                Put(at / DrainLimit, at % DrainLimit + 1, r);
                at += casesPerRow; Put(at / DrainLimit, at % DrainLimit + 1, g);
                at += casesPerRow; Put(at / DrainLimit, at % DrainLimit + 1, b);
            }
            else
            {
                // Example for the Vulcan Pro (q 4, p 60): slot 13 puts red at 37 (packet 0 byte
                // 42), green at 49 (byte 54) and blue at 61 (packet 1 byte 6).
                int at = row * 3 * casesPerRow + column;
                Put(at / p, at % p + q + 1, r);
                at += casesPerRow; Put(at / p, at % p + q + 1, g);
                at += casesPerRow; Put(at / p, at % p + q + 1, b);
            }
        }
        return bufs;
    }

    // Later firmware takes the data length high byte first; the Vulcan II Mini never does.
    internal static bool BigEndian(ushort pid, byte version) =>
        pid != VulcanIIMini && version / 100 >= 1 && version % 100 >= 16;

    /// <summary>
    /// Polls until byte 1 reads 1. The first read has no wait and each later read waits 25 ms. It
    /// returns false only when a read fails.
    /// </summary>
    internal static bool WaitUntilReady(IHidReportChannel control, Action<int> wait, ushort pid)
    {
        byte[] request = new byte[ReadyLength(pid)];
        request[0] = ReadyReport;
        for (int tries = 0; request[1] != 0x01 && tries < ReadyTries; tries++)
        {
            if (tries != 0) wait(ReadyWaitMs);
            if (!control.GetFeature(ReadyReport, request)) return false;
        }
        return true;
    }

    /// <summary>
    /// Reads the info report twice and keeps the second reading only if it succeeds; only the first
    /// read must succeed. Byte 2 gives the version, and byte 6 gives the layout except on Magma
    /// boards, which use 0.
    /// </summary>
    private static HidLightingSession? Begin(IHidReportChannel control, IHidReportChannel led,
        Action<int> wait, ushort pid, string table, string product)
    {
        if (control is null || led is null) return null;
        (byte version, int infoLength) = InfoReport(pid);
        byte[] info = new byte[infoLength];
        info[0] = version;
        if (!control.GetFeature(version, info)) return null;

        byte[] fresh = new byte[infoLength];
        fresh[0] = version;
        if (control.GetFeature(version, fresh)) Array.Copy(fresh, info, infoLength);

        return new Session(control, led, wait, pid, info[2],
            MapOf(table, pid is MagmaMini or Magma ? 0 : info[6], product),
            KeyboardProfileBackups.SessionKey(product, control.Path));
    }

    /// <summary>
    /// Each step runs only if the one before succeeded, and the keyboard must report ready after
    /// both the mode change and the switch.
    /// </summary>
    private static bool SendHandBack(IHidReportChannel control, Action<int> wait, ushort pid) =>
        control.SetFeature(ModeReport(pid, ModeDefault)) && WaitUntilReady(control, wait, pid)
            && control.SetFeature(DirectSwitch(pid, false)) && WaitUntilReady(control, wait, pid);

    /// <summary>
    /// Restores a backup left by an earlier run, and does nothing if there is none. Success drops
    /// the backup; failure counts a failure, and after three of them Owed stops reporting the
    /// device.
    /// </summary>
    private static bool Repair(IHidReportChannel control, Action<int> wait, ushort pid, string key)
    {
        if (KeyboardProfileBackups.Get(key) == null) return true;
        if (SendHandBack(control, wait, pid)) { KeyboardProfileBackups.Drop(key); return true; }
        KeyboardProfileBackups.NoteFailure(key);
        return false;
    }

    public static readonly RoccatVulcanLighting Instance = new();

    /// <summary>
    /// Owns one keyboard's control and LED channels. _direct records whether direct mode has been
    /// entered, and _crash holds the frames to send if the process ends without HandBack.
    /// </summary>
    internal sealed class Session : HidLightingSession
    {
        private readonly IHidReportChannel _control;
        private readonly IHidReportChannel _led;
        private readonly Action<int> _wait;
        private readonly ushort _pid;
        private bool _direct;
        private byte[][] _crash = [];
        private readonly LightMap _map;
        private readonly string _key;

        public Session(IHidReportChannel control, IHidReportChannel led, Action<int> wait,
            ushort pid, byte version, LightMap map, string? key = null)
        {
            // A profile left saved by an earlier run is handed back on a crash as well.
            _key = key;
            if (key != null && KeyboardProfileBackups.Get(key) != null)
                _crash = [ModeReport(pid, ModeDefault), DirectSwitch(pid, false)];

            (_control, _led, _wait, _pid, Version, _map)
                = (control, led, wait, pid, version, map);
        }

        public byte Version { get; }
        /// <summary>
        /// Fixed by the version read in Begin, so every paint in a session uses one byte order.
        /// </summary>
        public bool BigEndian => RoccatVulcanLighting.BigEndian(_pid, Version);
        public override LightMap Map => _map;
        public override bool Feature => true;
        public override byte[][] CrashFrames => _crash;

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int>? wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            wait ??= _wait;
            if (!_direct)
            {
                // Save the profile to hand back before leaving it, and paint only once
                // it is stored.
                if (_key != null && KeyboardProfileBackups.Get(_key) == null)
                    KeyboardProfileBackups.Take(_key, 0, ModeReport(_pid, ModeDefault));
                // Until the backup is persisted, no mode change is sent, and the caller is asked
                // to retry after LaterMs, which is set to ReadyTries (100).
                if (_key != null && !KeyboardProfileBackups.IsPersisted(_key))
                {
                    LaterMs = RoccatVulcanLighting.ReadyTries;
                    return HidLightingPaint.Later;
                }

                // Crash frames are armed before the mode change, so a crash during the switch
                // still triggers a hand-back.
                if (_crash.Length == 0)
                    _crash = [ModeReport(_pid, ModeDefault), DirectSwitch(_pid, false)];

                // On failure _direct stays false, and the whole sequence runs again on the next
                // paint.
                if (!_control.SetFeature(ModeReport(_pid, ModeDirect))
                    || !RoccatVulcanLighting.WaitUntilReady(_control, wait, _pid)
                    || !_control.SetFeature(DirectSwitch(_pid, true))
                    || !RoccatVulcanLighting.WaitUntilReady(_control, wait, _pid))
                    return HidLightingPaint.Failed;
                _direct = true;
            }

            // Pairs each light's address with its colour and stops at the shorter list.
            var writes = new List<(int, int)>(lights.Count);
            for (int i = 0; i < lights.Count && i < colors.Count; i++)
                writes.Add((lights[i].Address, colors[i]));

            // A failed write ends the paint with the rest of the packets unsent.
            foreach (byte[] packet in RoccatVulcanLighting.ColorPackets(_pid, BigEndian, writes))
                if (!_led.WriteOutput(packet, 1000)) return HidLightingPaint.Failed;

            // Drain pending input reports, then wait briefly for the next one.
            byte[] discard = new byte[65];
            // Reads with timeout 0 until a read returns nothing, at most 64 times.
            for (int i = 0; i < DrainLimit && _led.ReadInput(discard, 0) > 0; i++) { }
            _led.ReadInput(discard, AwaitMs);
            return HidLightingPaint.Sent;
        }

        /// <summary>
        /// Sends the hand-back only when direct mode was entered or crash frames are armed. On
        /// failure both stay set so a later call can retry; on success they are cleared and the
        /// backup is dropped.
        /// </summary>
        public override bool HandBack(IHidReportChannel io, Action<int>? wait)
        {
            // Leave direct mode and return the keyboard to its own lighting.
            if ((_direct || _crash.Length != 0)
                && !RoccatVulcanLighting.SendHandBack(_control, wait ?? _wait, _pid)) return false;
            _direct = false;
            _crash = [];
            KeyboardProfileBackups.Drop(_key);
            return true;
        }
    }
}
