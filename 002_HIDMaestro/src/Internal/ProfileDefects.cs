using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.RegularExpressions;
using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Internal;

internal static partial class ProfileDefects
{
    // Key in JsonException.Data under which an inner path is carried and appended to the exception's own path.
    internal const string InnerPathKey = "HIDMaestro.InnerJsonPath";

    /// <summary>Matches a message of the form "Profile 'X': &lt;path&gt; ..." and captures the path.</summary>
    [GeneratedRegex(@"^Profile '[^']*':\s+(?<path>[A-Za-z][A-Za-z0-9_]*(?:\.[A-Za-z_][A-Za-z0-9_]*|\[[0-9]*\]|\['(?:[^'\\]|\\.)*'\])*)")]
    private static partial Regex ProfilePrefixed();

    /// <summary>Matches a layout message of the form "layout/&lt;path&gt;: ..." and captures the path.</summary>
    [GeneratedRegex(@"^layout/(?<path>[^.\[\s']+(?:\.[A-Za-z_][A-Za-z0-9_]*|\[[0-9]+\]|\['(?:[^'\\]|\\.)*'\])*):(?=\s|$)")]
    private static partial Regex LayoutPrefixed();

    /// <summary>
    /// Strips only the leading "Profile 'X': " part, so the reason reads without the profile name
    /// and is left unchanged when the prefix is absent.
    /// </summary>
    [GeneratedRegex(@"^Profile '[^']*':\s+")]
    private static partial Regex ProfileHead();

    /// <summary>
    /// The checks run from most to least specific: a defect exception carries its own path, then
    /// serializer and layout errors, and last a path recovered from the message text.
    /// </summary>
    public static (string Path, string Reason) Locate(Exception e)
    {
        if (e is ProfileDefectException defect) return (defect.JsonPath, defect.Reason);

        // The serializer's path, with any carried inner path appended, normalized to this process's path form.
        if (e is JsonException je)
        {
            // An empty serializer path means the document root, reported as "$".
            string path = string.IsNullOrEmpty(je.Path) ? "$" : je.Path!;
            // The inner path is appended as plain text, so it must itself begin with "." or "["
            // for the result to decompose.
            if (je.Data[InnerPathKey] is string inner) path += inner;
            return (FromJsonPath(path), TrimJsonMessage(je.Message));
        }

        // A layout reason names its path after "layout/"; the rest of the message is the reason.
        if (e is HMLayoutValidationException layout)
        {
            Match level = LayoutPrefixed().Match(layout.Message);
            // The match includes the colon, so "layout/axes[2]: out of range" gives
            // ("$.layout.axes[2]", "out of range").
            return level.Success
                ? ("$.layout." + level.Groups["path"].Value, layout.Message[level.Length..].TrimStart())
                : ("$.layout", layout.Message);
        }

        // Anything else: recover a path from a "Profile 'X': <path>" message, and drop the profile prefix from the reason.
        Match prefixed = ProfilePrefixed().Match(e.Message);
        // Without a recognizable path the defect is placed at the root, but the profile prefix is
        // still dropped from the reason.
        return prefixed.Success
            ? ("$." + prefixed.Groups["path"].Value, ProfileHead().Replace(e.Message, ""))
            : ("$", ProfileHead().Replace(e.Message, ""));
    }

    /// <summary>
    /// Rewrites the member names of a path in the spelling the file uses. The text is parsed with comments skipped and trailing
    /// commas allowed; each member is looked up by exact name first and case-insensitively second. A path that is only "$", a file
    /// that does not parse, or a path that cannot be decomposed is returned unchanged.
    /// </summary>
    public static string Spell(string text, string path)
    {
        // A path that is not rooted, or is the root alone, has no member names to respell.
        if (!path.StartsWith('$') || path.Length == 1) return path;

        JsonDocument document;
        try
        {
            document = JsonDocument.Parse(text, new JsonDocumentOptions
            {
                CommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
            });
        }
        catch (JsonException)
        {
            return path;
        }

        // The document is disposed on every return below, including the early return for a path
        // that does not decompose.
        using (document)
        {
            JsonElement? element = document.RootElement;
            // Resolves one member name against the current element and moves to it; once the
            // element is null or not an object, every later name keeps the path's own spelling.
            string Step(string key)
            {
                string written = key;
                if (element is not { ValueKind: JsonValueKind.Object } parent) { element = null; return written; }
                JsonElement? found = null;
                foreach (JsonProperty property in parent.EnumerateObject())
                {
                    // An exact match is tried first so that a file with both "Axis" and "axis"
                    // keeps the member the path already names.
                    if (property.Name == key) { written = property.Name; found = property.Value; break; }
                }
                // No exact match: take the first member whose name matches case-insensitively.
                if (found is null)
                {
                    foreach (JsonProperty property in parent.EnumerateObject())
                    {
                        if (string.Equals(property.Name, key, StringComparison.OrdinalIgnoreCase)) { written = property.Name; found = property.Value; break; }
                    }
                }
                element = found;
                return written;
            }
            // The path here is in this process's form, so bracketed names are unescaped rather
            // than read verbatim.
            List<(string Text, int Index)>? steps = Steps(path, stj: false);
            if (steps is null) return path;
            for (int i = 0; i < steps.Count; i++)
            {
                (string name, int index) = steps[i];
                // Index steps keep their text and only move the element; a non-array or an
                // out-of-range index leaves later names unresolved.
                if (index < 0) steps[i] = (Step(name), -1);
                else element = element is { ValueKind: JsonValueKind.Array } array && index < array.GetArrayLength() ? array[index] : null;
            }
            return Write(steps);
        }
    }

