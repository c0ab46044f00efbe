/*
 * Matches Holtek-vendor collections whose first OpenRGB registration comes from either the A070
 * mouse or the A1FA mat detector, and whose feature report fits that device's frame. The family
 * keeps one model per kind, built from the first matching collection, each with a single light.
 * Each paint reduces the input to one color and sends it in one feature frame: eight bytes for the
 * mouse, or nine for the mat with a fixed brightness.
 */
using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

// Holtek families: the A070 mouse's eight-byte and the A1FA mat's nine-byte feature frames.
// Both are one static-color zone behind HOLTEK_VID.
internal sealed class HoltekLighting : IHidLightingFamily
{
    public static readonly HoltekLighting Instance = new();
    public string Name => "Holtek";

    internal const string OpenRgbFamily = "HoltekController";
    internal const ushort HoltekVid = 0x04D9;
    internal const string MouseDetector = "DetectHoltekA070Controllers";
    internal const string MatDetector = "DetectHoltekA1FAControllers";
    internal const int MouseReportSize = 8, MatReportSize = 9;
    internal const byte MatBrightness = 32;
    internal const int MouseRepaintMs = 50, MatHoldMs = 150, MatRepaintMs = 500;

    /// <summary>
    /// Built lazily under _gate; the name and product id of the first collection of each kind stick
    /// for all later matches of that kind.
    /// </summary>
    private HidLightingModel _mouse, _mat;
    private readonly object _gate = new();

    public HidLightingModel Match(HidCollectionInfo collection)
    {
        if (collection == null || collection.VendorId != HoltekVid) return null;
        var registrations = OpenRgbRegistrations.Match(OpenRgbFamily, collection);
        if (registrations.Count == 0) return null;
        var registration = registrations[0];
        bool mat = registration.Detector == MatDetector;
        // Registrations from any other detector of this family are ignored.
        if (!mat && registration.Detector != MouseDetector) return null;
        int size = mat ? MatReportSize : MouseReportSize;
        if (collection.FeatureReportLength < size) return null;
        lock (_gate)
        {
            if (!mat) return _mouse ??= Model(registration.Name, collection.ProductId, false);
            return _mat ??= Model(registration.Name, collection.ProductId, true);
        }
    }

    /// <summary>
    /// Only the mat gets a hold time; the mouse repaints every 50 and the mat every 500.
    /// </summary>
    internal static HidLightingModel Model(string name, ushort productId, bool mat) => new()
    {
        Family = Instance,
        Name = name,
        Map = new LightMap(SinowealthLighting.OneLight(), mat ? "OpenRGB RGBController_HoltekA1FA.cpp" : "OpenRGB RGBController_HoltekA070.cpp")
            { Product = $"holtek:{HoltekVid:X4}:{productId:X4}" },
        HoldMs = mat ? MatHoldMs : 0,
        RepaintMs = mat ? MatRepaintMs : MouseRepaintMs,
        Begin = (io, wait) => io != null ? new Session(mat) : null
    };

    internal sealed class Session(bool mat) : HidLightingSession
    {
        public bool Mat { get; } = mat;
        public override bool Feature => true;
        public override byte[][] CrashFrames => [];
        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            if (io == null) return HidLightingPaint.Failed;
            // Reduces the lights and colors to one color through KeyboardLedNames.ByAddress with a
            // count of 1, then uses its first entry.
            int rgb = KeyboardLedNames.ByAddress(lights, colors, 1)[0];
            return io.SetFeature(Mat ? MatFrame(rgb) : MouseFrame(rgb))
                ? HidLightingPaint.Sent : HidLightingPaint.Failed;
        }
        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }

    /// <summary>
    /// RGB sits at bytes 3..5 after a fixed three-byte header, and the last two bytes stay zero.
    /// </summary>
    internal static byte[] MouseFrame(int rgb)
        => new byte[] { 0x07, 0x0A, 0x00, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 0x00, 0x00 };
    /// <summary>
    /// Byte 0 stays zero, MatBrightness sits at byte 3 and RGB fills the last three bytes.
    /// </summary>
    internal static byte[] MatFrame(int rgb)
        => new byte[] { 0x00, 0x08, 0x00, MatBrightness, 0x00, 0x00, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb };
}
