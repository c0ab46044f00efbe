using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Clevo laptop keyboard backlight on ITE controllers, in two protocols.
/// The 8291 class: a command-8 mode feature report, then per row a command-22 feature report
/// followed by a 65-byte output row of 21 keys (one byte per channel at offsets 2, 23 and 44).
/// The 829x: report <c>{0xcc,…}</c>, brightness 10 first, then per key
/// <c>{0xcc,1,id,r,g,b}</c>. There is no release: the light stays as written.
/// </summary>
internal sealed class ClevoLighting : IHidLightingFamily
{
    internal const string OpenRgbFamily = "ClevoKeyboardController";
    internal const string LayoutFamily = "ClevoKeyboard";
    internal const ushort Ite8291Pid = 0x600B;
    internal const ushort Ite829xPid = 0x8910;

    internal const int ReportSize8291 = 8;
    internal const int RowDataSize = 65;
    internal const int Rows8291 = 6;
    internal const int Cols8291 = 21;
    internal const byte Brightness8291 = 50;
    internal const byte CommandMode = 0x08;
    internal const byte CommandRow = 0x16;
    internal const byte PowerOn = 0x02;
    internal const byte ModeDirect = 0x33;

    internal const int ReportSize829x = 6;
    internal const byte ReportId829x = 0xCC;
    internal const int Rows829x = 6;
    internal const int Cols829x = 20;
    internal const byte Brightness829x = 0x0A;
    internal const byte CommandSetLed = 0x01;
    internal const byte CommandBrightness = 0x09;

    internal const string StellarisSku = "STELLARIS16A07";

    internal const int RepaintMs = 50;

    private readonly Func<string?> _sku;
    private string? _foundSku;

    /// <summary>Reads the board SKU from DMI.</summary>
    public ClevoLighting() : this(null) { }

    private readonly Dictionary<(ushort, string), HidLightingModel> _models = new();

    /// <summary>Test seam: the source of the board SKU.</summary>
    internal ClevoLighting(Func<string?>? sku) => _sku = sku ?? HidFamilyDmi.ProductSku;

    public string Name => "Clevo";

    /// <summary>The 829x's key id: the row in bits 5..7, the column in bits 0..4.</summary>
    internal static int LedId829x(int row, int col) => ((row & 7) << 5) | (col & 31);

    /// <summary>The layout family's key: the 829x matrix, the Stellaris by its SKU, otherwise
    /// <c>""</c>.</summary>
    internal static string LayoutKey(bool ite829x, string sku) =>
        ite829x ? "CLEVO_KB_ITE829X" : sku == StellarisSku ? StellarisSku : "";

    private string? Sku()
    {
        // Only a non-null SKU is cached, so a failed read is retried on the next match. Two
        // threads may both call the source before one write lands.
        string? s = Volatile.Read(ref _foundSku);
        if (s != null) return s;
        s = _sku();
        if (s != null) Volatile.Write(ref _foundSku, s);
        return s;
    }

