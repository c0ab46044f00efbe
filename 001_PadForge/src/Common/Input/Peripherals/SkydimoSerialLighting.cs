using System.Text;
using PadForge.Resources.Strings;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Skydimo addressable strips and fans that ride a USB-serial bridge (115200 baud). Ports are
/// offered by the bridge's VID/PID pair, and a device is only taken once its answer to the
/// <see cref="Query"/> is a Skydimo model.<br/>
/// Command ids, framing and LED counts follow OpenRGB's SkydimoSerialController.
/// </summary>
internal sealed class SkydimoSerialLighting : IOwnLookFamily, IHidLightingFamily
{
    internal enum Layout { None, Strip1, Perimeter3, Perimeter4, Sides2 }

    /// <summary>
    /// Total is the sum of the zones. Max is only read for entries whose Layout is None.
    /// </summary>
    internal sealed record Entry(string Model, Layout Layout, int Zone1, int Zone2, int Zone3, int Zone4, int Total, int Max);

    /// <summary>A keyed handle onto the shared serial port: the registry keys connections by device key.</summary>
    internal sealed class KeyedPort(string key, ISerialLineChannel port) : ISerialLineChannel, IDisposable
    {
        public string Key { get; } = key;
        public bool Write(byte[] bytes) => port.Write(bytes);
        public int Read(byte[] buffer) => port.Read(buffer);
        /// <summary>
        /// Disposing the handle disposes the wrapped port itself.
        /// </summary>
        public void Dispose() => port.Dispose();
    }

    public static readonly SkydimoSerialLighting Instance = new();

    private readonly Func<IReadOnlyList<ComPort>> _ports;
    private readonly Func<string, Guid> _containerOf;
    private readonly Func<string, ISerialLineChannel> _open;
    private readonly Func<string, byte[], int, bool> _writeOnce;
    private readonly HashSet<string> _refused = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _gate = new();

    // The bridge is advertised as 1A86:7523, but so are non-Skydimo serial peripherals, and a
    // guessed write could be anything. Named for what it IS, not the shared chip's vendor.
    internal const string Product = "skydimo:1A86:7523";
    internal const ushort VendorId = 0x1A86;
    internal const ushort ProductId = 0x7523;
    internal const int Baud = 115200;

    /// <summary>Model identifier query.</summary>
    internal const string Query = "Moni-A";
    internal const int ModelIdLength = 6;

    /// <summary>Room for the answer wherever the read boundary falls.</summary>
    internal const int ReadBufferSize = 64;
    internal const int MaxResponseSize = 63;
    internal const int QueryAttempts = 10;

    /// <summary>The LED count for a model with no stated lengths.</summary>
    internal const int DefaultMaxLeds = 150;

    /// <summary>How often a frame is sent again while the colours stay the same.</summary>
    internal const int KeepAliveMs = 1500;

    // The keep-alive interval while idle.
    internal const int KeepAliveIdleMs = 1400;

    /// <summary>The minimum time between repaints.</summary>
    internal const int RepaintMs = 50;

    /// <summary>
    /// The most reads spent emptying the port before the query. A read that comes back empty
    /// ends the draining; one that reports the port closed ends the attempt.
    /// </summary>
    internal const int DrainReads = 8;

