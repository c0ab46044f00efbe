/*
 * Matches Gigabyte Aorus mice by vendor id, OpenRGB registration and an eight-byte feature report,
 * caching one model per registration name and product id. Each Session sends a Static mode frame
 * on its first successful paint, then a direct color frame on every paint, both built from
 * colors[0].
 */
using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

// Gigabyte Aorus mice: one zone, eight-byte feature reports. A hardware mode frame (0xCC) selects
// Static once per session, then every paint sends a direct color frame (0xCD).
internal sealed class GigabyteAorusMouseLighting : IHidLightingFamily
{
    public static readonly GigabyteAorusMouseLighting Instance = new();
    public string Name => "Gigabyte Aorus mice";

    internal const string OpenRgbFamily = "GigabyteAorusMouseController";
    internal const ushort VendorId = 0x1044;
    internal const int ReportSize = 8;
    internal const byte DirectCommand = 0xCD, HardwareCommand = 0xCC;
    internal const byte StaticMode = 0x01, BrightnessMax = 0x64;
    /// <summary>
    /// Keyed by the registration name followed by the product id, so the same product under another
    /// name gets its own model.
    /// </summary>
    private readonly PadForge.Common.Input.Peripherals.HidFamilies.KeyboardLedNames.ModelCache _models = new();

    public HidLightingModel Match(HidCollectionInfo collection)
    {
        if (collection == null || collection.VendorId != VendorId) return null;
        var registrations = OpenRgbRegistrations.Match(OpenRgbFamily, collection);
        if (registrations.Count == 0) return null;
        if (collection.FeatureReportLength < ReportSize) return null;
        ushort pid = collection.ProductId;
        return _models.Get($"{registrations[0].Name}{pid}", () => Model(registrations[0].Name, pid));
    }

    /// <summary>
    /// Repaints every 50 with no HoldMs set; Begin yields no session when there is no channel.
    /// </summary>
    private static HidLightingModel Model(string name, ushort productId) => new()
    {
        Family = Instance,
        Name = name,
        Map = new LightMap(Lights(), "OpenRGB RGBController_GigabyteAorusMouse.cpp") { Product = $"aorusmouse:{VendorId:X4}:{productId:X4}" },
        RepaintMs = 50,
        Programs = VendorPrograms.GigabyteMice,
        Begin = (io, _) => io != null ? new Session() : null
    };

    internal sealed class Session : HidLightingSession
    {
        /// <summary>
        /// Per-session flag set only after the device accepts the mode frame, so a failed first
        /// attempt retries the mode frame on the next paint.
        /// </summary>
        private bool _selected;
        public override bool Feature => true;
        public override byte[][] CrashFrames => [];

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // Only colors[0] is used, masked to 24 bits; null or empty colors paint black.
            int rgb = colors is { Count: > 0 } ? colors[0] & 0xFFFFFF : 0;
            if (!_selected)
            {
                if (!io.SetFeature(ModeFrame(rgb, StaticMode, BrightnessMax, 0)))
                    return HidLightingPaint.Failed;
                _selected = true;
            }
            return io.SetFeature(DirectFrame(rgb)) ? HidLightingPaint.Sent : HidLightingPaint.Failed;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }

    internal static IReadOnlyList<LightInfo> Lights()
        => [new LightInfo(0, LightKind.Zone) { Zone = 1 }];
    /// <summary>
    /// Command byte first, then mode, brightness, RGB, speed and a zero pad; no report id byte
    /// precedes it.
    /// </summary>
    internal static byte[] ModeFrame(int rgb, byte mode, byte brightness, byte speed)
        => new[] { HardwareCommand, mode, brightness, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, speed, (byte)0 };
    /// <summary>
    /// Direct color frame with RGB in bytes 2..4 and every other byte after the command zero.
    /// </summary>
    internal static byte[] DirectFrame(int rgb)
        => new[] { DirectCommand, (byte)0, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, (byte)0, (byte)0, (byte)0 };
}
