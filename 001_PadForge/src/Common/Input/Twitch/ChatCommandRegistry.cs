using System.Text.RegularExpressions;

namespace PadForge.Common.Input.Twitch;

/// <summary>
/// The chat command words and the button number each one presses. A word's button number is
/// its key: pressing button N runs the word holding N. A removed word frees its button at once,
/// and a new word, or a loaded one with no usable button, takes the lowest free number.
/// </summary>
public static class ChatCommandRegistry
{
    /// <summary>The highest button number a word can hold.</summary>
    public const int MaxWords = 128;

    /// <summary>Letters in a word at most.</summary>
    public const int MaxWordLength = 20;

    /// <summary>The sixteen default words, given buttons 1 to 16 in this order.</summary>
    public static readonly IReadOnlyList<string> UsualWords =
    [
        "a", "b", "x", "y", "lb", "rb", "lt", "rt", "select", "start", "ls", "rs",
        "up", "down", "left", "right"
    ];

    /// <summary>Words the claim commands use, so no command word may take them.</summary>
    public static readonly IReadOnlyList<string> ReservedWords =
        ["claim", "accept", "release", "skip", "skipall"];

    // A trailing number with a time unit, such as "wait5s" or "hold200ms".
    private static readonly Regex s_endsInTime = new(@"\d+(?:\.\d+)?(?:ms|s)$", RegexOptions.CultureInvariant);

    public enum WordProblem
    {
        None,
        Empty,
        TooLong,
        Characters,
        EndsInTime,
        Reserved,
    }

    /// <summary>One row: the lowercase word and its button number.</summary>
    public sealed class CommandEntry
    {
        public string Word { get; set; }
        public int Button { get; set; }
    }

    private static readonly object _lock = new();
    /// <summary>
    /// The registry starts with the sixteen usual words and does not wait for a load.
    /// </summary>
    private static readonly List<CommandEntry> _words = UsualEntries();

    /// <summary>The sixteen usual words, each the button its ordinal names, in that order.</summary>
    private static List<CommandEntry> UsualEntries()
    {
        var entries = new List<CommandEntry>(UsualWords.Count);
        for (int i = 0; i < UsualWords.Count; i++)
            entries.Add(new CommandEntry { Word = UsualWords[i], Button = i + 1 });
        return entries;
    }

    private static int _version;

    /// <summary>Raised whenever the words change.</summary>
    public static event EventHandler RegistryChanged;

    /// <summary>Raised when a word is removed, with the button it held.</summary>
    public static event Action<int> ButtonFreed;

    /// <summary>Grows on every change to the words.</summary>
    public static int Version
    {
        get { lock (_lock) return _version; }
    }

    /// <summary>The words and their buttons, in button order. A snapshot.</summary>
    public static IReadOnlyList<CommandEntry> Words
    {
        // Each entry is copied, so callers can't change a stored word or button through the
        // setters.
        get { lock (_lock) return [.. _words.OrderBy(w => w.Button).Select(w => new CommandEntry { Word = w.Word, Button = w.Button })]; }
    }

    /// <summary>How many commands the registry holds.</summary>
    public static int Count
    {
        get { lock (_lock) return _words.Count; }
    }

    /// <summary>The highest button number any word holds, 0 with none.</summary>
    public static int MaxButtonInUse
    {
        get { lock (_lock) return _words.Count == 0 ? 0 : _words.Max(w => w.Button); }
    }

    /// <summary>The word as it's stored: no command mark, and no case.</summary>
    public static string Normalize(string word)
    {
        if (string.IsNullOrWhiteSpace(word))
            return string.Empty;
        string t = word.Trim();
        if (t.StartsWith('!'))
            t = t.Substring(1).Trim();
        // For example, " !Start " becomes "start". A lone "!" becomes an empty string.
        return t.ToLowerInvariant();
    }

    /// <summary>Says why a word can't be added, or that it can. Only the text is looked at: one
    /// already registered is not a problem.</summary>
    public static WordProblem Check(string word)
    {
        string w = Normalize(word);
        if (w.Length == 0)
            return WordProblem.Empty;
        if (w.Length > MaxWordLength)
            return WordProblem.TooLong;
        // The word must start with a letter and hold only letters and digits. char.IsLetter also
        // accepts non-ASCII letters.
        if (!char.IsLetter(w[0]))
            return WordProblem.Characters;
        foreach (char c in w)
        {
            if (!char.IsLetterOrDigit(c))
                return WordProblem.Characters;
        }
        // For example, "hold200ms" and "jump2.5s" are refused, but "wait5" passes because it has
        // no unit.
        if (s_endsInTime.IsMatch(w))
            return WordProblem.EndsInTime;
        if (ReservedWords.Contains(w))
            return WordProblem.Reserved;
        return WordProblem.None;
    }

