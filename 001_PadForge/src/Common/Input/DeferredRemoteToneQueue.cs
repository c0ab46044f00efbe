using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PadForge.Common.Input;

/// <summary>
/// Runs the slow work of building a fresh feedback packet off the caller's thread,
/// coalescing bursts: while a device's build is still running, further requests
/// overwrite a single pending slot instead of queueing, so the pump always builds the
/// latest requested state and never more than one build per controller is ever in
/// flight. The caller injects the build and the scheduler.
/// </summary>
internal sealed class DeferredRemoteToneQueue
{
    private readonly Action<RemoteToneRequest, Func<RemoteToneRequest>> _build;
    private readonly Action<Action> _schedule;
    private readonly object _gate = new();
    private readonly Dictionary<Guid, Pending> _pending = new();

    private sealed class Pending
    {
        internal RemoteToneRequest Latest;
    }

    internal DeferredRemoteToneQueue(
        Action<RemoteToneRequest, Func<RemoteToneRequest>> build,
        Action<Action> schedule = null)
    {
        _build = build;
        // Without a scheduler, each pump runs on the thread pool.
        _schedule = schedule ?? (action => Task.Run(action));
    }

    /// <summary>
    /// Records the latest request for its device. When a build is already pending for
    /// that device the request replaces the pending one and <paramref name="needsBuild"/>
    /// is ignored, so a burst of frames costs one build total. Only an idle device whose
    /// request needs a build takes the scheduler hop.
    /// </summary>
    internal void Submit(RemoteToneRequest request, bool needsBuild)
    {
        Guid id = request.Device.InstanceGuid;
        Pending pending;
        lock (_gate)
        {
            if (_pending.TryGetValue(id, out Pending existing))
            {
                // The running pump notices this replacement when it compares references after its
                // current build.
                existing.Latest = request;
                return;
            }

            // An idle device whose request needs no build is dropped without leaving any record.
            if (!needsBuild)
            {
                return;
            }

            pending = new() { Latest = request };
            _pending.Add(id, pending);
        }

        // This is called outside the lock, so even a synchronous scheduler never runs a build
        // while holding the gate.
        _schedule(() =>
        {
            try
            {
                while (true)
                {
                    RemoteToneRequest current = Latest(id, pending);
                    // An unwanted or stale request skips the build instead of
                    // assembling a full feedback packet for an amplitude that is
                    // already gone or has been superseded.
                    if (current.Amplitude > 0f && current.IsCurrent)
                    {
                        // The build gets a reader for the newest request so it can observe one
                        // that arrives mid-build.
                        _build(current, () => Latest(id, pending));
                    }

                    // The compare and the removal happen under one lock. A concurrent Submit
                    // either lands before removal and forces another pass, or lands after it and
                    // starts a new pump.
                    lock (_gate)
                    {
                        // Pump only while a newer request arrived during the build.
                        if (!ReferenceEquals(current, pending.Latest))
                        {
                            continue;
                        }

                        _pending.Remove(id);
                        return;
                    }
                }
            }
            finally
            {
                // Never strand the device: if building threw, the slot (or a dead
                // pump entry) must not permanently suppress future builds.
                lock (_gate)
                {
                    // Only this pump's own entry is removed. After a normal return, a new Submit
                    // may already have registered a fresh pump for the same device, and that one
                    // must stay.
                    if (_pending.TryGetValue(id, out Pending current)
                        && ReferenceEquals(current, pending))
                    {
                        _pending.Remove(id);
                    }
                }
            }
        });
    }

    private RemoteToneRequest Latest(Guid id, Pending pending)
    {
        lock (_gate)
        {
            return pending.Latest;
        }
    }
}
