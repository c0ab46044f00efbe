using System.Buffers.Binary;
using System.Globalization;
using System.Security;
using Microsoft.Win32;

namespace HIDMaestro.Internal;

/// <summary>
/// Named live values an answer patch can write, and the keyedHexFile source kind that reads one.
/// A source names its roots and a text file's path under them. A patch names the key, and writes
/// ascii, ascii-decimal, uint8, uint16-le or uint32-le at an offset.
/// </summary>
internal static partial class ValueSources
{
    public const string Index = "index";
    public const string Serial = "serial";
    public const string InstanceSerial = "instanceSerial";
    public const string KeyedHexFile = "keyedHexFile";

    /// <summary>
    /// Checks a profile's value sources and its feature-stub answers' patches. The first defect found
    /// is thrown as a <see cref="ProfileDefectException"/>.
    /// </summary>
    internal static void Validate(Dictionary<string, ValueSourceSpec>? sources, FeatureStubSpec? stubs, bool usbip)
    {
        if (sources is not null)
        {
            foreach (var (name, source) in sources)
            {
                var m = HMLayoutValidator.Member("$.valueSources", name);
                if (source is null)
                {
                    throw new ProfileDefectException(m, "is null.");
                }
                // Apply tests these names before it looks in the dictionary, so an entry named
                // like a built-in could never be read.
                if (name is Index or Serial or InstanceSerial)
                {
                    throw new ProfileDefectException(m, $"'{name}' is a built-in source's name. Give the source another.");
                }
                if (source.Kind != KeyedHexFile)
                {
                    throw new ProfileDefectException($"{m}.kind", $"\"{source.Kind}\" is not a kind. The one kind is \"{KeyedHexFile}\".");
                }
                if (!usbip)
                {
                    throw new ProfileDefectException(m, "a keyedHexFile source is for the usbip backend only. On UMDF2 the driver serves the answers without calling the SDK.");
                }
                if (source.Roots is null || source.Roots.Count == 0)
                {
                    throw new ProfileDefectException($"{m}.roots", "a keyedHexFile source needs a root to find its file under.");
                }
                for (int i = 0; i < source.Roots.Count; i++)
                {
                    var r = source.Roots[i]
                        ?? throw new ProfileDefectException($"{m}.roots[{i}]", "is null.");
                    bool isRegistry = r.Registry is not null;
                    bool isFolder = r.KnownFolder is not null;
                    // A root that sets both kinds, or neither, is rejected.
                    if (isRegistry == isFolder)
                    {
                        throw new ProfileDefectException($"{m}.roots[{i}]", "a root is a registry value or a known folder, one of the two.");
                    }
                    // RegistryRoot gives null when there is no backslash, when the backslash comes
                    // first, or when the hive is not HKCU or HKLM.
                    if (isRegistry && (string.IsNullOrWhiteSpace(r.Value) || RegistryRoot(r.Registry!) is null))
                    {
                        throw new ProfileDefectException($"{m}.roots[{i}]", "a registry root needs a key under HKCU or HKLM and a value name.");
                    }
                    if (isFolder && !Enum.TryParse<Environment.SpecialFolder>(r.KnownFolder, out _))
                    {
                        throw new ProfileDefectException($"{m}.roots[{i}].knownFolder", $"\"{r.KnownFolder}\" is not a known folder.");
                    }
                }
                // The path must be relative because Path.Combine drops the root when its second
                // part is rooted.
                if (string.IsNullOrWhiteSpace(source.Path) || Path.IsPathRooted(source.Path))
                {
                    throw new ProfileDefectException($"{m}.path", "a keyedHexFile source needs the file's path under its root.");
                }
            }
        }

        if (stubs?.Reports is null)
        {
            return;
        }
        for (int i = 0; i < stubs.Reports.Count; i++)
        {
            var r = stubs.Reports[i];
            // A null report is skipped, while a null patch or a null root is a defect.
            if (r is null)
            {
                continue;
            }
            if (r.RemovedSteamFirmwareStamp is not null)
            {
                throw new ProfileDefectException(
                    $"$.featureStubs.reports[{i}].steamFirmwareStamp",
                    "steamFirmwareStamp was removed in v2.0.0. Write the stamp as a patch from a keyedHexFile value source: \"patch\": [{ \"at\": <offset>, \"length\": 4, \"encoding\": \"uint32-le\", \"source\": <the source's name>, \"key\": <the key> }] with the source under the profile's \"valueSources\".");
            }
            if (r.Patch is null || r.Patch.Count == 0)
            {
                continue;
            }
            // Data is read as two characters per byte. Six characters give 3 patchable bytes, and
            // an odd last character adds none.
            int patchable = string.IsNullOrEmpty(r.Data) ? 0 : r.Data.Length / 2;
            for (int p = 0; p < r.Patch.Count; p++)
            {
                var at = $"$.featureStubs.reports[{i}].patch[{p}]";
                var ptn = r.Patch[p] ?? throw new ProfileDefectException(at, "is null.");
                // This is checked inside the patch loop, so an echoed answer with no patches
                // passes.
                if (r.Echo)
                {
                    throw new ProfileDefectException(at, "an echoed answer is the bytes the host wrote, so it has none to patch.");
                }
                if (ptn.Source is null)
                {
                    throw new ProfileDefectException($"{at}.source", "is null. Name index, serial, instanceSerial or a valueSources entry.");
                }
                bool text = ptn.Encoding == "ascii";
                // Width 0 marks the text encodings, which take any length. The length check below
                // still needs at least one byte.
                int width = ptn.Encoding switch
                {
                    "uint8" => 1,
                    "uint16-le" => 2,
                    "uint32-le" => 4,
                    "ascii" or "ascii-decimal" => 0,
                    _ => -1,
                };
                if (width < 0)
                {
                    throw new ProfileDefectException($"{at}.encoding", $"\"{ptn.Encoding}\" is not uint8, uint16-le, uint32-le, ascii or ascii-decimal.");
                }
                // A fixed-width encoding must fill its window exactly.
                if (width > 0 && ptn.Length != width)
                {
                    throw new ProfileDefectException($"{at}.length", $"is {ptn.Length}, and {ptn.Encoding} writes {width}.");
                }
                if (ptn.Length < 1)
                {
                    throw new ProfileDefectException($"{at}.length", "a patch writes one byte or more.");
                }
                if (ptn.At < 0 || ptn.At + ptn.Length > patchable)
                {
                    throw new ProfileDefectException($"{at}.at", $"bytes {ptn.At} to {ptn.At + ptn.Length - 1} are not inside the answer's {patchable} bytes of data. A patch replaces captured bytes.");
                }
                if (ptn.Source == Serial)
                {
                    if (!text)
                    {
                        throw new ProfileDefectException($"{at}.encoding", "the serial is text, so its encoding is ascii.");
                    }
                    if (ptn.Add != 0)
                    {
                        throw new ProfileDefectException($"{at}.add", "the serial is text and takes no add.");
                    }
                    if (ptn.Key is not null)
                    {
                        throw new ProfileDefectException($"{at}.key", "only a keyedHexFile source takes a key.");
                    }
                }
                else if (ptn.Source == InstanceSerial)
                {
                    CheckInstanceSerial(r.Data, ptn, at);
                }
                else
                {
                    // index and file values are numbers, so ascii-decimal is allowed and ascii is
                    // not.
                    if (text)
                    {
                        throw new ProfileDefectException($"{at}.encoding", $"{ptn.Source} is a number. ascii writes text, ascii-decimal writes a number's digits.");
                    }
                    // index takes no key. Any other name must be a valueSources entry, and then it
                    // needs a key.
                    if (ptn.Source == Index)
                    {
                        if (ptn.Key is not null)
                        {
                            throw new ProfileDefectException($"{at}.key", "only a keyedHexFile source takes a key.");
                        }
                    }
                    else if (sources is null || !sources.ContainsKey(ptn.Source))
                    {
                        throw new ProfileDefectException($"{at}.source", $"\"{ptn.Source}\" is not index, serial, instanceSerial or a valueSources name.");
                    }
                    else if (string.IsNullOrWhiteSpace(ptn.Key))
                    {
                        throw new ProfileDefectException($"{at}.key", "a keyedHexFile value needs its key.");
                    }
                }
            }
        }
    }

