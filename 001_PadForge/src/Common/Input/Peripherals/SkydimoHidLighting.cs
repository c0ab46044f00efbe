/*
 * Recognizes Skydimo LED strips among HID collections and turns a 49-color frame into HID output
 * reports. Match accepts a collection only when LightReports has it registered under the OpenRGB
 * family name and its output report holds at least 64 bytes. It then reuses one cached model per
 * registration name. That model's session calls Frames with each color set, which packs the colors
 * into CRC-checked 64-byte data packets followed by a closing apply packet. Lights supplies the
 * positioned LED list used by the model's map.
 */
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Skydimo HID strip lighting family. Detection is keyed on the
/// Skydimo OpenRGB HID controller table. The 49-LED report format follows
/// OpenRGB <c>Controllers/SkydimoController/RGBController_SkydimoHID.cpp</c>.
/// </summary>
internal sealed class SkydimoHidLighting : IHidLightingFamily
{
    internal const string OpenRgbFamily = "SkydimoHIDController";
    public string Name => "Skydimo";
    internal const int LedCount = 49;
    internal const int PacketSize = 64;
    /// <summary>
    /// The 60 data bytes start at offset 3, so bytes 3 to 62 carry color and byte 63 is left for
    /// the CRC.
    /// </summary>
    internal const int DataSize = 60;
    internal const int DataOffset = 3;
    internal const byte ReportId = 1;
    internal const byte CrcPolynomial = 7;
    internal const int EndMarkerIndex = PacketSize - 4;
    internal const byte EndMarker = 0x1E;
    internal const int RepaintMs = 50;

    // Layout rebuilt from OpenRGB RGBController_SkydimoHID.cpp.
    internal static readonly (int X, int Y)[] Positions =
    [
        (0,6),(0,5),(0,4),(0,3),(0,2),(0,1),(0,0),
        (1,0),(1,1),(1,2),(1,3),(1,4),(1,5),(1,6),
        (2,6),(2,5),(2,4),(2,3),(2,2),(2,1),(2,0),
        (3,0),(3,1),(3,2),(3,3),(3,4),(3,5),(3,6),
        (4,6),(4,5),(4,4),(4,3),(4,2),(4,1),(4,0),
        (5,0),(5,1),(5,2),(5,3),(5,4),(5,5),(5,6),
        (6,6),(6,5),(6,4),(6,3),(6,2),(6,1),(6,0),
    ];

    private readonly KeyboardLedNames.ModelCache _models = new();

    public static readonly SkydimoHidLighting Instance = new();
    public SkydimoHidLighting() { }

    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        var registration = LightReports.Registered(OpenRgbFamily, collection);
        if (registration is null)
            return null;
        // A shorter output report cannot hold a 64-byte packet, so such collections are rejected.
        if (collection.OutputReportLength < PacketSize)
            return null;

        // Keyed by registration name, so repeated matches for the same device reuse one model.
        return _models.Get(registration.Name, () =>
            Model(registration.Name, (ushort)registration.VendorId, (ushort)registration.ProductId));
    }

    internal static IReadOnlyList<LightInfo> Lights()
    {
        var output = new LightInfo[LedCount];
        for (var i = 0; i < LedCount; i++)
        {
            // Positions snakes over a 7 by 7 grid: column 0 runs from y 6 to 0, column 1 back from
            // 0 to 6, and so on.
            output[i] = new LightInfo(i, LightKind.Other, 0, LightKeySource.None)
            {
                X = Positions[i].X, Y = Positions[i].Y, Width = 1, Height = 1, HasPosition = true
            };
        }
        return output;
    }

    private static HidLightingModel Model(string name, ushort vendorId, ushort productId) => new()
    {
        Family = Instance,
        Name = name,
        Map = new LightMap(Lights(), "OpenRGB RGBController_SkydimoHID.cpp")
        {
            Product = $"skydimo:{vendorId:X4}:{productId:X4}",
        },
        Programs = [VendorPrograms.Skydimo],
        RepaintMs = RepaintMs,
        Begin = static (output, started) => new ReportsSession(
            feature: false,
            LedCount,
            static colors => Frames(colors)),
    };

    /// <summary>
    /// MSB-first CRC-8 with initial value 0 and no final XOR, covering only the first length bytes.
    /// </summary>
    internal static byte Crc8(byte[] data, int length)
    {
        byte value = 0;
        for (var i = 0; i < length; i++)
        {
            value ^= data[i];
            for (var bit = 0; bit < 8; bit++)
                value = (value & 0x80) != 0 ? (byte)((value << 1) ^ CrcPolynomial) : (byte)(value << 1);
        }
        return value;
    }

    internal static IReadOnlyList<byte[]> Frames(int[] colors)
    {
        var grb = new byte[LedCount * 3];
        // Colors past the 49th are ignored, and LEDs without a color keep zero bytes.
        for (var i = 0; i < LedCount && i < colors.Length; i++)
        {
            grb[i * 3] = LightReports.Green(colors[i]);
            grb[i * 3 + 1] = LightReports.Red(colors[i]);
            grb[i * 3 + 2] = LightReports.Blue(colors[i]);
        }

        var frames = new List<byte[]>(grb.Length / DataSize + 2);
        // The 147 bytes split at offsets 0, 60 and 120 into three packets. The last carries 27
        // bytes, and the rest of its data area stays zero.
        for (var offset = 0; offset < grb.Length; offset += DataSize)
        {
            var packet = new byte[PacketSize];
            packet[0] = ReportId;
            // Byte 1 holds the first LED index of the chunk: 0, 20 or 40.
            packet[1] = (byte)(offset / 3);
            Array.Copy(grb, offset, packet, DataOffset, Math.Min(DataSize, grb.Length - offset));
            // The CRC covers bytes 0 to 62 and is stored in byte 63.
            packet[PacketSize - 1] = Crc8(packet, PacketSize - 1);
            frames.Add(packet);
        }

        // The apply packet holds 0xFF 0xFF, the LED count and the end marker at byte 60, and gets
        // no CRC, so Frames always returns four packets.
        var apply = new byte[PacketSize];
        apply[0] = ReportId;
        apply[1] = 0xFF;
        apply[2] = 0xFF;
        apply[3] = LedCount;
        apply[EndMarkerIndex] = EndMarker;
        frames.Add(apply);
        return frames;
    }
}
