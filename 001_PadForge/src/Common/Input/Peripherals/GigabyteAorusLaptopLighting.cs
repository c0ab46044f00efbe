/*
 * Drives Gigabyte Aorus laptop lighting for two kinds of device matched through OpenRGB
 * registrations: a per-key keyboard and a single-zone backlight. Match builds one cached model per
 * product id. That model's light map comes from KeyboardLights or BacklightLights, and its Begin
 * opens a Session bound to the keyboard flag. The backlight paints with one static feature frame.
 * The keyboard paints with one direct feature frame when every color matches; otherwise it sends
 * four feature steps followed by eight output reports built by SlotReports. Checked builds every
 * feature frame and appends the trailing checksum byte.
 */
using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

// Gigabyte Aorus laptop lighting: a per-key keyboard and a one-zone backlight, both set up with
// nine-byte feature packets; the keyboard's per-key colors go out in output reports.
internal sealed class GigabyteAorusLaptopLighting : IHidLightingFamily
{
    /// <summary>
    /// Shared instance; its _models cache is what keeps one model per product id across calls.
    /// </summary>
    public static readonly GigabyteAorusLaptopLighting Instance = new();
    public string Name => "Gigabyte Aorus Laptop";

    internal const string OpenRgbFamily = "GigabyteAorusLaptopController";
    internal const string KeyboardDetector = "DetectGigabyteAorusLaptopKeyboardControllers";
    /// <summary>
    /// Feature frames are nine bytes: byte 0 left zero, seven body bytes, then a checksum. Output
    /// reports are 65 bytes: one leading zero byte plus 64 bytes of color buffer.
    /// </summary>
    internal const int ReportSize = 9, OutputSize = 65;
    internal const byte Command = 0x08, BrightnessMax = 0x32, StaticMode = 0x01, CustomMode = 0x33;
    // 4-byte color slots for 128 light indexes, streamed in 8 output reports of 64 bytes.
    internal const int ColorBufferSize = 512;
    internal const int HoldMs = 150, RepaintMs = 500;
    /// <summary>
    /// Marks a Grid cell that holds no key; KeyboardLights never matches it because the addresses
    /// it looks up stay below KeyNames.Length.
    /// </summary>
    private const uint NA = 0xFFFFFFFF;
    /// <summary>
    /// Grid cells are laid out row by row at this width, so cell index i sits at column i % 19, row
    /// i / 19.
    /// </summary>
    internal const int GridWidth = 19, GridHeight = 6;
    internal static readonly uint[] Grid =
    [
        0,  1,  2,  3,  4,  5,  6,  7,  8,  9,  10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 0xFFFFFFFF,
        32, 33, 34, 35, 36, 37, 0xFFFFFFFF, 38, 39, 40, 41, 42, 43, 44, 45, 46, 47, 48, 49, 50, 51, 52, 53, 54, 55, 0xFFFFFFFF,
        56, 57, 58, 59, 60, 61, 62, 63, 64, 65, 66, 0xFFFFFFFF, 67, 68, 69, 70, 0xFFFFFFFF, 71, 0xFFFFFFFF, 72, 73, 74, 75, 76, 77, 78, 79, 80, 81, 0xFFFFFFFF,
        82, 83, 84, 85, 86, 87, 88, 89, 90, 91, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 92, 0xFFFFFFFF, 0xFFFFFFFF, 93, 94, 95, 96, 97, 98, 99, 100, 0xFFFFFFFF
    ];

    /// <summary>
    /// Session.Paint sends these as-is in the custom-mode sequence: StartFrame right after
    /// CustomFrame, and SecondFrame after the report-0 feature read.
    /// </summary>
    internal static readonly byte[] StartFrame = [0x00, 0x92, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x6D];
    internal static readonly byte[] SecondFrame = [0x00, 0x12, 0x00, 0x00, 0x08, 0x00, 0x00, 0x00, 0xE5];
    /// <summary>
    /// Indexed by whether red, green and blue each equal the brightest channel, 0 or 1 per axis;
    /// see ColorIndex.
    /// </summary>
    private static readonly byte[,,] s_index = { { { 1, 4 }, { 2, 4 } }, { { 1, 6 }, { 5, 7 } } };

