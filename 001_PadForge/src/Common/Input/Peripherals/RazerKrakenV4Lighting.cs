using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The Razer Kraken V4 family, over 64-byte output reports with Report ID 0x02.
///
/// Each report carries the device's transaction ID, the data size, the command class,
/// the command and a wireless flag, 0x80 only on the wireless PIDs, then the arguments.
/// Every paint sends the colours whole as one direct report; handing back returns the
/// headset to its wave effect.
/// </summary>
internal sealed partial class RazerKrakenV4Lighting : IHidLightingFamily
{
    /// <summary>
    /// One shared instance, and with it one shared model cache.
    /// </summary>
    public static readonly RazerKrakenV4Lighting Instance = new();

    /// <summary>The SDK device-type string.</summary>
    internal const string Detector = "DetectRazerKrakenV4Controllers";

    /// <summary>The wireless PIDs, whose reports carry the wireless flag.</summary>
    internal const ushort KrakenV4Wireless = 0x056C;
    /// <summary>
    /// 0x056C and 0x0588 are the only PIDs given the 0x80 flag.
    /// </summary>
    internal const ushort KittyV3ProWireless = 0x0588;

    /// <summary>Report ID 0x02 for every write.</summary>
    internal const byte ReportId = 0x02;
    /// <summary>64 bytes, the whole report.</summary>
    internal const int ReportLength = 64;
    /// <summary>The transaction ID.</summary>
    internal const int TransactionAt = 0x02;
    /// <summary>The data size.</summary>
    internal const int SizeAt = 0x06;
    /// <summary>The command class.</summary>
    internal const int ClassAt = 0x07;
    /// <summary>The command.</summary>
    internal const int CommandAt = 0x08;
    /// <summary>0x80 when the headset is reached through its wireless dongle.</summary>
    internal const int WirelessAt = 0x09;
    /// <summary>Everything past it is the command's own.</summary>
    internal const int ArgumentsAt = 0x0A;
    /// <summary>The most argument bytes one report takes.</summary>
    internal const int ArgumentCount = 52;

    /// <summary>The effect setting.</summary>
    internal const byte SetMode = 0xC0;
    /// <summary>The brightness setting.</summary>
    internal const byte SetBrightness = 0xC1;

    /// <summary>The spectrum wave effect.</summary>
    internal const byte ModeWave = 0x04;

    /// <summary>Full brightness.</summary>
    internal const byte MaxBrightness = 0xFF;

    /// <summary>The repaint period, in milliseconds.</summary>
    internal const int RepaintMs = 50;

    /// <summary>
    /// Keyed by name and PID, and guarded by its own lock in Match.
    /// </summary>
    private readonly Dictionary<(string Name, ushort ProductId), HidLightingModel> _models = new();

    public string Name => "Razer Kraken V4";

    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        var registration = RazerHidTable.Match(collection, Detector);
        // Every report is a full 64 bytes, so a shorter output report cannot carry one.
        if (registration is null || collection.OutputReportLength < ReportLength) return null;

        lock (_models)
        {
            var key = (registration.Name, collection.ProductId);
            return _models.TryGetValue(key, out var cached) ? cached : _models[key] = Model(registration.Name, collection.ProductId);
        }
    }

    internal HidLightingModel Model(string name, ushort productId)
    {
        // The device's own transaction ID, 0x60 where the table knows no device.
        var device = RazerHidTable.Device(productId);
        // 0x60 is used where the table has no entry for the PID.
        var transaction = device is not null ? device.TransactionId : (byte)0x60;
        // An unknown PID is driven as a single light.
        var columns = device?.Columns ?? 1;
        var wireless = WirelessFlag(productId);
        return new()
        {
            Family = this,
            Name = name,
            Programs = VendorPrograms.Razer,
            Map = RazerHidTable.MapOf(productId),
            RepaintMs = RepaintMs,
            Begin = (io, _) => io is null ? null : new Session(transaction, wireless, columns),
        };
    }

    /// <summary>0x80 on the wireless PIDs, 0x00 on the rest.</summary>
    internal static byte WirelessFlag(ushort productId)
        => productId is KrakenV4Wireless or KittyV3ProWireless ? (byte)0x80 : (byte)0x00;

    /// <summary>
    /// One command's report: the Report ID, then the device's own transaction ID at 0x02,
    /// data size, class, command, the wireless flag, the arguments, and zeros out to 64.
    /// </summary>
    internal static byte[] Report(byte transaction, byte wireless, byte commandClass, byte command, int dataSize, ReadOnlySpan<byte> arguments)
    {
        // 0x0A plus 52 ends at byte 61, so bytes 62 and 63 always stay zero, as do bytes 1 and 3
        // to 5.
        if (arguments.Length > ArgumentCount)
            throw new ArgumentOutOfRangeException(nameof(arguments));

        var report = new byte[ReportLength];
        report[0] = ReportId;
        report[TransactionAt] = transaction;
        // The size is cast to a byte, so only its low 8 bits go out.
        report[SizeAt] = (byte)dataSize;
        report[ClassAt] = commandClass;
        report[CommandAt] = command;
        report[WirelessAt] = wireless;
        arguments.CopyTo(report.AsSpan(ArgumentsAt));
        return report;
    }

    /// <summary>
    /// The colours, sent whole, with the last LED's index in the fifth argument byte and
    /// one RGB triplet a light after it; lights without a colour are black.
    /// </summary>
    internal static byte[] DirectReport(byte transaction, byte wireless, int columns, IReadOnlyList<int> colors)
    {
        // With the 52-byte cap, 15 lights fit (5 + 45 = 50); 16 would need 53 bytes, and Report
        // throws.
        var arguments = new byte[5 + 3 * columns];
        // The last light's index, so 4 lights give 3.
        arguments[4] = (byte)(columns - 1);
        for (var column = 0; column < columns; column++)
        {
            var rgb = colors is not null && column < colors.Count ? colors[column] : 0;
            arguments[5 + 3 * column] = (byte)(rgb >> 16);
            arguments[6 + 3 * column] = (byte)(rgb >> 8);
            arguments[7 + 3 * column] = (byte)rgb;
        }
        // The data size always equals the argument count: 2 lights give 5 + 6 = 11.
        return Report(transaction, wireless, 0x0F, 0x03, 5 + 3 * columns, arguments);
    }

    /// <summary>Arms the hand-back on the first paint and sends the colours on every one.</summary>
    internal sealed class Session(byte transaction, byte wireless, int columns) : HidLightingSession
    {
        /// <summary>
        /// Empty until the first paint, so a session that never painted hands nothing back.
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
            // Armed before the first colours go out, and armed again on the first paint after each
            // hand-back.
            if (_crash.Length == 0)
                _crash = WaveMode(transaction, wireless);

            // No mode switch comes first here; each paint is just the single direct report.
            return io.WriteOutput(DirectReport(transaction, wireless, columns, colors), 1000)
                ? HidLightingPaint.Sent
                : HidLightingPaint.Failed;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            if (_crash.Length == 0)
                return true;
            foreach (var report in _crash)
                if (!io.WriteOutput(report, 1000))
                    return false;
            // Cleared only after every write succeeds, so a failed hand-back keeps its frames for
            // another attempt.
            _crash = [];
            return true;
        }
    }
}
