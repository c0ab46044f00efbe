/*
 * Drives Das Keyboard lighting over feature reports. Begin asks the board for its firmware
 * version, first with a single modern report and, if nothing answers, again with 8-byte
 * traditional reports. The version picks the US or EU matrix map. The Session holds that map, the
 * chosen packet style and the last colour sent to each LED. Each paint sends only the keys whose
 * colour changed, then an Apply message, then reads and discards an answer. Every message ends
 * with an XOR checksum of its bytes, and answers are checked the same way.
 */
using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals
{
    /// <summary>
    /// Das Keyboard reports.
    /// </summary>
    internal sealed class DasKeyboardLighting : IHidLightingFamily
    {
        internal const string FamilyName = "DasKeyboardController";

        /// <summary>A USB HID keyboard's report ID; every report begins with one.</summary>
        internal const byte ReportId = 1;
        /// <summary>
        /// Traditional reports and answer reports are this long: report ID plus seven bytes.
        /// </summary>
        internal const int ReportBytes = 8;
        /// <summary>
        /// A board whose feature reports are shorter than this is switched to traditional reports
        /// after detection.
        /// </summary>
        internal const int ModernKeyBytes = 11;

        /// <summary>
        /// The shortest version answer the detector reads before it accepts
        /// the firmware.
        /// </summary>
        internal const int MinVersionLength = 3 + 14;
        /// <summary>
        /// Addresses 0–129 are ordinary keys; address 130 and above go through the Q-button
        /// message.
        /// </summary>
        internal const int LedCount = 131;
        internal const int QButton = 130;
        internal const byte ModeDirect = 1;
        internal const int Tries = 3;

        /// <summary>How much feature traffic one answer is allowed to draw.</summary>
        internal const int MaxAnswerReports = 64;

        internal const int RepaintMs = 50;

        public string Name => "Das Keyboard";

        private readonly Dictionary<string, HidLightingModel> _models = new(StringComparer.Ordinal);
        private readonly object _gate = new();

        public HidLightingModel Match(HidCollectionInfo collection)
        {
            if (collection == null)
                return null;
            foreach (OpenRgbRegistration registration in
                     OpenRgbRegistrations.Match(FamilyName, collection))
            {
                // A registration with usage page -1 needs at least 8-byte feature reports,
                // otherwise Match returns null without trying later registrations; otherwise the
                // first registration decides.
                if (registration.UsagePage == -1
                    && collection.FeatureReportLength < ReportBytes)
                    return null;

                // The lock covers the lookup and insert, so one name always maps to one model.
                lock (_gate)
                {
                    if (!_models.TryGetValue(registration.Name, out HidLightingModel model))
                        _models[registration.Name] = model = Model(registration);
                    return model;
                }
            }
            return null;
        }

        // ---- Model -------------------------------------------------------
        private HidLightingModel Model(OpenRgbRegistration registration)
        {
            string product = $"das:{registration.VendorId:X4}:{registration.ProductId:X4}";
            return new HidLightingModel
            {
                Family = this,
                Name = registration.Name,
                Map = MapOf(false, product),
                RepaintMs = RepaintMs,
                Begin = (io, wait) => Begin(io, wait, product)
            };
        }

        /// <summary>
        /// The US or EU matrix layout of the board.
        /// </summary>
        internal static LightMap MapOf(bool us, string product)
        {
            MatrixLayout layout = us ? MatrixKeyboardLayouts.DasUs : MatrixKeyboardLayouts.DasEu;
            return new LightMap(MatrixKeyboardLayouts.Lights(layout),
                                "OpenRGB " + layout.Source)
            { Product = product };
        }

        /// <summary>The whole message in one report: report ID, message, XOR checksum.</summary>
        internal static byte[] Modern(ReadOnlySpan<byte> message)
        {
            byte[] report = new byte[message.Length + 2];
            report[0] = ReportId;
            byte sum = 0;
            for (int i = 0; i < message.Length; i++)
            {
                report[i + 1] = message[i];
                sum ^= message[i];
            }
            report[message.Length + 1] = sum;
            return report;
        }

        /// <summary>
        /// Slices the message seven bytes at a time, appends the checksum, and
        /// pads the last report.
        /// </summary>
        internal static List<byte[]> Traditional(ReadOnlySpan<byte> message)
        {
            var reports = new List<byte[]>();
            byte sum = 0;
            // The bound is message length plus one so the checksum byte always gets a slot, even
            // when that needs an extra report.
            for (int offset = 0; offset < message.Length + 1; offset += 7)
            {
                byte[] report = new byte[ReportBytes];
                report[0] = ReportId;
                for (int i = 1; i < ReportBytes; i++)
                {
                    // Example: Apply (EA 03 78 0A) fits one report, 01 EA 03 78 0A 9B 00 00. A
                    // 7-byte message needs two reports, and the second holds only the checksum.
                    int at = offset + i - 1;
                    if (at < message.Length)
                    {
                        report[i] = message[at];
                        sum ^= message[at];
                    }
                    else if (at == message.Length)
                    {
                        report[i] = sum;
                    }
                }
                reports.Add(report);
            }
            return reports;
        }

        // ---- What goes down the feature endpoint -------------------------
        internal static readonly byte[] Initialize = { 0xEA, 0x02, 0xB0 };
        internal static readonly byte[] Apply = { 0xEA, 0x03, 0x78, 0x0A };

        /// <summary>One key; the Q button is reached by a message of its own.</summary>
        internal static byte[] KeyMessage(int key, int rgb)
        {
            // The Q-button message has no key or mode byte, only the colour, so any key index from
            // 130 up sends the same message.
            if (key >= QButton)
                return new byte[] { 0xEA, 0x06, 0x78, 0x06,
                                    (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb };
            return new byte[] { 0xEA, 0x08, 0x78, 0x08,
                                (byte)key, ModeDirect,
                                (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb };
        }

        // ---- The answer --------------------------------------------------

        /// <summary>
        /// Returns the answer's length, 0 when nothing came, or -1 when the
        /// checksum or the length does not add up.
        /// </summary>
        internal static int Receive(IHidReportChannel io, out byte[] answer)
        {
            answer = Array.Empty<byte>();
            var collected = new List<byte>();
            byte sum = 0;
            // Reads at most 64 reports; it stops when a read fails or a report's first byte comes
            // back 0.
            for (int report = 0; report < MaxAnswerReports; report++)
            {
                byte[] got = new byte[ReportBytes];
                got[0] = ReportId;
                if (!io.GetFeature(ReportId, got) || got[0] == 0)
                    break;
                foreach (byte b in got)
                {
                    collected.Add(b);
                    sum ^= b;
                }
            }
            // The XOR covers every collected byte, report IDs included, and must come out 0.
            if (sum != 0)
                return -1;
            // With nothing collected the sum is 0, so an empty read returns 0 here and never -1.
            if (collected.Count <= 1)
                return 0;
            int length = collected[1];
            // Example: a length byte of 20 needs 22 collected bytes; with only 16 the answer is
            // rejected as -1.
            if (length + 2 > collected.Count)
                return -1;
            // The answer is length - 1 bytes starting after the first two collected bytes; a
            // length of 0 gives an empty answer but still returns 0.
            answer = new byte[Math.Max(0, length - 1)];
            for (int i = 0; i < answer.Length; i++)
                answer[i] = collected[i + 2];
            return length;
        }

        internal static bool IsUs(string version)
        {
            if (version == null || version.Length < MinVersionLength)
                return false;
            // The two characters at positions 3 and 4 select the US layout for "16" or "63";
            // anything else, including a short version, gives EU.
            string region = version.Substring(3, 2);
            return region == "16" || region == "63";
        }

        internal static string VersionOf(byte[] answer)
        {
            if (answer == null || answer.Length <= 2)
                return "";
            // The version is the ASCII from byte 2 up to the first zero byte at or after byte 2,
            // or to the end when there is none.
            int nul = Array.IndexOf(answer, (byte)0, 2);
            return System.Text.Encoding.ASCII.GetString(answer, 2,
                nul < 0 ? answer.Length - 2 : nul - 2);
        }

        /// <summary>
        /// Two tries, the modern packet first; a board that gives no answer
        /// is asked again with traditional packets.
        /// </summary>
        private static HidLightingSession Begin(IHidReportChannel io,
            Action<int> wait, string product)
        {
            var session = new Session(wait);
            byte[] answer = Array.Empty<byte>();
            // If the modern Initialize draws any result, even -1, the loop stops. If it draws
            // nothing, the next pass resends it as traditional reports. A silent board then leaves
            // the answer empty.
            for (int outer = 0; outer < 2; outer++)
            {
                if (!session.Send(io, Initialize))
                    return null;
                if (Receive(io, out answer) != 0)
                    break;
                if (session.Traditional)
                    break;
                session.Traditional = true;
            }
            string version = VersionOf(answer);
            // Anything shorter than 17 characters, including the empty string left by a -1 or a
            // silent board, ends detection with no session.
            if (version.Length < MinVersionLength)
                return null;
            // The packet style found during detection still gives way to traditional when feature
            // reports cannot hold a 9-byte key message plus ID and checksum.
            if (io.FeatureReportLength < ModernKeyBytes)
                session.Traditional = true;

            session.SetMap(MapOf(IsUs(version), product), version);
            return session;
        }

        public DasKeyboardLighting() { }
        public static readonly DasKeyboardLighting Instance = new();

        // ---- Session -----------------------------------------------------

        internal sealed class Session : HidLightingSession
        {
            private readonly Action<int> _wait;
            private LightMap _map;
            public string Version { get; private set; } = "";
            /// <summary>
            /// Last colour sent per LED; it starts at -1, which no masked 24-bit colour equals, so
            /// the first paint sends every key.
            /// </summary>
            private readonly int[] _shown = new int[LedCount];

            public Session(Action<int> wait)
            {
                _wait = wait;
                Array.Fill(_shown, -1);
            }

            public bool Traditional { get; set; }
            public override LightMap Map => _map;
            public void SetMap(LightMap map, string version)
            {
                _map = map;
                Version = version;
            }
            public override bool Feature => true;
            public override byte[][] CrashFrames => Array.Empty<byte[]>();

            internal bool Send(IHidReportChannel io, byte[] message)
            {
                // The style is read on every call, so changing Traditional affects every later
                // message.
                List<byte[]> reports = Traditional
                    ? DasKeyboardLighting.Traditional(message)
                    : new List<byte[]> { DasKeyboardLighting.Modern(message) };
                foreach (byte[] report in reports)
                {
                    bool ok = false;
                    // Each report gets up to three attempts with a one-unit wait after each; wait
                    // may be null.
                    for (int attempt = 0; attempt < Tries && !ok; attempt++)
                    {
                        ok = io.SetFeature(report);
                        _wait?.Invoke(1);
                    }
                    if (!ok)
                        return false;
                }
                return true;
            }

            public override HidLightingPaint Paint(IHidReportChannel io,
                Action<int> wait, IReadOnlyList<LightInfo> lights,
                IReadOnlyList<int> colors)
            {
                for (int i = 0; i < lights.Count && i < colors.Count; i++)
                {
                    LightInfo light = lights[i];
                    int index = light.Address;
                    // Addresses outside 0–130 are skipped; 130 itself is the Q button.
                    if (index < 0 || index >= LedCount)
                        continue;
                    int rgb = colors[i] & 0xFFFFFF;
                    // Unchanged keys are not resent. A key's cached colour is updated only after
                    // its message went through, so a failed key is retried on the next paint.
                    if (_shown[index] == rgb)
                        continue;
                    if (!Send(io, DasKeyboardLighting.KeyMessage(index, rgb)))
                        return HidLightingPaint.Failed;
                    _shown[index] = rgb;
                }
                // Apply is sent on every paint, even when no key changed, and the answer that
                // follows is read and discarded.
                if (!Send(io, DasKeyboardLighting.Apply))
                    return HidLightingPaint.Failed;
                DasKeyboardLighting.Receive(io, out _);
                return HidLightingPaint.Sent;
            }

            public override bool HandBack(IHidReportChannel io, Action<int> wait)
            {
                return true;
            }
        }
    }
}