    /// <summary>
    /// Guarded by a lock in Match and keyed by product id only.
    /// </summary>
    private readonly Dictionary<ushort, HidLightingModel> _models = new();

    /// <summary>
    /// A key's index into this array is what KeyboardLights looks up in Grid, while the light
    /// itself is addressed by the matching Positions entry. Both arrays must therefore keep the
    /// same length and order.
    /// </summary>
    internal static readonly string[] KeyNames =
    {
        "Key: Escape", "Key: F1", "Key: F2", "Key: F3", "Key: F4", "Key: F5",
        "Key: F6", "Key: F7", "Key: F8", "Key: F9", "Key: F10", "Key: F11",
        "Key: F12", "Key: Pause/Break", "Key: Delete", "Key: Home", "Key: Page Up", "Key: Page Down",
        "Key: End", "Key: `", "Key: 1", "Key: 2", "Key: 3", "Key: 4",
        "Key: 5", "Key: 6", "Key: 7", "Key: 8", "Key: 9", "Key: 0",
        "Key: -", "Key: =", "Key: Backspace", "Key: Num Lock", "Key: Number Pad /", "Key: Number Pad *",
        "Key: Number Pad -", "Key: Tab", "Key: Q", "Key: W", "Key: E", "Key: R",
        "Key: T", "Key: Y", "Key: U", "Key: I", "Key: O", "Key: P",
        "Key: [", "Key: ]", "Key: \\", "Key: Number Pad 7", "Key: Number Pad 8", "Key: Number Pad 9",
        "Key: Number Pad +", "Key: Caps Lock", "Key: A", "Key: S", "Key: D", "Key: F",
        "Key: G", "Key: H", "Key: J", "Key: K", "Key: L", "Key: ;",
        "Key: '", "Key: Enter (ISO)", "Key: Number Pad 4", "Key: Number Pad 5",
        "Key: Number Pad 6", "Key: Left Shift", "Key: Z", "Key: X", "Key: C", "Key: V",
        "Key: B", "Key: N", "Key: M", "Key: ,", "Key: .", "Key: /",
        "Key: Right Shift", "Key: Up Arrow", "Key: Number Pad 1", "Key: Number Pad 2", "Key: Number Pad 3", "Key: Number Pad Enter",
        "Key: Left Control", "Key: Left Fn", "Key: Left Windows", "Key: Left Alt", "Key: Space", "Key: Right Alt",
        "Key: Menu", "Key: Right Control", "Key: Left Arrow", "Key: Down Arrow", "Key: Right Arrow", "Key: Number Pad 0",
        "Key: Number Pad ."
    };

    // The color-buffer slot of each key, in KeyNames order.
    internal static readonly byte[] Positions =
    {
        11, 17, 23, 29, 35, 41, 47, 53, 59, 65, 71, 77, 83, 89, 95, 101, 107, 113, 119,
        10, 16, 22, 28, 34, 40, 46, 52, 58, 64, 70, 76, 82, 94, 100, 106, 112, 118,
        9, 15, 21, 27, 33, 39, 45, 51, 57, 63, 69, 75, 81, 87, 99, 105, 111, 116,
        8, 14, 20, 26, 32, 38, 44, 50, 56, 62, 68, 74, 92, 98, 104, 110,
        7, 19, 25, 31, 37, 43, 49, 55, 61, 67, 73, 85, 91, 97, 103, 109, 114,
        6, 12, 18, 24, 42, 60, 66, 72, 84, 90, 96, 102, 108
    };

