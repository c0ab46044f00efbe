/*
 * Drives Alienware monitor LEDs through HID output reports, in one of two protocols chosen by the
 * OpenRGB detector that matched. The 65-byte QF variant sends three init frames at Begin, then one
 * checksummed colour frame per write. The 193-byte DWF variant sends nothing at Begin; for every
 * write it runs a login handshake (start, read an input report, derive a key with GenerateKey,
 * send the key) before the colour frame. Both sessions take their writes from Writes, which turns
 * the light list into one all-LED write or three per-LED writes.
 */
using System.Numerics;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Alienware monitors (OpenRGB <c>AlienwareMonitorController</c>): the logo and two further LEDs.
/// Nothing restores the lights at teardown.
/// </summary>
internal sealed class AlienwareMonitorLighting : IHidLightingFamily
{
    // Constants.
    internal const string OpenRgbFamily = "AlienwareMonitorController";
    /// <summary>
    /// Match rejects every other vendor before it looks up registrations.
    /// </summary>
    internal const ushort VendorId = 0x187C;

    // The 2724DM shares the 3423DWF driver under its product ID.
    internal const ushort Aw3423Dwf = 0x100E;
    /// <summary>
    /// The swap is used only for the lookup; the caller's original product ID still names the model
    /// and fills the map's Product string.
    /// </summary>
    internal const ushort Aw2724Dm = 0x1010;
    /// <summary>
    /// Report sizes for the two protocols; Match requires the collection's output report length to
    /// reach the size its detector needs.
    /// </summary>
    internal const int QfReportSize = 65;
    internal const int DwfReportSize = 193;
    /// <summary>
    /// Bytes kept from the DWF input report after its report ID; GenerateKey reads indexes 0 to 15.
    /// </summary>
    internal const int DwfResponseLength = 17;
    /// <summary>
    /// QfWaitMs times 20, which is 1000, is the second argument of every WriteOutput call in both
    /// sessions. QfWaitMs also spaces QF writes, while DWF waits 200 ms after each colour.
    /// </summary>
    internal const int QfWaitMs = 50;
    internal const int DwfWaitMs = 200;

    // The three LED values; target 11 addresses all of them together.
    internal static readonly byte[] LedValues = [1, 2, 8];
    internal const byte AllTarget = 11;

    /// <summary>The seed the login key is derived from.</summary>
    private static readonly byte[] OemKey =
        [0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00];
    /// <summary>
    /// Handed to each model as its RepaintMs.
    /// </summary>
    internal const int RepaintMs = 50;

    public string Name => "Alienware Monitor";
    /// <summary>
    /// Lookups use the display name, so the 2724DM gets a model separate from the 3423DWF's.
    /// </summary>
    private readonly KeyboardLedNames.ModelCache _models = new();
    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        if (collection is null || collection.VendorId != VendorId)
            return null;

        ushort product = collection.ProductId;
        // The copy carrying the 3423DWF product ID is what the registration lookup and the
        // report-length check see.
        if (product == Aw2724Dm)
            collection = collection with { ProductId = Aw3423Dwf };

        var matches = OpenRgbRegistrations.Match(OpenRgbFamily, collection, -1);
        if (matches.Count == 0)
            return null;

        var hit = matches[0];
        // The detector name chooses the protocol: the DWF login exchange or the 65-byte QF frames.
        bool dwf = hit.Detector == "DetectAlienwareAW3423DWFControllers";
        if (collection.OutputReportLength < (dwf ? DwfReportSize : QfReportSize))
            return null;

