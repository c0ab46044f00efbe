using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

// Royuan keyboard boards: one colour for the whole keyboard at a time.
//
// Akko and Skyloong boards have their LED parameters read at the start and written back
// at hand-back. Skyloong paints through its direct mode and direct colour command; Akko
// and the older boards paint through a static single-colour mode report.
internal sealed class RoyuanLighting : IHidLightingFamily
{
    internal const string FamilyName = "RoyuanKeyboardController";
    internal const string AkkoDetector = "DetectRoyuanAkkoKeyboardControllers";
    internal const string SkyloongDetector = "DetectRoyuanGK68HEProKeyboardControllers";

    /// <summary>
    /// The board decides the checksum kind, whether the state is read at start, and the paint path.
    /// </summary>
    internal enum Board { Akko, Skyloong, Legacy }

    internal const int ReportLength = 65;
    internal const byte SetLedParams = 0x07;
    internal const byte GetLedParams = 0x87;
    internal const byte SetDirectColor = 0x0E;
    internal const byte AkkoStatic = 0x01;
    internal const byte AkkoColorSingle = 0x08;
    internal const byte SkyloongDirect = 0x15;
    internal const byte EpomakerAlwaysOn = 0x01;
    internal const byte EpomakerDazzleOff = 0x07;
    internal const int ReadTries = 5;
    internal const int ReadWaitMs = 80;
    /// <summary>
    /// AkkoPreSetMs also serves as the Legacy repaint interval.
    /// </summary>
    internal const int AkkoPreSetMs = 500, AkkoPostSetMs = 1500;
    internal const int RepaintMs = 33;

    public static readonly RoyuanLighting Instance = new();

    private readonly Func<long> _clock;
    /// <summary>
    /// Keyed by device path, ignoring case. A null path shares the empty key.
    /// </summary>
    private readonly Dictionary<string, long> _lastSet = new(StringComparer.OrdinalIgnoreCase);

    // Akko needs AkkoPostSetMs after its last command before the next one lands, counted
    // per device path.
    private void SpaceFromLastSet(IHidReportChannel io, Action<int> wait)
    {
        // With no earlier command on this path there is no wait. For example, a set at 10000 and
        // now at 10800 waits 700 ms.
        long at; lock (_lastSet) if (!_lastSet.TryGetValue(io.Path ?? "", out at)) return;
        long remains = at + AkkoPostSetMs - _clock();
        if (remains > 0) wait((int)remains);
    }

    private void NoteSet(IHidReportChannel io) { lock (_lastSet) _lastSet[io.Path ?? ""] = _clock(); }
    /// <summary>
    /// The clock counts milliseconds and can be replaced.
    /// </summary>
    internal RoyuanLighting(Func<long>? clock = null) => _clock = clock ?? (() => Environment.TickCount64);

    public string Name => "Royuan";

    private readonly Dictionary<ushort, HidLightingModel> _models = new();

    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        // Only collections with 65-byte feature reports match.
        if (collection == null || collection.FeatureReportLength != ReportLength) return null;
        var matches = HidFamilies.OpenRgbRegistrations.Match(
            FamilyName, collection, -1);
        if (matches.Count == 0) return null;

