using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The classic Razer Kraken family's lighting - Kraken (1284), Kraken V2 (1296),
/// Kraken Ultimate (1319) and Kitty Black Edition V2 (1376).
///
/// Every picture is a pair of RAM writes in 37-byte output reports on the dongle's own
/// HID collection: the colour, then the effect byte. The effect byte sits at one address
/// on the V2, the Ultimate and the Kitty and at an older one on the plain Kraken.
///
/// When a session begins, the effect and the colour the headset holds are read back,
/// and the writes that put them back are what HandBack sends.
/// </summary>
internal sealed class RazerKrakenLighting : IHidLightingFamily
{
    /// <summary>
    /// One shared instance, so the model cache below is shared by every caller that matches through
    /// it.
    /// </summary>
    public static readonly RazerKrakenLighting Instance = new();

    /// <summary>The SDK device-type string.</summary>
    internal const string Detector = "DetectRazerKrakenControllers";

    /// <summary>The four headsets of this family.</summary>
    internal const ushort Kraken = 0x0504;
    /// <summary>
    /// 0x0510 is 1296, 0x0527 is 1319 and 0x0560 is 1376, the decimal PIDs in the class summary;
    /// 0x0504 above is 1284.
    /// </summary>
    internal const ushort KrakenV2 = 0x0510;
    internal const ushort KrakenUltimate = 0x0527;
    internal const ushort KrakenKittyBlackV2 = 0x0560;

    /// <summary>The request's Report ID.</summary>
    internal const byte RequestId = 4;

    /// <summary>The answer's Report ID.</summary>
    internal const byte AnswerId = 5;

    /// <summary>37 bytes, the request zero-padded to its end.</summary>
    internal const int RequestLength = 37;

    /// <summary>The destination of a RAM write.</summary>
    internal const byte WriteRam = 0x40;

    /// <summary>The destination of a RAM read.</summary>
    internal const byte ReadRam = 0x00;

    /// <summary>
    /// The effect byte, `00` Off or `01` Static, on the V2, the Ultimate and the Kitty.
    /// </summary>
    internal const ushort KylieEffect = 0x172D;

    /// <summary>The plain Kraken's effect byte.</summary>
    internal const ushort RainieEffect = 0x1008;

    /// <summary>The colour channels on every headset of this family.</summary>
    internal const ushort CustomColor = 0x1189;

    /// <summary>The Static effect.</summary>
    internal const byte EffectStatic = 0x01;

    /// <summary>The Off effect.</summary>
    internal const byte EffectOff = 0x00;

    /// <summary>How long the dongle is given to answer a read, in milliseconds.</summary>
    internal const int AnswerMs = 25;

    /// <summary>The most Input reports drained or polled for one read.</summary>
    internal const int ReadLimit = 8;

    /// <summary>The repaint period, in milliseconds.</summary>
    internal const int RepaintMs = 50;

    /// <summary>
    /// Keyed by registration name and PID, so the same pair always gets back the model built the
    /// first time.
    /// </summary>
    private readonly Dictionary<(string Name, ushort ProductId), HidLightingModel> _models = new();

    public string Name => "Razer Kraken";

    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        var registration = RazerHidTable.Match(collection, Detector);
        // A collection whose output reports are shorter than 37 bytes cannot carry a request, so
        // it is not claimed.
        if (registration is null || collection.OutputReportLength < RequestLength) return null;