    public HidLightingModel Match(HidCollectionInfo collection)
    {
        // Rejects collections whose feature report cannot hold a nine-byte frame before any
        // registration lookup.
        if (collection == null || collection.FeatureReportLength < ReportSize) return null;
        var registrations = OpenRgbRegistrations.Match(OpenRgbFamily, collection);
        if (registrations.Count == 0) return null;
        // Only the first matching registration decides the name and whether this is the keyboard.
        var registration = registrations[0];
        bool keyboard = registration.Detector == KeyboardDetector;
        // The keyboard streams its per-key colors in output reports, so it needs a full-size one.
        if (keyboard && collection.OutputReportLength < OutputSize) return null;
        // The first collection seen for a product id fixes the model; later calls with the same id
        // get that model back even if their registration differs.
        lock (_models)
            return _models.TryGetValue(collection.ProductId, out var model) ? model : _models[collection.ProductId] = new()
            {
                Family = this,
                Name = registration.Name,
                Map = new LightMap(keyboard ? KeyboardLights() : BacklightLights(), $"OpenRGB {OpenRgbFamily}")
                    { Product = $"gigabyte:{unchecked((ushort)0x0414):X4}:{collection.ProductId:X4}" },
                HoldMs = HoldMs,
                RepaintMs = RepaintMs,
                Begin = (_, _) => new Session(keyboard)
            };
    }

    internal static IReadOnlyList<LightInfo> KeyboardLights()
    {
        var lights = new List<LightInfo>(KeyNames.Length);
        for (int address = 0; address < KeyNames.Length; address++)
        {
            // A key known to OpenRgbKeys with a nonzero code becomes a Key light; any other name
            // becomes an Other light carrying the label that lookup returned.
            LightInfo light = OpenRgbKeys.TryGet(KeyNames[address], out ushort code, out var label) && code != 0
                ? new(Positions[address], LightKind.Key, code, LightKeySource.Generated)
                : new(Positions[address], LightKind.Other) { Label = label };
            // Searches Grid for this KeyNames index, not for the Positions slot; for example,
            // index 20 sits in cell 20, giving X 1, Y 1. The first matching cell wins, and a key
            // with no cell keeps HasPosition false.
            for (int index = 0; index < Grid.Length; index++)
                if (Grid[index] == address) { light.X = index % GridWidth; light.Y = index / GridWidth; light.Width = light.Height = 1; light.HasPosition = true; break; }
            lights.Add(light);
        }
        return lights;
    }
    /// <summary>
    /// The backlight is one zone light at address 0, so only colors[0] matters to its paint.
    /// </summary>
    internal static IReadOnlyList<LightInfo> BacklightLights()
        => [new LightInfo(0, LightKind.Zone) { Zone = 1 }];

    internal sealed class Session : HidLightingSession
    {
        private readonly bool _keyboard;
        /// <summary>
        /// Fixed per session from the model's keyboard flag; it picks between the backlight and
        /// keyboard paths.
        /// </summary>
        public Session(bool keyboard) => _keyboard = keyboard;

        /// <summary>
        /// Paints go through feature reports and no crash frames are supplied; HandBack below
        /// returns true without any I/O.
        /// </summary>
        public override bool Feature => true;
        public override byte[][] CrashFrames => [];

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // Paints only as many lights as there are both lights and colors. With none, nothing
            // is written and the paint still counts as sent.
            int count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
            if (count == 0) return HidLightingPaint.Sent;
            if (!_keyboard)
                return io.SetFeature(StaticFrame(colors[0])) ? HidLightingPaint.Sent : HidLightingPaint.Failed;
            // One color for the whole keyboard goes out as a single direct frame; anything else
            // takes the full per-key stream.
            bool uniform = true;
            // Compares only the low 24 RGB bits, so differing top bytes do not break uniformity;
            // with a single color the loop never runs and the color is uniform.
            for (int index = 1; index < count; index++)
                if ((colors[index] & 0xFFFFFF) != (colors[0] & 0xFFFFFF)) { uniform = false; break; }
            if (uniform)
                return io.SetFeature(DirectFrame(colors[0])) ? HidLightingPaint.Sent : HidLightingPaint.Failed;
            // Nine-byte buffer for the report-0 read, which must succeed before the stream can
            // continue.
            var readback = new byte[ReportSize];
            // Custom mode, start, a feature read of report 0, then the second frame.
            if (!io.SetFeature(CustomFrame()) || !io.SetFeature(StartFrame)
                || !io.GetFeature(0, readback) || !io.SetFeature(SecondFrame))
                return HidLightingPaint.Failed;
            // Writes the eight reports in buffer order, each with a 1000 timeout value; the first
            // failed write aborts the rest and fails the paint.
            foreach (var report in SlotReports(lights, colors))
                if (!io.WriteOutput(report, 1000)) return HidLightingPaint.Failed;
            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }

