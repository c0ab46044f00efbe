/*
 * Coordinates successive worker runs so that a restarted worker follows its predecessor. Enter
 * waits for the previous thread, prunes stale hand-backs and makes the new run the holder. Device
 * names are compared case-insensitively. A claim on a device yields only to the holder or to a
 * later-entered run. One run can leave a hand-back that a different run takes later.
 */
using System.Collections.Concurrent;
using System.Threading;
using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

internal sealed class WorkerSuccession
{
    private readonly ConcurrentDictionary<string, WorkerRun> _claimedBy = new(System.StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Each device keeps at most one hand-back, tagged with the run that left it.
    /// </summary>
    private readonly ConcurrentDictionary<string, (WorkerRun Owner, object HandBack)> _handBacks = new(System.StringComparer.OrdinalIgnoreCase);
    private Thread _last;
    private long _entered;
    private volatile WorkerRun _holder;

    internal void Enter(WorkerRun run, int waitMs, string family)
    {
        // Order grows with every Enter, which gives MayReach its sense of a later run.
        run.Order = Interlocked.Increment(ref _entered);
        run.Worker = Thread.CurrentThread;

        // Exchange rather than check-then-set, so two restarts cannot both see the same predecessor.
        var predecessor = Interlocked.Exchange(ref _last, Thread.CurrentThread);
        if (predecessor != null && !ReferenceEquals(predecessor, Thread.CurrentThread)
            && predecessor.IsAlive && !predecessor.Join(waitMs))
        {
            SdlDiagLog.WriteLine($"PERIPHERAL {family} previous worker still running after {waitMs} ms, " +
                                 "starting anyway");
        }

        // A worker that died without reaching LeftToAProgram would hold its hand-back forever.
        foreach (var pair in _handBacks)
        {
            var owner = pair.Value.Owner.Worker;
            // The predecessor's hand-backs are meant for this run, so they stay to be taken.
            if (owner == null || (!owner.IsAlive && !ReferenceEquals(owner, predecessor)))
                _handBacks.TryRemove(pair.Key, out _);
        }

        // A run that is already stopping must not overwrite the run that should hold the lock.
        if (!run.Stop)
            _holder = run;
    }

    internal void NoteHandBack(string device, WorkerRun run, object handBack)
    {
        if (device == null || !MayReach(device, run))
            return;
        _handBacks[device] = (run, handBack);
    }

    internal bool HoldsHandBack(string device) => device != null && _handBacks.ContainsKey(device);

    internal void HandedBack(string device, WorkerRun run)
    {
        // The key-and-value TryRemove removes the entry only if it is still this one, so a
        // hand-back replaced meanwhile survives.
        if (device != null && _handBacks.TryGetValue(device, out var entry) && ReferenceEquals(entry.Owner, run))
            _handBacks.TryRemove(new System.Collections.Generic.KeyValuePair<string, (WorkerRun, object)>(device, entry));
    }

    internal void LeftToAProgram(string device, WorkerRun run)
    {
        HandedBack(device, run);
        if (device == null || !Holds(run))
            return;
        _handBacks.TryRemove(device, out _);
        _claimedBy[device] = run;
    }

    internal bool TakeHandBack<T>(string device, WorkerRun run, out T handBack)
    {
        handBack = default;
        if (device != null && _handBacks.TryGetValue(device, out var entry)
            && !ReferenceEquals(entry.Owner, run) && entry.HandBack is T value)
        {
            // This fails if another taker removed or replaced the entry between the read and the
            // remove.
            if (!_handBacks.TryRemove(new System.Collections.Generic.KeyValuePair<string, (WorkerRun, object)>(device, entry)))
                return false;
            handBack = value;
            return true;
        }
        return false;
    }

    internal bool Holds(WorkerRun run) => ReferenceEquals(_holder, run);

    internal void Claim(string device, WorkerRun run)
    {
        if (device != null && MayReach(device, run))
            _claimedBy[device] = run;
    }

    /// <summary>
    /// For example, if run A (Order 1) claims a device, run B (Order 2) may reach it because 1 &lt;
    /// 2. Once B claims it, A may not reach it unless A is the holder.
    /// </summary>
    internal bool MayReach(string device, WorkerRun run) =>
        device == null || Holds(run) || !_claimedBy.TryGetValue(device, out var claim)
        || ReferenceEquals(claim, run) || claim.Order < run.Order;
}
