namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// What a keyboard held before PadForge took it over. It is kept so that stopping our layout can give it
/// back. It is also saved with the registry, where it will still be found after a crash.
/// </summary>
internal static class KeyboardProfileBackups
{
    private const char PathMark = '|';

    /// <summary>Marks a backup of what PadForge itself showed on a keyboard. See <see cref="NoteShown"/>.</summary>
    private const string ShownMark = "shown:";

    private static readonly object s_lock = new();

    /// <summary>
    /// Every change builds a new dictionary and swaps it in here under s_lock. A dictionary that
    /// has been published is never edited afterwards.
    /// </summary>
    private static Dictionary<string, Entry> s_entries = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Consecutive refusals per device, and when the last one happened.</summary>
    private static readonly Dictionary<string, int> s_failures = new(StringComparer.OrdinalIgnoreCase);

    private static readonly Dictionary<string, long> s_failedAt = new(StringComparer.OrdinalIgnoreCase);
    private static Func<long> s_ticks = () => Environment.TickCount64;

    /// <summary>The number of the latest change, and the number of the latest change known to be saved.</summary>
    private static int s_version;
    private static int s_persisted;
    private static bool s_persistAtOnce;
    private static Func<string?, bool>? s_pathPresent;

    internal const int MaxContents = 958;
    internal const int FailuresClearMs = 60_000;

    /// <summary>
    /// Key "K" gives "shown:K" for part -1, and "shown:K#2" for part 2.
    /// </summary>
    private static string ShownKey(string key, int part) => part < 0 ? ShownMark + key : $"{ShownMark}{key}#{part}";

    /// <summary>
    /// Matches both the whole-keyboard record and every per-part record of the key.
    /// </summary>
    private static bool IsShownOf(string held, string key) => held.Equals(ShownMark + key, StringComparison.OrdinalIgnoreCase)
        || held.StartsWith($"{ShownMark}{key}#", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Forgets what we last showed on this keyboard.
    /// </summary>
    /// <returns>
    /// Whether we still know the persisted copy matches what the keyboard shows. This is false when the
    /// save has not caught up yet, and then the caller must check the keyboard itself instead.
    /// </returns>
    public static bool ClearShown(string key, int part = -1)
    {
        if (string.IsNullOrEmpty(key))
        {
            return true;
        }

        Drop(ShownKey(key, part));
        // Both numbers count changes to all backups, so any unsaved change makes this false,
        // including the drop just made. Dropping a key that held nothing changes nothing and
        // leaves the answer as it was.
        return Volatile.Read(ref s_version) <= Volatile.Read(ref s_persisted);
    }

    public static void NoteShown(string key, byte[] lighting, int part = -1)
    {
        if (!string.IsNullOrEmpty(key))
        {
            Take(ShownKey(key, part), profile: 0, lighting);
        }
    }

    public static bool MayBePadForges(string key, ReadOnlySpan<byte> lighting, int part = -1)
    {
        var held = Get(ShownKey(key, part));
        // Without a record of what we showed, any lighting may be ours. With one, only an exact
        // byte match counts.
        return held == null || held.Value.Contents.AsSpan().SequenceEqual(lighting);
    }

    /// <summary>Raised whenever a backup is taken, moved or dropped.</summary>
    public static event EventHandler? Changed;

    /// <summary>
    /// The product alone, or the product and the HID path together when there is a path.
    /// </summary>
    internal static string DeviceKey(string? product, string? path) =>
        !string.IsNullOrEmpty(path) ? $"{product}{PathMark}{path}" : product!;

    /// <summary>
    /// The key <see cref="DeviceKey"/> would be. If no backup is held under it yet, a backup of the same
    /// product held under a path that is no longer present is carried over to it.
    /// </summary>
    internal static string SessionKey(string? product, string? path)
    {
        var key = DeviceKey(product, path);
        if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(product))
        {
            return key;
        }

        // The mark is part of the prefix, so product "AB" does not pick up entries of product
        // "ABC".
        var prefix = $"{product}{PathMark}";
        List<string>? matching = null;
        lock (s_lock)
        {
            if (s_entries.ContainsKey(key))
            {
                return key;
            }

            foreach (var candidate in s_entries.Keys)
            {
                if (candidate.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    (matching ??= []).Add(candidate);
                }
            }
        }

        // Checking a path is a query to the OS, so it happens with the lock released.
        if (matching == null)
        {
            return key;
        }

        foreach (var candidate in matching)
        {
            bool anywhere;
            try
            {
                var present = s_pathPresent ?? PathPresent;
                // The part after the prefix is the old HID path.
                anywhere = present(candidate[prefix.Length..]);
            }
            catch
            {
                // A path that cannot be checked is taken as still present.
                anywhere = true;
            }

            if (!anywhere)
            {
                // Only the first absent path is carried over. Move checks again under the lock
                // that the new key is still free, because the lock was released while paths were
                // probed.
                Move(candidate, key);
                break;
            }
        }

        return key;
    }

