namespace PadForge.Common.Input;

using Peripherals;
using ViewModels;

/// <summary>
/// A keyboard's macro-colour overlay: the keys/groups currently being held a colour, by the actions that asked. The same shape
/// as <see cref="MacroTriggerEffectState"/> — a small bag of live claims, one per running action with <c>Until</c> the moment it
/// lets them go. A more-recent claim on a key wins, so consecutive macros blend into one another instead of several fighting.
///
/// The overlay is applied when the keyboard's lights are read back out of the cache (<see cref="Compose"/>) rather than by
/// writing them at the keyboard.
/// </summary>
public sealed class MacroKeyColorState
{
    private readonly int _slot;
    private readonly object _lock = new();
    private readonly List<Entry> _entries = [];

    /// <summary>Raised with this keyboard's slot whenever the overlay changes.</summary>
    internal static Action<int>? Changed;

    public MacroKeyColorState(int slot) => _slot = slot;

    /// <summary>True while anything would change the reaped frame. <b>Volatile</b>: the reap reads it every poll from a thread
    /// that does not take the lock, against writes made under it (<see cref="Play"/>/<see cref="Expire"/>/<see cref="ReleaseOwner"/>).
    /// A stale <i>false</i> would leave a freshly coloured keyboard's light unwritten.</summary>
    public bool Any => _any;
    private volatile bool _any;

    /// <summary>True while any entry still has an owner — a macro RUNNING right now, a persistent hold that reactivation has not
    /// yet handed over, or one a reactivating macro still owes a release. Gates whether a Pause on a <i>different</i> macro hands
    /// these over; a fire-and-forget hold is skipped so it keeps colouring keys once the macro ends.</summary>
    public bool AnyOwned => _owned;
    private volatile bool _owned;

    /// <summary>True while any entry still has an end.</summary>
    public bool AnyTimed => _timed;
    private volatile bool _timed;

    /// <summary>Show <paramref name="targets"/> in <paramref name="rgb"/> until <paramref name="untilMs"/>, replacing any claim the
    /// same debugger action already holds. Replacement moves the entry to the <i>end</i> of the list, so an action that fires again
    /// cannot be out-ranked by one launched before it. Bumps <see cref="Changed"/>.</summary>
    internal void Play(
        object action,
        KeyColorTarget[] targets,
        int rgb,
        MacroKeyColorStyle style,
        MacroKeyColorRest rest,
        int restRgb,
        long nowMs,
        long untilMs,
        object owner)
    {
        // A null action or an empty target list is ignored outright, so it never clears or
        // replaces a claim the action already holds.
        if (action is null || targets is null || targets.Length == 0) return;

        lock (_lock)
        {
            var index = -1;
            // At most one entry per action can exist, because every path below removes the old
            // entry before adding a new one. The loop stops at the first match.
            for (int i = 0; i < _entries.Count && index < 0; i++)
            {
                if (_entries[i].Action == action) index = i;
            }
            if (index >= 0)
            {
                var existing = _entries[index];

                // This exact highlight is already showing: the window only moves (a persistent hold's re-press pushing its end
                // out). Replacing it afresh would re-time the countdown/fade on every press of a held actuation.
                var bothFinite = existing.UntilMs != long.MaxValue && untilMs != long.MaxValue;
                var bothPersistent = existing.UntilMs == long.MaxValue && untilMs == long.MaxValue;
                if ((bothFinite || bothPersistent)
                    && existing.Owner == owner
                    && existing.Rgb == (rgb & 0xFFFFFF)
                    && existing.Style == style
                    && existing.Rest == rest
                    && existing.RestRgb == (restRgb & 0xFFFFFF)
                    && existing.Targets.AsSpan().SequenceEqual(targets))
                {
                    if (bothPersistent) return; // nothing changes and nothing is pending
                    // Recount is not needed here because the owner and the finite end are
                    // unchanged.
                    existing.StartMs = nowMs;
                    existing.UntilMs = untilMs;
                    // Moving the entry to the end lets the re-pressed action outrank claims added
                    // since it first fired.
                    if (index != _entries.Count - 1)
                    {
                        _entries.RemoveAt(index);
                        _entries.Add(existing);
                    }
                    return;
                }

                _entries.RemoveAt(index);
            }
            _entries.Add(new Entry
            {
                Action = action,
                Owner = owner,
                Targets = (KeyColorTarget[])targets.Clone(),
                Rgb = rgb & 0xFFFFFF,
                Style = style,
                Rest = rest,
                RestRgb = restRgb & 0xFFFFFF,
                StartMs = nowMs,
                UntilMs = untilMs
            });
            Recount();
        }