    /// <summary>Whether a patch reads a source's file.</summary>
    /// <param name="p">The patch.</param>
    /// <returns>True where the patch names a valueSources entry.</returns>
    internal static bool ReadsFile(AnswerPatchSpec p)
        => p.Source is not (null or Index or Serial or InstanceSerial);

    /// <summary>
    /// Overwrite <paramref name="answer"/>'s patch window. The serial is clear-and-copy text; any
    /// other source is a value, plus <see cref="AnswerPatchSpec.Add"/>, in its encoding. A value that
    /// will not be had (a missing value, a missing or unreadable file, no key in it) writes nothing:
    /// profile data is a report, never a crash.
    /// </summary>
    /// <param name="answer">A span of the stored answer.</param>
    /// <param name="p">The patch.</param>
    /// <param name="v">The run's values.</param>
    internal static void Apply(Span<byte> answer, AnswerPatchSpec p, in Values v)
    {
        // A window past the end of the stored answer writes nothing.
        if (p.At + p.Length > answer.Length)
        {
            return;
        }
        var window = answer.Slice(p.At, p.Length);
        if (p.Source == Serial)
        {
            // The window is cleared first, so a shorter serial is zero-padded. A longer serial is
            // cut at the window's length, and a null serial leaves all zeros.
            window.Clear();
            var chars = v.Serial ?? "";
            for (int c = 0; c < chars.Length && c < window.Length; c++)
            {
                // Non-ASCII becomes '?' rather than being cut into UTF-8 bytes mid-sequence.
                window[c] = chars[c] < 128 ? (byte)chars[c] : (byte)'?';
            }
            return;
        }
        if (p.Source == InstanceSerial)
        {
            // Add the serial variant to the trailing decimal digits already in the window,
            // carrying leftwards and stopping at the first byte that is not a digit.
            int inst = v.SerialVariant;
            // Adds the variant to the decimal number the window's trailing digit bytes already
            // hold, carrying leftwards. "0998" with variant 3 becomes "1001". The loop stops at a
            // non-digit byte or the window's start, and any carry left over is dropped, so "99"
            // plus 1 becomes "00". A variant of zero or less leaves the window unchanged.
            for (int c = window.Length - 1; c >= 0 && inst > 0 && window[c] is >= 48 and <= 57; c--)
            {
                int digit = window[c] - 48 + inst % 10;
                inst /= 10;
                if (digit > 9)
                {
                    digit -= 10;
                    inst++;
                }
                window[c] = (byte)(48 + digit);
            }
            return;
        }
        long value;
        if (p.Source == Index)
        {
            value = v.Index;
        }
        else
        {
            if (v.Sources is null || !v.Sources.TryGetValue(p.Source, out var source))
            {
                return;
            }
            string? text;
            try
            {
                text = v.Files(source);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                text = null;
            }
            if (text is null)
            {
                return;
            }
            // Validate has made sure that a patch naming a valueSources entry has a key.
            uint? keyed = ParseKeyedHex(text, p.Key!);
            if (keyed is null)
            {
                return;
            }
            value = keyed.Value;
        }
        // The sum is kept in a long so the add cannot overflow before the encoding cuts it down.
        // Each cast keeps the low bytes: 0x1FF as uint8 is 0xFF, and an index of -1 as uint16-le
        // is 0xFFFF.
        value += p.Add;
        // An encoding not listed here writes nothing. Validate lets only these four reach a
        // non-serial source.
        switch (p.Encoding)
        {
            case "uint8":
                window[0] = (byte)value;
                break;
            case "uint16-le":
                BinaryPrimitives.WriteUInt16LittleEndian(window, (ushort)value);
                break;
            case "uint32-le":
                BinaryPrimitives.WriteUInt32LittleEndian(window, (uint)value);
                break;
            case "ascii-decimal":
                window.Clear();
                // Digits are left-aligned and the rest of the window is zeroed. A number longer
                // than the window loses its right-hand digits: 12345 in 3 bytes becomes "123".
                var digits = value.ToString(CultureInfo.InvariantCulture);
                for (int c = 0; c < digits.Length && c < window.Length; c++)
                {
                    window[c] = (byte)digits[c];
                }
                break;
        }
    }

