/*
 * Drives the lighting of Cougar's 700K EVO keyboard and Revenger ST mouse over HID reports. Match
 * filters a HID collection by vendor ID, looks up its OpenRGB registration, and turns the
 * registration's detector name into a lighting model. It caches that model in a field. For the
 * mouse, Begin switches all three zones to direct mode with feature reports and returns a
 * MouseSession. Each paint then sends the red, green, blue and brightness of every zone as
 * separate feature reports. KeyboardSession packs key codes and colours into 65-byte output
 * reports, 14 keys per report, and writes them with a one-unit wait after each.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;
using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals
{
    /// <summary>
    /// Cougar lighting: the 700K EVO keyboard, painted with output reports,
    /// and the Revenger ST mouse, painted zone by zone with feature reports.
    /// </summary>
    internal sealed partial class CougarLighting : IHidLightingFamily
    {
        /// <summary>
        /// Name of the OpenRGB controller family that OpenRgbRegistrations.Match looks up.
        /// </summary>
        internal const string OpenRgbFamily = "CougarController";

        /// <summary>
        /// The two vendor IDs Match accepts; a collection from any other vendor is rejected before
        /// the registration lookup.
        /// </summary>
        internal const ushort KeyboardVid = 0x060B;
        internal const ushort MouseVid = 0x12cf;

        /// <summary>
        /// Repaint interval handed to the mouse model's RepaintMs.
        /// </summary>
        internal const int RepaintMs = 50;

        /// <summary>
        /// The same start and action values that MouseReport writes as literals at bytes 1 and 2 of
        /// each feature report.
        /// </summary>
        internal const byte PacketStart = 0xc4;
        internal const byte ActionSet = 0x0f;
        internal const byte DirectMode = 1;

        // ---- Keyboard: key codes in colour order -------------------------

        internal static readonly byte[] KeyCodes =
        {
            0, 9, 18, 27, 36, 45, 54, 63, 72, 81, 90, 99, 108, 117,
            126, 15, 135, 140, 141, 142,
            1, 10, 19, 28, 37, 46, 55, 64, 73, 82, 91, 100, 109, 127,
            128, 24, 33, 42, 51, 60, 69,
            2, 11, 20, 29, 38, 47, 56, 65, 74, 83, 92, 101, 110, 119,
            129, 78, 87, 96, 105,
            16, 25,
            3, 12, 21, 30, 39, 48, 57, 66, 75, 84, 93, 102, 120,
            34, 43, 52,
            4, 22, 31, 40, 49, 58, 67, 76, 85, 94, 103, 121, 130,
            70, 79, 88, 106,
            5, 14, 23, 50, 86, 95, 104, 113, 122, 131, 132, 133, 97, 147,
            148, 149, 150, 151,
        };

        // ---- Mouse: feature reports --------------------------------------

        internal static readonly byte[] ModeAddress = { 0x77, 0x55, 0xe6 };
        /// <summary>
        /// Per-zone tables, indexed by zone 0–2 in the map's order (edge, zone, logo); ModeByte is
        /// written at byte 5 of every report for that zone.
        /// </summary>
        internal static readonly byte[] ModeByte = { 1, 0, 0 };
        /// <summary>
        /// Red goes to RgbAddress, green to the next address and blue to the one after; zone 0, for
        /// example, uses 0x79, 0x7A and 0x7B, with brightness at 0x78.
        /// </summary>
        internal static readonly byte[] RgbAddress = { 0x79, 0x57, 0xe8 };
        internal static readonly byte[] BrightnessAddress = { 0x78, 0x56, 0xe7 };

        /// <summary>One static colour per zone: edge, zone, logo.</summary>
        private static HidLightingModel MouseModel(string name, ushort productId)
        {
            // Each light's address is the zone index that MouseSession.Paint and ZoneColor use;
            // Begin ignores the wait delegate.
            return new HidLightingModel
            {
                Family = Instance,
                Name = name,
                Map = new LightMap(new[]
                {
                    new LightInfo(0, LightKind.Edge, 0, LightKeySource.None),
                    new LightInfo(1, LightKind.Zone, 0, LightKeySource.None) { Zone = 1 },
                    new LightInfo(2, LightKind.Logo, 0, LightKeySource.None),
                }, "OpenRGB RGBController_CougarRevengerST.cpp")
                { Product = $"cougar:{MouseVid:X4}:{productId:X4}" },
                RepaintMs = RepaintMs,
                HeldByWindows = true,
                Begin = (io, wait) => BeginMouse(io)
            };
        }

        public string Name => "Cougar";

        /// <summary>
        /// Holds the mouse model built on the first match; later matches reuse it, so its Product
        /// string keeps the first product ID seen.
        /// </summary>
        private HidLightingModel _mouse;

        public HidLightingModel Match(HidCollectionInfo collection)
        {
            // A null collection or a foreign vendor returns null without a registration lookup.
            if (collection == null || (collection.VendorId != KeyboardVid
                && collection.VendorId != MouseVid))
                return null;

            List<OpenRgbRegistration> matches = OpenRgbRegistrations.Match(
                OpenRgbFamily, collection);
            if (matches.Count == 0)
                return null;
            // Only the first matching registration is considered; its detector name picks the
            // model, and any other detector yields null.
            OpenRgbRegistration registration = matches[0];

            return registration.Detector switch
            {
                // (not built yet: the 700K EVO waits for OpenRgbLedNames.CougarKeyboard, which no file shows;
                // README, peripherals; its model is in CougarLighting.Keyboard.cs)
                // "DetectCougar700kEvo" => _keyboard ??= KeyboardModel(registration.Name,
                //                                   collection.ProductId),
                "DetectCougarRevengerSTControllers" => _mouse ??= MouseModel(registration.Name,
                                                  collection.ProductId),
                _ => null,
            };
        }

        // ---- Keyboard reports --------------------------------------------

        /// <summary>
        /// Output reports of up to 14 keys each: the first is marked 1, the
        /// following ones 2, and a short last one 3.
        /// </summary>
        internal static List<byte[]> KeyboardFrames(int[] colors)
        {
            // One 65-byte buffer is reused for every frame and cloned when added, so each frame is
            // a separate copy.
            List<byte[]> frames = new();
            byte[] packet = new byte[65];
            // Fixed header; its last byte, packet[8] = 1, marks the first frame.
            new byte[] { 0x00, 0x14, 0x2C, 0x0B, 0x00, 0xFF, 0x64, 0x00, 0x01 }
                .CopyTo(packet, 0);
            int batch = 14;
            int total = colors.Length;
            // Example with 30 colours: offset 0 sends 14 keys marked 1, offset 14 sends 14 keys
            // marked 2, and offset 28 sends 2 keys marked 3. When the count is a multiple of 14,
            // no frame is marked 3.
            for (int offset = 0; offset < total; offset += batch)
            {
                if (offset + batch > total)
                {
                    batch = total - offset;
                    // A short last frame reuses the buffer, so the bytes after its last key still
                    // hold the previous frame's values.
                    packet[8] = 3;
                }
                for (int i = 0; i < batch; i++)
                {
                    // Each key takes four bytes (code, red, green, blue) from byte 9, so 14 keys
                    // end exactly at byte 65.
                    int at = 9 + i * 4;
                    int k = offset + i;
                    // Colour positions beyond the KeyCodes table get key code 0.
                    packet[at] = k < KeyCodes.Length ? KeyCodes[k] : (byte)0;
                    packet[at + 1] = (byte)(colors[k] >> 16);
                    packet[at + 2] = (byte)(colors[k] >> 8);
                    packet[at + 3] = (byte)colors[k];
                }
                frames.Add((byte[])packet.Clone());
                // Every frame after the first is marked 2 unless the short-batch branch above sets
                // 3.
                packet[8] = 2;
            }
            return frames;
        }

        /// <summary>One mouse feature report setting one value at an address.</summary>
        private static byte[] MouseReport(byte address, byte modeByte, byte value)
        {
            // Nine bytes: report ID 0, start and action, then a zero, the address, the zone's mode
            // byte and the value, followed by two zeros.
            return new byte[]
            {
                0x00, 0xc4, 0x0f, 0x00, address, modeByte, value, 0x00, 0x00
            };
        }

        /// <summary>Direct mode for one zone.</summary>
        internal static byte[] ActivateDirect(int zone)
        {
            return MouseReport(ModeAddress[zone], ModeByte[zone], 0x01);
        }

        /// <summary>
        /// The red, green and blue values of one zone, then full brightness.
        /// </summary>
        internal static IEnumerable<byte[]> ZoneColor(int zone, int color)
        {
            // Four feature reports per zone: red, green, blue at consecutive addresses, then
            // brightness fixed at 0xFF.
            yield return MouseReport(RgbAddress[zone], ModeByte[zone],
                                     (byte)(color >> 16));
            yield return MouseReport((byte)(RgbAddress[zone] + 1), ModeByte[zone],
                                     (byte)(color >> 8));
            yield return MouseReport((byte)(RgbAddress[zone] + 2), ModeByte[zone],
                                     (byte)color);
            yield return MouseReport(BrightnessAddress[zone], ModeByte[zone], 0xff);
        }

        private static HidLightingSession BeginMouse(IHidReportChannel io)
        {
            if (io == null)
                return null;
            // All three zones must accept direct mode; the first failed SetFeature returns null
            // and no session is created.
            for (int zone = 0; zone < 3; zone++)
            {
                if (!io.SetFeature(ActivateDirect(zone)))
                    return null;
            }
            return new MouseSession();
        }

        public CougarLighting() { }
        public static readonly CougarLighting Instance = new();

        // ---- Sessions ----------------------------------------------------

        /// <summary>
        /// Writes the keyboard's output reports on every paint.
        /// </summary>
        internal sealed class KeyboardSession : HidLightingSession
        {
            /// <summary>
            /// Uses output reports; KeyboardLedNames.ByAddress orders the colours by light address
            /// for every light in the map.
            /// </summary>
            public override bool Feature => false;
            public override byte[][] CrashFrames => System.Array.Empty<byte[]>();

            public override HidLightingPaint Paint(IHidReportChannel io, System.Action<int> wait,
                System.Collections.Generic.IReadOnlyList<LightInfo> lights,
                System.Collections.Generic.IReadOnlyList<int> colors)
            {
                if (io == null)
                    return HidLightingPaint.Failed;
                int[] all = KeyboardLedNames.ByAddress(lights, colors,
                                                            lights.Count);
                foreach (byte[] frame in KeyboardFrames(all))
                {
                    if (!io.WriteOutput(frame))
                        return HidLightingPaint.Failed;
                    // Waits one unit after each output report, and stops at the first failed
                    // write.
                    wait(1);
                }
                return HidLightingPaint.Sent;
            }
            public override bool HandBack(IHidReportChannel io, System.Action<int> wait)
            {
                return true;
            }
        }

        /// <summary>
        /// Sends the colour of all three zones on every paint.
        /// </summary>
        internal sealed class MouseSession : HidLightingSession
        {
            /// <summary>
            /// Each paint sends 12 feature reports, 4 per zone for 3 zones. A failure returns
            /// Failed at once, so zones painted before it keep their new colour.
            /// </summary>
            public override bool Feature => true;
            public override byte[][] CrashFrames => System.Array.Empty<byte[]>();

            public override HidLightingPaint Paint(IHidReportChannel io, System.Action<int> wait,
                System.Collections.Generic.IReadOnlyList<LightInfo> lights,
                System.Collections.Generic.IReadOnlyList<int> colors)
            {
                if (io == null)
                    return HidLightingPaint.Failed;
                // colorOf is read by zone index 0–2, the addresses that MouseModel gives its three
                // lights.
                int[] colorOf = KeyboardLedNames.ByAddress(lights, colors, 3);
                for (int zone = 0; zone < 3; zone++)
                {
                    foreach (byte[] cells in ZoneColor(zone, colorOf[zone]))
                    {
                        if (!io.SetFeature(cells))
                            return HidLightingPaint.Failed;
                    }
                }
                return HidLightingPaint.Sent;
            }
            public override bool HandBack(IHidReportChannel io, System.Action<int> wait)
            {
                return true;
            }
        }

    }
}