        // Match can be reached concurrently, and Dictionary is not safe for concurrent writes.
        lock (_models)
        {
            var key = (registration.Name, collection.ProductId);
            return _models.TryGetValue(key, out var cached) ? cached : _models[key] = Model(registration.Name, collection.ProductId);
        }
    }

    /// <summary>The model for one PID.</summary>
    internal HidLightingModel Model(string name, ushort productId)
        => new()
        {
            Family = this,
            Name = name,
            Programs = VendorPrograms.Razer,
            Map = MapOf(productId),
            RepaintMs = RepaintMs,
            Begin = (io, _) => Session.Begin(io, productId),
        };

    /// <summary>The one light every Kraken draws through.</summary>
    internal static LightMap MapOf(ushort productId)
        => new([new LightInfo(0, LightKind.Zone, 0, LightKeySource.None) { Zone = 1 }],
            (RazerHidTable.Device(productId) is { } device
                ? $"OpenRGB {device.Source}, first color" : "OpenRGB RazerControllerDetect.cpp, first color")
            + " (RGBController_RazerKraken.cpp:162-169)")
        { Product = RazerHidTable.Product(productId) };

    /// <summary>Does this PID take the colour address, with two writes a repaint?</summary>
    internal static bool TakesColor(ushort productId)
        => productId is Kraken or KrakenV2 or KrakenUltimate or KrakenKittyBlackV2;

    /// <summary>The newer effect address on the V2, the Ultimate and the Kitty; the old address otherwise.</summary>
    internal static ushort EffectAddress(ushort productId)
        => productId is KrakenV2 or KrakenUltimate or KrakenKittyBlackV2 ? KylieEffect : RainieEffect;

    /// <summary>
    /// A request: 04, destination, length, address high, address low, the data, then zero
    /// padding out to 37.
    /// </summary>
    internal static byte[] Request(byte destination, byte length, ushort address, ReadOnlySpan<byte> arguments)
    {
        // Bytes past the data stay zero. The length byte is not tied to the data: a read sends no
        // data and uses the length for how many bytes to return.
        var report = new byte[RequestLength];
        report[0] = RequestId;
        report[1] = destination;
        report[2] = length;
        // The address goes out high byte first, so 0x172D becomes 17 2D.
        report[3] = (byte)(address >> 8);
        report[4] = (byte)address;
        // Data longer than 32 bytes does not fit after offset 5, and CopyTo throws.
        arguments.CopyTo(report.AsSpan(5));
        return report;
    }

    /// <summary>
    /// The colour write: the three channels of the packed value, its high byte first.
    /// </summary>
    internal static byte[] ColorWrite(int rgb)
    {
        // For example, 0x336699 gives 33 66 99; anything above bit 23 is dropped.
        Span<byte> colour = stackalloc byte[] { (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb };
        return Request(destination: 0x40, length: 3, address: CustomColor, colour);
    }

    /// <summary>The effect byte, written at the PID's effect address.</summary>
    internal static byte[] EffectWrite(ushort productId, byte effect)
        => Request(destination: 0x40, length: 1, address: EffectAddress(productId), stackalloc byte[] { effect });

    /// <summary>The reports one picture costs: the colour and Static where the headset takes a
    /// colour, otherwise the effect alone, Off for black.</summary>
    internal static byte[][] Picture(ushort productId, int rgb)
        => TakesColor(productId)
            ? [ColorWrite(rgb), EffectWrite(productId, EffectStatic)]
            : [EffectWrite(productId, (rgb & 0xFFFFFF) is 0 ? EffectOff : EffectStatic)];

    /// <summary>
    /// Reads an address: drain the Input reports already waiting, ask for the address, then
    /// give the dongle 25 ms a report to answer in. Null when anything fails.
    /// </summary>
    internal static byte[]? Read(IHidReportChannel io, ushort address, byte length)
    {
        // At least the device's input report length, so a whole Input report fits in the buffer.
        var raw = new byte[Math.Max(io.InputReportLength, RequestLength)];
        // Answers left over from earlier reads are cleared first, so one of them is not taken as
        // this read's answer. A zero timeout returns 0 once nothing is waiting.
        for (var drained = 0; drained < ReadLimit; drained++)
        {
            var read = io.ReadInput(raw, 0);
            if (read < 0) return null; // gone
            if (read == 0) break;
        }

        // A read request carries no data; its length byte says how many bytes to send back.
        if (!io.WriteOutput(Request(destination: 0x00, length, address, []), 1000))
            return null;

        // Up to 8 reports, each given 25 ms, so a read gives up after about 200 ms. Reports with
        // another ID are skipped.
        for (var polled = 0; polled < ReadLimit; polled++)
        {
            var read = io.ReadInput(raw, AnswerMs);
            // A timeout ends the read as well as a failure.
            if (read <= 0) return null;
            // The data follows the Report ID, so a 4-byte read needs at least 5 bytes back.
            if (raw[0] == AnswerId && read >= 1 + length)
                return raw.AsSpan(1, length).ToArray();
        }
        return null;
    }

    internal sealed class Session(ushort productId, byte[][] handBack) : HidLightingSession
    {
        public override bool Feature => false;
        /// <summary>
        /// The same writes HandBack sends. They are empty when Begin could not read the headset's
        /// state.
        /// </summary>
        public override byte[][] CrashFrames => handBack;

        public override HidLightingPaint Paint(
            IHidReportChannel io,
            Action<int> wait,
            IReadOnlyList<LightInfo> lights,
            IReadOnlyList<int> colors)
        {
            // The one light everything draws into renders at its default.
            if (colors is not { Count: > 0 })
                return HidLightingPaint.Sent;

            // Only the first colour is used. If a write fails, the reports before it may already
            // have been applied.
            foreach (var report in Picture(productId, colors[0]))
                if (!io.WriteOutput(report, 1000))
                    return HidLightingPaint.Failed;
            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            // The writes go out in the order Begin stored them: colour first, then effect. The
            // list is never cleared, so each call resends it.
            foreach (var report in handBack)
                if (!io.WriteOutput(report, 1000))
                    return false;
            return true;
        }

        /// <summary>
        /// Reads the headset's current effect and, where it takes a colour, its colour, and
        /// keeps the writes that put them back. No session without a channel.
        /// </summary>
        internal static Session? Begin(IHidReportChannel? io, ushort productId)
        {
            if (io is null) return null;

            // The effect is read first. If it cannot be read, the session hands nothing back.
            var effect = Read(io, EffectAddress(productId), 1);
            // The colour is read as 4 bytes and written back as 4. The effect-only branch is taken
            // only for a PID outside the four that TakesColor names.
            var handBack = effect is not null
                ? TakesColor(productId) && Read(io, CustomColor, 4) is { } colour
                    ? new[] { Request(destination: 0x40, length: 4, address: CustomColor, colour), EffectWrite(productId, effect[0]) }
                    : TakesColor(productId)
                        ? []   // a colour that did not read back leaves nothing to hand back
                        : [EffectWrite(productId, effect[0])]
                : System.Array.Empty<byte[]>();

            return new Session(productId, handBack);
        }
    }
}
