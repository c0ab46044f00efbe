using System;
using System.Collections.Generic;
using System.Text;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The LightSalt keyboard and keypad, ported from OpenRGB. Every report is 33
/// bytes with a leading 0x00. The unit names itself keyboard or keypad in its
/// answer to a query; the model's map is the keyboard's, and a keypad's
/// session carries the keypad's map. Hand back restores nothing.
/// </summary>
internal sealed class LightSaltLighting : IHidLightingFamily
{
    internal const string OpenRgbFamily = "LightSaltController";
    internal const ushort VendorId = 0x0483;

    /// <summary>Every report: leader, code, body, zero padded to 33 bytes.</summary>
    internal const int WriteLength = 33;
    /// <summary>The answer's body after its leading byte.</summary>
    internal const int ReadLength = 32;
    /// <summary>
    /// The wait for an answer, in milliseconds. Deflect also uses it with RepaintMs as its ratio.
    /// </summary>
    internal const int AnswerMs = 100;
    /// <summary>The wait between the mode change and the next report.</summary>
    internal const int ModeMs = 25;
    /// <summary>Full brightness.</summary>
    internal const byte Brightness = 0xFF;

    /// <summary>The answers naming the two units, and the mark both carry.</summary>
    internal const string KeyboardClass = "Light&Salt_keyboard1";
    internal const string KeypadClass = "Light&Salt_KEY_PAD";
    internal const string Maker = "Light&Salt";

    internal const int RepaintMs = 50;

    private readonly KeyboardLedNames.ModelCache _models = new();

    public static readonly LightSaltLighting Instance = new();

    // (columns, rows, cells per row) of the keyboard and of the keypad.
    internal static readonly (int Columns, int Rows, int PerRow) Keyboard = (4, 9, 10);
    internal static readonly (int Columns, int Rows, int PerRow) Keypad = (1, 5, 10);

