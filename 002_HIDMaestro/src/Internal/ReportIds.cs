using System;
using System.Globalization;

namespace HIDMaestro.Internal;

/// <summary>Report ids as profiles write them.</summary>
internal static class ReportIds
{
    /// <summary>
    /// A hex byte, with or without "0x": "0x10", "10" and "0X1f" parse. Text that is not hex
    /// throws <see cref="FormatException"/>, a value past 0xFF <see cref="OverflowException"/>.
    /// </summary>
    public static byte Parse(string text)
    {
        ReadOnlySpan<char> digits = text.AsSpan().Trim();
        if (digits.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) digits = digits[2..];
        return byte.Parse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
    }
}
