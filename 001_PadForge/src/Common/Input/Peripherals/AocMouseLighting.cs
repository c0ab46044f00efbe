using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// An AOC mouse's two LEDs, by address. One 60-byte feature report per paint.
/// </summary>
/// <remarks>
/// The frame sets static single colour at brightness 3 and speed 2, with the logo and wheel
/// colours in it. <c>HandBack</c> sends nothing.
/// </remarks>
sealed class AocMouseLighting : IHidLightingFamily
{
    internal const string OpenRgbFamily = "AOCMouseController";
    internal const ushort VendorId = 0x3938;
    internal const int ReportSize = 60;

    /// <summary>Mouse <c>MODE_COLORS_STATIC_SINGLE</c> is 0.</summary>
    internal const byte StaticSingleColor = 0x00;

    /// <summary>The top of AOC's 0 to 3 brightness scale.</summary>
    internal const byte BrightnessHigh = 3;
    internal const byte SpeedMedium = 2;
    internal const byte Clockwise = 0x00;

    /// <summary>The repaint interval.</summary>
    internal const int RepaintMs = 50;

    public static readonly AocMouseLighting Instance = new();

    readonly KeyboardLedNames.ModelCache _models = new();

    public string Name => "AOC mice";

    public HidLightingModel Match(HidCollectionInfo collection)
    {
        if (collection is null || collection.VendorId != VendorId)
            return null;

        var regs = HidFamilies.OpenRgbRegistrations.Match(OpenRgbFamily, collection);
        if (regs.Count == 0)
            return null;

        // The colour frame is a 60-byte feature report.
        if (collection.FeatureReportLength < ReportSize)
            return null;

        // The cache key joins the registration name with the decimal product id.
        return _models.Get(regs[0].Name + collection.ProductId, () => Model(regs[0].Name, collection.ProductId));
    }

    /// <summary>
    /// The logo at address 0 and the wheel at address 1, in zone 1.
    /// </summary>
    internal static IReadOnlyList<LightInfo> Lights() => new[]
    {
        new LightInfo(0, LightKind.Logo, 0),
        new LightInfo(1, LightKind.Zone, 0) { Zone = 1 },
    };

    static HidLightingModel Model(string name, ushort productId) => new()
    {
        Family = Instance,
        Name = name,
        Map = new LightMap(Lights(), "OpenRGB RGBController_AOCMouse.cpp")
        {
            Product = $"aocmouse:{VendorId:X4}:{productId:X4}",
        },
        RepaintMs = RepaintMs,
        Begin = (io, _) => io is null ? null : new Session(),
    };

    /// <summary>
    /// One colour application: the header, mode, speed, brightness and direction, a fixed colour
    /// table, then the logo colour at 51 and the wheel colour at 54, and 50 twice at the end.
    /// </summary>
    internal static byte[] Frame(byte mode, byte brightness, byte speed, byte direction, int logo, int wheel)
    {
        // The literal is exactly 60 bytes long. Adding or removing a byte shifts the colour
        // offsets 51 and 54 and breaks the match with ReportSize. The last two bytes are
        // RepaintMs, so changing the repaint interval also changes the frame.
        var packet = new byte[]
        {
            0x20, 0x03, 0x01,
            mode, speed, brightness, direction,
            0x01, 0x02, 0xFF, 0x00, 0x00,
            0x00, 0x01, 0x03, 0xFF, 0x7F, 0x00,
            0x00, 0x01, 0x04, 0x00, 0x00, 0xFF,
            0x00, 0x01, 0x05, 0x00, 0xFF, 0x00,
            0x00, 0x01, 0x06, 0xFF, 0x00, 0xFF,
            0x00, 0x01, 0x07, 0xFF, 0xFF, 0x00,
            0x00, 0x00,
            0x0A, 0x0A, 0x00, 0x00, 0x14, 0x08,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            RepaintMs, RepaintMs,
        };
        // The logo takes bytes 51 to 53 and the wheel bytes 54 to 56. Byte 50 and byte 57 stay
        // zero.
        packet[51] = (byte)(logo >> 16);
        packet[52] = (byte)(logo >> 8);
        packet[53] = (byte)logo;
        packet[54] = (byte)(wheel >> 16);
        packet[55] = (byte)(wheel >> 8);
        packet[56] = (byte)wheel;
        return packet;
    }

    /// <summary>One application of whatever the two LEDs are told, static single.</summary>
    internal static byte[] Direct(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        // Only addresses 0 (logo) and 1 (wheel) are looked up.
        var bgr = KeyboardLedNames.ByAddress(lights, colors, 2);
        return Frame(StaticSingleColor, BrightnessHigh, SpeedMedium, Clockwise, bgr[0], bgr[1]);
    }

    internal sealed class Session : HidLightingSession
    {
        public override bool Feature => true;
        public override byte[][] CrashFrames => System.Array.Empty<byte[]>();

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // No wait follows. Each paint is a single feature report, and the repaint interval
            // spaces them.
            if (!io.SetFeature(Direct(lights, colors)))
                return HidLightingPaint.Failed;

            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }
}
