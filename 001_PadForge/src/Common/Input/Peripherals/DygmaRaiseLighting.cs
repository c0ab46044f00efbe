/*
 * Finds Dygma Raise keyboards among the serial ports and drives their lights with text commands.
 * Look filters the port listing by hardware id prefix and device container, and it offers each
 * match under one shared model. That model's Open, BeginOwn and WriteOnce go through the delegates
 * given to the constructor, so other port, lookup and write code can stand in for the real ones.
 * Begin asks for the current led mode and only starts a session when a number from 0 to 255 comes
 * back. Each paint then sends one led.theme line and waits for its answer, and handing back sends
 * led.mode with the saved number.
 */
using System.Globalization;
using System.Text;

namespace PadForge.Common.Input.Peripherals;

// Dygma Raise over its serial port, after OpenRGB DygmaRaiseController. Commands are text lines, each answered by lines closed with one ending in a dot; all lights go in one led.theme line.
internal sealed class DygmaRaiseLighting : IOwnLookFamily, IHidLightingFamily
{
    internal const ushort VendorId = 0x1209;
    internal const ushort ProductId = 0x2201;
    internal const int Baud = 115200;
    internal const string HardwarePrefix = @"USB\VID_1209&PID_2201";
    internal const int AnswerWaitMs = 5000;
    // While the worker stops, no answer is waited for longer than this.
    internal const int HandBackAnswerWaitMs = 500;
    internal const int RepaintMs = 100;

    public DygmaRaiseLighting()
        : this(null, null, null, null)
    {
    }

    // Each argument left null takes the real port listing, container lookup, serial channel and one-shot write.
    internal DygmaRaiseLighting(Func<IReadOnlyList<ComPort>> ports, Func<string, Guid> containerOf,
        Func<string, ISerialLineChannel> open, Func<string, byte[], int, bool> writeOnce)
    {
        _ports = ports ?? SerialControllers.ListComPorts;
        _containerOf = containerOf ?? OwnLightingChannels.ContainerOfInstance;
        _open = open ?? (path => OwnLightingChannels.OpenSerial(path, Baud));
        _writeOnce = writeOnce ?? ((path, bytes, timeoutMs) => OwnLightingChannels.SerialWriteOnce(path, Baud, bytes, timeoutMs));
        // The model's Open and WriteOnce call through the delegate fields set above each time they
        // are used.
        Model = new HidLightingModel
        {
            Family = this,
            Name = "Dygma Raise",
            Map = new LightMap(Lights(), "OpenRGB DygmaRaiseController")
            {
                Product = $"dygma:{VendorId:X4}:{ProductId:X4}",
            },
            Programs = [VendorPrograms.Bazecor],
            RepaintMs = RepaintMs,
            Open = key => _open(key),
            OpenFoundHeld = () => OwnLightingChannels.SerialDenied,
            BeginOwn = (channel, wait) => (channel as ISerialLineChannel) is var serial ? serial == null ? null : Begin(serial, wait) : null,
            WriteOnce = (key, frame, timeoutMs) => _writeOnce(key, frame, timeoutMs),
        };
    }

    private readonly Func<IReadOnlyList<ComPort>> _ports;
    private readonly Func<string, Guid> _containerOf;
    private readonly Func<string, ISerialLineChannel> _open;
    private readonly Func<string, byte[], int, bool> _writeOnce;

    public string Name => "Dygma Raise";

    internal HidLightingModel Model { get; }

    // This family owns its port, never a collection.
    public HidLightingModel Match(HidCollectionInfo collection) => null;

    /// <summary>
    /// The order of these names is the light order, so index 0 is Escape and index 68 is T7.
    /// </summary>
    internal static readonly string[] Keys =
    [
        "Key: Escape", "Key: 1", "Key: 2", "Key: 3", "Key: 4", "Key: 5", "Key: 6",
        "Key: Tab", "Key: Q", "Key: W", "Key: E", "Key: R", "Key: T", "Key: Caps Lock",
        "Key: A", "Key: S", "Key: D", "Key: F", "Key: G", "Key: Left Shift",
        "Key: \\ (ISO)", "Key: Z", "Key: X", "Key: C", "Key: V", "Key: B", "Key: Left Control", "Key: Left Windows", "Key: Left Alt",
        "Key: T1", "Key: T2", "Key: T3", "Key: T4", "Key: Backspace", "Key: =", "Key: -", "Key: 0", "Key: 9", "Key: 8", "Key: 7", "Key: Enter",
        "Key: ]", "Key: [", "Key: P", "Key: O", "Key: I", "Key: U", "Key: Y", "Key: #",
        "Key: '", "Key: ;", "Key: L", "Key: K", "Key: J", "Key: H", "Key: Right Shift", "Key: /", "Key: .", "Key: ,",
        "Key: M", "Key: N", "Key: Right Control", "Key: Right Windows", "Key: Right Fn", "Key: Right Alt",
        "Key: T6", "Key: T5", "Key: T8", "Key: T7",
    ];