    // Each light's color sits in its address's four-byte slot (first byte left zero); the buffer
    // ships 64 bytes per 65-byte output report.
    internal static List<byte[]> SlotReports(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        // Addresses not passed in keep zero color, so their lights go dark in the streamed frame.
        var buffer = new byte[ColorBufferSize];
        int count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
        for (int index = 0; index < count; index++)
        {
            int address = lights[index].Address;
            // Skips addresses outside 0..127, since those are the only ones whose slot fits the
            // 512-byte buffer.
            if (address < 0 || address * 4 + 3 >= buffer.Length) continue;
            // Slot byte 0 stays zero, followed by red, green and blue, and the integer's top byte
            // is dropped. For example, address 11 fills buffer bytes 45..47.
            buffer[address * 4 + 1] = (byte)(colors[index] >> 16);
            buffer[address * 4 + 2] = (byte)(colors[index] >> 8);
            buffer[address * 4 + 3] = (byte)colors[index];
        }
        var reports = new List<byte[]>(8);
        for (int section = 0; section < 8; section++)
        {
            var report = new byte[OutputSize];
            // Report byte 0 stays zero, and buffer bytes 64*section through 64*section+63 fill
            // report bytes 1..64. Address 11's color therefore lands in report 0 at bytes 46..48.
            Array.Copy(buffer, 64 * section, report, 1, 64);
            reports.Add(report);
        }
        return reports;
    }

    internal static byte[] Checked(params byte[] body)
    {
        // Byte 0 stays zero and the body fills bytes 1..7, so callers pass exactly seven bytes.
        var packet = new byte[ReportSize];
        body.CopyTo(packet, 1);
        byte sum = 0xFF;
        // The checksum is 0xFF minus bytes 1..7, wrapping within a byte. CustomFrame's body sums
        // to 0x74, so its byte 8 is 0x8B.
        for (int index = 1; index < 8; index++) sum -= packet[index];
        packet[8] = sum;
        return packet;
    }
    /// <summary>
    /// Single-color frame for a uniform keyboard, with RGB in body bytes 3..5 next to the 0x32
    /// brightness.
    /// </summary>
    internal static byte[] DirectFrame(int rgb)
        => Checked(0x08, 0x01, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 0x32, 0x00);
    /// <summary>
    /// Custom-mode frame that opens the per-key stream; it carries the CustomMode and BrightnessMax
    /// values as literals.
    /// </summary>
    internal static byte[] CustomFrame() => Checked(0x08, 0x00, 0x33, 0x01, 0x32, 0x05, 0x01);

    // The indexed color picked by which channels reach the brightest channel's level.
    internal static byte ColorIndex(int rgb)
    {
        int red = rgb >> 16 & 0xFF, green = rgb >> 8 & 0xFF, blue = rgb & 0xFF;
        int maximum = Math.Max(red, Math.Max(green, blue));
        // Guards the division when all channels are zero, which then selects s_index[0,0,0].
        if (maximum == 0) maximum = 1;
        // Integer division yields 1 only for channels equal to the maximum. For 0xFF8000 the
        // maximum is 255, so red gives 1, green gives 128/255 = 0 and blue gives 0, selecting
        // s_index[1,0,0].
        return s_index[red / maximum, green / maximum, blue / maximum];
    }

    // Static's color: the brightness byte is zero exactly when the RGB is all zero, otherwise 50.
    internal static byte[] StaticFrame(int rgb)
    {
        byte brightness = (rgb & 0xFFFFFF) == 0 ? (byte)0 : BrightnessMax;
        // The color reaches the device only as the ColorIndex byte, so shades collapse to which
        // channels are at the maximum.
        return Checked(0x08, 0x00, 0x01, 0x00, brightness, ColorIndex(rgb), 0x01);
    }
}