    /// <summary>
    /// The models and their zones, from OpenRGB's SkydimoSerialController. Zones walk upward from
    /// the bottom of each side and onward along the top, so the matrix map is built the same way.
    /// </summary>
    internal static readonly Entry[] Entries =
    [
        new("SK0121", Layout.Perimeter3, 13, 25, 13, 0, 51, 0),
        new("SK0124", Layout.Perimeter3, 14, 26, 14, 0, 54, 0),
        new("SK0127", Layout.Perimeter3, 17, 31, 17, 0, 65, 0),
        new("SK0132", Layout.Perimeter3, 20, 37, 20, 0, 77, 0),
        new("SK0134", Layout.Perimeter3, 15, 41, 15, 0, 71, 0),
        new("SK0149", Layout.Perimeter3, 19, 69, 19, 0, 107, 0),
        new("SK0201", Layout.Sides2, 20, 20, 0, 0, 40, 0),
        new("SK0202", Layout.Sides2, 30, 30, 0, 0, 60, 0),
        new("SK0204", Layout.Sides2, 25, 25, 0, 0, 50, 0),
        new("SK0402", Layout.Strip1, 72, 0, 0, 0, 72, 0),
        new("SK0403", Layout.Strip1, 96, 0, 0, 0, 96, 0),
        new("SK0404", Layout.Strip1, 144, 0, 0, 0, 144, 0),
        new("SK0410", Layout.None, 0, 0, 0, 0, 0, 300),
        new("SK0801", Layout.Strip1, 2, 0, 0, 0, 2, 0),
        new("SK0802", Layout.Strip1, 18, 0, 0, 0, 18, 0),
        new("SK0803", Layout.Strip1, 10, 0, 0, 0, 10, 0),
        new("SK0901", Layout.Strip1, 14, 0, 0, 0, 14, 0),
        new("SK0E01", Layout.Strip1, 16, 0, 0, 0, 16, 0),
        new("SK0F01", Layout.Sides2, 29, 29, 0, 0, 58, 0),
        new("SK0F02", Layout.Sides2, 25, 25, 0, 0, 50, 0),
        new("SK0H01", Layout.Strip1, 2, 0, 0, 0, 2, 0),
        new("SK0H02", Layout.Strip1, 4, 0, 0, 0, 4, 0),
        new("SK0K01", Layout.Strip1, 120, 0, 0, 0, 120, 0),
        new("SK0K02", Layout.Strip1, 15, 0, 0, 0, 15, 0),
        new("SK0L21", Layout.Perimeter4, 13, 25, 13, 25, 76, 0),
        new("SK0L24", Layout.Perimeter4, 14, 26, 14, 26, 80, 0),
        new("SK0L27", Layout.Perimeter4, 17, 31, 17, 31, 96, 0),
        new("SK0L32", Layout.Perimeter4, 20, 37, 20, 37, 114, 0),
        new("SK0L34", Layout.Perimeter4, 15, 41, 15, 41, 112, 0),
        new("SK0M01", Layout.Strip1, 24, 0, 0, 0, 24, 0),
        new("SK0N01", Layout.Strip1, 256, 0, 0, 0, 256, 0),
        new("SK0N02", Layout.Strip1, 1024, 0, 0, 0, 1024, 0),
        new("SK0N03", Layout.Strip1, 253, 0, 0, 0, 253, 0),
        new("SK0S01", Layout.Strip1, 32, 0, 0, 0, 32, 0),
        new("SKA124", Layout.Perimeter3, 18, 34, 18, 0, 70, 0),
        new("SKA127", Layout.Perimeter3, 20, 41, 20, 0, 81, 0),
        new("SKA132", Layout.Perimeter3, 25, 45, 25, 0, 95, 0),
        new("SKA134", Layout.Perimeter3, 21, 51, 21, 0, 93, 0),
        new("SKB124", Layout.Perimeter4, 18, 34, 18, 34, 104, 0),
        new("SKB127", Layout.Perimeter4, 20, 41, 20, 41, 122, 0),
        new("SKB132", Layout.Perimeter4, 25, 44, 25, 44, 138, 0),
        new("SKB134", Layout.Perimeter4, 21, 50, 21, 50, 142, 0),
    ];

    internal HidLightingModel Model { get; }

    public SkydimoSerialLighting() : this(null, null, null, null) { }

    internal SkydimoSerialLighting(
        Func<IReadOnlyList<ComPort>>? ports, Func<string, Guid>? containerOf,
        Func<string, ISerialLineChannel>? open, Func<string, byte[], int, bool>? writeOnce)
    {
        // Each null delegate falls back to the real serial helpers, using 115200 baud where a port
        // is opened.
        _ports = ports ?? SerialControllers.ListComPorts;
        _containerOf = containerOf ?? OwnLightingChannels.ContainerOfInstance;
        _open = open ?? (path => OwnLightingChannels.OpenSerial(path, Baud));
        _writeOnce = writeOnce ?? ((path, bytes, timeoutMs) =>
            OwnLightingChannels.SerialWriteOnce(path, Baud, bytes, timeoutMs));
        Model = new HidLightingModel
        {
            Family = this,
            Name = "Skydimo Serial",
            Map = new LightMap(ZoneLights(), "OpenRGB SkydimoSerialController, from the device") { Product = Product },
            Programs = [VendorPrograms.Skydimo],
            RepaintMs = RepaintMs,
            KeepAliveMs = KeepAliveMs,
            KeepAliveIdleMs = KeepAliveIdleMs,
            Open = key =>
            {
                var channel = _open(key);
                // A port that cannot be opened yields null rather than a keyed handle.
                return channel is null ? null : new KeyedPort(key, channel);
            },
            // The port belongs to whoever holds it; the check backs off and retries rather
            // than reporting the device gone.
            OpenFoundHeld = () => OwnLightingChannels.SerialDenied,
            BeginOwn = (channel, wait) => channel is KeyedPort port ? Begin(port) : null,
            WriteOnce = (key, frame, timeoutMs) => _writeOnce(key, frame, timeoutMs),
        };
    }