    /// <summary>
    /// Decomposes a path into its steps: "$" followed by ".name", "['name']" and "[n]". With <paramref name="stj"/> a bracketed name
    /// runs verbatim up to the first "']"; otherwise backslash escapes are skipped over and the name is unescaped. Anything malformed
    /// returns null.
    /// </summary>
    internal static List<(string Text, int Index)>? Steps(string path, bool stj)
    {
        if (!path.StartsWith('$')) return null;
        List<(string Text, int Index)> steps = [];
        int i = 1;
        while (i < path.Length)
        {
            if (path[i] == '.')
            {
                // A dotted name runs to the next "." or "[", so it may be empty, as in "$.".
                int end = i + 1;
                while (end < path.Length && path[end] is not '.' and not '[') end++;
                steps.Add((path[(i + 1)..end], -1));
                i = end;
                continue;
            }
            if (path.AsSpan(i).StartsWith("['"))
            {
                int end = i + 2;
                if (stj)
                {
                    // The serializer writes bracketed names unescaped, so a name that itself
                    // contains "']" is cut short here.
                    end = path.IndexOf("']", end, StringComparison.Ordinal);
                    if (end < 0) return null;
                    steps.Add((path[(i + 2)..end], -1));
                }
                else
                {
                    while (end < path.Length && path[end] != '\'') end += path[end] == '\\' ? 2 : 1;
                    // A trailing backslash can step past the end; either way, a name with no
                    // closing "']" makes the path malformed.
                    if (end + 1 >= path.Length || path[end + 1] != ']') return null;
                    steps.Add((FormException.Unescape(path[(i + 2)..end]), -1));
                }
                i = end + 2;
                continue;
            }
            if (path[i] == '[')
            {
                int close = path.IndexOf(']', i);
                // "[]" or a non-numeric index makes the whole path malformed.
                if (close < 0 || !int.TryParse(path.AsSpan(i + 1, close - i - 1), out int index)) return null;
                steps.Add((string.Empty, index));
                i = close + 1;
                continue;
            }
            return null;
        }
        return steps;
    }

    /// <summary>Writes steps in the form <see cref="Steps"/> reads back; member names are written through <see cref="FormException.Member"/>.</summary>
    internal static string Write(List<(string Text, int Index)> steps)
    {
        string path = "$";
        foreach ((string text, int index) in steps)
            path = index >= 0 ? $"{path}[{index}]" : FormException.Member(path, text);
        return path;
    }

    /// <summary>
    /// Rewrites a System.Text.Json path in this process's path form. A path that cannot be decomposed is returned unchanged.
    /// </summary>
    internal static string FromJsonPath(string path)
    {
        List<(string Text, int Index)>? steps = Steps(path, stj: true);
        return steps is null ? path : Write(steps);
    }

    /// <summary>
    /// Only the exception types in IsDefect are located; any other type is reported at the root,
    /// prefixed with its type name.
    /// </summary>
    public static (string Path, string Reason) LocateAny(Exception e)
    {
        if (!IsDefect(e))
            // Not a profile defect: name the exception type rather than
            // a bare infrastructure string.
            return ("$", "a load check failed with " + e.GetType().Name + ": " + e.Message);
        return Locate(e);
    }

    private static string TrimJsonMessage(string message)
    {
        // Drop the serializer's trailing " Path: ..." part; the path is reported separately.
        int at = message.IndexOf(" Path: ", StringComparison.Ordinal);
        // A " Path: " at the very start is kept, so the reason is never left empty.
        return at > 0 ? message[..at] : message;
    }

    /// <summary>
    /// Turns an exception into a profile exception. One that already is an <see cref="HMProfileException"/> passes through;
    /// anything else is located and stamped with the profile's id and source file.
    /// </summary>
    public static HMProfileException ToProfileException(ControllerProfile p, Exception e)
    {
        // An existing profile exception keeps its own id, file and path.
        if (e is HMProfileException named) return named;
        (string path, string reason) = Locate(e);
        return new HMProfileException(p.Id, p.SourceFile, path, reason, e);
    }

    /// <summary>The exception types treated as profile defects rather than infrastructure failures.</summary>
    public static bool IsDefect(Exception e) => e is InvalidOperationException or FormatException or OverflowException
        or HMLayoutValidationException or JsonException or ArgumentException;
}
