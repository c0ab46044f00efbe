using System;
using System.Globalization;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Per-family Aura constants: the keyboard families, the mice and the direct-LED maps, plus the
/// lookups over them.
/// </summary>
internal static partial class AsusAuraTables
{
    internal const int RegionUk = 4;
    internal const int RegionUs = 17;

    /// <summary>The OpenRGB commit the constants here are transcribed from.</summary>
    internal const string OpenRgbCommit = "b9d903b544a40486709c4ca097d0b234b617db9c";

    /// <summary>
    /// No count of LEDs reaches this value, so Cells always skips a matrix entry equal to it.
    /// </summary>
    private const uint NA = 0xFFFFFFFFu;

    internal static readonly AsusKeyboardLayoutSet[] KeyboardSets;

    internal static readonly AsusMouseDevice[] Mice;

    internal static readonly AsusMouseLedMap[] MouseLedMaps;

    /// <summary>Looks a keyboard family entry up by its name, or null.</summary>
    public static AsusKeyboardLayoutSet KeyboardSet(string name)
    {
        // With duplicate names the first entry wins, and the comparison is ordinal and
        // case-sensitive.
        for (int i = 0; i < KeyboardSets.Length; i++)
            if (KeyboardSets[i].Name == name)
                return KeyboardSets[i];
        return null;
    }

    /// <summary>Looks a mouse up by product id, or null.</summary>
    public static AsusMouseDevice Mouse(int productId)
    {
        for (int i = 0; i < Mice.Length; i++)
            if (Mice[i].ProductId == productId)
                return Mice[i];
        return null;
    }

    /// <summary>Looks a direct-LED map up by product id, or null.</summary>
    public static AsusMouseLedMap MouseLedMap(int productId)
    {
        for (int i = 0; i < MouseLedMaps.Length; i++)
            if (MouseLedMaps[i].ProductId == productId)
                return MouseLedMaps[i];
        return null;
    }

    /// <summary>
    /// Inverts a row-major key matrix into one (row, column) per LED address; an address the matrix
    /// never names keeps <c>(-1, -1)</c>.
    /// </summary>
    public static (int Row, int Col)[] Cells(uint[] matrix, int rows, int cols, int leds)
    {
        var cells = new (int, int)[leds];
        Array.Fill(cells, (-1, -1));
        for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
            {
                // The matrix must hold at least rows * cols entries.
                uint addr = matrix[r * cols + c];
                // The first cell in row-major order wins for an address named twice. Addresses at
                // or past leds, including NA, are skipped. Example: a 2x2 matrix {0, NA, 0, 1}
                // with leds 2 gives address 0 at (0,0) and address 1 at (1,1).
                if (addr < (uint)leds && cells[addr].Item1 < 0)
                    cells[addr] = (r, c);
            }
        return cells;
    }

    /// <summary>
    /// Classifies a named light: generated keys take their usage, labels, logos, underglow and
    /// numbered keyboard zones are recognised by name, and anything left over is a key with the
    /// given legend usage, or with <c>usage 0</c> when there is none.
    /// </summary>
    public static LightInfo LightOf(string name, int address, ushort legendUsage = 0)
    {
        if (OpenRgbKeys.TryGet(name, out ushort cell, out LightLabel label, out int number) && cell != 0)
            return new LightInfo(address, LightKind.Key, cell, LightKeySource.Generated);

        // The remaining named labels, which must not be mistaken for a key.
        if (label != LightLabel.None)
            return new LightInfo(address, LightKind.Other, 0, LightKeySource.None) { Label = label, LabelNumber = number };

        if (name != null)
        {
            // The trailing space keeps names such as "Logos" out of the logo kind.
            if (name == "Logo" || name.StartsWith("Logo ", StringComparison.Ordinal))
                return new LightInfo(address, LightKind.Logo, 0, LightKeySource.None);

            if (name.StartsWith("Underglow", StringComparison.Ordinal))
                return new LightInfo(address, LightKind.Edge, 0, LightKeySource.None);

            // NumberStyles.None allows digits only, so a sign, padding or an overflowing number
            // fails the parse and the name falls through to a key.
            if (name.StartsWith("Keyboard LED ", StringComparison.Ordinal)
                && int.TryParse(name.AsSpan("Keyboard LED ".Length), NumberStyles.None, CultureInfo.InvariantCulture, out int led))
            {
                return new LightInfo(address, LightKind.Zone, 0, LightKeySource.None) { Zone = led };
            }
        }

        return legendUsage != 0
            ? new LightInfo(address, LightKind.Key, legendUsage, LightKeySource.Generated)
            : new LightInfo(address, LightKind.Key, 0, LightKeySource.None);
    }
}
