using System.Globalization;
using System.Text.Json;

namespace HIDMaestro.Internal;

// The shared scalar parsing of the .hmprotocol.json text form.
internal static class ModelText
{
    // A 0x-optional hexadecimal number up to 8 digits.
    public static bool TryParseHex(string text, out uint value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(text)) return false;
        string t = text.Trim();
        if (t.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) t = t[2..];
        // Up to 8 digits fits a uint; leading zeros count, so "0x000000001" fails.
        return
            t.Length is > 0 and <= 8 &&
            uint.TryParse(t, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
    }

    // A hex byte string, 0x optional and spaces ignored.
    public static bool TryParseBytes(string? text, out byte[] bytes)
    {
        bytes = [];
        if (text is null) return false;
        // Only spaces are dropped: "0x 0A 1b" gives {0x0A, 0x1B}.
        string t = text.Replace(" ", "");
        if (t.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) t = t[2..];
        // Empty or odd-length input fails, so success never returns an empty array.
        if (t.Length == 0 || t.Length % 2 != 0) return false;
        try { bytes = Convert.FromHexString(t); return true; }
        catch (FormatException) { return false; }
    }

    // A bit range "m" or "m-n", non-negative and ascending.
    public static bool TryParseRange(string? text, out int lo, out int hi)
    {
        lo = hi = -1;
        if (string.IsNullOrWhiteSpace(text)) return false;
        string t = text.Trim();
        int dash = t.IndexOf('-');
        // No sign or whitespace is allowed inside: "4-7" gives 4 and 7, "5" gives 5 and 5, "7-4"
        // and "-3" fail.
        bool ok = dash < 0
            ? int.TryParse(t, NumberStyles.None, CultureInfo.InvariantCulture, out lo) && (hi = lo) >= 0
            : int.TryParse(t.AsSpan(0, dash), NumberStyles.None, CultureInfo.InvariantCulture, out lo) &&
              int.TryParse(t.AsSpan(dash + 1), NumberStyles.None, CultureInfo.InvariantCulture, out hi) &&
              hi >= lo;
        return ok;
    }

}
