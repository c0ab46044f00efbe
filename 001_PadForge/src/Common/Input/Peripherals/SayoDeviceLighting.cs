/*
 * Drives lighting on SayoDevice keyboards as a single colour zone. Match accepts a HID collection
 * only if it has this vendor ID, a matching OpenRGB registration and an output report of at least
 * 64 bytes, and it caches one model per registration name. On each paint, Session reads the zone
 * colour, wraps DirectCommand in Packet, writes it as an output report and then drains pending
 * input reports.
 */
using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// SayoDevice keyboards (VID 0x8089). These take a 64-byte output report
/// starting with 33 and paint a single zone in direct mode; pending input
/// reports are drained after each write.
/// </summary>
internal sealed class SayoDeviceLighting : IHidLightingFamily
{
    internal const string OpenRgbFamily = "SayoDeviceController";

    internal const ushort VendorId = 0x8089;
    internal const int PacketSize = 64;
    internal const byte LightingSet = 0x11;
    internal const byte DirectModeByte = 0xC0;
    internal const int FlushReads = 64;
    internal const int RepaintMs = 50;

    readonly KeyboardLedNames.ModelCache _models = new();

    public static readonly SayoDeviceLighting Instance = new();

    public string Name => "SayoDevice";

    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        // The property pattern also rejects a null collection.
        if (collection is not { VendorId: VendorId })
            return null;

        var registrations = OpenRgbRegistrations.Match(OpenRgbFamily, collection, -1);
        if (registrations.Count == 0)
            return null;

        if (collection.OutputReportLength < PacketSize)
            return null;

        // The cache is keyed by the first registration's name, so a later collection with the same
        // name but a different ProductId gets the model built for the first one.
        return _models.Get(registrations[0].Name, () => Model(registrations[0].Name, collection.ProductId));
    }

    static HidLightingModel Model(string name, ushort productId) => new()
    {
        Family = Instance,
        Name = name,
        Map = new LightMap(new LightInfo[]
        {
            new(0, LightKind.Zone, 0, LightKeySource.None) { Zone = 1 },
        }, "OpenRGB RGBController_SayoDevice.cpp") { Product = $"sayo:{VendorId:X4}:{productId:X4}" },
        RepaintMs = RepaintMs,
        Begin = (_, _) => new Session(),
    };

    /// <summary>
    /// A 64-byte output: the command sits at 4 behind a fixed 33, 18 and a
    /// little-endian sum of the command's 16-bit words that starts at 4641.
    /// </summary>
    internal static byte[] Packet(ReadOnlySpan<byte> command)
    {
        // The command must fit in the 60 bytes after the header, or CopyTo throws.
        var packet = new byte[PacketSize];
        packet[0] = 0x21;
        packet[1] = 0x12;
        // The ushort sum wraps on overflow. For the command 01 02, the word is 0x0201, so the sum
        // is 0x1221 + 0x0201 = 0x1422, which gives 0x22 at 2 and 0x14 at 3.
        ushort sum = 4641;
        for (int i = 0; i < command.Length; i += 2)
        {
            ushort word = command[i];
            // An odd final byte counts as a word on its own.
            if (i + 1 < command.Length)
                word |= (ushort)(command[i + 1] << 8);
            sum += word;
        }
        packet[2] = (byte)(sum & 0xFF);
        packet[3] = (byte)(sum >> 8);
        command.CopyTo(packet.AsSpan(4));
        return packet;
    }

    /// <summary>
    /// The direct-mode lighting command that sets the whole board to one colour.
    /// </summary>
    internal static byte[] DirectCommand(int color) =>
    [
        0x1C, 0x00, LightingSet, 0x00, 0x01, 0x00, 0x00, 0x00, 0x15, 0x00,
        0x28, 0x00, 0x26, 0x00, 0x4C, 0x00, 0x26, 0x00, 0x00, 0x00, DirectModeByte,
        0x00, 0x80, 0x80,
        (byte)(color >> 16), (byte)(color >> 8), (byte)color,
    ];

    internal sealed class Session : HidLightingSession
    {
        public override bool Feature => false;

        public override byte[][] CrashFrames => [];

        /// <summary>
        /// A null channel fails the paint before any packet is built.
        /// </summary>
        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            if (io is null)
                return HidLightingPaint.Failed;

            // The cast bytes carry colour bits 16–23, 8–15 and 0–7 in that order; any higher bits
            // are dropped.
            int zone = KeyboardLedNames.ByAddress(lights, colors, 1)[0];
            if (!io.WriteOutput(Packet(DirectCommand(zone)), 1000))
                return HidLightingPaint.Failed;

            // The buffer is at least 64 bytes even if the device reports a shorter input length.
            var buffer = new byte[Math.Max(PacketSize, io.InputReportLength)];
            // Reads stop after 64 reports or at the first read that returns zero or less.
            for (int i = 0; i < FlushReads && io.ReadInput(buffer, 0) > 0; i++) { }

            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }
}
