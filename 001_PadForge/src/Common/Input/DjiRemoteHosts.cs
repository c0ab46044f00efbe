using System;
using System.Collections.Generic;
using System.Globalization;

namespace PadForge.Common.Input;

/// <summary>
/// Endpoint allow-list for the DJI Audio Remote Link: the phone(s) that may drive
/// rumble/light, given as <c>IP[:Port]</c>. Normalizing here (strict IPv4 octets,
/// optional port) makes comparison exact-match over a small fixed cap.
/// </summary>
public static class DjiRemoteHosts
{
    public const int DefaultPort = 40007;
    public const int MaxHosts = 8;

    /// <summary>
    /// Canonical key for one endpoint: exactly four decimal octets (0-255) and a port
    /// 1-65535 appended as ":port" (the default port when none is given), so "10.0.1.9"
    /// and "10.0.1.9:40007" normalize identically. Leading and trailing spaces are
    /// trimmed. Hostnames are not accepted.
    /// </summary>
    public static bool TryNormalize(string text, out string key)
    {
        key = null;
        if (text == null)
        {
            return false;
        }

        // Only spaces are trimmed. A tab or newline stays and makes a component fail the digit
        // check.
        string s = text.Trim(' ');
        if (s.Length == 0)
        {
            return false;
        }

        int port = DefaultPort;
        string octets = s;
        // The split is at the first colon. A second colon falls into the port text and fails as a
        // non-digit, so IPv6 forms never pass.
        int colon = s.IndexOf(':');
        if (colon >= 0)
        {
            octets = s[..colon];
            if (!TryNumber(s[(colon + 1)..], 5, 65535, out port) || port == 0)
            {
                return false;
            }
        }

        // Split keeps empty parts, so "1..2.3" fails the digit check and "1.2.3.4." fails the
        // count.
        string[] parts = octets.Split('.');
        if (parts.Length != 4)
        {
            return false;
        }

        int[] o = new int[4];
        for (int i = 0; i < 4; i++)
        {
            if (!TryNumber(parts[i], 3, 255, out o[i]))
            {
                return false;
            }
        }

        key = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}:{4}", o[0], o[1], o[2], o[3], port);
        return true;
    }

    /// <summary>
    /// One non-empty decimal component: 1-<paramref name="maxDigits"/> digits, no leading
    /// zeros ("007"/"040007" rejected, only "0"/"40007" canonical), value at most
    /// <paramref name="max"/>.
    /// </summary>
    private static bool TryNumber(string text, int maxDigits, int max, out int value)
    {
        value = 0;
        // Capping the digit count first keeps the running value at most 99999, so the accumulation
        // cannot overflow int.
        if (text.Length == 0 || text.Length > maxDigits || (text.Length > 1 && text[0] == '0'))
        {
            return false;
        }

        foreach (char c in text)
        {
            if (c is < '0' or > '9')
            {
                return false;
            }

            value = (value * 10) + (c - '0');
        }

        return value <= max;
    }

    /// <summary>
    /// Canonical hint string for the consumer: valid entries normalized, duplicates and
    /// malformed entries dropped, capped at <see cref="MaxHosts"/> in entry order,
    /// ","-joined. Empty when no entry survives.
    /// </summary>
    public static string HintValue(IEnumerable<string> entries)
    {
        if (entries == null)
        {
            return string.Empty;
        }

        // Ordinal deduplication works because keys are canonical. Null or blank entries are
        // dropped by TryNormalize.
        HashSet<string> seen = new(StringComparer.Ordinal);
        List<string> kept = new();
        foreach (string t in entries)
        {
            if (TryNormalize(t, out string key) && seen.Add(key))
            {
                kept.Add(key);
                // Stopping at the cap means later entries are never parsed, so the first eight
                // distinct valid hosts win.
                if (kept.Count == MaxHosts)
                {
                    break;
                }
            }
        }

        return string.Join(",", kept);
    }
}
