namespace PadForge.Common.Input;

using ViewModels;

/// <summary>
/// A controller's trigger-motor overlay: the L2/R2 effect a running macro is asking for, until it says otherwise or its timer
/// runs out. There can be only one row to show and one to send for each side, so the most recently started macro wins that side.
/// </summary>
public sealed class MacroTriggerEffectState
{
    private readonly int _slot;
    private readonly object _lock = new();

    private Entry? _left, _right;

    /// <summary>Raised with this controller's slot whenever the overlay changes.</summary>
    internal static Action<int>? Changed;

    public MacroTriggerEffectState(int slot) => _slot = slot;

    /// <summary>True while anything would change the reaped frame. <b>Volatile</b>: the reap reads it every poll from a thread
    /// that does not take the lock, against writes made under it (<see cref="Play"/>/<see cref="Stop"/>/<see cref="Read"/>/<see cref="ReleaseOwner"/>).
    /// A stale <i>false</i> would leave a freshly colouring controller's triggers unwritten — the lightbar seen without its R2.</summary>
    public bool Any => _any;
    private volatile bool _any;

    /// <summary>True while any row still has an owner — a macro RUNNING right now, or one reactivation has not handed over.</summary>
    public bool AnyOwned => _owned;
    private volatile bool _owned;

    /// <summary>True while any row still has an end.</summary>
    public bool AnyTimed => _timed;
    private volatile bool _timed;

    /// <summary>Show <paramref name="block"/> on <paramref name="side"/> until <paramref name="untilMs"/>, on behalf of <paramref name="owner"/>.</summary>
    public void Play(byte[] block, MacroTriggerEffectSide side, long untilMs, object owner)
    {
        // Blocks shorter than 11 bytes are ignored. Only the first 11 bytes are compared when
        // deciding whether a row has changed.
        if (block is null || block.Length < 11) return;
        //   • A row already showing the same block for the same owner only has its end moved rather than being replaced.
        var changed = false;
        lock (_lock)
        {
            // Both, or any value other than Left or Right, sets both sides.
            if (side is not MacroTriggerEffectSide.Left) changed |= Set(ref _right, block, untilMs, owner);
            if (side is not MacroTriggerEffectSide.Right) changed |= Set(ref _left,  block, untilMs, owner);
            // Recount runs even when nothing changed, because Set can move an end between finite
            // and long.MaxValue without reporting it.
            Recount();
        }
        if (changed) Changed?.Invoke(_slot);
    }

    private static bool Set(ref Entry? entry, byte[] block, long untilMs, object? owner)
    {
        // With the same owner and the same 11 bytes, only the end moves and Changed is not raised.
        // A different owner replaces the row even when the bytes are identical, so the new run
        // owns it.
        if (entry is not null && entry.Owner == owner && block.AsSpan(0, 11).SequenceEqual(entry.Block.AsSpan(0, 11)))
        {
            entry.UntilMs = untilMs; return false;
        }
        // The block is cloned so a caller reusing its buffer cannot alter the row being sent.
        entry = new Entry { Block = (byte[])block.Clone(), UntilMs = untilMs, Owner = owner };
        return true;
    }

    /// <summary>Let go of the named side — normal controller input has taken it back.</summary>
    public void Stop(MacroTriggerEffectSide side)
    {
        bool changed;
        lock (_lock)
        {
            // Whether anything changed is worked out before the rows are cleared, since clearing
            // would hide it.
            changed = (side is not MacroTriggerEffectSide.Left && _right is not null)
                || (side is not MacroTriggerEffectSide.Right && _left is not null);
            if (side is not MacroTriggerEffectSide.Left) _right = null;
            if (side is not MacroTriggerEffectSide.Right) _left = null;
            Recount();
        }
        if (changed) Changed?.Invoke(_slot);
    }

    /// <summary>Let go of the rows whose owner is <paramref name="owner"/>: the macro run that replaced it has
    /// taken them over. Each side keeps what <i>another</i> run set — a newer macro's effect survives an older one's cleanup.</summary>
    public void ReleaseOwner(object owner)
    {
        if (owner is null || !_owned) return;
        bool changed;
        lock (_lock)
        {
            changed = _right?.Owner == owner || _left?.Owner == owner;
            if (_right?.Owner == owner) _right = null;
            if (_left?.Owner == owner) _left = null;
            if (changed) Recount();
        }
        if (changed) Changed?.Invoke(_slot);
    }

    /// <summary>Let go of the rows whose owner <paramref name="stillRuns"/> no longer counts as running. The fallback — an app
    /// kill, a player swap — as <see cref="MacroKeyColorState.ReleaseOwnersNotIn"/> does; a request-stop releases by owner instead.</summary>
    public void ReleaseOwnersNotIn(Func<object, bool> stillRuns)
    {
        if (!_owned || stillRuns is null) return;
        bool changed;
        lock (_lock)
        {
            // stillRuns is called while the lock is held, so it should return quickly and not call
            // back into this state.
            bool right = _right?.Owner is not null && !stillRuns(_right.Owner);
            bool left = _left?.Owner is not null && !stillRuns(_left.Owner);
            if (right) _right = null;
            if (left) _left = null;
            changed = right || left;
            if (changed) Recount();
        }
        if (changed) Changed?.Invoke(_slot);
    }

    /// <summary>Let go of both sides.</summary>
    public void Clear() => Stop(MacroTriggerEffectSide.Both);

    /// <summary>The blocks in effect now, dropping any whose time has run out.</summary>
    public void Read(long nowMs, out byte[]? left, out byte[]? right)
    {
        left = right = null;
        if (!_any) return;
        var expired = false;
        lock (_lock)
        {
            // A row expires at exactly its UntilMs. A persistent row with long.MaxValue never
            // does.
            if (_right is not null && nowMs >= _right.UntilMs) { _right = null; expired = true; }
            if (_left  is not null && nowMs >= _left.UntilMs)  { _left = null;  expired = true; }
            if (expired) Recount();
            // Copies are returned so callers cannot modify the stored blocks.
            if (_right is not null) right = (byte[])_right.Block.Clone();
            if (_left is not null) left = (byte[])_left.Block.Clone();
        }
        if (expired) Changed?.Invoke(_slot);
    }

    private void Recount()
    {
        _any = _left is not null || _right is not null;
        _owned = _left?.Owner is not null || _right?.Owner is not null;
        _timed = (_left is not null && _left.UntilMs != long.MaxValue)
            || (_right is not null && _right.UntilMs != long.MaxValue);
    }

    private sealed class Entry
    {
        public byte[] Block = null!;
        public long UntilMs;
        /// <summary>The run that played it — null for a fire-and-forget hit.</summary>
        public object? Owner;
    }
}