    /// <summary>Matches the 829x by its PID, and the 8291 class by its PIDs plus the board SKU;
    /// one model is kept per PID and layout key.</summary>
    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        if (collection == null) return null;
        bool ite829x = collection.ProductId == Ite829xPid;
        bool ite8291 = Array.IndexOf(Other8291Pids, collection.ProductId) >= 0;
        if (!ite829x && !ite8291 && collection.ProductId != Ite8291Pid) return null;
        // The 829x needs 6-byte feature reports; the 8291 needs 8-byte feature reports and
        // 65-byte output rows.
        if (ite829x ? collection.FeatureReportLength < ReportSize829x
            : collection.FeatureReportLength < ReportSize8291
            || collection.OutputReportLength < RowDataSize) return null;
        // The other 8291 PIDs are looked up under the main 8291 PID.
        if (OpenRgbRegistrations.Match(OpenRgbFamily,
                ite8291 ? collection with {ProductId = Ite8291Pid} : collection) is not
                [{ } registration, ..]) return null;
        string? sku = null;
        string key;
        if (!ite829x) {
            // An 8291-class board whose SKU cannot be read is not matched at all.
            if (Sku() is not { } found) return null;
            sku = found;
            // Any SKU other than the Stellaris gives the key "".
            key = LayoutKey(false, found);
        } else key = LayoutKey(true, null!);
        // Match may run on several threads; the lock keeps one model per key.
        lock (_models)
        {
            // The cache key is the real PID, not the one used for the registration lookup, so each
            // 8291-class PID gets its own model and Product string.
            if (!_models.TryGetValue((collection.ProductId, key), out HidLightingModel? model))
                _models[(collection.ProductId, key)] = model = Model(registration.Name,
                    collection.ProductId, key);
            return model;
        }
    }

    private HidLightingModel Model(string name, ushort productId, string key)
    {
        // Only the 829x PID selects that protocol; all other PIDs paint as the 8291.
        bool ite829x = productId == Ite829xPid;
        return new HidLightingModel
        {
            Family = this,
            Name = name,
            // "clevo:048D:8910", or "clevo:048D:600B:STELLARIS16A07" with a layout key.
            Map = new LightMap(Lights(productId, key), "OpenRGB ClevoKeyboardController")
            {
                Product = $"clevo:048D:{productId:X4}"
                    + ((key.Length > 0 && !ite829x) ? ":" + key : ""),
            },
            RepaintMs = RepaintMs,
            Begin = (_, _) => new Session(ite829x),
        };
    }

    /// <summary>The lights of the layout family's first model with this key, one per
    /// address.</summary>
    internal static IReadOnlyList<LightInfo> Lights(ushort productId, string key)
    {
        foreach (KeyboardLayoutModel model in KeyboardLayouts.ModelsOf(LayoutFamily, productId)
            .Where(m => m.Key == key))
        {
            List<LightInfo> lights = [];
            HashSet<int> seen = [];
            foreach (LightInfo light in KeyboardLayouts.Build(model.Recipe,
                KeyboardLayout.IsoQwerty).Lights(static (_, led) => (int)led.Value))
                if (seen.Add(light.Address)) lights.Add(light);
            return lights;
        }
        // With no layout model for the key, there are no lights, and painting writes every key
        // dark.
        return [];
    }

    /// <summary>The colors (24-bit) laid out by each light's address; addresses outside
    /// <paramref name="size"/> are skipped.</summary>
    internal static int[] ByValue(IReadOnlyList<LightInfo>? lights, IReadOnlyList<int>? colors,
        int size)
    {
        int[] result = new int[size];
        // Only pairs present in both lists count; a null or empty list gives an all-zero frame, so
        // every key is written dark.
        int count = Math.Min(lights?.Count ?? 0, colors?.Count ?? 0);
        for (int i = 0; i < count; i++)
        {
            int value = lights![i].Address;
            // Negative or too-large addresses are dropped, and the mask clears any bits above 24.
            if (value >= 0 && value < size) result[value] = colors![i] & 0xFFFFFF;
        }
        return result;
    }

    /// <summary>The 8291's frames: the mode feature report, then per row a row feature report
    /// and a 65-byte output row with the low, middle and high color bytes at offsets 2, 23 and
    /// 44.</summary>
    internal static List<(bool IsFeature, byte[] Report)> Frames8291(
        IReadOnlyList<LightInfo>? lights, IReadOnlyList<int>? colors)
    {
        // 126 slots, one per 8291 key, with address = row * 21 + col; for example, row 2, column 3
        // is address 45.
        int[] byKey = ByValue(lights, colors, 6 * 21);
        List<(bool, byte[])> frames =
        [
            (true, [CommandMode, PowerOn, ModeDirect, 0x00, (byte)RepaintMs, 0, 0, 0]),
        ];
        for (int row = 0; row < Rows8291; row++)
        {
            frames.Add((true, [CommandRow, 0x00, (byte)row, 0x00, 0x00, 0, 0, 0]));
            byte[] data = new byte[RowDataSize];
            for (int col = 0; col < Cols8291; col++)
            {
                int rgb = byKey[row * Cols8291 + col];
                // For a color of 0x112233, offset 2 + col gets 0x33, offset 23 + col gets 0x22 and
                // offset 44 + col gets 0x11. The 829x sends the same bytes in the reverse order.
                data[2 + col] = (byte)rgb;
                data[23 + col] = (byte)(rgb >> 8);
                data[44 + col] = (byte)(rgb >> 16);
            }
            frames.Add((false, data));
        }
        return frames;
    }

    /// <summary>The 829x's frames: the brightness report, then one per key in row-major
    /// order.</summary>
    internal static List<byte[]> Frames829x(IReadOnlyList<LightInfo>? lights,
        IReadOnlyList<int>? colors)
    {
        // Sized to the highest 829x id plus one: (5 << 5) | 19 = 179, so 180 slots. Ids with a
        // column of 20 to 31 fall in the gaps and are never sent.
        int[] byKey = ByValue(lights, colors, LedId829x(Rows829x - 1, Cols829x - 1) + 1);
        List<byte[]> frames = [[ReportId829x, CommandBrightness, Brightness829x, 0, 0, 0]];
        for (int row = 0; row < Rows829x; row++)
            for (int col = 0; col < Cols829x; col++)
            {
                int id = LedId829x(row, col);
                int rgb = byKey[id];
                frames.Add([ReportId829x, CommandSetLed, (byte)id,
                    (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb]);
            }
        return frames;
    }

    /// <summary>The other PIDs driven like <see cref="Ite8291Pid"/>.</summary>
    internal static readonly ushort[] Other8291Pids = [0x6004, 0x6006, 0x600A];

    public static readonly ClevoLighting Instance = new();

    internal sealed class Session : HidLightingSession
    {
        private readonly bool _ite829x;

        public Session(bool ite829x) => _ite829x = ite829x;

        public override bool Feature => true;
        public override byte[][] CrashFrames => [];

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait,
            IReadOnlyList<LightInfo>? lights, IReadOnlyList<int>? colors)
        {
            // Frames are sent back to back, with no waits.
            if (_ite829x)
            {
                foreach (byte[] frame in ClevoLighting.Frames829x(lights, colors))
                    if (!io.SetFeature(frame)) return HidLightingPaint.Failed;
                return HidLightingPaint.Sent;
            }
            foreach ((bool feature, byte[] frame) in ClevoLighting.Frames8291(lights, colors))
            {
                // Only output rows get the 1_000 wait argument; feature reports take none.
                if (!(feature ? io.SetFeature(frame) : io.WriteOutput(frame, 1_000)))
                    return HidLightingPaint.Failed;
            }
            return HidLightingPaint.Sent;
        }

        /// <summary>No hand-back: nothing is sent, the light stays where written.</summary>
        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }
}