    /// <summary>
    /// Static initializers run in text order, and the constructor calls Lights, which reads Keys.
    /// This field must stay below Keys, or the constructor meets a null array.
    /// </summary>
    public static readonly DygmaRaiseLighting Instance = new();

    // Sixty nine keys, 62 underglow lights, the logo.
    internal static IReadOnlyList<LightInfo> Lights()
    {
        var lights = new List<LightInfo>(Keys.Length + 62 + 1);
        foreach (var name in Keys)
        {
            var index = lights.Count;
            // A name with a key code becomes a key light, and a name with no code but a label
            // becomes an Other light carrying that label. Any other name stays a key light with
            // code 0.
            if (OpenRgbKeys.TryGet(name, out var key, out var label) && key != 0)
                lights.Add(new LightInfo(index, LightKind.Key, key, LightKeySource.Generated));
            else if (label != LightLabel.None)
                lights.Add(new LightInfo(index, LightKind.Other, 0, LightKeySource.None) { Label = label });
            else
                lights.Add(new LightInfo(index, LightKind.Key, 0, LightKeySource.None));
        }
        // Underglow lights take indices 69–130 and the logo takes 131, so there are 132 lights in
        // all.
        for (var i = 0; i < 62; i++) lights.Add(new LightInfo(lights.Count, LightKind.Edge, 0, LightKeySource.None));
        lights.Add(new LightInfo(lights.Count, LightKind.Logo, 0, LightKeySource.None));
        return lights;
    }

