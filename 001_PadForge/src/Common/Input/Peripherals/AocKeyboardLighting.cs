using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// AOC keyboards. The mice on the same vendor id are <see cref="AocMouseLighting"/> and the
/// mousemats <see cref="AocMousematLighting"/>.
/// </summary>
/// <remarks>
/// <para>The session starts by writing the settings for custom mode between a start and an end
/// command. Every paint then sends the start command, the 361-byte custom frame as a feature
/// report, and the end command.</para>
/// </remarks>
sealed class AocKeyboardLighting : IHidLightingFamily
{
    internal const string OpenRgbFamily = "AOCKeyboardController";
    internal const ushort VendorId = 0x3938;

    internal const int CommandSize = 64;
    internal const int ConfigSize = 117;
    internal const int CustomSize = 361;
    internal const int Leds = 120;
    internal const byte CustomMode = 0x09;

    /// <summary>The brightness written with custom mode.</summary>
    internal const byte Brightness = 3;

    /// <summary>
    /// The wait after the start command and after the frame. The wait after the end command is
    /// <see cref="EndMs"/> when the session starts, and this one during a paint.
    /// </summary>
    internal const int GapMs = 5;

    internal const int EndMs = 10;
    internal const int RepaintMs = 50;

    public static readonly AocKeyboardLighting Instance = new();

    readonly KeyboardLedNames.ModelCache _models = new();

    public string Name => "AOC";

    public HidLightingModel Match(HidCollectionInfo collection)
    {
        if (collection is null || collection.VendorId != VendorId)
            return null;

        var regs = HidFamilies.OpenRgbRegistrations.Match(OpenRgbFamily, collection);
        if (regs.Count == 0)
            return null;

        // The custom frame goes out as a 361-byte feature report, so a shorter feature report
        // cannot carry it.
        if (collection.FeatureReportLength < CustomSize)
            return null;

        // The cache key joins the registration name with the decimal product id.
        return _models.Get(regs[0].Name + collection.ProductId, () => Model(regs[0].Name, collection.ProductId));
    }

    /// <summary>
    /// The keys from the layout table <c>aoc_keyboard_offset_values</c>.
    /// </summary>
    internal static List<LightInfo> Lights() =>
        KeyboardLedNames.FromLayout(KeyboardLayouts.Build("aoc_keyboard_offset_values", KeyboardLayout.AnsiQwerty));

    static HidLightingModel Model(string name, ushort productId) => new()
    {
        Family = Instance,
        Name = name,
        Map = new LightMap(Lights(), "OpenRGB RGBController_AOCKeyboard.cpp")
        {
            Product = $"aoc:{VendorId:X4}:{productId:X4}",
        },
        RepaintMs = RepaintMs,
        Begin = (io, wait) => Begin(io, wait),
    };

    /// <summary>
    /// The 64-byte command: start is <c>09 21</c>, end <c>09 22</c>; no report id, so byte 0 is
    /// the command.
    /// </summary>
    internal static byte[] Command(bool end)
    {
        var packet = new byte[CommandSize];
        packet[0] = CustomMode;
        packet[1] = end ? (byte)0x22 : (byte)0x21;
        return packet;
    }

    /// <summary>
    /// The 117-byte settings: the mode, then in the mode's nine-byte block the colour, random,
    /// direction, speed and brightness, then a checksum.
    /// </summary>
    internal static byte[] Config(byte mode, byte random, byte brightness, byte speed, byte direction, int color)
    {
        var packet = new byte[ConfigSize];
        packet[0] = 0x14;
        packet[1] = 0x01;
        packet[6] = mode;
        // Each mode has a nine-byte block at 7 + 9 * mode. Custom mode 9 fills bytes 88 to 94. The
        // mode must stay at or below 11 so that its block ends before the checksum at byte 115.
        int i = 7 + 9 * mode;
        packet[i] = (byte)(color >> 16);
        packet[i + 1] = (byte)(color >> 8);
        packet[i + 2] = (byte)color;
        packet[i + 3] = random;
        packet[i + 4] = direction;
        packet[i + 5] = speed;
        packet[i + 6] = brightness;

        // 0x4A9E plus the first 115 bytes, its low byte first.
        ushort sum = 0x4A9E;
        // The ushort sum wraps, so the checksum is the total modulo 65536.
        for (int k = 0; k < 115; k++)
            sum += packet[k];
        packet[115] = (byte)sum;
        packet[116] = (byte)(sum >> 8);
        return packet;
    }

    /// <summary>
    /// The 361-byte frame: <c>0x20</c>, then 120 reds, 120 greens and 120 blues by address.
    /// </summary>
    internal static byte[] Custom(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        var bgr = KeyboardLedNames.ByAddress(lights, colors, Leds);
        var packet = new byte[CustomSize];
        packet[0] = 0x20;
        for (int i = 0; i < Leds; i++)
        {
            // There are three planes of 120 bytes: red at 1 to 120, green at 121 to 240 and blue
            // at 241 to 360. That makes 1 + 3 * 120 = 361 bytes.
            packet[i + 1] = (byte)(bgr[i] >> 16);
            packet[i + 121] = (byte)(bgr[i] >> 8);
            packet[i + 241] = (byte)bgr[i];
        }
        return packet;
    }

    /// <summary>
    /// Writes the start command, the settings for custom mode and the end command.
    /// </summary>
    static HidLightingSession Begin(IHidReportChannel io, Action<int> wait)
    {
        if (io is null)
            return null;

        // The settings only take effect between the start and end commands. Any failed write
        // returns null, and no session is created.
        if (!io.WriteOutput(Command(false), 1000))
            return null;
        wait(GapMs);

        // These are custom mode at brightness 3, with the colour, random flag, speed and direction
        // all zero.
        var settings = Config(CustomMode, 0x00, Brightness, 0x00, 0x00, 0x000000);
        if (!io.SetFeature(settings))
            return null;
        wait(GapMs);

        if (!io.WriteOutput(Command(true), 1000))
            return null;
        // The session start waits EndMs here. A paint waits only GapMs after its end command.
        wait(EndMs);

        return new Session();
    }

    internal sealed class Session : HidLightingSession
    {
        public override bool Feature => false;
        public override byte[][] CrashFrames => System.Array.Empty<byte[]>();

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // Every paint wraps its frame in the same start and end commands that bracket the
            // settings.
            if (io is null || !io.WriteOutput(Command(false), 1000))
                return HidLightingPaint.Failed;
            wait(GapMs);

            if (!io.SetFeature(Custom(lights, colors)))
                return HidLightingPaint.Failed;
            wait(GapMs);

            if (!io.WriteOutput(Command(true), 1000))
                return HidLightingPaint.Failed;
            wait(GapMs);

            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }
}
