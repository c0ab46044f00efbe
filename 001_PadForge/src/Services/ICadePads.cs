using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PadForge.Services;

/// <summary>
/// The iCade devices read as pads rather than keyboards, kept as "VVVV:PPPP" entries (vendor and product id in hex).
/// </summary>
internal static class ICadePads
{
    /// <summary>The entry for a vendor and product id.</summary>
    internal static string Entry(ushort vendorId, ushort productId) =>
        vendorId.ToString("X4", CultureInfo.InvariantCulture) + ":" + productId.ToString("X4", CultureInfo.InvariantCulture);

    /// <summary>Reads an entry; false for anything that is not two hex ids split by a colon.</summary>
    internal static bool TryParse(string entry, out ushort vendorId, out ushort productId)
    {
        vendorId = 0; productId = 0;
        if (string.IsNullOrWhiteSpace(entry)) return false;
        string[] parts = entry.Trim().Split(':');
        return parts.Length == 2
            && ushort.TryParse(parts[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out vendorId)
            && ushort.TryParse(parts[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out productId);
    }

    /// <summary>Whether any entry names this vendor and product id.</summary>
    internal static bool Lists(IEnumerable<string> entries, ushort vendorId, ushort productId) =>
        entries != null && entries.Any(e => TryParse(e, out ushort v, out ushort p) && v == vendorId && p == productId);
}