    public IReadOnlyList<OwnDevice> Look()
    {
        IReadOnlyList<ComPort> infos;
        // A listing that throws or is null gives null, which is kept apart from an empty list that
        // only means no keyboard was found.
        try { infos = _ports(); } catch { return null; }
        if (infos == null) return null;
        var found = new List<OwnDevice>();
        foreach (var port in infos)
        {
            if (port?.InstanceId == null || port.PortName == null) continue;
            if (!port.InstanceId.StartsWith(HardwarePrefix, StringComparison.OrdinalIgnoreCase)) continue;
            Guid container;
            // A port whose container lookup throws or returns the empty Guid is skipped.
            try { container = _containerOf(port.InstanceId); } catch { container = Guid.Empty; }
            if (container == Guid.Empty) continue;
            // The port name is turned into a device path, so COM5 becomes \\.\COM5.
            found.Add(new OwnDevice(@"\\.\" + port.PortName, Model) { VendorId = VendorId, ProductId = ProductId, Container = container });
        }
        return found;
    }

    // led.theme followed by "R G B" for each light, all in one line.
    internal static byte[] ThemeLine(IReadOnlyList<int> colors)
    {
        // The capacity covers the nine letters of led.theme, at most twelve characters per colour
        // (" 255 255 255") and the newline. A null list sends only "led.theme" and the newline.
        var line = new StringBuilder("led.theme", 9 + 12 * (colors?.Count ?? 0) + 1);
        if (colors != null) foreach (var color in colors)
        {
            // 0xFF8000 gives " 255 128 0", and the invariant culture keeps locale formatting out
            // of the numbers.
            line.Append(' ').Append(((color >> 16) & 0xFF).ToString(CultureInfo.InvariantCulture));
            line.Append(' ').Append(((color >> 8) & 0xFF).ToString(CultureInfo.InvariantCulture));
            line.Append(' ').Append((color & 0xFF).ToString(CultureInfo.InvariantCulture));
        }
        line.Append('\n');
        return Encoding.ASCII.GetBytes(line.ToString());
    }

    internal static byte[] Command(string name) => Encoding.ASCII.GetBytes(name + "\n");

    internal static byte[] ModeLine(int mode) => Command("led.mode " + mode.ToString(CultureInfo.InvariantCulture));

    // The lines before the one ending in a dot, trimmed, or null when the port fails or the wait runs out.
    internal static string ReadAnswer(ISerialLineChannel port, Action<int> wait, int waitMs = AnswerWaitMs)
    {
        // While the worker is stopping, the limit drops to 500 ms, or to the given wait if that is
        // shorter.
        int Limit() => HidLightingBackend.WorkerStopping ? Math.Min(waitMs, HandBackAnswerWaitMs) : waitMs;
        var text = new StringBuilder();
        var buffer = new byte[256];
        var started = Environment.TickCount64;
        int? exit = null;
        // Counted apart from the clock, so a wait that returns at once still runs out.
        var waited = 0;
        while (true)
        {
            var read = port.Read(buffer);
            if (read < 0) return null;
            if (read > 0)
            {
                text.Append(Encoding.ASCII.GetString(buffer, 0, read));
                // The whole text is split again after every read, so an answer spread over several
                // reads is still found. An unfinished last line counts only once its CRLF arrives.
                var whole = text.ToString();
                var lines = new List<string>();
                var start = 0;
                int terminator;
                while ((terminator = whole.IndexOf("\r\n", start, StringComparison.Ordinal)) >= 0)
                {
                    lines.Add(whole.Substring(start, terminator - start));
                    start = terminator + 2;
                }
                var body = new StringBuilder();
                foreach (var line in lines)
                {
                    // The closing line is not part of the answer, so "3\r\n.\r\n" yields "3".
                    if (line == "." || line.EndsWith('.')) { exit = 0; break; }
                    if (body.Length > 0) body.Append("\r\n");
                    body.Append(line);
                }
                if (exit == 0) return body.ToString().Trim();
                // While data keeps arriving, only the clock limits the wait.
                if (Environment.TickCount64 - started >= Limit()) return null;
                continue;
            }
            // An empty read adds the read bound and the 50 ms pause to the count. Even if each
            // wait returns at once, a 5000 ms limit ends after at most 100 pauses.
            waited += OwnLightingChannels.SerialReadBoundMs(buffer.Length);
            if (waited >= Limit() || Environment.TickCount64 - started >= Limit()) return null;
            wait(50);
            waited += 50;
        }
    }

    // Reads the current mode first so it can be restored on hand back.
    private static HidLightingSession Begin(ISerialLineChannel port, Action<int> wait)
    {
        if (!port.Write(Command("led.mode"))) return null;
        var read = ReadAnswer(port, wait);
        // NumberStyles.None accepts only plain digits, so a sign, a decimal point or any extra
        // text in the answer gives no session.
        if (read == null || !int.TryParse(read, NumberStyles.None, CultureInfo.InvariantCulture, out var mode)
            || mode < 0 || mode > 255) return null;
        return new Session(port, wait, mode);
    }

    internal sealed class Session : HidLightingSession
    {
        private readonly ISerialLineChannel _port;
        private readonly Action<int> _wait;
        private readonly int _mode;
        /// <summary>
        /// Stays empty until the first paint, so a session that never painted has nothing to
        /// restore and HandBack writes nothing.
        /// </summary>
        private byte[][] _crash = [];

        public Session(ISerialLineChannel port, Action<int> wait, int mode)
        {
            _port = port;
            _wait = wait;
            _mode = mode;
        }

        public int Mode => _mode;

        public override bool Feature => false;

        public override byte[][] CrashFrames => _crash;

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            // The mode restore is armed before the first theme write, so it is in place even if
            // that write fails part way.
            if (_crash.Length == 0) _crash = [ModeLine(_mode)];
            // The io channel and the lights are not used here. Colours go out on the session's own
            // port in list order, and every theme line must be answered within the answer wait.
            if (!_port.Write(ThemeLine(colors)) || ReadAnswer(_port, wait ?? _wait) == null) return HidLightingPaint.Failed;
            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            if (_crash.Length == 0) return true;
            // Uses the short answer wait so a stop is not held up. If the write or answer fails,
            // the restore stays armed for a later call.
            if (!_port.Write(ModeLine(_mode)) || ReadAnswer(_port, wait ?? _wait, HandBackAnswerWaitMs) == null) return false;
            _crash = [];
            return true;
        }
    }
}
