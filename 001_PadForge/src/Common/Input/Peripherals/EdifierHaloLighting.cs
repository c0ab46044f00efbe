/*
 * Drives the two light zones of Edifier HALO devices over 64-byte HID output reports. Match
 * accepts a registered collection whose output reports can hold a full packet, and it gets the
 * model from the model cache. Each session remembers the colour it last sent to each zone and
 * writes a zone only when that colour changes. The ambient zone is sent as a power-on packet
 * followed by its colour packet, and nothing is restored on hand back.
 */
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

// Edifier HALO, after OpenRGB EdifierHaloController. Two zones, each takes its own packet: ambient on command 0x6B after a power-on packet, screen on 0xEF. Every packet ends in a byte sum of its header and payload.
internal sealed class EdifierHaloLighting : IHidLightingFamily
{
    public static readonly EdifierHaloLighting Instance = new();
    internal const string OpenRgbFamily = "EdifierHaloController";
    internal const int PacketSize = 64;
    internal const byte ReportId = 0x2E;
    internal const byte AmbientCommand = 0x6B;
    internal const byte ScreenCommand = 0xEF;
    internal const byte StaticEffect = 3;
    internal const byte Brightness = 60;
    internal const byte Speed = 1;

    public string Name => "Edifier";

    public HidLightingModel Match(HidCollectionInfo collection)
    {
        var registration = LightReports.Registered(OpenRgbFamily, collection);
        if (registration == null) return null;
        if (collection.OutputReportLength < PacketSize) return null;
        // The cache gets the registration name and a factory that builds the model from the
        // registration's name, vendor id and product id.
        return _models.Get(registration.Name, () => Model(registration.Name, (ushort)registration.VendorId, (ushort)registration.ProductId));
    }

    internal static IReadOnlyList<LightInfo> Lights()
        => [new(0, LightKind.Zone, 0, LightKeySource.None) { Zone = 1 }, new(1, LightKind.Zone, 0, LightKeySource.None) { Zone = 2 }];

    private static HidLightingModel Model(string name, ushort vendorId, ushort productId) => new()
    {
        Family = Instance,
        Name = name,
        Map = new LightMap(Lights(), "OpenRGB RGBController_EdifierHaloPixelbarAmbient.cpp, RGBController_EdifierHaloPixelbarScreen.cpp")
        {
            Product = $"edifier:{vendorId:X4}:{productId:X4}",
        },
        HoldMs = 150,
        RepaintMs = 500,
        Begin = (_, _) => new Session(),
    };

    internal static byte[] Packet(byte command, params byte[] payload)
    {
        var bytes = new byte[PacketSize];
        bytes[0] = ReportId;
        bytes[1] = 0xAA;
        bytes[2] = 0xEC;
        bytes[3] = command;
        // The payload length goes big-endian into bytes 4–5 and the payload starts at byte 6. A
        // payload must be at most 57 bytes so that the checksum at 6 plus its length stays inside
        // the 64-byte packet.
        bytes[4] = (byte)(payload.Length >> 8);
        bytes[5] = (byte)payload.Length;
        Array.Copy(payload, 0, bytes, 6, payload.Length);
        var sum = 0;
        // The sum skips the report id and keeps only its low byte. Screen(0xFF0000) adds 0xAA,
        // 0xEC, 0xEF, 0, 4, 3, 255, 0 and 0 to 907, so the last byte is 139.
        for (var i = 1; i < 6 + payload.Length; i++) sum += bytes[i];
        bytes[6 + payload.Length] = (byte)sum;
        return bytes;
    }

    internal static byte[] PowerOn() => Packet(AmbientCommand, 0, 0, 0, 0, 1, 255, 255);

    /// <summary>
    /// After the two leading payload bytes come red, green, blue, brightness 60 and speed 1.
    /// </summary>
    internal static byte[] Ambient(int rgb) => Packet(AmbientCommand, 19, 3, LightReports.Red(rgb), LightReports.Green(rgb), LightReports.Blue(rgb), Brightness, Speed);

    internal static byte[] Screen(int rgb) => Packet(ScreenCommand, 3, LightReports.Red(rgb), LightReports.Green(rgb), LightReports.Blue(rgb));

    private readonly KeyboardLedNames.ModelCache _models = new();

    internal sealed class Session : HidLightingSession
    {
        private int? _ambient;
        private int? _screen;

        public override bool Feature => false;

        public override byte[][] CrashFrames => [];

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            if (io == null) return HidLightingPaint.Failed;
            var zones = KeyboardLedNames.ByAddress(lights, colors, 2);
            // Both caches start null, so the first paint sends both zones. After that, an
            // unchanged zone costs no write.
            if (_ambient != zones[0])
            {
                // A new ambient colour always goes out with a power-on packet ahead of it.
                if (!io.WriteOutput(EdifierHaloLighting.PowerOn(), 1000) || !io.WriteOutput(EdifierHaloLighting.Ambient(zones[0]), 1000)) return Fail();
                _ambient = zones[0];
            }
            if (_screen != zones[1])
            {
                if (!io.WriteOutput(EdifierHaloLighting.Screen(zones[1]), 1000)) return Fail();
                _screen = zones[1];
            }
            return HidLightingPaint.Sent;
        }

        private HidLightingPaint Fail()
        {
            // No cache past a write that did not go through.
            _ambient = _screen = null;
            return HidLightingPaint.Failed;
        }

        /// <summary>
        /// Nothing is restored, in line with the empty CrashFrames.
        /// </summary>
        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }
}
