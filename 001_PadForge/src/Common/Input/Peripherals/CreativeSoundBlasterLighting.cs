/*
 * Lights the single zone of Creative Sound Blaster devices. Match accepts a collection that
 * LightReports.Registered finds under the Creative family and whose output reports are at least 64
 * bytes, and caches one model per registration name. The model's session sends three fixed-size
 * reports on each paint, built by Frames from the first colour.
 */
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals
{
    /// <summary>
    /// Creative Sound Blaster reports.
    /// </summary>
    internal sealed class CreativeSoundBlasterLighting : IHidLightingFamily
    {
        internal const string OpenRgbFamily = "CreativeController";

        internal const int PacketSize = 64;
        internal const byte Brightness = 255;

        internal const int RepaintMs = 50;

        public string Name => "Creative";

        /// <summary>
        /// Models are cached by registration name, so the vendor and product IDs in Product come
        /// from the first registration seen for that name.
        /// </summary>
        private readonly KeyboardLedNames.ModelCache _models = new();

        public static readonly CreativeSoundBlasterLighting Instance = new();

        public HidLightingModel Match(HidCollectionInfo collection)
        {
            OpenRgbRegistration reg = LightReports.Registered(OpenRgbFamily, collection);
            if (reg == null)
                return null;
            // Every report is padded to PacketSize, so a shorter output report length rejects the
            // device.
            if (collection.OutputReportLength < PacketSize)
                return null;
            return _models.Get(reg.Name, () => Model(reg.Name, (ushort)reg.VendorId,
                                                     (ushort)reg.ProductId));
        }

        private static HidLightingModel Model(string name, ushort vendorId, ushort productId)
        {
            return new HidLightingModel
            {
                Family = Instance,
                Name = name,
                Map = new LightMap(new[]
                {
                    new LightInfo(0, LightKind.Logo, 0, LightKeySource.None),
                }, "OpenRGB RGBController_CreativeSoundBlasterXG6.cpp")
                { Product = $"creative:{vendorId:X4}:{productId:X4}" },
                RepaintMs = RepaintMs,
                Begin = (_, _) => new ReportsSession(false, 1, colors => Frames(colors[0]), null),
            };
        }

        // ---- Reports -----------------------------------------------------

        /// <summary>Enable mode, select static mode, then set BGR.</summary>
        internal static IReadOnlyList<byte[]> Frames(int rgb)
        {
            // The colour report carries Brightness and then the colour in blue, green, red order;
            // the first two reports are fixed and are resent on every paint.
            return new[]
            {
                LightReports.Report(PacketSize, 0x00, 0x5A, 0x3A, 0x02, 0x06, 0x01),
                LightReports.Report(PacketSize, 0x00, 0x5A, 0x3A, 0x06, 0x04, 0x00, 0x03, 0x01, 0x00, 0x01),
                LightReports.Report(PacketSize, 0x00, 0x5A, 0x3A, 0x09, 0x0A, 0x00, 0x03, 0x01, 0x01,
                                    Brightness, LightReports.Blue(rgb), LightReports.Green(rgb),
                                    LightReports.Red(rgb)),
            };
        }
    }
}
