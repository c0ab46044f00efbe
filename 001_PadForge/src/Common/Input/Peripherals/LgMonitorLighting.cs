using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The LG monitor LED strip, ported from OpenRGB's
/// RGBController_LGMonitor.cpp. Three 65 byte output reports, sent in order,
/// carry the 48 LED direct picture. Power and the direct mode are sent once
/// per session, before the first picture. Hand back restores nothing.
/// Lighting only.
/// </summary>
internal sealed class LgMonitorLighting : IHidLightingFamily
{
    internal const string OpenRgbFamily = "LGMonitorController";
    internal const ushort VendorId = 0x043E;

    internal const int Leds = 48;
    internal const int PacketSize = 65;
    internal const byte Start1 = 0x53;
    internal const byte Start2 = 0x43;
    internal const byte End1 = 0x45;
    internal const byte End2 = 0x44;
    internal const byte SetPowerState = 0xCF;
    internal const byte SetMode = 0xCA;
    internal const byte DirectCtl = 0xC1;
    internal const byte PowerOn = 0x01;
    internal const byte ModeCtl = 0x03;
    internal const byte DirectMode = 0x08;

    /// <summary>The picture is resent this often to keep it showing.</summary>
    internal const int KeepAliveMs = 500;
    internal const int RepaintMs = 50;
    internal const ushort Ultragear27 = 0x9A8A;
    internal const ushort Ultragear38 = 0x9A57;

    private readonly KeyboardLedNames.ModelCache _models = new();

    public static readonly LgMonitorLighting Instance = new();

    public string Name => "LG Monitor";

    /// <summary>
    /// The 38 inch monitor's vendor collection on interface 0 is matched under
    /// the 27 inch identity, which names the LED channel in the registrations.
    /// </summary>
    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        if (collection is null || collection.VendorId != VendorId)
        {
            return null;
        }

        bool ultragear38 = collection.ProductId == Ultragear38;
        // The 38 inch unit's collection on interface 0 with usage page 0xFF00 is looked up as the
        // 27 inch product on interface 1, usage page 0xFF01. Only this lookup copy changes; the
        // model keeps the real product id.
        bool channel = ultragear38
            && collection.UsagePage == 0xFF00
            && OpenRgbRegistrations.InterfaceOf(collection, OpenRgbRegistrations.BusOf(collection)) == 0;
        HidCollectionInfo match = channel
            ? collection with { ProductId = Ultragear27, InterfaceNumber = 1, UsagePage = 0xFF01 }
            : collection;
        var matched = OpenRgbRegistrations.Match(OpenRgbFamily, match);
        if (matched.Count == 0) return null;