        // Changed is raised outside the lock, so handlers never run while other threads wait on
        // it.
        Changed?.Invoke(_slot);
    }

    /// <summary>Let go of the claims whose targets overlap <paramref name="targets"/> (and any all-keys claim, which overlaps
    /// everything). Called when the action that holds them pauses.</summary>
    internal void Clear(IReadOnlyCollection<KeyColorTarget>? targets)
    {
        // A null list, an empty list, or any all-keys target clears every claim.
        var everything = targets is null || targets.Count == 0 || targets.Any(t => t.IsAll);
        bool removed;
        lock (_lock)
        {
            var before = _entries.Count;
            // Contains uses record equality, so a key matches on its usage and its null group
            // together.
            _entries.RemoveAll(e => everything || e.Targets.Any(t => t.IsAll || targets!.Contains(t)));
            removed = _entries.Count != before;
            if (removed) Recount();
        }
        if (removed) Changed?.Invoke(_slot);
    }

    /// <summary>Let go of everything this keyboard is coloured with. Used when it disconnects, so its last colours do not outlive it.</summary>
    public void Clear() => Clear((IReadOnlyCollection<KeyColorTarget>?)null);

    /// <summary>Let go of the claims whose owner is <paramref name="owner"/>: the macro run that replaced it has
    /// taken them over. Fire-and-forget claims have no owner, so a newer macro's colouring survives the old one's cleanup.</summary>
    public void ReleaseOwner(object owner)
    {
        if (owner is null || !_owned) return;
        bool removed;
        lock (_lock)
        {
            removed = _entries.RemoveAll(e => e.Owner == owner) > 0;
            if (removed) Recount();
        }
        if (removed) Changed?.Invoke(_slot);
    }

    /// <summary>Let go of the claims whose owner <paramref name="stillRuns"/> no longer counts as running. The fallback for the
    /// transitions nothing observes directly — an app kill, a player swap — and for claims a <i>reactivating</i> macro's action set
    /// still owes a release. A request-stop releases by owner (<see cref="ReleaseOwner"/>) instead.</summary>
    public void ReleaseOwnersNotIn(Func<object, bool> stillRuns)
    {
        if (!_owned || stillRuns is null) return;
        bool removed;
        lock (_lock)
        {
            // stillRuns is called while the lock is held, so it should return quickly and not call
            // back into this state.
            removed = _entries.RemoveAll(e => e.Owner is not null && !stillRuns(e.Owner)) > 0;
            if (removed) Recount();
        }
        if (removed) Changed?.Invoke(_slot);
    }

    /// <summary>Let go of the claims whose time has run out.</summary>
    internal void Expire(long nowMs)
    {
        // Only timed claims can expire: a persistent end of long.MaxValue never satisfies nowMs >=
        // UntilMs.
        if (!_timed) return;
        bool removed;
        lock (_lock)
        {
            removed = _entries.RemoveAll(e => nowMs >= e.UntilMs) > 0;
            if (removed) Recount();
        }
        if (removed) Changed?.Invoke(_slot);
    }

