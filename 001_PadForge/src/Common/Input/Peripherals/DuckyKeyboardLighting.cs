/*
 * Drives Ducky keyboard lights over 65-byte HID output reports. Match accepts a collection that
 * has the Ducky vendor id, output reports long enough for a frame and an OpenRGB registration. It
 * returns a model with 108 lights for the One Two TKL product and 132 for any other. Starting a
 * session sends the takeover control frame. Each paint packs the colours into one byte picture and
 * sends it as ten frames, and handing back sends the release control frame once.
 */
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

// Ducky keyboards, after OpenRGB RGBController_DuckyKeyboard.cpp. Control packet [0,65,1,...] takes the lights over, colours go in one per-key picture split over several frames.
internal sealed class DuckyKeyboardLighting : IHidLightingFamily
{
    public static readonly DuckyKeyboardLighting Instance = new();
    internal const string OpenRgbFamily = "DuckyKeyboardController";
    internal const ushort VendorId = 0x04d9;
    internal const ushort OneTwoTkl = 0x0356;
    internal const int ColorBytes = 465; // 155 key slots times three, zero past the map
    internal const int GapMs = 2;
    internal const int RepaintMs = 50;
    internal const int FrameLength = 65;
    /// <summary>
    /// Each layout's model is built on its first match and reused after that, so its name and
    /// product string come from the collection that matched first.
    /// </summary>
    private HidLightingModel _full;
    private HidLightingModel _tkl;

    public string Name => "Ducky";

    public HidLightingModel Match(HidCollectionInfo collection)
    {
        if (collection == null || collection.VendorId != VendorId || collection.OutputReportLength < FrameLength) return null;
        var found = OpenRgbRegistrations.Match(OpenRgbFamily, collection);
        if (found.Count == 0) return null;
        var registration = found[0];
        if (collection.ProductId == OneTwoTkl) return _tkl ??= Model(registration.Name, collection.ProductId, 108);
        return _full ??= Model(registration.Name, collection.ProductId, 132);
    }

    internal static HidLightingModel Model(string name, ushort productId, int count)
    {
        var layout = new string[count];
        // Takes the first count names of the shared Ducky name table, so that table must hold at
        // least 132 entries or Array.Copy throws.
        Array.Copy(OpenRgbLedNames.DuckyKeyboard, layout, count);
        return new HidLightingModel
        {
            Family = Instance,
            Name = name,
            Map = new LightMap(HyperXKeyboardLighting.Named(layout), "OpenRGB RGBController_DuckyKeyboard.cpp")
            {
                Product = $"ducky:{VendorId:X4}:{productId:X4}",
            },
            RepaintMs = RepaintMs,
            Begin = (io, wait) => Begin(io, wait),
        };
    }

    private static byte[] Frame(params (int Index, byte Value)[] bytes)
    {
        // Every byte not listed stays zero.
        var frame = new byte[FrameLength];
        foreach (var (index, value) in bytes) frame[index] = value;
        return frame;
    }

    internal static byte[] Control(bool takeover)
        => Frame((1, (byte)FrameLength), (2, (byte)(takeover ? 1 : 0)));

    // A header frame, eight pages of colour bytes (the first page holds 40, the rest 60), then an apply frame.
    internal static List<byte[]> PictureFrames(int[] colors)
    {
        var bytes = new byte[ColorBytes];
        // Each colour fills three bytes with red, green and blue from bits 16–23, 8–15 and 0–7, so
        // 0x12AB34 becomes 0x12, 0xAB, 0x34. Colours past the 155th are dropped, and slots with no
        // colour stay zero.
        for (var i = 0; i < colors.Length && i * 3 + 2 < bytes.Length; i++)
        {
            bytes[i * 3] = (byte)(colors[i] >> 16);
            bytes[i * 3 + 1] = (byte)(colors[i] >> 8);
            bytes[i * 3 + 2] = (byte)colors[i];
        }
        var frames = new List<byte[]>
        {
            Frame((1, 0x56), (2, 0x81), (5, 0x01), (9, 0x08),
                (13, 0xAA), (14, 0xAA), (15, 0xAA), (16, 0xAA)),
        };
        var at = 0;
        for (var page = 0; page < 8; page++)
        {
            var frame = Frame((1, 0x56), (2, 0x83), (3, (byte)page));
            // Page 0 puts 40 bytes at offsets 25–64 after its extra header bytes, and each other
            // page puts 60 bytes at offsets 5–64, so every page ends exactly at byte 65. Page 1
            // starts at picture byte 40 and page 2 at byte 100.
            var start = 5;
            var count = 60;
            if (page == 0)
            {
                frame[5] = 0x01;
                frame[9] = 0x80;
                frame[10] = 0x01;
                frame[12] = 0xC1;
                frame[17] = frame[18] = frame[19] = frame[20] = 0xFF;
                start = 25;
                count = 40;
            }
            var take = Math.Min(count, bytes.Length - at);
            Array.Copy(bytes, at, frame, start, take);
            at += take;
            frames.Add(frame);
        }
        frames.Add(Frame((1, 0x51), (2, 0x28), (5, 0xFF)));
        return frames;
    }

    private static HidLightingSession Begin(IHidReportChannel io, Action<int> wait)
    {
        // A null channel or a failed takeover write gives no session.
        if (io == null || !io.WriteOutput(Control(true), 1000)) return null;
        wait(2);
        return new Session();
    }

    internal sealed class Session : HidLightingSession
    {
        /// <summary>
        /// Holds the release frame until HandBack sends it, so CrashFrames offers it for as long as
        /// the lights stay taken over.
        /// </summary>
        private byte[][] _crash = [Control(false)];
        public override bool Feature => false;

        public override byte[][] CrashFrames => _crash;

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            if (io == null) return HidLightingPaint.Failed;
            // The first failed write stops the picture part way, and the gap follows every frame,
            // the last one included.
            foreach (var frame in PictureFrames(CoolerMasterLighting.ByAddress(lights, colors, lights.Count)))
            {
                if (!io.WriteOutput(frame, 1000)) return HidLightingPaint.Failed;
                wait(GapMs);
            }
            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            // Once the release has gone through, later calls write nothing and report success.
            if (_crash.Length == 0) return true;
            if (io == null || !io.WriteOutput(_crash[0], 1000)) return false;
            _crash = [];
            return true;
        }
    }
}