        // The 38 inch name is used for any match of that product, whether its lookup was rewritten
        // or not.
        string name = ultragear38 ? "LG UltraGear 38GL950G" : matched[0].Name;
        // Models are cached by name, so the product id in the map's key is the one seen first for
        // that name.
        return _models.Get(name, () => Model(name, collection.ProductId));
    }

    private static HidLightingModel Model(string name, ushort productId) => new()
    {
        Family = Instance,
        Name = name,
        Map = new LightMap(Lights(), "OpenRGB RGBController_LGMonitor.cpp")
        {
            Product = $"lg:{VendorId:X4}:{productId:X4}",
        },
        RepaintMs = RepaintMs,
        KeepAliveMs = KeepAliveMs,
        KeepAliveIdleMs = KeepAliveMs,
        Begin = (io, _) => io is null ? null : new Session(),
    };

    /// <summary>The bytewise XOR of the bytes from start up to end.</summary>
    internal static byte Crc(byte[] data, int start, int end)
    {
        byte crc = 0;
        for (int i = start; i < end; i++)
        {
            crc ^= data[i];
        }
        return crc;
    }

    private static byte[] Command(byte command, byte value1, byte value2)
    {
        // Byte 0 stays zero as the report id, and the command starts at byte 1.
        var report = new byte[PacketSize];
        report[0x01] = Start1;
        report[0x02] = Start2;
        report[0x03] = command;
        report[0x04] = 0x02;
        report[0x05] = 0x02;
        report[0x06] = value1;
        report[0x07] = value2;
        // The check byte covers bytes 1 to 7: both start markers, the command, the two fixed 0x02
        // bytes and both values.
        report[0x08] = Crc(report, 0x01, 0x08);
        report[0x09] = End1;
        report[0x0A] = End2;
        return report;
    }

    /// <summary>Power on, then the direct mode.</summary>
    internal static byte[] TurnOnFrame() => Command(SetPowerState, PowerOn, 0);

    internal static byte[] DirectModeFrame() => Command(SetMode, ModeCtl, DirectMode);

    /// <summary>A channel byte, never below one.</summary>
    internal static byte Channel(int value) => (byte)Math.Max(value & 0xFF, 1);

    /// <summary>
    /// The three reports of a direct picture: the header, red, green and blue
    /// per LED, the XOR of every byte before it and the end marker, split into
    /// 64 byte pieces.
    /// </summary>
    internal static byte[][] DirectFrames(IReadOnlyList<int>? colors)
    {
        // 192 bytes is three 64 byte pieces. The picture fills 153 of them (6 header, 144 color,
        // check, two end bytes), and the rest stay zero.
        var data = new byte[192];
        int i = 0;
        data[i++] = Start1;
        data[i++] = Start2;
        data[i++] = DirectCtl;
        data[i++] = 0x02;
        // The length byte is 3 * 48 + 1 = 145.
        data[i++] = (byte)(3 * Leds + 1);
        data[i++] = 0x00;
        for (int led = 0; led < Leds; led++)
        {
            // Missing colors, or a null list, paint the LED black (sent as 1, 1, 1).
            int color = colors is not null && led < colors.Count ? colors[led] : 0;
            data[i++] = Channel(color >> 16);
            data[i++] = Channel(color >> 8);
            data[i++] = Channel(color);
        }
        // Here i is 150, so the check covers the header and all 144 color bytes.
        data[i] = Crc(data, 0, i);
        i++;
        data[i++] = End1;
        data[i] = End2;

        var parts = new byte[3][];
        for (int p = 0; p < 3; p++)
        {
            parts[p] = new byte[PacketSize];
            // Each piece lands at byte 1 of its report, which leaves byte 0 as the zero report id.
            Array.Copy(data, 0x40 * p, parts[p], 0x01, 0x40);
        }
        return parts;
    }

    internal static IReadOnlyList<LightInfo> Lights()
    {
        var lights = new LightInfo[Leds];
        for (int i = 0; i < Leds; i++)
        {
            lights[i] = new LightInfo(i, LightKind.Edge);
        }
        return lights;
    }

    internal sealed class Session : HidLightingSession
    {
        private bool _on;
        private bool _direct;

        public override bool Feature => false;

        /// <summary>Nothing is read back, so there is nothing to restore.</summary>
        public override byte[][] CrashFrames => Array.Empty<byte[]>();

        public override HidLightingPaint Paint(
            IHidReportChannel? io,
            Action<int> wait,
            IReadOnlyList<LightInfo>? lights,
            IReadOnlyList<int>? colors)
        {
            if (io is null)
            {
                return HidLightingPaint.Failed;
            }
            // Each flag is set only after its write succeeds, so a failed write is retried on the
            // next paint, before any picture goes out.
            if (!_on)
            {
                if (!io.WriteOutput(TurnOnFrame()))
                {
                    return HidLightingPaint.Failed;
                }
                _on = true;
            }
            if (!_direct)
            {
                if (!io.WriteOutput(DirectModeFrame()))
                {
                    return HidLightingPaint.Failed;
                }
                _direct = true;
            }
            // All three pieces go out on every paint; a failure part way leaves the rest unsent
            // until the next paint.
            foreach (var frame in DirectFrames(KeyboardLedNames.ByAddress(lights, colors, Leds)))
            {
                if (!io.WriteOutput(frame))
                {
                    return HidLightingPaint.Failed;
                }
            }
            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }
}