        string name = product == Aw2724Dm ? "Alienware AW2724DM" : hit.Name;
        return _models.Get(name, () => Model(name, product, dwf));
    }
    // Entry.
    public static readonly AlienwareMonitorLighting Instance = new();

    /// <summary>The logo and the two other LEDs.</summary>
    internal static IReadOnlyList<LightInfo> Lights()
        =>
        [
            new LightInfo(LedValues[0], LightKind.Logo),
            new LightInfo(LedValues[1], LightKind.Other),
            new LightInfo(LedValues[2], LightKind.Status),
        ];
    /// <summary>
    /// The DWF Begin needs no device exchange, while the QF Begin sends its init frames.
    /// </summary>
    private static HidLightingModel Model(string name, ushort productId, bool dwf)
        => new()
        {
            Family = Instance,
            Name = name,
            Map = new LightMap(Lights(), dwf
                ? "OpenRGB RGBController_AlienwareAW3423DWF.cpp"
                : "OpenRGB RGBController_AlienwareMonitor.cpp")
            {
                Product = $"alienware:{VendorId:X4}:{productId:X4}",
            },
            Programs = [VendorPrograms.AlienwareCommandCenter],
            RepaintMs = RepaintMs,
            Begin = dwf ? BeginDwf : BeginQf,
        };

    /// <summary>
    /// Equal colours on all three LEDs collapse to the single all-LED write.
    /// </summary>
    internal static List<(byte Value, int Rgb)> Writes(
        IReadOnlyList<LightInfo> lights,
        IReadOnlyList<int> colors)
    {
        // LEDs given no colour stay 0, so they are written black.
        var rgb = new int[LedValues.Length];
        int count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
        for (int i = 0; i < count; i++)
        {
            // Addresses above 255 are dropped even when their low byte matches: 257 cuts to 1,
            // which IndexOf finds, but the range check rejects it.
            int led = Array.IndexOf(LedValues, (byte)lights![i].Address);
            if (led >= 0 && lights[i].Address <= byte.MaxValue)
                rgb[led] = colors![i] & 0xFFFFFF;
        }

        var writes = new List<(byte, int)>(LedValues.Length);
        // When all three are equal, including the all-zero case with no lights, a single write
        // goes to target 11: three 0xFF0000 colours become (11, 0xFF0000).
        if (rgb[0] == rgb[1] && rgb[1] == rgb[2])
        {
            writes.Add((AllTarget, rgb[0]));
            return writes;
        }

        // Otherwise LEDs 1, 2 and 8 are written in that order.
        for (int led = 0; led < LedValues.Length; led++)
            writes.Add((LedValues[led], rgb[led]));
        return writes;
    }

    // The 65-byte output frames, one report per LED.
    private static byte[] QfReport(byte fill, params byte[] bytes)
    {
        // Unset bytes take the fill value: 0xFF for the colour frame and the first two init
        // frames, 0x00 for the last. Byte 0 is report ID 0, and the payload starts at byte 1.
        var report = new byte[QfReportSize];
        Array.Fill(report, fill);
        report[0] = 0x00;
        bytes.CopyTo(report, 1);
        return report;
    }
    internal static byte[][] QfInitFrames() =>
    [
        QfReport(0xFF, 0x95, 0x00, 0x00, 0x00),
        QfReport(0xFF, 0x92, 0x37, 0x08, 0x00, 0x51, 0x85, 0x01, 0xFE,
            0x03, 0x00, 0x06, 0x40),
        QfReport(0x00, 0x93, 0x37, 0x12),
    ];
    internal static byte[] QfColorFrame(byte led, int rgb)
    {
        // The payload puts the LED at byte 9, red, green and blue at bytes 10 to 12, and 0x64 at
        // byte 13.
        byte[] frame = QfReport(0xFF, 0x92, 0x37, 0x0A, 0x00, 0x51, 0x87, 0xD0, 0x04, led,
            (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 0x64);
        // From byte 5 through byte 13 inclusive.
        byte check = 0x6E;
        // For LED 1 and black: 0x6E ^ 0x51 ^ 0x87 ^ 0xD0 ^ 0x04 ^ 0x01 ^ 0x64 = 0x09, stored at
        // byte 14; bytes 15 onward stay 0xFF.
        for (int i = 5; i <= 13; i++)
            check ^= frame[i];
        frame[14] = check;
        return frame;
    }
    private static HidLightingSession? BeginQf(IHidReportChannel io, Action<int> wait)
    {
        // A null channel gives no session.
        if (io is null)
            return null;

        foreach (var init in AlienwareMonitorLighting.QfInitFrames())
        {
            // The three init frames go out in order, 50 ms apart, and any failed write aborts
            // Begin.
            if (!io.WriteOutput(init, AlienwareMonitorLighting.QfWaitMs * 20))
                return null;
            wait(AlienwareMonitorLighting.QfWaitMs);
        }

        return new QfSession();
    }

    // The 193-byte DWF login pair and colour frames.
    private static byte[] DwfReport(params (int Index, byte Value)[] data)
    {
        // Indexes are payload offsets, shifted one past the report ID at byte 0; unset bytes stay
        // zero.
        var report = new byte[DwfReportSize];
        foreach (var (index, value) in data)
            report[1 + index] = value;
        return report;
    }
    internal static byte[] DwfLoginStart()
        => DwfReport((0, 0x40), (1, 0xE1), (2, 0x01));
    internal static byte[] DwfLoginKey(byte[] key)
    {
        var report = DwfReport((0, 0x40), (1, 0xE1), (2, 0x02));
        // The key lands at byte 65, which is payload offset 64, and at most 8 key bytes are
        // copied.
        Array.Copy(key, 0, report, QfReportSize, Math.Min(key.Length, 8));
        return report;
    }
    internal static byte[] DwfColorFrame(byte led, int rgb)
    {
        // The brightness byte depends on the LED; the all-LED target 11 falls through to 0xFC.
        byte brightness = led switch
        {
            0x08 => 0xFF,
            0x02 => 0xF5,
            0x01 => 0xF6,
            _ => 0xFC,
        };

        // Payload offsets 64 to 72 repeat the QF colour payload from bytes 5 to 13, with the
        // brightness at offset 73.
        return DwfReport(
            (0, 0x40), (1, 0xC6), (6, 0x0A), (8, 0x6E), (10, 0x82),
            (64, 0x51),
            (65, 0x87), (66, 0xD0), (67, 0x04), (68, led),
            (69, (byte)(rgb >> 16)), (70, (byte)(rgb >> 8)), (71, (byte)rgb), (72, 0x64),
            (73, brightness));
    }
    internal static byte[] GenerateKey(byte[] response)
    {
        // Bytes the first loop does not produce stay zero until the XOR with the answer.
        var key = new byte[8];
        int o = 0;
        // Bit 0 plus bit 4 of each seed byte gives a run of 0 to 2 key bytes. Each emitted byte is
        // the XOR of the current and the next seed byte, and i advances with each one, so a run
        // consumes the seed bytes it reads.
        for (int i = 0; i < OemKey.Length && o < 8; i++)
        {
            int run = (OemKey[i] & 0x01) + ((OemKey[i] & 0x10) >> 4);
            for (int j = 0; j < run && o < 8; j++, o++)
            {
                key[o] = (byte)(OemKey[i + 1] ^ OemKey[i]);
                i++;
            }
        }

        byte[] answer;
        // The parity of response bytes 15 and 0 taken together decides which half of the response
        // becomes the answer.
        if ((BitOperations.PopCount((uint)response[15] | ((uint)response[0] << 8)) & 1) != 0)
        {
            answer = new byte[8];
            Array.Copy(response, 0, answer, 0, 8);
            // With odd parity, the answer is the first eight bytes, and the byte at response[14] &
            // 7 is mixed with its partner eight places later.
            int index = response[14] & 0x07;
            answer[index] ^= response[index + 8];
        }
        else
        {
            answer = new byte[8];
            Array.Copy(response, 8, answer, 0, 8);
            // With even parity, the answer is bytes 8 to 15, and the byte at response[6] & 7 is
            // mixed with the byte at the same index in the first half.
            int index = response[6] & 0x07;
            answer[index] ^= response[index];
        }

        // The key is the expanded seed XORed byte by byte with the chosen answer.
        for (int i = 0; i < 8; i++)
            key[i] ^= answer[i];
        return key;
    }

    /// <summary>
    /// Only a channel that can read input reports qualifies, because each DWF paint reads the login
    /// answer; nothing is sent here.
    /// </summary>
    private static HidLightingSession? BeginDwf(IHidReportChannel io, Action<int> wait)
        => io is IHidInputReportReader ? new DwfSession() : null;

    /// <summary>One colour frame per LED write.</summary>
    internal sealed class QfSession : HidLightingSession
    {
        /// <summary>
        /// Both monitor sessions use output reports, not feature reports.
        /// </summary>
        public override bool Feature => false;

        public override byte[][] CrashFrames { get; } = [];

        public override HidLightingPaint Paint(
            IHidReportChannel io,
            Action<int> wait,
            IReadOnlyList<LightInfo> lights,
            IReadOnlyList<int> colors)
        {
            if (io is null)
                return HidLightingPaint.Failed;

            // Each write from Writes is one checksummed frame followed by a 50 ms pause; the first
            // failed write ends the paint.
            foreach (var (led, rgb) in AlienwareMonitorLighting.Writes(lights, colors))
            {
                if (!io.WriteOutput(
                    AlienwareMonitorLighting.QfColorFrame(led, rgb), AlienwareMonitorLighting.QfWaitMs * 20))
                    return HidLightingPaint.Failed;
                wait(AlienwareMonitorLighting.QfWaitMs);
            }

            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }
    /// <summary>One login pair per LED, the key derived from the 17-byte answer.</summary>
    internal sealed class DwfSession : HidLightingSession
    {
        public override bool Feature => false;

        public override byte[][] CrashFrames { get; } = [];

        public override HidLightingPaint Paint(
            IHidReportChannel io,
            Action<int> wait,
            IReadOnlyList<LightInfo> lights,
            IReadOnlyList<int> colors)
        {
            // The login answer needs an input-report read, so any other kind of channel fails the
            // paint.
            if (io is not IHidInputReportReader reader)
                return HidLightingPaint.Failed;

            foreach (var (led, rgb) in AlienwareMonitorLighting.Writes(lights, colors))
            {
                // The full login runs again for every LED write, so three separate colours mean
                // three handshakes.
                if (!io.WriteOutput(
                    AlienwareMonitorLighting.DwfLoginStart(), AlienwareMonitorLighting.QfWaitMs * 20))
                    return HidLightingPaint.Failed;

                var answer = new byte[DwfReportSize];
                // Reads with report ID 0 into a full 193-byte buffer.
                if (!reader.GetInputReport(0, answer))
                    return HidLightingPaint.Failed;

                // The response is the report minus its report ID.
                var response = new byte[AlienwareMonitorLighting.DwfResponseLength];
                Array.Copy(answer, 1, response, 0, AlienwareMonitorLighting.DwfResponseLength);
                if (!io.WriteOutput(
                    AlienwareMonitorLighting.DwfLoginKey(AlienwareMonitorLighting.GenerateKey(response)),
                    AlienwareMonitorLighting.QfWaitMs * 20))
                    return HidLightingPaint.Failed;

                // The colour frame goes out only after the key write has succeeded.
                if (!io.WriteOutput(
                    AlienwareMonitorLighting.DwfColorFrame(led, rgb), AlienwareMonitorLighting.QfWaitMs * 20))
                    return HidLightingPaint.Failed;
                // Waits 200 ms between LED writes, so three separate colours spend 600 ms waiting
                // per paint.
                wait(AlienwareMonitorLighting.DwfWaitMs);
            }

            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }
}
