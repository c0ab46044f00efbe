/*
 * Matches HID collections with vendor id 0x2516 to per-board lighting models, builds each board's
 * light map, and opens sessions that paint colours in that board's own packet framing. Match looks
 * up the registration, sends its detector string through Model to a builder, and caches the result
 * per detector and product id. A model's Begin delegate reads the board's current state over the
 * report channel and returns a session, or null when a needed answer is missing. Most sessions
 * derive from Session: the frames recorded at start become owed once Owe runs before a write, and
 * HandBack resends them until one send succeeds. Packets built here are 65 bytes with byte 0 left
 * as a zero report id, and AsHidapi drops that zero from answers, so answer offsets start at the
 * first payload byte.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using System.Text;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

// Cooler Master lighting: every board OpenRGB's CoolerMasterController family
// registers, each in its own framing. Every session reads the board's own state
// first and hands it back on the way out.
internal sealed partial class CoolerMasterLighting : IHidLightingFamily
{
    public string Name => "Cooler Master";
    /// <summary>
    /// Cache keyed by detector and the collection's own product id, not the id used for the
    /// registration lookup, so Sk621 and Sk622B get separate models whose Product strings differ.
    /// </summary>
    readonly ConcurrentDictionary<(string Detector, int ProductId), HidLightingModel> _models = new();

    /// <summary>
    /// Shared instance that NewModel and the other builders store as each model's Family.
    /// </summary>
    public static readonly CoolerMasterLighting Instance = new();

    /// <summary>
    /// Returns the cached or newly built model for a collection, or null when the vendor differs,
    /// no registration matches, the detector is unknown or the board cannot be laid out.
    /// </summary>
    public HidLightingModel Match(HidCollectionInfo collection)
    {
        if (collection == null || collection.VendorId != VendorId) return null;
        // Two product ids are looked up under the id they share a registration with: Sk650Other as
        // Sk650 and Sk621 as Sk622B. Only the lookup copy is rewritten; the key and model below
        // still use collection.ProductId.
        var matches = OpenRgbRegistrations.Match(OpenRgbFamily,
            collection.ProductId == Sk650Other
                ? collection with { ProductId = Sk650 }
                : collection.ProductId == Sk621
                    ? collection with { ProductId = Sk622B }
                    : collection);
        if (matches.Count == 0) return null;
        // When several registrations match, the first one in the returned list decides the
        // detector.
        var registration = matches[0];
        // GPU boards are accepted only when the collection can take a full 65-byte output report,
        // because every GPU frame is sent at PacketLength.
        if (registration.Detector == "DetectCoolerMasterGPU"
            && collection.OutputReportLength < PacketLength) return null;
        var key = (registration.Detector, (int)collection.ProductId);
        // Fast path: a model already built for this detector and product id is returned as is.
        if (_models.TryGetValue(key, out var model)) return model;
        var built = Model(registration, collection.ProductId);
        // Two callers may both build; GetOrAdd keeps whichever model was stored first, so every
        // caller ends up with the same instance. A null build is not cached and is retried on the
        // next call.
        return built == null ? null : _models.GetOrAdd(key, built);
    }

    /// <summary>
    /// Dispatches on the registration's detector name. The V1 and V2 keyboard detectors share one
    /// builder, which decides the protocol from the product id lists; any other name yields null.
    /// </summary>
    internal static HidLightingModel Model(OpenRgbRegistration registration, ushort productId)
        => registration.Detector switch
        {
            "DetectCoolerMasterV1Keyboards" or "DetectCoolerMasterV2Keyboards"
                => KeyboardModel(registration.Name, productId),
            "DetectCoolerMasterMouse"
                => MouseModel(registration.Name, productId),
            "DetectCoolerMasterMouse711"
                => Mm711Model(registration.Name, productId),
            "DetectCoolerMasterMouse712"
                => Mm712Model(registration.Name, productId),
            "DetectCoolerMasterMousemats"
                => Mp750Model(registration.Name, productId),
            "DetectCoolerMasterMonitor"
                => MonitorModel(registration.Name, productId),
            "DetectCoolerMasterGD160"
                => Gd160Model(registration.Name, productId),
            "DetectCoolerMasterGPU"
                => GpuModel(registration.Name, productId),
            "DetectCoolerMasterRGB"
                => RgbControllerModel(registration.Name, productId),
            "DetectCoolerMasterARGB"
                => ArgbModel(registration.Name, productId),
            "DetectCoolerMasterSmallARGB"
                => SmallArgbModel(registration.Name, productId),
            "DetectCoolerMasterARGBGen2A1"
                => ArgbGen2A1Model(registration.Name, productId),
            _ => null
        };

    /// <summary>
    /// Product key for light maps, e.g. product id 0x0149 gives "coolermaster:2516:0149". A1Map
    /// appends a topology suffix to this.
    /// </summary>
    internal static string Product(ushort productId)
        => $"coolermaster:{VendorId:X4}:{productId:X4}";

    internal const string OpenRgbFamily = "CoolerMasterController";
    internal const string LayoutFamily = "CoolerMaster";
    internal const ushort VendorId = 0x2516;
    /// <summary>
    /// One report-id byte plus 64 payload bytes; Read also sizes its buffer to at least this.
    /// </summary>
    internal const int PacketLength = 65;
    /// <summary>
    /// Default wait for an answer when the answer is not required.
    /// </summary>
    internal const int ReadMs = 250;
    /// <summary>
    /// Used both as the write timeout and as the answer wait in the A1 and mouse exchanges.
    /// </summary>
    internal const int AnswerMs = 1000;
    internal const int RepaintMs = 50;
    /// <summary>
    /// Size of the keyboard address map; ByAddress drops any keyboard light whose address is 255 or
    /// higher.
    /// </summary>
    internal const int MaxLeds = 255;
    internal const byte V2LedCount = 193;

    // ARGB and small ARGB hubs.
    internal const string ArgbFirmware0023 = "A202011171238";
    /// <summary>
    /// Serial-number strings compared exactly by IsArgbFirmware and IsSmallArgbFirmware; they are
    /// only matched, never parsed.
    /// </summary>
    internal const string ArgbFirmware0028 = "A202105291658";
    internal const string SmallArgbFirmware0012 = "A202104052336";
    /// <summary>
    /// Index of the plain RGB channel within ArgbPorts; its status answer is one byte shorter and
    /// it uses RgbStatic instead of ArgbStatic.
    /// </summary>
    internal const int ArgbRgbPort = 4;
    internal const byte ArgbStatic = 0x0A;
    internal const byte RgbStatic = 0x05;
    internal const byte ArgbPassthrough = 0xFF;
    /// <summary>
    /// Mode value the ARGB session switches ports into for per-LED painting, and the value
    /// ArgbOwnState replaces when a board is found already in it.
    /// </summary>
    internal const byte ArgbDirect = 0xFE;
    internal const byte SmallDirect = 0xFE;
    internal const byte SmallPassthrough = 0xFF;
    internal const byte ArgbSpectrum = 0x01;
    internal const byte ArgbSpeedNormal = 0x02;
    internal const byte ArgbBrightness = 0xFF;
    /// <summary>
    /// Per-strip LED cap for both hub kinds; strip counts above it are cut to 48 and unsized strips
    /// are filled with 48 copies of the zone colour.
    /// </summary>
    internal const int SmallArgbLeds = 48;
    /// <summary>
    /// Minimum length of a full-size status answer: fields are read up to index 10.
    /// </summary>
    internal const int StatusLength = 11;

    /// <summary>
    /// BeginArgb reads one status per entry, so this array's length fixes the number of port
    /// states, hand-back ports and zone slots (five).
    /// </summary>
    internal static readonly byte[] ArgbPorts = [0x01, 0x02, 0x04, 0x08, 0xFE];

    // ARGB Gen2 A1.
    internal const ushort A1Mini = 0x1CB;
    /// <summary>
    /// First payload byte of every A1 command and the byte A1Exchange looks for at the start of an
    /// answer.
    /// </summary>
    internal const byte A1Page = 0x80;
    internal const byte A1Read = 1;
    internal const byte A1Write = 2;
    /// <summary>
    /// Operation byte an answer must carry at body[2] for A1Exchange to return it.
    /// </summary>
    internal const byte A1Response = 3;
    internal const byte A1Realtime = 1;
    internal const byte A1Gen1Geometry = 6;
    internal const byte A1Gen2Topology = 7;
    internal const byte A1RealtimeRgb = 9;
    internal const byte A1Generation = 11;
    internal const byte A1Gen2 = 0;
    internal const byte A1Gen1 = 1;
    /// <summary>
    /// Port count for the full-size A1 controller; A1Mini has one.
    /// </summary>
    internal const int A1Ports = 3;
    internal const int A1Subports = 5;
    /// <summary>
    /// Every realtime frame carries exactly this many LEDs; counts are clamped to it.
    /// </summary>
    internal const int A1MaxLeds = 60;
    internal const int A1Gen1MinLeds = 6;
    /// <summary>
    /// Total time A1Exchange spends reading for a matching answer after one write.
    /// </summary>
    internal const int A1ResponseMs = 150;
    internal const int A1PeriodMs = 40;
    internal const int A1PacketGapMs = 2;
    /// <summary>
    /// Enter sends this many blank frame triples after the first realtime-on command.
    /// </summary>
    internal const int A1PrerollFirst = 2;
    /// <summary>
    /// Enter sends this many blank frame triples after the second realtime-on command.
    /// </summary>
    internal const int A1PrerollSecond = 5;
    /// <summary>
    /// Enter returns no sooner than this many milliseconds after the second realtime-on command was
    /// sent.
    /// </summary>
    internal const int A1SecondOnToTargetMs = 104;
    internal const int A1ExitQuietMs = 10;
    internal const int A1ExitAttempts = 2;
    /// <summary>
    /// Used as both port and subport for the blank frames Enter sends.
    /// </summary>
    internal const byte A1All = 0xFF;
    /// <summary>
    /// Upper bound on stale reads A1Drain discards before a command.
    /// </summary>
    internal const int A1DrainLimit = 64;

    // Mouse mat, monitor, desk, GPU.
    internal const byte Mp750Static = 1;
    internal const byte Mp750Breathing = 3;
    internal const int MonitorLeds = 47;
    /// <summary>
    /// Colour bytes spread over seven frames: 58 in the first plus 6 × 63 in the rest gives 436.
    /// </summary>
    internal const int MonitorColorData = 436;
    internal const int Gd160Leds = 96;
    /// <summary>
    /// Per-side colour block for the desk: 96 LEDs use 288 of its 436 bytes, the rest stays zero.
    /// </summary>
    internal const int Gd160SideData = 436;
    /// <summary>
    /// Product id that sets the flag passed to GpuSession.
    /// </summary>
    internal const ushort Radeon6900 = 0x15B;

    // RGB controller.
    internal const byte RgbcBreathing = 1;
    internal const byte RgbcColorCycle = 2;
    internal const byte RgbcStar = 3;
    internal const byte RgbcMultiple = 4;
    internal const byte RgbcOff = 0xFE;
    /// <summary>
    /// Hold time given to the RGB controller and ARGB hub models.
    /// </summary>
    internal const int RgbcHoldMs = 150;
    internal const int RgbcRepaintMs = 500;

    // Keyboards.
    internal const ushort Ck530 = 0x9F;
    internal const ushort Ck530V2 = 0x147;
    internal const ushort Ck550V2 = 0x145;
    internal const ushort Ck552V2 = 0x7F;
    internal const ushort ProL = 0x3B;
    internal const ushort ProLWhite = 0x47;
    internal const ushort ProS = 0x3C;
    internal const ushort Mk730 = 0x8F;
    internal const ushort Mk750 = 0x67;
    internal const ushort Mk850 = 0x69;
    internal const ushort Sk620B = 0x157;
    internal const ushort Sk620W = 0x159;
    internal const ushort Sk622B = 0x149;
    internal const ushort Sk622W = 0x14B;
    internal const ushort Sk630 = 0x89;
    internal const ushort Sk650 = 0x8D;
    /// <summary>
    /// Alternate product id that shares Sk650's registration and layout.
    /// </summary>
    internal const ushort Sk650Other = 0x123;
    /// <summary>
    /// Alternate product id that shares Sk622B's registration and layout.
    /// </summary>
    internal const ushort Sk621 = 0x87;
    internal const ushort Sk652 = 0x15D;
    internal const ushort Sk653 = 0x1AB;
    /// <summary>
    /// Control mode that hands lighting back to the board; each keyboard session ends with it.
    /// </summary>
    internal const byte FirmwareControl = 0;
    internal const byte V1Manual = 2;
    internal const byte V2Manual = 5;
    internal const byte Mk850DirectEffect = 0xFF;
    internal const byte Mk850Profile = 5;
    internal const byte Mk850OwnEffect = 1;
    /// <summary>
    /// Slot that Mk850Lights moves the layout's placeholder light to.
    /// </summary>
    internal const int Mk850NumLockLed = 140;
    /// <summary>
    /// Layout address that marks the light Mk850Lights relocates to Mk850NumLockLed.
    /// </summary>
    const int Mk850NumLockPlaceholder = 254;
    internal const int Mk850Reports = 9;
    /// <summary>
    /// Slot map size for the MK850: 9 reports × 20 LEDs = 180.
    /// </summary>
    internal const int Mk850Slots = 180;
    /// <summary>
    /// Answer wait for the MK850 profile and apply commands, much shorter than ReadMs.
    /// </summary>
    internal const int Mk850CommitMs = 3;

    // Mice.
    internal const ushort Mm530 = 0x65;
    /// <summary>
    /// Command byte read for the MM530 during start and written into its custom parameters.
    /// </summary>
    internal const byte Mm5xxCommand = 0x2C;
    /// <summary>
    /// Command byte used for the other mice, including the MM711.
    /// </summary>
    internal const byte Mm7xxCommand = 0x2B;
    internal const byte MmCustom = 0xB0;
    internal const byte MmMultilayer = 0xE0;

    /// <summary>
    /// One row per mouse-mat mode, copied by Mp750Frame starting at byte 1; mode values above 5 use
    /// the last row.
    /// </summary>
    internal static readonly byte[][] Mp750ModeData =
    [
        new byte[6],
        [1, 4, 0xFF, 0, 0xFF, 0],
        [2, 4, 0xFF, 0, 0xFF, 0x80],
        [3, 4, 0xFF, 0, 0xFF, 0x80],
        [4, 4, 0x80, 0, 0, 0],
        [5, 4, 0x80, 0, 0, 0],
    ];
    /// <summary>
    /// Nine speed bytes from fast index 0 (0xFF) to index 8 (0x00); Mp750Frame writes by index and
    /// Mp750StateOf maps a read byte back to an index.
    /// </summary>
    internal static readonly byte[] Mp750Speeds = [0xFF, 0xE0, 0xC0, 0xA0, 0x80, 0x60, 0x40, 0x20, 0x00];
    /// <summary>
    /// Product ids spoken to with the V1 framing; KeyboardModel uses membership to choose V1.
    /// </summary>
    internal static readonly ushort[] V1Keyboards = [ProL, ProLWhite, ProS];
    /// <summary>
    /// Product ids accepted as V2; a keyboard in neither list gets no model, and the MK850 is
    /// handled before either list is checked.
    /// </summary>
    internal static readonly ushort[] V2Keyboards =
    [
        Sk620B, Sk620W, Sk621, Sk622B, Sk622W, Sk630, Sk650, Sk650Other, Sk652, Sk653,
        Ck530, Ck530V2, Ck550V2, Ck552V2, Mk730, Mk750,
    ];

    // hidapi frames: a leading zero report id is dropped.
    internal static byte[] AsHidapi(byte[] report, int count)
    {
        // Null input or a non-positive count gives an empty array; count is clamped to the buffer
        // length.
        if (report == null || count <= 0) return [];
        count = Math.Min(count, report.Length);
        // Example: a read of 65 bytes starting 0x00, 0x80 returns 64 bytes starting 0x80. A
        // non-zero first byte is kept, so offsets then shift by one.
        return report[0] != 0
            ? report.AsSpan(0, count).ToArray()
            : report.AsSpan(1, count - 1).ToArray();
    }

    internal static byte[] Read(IHidReportChannel io, int timeoutMs)
    {
        // The buffer never goes below 65 bytes even if the channel reports a smaller input length.
        var size = Math.Max(PacketLength, io.InputReportLength);
        var buffer = new byte[size];
        int read = io.ReadInput(buffer, timeoutMs);
        // A negative count becomes null, an error; zero bytes gives an empty array, which callers
        // treat as "no answer" rather than failure.
        return read < 0 ? null : AsHidapi(buffer, read);
    }

    /// <summary>
    /// Writes one frame and reads one answer without checking that the answer belongs to this
    /// frame. Returns null on write failure, read error, or, when required, an empty answer.
    /// </summary>
    internal static byte[] Exchange(IHidReportChannel io, byte[] frame, bool required,
        int timeoutMs = ReadMs)
    {
        if (io == null || !io.WriteOutput(frame, 1000)) return null;
        // A required answer waits a full second; otherwise the caller's timeout applies.
        var answer = Read(io, required ? 1000 : timeoutMs);
        // When not required, an empty answer still counts as success, so only a write failure or
        // read error stops the caller.
        return (answer == null || (required && answer.Length == 0)) ? null : answer;
    }

    /// <summary>
    /// Exchanges frames in order and stops at the first failure; frames already sent stay sent. An
    /// empty sequence returns true.
    /// </summary>
    internal static bool ExchangeAll(IHidReportChannel io, IEnumerable<byte[]> frames, bool required)
    {
        foreach (var frame in frames)
            if (Exchange(io, frame, required, ReadMs) == null) return false;
        return true;
    }

    /// <summary>
    /// Writes frames without reading answers, stopping at the first failed write; a null channel
    /// fails and an empty sequence succeeds.
    /// </summary>
    internal static bool WriteAll(IHidReportChannel io, IEnumerable<byte[]> frames)
    {
        if (io == null) return false;
        foreach (var frame in frames)
            if (!io.WriteOutput(frame, AnswerMs)) return false;
        return true;
    }

    // The mouse's hand-back: its saved custom colours, then the mode it was in.
    internal static byte[][] MmHandBack(byte[] custom, byte mode)
    {
        // Restoring the saved custom colours comes first so they are in place before the mode is
        // re-selected.
        var frames = new List<byte[]> { RestoreCustomColors(custom) };
        // Custom and multilayer modes are restored through MmUsingZones; any other mode through
        // MmInit.
        if (mode is CoolerMasterLighting.MmCustom or CoolerMasterLighting.MmMultilayer)
            frames.Add(MmUsingZones(mode));
        else
            frames.Add(MmInit());
        // The last frame applies the saved mode, so the hand-back is always three frames.
        frames.Add(MmApply(mode));
        return [.. frames];
    }

    public CoolerMasterLighting() { }

    // Shared frame and model helpers.

    static HidLightingModel NewModel(string name, ushort productId, IReadOnlyList<LightInfo> lights,
        string source, Func<IHidReportChannel, Action<int>, HidLightingSession> begin,
        int repaintMs = RepaintMs, int holdMs = 0) => new()
    {
        Family = Instance,
        Name = name,
        Map = new LightMap(lights, source) { Product = Product(productId) },
        Programs = [VendorPrograms.MasterPlus],
        RepaintMs = repaintMs,
        HoldMs = holdMs,
        Begin = begin,
    };

    /// <summary>
    /// Builds a 65-byte frame with byte 0 as a zero report id and the payload from byte 1. A
    /// non-zero fill pre-sets bytes 1 to 64 and the payload then overwrites the start; a payload
    /// over 64 bytes throws.
    /// </summary>
    internal static byte[] Packet(ReadOnlySpan<byte> payload, byte fill = 0)
    {
        var packet = new byte[PacketLength];
        if (fill != 0) packet.AsSpan(1).Fill(fill);
        payload.CopyTo(packet.AsSpan(1));
        return packet;
    }

    /// <summary>
    /// Colours are 0xRRGGBB ints; the byte casts drop higher bits, e.g. 0x12345678 gives R 0x34, G
    /// 0x56, B 0x78.
    /// </summary>
    internal static byte R(int color) => (byte)(color >> 16);
    internal static byte G(int color) => (byte)(color >> 8);
    internal static byte B(int color) => (byte)color;

    /// <summary>
    /// Writes R, G and B into three consecutive bytes starting at at.
    /// </summary>
    static void Put(byte[] frame, int at, int color)
    {
        frame[at] = R(color);
        frame[at + 1] = G(color);
        frame[at + 2] = B(color);
    }

    /// <summary>
    /// Turns paired light and colour lists into an array indexed by light address; unset slots stay
    /// 0 (black).
    /// </summary>
    internal static int[] ByAddress(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors, int size)
    {
        var map = new int[size];
        // Pairs are taken by index up to the shorter list, so extra lights or colours are ignored
        // and null lists give an all-black map.
        int count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
        for (int i = 0; i < count; i++)
        {
            int address = lights[i].Address;
            // The unsigned compare drops negative and too-large addresses in one test; a later
            // duplicate address overwrites an earlier one. Example: size 3, addresses [2, 0],
            // colours [0x11223344, 0xFF0000] gives [0xFF0000, 0, 0x223344].
            if ((uint)address < (uint)size) map[address] = colors[i] & 0xFFFFFF;
        }
        return map;
    }

    /// <summary>
    /// Zone light; callers here give zone numbers one above the address.
    /// </summary>
    internal static LightInfo ZoneLight(int address, int zone)
        => new(address, LightKind.Zone, 0, LightKeySource.None) { Zone = zone };

    internal static LightInfo LogoLight(int address)
        => new(address, LightKind.Logo, 0, LightKeySource.None);

    internal static LightInfo EdgeLight(int address)
        => new(address, LightKind.Edge, 0, LightKeySource.None);

    // ARGB hub.

    internal static bool IsArgbFirmware(IHidReportChannel io)
    {
        // A null channel gives a null serial, so both checks fail.
        var serial = io?.SerialNumber;
        return serial == ArgbFirmware0023 || serial == ArgbFirmware0028;
    }

    /// <summary>
    /// Exact serial compare; a null channel yields false.
    /// </summary>
    internal static bool IsSmallArgbFirmware(IHidReportChannel io)
        => io?.SerialNumber == SmallArgbFirmware0012;

    /// <summary>
    /// The initial map has no strip counts, so every strip is a single zone light. HoldMs and
    /// RepaintMs are the RGB controller's values, and the session reports null for both until a
    /// strip is sized.
    /// </summary>
    static HidLightingModel ArgbModel(string name, ushort productId) => new()
    {
        Family = Instance,
        Name = name,
        Map = ArgbMap(Product(productId), null),
        Programs = [VendorPrograms.MasterPlus],
        HoldMs = RgbcHoldMs,
        RepaintMs = RgbcRepaintMs,
        Identify = IsArgbFirmware,
        Begin = (io, wait) => BeginArgb(io, Product(productId)),
    };

    /// <summary>
    /// Strip number in the high byte, LED index in the low byte: strip 2, LED 5 gives 0x205 (517).
    /// StripColors and Paint recover the strip with Address &gt;&gt; 8.
    /// </summary>
    internal static int StripAddress(int strip, int led) => strip << 8 | led;

    /// <summary>
    /// Builds strips 1 to 4 plus the RGB port. A strip with count 0 becomes one zone light at
    /// address strip (0 to 3) with zone strip + 1; a sized strip gets one edge light per LED at
    /// StripAddress.
    /// </summary>
    internal static LightMap ArgbMap(string product, IReadOnlyList<int> counts)
    {
        var lights = new List<LightInfo>();
        var strips = new LightStrip[4];
        for (int strip = 0; strip < 4; strip++)
        {
            // Counts come from StripCounts.At with 1-based strip numbers and are capped at 48
            // LEDs.
            int count = Math.Min(StripCounts.At(counts, strip + 1), SmallArgbLeds);
            strips[strip] = new LightStrip(strip + 1, SmallArgbLeds, count);
            if (count == 0) lights.Add(ZoneLight(strip, strip + 1));
            for (int led = 0; led < count; led++)
                lights.Add(new LightInfo(StripAddress(strip + 1, led), LightKind.Edge, 0, LightKeySource.None) { Zone = strip + 1 });
        }
        // The RGB port is always one zone light at address 4, zone 5. Zone addresses 0 to 4 stay
        // below 256 and per-LED addresses start at 0x100, so ByAddress with size 5 picks only the
        // zone lights.
        lights.Add(ZoneLight(4, 5));
        return new LightMap(lights, "OpenRGB RGBController_CMARGBController.cpp") { Product = product, Strips = strips };
    }

    /// <summary>
    /// Collects colours for one 1-based strip in light-list order, so the list order decides LED
    /// order. Zone lights have a high byte of 0 and never match a strip from 1 to 4.
    /// </summary>
    internal static List<int> StripColors(int strip, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        var result = new List<int>();
        int count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
        for (int i = 0; i < count; i++)
            if (lights[i].Address >> 8 == strip) result.Add(colors[i] & 0xFFFFFF);
        return result;
    }

    /// <summary>
    /// Splits LED colours into 65-byte frames: byte 1 is a sequence number, the first frame carries
    /// 0x07, port and LED count at bytes 2 to 4 with data from byte 5, and later frames carry data
    /// from byte 2.
    /// </summary>
    internal static List<byte[]> ArgbDirectFrames(int port, IReadOnlyList<int> leds)
    {
        var data = new List<byte>(leds.Count * 3);
        foreach (int color in leds)
        {
            data.Add(R(color));
            data.Add(G(color));
            data.Add(B(color));
        }
        var frames = new List<byte[]>();
        var frame = new byte[PacketLength];
        frame[2] = 0x07;
        frame[3] = (byte)port;
        frame[4] = (byte)leds.Count;
        // Example: 48 LEDs give 144 data bytes: 60 in the first frame, 63 in the second and 21 in
        // the third, with sequence bytes 0x00, 0x01 and 0x82.
        int at = 5, next = 0;
        while (next < data.Count)
        {
            frame[1] = (byte)frames.Count;
            while (at < PacketLength && next < data.Count) frame[at++] = data[next++];
            // The high bit of the sequence byte marks the last frame. An empty LED list produces
            // no frames.
            if (next == data.Count) frame[1] += 0x80;
            frames.Add(frame);
            frame = new byte[PacketLength];
            at = 2;
        }
        return frames;
    }

    /// <summary>
    /// Parses one port's status answer. The RGB port's answer is one byte shorter, so every field
    /// is read one index lower and the minimum length drops from 11 to 10.
    /// </summary>
    internal static ArgbPortState? ArgbStatusOf(byte[] answer, int port)
    {
        int shift = port == ArgbRgbPort ? 1 : 0;
        if (answer == null || answer.Length < StatusLength - shift) return null;
        // Mode from byte 4, Random when byte 5 is zero, speed 6, brightness 7, colour 8 to 10
        // (each minus the shift).
        return new ArgbPortState(answer[4 - shift], answer[6 - shift], answer[7 - shift], answer[5 - shift] == 0,
            answer[8 - shift] << 16 | answer[9 - shift] << 8 | answer[10 - shift]);
    }

    /// <summary>
    /// Chooses what a port is handed back to: the read state, unless the port was already in direct
    /// mode, in which case strips get spectrum at normal speed and full brightness and the RGB port
    /// gets static with its read colour.
    /// </summary>
    internal static ArgbPortState ArgbOwnState(int port, ArgbPortState read)
    {
        if (read.Mode != ArgbDirect) return read;
        return port != ArgbRgbPort
            ? new ArgbPortState(ArgbSpectrum, ArgbSpeedNormal, ArgbBrightness, false, 0)
            : new ArgbPortState(RgbStatic, 0, ArgbBrightness, false, read.Color);
    }

    /// <summary>
    /// Static colour for one port at full brightness; the RGB port uses RgbStatic, strips
    /// ArgbStatic.
    /// </summary>
    internal static byte[][] ArgbColor(int port, int color)
        => ArgbSetPortMode(port, new ArgbPortState(port == ArgbRgbPort ? RgbStatic : ArgbStatic, 0, ArgbBrightness, false, color & 0xFFFFFF));

    /// <summary>
    /// Reads all five port states in ArgbPorts order before any write; the session's hand-back is
    /// built from them.
    /// </summary>
    static HidLightingSession BeginArgb(IHidReportChannel io, string product)
    {
        if (io == null) return null;
        var states = new ArgbPortState[ArgbPorts.Length];
        for (int port = 0; port < states.Length; port++)
        {
            // Any missing or short answer aborts the start and no session is made; an empty answer
            // fails here because it is shorter than StatusLength.
            if (ArgbStatusOf(Exchange(io, ArgbStatusQuery(port), false, ReadMs), port) is not { } state) return null;
            states[port] = state;
        }
        return new ArgbSession(states, product);
    }

    // Small ARGB hub.

    static HidLightingModel SmallArgbModel(string name, ushort productId) => new()
    {
        Family = Instance,
        Name = name,
        Map = SmallArgbMap(Product(productId), null),
        Programs = [VendorPrograms.MasterPlus],
        RepaintMs = A1PeriodMs,
        Identify = IsSmallArgbFirmware,
        Begin = (io, wait) => BeginSmallArgb(io, Product(productId)),
    };

    /// <summary>
    /// One strip numbered 1. Count 0 gives a single zone light at address 0; otherwise one edge
    /// light per LED at 0x100 + LED index.
    /// </summary>
    internal static LightMap SmallArgbMap(string product, IReadOnlyList<int> counts)
    {
        int count = Math.Min(StripCounts.At(counts, 1), SmallArgbLeds);
        var lights = new List<LightInfo>();
        if (count == 0) lights.Add(ZoneLight(0, 1));
        for (int led = 0; led < count; led++)
            lights.Add(new LightInfo(StripAddress(1, led), LightKind.Edge, 0, LightKeySource.None) { Zone = 1 });
        return new LightMap(lights, "OpenRGB RGBController_CMSmallARGBController.cpp")
        {
            Product = product,
            Strips = [new LightStrip(1, SmallArgbLeds, count)],
        };
    }

    /// <summary>
    /// Small hub field order differs from ArgbStatusOf: mode at 4, speed 5, Random when byte 6 is
    /// zero, brightness 7, colour 8 to 10.
    /// </summary>
    internal static ArgbPortState? SmallStatusOf(byte[] answer)
    {
        if (answer == null || answer.Length < StatusLength) return null;
        return new ArgbPortState(answer[4], answer[5], answer[7], answer[6] == 0,
            answer[8] << 16 | answer[9] << 8 | answer[10]);
    }

    /// <summary>
    /// Builds two frames: an opening frame, then a mode frame cloned from it so byte 1 (0x80) is
    /// shared.
    /// </summary>
    internal static byte[][] SmallSetMode(ArgbPortState state)
    {
        bool passthrough = state.Mode == SmallPassthrough;
        bool direct = state.Mode == SmallDirect;
        var open = new byte[PacketLength];
        open[1] = 0x80;
        // Bytes 2 and 3 depend on the target mode: direct gives 0x10, 1; passthrough gives 0x01,
        // 2; any other mode gives 0x01, 1.
        open[2] = (byte)(direct ? 0x10 : 0x01);
        open[3] = (byte)(direct ? 1 : passthrough ? 2 : 1);
        open[5] = (byte)(passthrough ? 0 : 2);
        var mode = (byte[])open.Clone();
        // Mode fields start at byte 5, one index above where SmallStatusOf reads them from an
        // answer, matching the report-id byte AsHidapi drops.
        mode[2] = 0x0B;
        mode[3] = 2;
        mode[4] = 1;
        mode[5] = state.Mode;
        mode[6] = state.Speed;
        // Inverse of the Random flag: 0 when random, 0x10 otherwise.
        mode[7] = (byte)(state.Random ? 0 : 0x10);
        mode[8] = state.Brightness;
        Put(mode, 9, state.Color);
        return [open, mode];
    }

    /// <summary>
    /// Same chunking as ArgbDirectFrames but with a four-byte header, so the first frame carries 59
    /// data bytes from byte 6. Example: 48 LEDs give 144 bytes split 59, 63 and 22 over three
    /// frames.
    /// </summary>
    internal static List<byte[]> SmallDirectFrames(IReadOnlyList<int> leds)
    {
        var data = new List<byte>(leds.Count * 3);
        foreach (int color in leds)
        {
            data.Add(R(color));
            data.Add(G(color));
            data.Add(B(color));
        }
        var frames = new List<byte[]>();
        var frame = new byte[PacketLength];
        frame[2] = 0x10;
        frame[3] = 0x02;
        frame[4] = 0xFF;
        frame[5] = (byte)leds.Count;
        int at = 6, next = 0;
        while (next < data.Count)
        {
            frame[1] = (byte)frames.Count;
            while (at < PacketLength && next < data.Count) frame[at++] = data[next++];
            // Last frame's sequence byte gets the high bit, e.g. 0x82 for the third frame.
            if (next == data.Count) frame[1] += 0x80;
            frames.Add(frame);
            frame = new byte[PacketLength];
            at = 2;
        }
        return frames;
    }

    static HidLightingSession BeginSmallArgb(IHidReportChannel io, string product)
    {
        // The open exchange only needs a write and a non-failing read; an empty answer passes.
        if (io == null || Exchange(io, SmallStatusOpen(), false, ReadMs) == null) return null;
        // The state read here becomes the session's hand-back, so a missing or short answer aborts
        // the start.
        if (SmallStatusOf(Exchange(io, SmallStatusQuery(), false, ReadMs)) is not { } state) return null;
        return new SmallArgbSession(state, product);
    }

    // ARGB Gen2 A1.

    static HidLightingModel ArgbGen2A1Model(string name, ushort productId)
    {
        // The mini model has one port, the others three; the port count sizes this placeholder map
        // and the topology probe.
        int ports = productId == A1Mini ? 1 : A1Ports;
        var lights = new LightInfo[ports];
        // One zone light per port until BeginArgbGen2A1 replaces the map with the measured
        // topology.
        for (int port = 0; port < ports; port++) lights[port] = ZoneLight(port, port + 1);
        return new HidLightingModel
        {
            Family = Instance,
            Name = name,
            Map = new LightMap(lights, "OpenRGB RGBController_CMARGBGen2A1Controller.cpp, ports not asked yet") { Product = Product(productId) },
            Programs = [VendorPrograms.MasterPlus],
            RepaintMs = A1PeriodMs,
            KeepAliveMs = A1PeriodMs,
            KeepAliveIdleMs = A1PeriodMs,
            Begin = (io, wait) => BeginArgbGen2A1(io, wait, productId),
        };
    }

    /// <summary>
    /// Byte 1 page, byte 2 command, byte 3 operation, payload from byte 4; e.g.
    /// A1Command(A1Generation, A1Read, 0x02) sets bytes 1 to 4 to 0x80, 11, 1, 0x02.
    /// </summary>
    internal static byte[] A1Command(byte command, byte operation, params byte[] payload)
    {
        var frame = new byte[PacketLength];
        frame[1] = A1Page;
        frame[2] = command;
        frame[3] = operation;
        payload.CopyTo(frame, 4);
        return frame;
    }

    /// <summary>
    /// Discards pending input with 1 ms reads so A1Exchange does not match an old answer. Stops at
    /// the first empty read; a read error fails, and reaching 64 reads still counts as drained.
    /// </summary>
    internal static bool A1Drain(IHidReportChannel io)
    {
        for (int i = 0; i < A1DrainLimit; i++)
        {
            var stale = Read(io, 1);
            if (stale == null) return false;
            if (stale.Length == 0) return true;
        }
        return true;
    }

    /// <summary>
    /// Drains, writes one command, then reads for up to 150 ms for an answer that echoes the
    /// command and starts with the given prefix bytes.
    /// </summary>
    internal static byte[] A1Exchange(IHidReportChannel io, byte[] frame, params byte[] prefix)
    {
        if (io == null || !A1Drain(io) || !io.WriteOutput(frame, AnswerMs)) return null;
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < A1ResponseMs)
        {
            // Each read waits only the time left, never less than 1 ms; an empty read or error
            // ends the exchange with null.
            var answer = Read(io, (int)Math.Max(1L, A1ResponseMs - clock.ElapsedMilliseconds));
            if (answer == null || answer.Length == 0) return null;
            int skip = 0;
            // Answers may start with the page byte or with a zero followed by it; anything else is
            // skipped.
            if (answer[0] == 0 && answer.Length > 1 && answer[1] == A1Page) skip = 1;
            else if (answer[0] != A1Page) continue;
            if (answer.Length - skip < 3) continue;
            // Copies into a 64-byte body so a short answer reads as zeros past its end.
            var body = new byte[64];
            Array.Copy(answer, skip, body, 0, Math.Min(answer.Length - skip, body.Length));
            // body[1] must echo the command byte and body[3] onward must equal prefix; other
            // answers are ignored and reading continues.
            if (body[0] != A1Page || body[1] != frame[2]) continue;
            bool matches = true;
            for (int i = 0; i < prefix.Length; i++)
            {
                if (body[3 + i] != prefix[i])
                {
                    matches = false;
                    break;
                }
            }
            // A matching answer ends the wait: returned only if body[2] is the response operation,
            // otherwise null. Example: asking port 0x02's generation accepts 0x80, 11, 3, 0x02,
            // 0x01 and body[4] = 1 means Gen1.
            if (matches) return body[2] == A1Response ? body : null;
        }
        return null;
    }

    /// <summary>
    /// A zero factor gives 6 LEDs; any other value is clamped to 6..60, e.g. 3 gives 6, 30 gives
    /// 30, 100 gives 60.
    /// </summary>
    internal static int A1Gen1Leds(int factorB)
        => factorB != 0 ? Math.Clamp(factorB, A1Gen1MinLeds, A1MaxLeds) : A1Gen1MinLeds;

    /// <summary>
    /// Probes each port bit (0x01, 0x02, 0x04) for its generation and builds the list of paintable
    /// targets.
    /// </summary>
    internal static List<A1Target> A1Topology(IHidReportChannel io, int ports)
    {
        var targets = new List<A1Target>();
        bool anyAnswered = false;
        for (int i = 0; i < ports; i++)
        {
            byte port = (byte)(1 << i);
            var generation = A1Exchange(io, A1Command(A1Generation, A1Read, port), port);
            // A port counts as answered only if the answer echoes the port and reports generation
            // 0 or 1.
            bool answered = generation != null && generation[3] == port && generation[4] <= A1Gen1;
            anyAnswered |= answered;
            if (!answered)
            {
                // An unanswered port still gets a whole-port target with the 6-LED minimum.
                targets.Add(new A1Target(port, 0, A1Gen1Leds(0)));
            }
            else if (generation[4] == A1Gen1)
            {
                var geometry = A1Exchange(io, A1Command(A1Gen1Geometry, A1Read, port), port);
                // Gen1 LED count comes from geometry byte 5; a failed or mismatched answer falls
                // back to 6 LEDs.
                int factorB = geometry == null || geometry[3] != port ? 0 : geometry[5];
                targets.Add(new A1Target(port, 0, A1Gen1Leds(factorB)));
            }
            else
            {
                var topology = A1Exchange(io, A1Command(A1Gen2Topology, A1Read, port), port);
                // A Gen2 port whose topology read fails contributes no targets.
                if (topology == null || topology[3] != port) continue;
                // Byte 4 is the subport count, capped at 5; each subport is a (subport, LED count)
                // pair from byte 5.
                int subports = Math.Min((int)topology[4], A1Subports);
                for (int s = 0; s < subports; s++)
                {
                    int at = 5 + s * 2;
                    if (at + 1 >= topology.Length) break;
                    byte subport = topology[at];
                    byte leds = topology[at + 1];
                    // Pairs with a zero subport or zero LEDs are skipped; LED counts are capped at
                    // 60.
                    if (subport != 0 && leds != 0)
                        targets.Add(new A1Target(port, subport, Math.Min((int)leds, A1MaxLeds)));
                }
            }
        }
        // When no port answered its generation, the placeholder targets are dropped so the start
        // fails.
        if (!anyAnswered) targets.Clear();
        return targets;
    }

    /// <summary>
    /// Always sends 60 LEDs (180 bytes), zero-padded; colours past 60 are ignored. The bytes split
    /// 59, 62 and 59 over three frames.
    /// </summary>
    internal static byte[][] A1RealtimeFrame(byte port, byte subport, ReadOnlySpan<int> colors)
    {
        var data = new byte[A1MaxLeds * 3];
        for (int i = 0; i < Math.Min(colors.Length, A1MaxLeds); i++)
        {
            data[i * 3] = R(colors[i]);
            data[i * 3 + 1] = G(colors[i]);
            data[i * 3 + 2] = B(colors[i]);
        }
        // First frame: command at byte 2, port, subport and LED count at 3 to 5, data from byte 6.
        // Byte 1 stays 0, unlike A1Command frames.
        var first = new byte[PacketLength];
        first[2] = A1RealtimeRgb;
        first[3] = port;
        first[4] = subport;
        first[5] = A1MaxLeds;
        Array.Copy(data, 0, first, 6, 59);
        var second = new byte[PacketLength];
        second[1] = 0x01;
        second[2] = A1RealtimeRgb;
        Array.Copy(data, 59, second, 3, 62);
        var last = new byte[PacketLength];
        // Sequence byte with the high bit set marks the last of the three frames.
        last[1] = 0x82;
        last[2] = A1RealtimeRgb;
        Array.Copy(data, 121, last, 3, 59);
        return [first, second, last];
    }

    /// <summary>
    /// Port bit to 1-based number: 0x01 gives 1, 0x04 gives 3.
    /// </summary>
    internal static int A1PortNumber(byte port) => BitOperations.TrailingZeroCount((int)port) + 1;

    /// <summary>
    /// Applies user strip counts to whole-port targets only (subport 0); Gen2 subports keep their
    /// measured counts.
    /// </summary>
    internal static List<A1Target> A1Sized(IReadOnlyList<A1Target> measured, IReadOnlyList<int> counts)
    {
        var sized = new List<A1Target>(measured.Count);
        foreach (var target in measured)
        {
            int count = target.Subport == 0 ? StripCounts.At(counts, A1PortNumber(target.Port)) : 0;
            // A count of 0 or less keeps the measured size; others are clamped to 6..60, e.g. 100
            // gives 60.
            sized.Add(count <= 0 ? target : target with { Leds = Math.Clamp(count, A1Gen1MinLeds, A1MaxLeds) });
        }
        return sized;
    }

    /// <summary>
    /// Each target index i becomes zone i + 1 with LED addresses i &lt;&lt; 8 | led; Paint decodes
    /// the same layout.
    /// </summary>
    internal static LightMap A1Map(ushort productId, IReadOnlyList<A1Target> targets, IReadOnlyList<int> counts = null)
    {
        var lights = new List<LightInfo>();
        var strips = new List<LightStrip>();
        var shape = new StringBuilder();
        for (int i = 0; i < targets.Count; i++)
        {
            var target = targets[i];
            for (int led = 0; led < target.Leds; led++)
                lights.Add(new LightInfo(i << 8 | led, LightKind.Edge, 0, LightKeySource.None) { Zone = i + 1 });
            // Appends each target to the product key, e.g. port 0x01, subport 0, 6 LEDs adds
            // ":0100x6", so a different topology gives a different product string.
            shape.Append($":{target.Port:X2}{target.Subport:X2}x{target.Leds}");
            if (target.Subport == 0)
            {
                int port = A1PortNumber(target.Port);
                // Strips are listed only for whole-port targets, numbered by port and capped at
                // 60.
                strips.Add(new LightStrip(port, A1MaxLeds, Math.Min(StripCounts.At(counts, port), A1MaxLeds)));
            }
        }
        return new LightMap(lights, "OpenRGB RGBController_CMARGBGen2A1Controller.cpp")
        {
            Product = Product(productId) + shape.ToString(),
            Strips = strips,
        };
    }

    static HidLightingSession BeginArgbGen2A1(IHidReportChannel io, Action<int> wait, ushort productId)
    {
        if (io == null) return null;
        // The topology is measured once at start; SizeStrips later resizes from this measurement
        // without asking the board again.
        var targets = A1Topology(io, productId == A1Mini ? 1 : A1Ports);
        return targets.Count == 0 ? null : new ArgbGen2A1Session(targets, A1Map(productId, targets), productId);
    }

    // MP750 mouse mat.

    static HidLightingModel Mp750Model(string name, ushort productId)
        => NewModel(name, productId, [ZoneLight(0, 1)], "OpenRGB RGBController_CMMP750Controller.cpp",
            (io, wait) => BeginMp750(io));

    internal static byte[] Mp750Frame(Mp750State state)
    {
        var frame = new byte[PacketLength];
        // The mode is clamped only for the row lookup; the branch below still tests the unclamped
        // mode.
        int mode = Math.Min((int)state.Mode, Mp750ModeData.Length - 1);
        Mp750ModeData[mode].CopyTo(frame, 1);
        // Speed index is clamped to 0..8 before lookup.
        byte speed = Mp750Speeds[Math.Clamp(state.Speed, 0, Mp750Speeds.Length - 1)];
        // Modes above 3 take the speed at byte 3 and no colour; modes 0 to 3 take colour at bytes
        // 3 to 5 and speed at byte 6. Example: mode 3, colour 0x00FF00, speed 2 gives bytes 1 to 6
        // as 3, 4, 0x00, 0xFF, 0x00, 0xC0.
        if (state.Mode > 3)
        {
            frame[3] = speed;
        }
        else
        {
            frame[3] = R(state.Color);
            frame[4] = G(state.Color);
            frame[5] = B(state.Color);
            frame[6] = speed;
        }
        return frame;
    }

    internal static Mp750State? Mp750StateOf(byte[] answer)
    {
        // The answer must hold at least 7 bytes and start 0x80, 0x05.
        if (answer == null || answer.Length < 7 || answer[0] != 0x80 || answer[1] != 0x05) return null;
        int speed = 0;
        // Picks the last speed index whose byte is at least the read value: 0xB0 gives index 2
        // (0xC0), 0xFF gives 0 and 0x00 gives 8.
        for (int i = 0; i < Mp750Speeds.Length && Mp750Speeds[i] >= answer[6]; i++) speed = i;
        return new Mp750State(answer[2], answer[3] << 16 | answer[4] << 8 | answer[5], speed);
    }

    static HidLightingSession BeginMp750(IHidReportChannel io)
    {
        var query = new byte[PacketLength];
        query[1] = 0x07;
        // Required exchange: waits up to a second and rejects an empty answer; the parsed state is
        // the only hand-back.
        if (Mp750StateOf(Exchange(io, query, true, ReadMs)) is not { } state) return null;
        return new Mp750Session(state);
    }

    // Monitor and GD160 desk.

    static HidLightingModel MonitorModel(string name, ushort productId)
    {
        // Edge lights at addresses 0 to 46; the session starts without any I/O.
        var lights = new LightInfo[MonitorLeds];
        for (int i = 0; i < lights.Length; i++) lights[i] = EdgeLight(i);
        return NewModel(name, productId, lights, "OpenRGB RGBController_CMMonitorController.cpp",
            (io, wait) => new SoftwareModeSession(false));
    }

    /// <summary>
    /// Packs count colours into a 436-byte block and sends it in seven frames with sequence bytes 0
    /// to 5 and then 0x86.
    /// </summary>
    internal static List<byte[]> SevenFrames(IReadOnlyList<int> colors, int count, ReadOnlySpan<byte> header)
    {
        var data = new byte[MonitorColorData];
        // Packing stops at the block end, so at most 145 LEDs fit; colours must hold at least
        // count entries.
        for (int i = 0, at = 0; i < count && at + 2 < data.Length; i++)
        {
            data[at++] = R(colors[i]);
            data[at++] = G(colors[i]);
            data[at++] = B(colors[i]);
        }
        var frames = new List<byte[]>(7);
        int offset = 0;
        for (int i = 0; i < 7; i++)
        {
            var frame = new byte[PacketLength];
            frame[1] = (byte)(i < 6 ? i : 0x86);
            if (i == 0)
            {
                // The header sits at bytes 2 to 6 and the first 58 data bytes follow from byte 7.
                header.CopyTo(frame.AsSpan(2));
                data.AsSpan(offset, 58).CopyTo(frame.AsSpan(7));
                offset += 58;
            }
            else
            {
                data.AsSpan(offset, 63).CopyTo(frame.AsSpan(2));
                offset += 63;
            }
            frames.Add(frame);
        }
        return frames;
    }

    static HidLightingModel Gd160Model(string name, ushort productId)
    {
        // Addresses 0 to 95 are side 1 and 96 to 191 are side 2.
        var lights = new LightInfo[Gd160Leds * 2];
        for (int i = 0; i < lights.Length; i++) lights[i] = EdgeLight(i);
        return NewModel(name, productId, lights, "OpenRGB RGBController_CMGD160Controller.cpp",
            (io, wait) => new SoftwareModeSession(true));
    }

    internal static List<byte[]> Gd160ColorFrames(int[] colors)
    {
        var data = new byte[Gd160SideData * 2];
        for (int i = 0; i < colors.Length && i < Gd160Leds * 2; i++)
        {
            // Colour i goes into its side's 436-byte block at 3 × (i mod 96); e.g. i = 100 lands
            // at 436 + 12 = 448.
            int at = i / Gd160Leds * Gd160SideData + i % Gd160Leds * 3;
            data[at] = R(colors[i]);
            data[at + 1] = G(colors[i]);
            data[at + 2] = B(colors[i]);
        }
        var frames = new List<byte[]>(14);
        // Each side is sent as seven frames with its own header naming the side, fourteen frames
        // in all.
        for (int side = 1; side <= 2; side++)
        {
            int offset = (side - 1) * Gd160SideData;
            for (int i = 0; i < 7; i++)
            {
                var frame = new byte[PacketLength];
                frame[1] = (byte)(i < 6 ? i : 0x86);
                if (i == 0)
                {
                    frame[2] = 0x07;
                    frame[3] = 0x02;
                    frame[4] = (byte)side;
                    frame[5] = 0x01;
                    frame[6] = 0xFF;
                    data.AsSpan(offset, 58).CopyTo(frame.AsSpan(7));
                    offset += 58;
                }
                else
                {
                    data.AsSpan(offset, 63).CopyTo(frame.AsSpan(2));
                    offset += 63;
                }
                frames.Add(frame);
            }
        }
        return frames;
    }

    // GPU.

    static HidLightingModel GpuModel(string name, ushort productId)
        => NewModel(name, productId, [LogoLight(0)], "OpenRGB RGBController_CMR6000Controller.cpp",
            (io, wait) => new GpuSession(productId == Radeon6900));

    // RGB controller.

    static HidLightingModel RgbControllerModel(string name, ushort productId)
        => NewModel(name, productId, [ZoneLight(0, 1), ZoneLight(1, 2), ZoneLight(2, 3), ZoneLight(3, 4)],
            "OpenRGB RGBController_CMRGBController.cpp", (io, wait) => BeginRgbc(io), RgbcRepaintMs, RgbcHoldMs);

    internal static byte[] RgbcFlow(byte flag) => Packet([0x41, flag]);

    internal static byte[] RgbcApply() => Packet([0x50, 0x55]);

    internal static byte[] RgbcCustomStart() => Packet([0x51, 0x30]);

    /// <summary>
    /// Four colours at bytes 5, 8, 11 and 14 after the two command bytes.
    /// </summary>
    internal static byte[] RgbcCustomColors(int c1, int c2, int c3, int c4)
    {
        var frame = Packet([0x51, 0xA8]);
        Put(frame, 5, c1);
        Put(frame, 8, c2);
        Put(frame, 11, c3);
        Put(frame, 14, c4);
        return frame;
    }

    /// <summary>
    /// Colour cycle forces brightness 0xDF and colours white and black; off forces brightness 3,
    /// overriding the arguments.
    /// </summary>
    internal static byte[] RgbcConfig(byte mode, byte speed, byte brightness, int color1, int color2)
    {
        if (mode == RgbcColorCycle)
        {
            brightness = 0xDF;
            color1 = 0xFFFFFF;
            color2 = 0;
        }
        else if (mode == RgbcOff)
        {
            brightness = 3;
        }
        var frame = new byte[PacketLength];
        frame[1] = 0x51;
        frame[2] = 0x2C;
        frame[3] = 0x00;
        frame[5] = mode;
        frame[6] = speed;
        // Byte 7 is 0x20 only for breathing and byte 8 is 0x19 only for star.
        frame[7] = (byte)(mode == RgbcBreathing ? 0x20 : 0x00);
        frame[8] = (byte)(mode == RgbcStar ? 0x19 : 0xFF);
        frame[9] = 0xFF;
        frame[10] = brightness;
        Put(frame, 11, color1);
        Put(frame, 14, color2);
        // Bytes 17 to 64 are filled with 0xFF.
        frame.AsSpan(17).Fill(0xFF);
        return frame;
    }

    /// <summary>
    /// Eight frames that set the four port colours and leave the controller in the multiple-colour
    /// mode, bracketed by flow 0x80 and flow 0.
    /// </summary>
    internal static byte[][] RgbcDirect(int c1, int c2, int c3, int c4)
        =>
        [
            RgbcFlow(0x80), RgbcCustomStart(), RgbcCustomColors(c1, c2, c3, c4), RgbcSetMode(RgbcMultiple),
            RgbcCustomStart(), RgbcConfig(RgbcMultiple, 0, 0xFF, c1, 0), RgbcApply(), RgbcFlow(0),
        ];

    /// <summary>
    /// Five frames that select one built-in mode, bracketed by flow 1 and flow 0.
    /// </summary>
    internal static byte[][] RgbcMode(byte mode, byte speed, byte brightness, int color1, int color2)
        => [RgbcFlow(1), RgbcConfig(mode, speed, brightness, color1, color2), RgbcSetMode(mode), RgbcApply(), RgbcFlow(0)];

    /// <summary>
    /// Restores the saved port colours first; because that leaves the multiple mode set, any other
    /// saved mode is re-selected after it. Ports must hold at least four colours.
    /// </summary>
    internal static byte[][] RgbcHandBack(RgbcState state)
    {
        var frames = new List<byte[]>(RgbcDirect(state.Ports[0], state.Ports[1], state.Ports[2], state.Ports[3]));
        if (state.Mode != RgbcMultiple)
            frames.AddRange(RgbcMode(state.Mode, state.Speed, state.Brightness, state.Color1, state.Color2));
        return [.. frames];
    }

    /// <summary>
    /// Three big-endian bytes to 0xRRGGBB.
    /// </summary>
    static int ColorAt(byte[] answer, int at) => answer[at] << 16 | answer[at + 1] << 8 | answer[at + 2];

    /// <summary>
    /// True when the answer is long enough and byte 1 echoes the expected type.
    /// </summary>
    static bool Echoes(byte[] answer, byte type, int length)
        => answer != null && answer.Length >= length && answer[1] == type;

    static HidLightingSession BeginRgbc(IHidReportChannel io)
    {
        // The state read at start is what the hand-back restores, so an unreadable controller gets
        // no session.
        if (ReadRgbc(io) is not { } state) return null;
        return new RgbcSession(state);
    }

    // Keyboards.

    static HidLightingModel KeyboardModel(string name, ushort productId)
    {
        // The MK850 has its own protocol and is handled before the V1/V2 lists.
        if (productId == Mk850) return Mk850Model(name);
        bool v1 = Array.IndexOf(V1Keyboards, productId) >= 0;
        if (!v1 && Array.IndexOf(V2Keyboards, productId) < 0) return null;
        // The model's map is built for ANSI; KeyboardSession rebuilds it when the board reports
        // another region.
        var lights = KeyboardLights(productId, KeyboardLayout.AnsiQwerty);
        if (lights == null) return null;
        return NewModel(name, productId, lights, "OpenRGB CMKeyboardDevices.cpp",
            (io, wait) => BeginKeyboard(io, productId, v1));
    }

    internal static IReadOnlyList<LightInfo> KeyboardLights(ushort productId, KeyboardLayout region)
    {
        // Alternate product ids use the layout of the product they share a registration with.
        int layoutProduct = productId switch
        {
            Sk650Other => Sk650,
            Sk621 => Sk622B,
            _ => productId,
        };
        // The first layout model listed for the product is used; no model or no layout for the
        // region gives null.
        var model = KeyboardLayouts.ModelsOf(LayoutFamily, layoutProduct).FirstOrDefault();
        var layout = model == null ? null : KeyboardLayouts.Build(model.Recipe, region);
        if (layout == null) return null;
        // Each light's address is the key's value from the layout.
        return layout.Lights((_, key) => (int)key.Value);
    }

    internal static byte[] ControlMode(byte mode) => Packet([0x41, mode]);

    internal static byte[] ActiveProfileQuery() => Packet([0x52, 0x00]);

    internal static byte[] V1FirmwareQuery() => Packet([0x01, 0x02]);

    internal static byte[] V2FirmwareQuery() => Packet([0x12, 0x20]);

    /// <summary>
    /// Eight reports of 16 LEDs cover map slots 0 to 127; byte 3 is twice the report index, e.g.
    /// report 3 carries 6 and LEDs 48 to 63.
    /// </summary>
    internal static List<byte[]> V1ColorFrames(int[] map)
    {
        var frames = new List<byte[]>(8);
        for (int report = 0; report < 8; report++)
        {
            var frame = Packet([0xC0, 0x02, (byte)(report * 2), 0x00]);
            for (int led = 0; led < 16; led++)
            {
                int color = map[report * 16 + led];
                frame[5 + 3 * led] = R(color);
                frame[6 + 3 * led] = G(color);
                frame[7 + 3 * led] = B(color);
            }
            frames.Add(frame);
        }
        return frames;
    }

    /// <summary>
    /// Yields six fixed frames lazily; each enumeration builds new arrays.
    /// </summary>
    internal static IEnumerable<byte[]> MagicStartup()
    {
        yield return Packet(new byte[] { 0x12 });
        yield return Packet(new byte[] { 0x12, 0x20 });
        yield return Packet(new byte[] { 0x12, 0x01 });
        yield return Packet(new byte[] { 0x12, 0x22 });
        yield return Packet(new byte[] { 0x42, 0, 0, 0, 1, 0, 0, 1, 1 });
        yield return Packet(new byte[] { 0x43, 0, 0, 0, 1 });
    }

    internal static string V1Firmware(byte[] answer)
    {
        // ASCII text from byte 4 up to a zero byte, byte 64 or the answer's end; short or null
        // answers give an empty string.
        if (answer == null || answer.Length <= 4) return string.Empty;
        int end = 4;
        while (end < answer.Length && end < 64 && answer[end] != 0) end++;
        return Encoding.ASCII.GetString(answer, 4, end - 4);
    }

    internal static string V2Firmware(byte[] answer)
    {
        if (answer == null || answer.Length < 10) return string.Empty;
        var text = new StringBuilder();
        // Little-endian 16-bit characters from byte 8 until a zero character or the end.
        for (int at = 8; at + 1 < answer.Length; at += 2)
        {
            char c = (char)(answer[at] | answer[at + 1] << 8);
            if (c == 0) break;
            text.Append(c);
        }
        return text.ToString();
    }

    internal static KeyboardLayout RegionOf(string firmware, int at)
    {
        // Reads one character of the firmware string: '2' gives ISO, '3' gives JIS, anything else,
        // an empty string or too short a string gives ANSI.
        if (string.IsNullOrEmpty(firmware) || firmware.Length <= at) return KeyboardLayout.AnsiQwerty;
        return firmware[at] switch
        {
            '2' => KeyboardLayout.IsoQwerty,
            '3' => KeyboardLayout.Jis,
            _ => KeyboardLayout.AnsiQwerty,
        };
    }

    internal static KeyboardLayout V2Region(KeyboardLayout firmware, string product)
    {
        var region = firmware;
        // Product strings override the firmware region; "EU" is checked last, so it wins when both
        // appear. Both checks are case-sensitive.
        if (product != null && product.Contains("JP", StringComparison.Ordinal)) region = KeyboardLayout.Jis;
        if (product != null && product.Contains("EU", StringComparison.Ordinal)) region = KeyboardLayout.IsoQwerty;
        return region;
    }

    internal static byte? ProfileOf(byte[] answer)
    {
        // Byte 1 must be 0 and the profile is byte 4; anything else yields null and the hand-back
        // then skips the profile restore.
        if (answer == null || answer.Length <= 4 || answer[1] != 0) return null;
        return answer[4];
    }

    static HidLightingSession BeginKeyboard(IHidReportChannel io, ushort productId, bool v1)
    {
        if (io == null) return null;
        var product = v1 ? null : io.ProductString;
        // Order matters: the board is put in firmware control first, then its firmware string is
        // read for the region; each of these answers is required.
        if (Exchange(io, ControlMode(FirmwareControl), true, ReadMs) == null) return null;
        var firmware = Exchange(io, v1 ? V1FirmwareQuery() : V2FirmwareQuery(), true, ReadMs);
        if (firmware == null) return null;
        // V1 reads the region character at index 0 and ignores the product string; V2 reads index
        // 1 and then applies the product-string override.
        var region = v1 ? RegionOf(V1Firmware(firmware), 0) : V2Region(RegionOf(V2Firmware(firmware), 1), product);
        byte? profile = null;
        if (!v1)
        {
            // V2 also needs an answer to the active-profile query, but an unparseable profile only
            // leaves the profile null.
            var answer = Exchange(io, ActiveProfileQuery(), true, ReadMs);
            if (answer == null) return null;
            profile = ProfileOf(answer);
        }
        return new KeyboardSession(productId, v1, region, profile);
    }

    // MK850.

    static HidLightingModel Mk850Model(string name)
    {
        // No layout for the MK850 means no model.
        var lights = Mk850Lights();
        if (lights == null) return null;
        return NewModel(name, Mk850, lights, "OpenRGB CMKeyboardDevices.cpp, SignalRGB",
            (io, _) => BeginMk850(io));
    }

    internal static IReadOnlyList<LightInfo> Mk850Lights()
    {
        var lights = KeyboardLights(Mk850, KeyboardLayout.AnsiQwerty);
        if (lights == null) return null;
        // The placeholder light moves to slot 140; macro keys are numbered one above their
        // address. The placeholder test comes first.
        return lights.Select(light =>
            light.Address == Mk850NumLockPlaceholder ? light with { Address = Mk850NumLockLed }
            : light.Label == LightLabel.MacroKey ? light with { LabelNumber = light.Address + 1 }
            : light).ToArray();
    }

    internal static byte? Mk850ValueOf(byte[] answer, byte request)
    {
        // Byte 1 must echo the request byte; the value is byte 4.
        if (answer == null || answer.Length <= 4 || answer[1] != request) return null;
        return answer[4];
    }

    static HidLightingSession BeginMk850(IHidReportChannel io)
    {
        if (io == null) return null;
        // Neither read is required: a missing profile or effect is passed on as null instead of
        // failing the start.
        var profile = Mk850ValueOf(Exchange(io, ActiveProfileQuery(), false, ReadMs), 0x00);
        var effect = Mk850ValueOf(Exchange(io, Packet([0x52, 0x28]), false, ReadMs), 0x28);
        return new Mk850Session(profile, effect);
    }

    // Mice.

    static HidLightingModel MouseModel(string name, ushort productId)
    {
        bool mm530 = productId == Mm530;
        // The MM530 has two zones and a logo at addresses 0 to 2; other mice have one zone and a
        // logo at 0 and 1.
        LightInfo[] lights = mm530
            ? [ZoneLight(0, 1), ZoneLight(1, 2), LogoLight(2)]
            : [ZoneLight(0, 1), LogoLight(1)];
        return NewModel(name, productId, lights, "OpenRGB RGBController_CMMMController.cpp",
            (io, wait) => BeginMouse(io, mm530));
    }

    internal static byte[] MmInit() => Packet([0x41, 0x80]);

    internal static byte? MmModeOf(byte[] answer)
    {
        // Answers to the 0x28 query carry the mode at byte 4.
        if (answer == null || answer.Length <= 4 || answer[1] != 0x28) return null;
        return answer[4];
    }

    internal static byte[] ReadCustomStatus(IHidReportChannel io)
    {
        // Writes the custom-colour query, then reads up to eight answers looking for one echoing
        // 0xA8; a short answer or read error stops early with null.
        if (!io.WriteOutput(Packet([0x52, 0xA8]), AnswerMs)) return null;
        for (int i = 0; i < 8; i++)
        {
            var answer = Read(io, ReadMs);
            if (answer == null || answer.Length < 13) return null;
            if (answer[1] == 0xA8) return answer;
        }
        return null;
    }

    static HidLightingSession BeginMouse(IHidReportChannel io, bool mm530)
    {
        // Reads in order: init, the model's command, custom colours, then the current mode; any
        // failure aborts, since the hand-back is built from these reads.
        byte command = mm530 ? Mm5xxCommand : Mm7xxCommand;
        if (Exchange(io, MmInit(), false, ReadMs) == null) return null;
        if (Exchange(io, Packet([0x52, command]), false, ReadMs) == null) return null;
        var custom = ReadCustomStatus(io);
        if (custom == null) return null;
        if (MmModeOf(Exchange(io, Packet([0x52, 0x28]), false, ReadMs)) is not { } mode) return null;
        // The hand-back built here restores the custom colours and then the mode that was read.
        return new MouseSession(mm530, MmHandBack(custom, mode));
    }

    static HidLightingModel Mm711Model(string name, ushort productId)
        => NewModel(name, productId, [ZoneLight(0, 1), LogoLight(1)], "OpenRGB RGBController_CMMM711Controller.cpp",
            (io, wait) => BeginMm711(io));

    static HidLightingSession BeginMm711(IHidReportChannel io)
    {
        if (Exchange(io, MmInit(), false, ReadMs) == null) return null;
        if (Exchange(io, Packet([0x52, Mm7xxCommand]), false, ReadMs) == null) return null;
        var custom = ReadCustomStatus(io);
        if (custom == null) return null;
        if (MmModeOf(Exchange(io, Packet([0x52, 0x28]), false, ReadMs)) is not { } mode) return null;
        // Unlike MmHandBack, this always re-selects the mode through MmInit, whatever mode was
        // read.
        return new Mm711Session([RestoreCustomColors(custom), MmInit(), MmApply(mode)]);
    }

    static HidLightingModel Mm712Model(string name, ushort productId)
        => NewModel(name, productId, [LogoLight(0)], "OpenRGB RGBController_CMMM712Controller.cpp",
            (io, wait) => BeginMm712(io));

    /// <summary>
    /// Direct mode on is 2, off is 1.
    /// </summary>
    internal static byte[] Mm712Direct(bool on) => Packet([0x5A, 0x81, (byte)(on ? 2 : 1)]);

    internal static byte? Mm712ModeOf(byte[] answer)
    {
        // Answers must start 0x4D, 0x81, 0x07; the mode is byte 3.
        if (answer == null || answer.Length <= 3 || answer[0] != 0x4D || answer[1] != 0x81 || answer[2] != 0x07) return null;
        return answer[3];
    }

    // State records.

    internal readonly record struct ArgbPortState(byte Mode, byte Speed, byte Brightness, bool Random, int Color);

    /// <summary>
    /// Subport 0 means a whole port (Gen1 or unanswered) whose size follows user strip counts.
    /// </summary>
    internal readonly record struct A1Target(byte Port, byte Subport, int Leds);

    internal readonly record struct Mp750State(byte Mode, int Color, int Speed);

    /// <summary>
    /// Ports holds the four zone colours RgbcHandBack restores.
    /// </summary>
    internal readonly record struct RgbcState(byte Mode, byte Speed, byte Brightness, int Color1, int Color2, int[] Ports);

    // Sessions.

    internal abstract class Session : HidLightingSession
    {
        /// <summary>
        /// Frames recorded at start that return the board to its read state.
        /// </summary>
        byte[][] _handBack = [];
        /// <summary>
        /// Frames owed to the board; empty until Owe runs, and exposed as CrashFrames.
        /// </summary>
        byte[][] _crash = [];

        public override bool Feature => false;
        public override byte[][] CrashFrames => _crash;
        public byte[][] HandBackFrames => _handBack;

        /// <summary>
        /// By default each hand-back frame waits up to ReadMs for an answer, and an empty answer
        /// still counts.
        /// </summary>
        protected virtual bool SendHandBack(IHidReportChannel io) => ExchangeAll(io, _handBack, false);

        /// <summary>
        /// A null list becomes empty, and with no hand-back frames Owe never arms anything.
        /// </summary>
        protected void SetHandBack(byte[][] frames) => _handBack = frames ?? [];

        // Once anything is written the board owes its own state back.
        protected void Owe()
        {
            // Only the first call with a non-empty hand-back arms the owed frames; later calls do
            // nothing, and a SetHandBack after this does not change what is owed.
            if (_crash.Length == 0 && _handBack.Length != 0) _crash = _handBack;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            // Nothing owed means nothing is sent and the call succeeds.
            if (_crash.Length == 0) return true;
            bool sent = SendHandBack(io);
            // Owed frames are cleared only after a successful send, so a failed hand-back is
            // retried on the next call.
            if (sent) _crash = [];
            return sent;
        }
    }

    internal sealed class ArgbSession : Session
    {
        readonly string _product;
        LightMap _map;
        bool _sized;
        bool _direct;
        int[] _shown;
        /// <summary>
        /// LED count last written to the board for each of the four strips; starts at 0.
        /// </summary>
        readonly int[] _counts = new int[4];

        public ArgbSession(ArgbPortState[] states, string product)
        {
            States = states;
            _product = product;
            var frames = new List<byte[]>();
            for (int port = 0; port < states.Length; port++)
                frames.AddRange(ArgbSetPortMode(port, ArgbOwnState(port, states[port])));
            SetHandBack([.. frames]);
        }

        public IReadOnlyList<ArgbPortState> States { get; }
        public override LightMap Map => _map;
        /// <summary>
        /// Null until at least one strip has LEDs, then hold 0 and repaint every 40 ms for per-LED
        /// painting.
        /// </summary>
        public override int? HoldMs => _sized ? 0 : null;
        public override int? RepaintMs => _sized ? A1PeriodMs : null;

        /// <summary>
        /// Writes a new LED count only for strips whose count changed; Owe runs before that write.
        /// </summary>
        public override bool SizeStrips(IHidReportChannel io, Action<int> wait, IReadOnlyList<int> counts)
        {
            bool any = false;
            for (int strip = 0; strip < 4; strip++)
            {
                int count = Math.Min(StripCounts.At(counts, strip + 1), SmallArgbLeds);
                if (count > 0) any = true;
                if (count != _counts[strip])
                {
                    Owe();
                    // A failed write stops here and returns false; strips already written keep
                    // their new counts in _counts.
                    if (!WriteAll(io, [ArgbLedCount(strip, count)])) return false;
                    _counts[strip] = count;
                }
            }
            // The map is rebuilt on every call so zone and per-LED lights follow the latest
            // counts.
            _map = ArgbMap(_product, counts);
            _sized = any;
            // When every strip is back to zero, the next Paint takes the per-port static path and
            // resends every port.
            if (!any && _direct)
            {
                _direct = false;
                _shown = null;
            }
            return true;
        }

        /// <summary>
        /// Hand-back frames are written without reading answers.
        /// </summary>
        protected override bool SendHandBack(IHidReportChannel io) => WriteAll(io, HandBackFrames);

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            Owe();
            // Five zone colours from addresses 0 to 4; per-LED lights have addresses of 0x100 and
            // up and are ignored here.
            var zones = ByAddress(lights, colors, ArgbPorts.Length);
            if (_sized) return PaintDirect(io, zones, lights, colors);
            for (int port = 0; port < zones.Length; port++)
            {
                // In static mode a port is written only when its colour changed; a null _shown
                // forces all five.
                if ((_shown == null || _shown[port] != zones[port]) && !WriteAll(io, ArgbColor(port, zones[port])))
                    return HidLightingPaint.Failed;
            }
            _shown = zones;
            return HidLightingPaint.Sent;
        }

        HidLightingPaint PaintDirect(IHidReportChannel io, int[] zones, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // The first direct paint switches into direct mode through ArgbSetPortMode on port
            // index 0 and clears _shown so the RGB port is resent.
            if (!_direct)
            {
                if (!WriteAll(io, ArgbSetPortMode(0, new ArgbPortState(ArgbDirect, 0, 0, false, 0))))
                    return HidLightingPaint.Failed;
                _direct = true;
                _shown = null;
            }
            for (int strip = 0; strip < 4; strip++)
            {
                // A strip with no LED count gets 48 copies of its zone colour; a sized strip takes
                // its per-LED colours in light order.
                IReadOnlyList<int> leds = _counts[strip] <= 0
                    ? Enumerable.Repeat(zones[strip], SmallArgbLeds).ToArray()
                    : StripColors(strip + 1, lights, colors);
                // Strips are rewritten on every paint, even when unchanged.
                if (!WriteAll(io, ArgbDirectFrames(strip, leds))) return HidLightingPaint.Failed;
            }
            // The RGB port stays in static mode and is written only when its colour changed.
            if ((_shown == null || _shown[4] != zones[4]) && !WriteAll(io, ArgbColor(4, zones[4])))
                return HidLightingPaint.Failed;
            _shown = zones;
            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            // Cleared before the send so the next Paint re-enters direct mode and resends every
            // colour, even if the hand-back fails.
            _shown = null;
            _direct = false;
            return base.HandBack(io, wait);
        }
    }

    internal sealed class SmallArgbSession : Session
    {
        bool _direct;
        readonly string _product;
        LightMap _map;
        int _count;

        public SmallArgbSession(ArgbPortState state, string product)
        {
            State = state;
            _product = product;
            // A board found already in direct mode is handed back to spectrum at normal speed and
            // full brightness; otherwise to its read state.
            SetHandBack(SmallSetMode(state.Mode == SmallDirect
                ? new ArgbPortState(ArgbSpectrum, ArgbSpeedNormal, ArgbBrightness, false, 0)
                : state));
        }

        public ArgbPortState State { get; }
        public override LightMap Map => _map;

        public override bool SizeStrips(IHidReportChannel io, Action<int> wait, IReadOnlyList<int> counts)
        {
            // Only strip 1 exists; its count is capped at 48 and written only when changed.
            int count = Math.Min(StripCounts.At(counts, 1), SmallArgbLeds);
            if (count != _count)
            {
                Owe();
                if (!WriteAll(io, [SmallLedCount(count)])) return false;
                _count = count;
            }
            _map = SmallArgbMap(_product, counts);
            return true;
        }

        /// <summary>
        /// The opening frame is written without waiting; the mode frame waits for an answer, where
        /// any non-failing read passes.
        /// </summary>
        static bool SendMode(IHidReportChannel io, byte[][] frames)
            => io != null && io.WriteOutput(frames[0], AnswerMs) && Exchange(io, frames[1], false, ReadMs) != null;

        protected override bool SendHandBack(IHidReportChannel io) => SendMode(io, HandBackFrames);

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            Owe();
            // Direct mode is entered once per session and again after each successful hand-back.
            if (!_direct)
            {
                if (!SendMode(io, SmallSetMode(new ArgbPortState(SmallDirect, 0, 0xFF, false, 0))))
                    return HidLightingPaint.Failed;
                _direct = true;
            }
            IReadOnlyList<int> leds = StripColors(1, lights, colors);
            // With no LED count, all 48 LEDs get the colour of the zone light at address 0.
            if (_count == 0)
            {
                var filled = new int[SmallArgbLeds];
                Array.Fill(filled, ByAddress(lights, colors, 1)[0]);
                leds = filled;
            }
            return WriteAll(io, SmallDirectFrames(leds)) ? HidLightingPaint.Sent : HidLightingPaint.Failed;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            bool sent = base.HandBack(io, wait);
            if (sent) _direct = false;
            return sent;
        }
    }

    /// <summary>
    /// Does not derive from Session: it owes the realtime-off command from the moment Enter starts
    /// and sends it with retries in HandBack.
    /// </summary>
    internal sealed class ArgbGen2A1Session : HidLightingSession
    {
        LightMap _map;
        /// <summary>
        /// Measured topology kept so each SizeStrips resizes from it, not from an earlier sizing.
        /// </summary>
        readonly IReadOnlyList<A1Target> _measured;
        readonly ushort _productId;
        bool _realtime;
        byte[][] _crash = [];

        public ArgbGen2A1Session(IReadOnlyList<A1Target> targets, LightMap map, ushort productId)
        {
            Targets = targets;
            _measured = targets;
            _map = map;
            _productId = productId;
        }

        public IReadOnlyList<A1Target> Targets { get; private set; }

        /// <summary>
        /// No I/O: it only re-targets and rebuilds the map, so it always succeeds.
        /// </summary>
        public override bool SizeStrips(IHidReportChannel io, Action<int> wait, IReadOnlyList<int> counts)
        {
            Targets = A1Sized(_measured, counts);
            _map = A1Map(_productId, Targets, counts);
            return true;
        }

        public override LightMap Map => _map;
        public override bool Feature => false;
        public override byte[][] CrashFrames => _crash;

        static bool Send(IHidReportChannel io, Action<int> wait, byte[][] reports)
        {
            // Waits 2 ms after every report, including the last.
            foreach (var report in reports)
            {
                if (!io.WriteOutput(report, AnswerMs)) return false;
                wait(A1PacketGapMs);
            }
            return true;
        }

        bool Enter(IHidReportChannel io, Action<int> wait)
        {
            // The exit command is owed before the first write, so a failure partway through
            // entering still leaves it to be sent.
            _crash = [A1Command(A1Realtime, A1Write, 0)];
            var blank = A1RealtimeFrame(A1All, A1All, ReadOnlySpan<int>.Empty);
            // Realtime is turned on twice with blank frames after each; the answer must echo the
            // value 1.
            if (A1Exchange(io, A1Command(A1Realtime, A1Write, 1), 1) == null) return false;
            for (int i = 0; i < A1PrerollFirst; i++)
                if (!Send(io, wait, blank)) return false;
            // Timing starts at the second on command, not the first.
            var clock = Stopwatch.StartNew();
            if (A1Exchange(io, A1Command(A1Realtime, A1Write, 1), 1) == null) return false;
            for (int i = 0; i < A1PrerollSecond; i++)
                if (!Send(io, wait, blank)) return false;
            // Pads to at least 104 ms after the second on; e.g. if the five blank triples took 30
            // ms, it waits about 74 ms more.
            long remaining = A1SecondOnToTargetMs - clock.ElapsedMilliseconds;
            if (remaining > 0) wait((int)remaining);
            _realtime = true;
            return true;
        }

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            if (io == null) return HidLightingPaint.Failed;
            // Realtime is entered lazily on the first paint and again after a successful
            // hand-back.
            if (!_realtime && !Enter(io, wait)) return HidLightingPaint.Failed;
            int count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
            for (int target = 0; target < Targets.Count; target++)
            {
                var leds = new int[Targets[target].Leds];
                for (int i = 0; i < count; i++)
                {
                    int led = lights[i].Address & 0xFF;
                    // High byte selects the target index, low byte the LED; lights for other
                    // targets or past the target's LED count are skipped and unlit LEDs stay
                    // black.
                    if (lights[i].Address >> 8 == target && led < leds.Length)
                        leds[led] = colors[i] & 0xFFFFFF;
                }
                // Each target gets its own three-frame realtime write with its port and subport.
                if (!Send(io, wait, A1RealtimeFrame(Targets[target].Port, Targets[target].Subport, leds)))
                    return HidLightingPaint.Failed;
            }
            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            // A session that never entered realtime owes nothing.
            if (_crash.Length == 0) return true;
            // Waits 10 ms before the first off command and between attempts, making at most two
            // attempts.
            wait(A1ExitQuietMs);
            for (int attempt = 0; attempt < A1ExitAttempts; attempt++)
            {
                if (A1Exchange(io, A1Command(A1Realtime, A1Write, 0), 0) != null)
                {
                    // Success clears realtime, so the next Paint goes through Enter again; failure
                    // keeps the exit command owed.
                    _realtime = false;
                    _crash = [];
                    return true;
                }
                if (attempt + 1 < A1ExitAttempts) wait(A1ExitQuietMs);
            }
            return false;
        }
    }

    internal sealed class Mp750Session : Session
    {
        public Mp750Session(Mp750State state)
        {
            State = state;
            // The one hand-back frame re-creates the read mode, colour and speed.
            SetHandBack([Mp750Frame(state)]);
        }

        public Mp750State State { get; }

        /// <summary>
        /// Paints in static mode with the colour at address 0; the read speed is kept only if the
        /// mat was already static, otherwise index 0.
        /// </summary>
        internal byte[] PictureFrame(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
            => Mp750Frame(new Mp750State(Mp750Static, ByAddress(lights, colors, 1)[0],
                State.Mode == Mp750Static ? State.Speed : 0));

        /// <summary>
        /// Hand-back frames are written without reading answers.
        /// </summary>
        protected override bool SendHandBack(IHidReportChannel io) => WriteAll(io, HandBackFrames);

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            Owe();
            if (io == null || !io.WriteOutput(PictureFrame(lights, colors), AnswerMs)) return HidLightingPaint.Failed;
            return HidLightingPaint.Sent;
        }
    }

    internal sealed partial class SoftwareModeSession : Session
    {
        readonly bool _desk;
        bool _on;

        public SoftwareModeSession(bool desk)
        {
            _desk = desk;
            // The desk's hand-back turns control off on both sides; the monitor's turns software
            // mode off.
            SetHandBack(desk
                ? [Gd160ControlMode(1, false), Gd160ControlMode(2, false)]
                : [MonitorSoftwareMode(false)]);
        }

        /// <summary>
        /// The "on" counterparts of the hand-back frames.
        /// </summary>
        internal byte[][] OnFrames => _desk
            ? [Gd160ControlMode(1, true), Gd160ControlMode(2, true)]
            : [MonitorSoftwareMode(true)];

        protected override bool SendHandBack(IHidReportChannel io) => WriteAll(io, HandBackFrames);

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            Owe();
            // Passes true on the first paint since start or since a successful hand-back.
            if (!WriteAll(io, PictureFrames(lights, colors, !_on))) return HidLightingPaint.Failed;
            _on = true;
            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            bool sent = base.HandBack(io, wait);
            // Only a successful hand-back makes the next paint a first paint again.
            if (sent) _on = false;
            return sent;
        }
    }

    /// <summary>
    /// Sets no hand-back and never calls Owe, so its HandBack sends nothing and returns true.
    /// </summary>
    internal sealed class GpuSession : Session
    {
        readonly bool _r6900;

        public GpuSession(bool r6900) => _r6900 = r6900;

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // One colour from address 0; each frame is tagged whether an answer is read for it.
            foreach (var (frame, answered) in GpuFrames(ByAddress(lights, colors, 1)[0], _r6900))
            {
                // Tagged frames go through Exchange, where any non-failing read passes; the others
                // are only written.
                if (answered ? Exchange(io, frame, false, ReadMs) == null : io == null || !io.WriteOutput(frame, AnswerMs))
                    return HidLightingPaint.Failed;
            }
            return HidLightingPaint.Sent;
        }
    }

    internal sealed class RgbcSession : Session
    {
        public RgbcSession(RgbcState state)
        {
            State = state;
            // The hand-back restores the four port colours and then the read mode.
            SetHandBack(RgbcHandBack(state));
        }

        public RgbcState State { get; }

        internal static byte[][] PictureFrames(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // Four zone colours from addresses 0 to 3, unset zones black.
            var ports = ByAddress(lights, colors, 4);
            return RgbcDirect(ports[0], ports[1], ports[2], ports[3]);
        }

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            Owe();
            // Each of the eight frames waits for an answer, but an empty answer still counts.
            return ExchangeAll(io, PictureFrames(lights, colors), false) ? HidLightingPaint.Sent : HidLightingPaint.Failed;
        }
    }

    internal sealed class KeyboardSession : Session
    {
        readonly ushort _productId;
        readonly LightMap _map;

        public KeyboardSession(ushort productId, bool v1, KeyboardLayout region, byte? profile)
        {
            _productId = productId;
            V1 = v1;
            Region = region;
            Profile = profile;
            // A non-ANSI region rebuilds the light map for that region; for ANSI, or when no
            // layout exists, _map stays null.
            if (region != KeyboardLayout.AnsiQwerty)
            {
                var lights = KeyboardLights(productId, region);
                if (lights != null)
                    _map = new LightMap(lights, "OpenRGB CMKeyboardDevices.cpp") { Product = Product(productId) };
            }
            var handBack = new List<byte[]>(2);
            // The profile is restored first when it was read, then firmware control is returned.
            if (profile is { } active) handBack.Add(ActiveProfile(active));
            handBack.Add(ControlMode(FirmwareControl));
            SetHandBack([.. handBack]);
        }

        public bool V1 { get; }
        public KeyboardLayout Region { get; }
        public byte? Profile { get; }
        public override LightMap Map => _map;

        internal List<byte[]> PictureFrames(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // Keyboard colours indexed by key value, up to 255 slots.
            var map = ByAddress(lights, colors, MaxLeds);
            var frames = new List<byte[]>();
            // V1 sends manual mode plus eight colour reports; V2 sends manual mode, V2Initialize,
            // the colour frames and then V2Apply.
            if (V1)
            {
                frames.Add(ControlMode(V1Manual));
                frames.AddRange(V1ColorFrames(map));
            }
            else
            {
                frames.Add(ControlMode(V2Manual));
                frames.AddRange(V2Initialize(_productId));
                frames.AddRange(V2ColorFrames(map));
                frames.Add(V2Apply());
            }
            return frames;
        }

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            Owe();
            // Keyboard frames require answers: each waits up to a second and an empty answer fails
            // the paint.
            return ExchangeAll(io, PictureFrames(lights, colors), true) ? HidLightingPaint.Sent : HidLightingPaint.Failed;
        }
    }

    internal sealed partial class Mk850Session : Session
    {
        /// <summary>
        /// Set before the first profile and apply commands, so a failed start is not retried on
        /// later paints.
        /// </summary>
        bool _started;

        /// <summary>
        /// Nine reports of 20 LEDs from the 180-slot map; report n carries LEDs 20(n−1) to 20n−1 at
        /// bytes 5 to 64, e.g. report 3 covers 40 to 59.
        /// </summary>
        internal static List<byte[]> ColorReports(int[] map)
        {
            var reports = new List<byte[]>(Mk850Reports);
            for (int report = 1; report <= Mk850Reports; report++)
            {
                var frame = Packet([0x56, 0x83, (byte)report, 0x00]);
                int at = 5;
                for (int led = (report - 1) * 20; led < report * 20; led++)
                {
                    frame[at++] = R(map[led]);
                    frame[at++] = G(map[led]);
                    frame[at++] = B(map[led]);
                }
                reports.Add(frame);
            }
            return reports;
        }

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            Owe();
            if (!_started)
            {
                _started = true;
                // The first paint selects profile 5 and applies it, each waiting only 3 ms for an
                // answer.
                if (Exchange(io, ActiveProfile(Mk850Profile), false, Mk850CommitMs) == null) return HidLightingPaint.Failed;
                if (Exchange(io, V2Apply(), false, Mk850CommitMs) == null) return HidLightingPaint.Failed;
            }
            // Colour reports wait ReadMs each; an apply follows every frame so the colours take
            // effect.
            if (!ExchangeAll(io, ColorReports(ByAddress(lights, colors, Mk850Slots)), false)) return HidLightingPaint.Failed;
            return Exchange(io, V2Apply(), false, Mk850CommitMs) != null ? HidLightingPaint.Sent : HidLightingPaint.Failed;
        }
    }

    internal sealed class MouseSession : Session
    {
        readonly bool _mm530;
        bool _custom;

        public MouseSession(bool mm530, byte[][] handBack)
        {
            _mm530 = mm530;
            SetHandBack(handBack);
        }

        internal List<byte[]> PictureFrames(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors, bool enter)
        {
            // Three zone slots; the MM530 uses all three, other mice send zone 0, a black middle
            // slot, and the logo from address 1.
            var zones = ByAddress(lights, colors, 3);
            var frames = new List<byte[]>();
            // The custom-mode setup (zones, parameters, apply) is sent only on the first
            // successful paint.
            if (enter)
            {
                frames.Add(MmUsingZones(MmCustom));
                frames.Add(MmCustomParameters(_mm530 ? Mm5xxCommand : Mm7xxCommand));
                frames.Add(MmApply(MmCustom));
            }
            frames.Add(_mm530 ? MmColors(true, zones[0], zones[1], zones[2]) : MmColors(false, zones[0], 0, zones[1]));
            return frames;
        }

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            Owe();
            if (!ExchangeAll(io, PictureFrames(lights, colors, !_custom), false)) return HidLightingPaint.Failed;
            // Set only after every frame succeeded, so a failed first paint repeats the setup.
            _custom = true;
            return HidLightingPaint.Sent;
        }
    }

    internal sealed class Mm711Session : Session
    {
        public Mm711Session(byte[][] handBack) => SetHandBack(handBack);

        internal static List<byte[]> PictureFrames(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            var zones = ByAddress(lights, colors, 2);
            // Every paint re-initialises, sets both colours and applies custom mode.
            return [MmInit(), Mm711Colors(zones[0], zones[1]), MmApply(MmCustom)];
        }

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            Owe();
            return ExchangeAll(io, PictureFrames(lights, colors), false) ? HidLightingPaint.Sent : HidLightingPaint.Failed;
        }
    }

    internal sealed class Mm712Session : Session
    {
        public Mm712Session(byte[][] handBack) => SetHandBack(handBack);

        protected override bool SendHandBack(IHidReportChannel io)
        {
            var frames = HandBackFrames;
            // The first hand-back frame is written without waiting; each later frame is exchanged.
            // At least one frame is needed.
            if (io == null || !io.WriteOutput(frames[0], AnswerMs)) return false;
            for (int i = 1; i < frames.Length; i++)
                if (Exchange(io, frames[i], false, ReadMs) == null) return false;
            return true;
        }

        internal static List<byte[]> PictureFrames(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
            => [Mm712Direct(true), Mm712Color(ByAddress(lights, colors, 1)[0])];

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            Owe();
            // Paint frames are written without reading answers.
            return WriteAll(io, PictureFrames(lights, colors)) ? HidLightingPaint.Sent : HidLightingPaint.Failed;
        }
    }
}
