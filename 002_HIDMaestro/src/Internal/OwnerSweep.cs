using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using HIDMaestro.Internal.Usbip;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace HIDMaestro.Internal;

// Reclaims what a dead owner left, and removes what a program created that
// exits. A phantom that outlives its creator stays in the device tree and keeps
// its controller index, so a later device is handed that index while another
// still carries it.
//
// Every program has an owner record, so an unrecorded index is a device a
// v1.12.0 program may still be using. The entries that identify a device
// legacy, marked or unmarked, are not claimed and are never removed.
internal static class OwnerSweep
{
    private static int s_sessionSwept;
    private static int s_exitHookRegistered;

    // The exit handler's whole budget. A device that is not removed in time
    // is recovered by the next sweep.
    internal const int ExitWaitMs = 10_000;
    private static volatile bool s_exiting;

    // Test-only: called with the count of groups a sweep has chosen, before
    // any of them is removed.
    internal static Action<int>? BeforeReclaimActs;

    // How long the sweeps wait for each orphan's removal to finish.
    private const int OrphanRemovalWaitMs = 10_000;

    // The phantom cleanup: at most one per process, on a dedicated thread
    // that is not a pool thread, joined by the exit handler so the exit does
    // not end mid-removal.
    private static int s_phantomCleanupStarted;
    private static Thread? s_phantomCleanup;

    // The whole budget of the uninstall waits of one cleanup run.
    internal const int UninstallWaitBudgetMs = 5_000;

    // Set by the cleanup thread for the duration of its gate hold.
    private static volatile bool s_cleanupHasGate;

    // The one gate over a create and the removals that must not cross it: a
    // create takes it for shared while it runs, the removals here take it
    // for exclusive, so none runs while the other does.
    internal static readonly ReaderWriterLockSlim CreateGate = new(LockRecursionPolicy.SupportsRecursion);

    // Remembers removals refused for a devnode's state and retries them on a
    // schedule.
    internal static readonly RefusalRetry Refusals = new(new RetryCalls());

    internal static void ReclaimDeadOwners()
    {
        // Without an owner record there is no sweep, and no phantom cleanup starts either.
        if (!MachineClaims.TryEnsureOwner())
        {
            return;
        }

        var clock = Stopwatch.StartNew();
        var census = OwnerCensus.Take();
        if (!census.NothingToReclaim)
        {
            Reclaim(census);
        }
        DeviceOrchestrator.LogDiag($"    reclaim dead owners: {clock.ElapsedMilliseconds}ms (records {census.Records.Count}, devices {census.Devices.Count})");
        // Started after the reclaim returns; the cleanup runs on its own thread and takes the gate
        // for exclusive.
        StartPhantomCleanupOnce();
    }

    // The full sweep runs once per process; later calls only make sure the
    // owner record exists.
    internal static void SessionSweepOnce()
    {
        // The first caller runs the sweep; every later caller only ensures the owner record.
        if (Interlocked.Exchange(ref s_sessionSwept, 1) != 0)
        {
            MachineClaims.TryEnsureOwner();
            return;
        }
        ReclaimDeadOwners();
    }

