/*
 * Splits one raw Twitch IRC line into IRCv3 tags, prefix, an uppercase command, middle parameters
 * and trailing text, and returns them as an object that cannot be changed afterwards. Parse moves
 * one index through the line in that order. Tags run up to the first space and the prefix up to
 * the next space. Everything before the first " :" is then split into command and parameters, and
 * the rest becomes the trailing text. Tag reads one tag and gives an empty string when it is
 * absent.
 */
namespace PadForge.Common.Input.Twitch;

/// <summary>
/// One line of Twitch IRC: tags, prefix, command, parameters and trailing text.
/// </summary>
internal sealed class IrcLine
{
    public IReadOnlyDictionary<string, string> Tags { get; private init; } = new Dictionary<string, string>();
    public string Prefix { get; private init; } = string.Empty;
    public string Command { get; private init; } = string.Empty;
    public IReadOnlyList<string> Params { get; private init; } = Array.Empty<string>();
    /// <summary>
    /// Null when the line had no " :" part, which is distinct from empty trailing text after a bare
    /// " :".
    /// </summary>
    public string Trailing { get; private init; }

    // The nickname: the prefix up to its '!'.
    public string Nick => Prefix.IndexOf('!') is var bang && bang > 0 ? Prefix[..bang] : Prefix;

    // Parses one raw line; null when it is blank or has no command.
    public static IrcLine Parse(string line)
    {
        if (string.IsNullOrWhiteSpace(line))
            return null;
        int i = 0;
        var tags = new Dictionary<string, string>(StringComparer.Ordinal);
        if (line[i] == '@')
        {
            // The tag block ends at the first space in the line; a line that is only tags, with no
            // space, is rejected.
            int space = line.IndexOf(' ');
            if (space < 0)
                return null;
            // Example: "@a=1;b;c= PING" gives a = "1", b = "" and c = "". When a key repeats, the
            // later value overwrites the earlier one.
            foreach (string t in line.Substring(1, space - 1).Split(';'))
            {
                // Empty segments, from ";;" or a trailing ';', are skipped.
                if (t.Length == 0)
                    continue;
                int eq = t.IndexOf('=');
                string key = eq < 0 ? t : t[..eq];
                tags[key] = eq < 0 ? string.Empty : Unescape(t[(eq + 1)..]);
            }
            i = space + 1;
        }
        // IRCv3 allows extra spaces between the parts of a line.
        while (i < line.Length && line[i] == ' ')
            i++;

        // ":user!user@user.tmi.twitch.tv PRIVMSG #channel"
        string prefix = string.Empty;
        if (i < line.Length && line[i] == ':')
        {
            int space = line.IndexOf(' ', i);
            // A prefix with no space after it leaves no command, so the line is rejected.
            if (space < 0)
                return null;
            prefix = line[(i + 1)..space];
            i = space + 1;
        }

        string trailing = null;
        // Only a colon preceded by a space starts the trailing text: "PRIVMSG #chan :hi :)" gives
        // Params ["#chan"] and Trailing "hi :)".
        int colon = line.IndexOf(" :", i, StringComparison.Ordinal);
        string middle;
        if (colon >= 0)
        {
            trailing = line[(colon + 2)..];
            middle = line[i..colon];
        }
        else
        {
            middle = line[i..];
        }

        string[] tokens = middle.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length == 0)
            return null;
        // Uppercased, so "privmsg" and "PRIVMSG" compare the same.
        string command = tokens[0].ToUpperInvariant();
        // The parameters are the tokens after the command, and empty when there is only a command.
        var parameters = new string[tokens.Length - 1];
        Array.Copy(tokens, 1, parameters, 0, parameters.Length);

        return new IrcLine
        {
            Tags = tags,
            Prefix = prefix,
            Command = command,
            Params = parameters,
            Trailing = trailing,
        };
    }

    /// <summary>
    /// A missing tag and a tag with no value both read as empty.
    /// </summary>
    public string Tag(string key) => Tags.TryGetValue(key, out string v) ? v : string.Empty;

    // IRCv3 tag value escapes: \: \s \r \n, and a backslash before anything else drops.
    private static string Unescape(string v)
    {
        // Without a backslash, the input string is returned as it is.
        if (v.IndexOf('\\') < 0)
            return v;
        var sb = new System.Text.StringBuilder(v.Length);
        for (int i = 0; i < v.Length; i++)
        {
            char c = v[i];
            // A lone backslash at the very end is dropped.
            if (c != '\\' || i + 1 >= v.Length)
            {
                if (c != '\\')
                    sb.Append(c);
                continue;
            }

            // ++i consumes the escaped character. For example, backslash-s becomes a space,
            // backslash-colon becomes ';', and backslash-x becomes x.
            sb.Append(v[++i] switch
            {
                ':' => ';',
                's' => ' ',
                'r' => '\r',
                'n' => '\n',
                var other => other,
            });
        }
        return sb.ToString();
    }
}
