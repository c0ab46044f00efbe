using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace HIDMaestro.Internal.Uninstall;

/// <summary>
/// Who may claim the machine's named remove lock. Two claimants share
/// the lock: a CLI command that removes devices, and a full uninstall.
/// They are different programs from different files, so nothing in a
/// process can tell them apart.
///
/// The machine's owning program claims without contest and nothing
/// waits on it. Any other program's claim is serialized behind a
/// machine-wide named lock, and behind this program's other threads.
/// </summary>
internal static class RemovalGate
{
    /// <summary>
    /// One thread of this program crosses the gate at a time; the
    /// machine-wide name arbitrates between programs, in other
    /// processes, on other threads as much as here.
    /// </summary>
    private static readonly SemaphoreSlim s_oneThread = new(1, 1);

    /// <summary>
    /// The managed id of the one thread this program admits, or 0
    /// while none is across the gate. A thread that finds its own id
    /// here passes through, where SemaphoreSlim would block it.
    /// </summary>
    private static int s_holder;

    /// <summary>
    /// Published once a removal is past the point of no return. From
    /// then on the removal is the whole of what must be undone, and a
    /// waiter that gets in has nothing left to do.
    /// </summary>
    internal static volatile bool RemovingHere;

    /// <summary>
    /// A bound on every wait for a peer's removal to end. A holder
    /// that stalls must not pin a machine-wide lock forever; past the
    /// bound this program goes on as though the lock were free.
    /// </summary>
    private const int WaitBoundMs = 600000;

    /// <summary>
    /// Claims the machine's remove lock to run a removal without
    /// contest, and runs <paramref name="claim"/> holding it.
    /// </summary>
    /// <returns>
    /// True when the removal ran. False when it did not: a removal is
    /// already past the point of no return, and the removal never ran
    /// here.
    /// </returns>
    internal static bool Claim(Action claim)
    {
        if (RemovingHere)
        {
            return false;
        }

        // The owner runs the removal at once, taking neither lock.
        if (MachineClaims.HoldsOwnerClaim)
        {
            claim();
            return true;
        }

        var self = Environment.CurrentManagedThreadId;
        var sw = Stopwatch.StartNew();

        // One of this program's threads at a time, so the window
        // below is crossed by only one of them. A thread that is
        // already across the gate does not wait on itself.
        var oneThread = false;
        // A thread already across the gate re-enters with oneThread left false, so the inner
        // call's finally neither clears s_holder nor releases a count that the outer call still
        // holds.
        if (Volatile.Read(ref s_holder) != self)
        {
            if (!(oneThread = s_oneThread.Wait(0)))
            {
                DeviceOrchestrator.LogDiag(
                    "removal gate: another thread of this program is at the gate, " +
                    "and this one waits behind it");
                while (!(oneThread = s_oneThread.Wait(250)))
                {
                    // The peer is past the point of no return, so
                    // this thread bails.
                    if (RemovingHere)
                    {
                        return false;
                    }

                    // One stopwatch, started before both waits, so one bound covers the thread
                    // wait and the lock wait together rather than each in turn.
                    if (sw.ElapsedMilliseconds >= TimeoutScale.Apply(WaitBoundMs))
                    {
                        DeviceOrchestrator.LogDiag(
                            "removal gate: another thread of this program held the gate " +
                            "for ten minutes, so this one goes on");
                        break;
                    }
                }
            }

            // After a timed-out wait the thread goes on without the semaphore, so it does not
            // record itself as holder, and the finally does not release a count it never took.
            if (oneThread)
            {
                Volatile.Write(ref s_holder, self);
            }
        }

        try
        {
            // Checked again after the gate, since the owner claim may have been taken while this
            // thread waited.
            if (MachineClaims.HoldsOwnerClaim)
            {
                claim();
                return true;
            }

            // Another thread may have passed the point of no return while this one waited at the
            // gate.
            if (RemovingHere)
            {
                return false;
            }

            // A process the platform denies the machine-wide lock
            // still removes, without the lock.
            Mutex name;
            try
            {
                name = new Mutex(false, AdminNamespace.Name("Uninstall"));
            }
            catch (Exception ex) when (
                ex is UnauthorizedAccessException
                or InvalidOperationException
                or IOException)
            {
                claim();
                return true;
            }

            using (name)
            {
                var owned = false;
                var waited = false;
                try
                {
                    // The zero-timeout try first leaves an uncontested claim silent; only a
                    // contended one sets waited and logs.
                    if (!(owned = name.WaitOne(0)))
                    {
                        // Somebody else is removing HIDMaestro, so
                        // this program waits for the other removal to
                        // end: if the peer's revert failed, the
                        // devices stayed put; if it succeeded, the
                        // devices are gone and this one's claim is a
                        // harmless repeat of their revert.
                        waited = true;
                        DeviceOrchestrator.LogDiag(
                            "removal gate: another process is removing HIDMaestro, " +
                            "and this program waits for it to end");
                        while (!(owned = name.WaitOne(250)))
                        {
                            // The removal is past the point of no
                            // return, so this claimant's bookkeeping
                            // would change nothing.
                            if (RemovingHere)
                            {
                                break;
                            }

                            if (sw.ElapsedMilliseconds >= TimeoutScale.Apply(WaitBoundMs))
                            {
                                DeviceOrchestrator.LogDiag(
                                    "removal gate: another process's removal held its lock for " +
                                    "ten minutes, so this program goes on");
                                break;
                            }
                        }

                    }
                }
                catch (AbandonedMutexException)
                {
                    // The holder ended without releasing; this
                    // program now owns the lock.
                    owned = true;
                }

                try
                {
                    if (waited)
                    {
                        DeviceOrchestrator.LogDiag(
                            $"removal gate: waited {sw.ElapsedMilliseconds} ms for " +
                            "another process's removal of HIDMaestro");
                    }

                    // Only a claimant that never got the lock bails here. A lock owner still runs,
                    // and a claimant whose wait hit the bound with RemovingHere unset runs without
                    // the lock.
                    if (!owned && RemovingHere)
                    {
                        return false;
                    }

                    claim();
                    return true;
                }
                finally
                {
                    // ReleaseMutex throws on a thread that does not own the mutex, so release only
                    // what was acquired, on this same thread.
                    if (owned)
                    {
                        name.ReleaseMutex();
                    }
                }
            }
        }
        finally
        {
            if (oneThread)
            {
                // Cleared before Release: done the other way round, a thread admitted in between
                // could have its id overwritten with 0.
                Volatile.Write(ref s_holder, 0);
                s_oneThread.Release();
            }
        }
    }
}
