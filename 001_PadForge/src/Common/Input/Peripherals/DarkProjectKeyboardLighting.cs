/*
 * Paints Dark Project keyboards with two 256-byte output reports per frame. Match needs the Dark
 * Project vendor ID, an OpenRGB registration and output reports of at least PacketSize bytes, and
 * caches one model per registration name. The model lists 87 keys whose addresses are their name
 * indexes. Picture places each key's red, green and blue through DarkProjectPacketMap. The session
 * writes the first report, then the second.
 */
using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals
{
    /// <summary>
    /// Dark Project keyboard lighting.
    /// </summary>
    internal sealed class DarkProjectKeyboardLighting : IHidLightingFamily
    {
        internal const string OpenRgbFamily = "DarkProject";

        internal const ushort VendorId = 0x195D;

        /// <summary>The size of each output report.</summary>
        internal const int PacketSize = 256;
        /// <summary>
        /// Red and blue share the same offset in different reports; green sits 102 bytes further on
        /// in the first report.
        /// </summary>
        internal const int RedBlueByte = 5;
        internal const int GreenByte = RedBlueByte + 102;
        internal const int KeyCount = 87;

        internal const int RepaintMs = 50;

        public string Name => "Dark Project";

        private readonly KeyboardLedNames.ModelCache _models = new();

        public static readonly DarkProjectKeyboardLighting Instance = new();

        public HidLightingModel Match(HidCollectionInfo collection)
        {
            if (collection == null || collection.VendorId != VendorId)
                return null;
            var registrations = OpenRgbRegistrations.Match(OpenRgbFamily, collection);
            if (registrations.Count == 0)
                return null;
            if (collection.OutputReportLength < PacketSize)
                return null;
            // The model is keyed by the first registration's name, so the product ID baked into
            // Product is that of the first collection matched.
            return _models.Get(registrations[0].Name,
                () => Model(registrations[0].Name, collection.ProductId));
        }

        // ---- Model -------------------------------------------------------

        /// <summary>The 87 enumerated keys, at their own addresses.</summary>
        internal static List<LightInfo> Lights()
        {
            // Addresses equal the name index (i => i), so addresses run from 0 to 86.
            return KeyboardLedNames.FromNames(KeyboardLedNames.DarkProjectNames,
                                              i => i, KeyCount);
        }

        private static HidLightingModel Model(string name, ushort productId)
        {
            return new HidLightingModel
            {
                Family = Instance,
                Name = name,
                Map = new LightMap(Lights(), "OpenRGB RGBController_DarkProjectKeyboard.cpp")
                { Product = $"darkproject:{VendorId:X4}:{productId:X4}" },
                RepaintMs = RepaintMs,
                Begin = (_, _) => new Session()
            };
        }

        // ---- The two reports ---------------------------------------------

        /// <summary>
        /// The first report carries red and green, the second blue, each at
        /// the key's place in the packet map.
        /// </summary>
        internal static (byte[] First, byte[] Second) Picture(
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // Both buffers start zeroed, so a key with no colour in this paint is sent as black.
            byte[] first = new byte[PacketSize];
            byte[] second = new byte[PacketSize];
            first[0] = second[0] = 0x08;
            first[1] = second[1] = 0x07;
            // Byte 3 set to 1 is what marks the second report apart from the first in the shared
            // header.
            second[3] = 0x01;
            int[] map = KeyboardLedNames.DarkProjectPacketMap;
            // A null list or the shorter of the two lists bounds the loop, so unmatched lights or
            // colours are ignored.
            int n = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
            for (int i = 0; i < n; i++)
            {
                int address = lights[i].Address;
                // The unsigned compare drops negative addresses as well as those of 87 and above.
                if ((uint)address >= KeyCount)
                    continue;
                // Example: a key whose map slot is 10 puts red at byte 15 and green at byte 117 of
                // the first report, and blue at byte 15 of the second.
                int at = map[address];
                first[RedBlueByte + at] = (byte)(colors[i] >> 16);
                first[GreenByte + at] = (byte)(colors[i] >> 8);
                second[RedBlueByte + at] = (byte)colors[i];
            }
            return (first, second);
        }

        // ---- Session -----------------------------------------------------
        internal sealed class Session : HidLightingSession
        {
            public override bool Feature => false;
            public override byte[][] CrashFrames => System.Array.Empty<byte[]>();

            public override HidLightingPaint Paint(IHidReportChannel io, System.Action<int> wait,
                System.Collections.Generic.IReadOnlyList<LightInfo> lights,
                System.Collections.Generic.IReadOnlyList<int> colors)
            {
                if (io == null)
                    return HidLightingPaint.Failed;
                (byte[] first, byte[] second) = Picture(lights, colors);
                // The second report is sent only if the first write succeeded.
                if (!io.WriteOutput(first) || !io.WriteOutput(second))
                    return HidLightingPaint.Failed;
                return HidLightingPaint.Sent;
            }
            public override bool HandBack(IHidReportChannel io, System.Action<int> wait)
            {
                return true;
            }
        }
    }
}
