/*
 * Lights the single zone of Dream Cheeky devices with 9-byte output reports. Match accepts a
 * collection that LightReports.Registered finds under the Dream Cheeky family and whose output
 * reports are at least 9 bytes, and caches one model per registration name. The session is given
 * the four Opening frames and, on each paint, one colour frame built from the first colour.
 */
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals
{
    /// <summary>
    /// Dream Cheeky reports.
    /// </summary>
    internal sealed class DreamCheekyLighting : IHidLightingFamily
    {
        internal const string OpenRgbFamily = "DreamCheekyController";

        internal const int PacketSize = 9;
        internal const int RepaintMs = 50;

        public string Name => "Dream Cheeky";

        private readonly KeyboardLedNames.ModelCache _models = new();

        public static readonly DreamCheekyLighting Instance = new();

        public HidLightingModel Match(HidCollectionInfo collection)
        {
            OpenRgbRegistration reg = LightReports.Registered(OpenRgbFamily, collection);
            if (reg == null)
                return null;
            // Every frame is PacketSize bytes, so a shorter output report length rejects the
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
                    new LightInfo(0, LightKind.Zone, 0, LightKeySource.None) { Zone = 1 },
                }, "OpenRGB RGBController_DreamCheeky.cpp")
                { Product = $"dreamcheeky:{vendorId:X4}:{productId:X4}" },
                RepaintMs = RepaintMs,
                Begin = (_, _) => new ReportsSession(false, 1, colors => new[] { Color(colors[0]) }, Opening)
            };
        }

        internal static byte Scale(byte value)
        {
            // Maps 0–255 onto 0–64: 255 becomes 63 + 1 = 64, 128 becomes 32, and anything below 4
            // becomes 0.
            return (byte)((value >> 2) + (value == 0xff ? 1 : 0));
        }

        /// <summary>A colour frame.</summary>
        internal static byte[] Color(int rgb)
        {
            // Report ID 0, the three scaled channels, three zeros, then the same 0x1F 0x05 tail
            // that ends the third Opening frame.
            return new[]
            {
                (byte)0x00,
                Scale(LightReports.Red(rgb)),
                Scale(LightReports.Green(rgb)),
                Scale(LightReports.Blue(rgb)),
                (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x1f, (byte)0x05,
            };
        }

        /// <summary>The opening stanza.</summary>
        internal static readonly byte[][] Opening =
        {
            new[] { (byte)0x00, (byte)0x1f, (byte)0x02, (byte)0x00, (byte)0x5f, (byte)0x00, (byte)0x00, (byte)0x1f, (byte)0x03 },
            new[] { (byte)0x00, (byte)0x00, (byte)0x02, (byte)0x00, (byte)0x5f, (byte)0x00, (byte)0x00, (byte)0x1f, (byte)0x04 },
            new[] { (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x1f, (byte)0x05 },
            new[] { (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x01 },
        };
    }
}