        OpenRgbRegistration registration = matches[0];
        Board board = registration.Detector switch
        {
            AkkoDetector => Board.Akko,
            SkyloongDetector => Board.Skyloong,
            _ => Board.Legacy,
        };
        lock (_models)
        {
            // Models are keyed by product ID alone, so the first match for an ID fixes its name,
            // board and Product string.
            if (_models.TryGetValue(collection.ProductId, out HidLightingModel? model))
                return model;
            model = new()
            {
                Family = this,
                Name = registration.Name,
                Map = new(SinowealthLighting.OneLight(), "OpenRGB RoyuanKeyboardController")
                {
                    Product = $"royuan:{collection.VendorId:X4}:{collection.ProductId:X4}",
                },
                HoldMs = board == Board.Akko ? AkkoPreSetMs : board == Board.Legacy ? 150 : 0,
                RepaintMs = board == Board.Akko ? AkkoPostSetMs : board == Board.Legacy ? AkkoPreSetMs : 33,
                Begin = (io, wait) => Session.Begin(io, wait, board, board == Board.Akko ? this : null),
            };
            _models[collection.ProductId] = model;
            return model;
        }
    }

    // Sum of count bytes from the given offset: either 0xFF minus its low byte, or the
    // next power of two at or above it less the sum and one.
    internal static byte Checksum(byte[] report, int from, int count, bool onesComplement)
    {
        // For example, a sum of 19 gives 0xEC as a ones' complement, or 32 - 19 - 1 = 12
        // otherwise. A sum of exactly 16 gives 0xFF, and a sum of 0 gives 0.
        int sum = 0;
        for (int k = 0; k < count; k++) sum += report[from + k];
        if (onesComplement) return (byte)(0xFF - (sum & 0xFF));
        int two = 1; while (two < sum) two <<= 1;
        return (byte)((two - sum - 1) & 0xFF);
    }

    internal static byte[] LedParams(Board board, byte mode, byte speedByte,
        byte brightness, byte option, int rgb)
    {
        // Byte 0 stays zero, and bytes 1 to 8 are checksummed into byte 9. Legacy boards use the
        // power-of-two form.
        byte[] report = new byte[ReportLength];
        report[1] = SetLedParams;
        report[2] = mode;
        report[3] = speedByte;
        report[4] = brightness;
        report[5] = option;
        report[6] = (byte)(rgb >> 16);
        report[7] = (byte)(rgb >> 8);
        report[8] = (byte)rgb;
        report[9] = Checksum(report, 1, 8, onesComplement: board != Board.Legacy);
        return report;
    }

    // A static single colour. Akko takes speed 4 and its single-colour option.
    internal static byte[] Picture(Board board, int rgb) => board == Board.Akko
        ? LedParams(board, AkkoStatic, speedByte: 4, brightness: 4, AkkoColorSingle, rgb)
        : LedParams(board, AkkoStatic, speedByte: 0, brightness: 4, EpomakerDazzleOff, rgb);

    internal static byte[] SkyloongDirectMode(byte option, int rgb) =>
        LedParams(Board.Skyloong, SkyloongDirect, speedByte: 4, brightness: 4, option, rgb);

    // Set Direct Color: one colour for the whole keyboard.
    internal static byte[] DirectColor(int rgb)
    {
        byte[] report = new byte[ReportLength];
        report[1] = SetDirectColor;
        report[2] = (byte)(rgb >> 16);
        report[3] = (byte)(rgb >> 8);
        report[4] = (byte)rgb;
        // Bytes 5 to 7 stay zero but are inside the summed range.
        report[8] = Checksum(report, 1, 7, onesComplement: true);
        return report;
    }

    // Asks for the LED parameters. The answer carries seven bytes after the command
    // byte: mode, speed, brightness, option and RGB.
    internal static byte[] ReadRequest(bool onesComplement)
    {
        byte[] request = new byte[ReportLength];
        request[1] = GetLedParams;
        request[8] = Checksum(request, 1, 7, onesComplement);
        return request;
    }

    internal static byte[]? ReadState(IHidReportChannel io, Action<int> wait)
    {
        // Only Akko and Skyloong read their state, and both use the ones' complement.
        if (!io.SetFeature(ReadRequest(onesComplement: true))) return null;
        byte[] answer = new byte[Math.Max(ReportLength, io.FeatureReportLength)];
        for (int i = 0; i < ReadTries; i++)
        {
            // Every try waits first, so five tries take at least 400 ms. Answers that do not echo
            // 0x87 are skipped.
            wait(ReadWaitMs);
            Array.Clear(answer);
            if (!io.GetFeature(0, answer) || answer[1] != GetLedParams) continue;

            var state = new byte[7];
            Array.Copy(answer, 2, state, 0, 7);
            return state;
        }
        return null;
    }

    // The report that restores the state read at the start of the session.
    internal static byte[] RestoreReport(Board board, byte[] state)
    {
        // Brightness is capped at four and a speed above four replaced; Skyloong's
        // always-on mode goes back with the dazzle option off.
        byte brightness = Math.Min(state[2], (byte)4);
        // A speed above four becomes 4 on Akko and 2 elsewhere.
        byte speed = state[1] <= 4 ? state[1] : (byte)(board == Board.Akko ? 4 : 2);
        byte option = board == Board.Skyloong && state[0] == EpomakerAlwaysOn ? EpomakerDazzleOff : state[3];
        int rgb = (state[4] << 16) | (state[5] << 8) | state[6];
        return LedParams(board, state[0], speed, brightness, option, rgb);
    }

    internal sealed class Session : HidLightingSession
    {
        private readonly Board _board;
        private readonly byte[]? _state;
        private readonly byte[][] _crash;
        private readonly RoyuanLighting? _spacing;
        private bool _direct;

        private Session(Board board, byte[]? state, RoyuanLighting? spacing)
        {
            _board = board;
            _state = state;
            _spacing = spacing;
            // Legacy boards have no state, so they get no crash frame and HandBack does nothing.
            _crash = state is null ? [] : [RestoreReport(board, state)];
        }

        public override bool Feature => true;

        public override byte[][] CrashFrames => _crash;

        public static HidLightingSession? Begin(IHidReportChannel io, Action<int> wait,
            Board board, RoyuanLighting? spacing)
        {
            if (board == Board.Legacy) return new Session(board, null, spacing);
            // The read only answers once the keyboard has recovered from the last command.
            spacing?.SpaceFromLastSet(io, wait);
            byte[]? state = ReadState(io, wait);
            // The read counts as a command for Akko spacing.
            spacing?.NoteSet(io);
            // A failed read gives no session, so nothing is painted without a state to restore.
            return state is null ? null : new Session(board, state, spacing);
        }

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int>? wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // Only the first colour is used, with its top byte masked. With no colours the board
            // goes black.
            int rgb = colors != null && colors.Count > 0 ? colors[0] & 0xFFFFFF : 0;
            if (_board == Board.Skyloong)
            {
                if (!_direct)
                {
                    // _state is set here because Begin returns a Skyloong session only after a
                    // successful read. Direct mode is entered once, with the saved option.
                    if (!io.SetFeature(SkyloongDirectMode(_state![3], rgb))) return HidLightingPaint.Failed;
                    _direct = true;
                }
                if (!io.SetFeature(DirectColor(rgb))) return HidLightingPaint.Failed;
                return HidLightingPaint.Sent;
            }
            bool ok = io.SetFeature(Picture(_board, rgb));
            // The time is noted even on failure, so the next command is still spaced.
            _spacing?.NoteSet(io);
            return ok ? HidLightingPaint.Sent : HidLightingPaint.Failed;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            if (_crash.Length == 0) return true;
            _spacing?.SpaceFromLastSet(io, wait);
            // The frame is kept, so a later HandBack sends it again.
            bool ok = io.SetFeature(_crash[0]);
            _spacing?.NoteSet(io);
            return ok;
        }
    }
}
