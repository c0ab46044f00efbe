using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace PadForge.Common;

/// <summary>
/// A language the application has translations for.
/// </summary>
public sealed class LanguageInfo
{
    internal LanguageInfo(string tag, string englishName, string nativeName, bool rightToLeft, bool complete)
    {
        Tag = tag;
        EnglishName = englishName;
        NativeName = nativeName;
        IsRightToLeft = rightToLeft;
        IsComplete = complete;
        // GetCultureInfo throws for a tag .NET does not know, so one bad tag in the table makes
        // the whole load fail.
        Culture = CultureInfo.GetCultureInfo(tag);
    }

    /// <summary>The stored tag: "de", "pt-BR", "zh-Hans".</summary>
    public string Tag { get; }
    /// <summary>The language's name in English.</summary>
    public string EnglishName { get; }
    /// <summary>The language's name in itself.</summary>
    public string NativeName { get; }
    public bool IsRightToLeft { get; }
    /// <summary>Whether every string is translated. False means English fills what is missing.</summary>
    public bool IsComplete { get; }
    /// <summary>The culture this language names.</summary>
    public CultureInfo Culture { get; }

    /// <summary>The English name, but only when it differs from the native name.</summary>
    public string EnglishNameIfDifferent =>
        string.Equals(EnglishName, NativeName, StringComparison.OrdinalIgnoreCase) ? "" : EnglishName;

    public override string ToString() => NativeName;
}

/// <summary>
/// The languages built into the application, read from the embedded table.
/// </summary>
internal static class LanguageCatalog
{
    /// <summary>The manifest resource holding the language table.</summary>
    internal const string ResourceName = "PadForge.Languages.tsv";

    /// <summary>The fallback language's tag.</summary>
    internal const string EnglishTag = "en-US";

    /// <summary>
    /// Load runs once. If it throws, Lazy keeps the exception and every later use of All rethrows
    /// it.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<LanguageInfo>> _all = new(Load);

    /// <summary>Every compiled language, alphabetical by native name.</summary>
    internal static IReadOnlyList<LanguageInfo> All => _all.Value;

    /// <summary>The fallback language.</summary>
    internal static LanguageInfo English => Find(EnglishTag)!;

    /// <summary>The compiled language a stored tag names, or null if there is none.</summary>
    internal static LanguageInfo? Find(string? tag) => Exact(tag) ?? Exact(Alias(tag));

    private static LanguageInfo? Exact(string? tag)
    {
        if (string.IsNullOrEmpty(tag))
            return null;
        // Case-insensitive, so "PT-br" finds a "pt-BR" row.
        foreach (var language in All)
            if (string.Equals(language.Tag, tag, StringComparison.OrdinalIgnoreCase))
                return language;
        return null;
    }

    /// <summary>
    /// The compiled language a culture belongs to, walking up it: sr-Cyrl-RS
    /// to sr-Cyrl to sr.
    /// </summary>
    internal static LanguageInfo? Resolve(CultureInfo culture)
    {
        // Stops at the invariant culture, whose name is empty and whose parent is itself. Each
        // step also tries aliases: pt-AO reaches pt, then pt-PT.
        for (var step = culture; step is not null && step.Name.Length > 0; step = step.Parent)
            if (Find(step.Name) is { } language)
                return language;
        return null;
    }

    /// <summary>
    /// The culture to format with: the compiled language's own culture when
    /// there is one, otherwise <paramref name="culture"/> unchanged.
    /// </summary>
    internal static CultureInfo InterfaceCulture(CultureInfo culture) => Resolve(culture)?.Culture ?? culture;

    /// <summary>
    /// Whether the culture is English from a region that uses British English.
    /// </summary>
    internal static bool ReadsBritishEnglish(CultureInfo? culture)
    {
        // Plain "en" has no region and is never British; en-AU is, en-CA is not.
        if (culture is not null && EnglishRegion(culture.Name, out var region))
            return region is not null && BritishEnglishRegions.Contains(region);
        return false;
    }