    public string Name => "LightSalt";

    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        if (collection is null || collection.VendorId != VendorId)
        {
            return null;
        }
        var matched = OpenRgbRegistrations.Match(OpenRgbFamily, collection);
        if (matched.Count == 0)
        {
            return null;
        }
        // Only a collection that takes the full report.
        if (collection.OutputReportLength < WriteLength)
        {
            return null;
        }
        // Models are cached by registration name, so the product id in the map's key is the first
        // one seen for that name.
        return _models.Get(matched[0].Name, () => Model(matched[0].Name, collection.ProductId));
    }

    /// <summary>The keyboard's or the keypad's map, named by product.</summary>
    internal static LightMap Map(bool keypad, ushort productId)
        => new(
            KeyboardLedNames.FromNames(
                keypad ? KeyboardLedNames.LightSaltKeypadNames : KeyboardLedNames.LightSaltKeyboardNames,
                i => (keypad ? KeyboardLedNames.LightSaltKeypadIndices : KeyboardLedNames.LightSaltKeyboardIndices)[i]),
            keypad ? "OpenRGB RGBController_LightSaltKeypad.cpp" : "OpenRGB RGBController_LightSaltKeyboard.cpp")
        {
            // The suffix keeps the keyboard's and the keypad's maps of one product apart.
            Product = $"lightsalt:{VendorId:X4}:{productId:X4}:{(keypad ? "keypad" : "keyboard")}",
        };

    private HidLightingModel Model(string name, ushort productId)
        => new()
        {
            Family = this,
            Name = name,
            Map = Map(keypad: false, productId),
            RepaintMs = RepaintMs,
            // The unit is confirmed by its own strings before it is driven.
            Identify = IsLightSalt,
            Begin = (io, wait) => Begin(io, wait, productId),
        };

    /// <summary>
    /// True when the manufacturer's and product's strings both carry the
    /// LightSalt mark.
    /// </summary>
    internal static bool IsLightSalt(IHidReportChannel? io)
        => io is not null
           && (io.ManufacturerString ?? "").Contains(Maker, StringComparison.Ordinal)
           && (io.ProductString ?? "").Contains(Maker, StringComparison.Ordinal);

    /// <summary>
    /// Callers pass the leading 0x00 themselves. Bytes past 33 are dropped, and the rest of the
    /// report is zero.
    /// </summary>
    internal static byte[] Report(params byte[] bytes)
    {
        var report = new byte[WriteLength];
        bytes.AsSpan(0, Math.Min(bytes.Length, WriteLength)).CopyTo(report);
        return report;
    }

    /// <summary>A query's body, or null when the unit never answered it.</summary>
    internal static byte[]? Ask(IHidReportChannel io, byte[] query)
    {
        if (!io.WriteOutput(query))
        {
            return null;
        }
        // The buffer takes the unit's full input report and is never shorter than 33 bytes.
        var buffer = new byte[Math.Max(WriteLength, io.InputReportLength)];
        int read = io.ReadInput(buffer, AnswerMs);
        // Only a read of exactly 33 bytes counts as an answer; the body skips its leading byte.
        return read == WriteLength ? buffer.AsSpan(1, ReadLength).ToArray() : null;
    }

    /// <summary>Text up to the answer's first zero byte.</summary>
    internal static string Text(byte[] answer)
    {
        // With no zero byte, all 32 bytes are taken as text.
        int stop = Array.IndexOf(answer, (byte)0);
        return Encoding.ASCII.GetString(answer, 0, stop < 0 ? answer.Length : stop);
    }

    /// <summary>
    /// The color, moved halfway toward white where the deflection is set.
    /// </summary>
    internal static int Deflect(bool deflection, int color)
    {
        if (!deflection)
        {
            // Either way the result never has bits above 0xFFFFFF.
            return color & 0xFFFFFF;
        }
        int r = (color >> 16) & 0xFF;
        int g = (color >> 8) & 0xFF;
        int b = color & 0xFF;
        // With RepaintMs 50 and AnswerMs 100, each channel moves half its distance to 255: 0x40
        // becomes 64 + 191 * 50 / 100 = 159 (0x9F).
        r += (0xFF - r) * RepaintMs / AnswerMs;
        g += (0xFF - g) * RepaintMs / AnswerMs;
        b += (0xFF - b) * RepaintMs / AnswerMs;
        return (r << 16) | (g << 8) | b;
    }

    /// <summary>
    /// One picture: the start report (0xFE 0x04), then for each column and
    /// row a pack of its cells' colors (code 3 plus the column, the row's
    /// first cell), then the snapshot report (0xFE 0x01) listing the columns.
    /// Unlit cells are sent as zero.
    /// </summary>
    internal static List<byte[]> Picture(bool keypad, IReadOnlyList<LightInfo>? lights, IReadOnlyList<int>? colors)
    {
        var (columns, rows, perRow) = keypad ? Keypad : Keyboard;
        var deflections = keypad ? KeyboardLedNames.LightSaltKeypadDeflections : KeyboardLedNames.LightSaltKeyboardDeflections;
        var cells = keypad ? KeyboardLedNames.LightSaltKeypadIndices : KeyboardLedNames.LightSaltKeyboardIndices;
        var picture = new int[columns, rows, perRow];
        if (lights is not null && colors is not null)
        {
            // Extra lights or extra colors beyond the shorter list are ignored.
            int count = Math.Min(lights.Count, colors.Count);
            for (int i = 0; i < count; i++)
            {
                int address = lights[i].Address;
                // A light is placed only when its address is one of the unit's cells and its row
                // is in range; everything else stays zero.
                int led = Array.IndexOf(cells, address);
                if (led >= 0 && address / perRow < rows)
                {
                    for (int column = 0; column < columns; column++)
                    {
                        // The row is address / 10 and the cell is address % 10, so address 23 is
                        // row 2, cell 3. Every layer gets the color, lightened on layers whose bit
                        // is set in the cell's mask.
                        picture[column, address / perRow, address % perRow] =
                            Deflect((deflections[led] & (1 << column)) != 0, colors[i]);
                    }
                }
            }
        }

        var frames = new List<byte[]> { Report(0x00, 0xFE, 0x04, 0xFF, 0xFF, 0xFF) };
        for (int column = 0; column < columns; column++)
        {
            for (int row = 0; row < rows; row++)
            {
                // A pack names its layer as 0x03 + layer and its first cell counting from 1, so
                // row 2 starts at 21.
                var pack = Report(0x00, (byte)(0x03 + column), (byte)(0x01 + row * perRow));
                for (int led = 0; led < perRow; led++)
                {
                    int color = picture[column, row, led];
                    // Ten cells of three bytes from byte 3 fill the report exactly: 3 + 30 = 33.
                    pack[3 + led * 3] = (byte)(color >> 16);
                    pack[4 + led * 3] = (byte)(color >> 8);
                    pack[5 + led * 3] = (byte)color;
                }
                frames.Add(pack);
            }
        }
        var snapshot = Report(0x00, 0xFE, 0x01);
        for (int column = 0; column < columns; column++)
        {
            // The snapshot lists each layer's code, from 0x03 upward, starting at byte 3.
            snapshot[3 + column] = (byte)(0x03 + column);
        }
        frames.Add(snapshot);
        return frames;
    }

    /// <summary>
    /// Opens a session: sends the opening query, asks the unit's name, and
    /// goes on only for the keyboard or the keypad; then the mode change, a
    /// short wait, and the clearing report. A keypad's session carries the
    /// keypad's map.
    /// </summary>
    private static HidLightingSession? Begin(IHidReportChannel? io, Action<int> wait, ushort productId)
    {
        if (io is null) return null;
        // The opening query; its answer is not used.
        Ask(io, Report(0x00, 0xFE, 0xF5, 0x06));
        // Only this answer decides. With no answer, the session ends before any mode change is
        // sent.
        var answer = Ask(io, Report(0x00, 0xFE, 0xFF));
        if (answer is null)
        {
            return null;
        }
        var name = Text(answer);
        // The name must match one of the two classes exactly, case included.
        bool keypad = name == KeypadClass;
        if (!keypad && name != KeyboardClass)
        {
            return null;
        }
        if (!io.WriteOutput(Report(0x00, 0xFE, 0x05, 0xFF)))
        {
            return null;
        }
        wait(ModeMs);
        if (!io.WriteOutput(Report(0x00, 0xFE, 0x03, 0x00, 0x00, 0x00)))
        {
            return null;
        }
        // A keyboard session passes no map, so it paints with the model's keyboard map.
        return new Session(keypad, keypad ? Map(keypad: true, productId) : null);
    }

    internal sealed class Session : HidLightingSession
    {
        private readonly bool _keypad;
        private readonly LightMap? _map;

        public Session(bool keypad, LightMap? map)
        {
            _keypad = keypad;
            _map = map;
        }

        public override LightMap? Map => _map;

        public override bool Feature => false;

        /// <summary>Nothing is read back, so there is nothing to restore.</summary>
        public override byte[][] CrashFrames => Array.Empty<byte[]>();

        /// <summary>One picture's reports, in order.</summary>
        public override HidLightingPaint Paint(
            IHidReportChannel? io,
            Action<int> wait,
            IReadOnlyList<LightInfo>? lights,
            IReadOnlyList<int>? colors)
        {
            if (io is null)
            {
                return HidLightingPaint.Failed;
            }
            // The whole picture is rebuilt and sent on every paint; a failed write leaves the rest
            // of it unsent.
            foreach (byte[] frame in Picture(_keypad, lights, colors))
            {
                if (!io.WriteOutput(frame))
                {
                    return HidLightingPaint.Failed;
                }
            }
            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }
}