    /// <summary>The values one run's patches read.</summary>
    /// <param name="Index">The value of Index.</param>
    /// <param name="Serial">The value of Serial.</param>
    /// <param name="SerialVariant">The value of SerialVariant.</param>
    /// <param name="Sources">The value of Sources.</param>
    /// <param name="Files">The value of Files.</param>
    internal readonly record struct Values(
        int Index,
        string? Serial,
        int SerialVariant,
        IReadOnlyDictionary<string, ValueSourceSpec>? Sources,
        FileReader Files);

    /// <summary>Reads a keyedHexFile source's text.</summary>
    internal delegate string? FileReader(ValueSourceSpec source);

    /// <summary>
    /// A "name: hexdigits" text's value for one key: the first line whose name is the key decides.
    /// The hex is 1 to 8 digits with an optional "0x"; zero or anything that does not parse is nothing.
    /// </summary>
    /// <param name="text">The file's text.</param>
    /// <param name="key">The named key.</param>
    /// <returns>The value with a value, otherwise nothing.</returns>
    internal static uint? ParseKeyedHex(string text, string key)
    {
        // Trimming each line also removes a trailing '\r', so CRLF text parses the same as LF
        // text.
        var lines = text.Split('\n');
        foreach (var line in lines)
        {
            var t = line.Trim();
            var colon = t.IndexOf(':');
            // Names are compared case-sensitively after trimming. The loop returns at the first
            // line whose name matches, even if that line's hex is bad, so a later line with the
            // same key is never read.
            if (colon <= 0 || !t.AsSpan(0, colon).Trim().SequenceEqual(key.AsSpan()))
            {
                continue;
            }
            var rest = t.AsSpan(colon + 1).Trim();
            if (rest.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                rest = rest[2..];
            }
            // Zero counts as no value. More than 8 digits, or a bare "0x", also gives nothing.
            return rest.Length is > 0 and <= 8
                && uint.TryParse(rest, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint v)
                && v != 0 ? v : null;
        }
        return null;
    }

