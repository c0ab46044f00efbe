using System;
using System.Text;

namespace HIDMaestro.Internal;

/// <summary>
/// A model file breaks a rule of its form: <see cref="Path"/> names the place (in the "$.a.b[2]"
/// form) and <see cref="Reason"/> says what is wrong there.
/// </summary>
internal sealed class FormException : Exception
{
    public string Path { get; }
    public string Reason { get; }

    public FormException(string path, string reason) : this(path, reason, null) { }

    public FormException(string path, string reason, Exception? inner)
        : base(path + ": " + reason, inner)
    {
        Path = path;
        Reason = reason;
    }

    /// <summary>The message with the profile named first, in the form ProfileDefects reads back.</summary>
    public string ForProfile(string profileId) => ProfileText(profileId, Path + ": " + Reason);

    /// <summary>"Profile 'id': text".</summary>
    public static string ProfileText(string profileId, string text) => $"Profile '{profileId}': {text}";

    /// <summary>
    /// A member step appended to a path: ".name" for a plain name, "['name']" with ' and \
    /// escaped for any other.
    /// </summary>
    public static string Member(string path, string name)
    {
        bool plain = name.Length > 0 && (char.IsAsciiLetter(name[0]) || name[0] == '_');
        for (int i = 1; plain && i < name.Length; i++)
            plain = char.IsAsciiLetterOrDigit(name[i]) || name[i] == '_';
        if (plain) return path + "." + name;
        var b = new StringBuilder(path).Append("['");
        foreach (char c in name)
        {
            if (c is '\'' or '\\') b.Append('\\');
            b.Append(c);
        }
        return b.Append("']").ToString();
    }

    /// <summary>The name inside "['…']" with its backslash escapes undone.</summary>
    public static string Unescape(string escaped)
    {
        var b = new StringBuilder(escaped.Length);
        for (int i = 0; i < escaped.Length; i++)
        {
            if (escaped[i] == '\\' && i + 1 < escaped.Length) i++;
            b.Append(escaped[i]);
        }
        return b.ToString();
    }
}