    /// <summary>
    /// Overlay the live claims onto <paramref name="under"/> — the remembered frame, or the indicator band — dropping any that have
    /// expired, and return the frame to write. Each claim is a <i>complete</i> frame of its own (every key it holds, plus the rest);
    /// composing is handing each one the frame the <i>earlier</i> entries produced: it keeps what it holds, and paints the rest
    /// with <i>this claim's</i> rest.
    ///
    /// An <i>all</i>-targets claim keeps its own rest, because <i>all</i> means all.
    /// </summary>
    internal KeyFrame Compose(KeyFrame under, long nowMs)
    {
        if (!_any) return under;
        var expired = false;
        var frame = under;
        lock (_lock)
        {
            // Expired claims are pruned here as well, so they are not recomposed on every read until the next Expire.
            expired = _entries.RemoveAll(e => nowMs >= e.UntilMs) > 0;
            if (expired) Recount();
            // Entries are composed in list order, so a later claim paints over an earlier one on
            // every key it holds.
            foreach (var e in _entries)
            {
                frame = FrameOf(e, frame, nowMs);
            }
        }
        if (expired) Changed?.Invoke(_slot);
        return frame;
    }

    private static KeyFrame FrameOf(Entry e, KeyFrame below, long nowMs)
    {
        // The fraction is the share of the window still left. It is 1 for a persistent or
        // zero-length window, which also avoids dividing by zero. For example, start 1000, until
        // 3000 and now 2500 give 500 / 2000 = 0.25.
        double fraction = e.UntilMs == long.MaxValue || e.UntilMs <= e.StartMs
            ? 1.0
            : Math.Clamp((double)(e.UntilMs - nowMs) / (e.UntilMs - e.StartMs), 0.0, 1.0);

        // For example, fading 0xFF8000 at 0.25 gives r 64, g 32, b 0, which is 0x402000.
        var rgb = e.Style == MacroKeyColorStyle.Fade ? Scale(e.Rgb, fraction) : e.Rgb;
        // Four targets at 0.6 give ceil(2.4) = 3 lit. The epsilon keeps a product such as
        // 2.0000000001 from lighting a third key.
        var shown = e.Style == MacroKeyColorStyle.Countdown
            ? (int)Math.Ceiling(e.Targets.Length * fraction - 1e-9)
            : e.Targets.Length;

        var keys = new Dictionary<ushort, int>();
        var groups = new Dictionary<string, int>(StringComparer.Ordinal);
        var onAll = false;
        var allValue = 0;
        for (int i = 0; i < e.Targets.Length; i++)
        {
            var t = e.Targets[i];
            // Targets later in the list go dark first, and they are painted 0 rather than left to
            // the frame below.
            var value = i < shown ? rgb : 0;
            if (t.IsAll) { onAll = true; allValue = value; }
            else if (t.IsKey) keys[t.Usage] = value;
            else groups[t.Group] = value;
        }

        // An all-keys claim ignores both its rest and the frame below, so nothing earlier shows
        // through.
        if (onAll) return new KeyFrame(keys, groups, null, allValue, null, null);

        var rest = e.Rest switch
        {
            MacroKeyColorRest.Off => new KeyFrame(keys, groups, null, 0, null, null),
            MacroKeyColorRest.Color => new KeyFrame(keys, groups, null, e.RestRgb, null, null),
            _ => new KeyFrame(keys, groups, null, null, below, null)
        };

        return rest;
    }

    private static int Scale(int rgb, double by)
    {
        // Math.Round rounds halves to even, so a channel of 1 at 0.5 becomes 0.
        int r = (int)Math.Round((rgb >> 16 & 0xFF) * by);
        int g = (int)Math.Round((rgb >> 8 & 0xFF) * by);
        int b = (int)Math.Round((rgb & 0xFF) * by);
        return (r << 16) | (g << 8) | b;
    }

    private void Recount()
    {
        // The flags are read without the lock, so this must run under the lock after every add or
        // removal.
        _any = _entries.Count > 0;
        _owned = _entries.Exists(e => e.Owner is not null);
        _timed = _entries.Exists(e => e.UntilMs != long.MaxValue);
    }

    private sealed class Entry
    {
        public object Action = null!;

        /// <summary>The run that entered these claims — null for a fire-and-forget press.</summary>
        public object? Owner;
        public KeyColorTarget[] Targets = null!;
        public int Rgb;
        public MacroKeyColorStyle Style;
        public MacroKeyColorRest Rest;
        public int RestRgb;
        /// <summary>
        /// An UntilMs of long.MaxValue marks a persistent claim with no end.
        /// </summary>
        public long StartMs, UntilMs;
    }
}