    /// <summary>
    /// A keyedHexFile source's directory and file, or null where nothing resolves: the first root
    /// whose directory exists, joined with the source's path. Missing data is never a crash;
    /// <see cref="ReadFile"/> then finds no file and Apply writes nothing.
    /// </summary>
    /// <param name="s">The source.</param>
    /// <returns>The directory's root, or null where there is no file to read.</returns>
    internal static (string? Root, string? File) Locate(ValueSourceSpec s)
    {
        // Null roots resolve to nothing.
        foreach (var r in s.Roots ?? [])
        {
            string? dir = null;
            if (r.Registry is not null)
            {
                var win = RegistryRoot(r.Registry);
                // An unknown hive leaves hive null, so no key is opened and this root yields no
                // directory.
                var (hive, sub) = win ?? (null, "");
                try
                {
                    using var key = hive?.OpenSubKey(sub);
                    // A missing key or value, or a value that is not a string, leaves this root
                    // without a directory.
                    if (key?.GetValue(r.Value!) is string path && !string.IsNullOrWhiteSpace(path))
                    {
                        // GetFullPath can throw on a malformed path. The catch below treats that
                        // as no directory.
                        dir = Path.GetFullPath(path);
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or SecurityException
                    or ArgumentException or NotSupportedException)
                {
                }
            }
            else if (r.KnownFolder is not null
                && Enum.TryParse<Environment.SpecialFolder>(r.KnownFolder, out var folder)
                && Environment.GetFolderPath(folder) is { Length: > 0 } folderPath)
            {
                // Only a known-folder root joins its own Path. A registry root uses the value's
                // path as it stands.
                dir = Path.Combine(folderPath, r.Path ?? "");
            }
            // The first root whose directory exists wins. Whether the file exists is not checked
            // here.
            if (dir is not null && Directory.Exists(dir))
            {
                return (dir, Path.Combine(dir, s.Path ?? ""));
            }
        }
        return (null, null);
    }

    /// <summary>
    /// The path's hive and subkey, or null for a hive the source does not name: only HKCU and HKLM
    /// are read.
    /// </summary>
    private static (RegistryKey? Hive, string Sub)? RegistryRoot(string path)
    {
        int slash = path.IndexOf('\\');
        if (slash <= 0)
        {
            return null;
        }
        // Hive names match in any case, as the short form or the full name.
        var hive = path[..slash].ToUpperInvariant() switch
        {
            "HKCU" or "HKEY_CURRENT_USER" => Registry.CurrentUser,
            "HKLM" or "HKEY_LOCAL_MACHINE" => Registry.LocalMachine,
            _ => null,
        };
        return hive is null ? null : (hive, path[(slash + 1)..]);
    }

    /// <summary>One source's file's text, or null where none is found.</summary>
    /// <param name="s">The source.</param>
    /// <returns>The file's text, or null.</returns>
    internal static string? ReadFile(ValueSourceSpec s)
    {
        string? file;
        try
        {
            (_, file) = Locate(s);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException
            or NotSupportedException)
        {
            return null;
        }
        return file is null ? null : ReadPath(file);
    }

    /// <summary>
    /// Checks an instanceSerial patch: it counts up the decimal digits the captured answer holds
    /// at the window's end, so it is ascii text with no add and no key, over a window whose last
    /// captured byte is a digit.
    /// </summary>
    private static void CheckInstanceSerial(string? data, AnswerPatchSpec p, string at)
    {
        if (p.Encoding != "ascii")
        {
            throw new ProfileDefectException($"{at}.encoding", "the instance serial counts up captured text, so its encoding is ascii.");
        }
        if (p.Add != 0)
        {
            throw new ProfileDefectException($"{at}.add", "the instance serial takes no add: its variant is the controller's own.");
        }
        if (p.Key is not null)
        {
            throw new ProfileDefectException($"{at}.key", "only a keyedHexFile source takes a key.");
        }
        // Validate has checked the window lies inside the data's whole bytes.
        int last = p.At + p.Length - 1;
        if (!byte.TryParse(data.AsSpan(last * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out byte b)
            || b is < (byte)'0' or > (byte)'9')
        {
            throw new ProfileDefectException($"{at}.at", "the window's last captured byte is not a decimal digit, so the variant has nothing to count up.");
        }
    }

    /// <summary>
    /// A file's text, kept while its last write time and length stay the same. A file written
    /// within <see cref="Settled"/> may still be changing, so it is read each time until it
    /// settles. A file that cannot be read gives null.
    /// </summary>
    private static string? ReadPath(string path)
    {
        try
        {
            var info = new FileInfo(path);
            if (!info.Exists)
            {
                return null;
            }
            DateTime mtime = info.LastWriteTimeUtc;
            long length = info.Length;
            lock (s_cache)
            {
                if (s_cache.TryGetValue(path, out var kept) && kept.Mtime == mtime && kept.Length == length)
                {
                    return kept.Text;
                }
            }
            string text = File.ReadAllText(path);
            if (DateTime.UtcNow - mtime >= Settled)
            {
                lock (s_cache)
                {
                    s_cache[path] = (mtime, length, text);
                }
            }
            return text;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>Per-path cache of a file's last write time, length and text.</summary>
    private static readonly Dictionary<string, (DateTime Mtime, long Length, string Text)> s_cache = new(StringComparer.OrdinalIgnoreCase);
    private static readonly TimeSpan Settled = TimeSpan.FromSeconds(2);
}