    /// <summary>Whether the device at this path can still be opened.</summary>
    private static bool PathPresent(string path)
    {
        // When access is refused there is no way to ask, so the path is taken as present.
        if (RealHidAccess.Refused)
        {
            return true;
        }

        using var probed = HidReportChannel.OpenFeatureOnly(path);
        return probed != null;
    }

    /// <summary>Carries everything held under one name over to another.</summary>
    private static void Move(string from, string to)
    {
        lock (s_lock)
        {
            // An existing backup under the new key is never overwritten.
            if (!s_entries.TryGetValue(from, out var cherished) || s_entries.ContainsKey(to))
            {
                return;
            }

            var copy = new Dictionary<string, Entry>(s_entries, StringComparer.OrdinalIgnoreCase);
            copy.Remove(from);
            var version = Interlocked.Increment(ref s_version);

            // The carried entry gets a new number, so it counts as unsaved until the next save.
            copy[to] = cherished with
            {
                Version = version
            };

            foreach (var held in s_entries.Keys)
            {
                if (IsShownOf(held, from))
                {
                    copy.Remove(held);
                    // Keeps the part suffix: "shown:" + from + "#2" becomes "shown:" + to + "#2".
                    copy[ShownMark + to + held[(ShownMark.Length + from.Length)..]] = s_entries[held] with
                    {
                        Version = version
                    };
                }
            }

            s_entries = copy;
            s_failures.Remove(from);
            if (s_persistAtOnce)
            {
                Volatile.Write(ref s_persisted, version);
            }
        }

        Raise();
    }

    public static Backup? Get(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }

        lock (s_lock)
        {
            return s_entries.TryGetValue(key, out var entry) ? new Backup(entry.Profile, entry.Contents) : null;
        }
    }

    public static void Take(string key, byte profile, byte[] contents)
    {
        // Contents under 3 or over MaxContents bytes are ignored without notice. LoadRegistry
        // applies the same limits.
        if (string.IsNullOrEmpty(key) || contents == null || contents.Length < 3 || contents.Length > MaxContents)
        {
            return;
        }

        lock (s_lock)
        {
            var copy = new Dictionary<string, Entry>(s_entries, StringComparer.OrdinalIgnoreCase);
            // The number is taken under the lock, so the order of the numbers matches the order in
            // which the dictionaries were swapped in.
            var version = Interlocked.Increment(ref s_version);
            // Cloned, so later writes to the caller's array do not reach the backup.
            copy[key] = new Entry(profile, (byte[])contents.Clone(), version);
            s_entries = copy;
            s_failures.Remove(key);

            // The test fixture counts every change as saved at once.
            if (s_persistAtOnce)
            {
                Volatile.Write(ref s_persisted, version);
            }
        }

        Raise();
    }

    public static void Drop(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        lock (s_lock)
        {
            if (!s_entries.ContainsKey(key))
            {
                return;
            }

            var copy = new Dictionary<string, Entry>(s_entries, StringComparer.OrdinalIgnoreCase);
            copy.Remove(key);
            foreach (var held in s_entries.Keys)
            {
                if (IsShownOf(held, key))
                {
                    copy.Remove(held);
                }
            }

            s_entries = copy;
            s_failures.Remove(key);
            var version = Interlocked.Increment(ref s_version);

            // Numbered like a store, so the removal is saved too.
            if (s_persistAtOnce)
            {
                Volatile.Write(ref s_persisted, version);
            }
        }

        Raise();
    }

    /// <summary>Consecutive refusals of this keyboard, so that restoring it can give up after a few.
    /// Any successful store clears the count.</summary>
    public static int Failures(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return 0;
        }

        lock (s_lock)
        {
            if (!s_failures.TryGetValue(key, out var failures))
            {
                return 0;
            }

            // A minute without a new refusal starts the count over. See FailuresClearMs.
            if (s_ticks() - s_failedAt[key] >= FailuresClearMs)
            {
                s_failures.Remove(key);
                s_failedAt.Remove(key);
                return 0;
            }

            return failures;
        }
    }

    public static void NoteFailure(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        lock (s_lock)
        {
            s_failures[key] = s_failures.TryGetValue(key, out var failures) ? failures + 1 : 1;
            // The time moves to the latest refusal, so the minute runs from the last one.
            s_failedAt[key] = s_ticks();
        }
    }

    /// <summary>Whether the backup held under this key has been saved since it last changed.</summary>
    public static bool IsPersisted(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return false;
        }

        lock (s_lock)
        {
            return s_entries.TryGetValue(key, out var entry) && entry.Version <= Volatile.Read(ref s_persisted);
        }
    }

    /// <summary>The backups to save, along with the number of the change they reflect. The two travel
    /// together, because either one alone does not say which is current.</summary>
    public static IReadOnlyList<(string Key, int Profile, string Contents)> SaveRegistry(out int version)
    {
        lock (s_lock)
        {
            // Read in the same lock as the snapshot, so the number covers exactly the entries
            // listed. They are sorted by key so the output is stable.
            version = Volatile.Read(ref s_version);
            return s_entries.OrderBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase)
                .Select(pair => (pair.Key, (int)pair.Value.Profile, Convert.ToHexString(pair.Value.Contents)))
                .ToList();
        }
    }

    public static void Persisted(int version)
    {
        int seen;
        do
        {
            seen = Volatile.Read(ref s_persisted);
            // Only ever moves forward. If s_persisted is 7, Persisted(5) does nothing, so a late
            // report of an older save cannot mark newer changes as saved.
            if (version <= seen)
            {
                return;
            }
        } while (Interlocked.CompareExchange(ref s_persisted, version, seen) != seen);
    }

    public static void LoadRegistry(IEnumerable<(string Key, int Profile, string Contents)>? saved)
    {
        if (saved == null)
        {
            return;
        }

        var copy = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        foreach (var (key, profile, hex) in saved)
        {
            // The profile must fit in a byte.
            if (string.IsNullOrWhiteSpace(key) || profile is < 0 or > 0xff || string.IsNullOrWhiteSpace(hex))
            {
                continue;
            }

            byte[] contents;
            try
            {
                contents = Convert.FromHexString(hex.Trim());
            }
            catch (FormatException)
            {
                // Odd-length or non-hex text skips that entry alone.
                continue;
            }

            // The same size limits that taking a backup enforces.
            if (contents.Length is >= 3 and <= MaxContents)
            {
                // Number 0 is never above s_persisted, so loaded entries count as saved. Keys are
                // trimmed, and a later duplicate replaces an earlier one.
                copy[key.Trim()] = new Entry((byte)profile, contents, Version: 0);
            }
        }

        lock (s_lock)
        {
            s_entries = copy;
            s_failures.Clear();
            // The load itself counts as a change, so ClearShown reports false until a save catches
            // up.
            Interlocked.Increment(ref s_version);
        }
    }

    private static void Raise()
    {
        try
        {
            // Called after the lock is released. A throwing handler cannot undo a change that has
            // already been made.
            Changed?.Invoke(null, EventArgs.Empty);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Clears everything for the test fixture. The path check and the clock can be replaced. Without a
    /// clock, <see cref="Environment.TickCount64"/> is used.
    /// </summary>
    internal static void ResetForTest(bool persistAtOnce = false, Func<string?, bool>? pathPresent = null,
        Func<long>? ticks = null)
    {
        lock (s_lock)
        {
            s_pathPresent = pathPresent;
            s_ticks = ticks ?? (() => Environment.TickCount64);
            s_entries = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
            s_failures.Clear();

            // Everything counted so far counts as written.
            var version = Interlocked.Increment(ref s_version);
            // The numbering keeps rising across resets, so numbers from before a reset never
            // collide with new ones.
            Volatile.Write(ref s_persisted, version);
            s_persistAtOnce = persistAtOnce;
        }
    }

    private sealed record Entry(byte Profile, byte[] Contents, int Version);

    /// <param name="Profile">The profile the keyboard was showing.</param>
    /// <param name="Contents">The last page it was carrying for that profile, ready to write again.</param>
    internal readonly record struct Backup(byte Profile, byte[] Contents);
}
