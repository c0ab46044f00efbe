using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// An AOC mousemat's single strip, by address. One 32-byte feature report per paint.
/// </summary>
/// <remarks>
/// The frame sets static single colour at brightness 3 and speed 2. <c>HandBack</c> sends
/// nothing.
/// </remarks>
sealed class AocMousematLighting : IHidLightingFamily
{
    internal const string OpenRgbFamily = "AOCMousematController";
    internal const ushort VendorId = 0x3938;
    internal const int ReportSize = 32;

    /// <summary>Mat <c>MODE_COLORS_STATIC_SINGLE</c> is 0.</summary>
    internal const byte StaticSingleColor = 0x00;

    /// <summary>The top of AOC's 0 to 3 brightness scale.</summary>
    internal const byte BrightnessHigh = 3;
    internal const byte SpeedMedium = 2;
    internal const byte Clockwise = 0x00;

    public static readonly AocMousematLighting Instance = new();

    readonly KeyboardLedNames.ModelCache _models = new();

    public string Name => "AOC mousepads";

    public HidLightingModel Match(HidCollectionInfo collection)
    {
        if (collection is null || collection.VendorId != VendorId)
            return null;

        var regs = HidFamilies.OpenRgbRegistrations.Match(OpenRgbFamily, collection);
        if (regs.Count == 0)
            return null;

        // The colour frame is a 32-byte feature report.
        if (collection.FeatureReportLength < ReportSize)
            return null;

        return _models.Get(regs[0].Name + collection.ProductId, () => Model(regs[0].Name, collection.ProductId));
    }

    internal static IReadOnlyList<LightInfo> Lights() => new[]
    {
        new LightInfo(0, LightKind.Edge, 0),
    };

    static HidLightingModel Model(string name, ushort productId) => new()
    {
        Family = Instance,
        Name = name,
        Map = new LightMap(Lights(), "OpenRGB RGBController_AOCMousemat.cpp")
        {
            Product = $"aocmat:{VendorId:X4}:{productId:X4}",
        },
        RepaintMs = RepaintMs,
        Begin = (io, _) => io is null ? null : new Session(),
    };

    const int RepaintMs = 50;

    /// <summary>
    /// One colour application: the report size, brightness, speed and direction, then the mode
    /// and the single colour, a fixed table of seven colours and two trailing 50s.
    /// </summary>
    internal static byte[] Frame(byte mode, byte brightness, byte speed, byte direction, int rgb)
    {
        // The literal is exactly 32 bytes long, and its first byte is ReportSize itself. The
        // placeholder zeros at 6 to 8 are overwritten by the colour below.
        var packet = new byte[]
        {
            ReportSize, brightness, speed, direction,
            0x01, mode, 0x00, 0x00, 0x00,
            0xFF, 0x00, 0x00, // red
            0xFF, 0x3F, 0x00, // orange
            0xFF, 0xFF, 0x00, // yellow
            0x00, 0xFF, 0x00, // green
            0x00, 0x00, 0xFF, // blue
            0x00, 0xFF, 0xFF, // cyan
            0xFF, 0x00, 0xFF, // magenta
            0x32, 0x32,
        };
        packet[6] = (byte)(rgb >> 16);
        packet[7] = (byte)(rgb >> 8);
        packet[8] = (byte)rgb;
        return packet;
    }

    /// <summary>Static single colour at top brightness, medium speed, clockwise.</summary>
    internal static byte[] Direct(int rgb) =>
        Frame(StaticSingleColor, BrightnessHigh, SpeedMedium, Clockwise, rgb);

    internal sealed class Session : HidLightingSession
    {
        public override bool Feature => true;
        public override byte[][] CrashFrames => System.Array.Empty<byte[]>();

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // Only the first colour is used, masked to 24 bits. The light list is ignored, and a
            // null or empty colour list paints black.
            int rgb = colors is { Count: > 0 } ? colors[0] & 0xFFFFFF : 0;
            if (!io.SetFeature(Direct(rgb)))
                return HidLightingPaint.Failed;

            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }
}