    // Removes the devices of dead owners, holding the claims of each chosen
    // group until its removal is done, then deletes the records whose devices
    // are gone.
    private static void Reclaim(OwnerCensus census)
    {
        // Only groups of dead owners, legacy or not, are candidates.
        var candidates = census.Devices
            .Where(d => d.Owner == OwnerCensus.Owner.Dead || d.Owner == OwnerCensus.Owner.DeadLegacy)
            .ToList();

        // An owner may have recycled the index: a live record taking it means
        // the phantom under a DEAD record is not that record's. The survivor
        // also keeps the instance configuration its create wrote.
        var liveIndices = new HashSet<int>(census.Devices
            .Where(d => !candidates.Contains(d) && d.ControllerIndex >= 0)
            .Select(d => d.ControllerIndex));
        foreach (var record in census.Records)
        {
            if (!record.Live)
            {
                continue;
            }
            foreach (var controller in record.Controllers)
            {
                liveIndices.Add(controller.TransportIndex);
            }
        }

        var targets = new GroupClaims();
        var removed = new List<OwnerCensus.DeviceGroup>();

        // The records referencing a group left to the retry are kept too: a
        // settled neighbour must not delete the record the leftover still
        // names while the retry's census can read it.
        var keepRecords = new HashSet<string>(StringComparer.Ordinal);
        try
        {
            removed.AddRange(ChooseTargets(candidates, Refusals, targets, keepRecords));

            // Runs after the claims are held and before any removal.
            BeforeReclaimActs?.Invoke(removed.Count);

            if (removed.Count > 0)
            {
                // Stop events for the chosen indices are signalled before any devnode is removed.
                DeviceOrchestrator.SignalStopEvents(new HashSet<int>(
                    removed.Where(t => t.ControllerIndex >= 0).Select(t => t.ControllerIndex)));

                int left = 0;
                RemoveGroups(removed, group =>
                {
                    var done = false;
                    try
                    {
                        done = ReclaimGroup(group, liveIndices, Refusals);
                    }
                    finally
                    {
                        // This finally also runs when ReclaimGroup throws, so a throwing group
                        // still counts as left and keeps its record. The exception itself goes on
                        // to RemoveGroups, which logs it.
                        if (!done)
                        {
                            // What the group's own removal threw is logged where
                            // it is taken, and the leftover is what this log says.
                            left++;
                            if (group.Record != null)
                            {
                                keepRecords.Add(group.Record.OwnerId);
                            }
                        }
                    }
                });

                // A removal refused for its use never carries its orphans, so
                // they accumulate; removing them here takes them off the
                // machine, and a later sweep removes what could not be.
                if (!RemoveOrphanChildren())
                {
                    left++;
                }

                if (left > 0)
                {
                    DeviceOrchestrator.LogDiag($"    reclaim: {left} removal(s) not confirmed, left to the next sweep");
                }
            }
        }
        finally
        {
            // Claims are released only after every removal and the orphan pass. Until then no
            // other program can take a chosen name or index while its devnode is being removed.
            targets.ReleaseAll();
        }

        // Forwards recorded for the usbip backend are detached for every dead
        // record; the record is deleted only when each of its imports was
        // detached and no group removal asked to keep it.
        var usbipView = new UsbipBackend.SweepView();
        foreach (var record in census.DeadRecords)
        {
            var detached = true;
            foreach (var controller in record.Controllers)
            {
                if (!string.Equals(controller.Backend, "usbip", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // The &= still calls DetachDeadImport for every usbip controller; a single failed
                // detach keeps the record.
                detached &= UsbipBackend.DetachDeadImport(record.UsbipPort, controller.TransportIndex, usbipView);
            }

            // A group removal may keep this record; deleting it anyway orphans
            // the device for every later sweep and cleanup.
            if (detached && !keepRecords.Contains(record.OwnerId))
            {
                MachineClaims.DeleteRecord(record.OwnerId);
            }
        }
        UsbipBackend.DetachImportsOfDeadServers(usbipView);

        // The ledger is pruned only when this sweep removed a group or found a dead record.
        if (removed.Count > 0 || census.DeadRecords.Any())
        {
            try { RegistryLedger.PruneDead(); } catch { }
        }
    }

    // Groups the retry looks after are not choices, and neither are groups
    // whose claims a running program already holds; the records of both are
    // kept for a later pass.
    private static List<OwnerCensus.DeviceGroup> ChooseTargets(
        List<OwnerCensus.DeviceGroup> candidates, RefusalRetry retry,
        GroupClaims claims, HashSet<string> keepRecords)
    {
        var targets = new List<OwnerCensus.DeviceGroup>();
        foreach (var group in candidates)
        {
            if (retry.LooksAfter(group))
            {
                DeviceOrchestrator.LogDiag($"    reclaim left {group.Key} index {group.ControllerIndex} to the retry of its refused removal");
                if (group.Record != null)
                {
                    keepRecords.Add(group.Record.OwnerId);
                }
            }
            else if (claims.TryHold(group))
            {
                targets.Add(group);
            }
            else
            {
                DeviceOrchestrator.LogDiag($"    reclaim skipped {group.Key} index {group.ControllerIndex}: a running program holds it now");
                if (group.Record != null)
                {
                    keepRecords.Add(group.Record.OwnerId);
                }
            }
        }
        return targets;
    }

    internal static void RemoveOrphaned(bool preserveInstall)
    {
        if (!MachineClaims.TryEnsureOwner())
        {
            return;
        }

        // Calls Reclaim directly, so a cleanup also runs when this process's session sweep has
        // already run.
        Reclaim(OwnerCensus.Take());
        try { RegistryLedger.PruneDead(); } catch { }

        // A v1.12 program leaves no ledger records, only the values it wrote
        // under the software hives; ones no live controller uses go once.
        try
        {
            // The lambda takes a fresh census each time it is called.
            RegistryLedger.RemoveLegacyTables(() => OwnerCensus.GameInputKeysInUse(OwnerCensus.Take()));
        }
        catch
        {
        }

        StartPhantomCleanupOnce();

        try { DeviceOrchestrator.RemoveOwnedInterfaceEntries(true, null); } catch { }

        if (!preserveInstall)
        {
            // The packages go only when no software can still use them.
            using var driverDeploy = DriverDeploy.Acquire();
            try
            {
                if (!DriverDeploy.PackagesUnused(out var reason))
                {
                    DeviceOrchestrator.LogDiag($"    cleanup kept the driver packages: {reason}");
                    return;
                }
                try { PnputilHelper.RemoveAllHidMaestroPackages(); } catch { }
                try { WinUsbBinding.RemovePackage(false); } catch { }
                // False here means a missing key does not throw.
                try { Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\HIDMaestro", false); } catch { }
            }
            finally
            {
                driverDeploy.ReleaseMutex();
            }
        }
    }

    // A program exiting takes back its own devices. Every device another
    // LIVE owner holds survives.
    internal static void RegisterExitCleanup()
    {
        if (Interlocked.Exchange(ref s_exitHookRegistered, 1) != 0)
        {
            return;
        }

        // The handler swallows everything, so a failed cleanup never throws out of the exit.
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            try { RemoveOwnDevicesAtExit(); } catch { }
        };
    }

    private static void RemoveOwnDevicesAtExit()
    {
        var clock = Stopwatch.StartNew();
        // A device the removal does not reach is recovered by the next sweep,
        // so the record is not deleted unless every device this process still
        // holds is gone.
        var budget = TimeoutScale.Apply(ExitWaitMs);
        // Each wait gets what is left of the one budget, never less than zero. Example: a scaled
        // budget of 10 000 ms with 7 000 ms gone leaves 3 000 ms for the next wait.
        int Remaining() => (int)Math.Max(0, budget - clock.ElapsedMilliseconds);

        // Set first so that a cleanup run already holding the gate stops taking removals, and the
        // join below can finish within the budget.
        s_exiting = true;

        // The retry is stopped before it is joined, so no new pass begins while the exit waits for
        // it.
        Refusals.Stop();
        DeviceManager.KeepUnsettledClaims = true;

        // The cleanup thread may be removing devices at the same time;
        // waiting it out keeps the removals below from crossing it.
        if (!JoinPhantomCleanup(Remaining()))
        {
            // An unjoined cleanup ends the exit here: no devices are removed and the record stays.
            return;
        }

        // Unlike the cleanup, a retry still running only logs, and the exit goes on to take the
        // gate.
        if (!Refusals.Join(Remaining()))
        {
            DeviceOrchestrator.LogDiag("    exit: a retry of a refused removal is still running at the end of the exit's budget");
        }

        bool acquired;
        try
        {
            // With recursion allowed, a thread that already holds the gate for shared throws
            // LockRecursionException here instead of waiting on itself forever; that case is
            // treated as a failed entry.
            acquired = CreateGate.TryEnterWriteLock(Remaining());
        }
        catch (LockRecursionException)
        {
            // A create frame is still running on this thread: the write lock
            // cannot enter above it.
            acquired = false;
        }
        if (!acquired)
        {
            DeviceOrchestrator.LogDiag("    exit: a create is still in flight, so the record and every device stay for the next sweep");
            return;
        }

        try
        {
            bool recordMayGo;
            // Every PnP lock wait inside is bounded by what remains of the exit's budget.
            using (DeviceManager.BoundPnpLockWaits(Remaining()))
            {
                recordMayGo = RemoveOwnDevicesAtExitGated();
            }
            if (recordMayGo)
            {
                MachineClaims.DeleteOwnRecord();
            }
        }
        finally
        {
            CreateGate.ExitWriteLock();
        }
    }

    private static bool RemoveOwnDevicesAtExitGated()
    {
        var census = OwnerCensus.Take();
        var own = census.Records.FirstOrDefault(r => r.Self);

        // The lambda runs only when own is not null, because ExitRecordMayGo returns first on
        // null.
        return ExitRecordMayGo(own, () => RemoveOwnDevicesAndRelease(census, own!),
            Registry.LocalMachine, "SOFTWARE\\HIDMaestroRegistryLedger", RegistryLedger.ReleaseHolds);
    }

    internal static bool ExitRecordMayGo(MachineClaims.OwnerRecord? own, Func<bool> removeAndRelease,
        RegistryKey hive, string root, Action<string[]> release)
    {
        // No record: nothing to delete, and no removal ran.
        if (own == null)
        {
            return false;
        }

        // When a controller was owned, its removal must confirm before the
        // record goes; an owner with no controllers skips the removal.
        if (own.Controllers.Count > 0 && !removeAndRelease())
        {
            return false;
        }

        // A ledger hold this process still has keeps the record.
        if (RegistryLedger.OwnHoldsSettled(hive, root, release))
        {
            return true;
        }

        DeviceOrchestrator.LogDiag("    exit: a ledger hold of this process could not be released, so the record stays until the process ends");
        return false;
    }

    private static bool RemoveOwnDevicesAndRelease(OwnerCensus census, MachineClaims.OwnerRecord own)
    {
        // The router backend's native thread, event source and home, and
        // the libusbip connection of every import this process still holds.
        WinUsbBinding.StopKeepingAll();
        UsbipBackend.DetachOwn();

        var mine = census.Devices.Where(d => d.Owner == OwnerCensus.Owner.Self).ToList();
        if (mine.Count > 0)
        {
            DeviceOrchestrator.SignalStopEvents(new HashSet<int>(
                mine.Where(g => g.ControllerIndex >= 0).Select(g => g.ControllerIndex)));

            int unsettled = 0;
            RemoveGroups(mine, group =>
            {
                bool done = false;
                try
                {
                    done = RemoveGroup(group, null);
                    // The instance configuration is deleted only after the removal is confirmed.
                    if (done && group.ControllerIndex >= 0)
                    {
                        // A device whose removal could not be confirmed keeps
                        // its instance configuration.
                        DeviceOrchestrator.DeleteInstanceConfig(group.ControllerIndex);
                    }
                }
                finally
                {
                    if (!done)
                    {
                        unsettled++;
                    }
                }
            });
            if (!RemoveOrphanChildren())
            {
                unsettled++;
            }

            // When any removal did not confirm, keep the record so the next
            // sweep removes what this process could not.
            if (unsettled > 0)
            {
                DeviceOrchestrator.LogDiag("    exit: a device is still in the device tree, so the record stays for the next sweep");
                return false;
            }
        }

        // Release the ledger entries of the ports this owner still holds.
        var ports = own.Controllers.Where(c => c.TransportIndex >= 0).Select(c => c.TransportIndex).ToList();
        if (ports.Count > 0)
        {
            try { RegistryLedger.Release(ports); } catch { }
        }

        return true;
    }

    private static bool ReclaimGroup(OwnerCensus.DeviceGroup group,
        HashSet<int> liveIndices, DeviceManager.IRefusalMemory? refusals)
    {
        int index = group.ControllerIndex;
        // Returning true counts the group as settled, so it does not keep its record; the devnode
        // itself is left alone.
        if (OwnerCensus.LegacyOwnerRuns(index, group.InstanceIds))
        {
            // A v1.12.0 program took the index between the choice above and
            // this removal: removing the devnode would remove the program's
            // device.
            DeviceOrchestrator.LogDiag($"    reclaim skipped {group.Key} index {index}: a v1.12.0 program holds the index now");
            return true;
        }
        DeviceOrchestrator.LogDiag($"    reclaim {group.Owner} {group.Key} index {index}: {string.Join(", ", group.InstanceIds)}");
        if (!RemoveGroup(group, refusals))
        {
            return false;
        }
        // Checked again after the removal, because the index may have been taken meanwhile. The
        // instance configuration also stays when any live device or live record uses the index.
        if (index >= 0 && !liveIndices.Contains(index) && !OwnerCensus.LegacyOwnerRuns(index, group.InstanceIds))
        {
            DeviceOrchestrator.DeleteInstanceConfig(index);
        }
        return true;
    }

    private static void RemoveGroups(List<OwnerCensus.DeviceGroup> groups, Action<OwnerCensus.DeviceGroup> remove)
    {
        // A failure neither throws out of a device's removal nor takes the
        // next device's with it.
        foreach (var group in groups)
        {
            try
            {
                remove(group);
            }
            catch (Exception ex)
            {
                DeviceOrchestrator.LogDiag($"    removing {group.Key} threw {ex.GetType().Name}: {ex.Message}");
            }
        }
    }

    private static bool RemoveGroup(OwnerCensus.DeviceGroup group, DeviceManager.IRefusalMemory? refusals)
    {
        int index = group.ControllerIndex;
        bool Controlled() => SharedMemoryIO.RequestSurpriseRemovalOfIndex(index, TimeoutScale.Apply(2000));

        var ids = new List<string>();

        // A removal left to another caller while this one ran means the
        // group's state is not settled here.
        long refStart = DeviceManager.RemovalsLeftHere;

        // Root devices first: removing one removes its children in the
        // same call.
        foreach (var id in group.InstanceIds.OrderBy(id => id.StartsWith("ROOT\\", StringComparison.OrdinalIgnoreCase) ? 0 : 1))
        {
            ids.Add(id);
            try
            {
                // Children are collected before the removal so that AllGone can confirm them
                // afterwards, once they can no longer be enumerated.
                ids.AddRange(DeviceManager.ChildIdsOf(id));
                // The surprise-removal request is offered only for a ROOT devnode with a
                // controller index; others get null.
                bool alive = id.StartsWith("ROOT\\", StringComparison.OrdinalIgnoreCase) && index >= 0;
                DeviceManager.RemoveDevice(
                    id, 120_000,
                    false, true,
                    alive ? Controlled : null,
                    refusals);
            }
            catch (DeviceManager.PnpLockBusyException)
            {
                // The bound on a lock some other process or caller held has
                // run out; what is left is recovered by the next sweep.
                DeviceOrchestrator.LogDiag("    the PnP lock was held past this take's bound, so " + id + " stays for the next sweep");
                // A lock timeout abandons the rest of the group. Any other exception is logged and
                // the next id is still tried.
                return false;
            }
            catch (Exception ex)
            {
                DeviceOrchestrator.LogDiag($"    reclaim RemoveDevice({id}) threw {ex.GetType().Name}: {ex.Message}");
            }
        }
        if (DeviceManager.RemovalsLeftHere != refStart)
        {
            return false;
        }
        return AllGone(ids);
    }

    private static bool RemoveOrphanChildren()
    {
        // A removal that is refused for its use never carries its children,
        // so orphan HID children collect. The orphans are removed here, and
        // what could not be removed is reported so the record is kept for a
        // later sweep. Failures to enumerate are unknown, not "nothing left".
        var ids = new List<string>();
        try
        {
            // The ids this call fills are the ones confirmed below.
            DeviceManager.RemoveOrphanHidChildren(ids);
        }
        catch (DeviceManager.PnpLockBusyException)
        {
            // The bound ran out: the orphans stay in the tree for the next
            // sweep to remove.
            DeviceOrchestrator.LogDiag("    the PnP lock was held past this take's bound, so the orphaned HID children stay for the next sweep");
            return false;
        }
        catch
        {
        }
        return OrphansGone(ids);
    }

    // Waits for each orphan's removal to finish, then confirms that every one
    // of them is gone.
    internal static bool OrphansGone(List<string> removed)
    {
        // Each orphan gets a full wait of its own, and AllGone then adds up to 2 000 ms scaled per
        // id. Example: three orphans that never confirm can take about 36 s unscaled.
        foreach (var id in removed)
        {
            // The orphan may already show completion by the time this wait
            // runs.
            DeviceManager.WaitRemovalComplete(id, true,
                TimeoutScale.Apply(OrphanRemovalWaitMs));
        }
        return AllGone(removed);
    }

    // What the last phantom cleanup measured, available to the diagnostics
    // so a removal's own timings can be told from the cleanup's.
    internal static UninstallWait.Report? LastPhantomCleanup { get; private set; }

    // One shared budget for the whole run: a removal that has not finished
    // when the budget is spent is settled by the next run.
    internal sealed class UninstallWait
    {
        public int Ids { get; private set; }
        public int Unsettled { get; private set; }
        private long waitedTicks;
        /// <summary>
        /// Converts Stopwatch ticks to milliseconds. Example: with a frequency of 10 000 000, 25
        /// 000 000 ticks are 2 500 ms.
        /// </summary>
        public long WaitedMs => waitedTicks * 1000 / Stopwatch.Frequency;

        public Report Summary(int removed, long totalMs)
            => new(removed, totalMs, Ids, WaitedMs, Unsettled);

        public DeviceManager.PnpLockHold? Lock()
        {
            // Time spent waiting for the lock and time spent waiting for removals come out of the
            // same budget, clamped at zero.
            int left = (int)Math.Max(0, budget - WaitedMs);
            var hold = DeviceManager.TryHoldPnpLock(left, out var waited);
            waitedTicks += waited;
            if (hold == null)
            {
                DeviceOrchestrator.LogDiag($"    the PnP lock did not come within the {left} ms left of the cleanup's waiting: another program held it that long, or, during the exit, one hold of this process's own outlasted it. A phantom waits for the next run");
            }
            return hold;
        }

        public bool Wait(string instanceId)
        {
            Ids++;
            long start = Stopwatch.GetTimestamp();
            // IgnoreMissing: the removal may have finished before the
            // cleanup's wait began.
            int left = (int)Math.Max(0, budget - WaitedMs);
            bool confirmed = DeviceManager.WaitRemovalComplete(instanceId, true, left);
            waitedTicks += Stopwatch.GetTimestamp() - start;
            if (!confirmed)
            {
                Unsettled++;
                DeviceOrchestrator.LogDiag($"    {instanceId} is still known after its uninstall, and the cleanup's {budget} ms of waiting are spent");
                return false;
            }
            return true;
        }
        /// <summary>
        /// The budget is scaled once, when the run's wait is created.
        /// </summary>
        private readonly long budget = TimeoutScale.Apply(UninstallWaitBudgetMs);
        internal sealed record Report(int Removed, long TotalMs, int Ids, long WaitedMs, int Unsettled);
    }

    // Starts the run off the caller's thread and returns at once.
    internal static void StartPhantomCleanupOnce()
    {
        // Only the first call in the process starts a run; later calls return even after that run
        // has finished.
        if (Interlocked.Exchange(ref s_phantomCleanupStarted, 1) != 0)
        {
            return;
        }

        // A thread started while the process exits would be killed at process
        // end, so the run goes on the calling thread within the exit's budget.
        if (ProcessExitSignal.Raised)
        {
            DeviceOrchestrator.LogDiag("    phantom cleanup: the process is exiting, so it runs on the calling thread");
            RunPhantomCleanupWithin(TimeoutScale.Apply(ExitWaitMs));
            return;
        }

        var thread = new Thread(RunPhantomCleanup)
        {
            IsBackground = true,
            Name = "HIDMaestro phantom cleanup",
            Priority = ThreadPriority.BelowNormal,
        };
        thread.Start();
        // Published with a volatile write so the exit handler's thread reads the started thread.
        Volatile.Write(ref s_phantomCleanup, thread);
    }

    internal static void RunPhantomCleanup()
    {
        // -1 waits for the gate without a bound.
        RunPhantomCleanupWithin(-1);
    }

    private static void RunPhantomCleanupWithin(int gateWaitMs)
    {
        bool acquired;
        try
        {
            acquired = CreateGate.TryEnterWriteLock(gateWaitMs);
        }
        catch (LockRecursionException)
        {
            // This thread already holds the gate somewhere up its stack, so
            // the entry is treated like a gate wait that timed out.
            acquired = false;
        }
        if (!acquired)
        {
            DeviceOrchestrator.LogDiag("    phantom cleanup: a create of this process holds the gate past the bound, or this thread is inside one, so the phantoms stay for the next process");
            return;
        }
        // JoinPhantomCleanup reads this flag only to choose its log message.
        s_cleanupHasGate = true;
        try
        {
            var clock = Stopwatch.StartNew();
            var wait = new UninstallWait();
            int removed = 0;
            try
            {
                removed = DeviceManager.RemoveAccumulatedHmPhantoms(
                    id => wait.Wait(id),
                    // The exit asks a run already here to stop taking
                    // removals: what it has removed is done, and the next
                    // process's own run recovers the rest.
                    () => s_exiting,
                    wait.Lock,
                    null);
            }
            catch
            {
            }

            // The fallbacks run only when no phantom source is set, each
            // removal behind the PnP lock the shared budget bounds.
            if (DeviceManager.PhantomSource == null)
            {
                try
                {
                    DeviceOrchestrator.RemoveGhostXusbInterfaces(wait.Lock);
                }
                catch
                {
                }

                try
                {
                    DeviceOrchestrator.RemoveOwnedInterfaceEntries(true, wait.Lock);
                }
                catch
                {
                }
            }

            // Recorded even when the removal threw; removed then stays 0.
            LastPhantomCleanup = wait.Summary(removed, clock.ElapsedMilliseconds);
            DeviceOrchestrator.LogDiag($"    phantom cleanup: {removed} removed in {clock.ElapsedMilliseconds}ms, {wait.WaitedMs}ms waiting for {wait.Ids} uninstall(s), {wait.Unsettled} still known");
        }
        finally
        {
            s_cleanupHasGate = false;
            CreateGate.ExitWriteLock();
        }
    }

    // Returns whether the thread is joined; false means its bound ran out
    // and the caller keeps its removal for the next sweep.
    internal static bool JoinPhantomCleanup(int timeoutMs)
    {
        var thread = Volatile.Read(ref s_phantomCleanup);
        // A thread cannot join itself, and no thread started means nothing to wait for.
        if (thread == null || thread == Thread.CurrentThread)
        {
            return true;
        }

        // A create holding shared while this removal path waits here keeps the
        // cleanup's exclusive request parked, so the join could never finish.
        if (CreateGate.IsReadLockHeld)
        {
            DeviceOrchestrator.LogDiag("    exit: raised inside a create, so the record and every device stay for the next sweep");
            return false;
        }

        // A budget already spent gives Join(0), which only reports whether the thread has ended.
        if (thread.Join(timeoutMs))
        {
            return true;
        }

        DeviceOrchestrator.LogDiag(s_cleanupHasGate
            ? "    exit: the phantom cleanup still holds the gate in an uninstall at the end of the exit's budget, so the record and every device stay for the next sweep"
            : "    exit: the phantom cleanup is still waiting for a create of this process at the end of the exit's budget, so the record and every device stay for the next sweep");
        return false;
    }

    // Whether every listed device has left the device tree.
    internal static bool AllGone(List<string> ids)
    {
        bool allGone = true;
        foreach (var id in ids)
        {
            bool confirmed = DeviceManager.WaitRemovalComplete(
                id,
                !DeviceManager.KeepsRecord(id),
                TimeoutScale.Apply(2000));
            if (!confirmed)
            {
                DeviceOrchestrator.LogDiag("    " + id + " is still in the device tree");
                allGone = false;
            }
        }
        return allGone;
    }

    // The claims a sweep holds for the groups it chose, each name held once
    // with a count of the groups that share it, and all released together.
    private sealed class GroupClaims
    {
        private readonly object _lock = new();
        private readonly Dictionary<string, (SafeFileHandle Handle, int Count)> _held = new(StringComparer.OrdinalIgnoreCase);

        public bool TryHold(OwnerCensus.DeviceGroup group)
        {
            lock (_lock)
            {
                // Names yields at most two names: the identity pipe and the index pipe.
                var taken = new List<string>(2);
                foreach (var name in Names(group))
                {
                    // Groups sharing a name share one handle and a count. Example: two groups on
                    // index 3 claim the name once with a count of 2; releasing one of them leaves
                    // the count at 1 and the handle open.
                    if (_held.TryGetValue(name, out var held))
                    {
                        _held[name] = (held.Handle, held.Count + 1);
                        taken.Add(name);
                        continue;
                    }

                    var handle = MachineClaims.TryClaim(name);
                    if (handle == null)
                    {
                        // Another process holds the name: give back what this
                        // group took so far.
                        foreach (var takenName in taken)
                        {
                            // Only the names this group took are given back; another group's count
                            // on a shared name stays.
                            ReleaseLocked(takenName);
                        }
                        return false;
                    }
                    _held[name] = (handle, 1);
                    taken.Add(name);
                }

                // A v1.12.0 program that took the index meanwhile keeps it.
                if (OwnerCensus.LegacyOwnerRuns(group.ControllerIndex, group.InstanceIds))
                {
                    foreach (var takenName in taken)
                    {
                        ReleaseLocked(takenName);
                    }
                    return false;
                }
                return true;
            }
        }

        public void ReleaseAll()
        {
            lock (_lock)
            {
                foreach (var held in _held.Values)
                {
                    held.Handle.Dispose();
                }
                _held.Clear();
            }
        }

        private void ReleaseLocked(string name)
        {
            if (!_held.TryGetValue(name, out var held))
            {
                return;
            }
            if (held.Count > 1)
            {
                _held[name] = (held.Handle, held.Count - 1);
                return;
            }
            // The handle closes only when its last group releases it.
            held.Handle.Dispose();
            _held.Remove(name);
        }

        private static IEnumerable<string> Names(OwnerCensus.DeviceGroup group)
        {
            // A group keyed by an id has no identity pipe name.
            if (!group.Key.StartsWith('#'))
            {
                yield return MachineClaims.IdentityPipeName(group.Key);
            }
            if (group.ControllerIndex >= 0)
            {
                yield return MachineClaims.IndexPipeName(group.ControllerIndex);
            }
        }
    }

    // What the retry calls out to, replaceable by tests.
    internal sealed class RetryCalls
    {
        public Action<int>? Wait;
        public Action<ThreadStart>? Start;
        public Func<long> Now = () => Environment.TickCount64;
        public Func<OwnerCensus> Census = OwnerCensus.Take;
        public Action<string> DeleteRecord = MachineClaims.DeleteRecord;
    }

    // Remembers the devnodes whose removal was refused and retries them on a
    // widening schedule, starting over whenever a devnode's state changes.
    internal sealed class RefusalRetry : DeviceManager.IRefusalMemory
    {
        internal static readonly int[] ScheduleMs = { 5_000, 30_000, 120_000, 600_000 };

        private readonly RetryCalls _calls;
        private Thread? _thread;
        private bool _running;
        private bool _stopped;
        private long _nextRead;

        // The retry whose pass runs on this thread.
        [ThreadStatic]
        private static RefusalRetry? t_pass;

        private readonly object _lock = new();
        private readonly Dictionary<string, Refusal> _held = new(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _asking = new(StringComparer.OrdinalIgnoreCase);

        internal RefusalRetry(RetryCalls calls)
        {
            _calls = calls;
        }

        internal int Held
        {
            get
            {
                lock (_lock)
                {
                    return _held.Count;
                }
            }
        }

        internal bool LooksAfter(OwnerCensus.DeviceGroup group)
        {
            lock (_lock)
            {
                // The retry looks after a group only while its thread runs and before Stop.
                return _running && !_stopped && group.InstanceIds.Any(_held.ContainsKey);
            }
        }

        public bool Leaves(string instanceId, string state)
        {
            lock (_lock)
            {
                // Only a running, unstopped retry that holds this devnode takes the removal over
                // from the caller.
                if (!_running || _stopped || !_held.TryGetValue(instanceId, out var refusal))
                {
                    return false;
                }
                // The retry's own pass asks for the devnodes it is retrying.
                if (t_pass == this && _asking.Contains(instanceId))
                {
                    return false;
                }
                if (refusal.State != state)
                {
                    StartOver(refusal, state);
                }
                return true;
            }
        }

        public void Refused(string instanceId, string? state)
        {
            // A refusal with no state is not remembered.
            if (state == null)
            {
                return;
            }

            bool start;
            lock (_lock)
            {
                if (!_held.TryGetValue(instanceId, out var refusal))
                {
                    _held[instanceId] = refusal = new Refusal();
                }
                if (refusal.State != state)
                {
                    StartOver(refusal, state);
                }
                // _running is set under the lock before Begin, so two concurrent refusals start
                // one thread. When a thread already runs, the pulse wakes its wait so it
                // recomputes the next due time with this entry included.
                start = !_running && !_stopped && !ProcessExitSignal.Raised;
                if (start)
                {
                    _running = true;
                }
                else
                {
                    Monitor.PulseAll(_lock);
                }
            }
            if (start)
            {
                Begin();
            }
        }

        public void Removed(string instanceId)
        {
            lock (_lock)
            {
                if (_held.Remove(instanceId))
                {
                    Monitor.PulseAll(_lock);
                }
            }
        }

        public bool AsksOutsideLock => t_pass == this;

        internal void Stop()
        {
            lock (_lock)
            {
                _stopped = true;
                Monitor.PulseAll(_lock);
            }
        }

        internal bool Join(int timeoutMs)
        {
            Thread? thread;
            lock (_lock)
            {
                thread = _thread;
            }
            return thread == null || thread == Thread.CurrentThread || thread.Join(timeoutMs);
        }

        private void StartOver(Refusal refusal, string state)
        {
            refusal.State = state;
            refusal.Step = 0;
            // A changed state restarts the schedule from its first, shortest step.
            refusal.Due = _calls.Now() + ScheduleMs[0];
        }

        private void Begin()
        {
            try
            {
                var start = _calls.Start;
                if (start != null)
                {
                    // With a test Start hook, _thread stays null, so Join returns true at once.
                    start(Run);
                    return;
                }

                var thread = new Thread(Run)
                {
                    IsBackground = true,
                    Name = "HIDMaestro refusal retry",
                    Priority = ThreadPriority.BelowNormal,
                };
                thread.Start();
                lock (_lock)
                {
                    _thread = thread;
                }
            }
            catch (Exception ex)
            {
                // Clearing _running lets the next refusal try to start the thread again.
                lock (_lock)
                {
                    _running = false;
                }
                DeviceOrchestrator.LogDiag("    the retry of refused removals did not start: " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        private void Run()
        {
            try
            {
                Loop();
            }
            catch (Exception ex)
            {
                lock (_lock)
                {
                    _running = false;
                }
                DeviceOrchestrator.LogDiag("    the retry of refused removals stopped: " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        private void Loop()
        {
            lock (_lock)
            {
                _nextRead = _calls.Now() + ScheduleMs[0];
            }

            while (true)
            {
                var due = new List<string>();
                lock (_lock)
                {
                    // The thread ends once nothing is held; a later refusal starts a new one
                    // through Refused.
                    if (_stopped || ProcessExitSignal.Raised || _held.Count == 0)
                    {
                        _running = false;
                        return;
                    }

                    long now = _calls.Now();
                    // Min over _held cannot see an empty set, because the Count == 0 check above
                    // ends the loop first. The state reread shares the same wake-up as the
                    // retries.
                    long next = Math.Min(_nextRead, _held.Values.Min(r => r.Due));
                    if (next > now)
                    {
                        // Clamped so a far-off due time does not overflow the int wait.
                        int waitMs = (int)Math.Min(next - now, int.MaxValue);
                        var wait = _calls.Wait;
                        if (wait != null)
                        {
                            wait(waitMs);
                        }
                        else
                        {
                            Monitor.Wait(_lock, waitMs);
                        }
                        // Any wake-up rechecks everything: a timeout, or a pulse from Refused,
                        // Removed or Stop.
                        continue;
                    }

                    // The devnodes' states are read again on the first step
                    // of the schedule; a devnode that is gone is forgotten.
                    if (now >= _nextRead)
                    {
                        // _held is copied before it is iterated, because entries for vanished
                        // devnodes are removed during the loop.
                        ReadStates();
                        _nextRead = now + ScheduleMs[0];
                    }

                    foreach (var (id, refusal) in _held)
                    {
                        if (refusal.Due <= now)
                        {
                            // The step is capped at the last entry. Example: refused at 0, due at
                            // 5 000; retried at 5 000 and due at 35 000; then at 155 000; then at
                            // 755 000; then every 600 000 ms after that.
                            refusal.Step = Math.Min(refusal.Step + 1, ScheduleMs.Length - 1);
                            refusal.Due = now + ScheduleMs[refusal.Step];
                            due.Add(id);
                        }
                    }
                    // The ids in _asking make Leaves return false for this thread's own removals,
                    // so the pass removes them and is not sent back to itself.
                    _asking.UnionWith(due);
                }

                if (due.Count == 0)
                {
                    continue;
                }

                try
                {
                    Pass(due);
                }
                catch (Exception ex)
                {
                    DeviceOrchestrator.LogDiag($"    the retry of {string.Join(", ", due)} threw {ex.GetType().Name}: {ex.Message}");
                }
                finally
                {
                    lock (_lock)
                    {
                        // Cleared in a finally, so a pass that throws never leaves ids exempt from
                        // Leaves.
                        _asking.Clear();
                    }
                }
            }
        }

        private void ReadStates()
        {
            foreach (var (id, refusal) in _held.ToList())
            {
                var state = DeviceManager.DevnodeState(id);
                if (state == null)
                {
                    _held.Remove(id);
                }
                else if (state != refusal.State)
                {
                    StartOver(refusal, state);
                }
            }
        }

        // One retry of the due devnodes: the dead owners' groups that still
        // list them are removed again, and a dead record goes once all of its
        // groups are settled.
        private void Pass(List<string> due)
        {
            DeviceOrchestrator.LogDiag("    retry of refused removals: " + string.Join(", ", due));
            var census = _calls.Census();
            var groups = census.Devices
                .Where(g => (g.Owner == OwnerCensus.Owner.Dead || g.Owner == OwnerCensus.Owner.DeadLegacy)
                    && g.InstanceIds.Any(id => due.Contains(id, StringComparer.OrdinalIgnoreCase)))
                .ToList();

            lock (_lock)
            {
                foreach (var id in due)
                {
                    // A due devnode that no dead owner's group lists any more is forgotten. Its
                    // owner is live again or its devnode is gone.
                    if (!groups.Any(g => g.InstanceIds.Contains(id, StringComparer.OrdinalIgnoreCase)))
                    {
                        _held.Remove(id);
                    }
                }
            }

            if (groups.Count == 0)
            {
                return;
            }

            var liveIndices = new HashSet<int>(census.Devices
                .Where(d => !groups.Contains(d) && d.ControllerIndex >= 0)
                .Select(d => d.ControllerIndex));
            foreach (var record in census.Records)
            {
                if (!record.Live)
                {
                    continue;
                }
                foreach (var controller in record.Controllers)
                {
                    liveIndices.Add(controller.TransportIndex);
                }
            }

            var claims = new GroupClaims();
            var settled = new List<OwnerCensus.DeviceGroup>();
            // Set before the removals, so Leaves and AsksOutsideLock see this thread as the
            // retry's own pass. It is reset in the finally even when a removal throws.
            t_pass = this;
            try
            {
                var targets = new List<OwnerCensus.DeviceGroup>();
                foreach (var group in groups)
                {
                    if (claims.TryHold(group))
                    {
                        targets.Add(group);
                    }
                    else
                    {
                        DeviceOrchestrator.LogDiag($"    retry skipped {group.Key} index {group.ControllerIndex}: a running program holds it now");
                    }
                }

                if (targets.Count == 0)
                {
                    return;
                }

                DeviceOrchestrator.SignalStopEvents(new HashSet<int>(
                    targets.Where(t => t.ControllerIndex >= 0).Select(t => t.ControllerIndex)));

                RemoveGroups(targets, group =>
                {
                    // Passing this retry as the refusal memory means a removal refused again is
                    // recorded again and stays on the schedule.
                    if (ReclaimGroup(group, liveIndices, this))
                    {
                        settled.Add(group);
                    }
                });
            }
            finally
            {
                t_pass = null;
                claims.ReleaseAll();
            }

            var usbipView = new UsbipBackend.SweepView();
            foreach (var record in census.DeadRecords)
            {
                // A dead record goes only if this pass settled at least one of its groups and no
                // group of that record is left unsettled. A record with an unsettled group stays
                // for a later pass.
                if (!settled.Any(g => g.Record?.OwnerId == record.OwnerId)
                    || census.Devices.Any(g => g.Record?.OwnerId == record.OwnerId && !settled.Contains(g)))
                {
                    continue;
                }

                var detached = true;
                foreach (var controller in record.Controllers)
                {
                    if (string.Equals(controller.Backend, "usbip", StringComparison.OrdinalIgnoreCase))
                    {
                        detached &= UsbipBackend.DetachDeadImport(record.UsbipPort, controller.TransportIndex, usbipView);
                    }
                }
                if (detached)
                {
                    _calls.DeleteRecord(record.OwnerId);
                }
            }
        }

        /// <summary>
        /// Step indexes ScheduleMs, and Due is in the units of RetryCalls.Now.
        /// </summary>
        private sealed class Refusal
        {
            public int Step;
            public long Due;
            public string State = "";
        }
    }
}