    /// <summary>
    /// Whether a culture name is English and, when it names a region, which
    /// one: the first subtag after the language and an optional four-character
    /// script that is two letters or three digits. Any other subtag ends the
    /// search, so en-US-1901 reads as the United States the same as en-US.
    /// </summary>
    private static bool EnglishRegion(string name, out string? region)
    {
        region = null;
        if (string.IsNullOrEmpty(name))
            return false;
        var subtags = name.Split('-');
        if (!string.Equals(subtags[0], "en", StringComparison.OrdinalIgnoreCase))
            return false;
        foreach (var subtag in subtags.Skip(1))
        {
            // A script subtag comes before the region.
            if (subtag.Length == 4)
                continue;
            if ((subtag.Length == 2 && subtag.All(char.IsLetter)) ||
                (subtag.Length == 3 && subtag.All(char.IsDigit)))
            {
                region = subtag;
            }
            // The first non-script subtag ends the loop, region or not; the name still counts as
            // English.
            break;
        }
        return true;
    }

    /// <summary>
    /// The compiled tag a culture name is known by when its exact tag is not.
    /// </summary>
    /// <remarks>
    /// English goes to British or American English by region; a few other
    /// languages are spelled differently in the compiled table.
    /// </remarks>
    private static string? Alias(string? name)
    {
        // Only reached when no row matches exactly: en-AU goes to en-GB, en and en-CA to en-US.
        if (EnglishRegion(name, out var region))
            return region is not null && BritishEnglishRegions.Contains(region) ? "en-GB" : EnglishTag;
        // Exact, case-sensitive matches on the whole name, unlike Exact: "PT" gets no alias. Null
        // falls to the default.
        switch (name)
        {
            case "pt":
                return "pt-PT";

            case "zh":
                return "zh-Hans";

            case "nb":
            case "nn":
                return "no";

            case "tl":
                return "fil";

            case "ku-Arab":
                return "ckb"; // Sorani.

            default:
                return null;
        }
    }

    /// <summary>Whether a culture's language is written right to left.</summary>
    internal static bool IsRightToLeft(CultureInfo culture) => Resolve(culture)?.IsRightToLeft ?? false;

    /// <summary>
    /// Regions whose English is read as British English.
    /// </summary>
    private static readonly HashSet<string> BritishEnglishRegions = new(StringComparer.OrdinalIgnoreCase)
    {
        "001", "150", "AG", "AI", "AT", "AU", "BB", "BE", "BM", "BS", "BW", "BZ", "CC", "CH", "CK", "CM",
        "CX", "CY", "DE", "DK", "DM", "ER", "FI", "FJ", "FK", "FM", "GB", "GD", "GG", "GH", "GI", "GM",
        "GY", "HK", "IE", "IL", "IM", "IN", "IO", "JE", "JM", "KE", "KI", "KN", "KY", "LC", "LR", "LS",
        "MG", "MO", "MS", "MT", "MU", "MV", "MW", "MY", "NA", "NF", "NG", "NL", "NR", "NU", "NZ", "PG",
        "PK", "PN", "PW", "RW", "SB", "SC", "SD", "SE", "SG", "SH", "SI", "SL", "SS", "SX", "SZ", "TC",
        "TK", "TO", "TT", "TV", "TZ", "UG", "VC", "VG", "VU", "WS", "ZA", "ZM", "ZW",
    };

    private static IReadOnlyList<LanguageInfo> Load()
    {
        var list = new List<LanguageInfo>();
        using var stream = typeof(LanguageCatalog).Assembly.GetManifestResourceStream(ResourceName)
            ?? throw new InvalidOperationException("The language table " + ResourceName + " is not in the assembly.");
        using var reader = new StreamReader(stream, Encoding.UTF8);
        for (var line = reader.ReadLine(); line is not null; line = reader.ReadLine())
        {
            // Only truly empty lines and lines starting with # are skipped; a line of spaces is
            // parsed as a row.
            if (line.Length == 0 || line[0] == '#')
                continue;
            var columns = line.Split('\t');
            // Columns: 0 tag, 1 English name, 2 native name, 3 "rtl", 5 "full"; column 4 is
            // unread. Fewer than six columns throws; the flag tests are case-sensitive.
            list.Add(new LanguageInfo(columns[0], columns[1], columns[2], columns[3] == "rtl", columns[5] == "full"));
        }

        // One order everywhere, on the invariant culture's rules so that it
        // does not change between machines.
        var nativeNames = CultureInfo.InvariantCulture.CompareInfo;
        // Accents and case are ignored, so names differing only in those compare equal, and
        // List.Sort is unstable, so their order among themselves is not fixed.
        list.Sort((a, b) => nativeNames.Compare(
            a.NativeName, b.NativeName,
            CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace));
        return list;
    }
}