    public string Name => "Skydimo Serial";
    public HidLightingModel? Match(HidCollectionInfo collection) => null; // answered by Look

    public IReadOnlyList<OwnDevice>? Look()
    {
        IReadOnlyList<ComPort> ports;
        // A failing or null port listing returns null rather than an empty list.
        try { ports = _ports(); } catch { return null; }
        if (ports is null)
            return null;
        lock (_gate)
        {
            // A device unplugged and plugged back answers at a new arrival; its refusal belongs
            // to the departed one.
            var present = new HashSet<string>(
                ports.Where(p => p?.PortName is not null).Select(p => @"\\.\" + p.PortName),
                StringComparer.OrdinalIgnoreCase);
            _refused.RemoveWhere(key => !present.Contains(key));
            // A refused port gets no model, so it is skipped until its refusal is cleared.
            return LightReports.SerialPorts(ports, _containerOf, VendorId, ProductId,
                port => _refused.Contains(@"\\.\" + port.PortName) ? null : Model,
                port => string.Format(Strings.Instance.Peripheral_SerialDeviceOnPort, port.PortName));
        }
    }

    internal bool Refused(string key) { lock (_gate) return _refused.Contains(key); }

    /// <summary>
    /// The six-character model out of a reply, upper-cased, or null when the reply is not one:
    /// trailing line endings are ignored, the reply must start with "SK", and a comma within the
    /// first six characters rejects it.
    /// </summary>
    internal static string? ModelOf(IReadOnlyList<byte> answer)
    {
        if (answer == null)
            return null;
        var end = answer.Count;
        // Trailing CR and LF are trimmed before the length check, so "SK0121\r\n" counts as six
        // bytes.
        while (end > 0 && answer[end - 1] is 0x0D or 0x0A)
            end--;
        if (end < ModelIdLength)
            return null;
        // This only runs with at least six bytes, so indexes 0 and 1 exist. The comparison ignores
        // case.
        if (char.ToUpperInvariant((char)answer[0]) != 'S' || char.ToUpperInvariant((char)answer[1]) != 'K')
            return null;
        // A comma before the sixth character means the model is shorter than six characters.
        for (var i = 0; i < end; i++)
        {
            if (answer[i] == 0x2C) // ','
            {
                if (i >= ModelIdLength)
                    break;
                return null;
            }
        }
        var model = new StringBuilder(ModelIdLength);
        // Only the first six bytes form the model; anything after them, such as a comma and more
        // fields, is dropped.
        for (var i = 0; i < ModelIdLength; i++)
            model.Append(char.ToUpperInvariant((char)answer[i]));
        return model.ToString();
    }

    /// <summary>
    /// Empty the port, ask, and read back the model. Null is failure: <c>failed</c> says whether
    /// the device could not be talked to, or accepted the write and answered with something that
    /// is not one.
    /// </summary>
    internal static string? Ask(ISerialLineChannel port, out bool failed)
    {
        failed = true;
        var buffer = new byte[ReadBufferSize];
        // Stale bytes left in the port would precede the reply and fail the "SK" check, so up to 8
        // reads empty the port first.
        for (var drained = 0; drained < DrainReads; drained++)
        {
            var n = port.Read(buffer);
            if (n < 0)
                return null;        // closed: it will not get better in this pass
            if (n == 0)
                break;              // nothing is in flight: the answer starts now
        }
        if (!port.Write(System.Text.Encoding.ASCII.GetBytes(Query)))
            return null;
        var answer = new List<byte>(MaxResponseSize);
        for (var attempt = 0; attempt < QueryAttempts; attempt++)
        {
            var n = port.Read(buffer);
            if (n < 0)
                return null;
            for (var i = 0; i < n; i++)
                answer.Add(buffer[i]);
            // 63 bytes is the longest reply kept. Reading stops there, at a trailing CR or LF, or
            // one byte after a CR.
            if (answer.Count >= MaxResponseSize)
                break;                             // cannot grow any longer
            if (answer.Count > 0)
            {
                var last = answer[^1];
                var secondLast = answer.Count >= 2 ? answer[^2] : (byte)0;
                if (last is 0x0D or 0x0A || secondLast == 0x0D)
                    break;
            }
        }
        // This is reached whenever the port stayed open and took the write, even if nothing came
        // back. A silent reply is counted as unanswered; a partial one is counted as answered,
        // and only ModelOf decides.
        failed = answer.Count == 0;
        return ModelOf(answer);
    }

    /// <summary>
    /// The LEDs a model has, and the lights they report under: the model's zones turned into
    /// the ordered map with OpenRGB's geometry (a strip is left without one). An unknown model
    /// still answers, with DefaultMaxLeds lights as a single zone.
    /// </summary>
    internal static (int Leds, LightMap Map) Output(string model)
    {
        var entry = Entries.FirstOrDefault(e => e.Model == model);
        // An unknown model falls back to 150 LEDs, and a zoneless entry like SK0410 uses its Max
        // (300). Either way, the map is a single zone.
        if (entry is null || entry.Layout == Layout.None)
            return (entry is not null && entry.Max != 0 ? entry.Max : DefaultMaxLeds,
                new LightMap(ZoneLights(), "OpenRGB SkydimoSerialController " + model) { Product = Product });
        var matrix = Matrix(entry, out var width);
        var lights = new LightInfo[entry.Total];
        // Every LED gets a light, in order. Only LEDs placed in the matrix gain a position, so a
        // strip's lights have none.
        for (var i = 0; i < entry.Total; i++)
            lights[i] = new LightInfo(i, LightKind.Other, 0, LightKeySource.None);
        if (matrix != null)
            for (var i = 0; i < matrix.Length; i++)
                if (matrix[i] is var led and >= 0 && led < lights.Length)
                    lights[led] = lights[led] with { X = i % width, Y = i / width, Width = 1, Height = 1, HasPosition = true };
        return (entry.Total, new LightMap(lights, "OpenRGB SkydimoSerialController " + model) { Product = Product });
    }

    /// <summary>One light covering the whole device, for the models the OpenRGB table gives no zones.</summary>
    internal static IReadOnlyList<LightInfo> ZoneLights() => [new(0, LightKind.Zone, 0, LightKeySource.None) { Zone = 1 }];

    /// <summary>
    /// The ordered matrix for a model's zones, per OpenRGB's geometry (null for a strip or a
    /// model without zones): each cell holds its LED index, or -1 where there is none.
    /// </summary>
    internal static int[]? Matrix(Entry entry, out int width)
    {
        width = 0;
        if (entry.Layout == Layout.Strip1 || entry.Layout == Layout.None)
            return null;
        int height;
        if (entry.Layout == Layout.Perimeter4)
        {
            // Perimeter4 keeps a free row or column on every side for the corners: SK0L21 (13, 25,
            // 13, 25) gives a 15 × 27 grid.
            height = Math.Max(entry.Zone1, entry.Zone3) + 2;
            width = Math.Max(entry.Zone2, entry.Zone4) + 2;
        }
        else if (entry.Layout == Layout.Perimeter3)
        {
            // Perimeter3 has no bottom zone, so only one spare row is added: SK0121 (13, 25, 13)
            // gives a 14 × 27 grid, and its 13 + 25 + 13 = 51 LEDs match Total.
            height = Math.Max(entry.Zone1, entry.Zone3) + 1;
            width = entry.Zone2 + 2;
        }
        else
        {
            height = Math.Max(entry.Zone1, entry.Zone2) + 2;
            // (16 × height + 4) / 9 is about a 16:9 width, rounded: SK0201 has height 20 + 2 = 22,
            // so (352 + 4) / 9 = 39 columns; it never goes below 3.
            width = Math.Max(3, (16 * height + 4) / 9);
        }
        var map = Enumerable.Repeat(-1, width * height).ToArray();
        // Out parameters cannot be captured by a local function, so Set reads this copy of the
        // width.
        var w = width;
        var led = 0;
        // The LED index only advances when a cell is written, so an LED that would fall outside
        // the grid is skipped and the next one takes its index.
        void Set(int y, int x)
        {
            if (y < height && x < w)
                map[y * w + x] = led++;
        }
        if (entry.Layout == Layout.Sides2)
        {
            // Sides2 starts on the left column instead, climbing from just above the bottom row to
            // row 1.
            for (int z = 0, y = height - 2; z < entry.Zone1 && y >= 1; z++, y--) Set(y, 0);
        }
        else
        {
            // Zone1 climbs the right column. With no bottom zone, Perimeter3 starts on the last
            // row; Perimeter4 leaves that row to Zone4.
            for (int z = 0, y = entry.Layout == Layout.Perimeter3 ? height - 1 : height - 2;
                 z < entry.Zone1 && y >= 1; z++, y--) Set(y, width - 1);
        }
        if (entry.Layout == Layout.Perimeter3 || entry.Layout == Layout.Perimeter4)
        {
            // Across the top row from right to left, leaving both corners empty.
            for (int z = 0, x = width - 2; z < entry.Zone2 && x >= 1; z++, x--) Set(0, x);
        }
        else if (entry.Layout == Layout.Sides2)
        {
            // The second side runs downward on the right column, so the count continues where the
            // left one ended at the top.
            for (int z = 0, y = 1; z < entry.Zone2 && y <= height - 2; z++, y++) Set(y, width - 1);
        }
        var bottom = entry.Layout == Layout.Perimeter3 ? height - 1 : height - 2;
        // Zone3 runs down the left column. Sides2 entries have no Zone3, so this loop does nothing
        // for them.
        for (int z = 0, y = 1; z < entry.Zone3 && y <= bottom; z++, y++) Set(y, 0);
        if (entry.Layout == Layout.Perimeter4)
        {
            // Zone4 runs left to right along the bottom row, closing the loop back at the
            // right-hand column.
            for (int z = 0, x = 1; z < entry.Zone4 && x <= width - 2; z++, x++) Set(height - 1, x);
        }
        return map;
    }

    /// <summary>"Ada" / 2-byte count (count - 1) / colours: 6 + 3n bytes.</summary>
    internal static readonly byte[] Header = [0x41, 0x64, 0x61, 0x00];

    internal static byte[] Frame(IReadOnlyList<int>? colors, int count)
    {
        // The frame is 6 + 3n bytes. For 51 LEDs the count field holds 50 (0x00, 0x32) and the
        // frame is 159 bytes long. A zero count gives just the 6-byte header.
        var bytes = new byte[Header.Length + 2 + (count * 3)];
        Header.CopyTo(bytes, 0);
        var last = count > 0 ? count - 1 : 0;
        bytes[4] = (byte)(last >> 8);
        bytes[5] = (byte)last;
        for (var i = 0; i < count; i++)
        {
            // A missing or short colour list pads with black, and extra colours are ignored.
            var c = colors != null && i < colors.Count ? colors[i] : 0;
            bytes[6 + (i * 3)] = LightReports.Red(c);
            bytes[7 + (i * 3)] = LightReports.Green(c);
            bytes[8 + (i * 3)] = LightReports.Blue(c);
        }
        return bytes;
    }

    private HidLightingSession? Begin(KeyedPort port)
    {
        var model = Ask(port, out var failed);
        if (model is null)
        {
            // Only a device that was reached and gave a non-model reply is refused. Its key stays
            // refused until the port disappears from a scan.
            if (!failed)                   // talked to, but it is not one of ours
                lock (_gate) _refused.Add(port.Key);
            return null;                   // busy, closed or unanswered: retry on a later scan
        }
        var (leds, map) = Output(model);
        // A single-zone map exposes one colour to the session, and that colour is repeated across
        // every LED. An empty colour array sends black.
        var zone = map.Lights.Count == 1 && map.Lights[0].Kind == LightKind.Zone; // one colour for every pixel
        Func<int[], byte[]> encode = zone
            ? colors => Frame(Enumerable.Repeat(colors.Length != 0 ? colors[0] : 0, leds).ToArray(), leds)
            : colors => Frame(colors, leds);
        // The last frame argument is an all-black frame of the full LED count.
        return new SerialFramesSession(port, zone ? 1 : leds, encode, opening: null, Frame(null, leds), map, "Skydimo " + model);
    }
}
