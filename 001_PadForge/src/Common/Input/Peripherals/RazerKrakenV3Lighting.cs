using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The Razer Kraken V3 headsets, over the single HID collection each of them registers.
///
/// Every write is a 15-byte output report with Report ID 0x40 that sets the mode, the
/// brightness or the colours. The first paint puts the headset in direct mode at full
/// brightness; handing back returns it to its own wave effect at full brightness.
/// </summary>
internal sealed class RazerKrakenV3Lighting : IHidLightingFamily
{
    /// <summary>
    /// One shared instance, so its model cache is shared too.
    /// </summary>
    public static readonly RazerKrakenV3Lighting Instance = new();

    /// <summary>The SDK device-type string.</summary>
    internal const string Detector = "DetectRazerKrakenV3Controllers";

    /// <summary>Every report's Report ID.</summary>
    internal const byte ReportId = 0x40;

    /// <summary>15 bytes: the ID, the command, thirteen argument bytes and their zero padding.</summary>
    internal const int ReportLength = 15;

    /// <summary>COMMAND: whether the headset holds the colours or plays its own effect.</summary>
    internal const byte CommandMode = 0x01;

    /// <summary>COMMAND: the global brightness, 0x00 to 0xFF.</summary>
    internal const byte CommandBrightness = 0x02;

    /// <summary>COMMAND: the colours themselves, sent complete on every frame.</summary>
    internal const byte CommandColors = 0x03;

    /// <summary>MODE: per-colour control.</summary>
    internal const byte ModeDirect = 0x08;

    /// <summary>The headset's own effect, to hand it to on the way out.</summary>
    internal const byte ModeWave = 0x03;

    /// <summary>Full brightness.</summary>
    internal const byte MaxBrightness = 0xFF;

    /// <summary>The repaint period, in milliseconds.</summary>
    internal const int RepaintMs = 50;

    /// <summary>
    /// Keyed by name and PID; it is only touched under its own lock in Match.
    /// </summary>
    private readonly Dictionary<(string Name, ushort ProductId), HidLightingModel> _models = new();

    public string Name => "Razer Kraken V3";

    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        var registration = RazerHidTable.Match(collection, Detector);
        // A 15-byte report has to fit, or the collection is not claimed.
        if (registration is null || collection.OutputReportLength < ReportLength) return null;

        lock (_models)
        {
            var key = (registration.Name, collection.ProductId);
            return _models.TryGetValue(key, out var cached) ? cached : _models[key] = Model(registration.Name, collection.ProductId);
        }
    }

    internal HidLightingModel Model(string name, ushort productId)
    {
        var map = RazerHidTable.MapOf(productId);
        // A PID the table does not know is driven as a single light.
        var columns = RazerHidTable.Device(productId)?.Columns ?? 1;
        return new()
        {
            Family = this,
            Name = name,
            Programs = VendorPrograms.Razer,
            Map = map,
            RepaintMs = RepaintMs,
            Begin = (io, _) => io is null ? null : new Session(columns),
        };
    }

    /// <summary>
    /// One report: Report ID, command, the arguments, then zeros out to the report's end.
    /// </summary>
    internal static byte[] Report(byte command, ReadOnlySpan<byte> arguments)
    {
        var report = new byte[ReportLength];
        report[0] = ReportId;
        report[1] = command;
        // Arguments start at byte 2. More than 13 bytes does not fit, and CopyTo throws.
        arguments.CopyTo(report.AsSpan(2));
        return report;
    }

    /// <summary>COMMAND_MODE, argument bytes 0x00, the report length and the mode.</summary>
    internal static byte[] ModeReport(byte mode)
        => Report(CommandMode, stackalloc byte[] { 0x00, ReportLength, mode });

    /// <summary>COMMAND_BRIGHTNESS, argument bytes 0x0000 + brightness.</summary>
    internal static byte[] BrightnessReport(byte brightness)
        => Report(CommandBrightness, stackalloc byte[] { 0x00, 0x00, brightness });

    /// <summary>
    /// The colour frame, sent whole: a leading zero byte, then one RGB triplet a light, as
    /// many as the report holds; lights without a colour are black.
    /// </summary>
    internal static byte[] ColorsReport(int columns, IReadOnlyList<int> colors)
    {
        // The loop condition caps this at four lights: light 3 fills argument bytes 10 to 12,
        // which are report bytes 12 to 14. Argument byte 0 always stays zero.
        var arguments = new byte[ReportLength - 2];
        for (var column = 0; column < columns && 3 + 3 * column < arguments.Length; column++)
        {
            // A null list, or one shorter than the light count, paints the remaining lights black.
            var rgb = colors is not null && column < colors.Count ? colors[column] : 0;
            arguments[1 + 3 * column] = (byte)(rgb >> 16);
            arguments[2 + 3 * column] = (byte)(rgb >> 8);
            arguments[3 + 3 * column] = (byte)rgb;
        }
        return Report(CommandColors, arguments);
    }

    /// <summary>Direct mode: the mode first, then full brightness.</summary>
    internal static byte[][] DirectMode() => [ModeReport(ModeDirect), BrightnessReport(MaxBrightness)];

    /// <summary>Its own effect back and full brightness: the crash form.</summary>
    internal static byte[][] WaveMode() => [ModeReport(ModeWave), BrightnessReport(MaxBrightness)];

    /// <summary>Puts the headset in direct mode on the first paint and hands it its own effect back.</summary>
    internal sealed class Session(int columns) : HidLightingSession
    {
        /// <summary>
        /// False at the start and again after each successful hand-back, so the next paint
        /// re-enters direct mode.
        /// </summary>
        private bool _direct;
        /// <summary>
        /// Empty until the first paint. A session that never painted has nothing to restore.
        /// </summary>
        private byte[][] _crash = Array.Empty<byte[]>();

        public override bool Feature => false;
        public override byte[][] CrashFrames => _crash;

        public override HidLightingPaint Paint(
            IHidReportChannel io,
            Action<int> wait,
            IReadOnlyList<LightInfo> lights,
            IReadOnlyList<int> colors)
        {
            if (!_direct)
            {
                // Armed before the first mode report, and again after every hand-back.
                _crash = WaveMode();
                foreach (var report in DirectMode())
                    if (!io.WriteOutput(report, 1000))
                        return HidLightingPaint.Failed;
                // Set only once both mode writes succeed. After a failure, the next paint sends
                // them again.
                _direct = true;
            }

            // Every paint sends the full colour frame, even when nothing has changed.
            return io.WriteOutput(ColorsReport(columns, colors), 1000)
                ? HidLightingPaint.Sent
                : HidLightingPaint.Failed;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            // Nothing has been painted since the start or since the last hand-back.
            if (_crash.Length == 0)
                return true;
            foreach (var report in _crash)
                if (!io.WriteOutput(report, 1000))
                    return false;
            // Reset only after every write succeeds. After a failed write, the frames stay armed
            // so a later hand-back can try again.
            _direct = false;
            _crash = [];
            return true;
        }
    }
}
