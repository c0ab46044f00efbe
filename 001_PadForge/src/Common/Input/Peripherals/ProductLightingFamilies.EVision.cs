/*
 * Matches a HID collection to an OpenRGB registration for the EVision controller family and caches
 * one lighting model per registration name. V2 and Endorfy registrations get a dynamic-colour
 * model; all others get a Sonix custom-mode model. For the dynamic-colour model, BeginV2 reads a
 * capabilities answer through Query, and the resulting V2Session turns colours into a byte map,
 * sends it in 56-byte chunks through Write, keeps it alive with a one-byte query and ends it with
 * EndDynamicColors. The session's silent flag is passed by reference to every Query, so after one
 * empty read later reads stop waiting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

// EVisionKeyboardLighting waits for MatrixKeyboardLayouts' tables and SonixKeyboard's packets, which no file shows (README, Peripheral lighting).

/// <summary>
/// EVision keyboard lighting.
///
/// <para>The original controllers take a Sonix custom-mode write. The V2 and
/// Endorfy detectors use a dynamic-color stream. That stream is checked against
/// the capability answer and refreshed while it is active.</para>
/// </summary>
internal sealed class EVisionKeyboardLighting : IHidLightingFamily
{
    internal const string FamilyName = "EVisionKeyboardController";
    internal const string V2Detector = "DetectEVisionV2Keyboards";

    /// <summary>Endorfy keyboards use the same V2 dynamic-color path.</summary>
    internal const string EndorfyDetector = "DetectEndorfyKeyboards";
    internal const byte ModeCustom = 0x14;
    internal const byte BrightnessHighest = 4;
    internal const byte WriteCustomColors = 0x11;
    internal const byte SetParameter = 6;
    internal const byte ReadCapabilities = 3;
    internal const byte SendDynamicColors = 18;
    internal const byte EndDynamicColors = 19;
    internal const int CapabilitiesLength = 7;
    internal const int BlankSpace = 6;
    internal const int RefreshMs = 200;
    internal const int RepaintMs = 50;

    /// <summary>
    /// Good is a matching answer with a zero status byte. Silent is an empty read. Refused is a
    /// short report, a nonzero status, a length over 56, or no match in 16 reads. Failed is a
    /// failed write or read.
    /// </summary>
    internal enum V2Answer { Good, Silent, Refused, Failed }

    public string Name => "EVision";
    public static readonly EVisionKeyboardLighting Instance = new();
    /// <summary>
    /// Match reads and fills this cache under _gate, so each registration name gets exactly one
    /// model even when calls overlap.
    /// </summary>
    private readonly Dictionary<string, HidLightingModel> _models = new(StringComparer.Ordinal);
    private readonly object _gate = new();

    public HidLightingModel Match(HidCollectionInfo collection)
    {
        if (collection == null)
            return null;
        // The first matching registration decides the model; any later matches are never looked
        // at.
        foreach (OpenRgbRegistration registration in OpenRgbRegistrations.Match(FamilyName, collection))
        {
            lock (_gate)
            {
                if (!_models.TryGetValue(registration.Name, out HidLightingModel model))
                    _models[registration.Name] = model = Model(registration);
                return model;
            }
        }
        return null;
    }

    private HidLightingModel Model(OpenRgbRegistration registration)
    {
        // X4 pads to four uppercase hex digits, so vendor 0x1A2B with product 0x3C gives
        // "evision:1A2B:003C".
        string product = $"evision:{registration.VendorId:X4}:{registration.ProductId:X4}";
        if (registration.Detector is V2Detector or EndorfyDetector)
        {
            bool endorfyV2 = registration.Detector == EndorfyDetector;
            // The layout and its value table are chosen together, because DynamicColors places
            // light i at the map slot values[i].
            MatrixLayout v2 = endorfyV2 ? MatrixKeyboardLayouts.Endorfy : MatrixKeyboardLayouts.EVisionV2;
            byte[] values = endorfyV2 ? MatrixKeyboardLayouts.EndorfyValues : MatrixKeyboardLayouts.EVisionV2Values;
            string source = $"OpenRGB {v2.Source}";
            // The dynamic-colour model repaints every 50 ms and sends a keep-alive every 200 ms,
            // both while painting and while idle.
            return new HidLightingModel
            {
                Family = this,
                Name = registration.Name,
                Map = new LightMap(MatrixKeyboardLayouts.Lights(v2), source) { Product = product },
                RepaintMs = RepaintMs,
                KeepAliveMs = RefreshMs,
                KeepAliveIdleMs = RefreshMs,
                Begin = (io, wait) => BeginV2(io, values, v2.Count),
            };
        }
        MatrixLayout layout = MatrixKeyboardLayouts.EVision;
        // The Sonix model holds for 150 ms and repaints every 500 ms, with no keep-alive. Its
        // session gets one SetParameter packet (mode 0x14, brightness 4, six zeros), the 0x11
        // write command and the layout's light count.
        return new HidLightingModel
        {
            Family = this,
            Name = registration.Name,
            Map = new LightMap(MatrixKeyboardLayouts.Lights(layout), $"OpenRGB {layout.Source}") { Product = product },
            HoldMs = 150,
            RepaintMs = 500,
            Begin = (io, wait) => new SonixCustomSession(
                SonixKeyboard.Parameter(SetParameter, [ModeCustom, BrightnessHighest, 0, 0, 0, 0, 0, 0], false),
                WriteCustomColors, layout.Count),
        };
    }

    /// <summary>Sends one request and waits for its matching answer; data holds the answer's payload.</summary>
    internal static V2Answer Query(IHidReportChannel io, byte command, ref bool silent, out byte[] data, int offset = 0, ReadOnlySpan<byte> sent = default, int size = 0)
    {
        // data stays null on every result except Good.
        data = null;
        byte[] report = SonixKeyboard.Packet(command, size, offset, sent);
        if (!io.WriteOutput(report, 1000))
            return V2Answer.Failed;
        // The buffer holds 65 bytes: the report number plus 64.
        var answer = new byte[65];
        // Input reports that do not echo this request are skipped, for up to 16 reads.
        for (int attempt = 0; attempt < 16; attempt++)
        {
            // Once a read has come back empty, later reads use a zero timeout, so a device that
            // does not answer adds no 1000 ms wait to each query.
            int read = io.ReadInput(answer, silent ? 0 : 1000);
            if (read < 0)
                return V2Answer.Failed;
            // Every read resets the flag, so one non-empty answer turns the long timeout back on.
            silent = read == 0;
            if (silent)
                return V2Answer.Silent;
            // A match has 4 in byte 0, echoes the command in byte 3, and copies the request
            // packet's bytes 1, 2, 5 and 6.
            if (answer[0] == 4 && answer[1] == report[1] && answer[2] == report[2] && answer[3] == command && answer[5] == report[5] && answer[6] == report[6])
            {
                if (read < 64 || answer[7] != 0)
                    return V2Answer.Refused;
                // Byte 4 is the payload length and the payload starts at byte 8. With the cap of
                // 56, the copy ends by byte 64 and stays inside the 65-byte buffer.
                int length = answer[4];
                if (length > 56)
                    return V2Answer.Refused;
                data = answer.AsSpan(8, length).ToArray();
                return V2Answer.Good;
            }
        }
        return V2Answer.Refused;
    }

    /// <summary>
    /// Sends data in chunks of at most 56 bytes, each at offset plus its position. For example, 378
    /// bytes go out as six 56-byte chunks at offsets 0 to 280 and a 42-byte chunk at 336. Silent
    /// counts as success; the first Refused or Failed stops the loop. Empty data returns Good
    /// without writing anything.
    /// </summary>
    internal static V2Answer Write(IHidReportChannel io, byte command, int offset, byte[] data, ref bool silent)
    {
        for (int position = 0; position < data.Length;)
        {
            int chunk = Math.Min(data.Length - position, 56);
            V2Answer answer = Query(io, command, ref silent, out _, offset + position, data.AsSpan(position, chunk), chunk);
            if (answer is not V2Answer.Good and not V2Answer.Silent)
                return answer;
            position += chunk;
        }
        return V2Answer.Good;
    }

    /// <summary>
    /// Builds a zeroed map of mapSize*3 bytes. Light i's colour is placed at values[i]*3 as red,
    /// green, blue from bits 16, 8 and 0. For example, values[2] = 5 with colour 0x112233 gives
    /// bytes 15 to 17 = 0x11, 0x22, 0x33. The loop stops at the shortest of count, colors and
    /// values, and null colours leave the map all zero.
    /// </summary>
    internal static byte[] DynamicColors(IReadOnlyList<int> colors, byte[] values, int count, int mapSize)
    {
        var data = new byte[mapSize * 3];
        for (int index = 0; index < count && index < (colors?.Count ?? 0) && index < values.Length; index++)
        {
            int slot = values[index] * 3;
            // A slot whose three bytes would pass the end of the map is skipped rather than
            // written in part.
            if (slot + 2 >= data.Length)
                continue;
            data[slot] = (byte)(colors[index] >> 16);
            data[slot + 1] = (byte)(colors[index] >> 8);
            data[slot + 2] = (byte)colors[index];
        }
        return data;
    }

    internal static byte[] EndFrame() => SonixKeyboard.Packet(EndDynamicColors, 0);

    private static HidLightingSession BeginV2(IHidReportChannel io, byte[] values, int count)
    {
        bool silent = false;
        // The capabilities answer must come back Good with at least 7 payload bytes, or the
        // session is not started.
        if (Query(io, ReadCapabilities, ref silent, out byte[] data, size: 7) != V2Answer.Good || data.Length < CapabilitiesLength)
            return null;
        if (data[0] != 0xAA && data[1] != 0x55)
            return null;
        // Payload byte 5 sets the map size, which in turn sets the length of every colour map the
        // session sends.
        return new V2Session(values, count, data[5]);
    }

    internal sealed class V2Session : HidLightingSession
    {
        private readonly byte[] _values;
        private readonly int _count;
        /// <summary>
        /// One flag is shared by Paint, KeepAlive and HandBack, so silence seen in one call
        /// shortens the reads of the others.
        /// </summary>
        private bool _silent;
        /// <summary>
        /// Empty until the first paint, then it holds the end frame until HandBack succeeds.
        /// </summary>
        private byte[][] _crash = Array.Empty<byte[]>();
        public V2Session(byte[] values, int count, int mapSize)
        {
            _values = values; _count = count; MapSize = mapSize;
        }
        public int MapSize { get; }
        public override bool Feature => false;
        public override byte[][] CrashFrames => _crash;

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // The first paint arms the crash frame, so a session that never painted has nothing to
            // end.
            if (_crash.Length == 0)
                _crash = new[] { EndFrame() };
            byte[] data = DynamicColors(colors, _values, _count, MapSize);
            V2Answer answer = Write(io, SendDynamicColors, 0, data, ref _silent);
            // Refused asks to be called again after RefreshMs (200 ms) instead of reporting a
            // failure.
            if (answer == V2Answer.Refused)
            {
                LaterMs = RefreshMs;
                return HidLightingPaint.Later;
            }
            // Silent is reported as Sent.
            return answer == V2Answer.Failed ? HidLightingPaint.Failed : HidLightingPaint.Sent;
        }

        /// <summary>
        /// Writes one zero byte at offset 18. Only Failed ends the keep-alive; Silent and Refused
        /// still count as alive.
        /// </summary>
        public override bool KeepAlive(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors) =>
            Query(io, SendDynamicColors, ref _silent, out _, 18, new byte[1], 1) != V2Answer.Failed;

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            // If nothing was ever painted, this returns true without sending. Otherwise it sends
            // EndDynamicColors and, unless that fails, clears the crash frame. The is-not-null
            // test exists only to make that assignment part of the expression, and it is always
            // true. A failure returns false and leaves the crash frame set.
            return _crash.Length == 0 || Query(io, EndDynamicColors, ref _silent, out _) != V2Answer.Failed && (_crash = Array.Empty<byte[]>()) is not null;
        }
    }
}
