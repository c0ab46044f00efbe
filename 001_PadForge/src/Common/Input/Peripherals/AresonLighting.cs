using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Every Areson device's one zone, by address. All devices of the OpenRGB
/// <c>AresonController</c> family share the report format; which device a report goes to is the
/// transport's job, not the packet's.
/// </summary>
/// <remarks>
/// <para>The colour is written red, green, blue in a 17-byte feature report with static mode and
/// full brightness.</para>
/// <para><c>HandBack</c> sends nothing.</para>
/// </remarks>
sealed class AresonLighting : IHidLightingFamily
{
    internal const string OpenRgbFamily = "AresonController";
    internal const ushort AresonVid = 9639;
    internal const int ReportSize = 17;
    internal const byte ReportId = 8;

    /// <summary><c>0x4A</c>, the last byte of the frame.</summary>
    internal const byte PacketEnd = 74;

    /// <summary>Mode 2 is static.</summary>
    internal const byte StaticMode = 2;

    /// <summary>Full brightness, on a 0-255 scale.</summary>
    internal const byte FullBrightness = 255;

    /// <summary>The hold interval.</summary>
    internal const int HoldMs = 150;

    /// <summary>The repaint interval.</summary>
    internal const int RepaintMs = 500;

    public static readonly AresonLighting Instance = new();
    readonly Dictionary<int, HidLightingModel> _models = new();

    public string Name => "Areson mice";

    /// <summary>
    /// One model per product id, for collections with a feature report of at least 17 bytes that
    /// an OpenRGB registration of this family names.
    /// </summary>
    public HidLightingModel Match(HidCollectionInfo collection)
    {
        if (collection is null || collection.VendorId != AresonVid)
            return null;

        // The report length is checked before the registration lookup. A collection too short for
        // the 17-byte frame is rejected without searching the registrations.
        if (collection.FeatureReportLength < ReportSize)
            return null;

        var regs = HidFamilies.OpenRgbRegistrations.Match(OpenRgbFamily, collection);
        if (regs.Count == 0)
            return null;

        // The lock serialises the shared cache, so one model is kept per product id.
        lock (_models)
        {
            if (!_models.TryGetValue(collection.ProductId, out var model))
                _models[collection.ProductId] = model = Model(regs[0].Name, collection.ProductId);
            return model;
        }
    }

    internal static HidLightingModel Model(string name, ushort productId) => new()
    {
        Family = Instance,
        Name = name,
        Map = new LightMap(SinowealthLighting.OneLight(), "OpenRGB RGBController_Areson.cpp")
        {
            Product = $"areson:{AresonVid:X4}:{productId:X4}",
        },
        HoldMs = HoldMs,
        RepaintMs = RepaintMs,
        Begin = (io, wait) => io is null ? null : new Session(),
    };

    /// <summary>
    /// The 17-byte frame: report id 8, size 7, constant 160 and 7, mode, colour, full brightness,
    /// a checksum and 74. The checksum is 85 minus bytes 6 to 11.
    /// </summary>
    internal static byte[] Frame(int rgb)
    {
        // Bytes 2, 3 and 13 to 15 stay zero.
        var packet = new byte[ReportSize];
        packet[0] = ReportId;
        packet[1] = 7;
        packet[4] = 160;
        packet[5] = 7;
        packet[6] = StaticMode;
        packet[7] = (byte)(rgb >> 16);
        packet[8] = (byte)(rgb >> 8);
        packet[9] = (byte)rgb;
        packet[10] = 0x00;
        packet[11] = FullBrightness;
        // The int result is cut to its low byte. Static red (2, 255, 0, 0, 0, 255) gives 85 - 512
        // = -427, which becomes 85. Black gives -172, which becomes 84.
        packet[12] = (byte)(85 - packet[6] - packet[7] - packet[8]
            - packet[9] - packet[10] - packet[11]);
        packet[16] = PacketEnd;

        return packet;
    }

    internal sealed class Session : HidLightingSession
    {
        public override bool Feature => true;
        public override byte[][] CrashFrames => System.Array.Empty<byte[]>();

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            if (io is null)
                return HidLightingPaint.Failed;

            // A one-entry lookup yields the single zone's colour.
            int rgb = KeyboardLedNames.ByAddress(lights, colors, 1)[0];
            if (!io.SetFeature(Frame(rgb)))
                return HidLightingPaint.Failed;

            return HidLightingPaint.Sent;
        }

        /// <summary>
        /// The frame carries its own mode and brightness, so nothing is sent when the device is
        /// given back.
        /// </summary>
        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }
}