    /// <summary>The button a word sends, -1 for a word the registry doesn't hold or an empty
    /// word.</summary>
    public static int ButtonFor(string word)
    {
        string norm = Normalize(word);
        if (norm.Length == 0)
            return -1;
        lock (_lock)
            return _words.FirstOrDefault(w => string.Equals(w.Word, norm, StringComparison.Ordinal))?.Button ?? -1;
    }

    /// <summary>Adds a word at the lowest button number no word holds. Returns that button, the
    /// button it already holds when it is there, or -1 when the word isn't fit to add or no
    /// button is free.</summary>
    public static int Add(string word)
    {
        // Check runs outside the lock because it reads only the text.
        if (Check(word) != WordProblem.None)
            return -1;
        string norm = Normalize(word);
        int button;
        lock (_lock)
        {
            var existing = _words.FirstOrDefault(w => string.Equals(w.Word, norm, StringComparison.Ordinal));
            if (existing != null)
                return existing.Button;
            button = LowestFreeButton();
            if (button < 0)
                return -1;
            _words.Add(new CommandEntry { Word = norm, Button = button });
            _version++;
        }
        // The event is raised after the lock is released, so handlers run without blocking other
        // threads on it.
        RegistryChanged?.Invoke(null, EventArgs.Empty);
        return button;
    }

    /// <summary>The lowest button number no word holds, from 1 up to the limit. -1 when every
    /// button from 1 up to it is taken.</summary>
    private static int LowestFreeButton()
    {
        // Gaps are filled first: after the word on button 3 is removed, the next Add gets 3 again.
        for (int button = 1; button <= MaxWords; button++)
        {
            if (!_words.Any(w => w.Button == button))
                return button;
        }
        return -1;
    }

    public static void Remove(string word)
    {
        string norm = Normalize(word);
        bool removed;
        int freed;
        lock (_lock)
        {
            // The button is read before RemoveAll. At most one entry matches, because Add and
            // LoadRegistry never store a word twice.
            freed = _words.FirstOrDefault(w => string.Equals(w.Word, norm, StringComparison.Ordinal))?.Button ?? -1;
            removed = _words.RemoveAll(w => string.Equals(w.Word, norm, StringComparison.Ordinal)) > 0;
            if (removed)
                _version++;
        }
        if (!removed)
            return;
        // ButtonFreed is raised before RegistryChanged. It gets -1 only if no entry matched, which
        // the check above rules out.
        ButtonFreed?.Invoke(freed);
        RegistryChanged?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Ensures the sixteen usual words are present, each missing one at the lowest free button
    /// number. Words already in the registry keep their buttons; this only fills in what's
    /// missing.
    /// </summary>
    public static void RestoreUsualWords()
    {
        bool added = false;
        lock (_lock)
        {
            foreach (string word in UsualWords)
            {
                if (_words.Any(w => string.Equals(w.Word, word, StringComparison.Ordinal)))
                    continue; // already there: leave it alone
                int button = LowestFreeButton();
                // Once every button is taken, the remaining usual words are not added.
                if (button < 0)
                    break;
                _words.Add(new CommandEntry { Word = word, Button = button });
                added = true;
            }
            // The version goes up once per call, however many words were added.
            if (added)
                _version++;
        }
        if (added)
            RegistryChanged?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>Loads a saved registry. Entries that don't pass Check or repeat a word already
    /// loaded are dropped, and an entry whose button is out of range or already taken takes the
    /// lowest free one, like a new word. Null loads the usual words.</summary>
    public static void LoadRegistry(IEnumerable<(string Word, int Button)> entries)
    {
        lock (_lock)
        {
            // Entries are placed in input order. A displaced entry can take a number that a later
            // entry asks for, and that later entry is then moved. For example, ("jump", 0) then
            // ("a", 1) gives jump 1 and a 2.
            _words.Clear();
            if (entries == null)
            {
                _words.AddRange(UsualEntries());
            }
            else
            {
                foreach (var (entry, button) in entries)
                {
                    if (Check(entry) != WordProblem.None)
                        continue;
                    string norm = Normalize(entry);
                    if (_words.Any(w => string.Equals(w.Word, norm, StringComparison.Ordinal)))
                        continue;
                    int b = button;
                    if (b < 1 || b > MaxWords || _words.Any(w => w.Button == b))
                    {
                        b = LowestFreeButton();
                        // When no button is free, every remaining entry is dropped.
                        if (b < 0)
                            break;
                    }
                    _words.Add(new CommandEntry { Word = norm, Button = b });
                }
            }
            // This runs even when nothing was kept. An empty, non-null sequence leaves the
            // registry empty and still raises RegistryChanged.
            _version++;
        }
        RegistryChanged?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>The registry as (word, button) pairs, for saving.</summary>
    public static List<(string Word, int Button)> SaveRegistry()
    {
        lock (_lock)
            return _words.Select(w => (w.Word, w.Button)).ToList();
    }
}
