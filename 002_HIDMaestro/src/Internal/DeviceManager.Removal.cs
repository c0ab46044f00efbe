using System.Diagnostics;
using System.Runtime.InteropServices;

namespace HIDMaestro.Internal;

internal static partial class DeviceManager
{
    /// <summary>Remembers removals refused for a devnode's state, and takes a removal over from
    /// its caller while it retries it (see OwnerSweep.RefusalRetry).</summary>
    internal interface IRefusalMemory
    {
        /// <summary>True when the memory is retrying the devnode, so this caller leaves it alone.</summary>
        bool Leaves(string instanceId, string state);
        /// <summary>A removal of the devnode was refused in <paramref name="state"/>.</summary>
        void Refused(string instanceId, string? state);
        /// <summary>The devnode is gone.</summary>
        void Removed(string instanceId);
        /// <summary>True when the memory is asked from a thread that must not hold the PnP lock while asking.</summary>
        bool AsksOutsideLock { get; }
    }

    /// <summary>The PnP lock was held by another caller past the bound this take was given.</summary>
    internal sealed class PnpLockBusyException(string message) : Exception(message);

    /// <summary>A hold of the machine-wide PnP lock, which every HIDMaestro removal and create
    /// takes so no two of them change the device tree at once. Dispose on the thread that took it.</summary>
    internal sealed class PnpLockHold(Mutex mutex) : IDisposable
    {
        public void Dispose()
        {
            try { mutex.ReleaseMutex(); }
            finally { mutex.Dispose(); }
        }
    }

    /// <summary>Set during a process exit: claims whose removal did not settle are kept for the next sweep.</summary>
    internal static volatile bool KeepUnsettledClaims;

    /// <summary>A test's source of phantom instance ids, in place of the device tree; null reads the tree.</summary>
    internal static Func<IEnumerable<string>>? PhantomSource;

    private static long s_removalsLeftHere;

    /// <summary>How many removals this process left to a refusal retry instead of making them.</summary>
    internal static long RemovalsLeftHere => Interlocked.Read(ref s_removalsLeftHere);

    [ThreadStatic] private static int t_lockBoundMs;

    /// <summary>The wait for the PnP lock when no bound is set.</summary>
    private const int DefaultLockWaitMs = 120_000;

    /// <summary>Bounds every PnP lock wait on this thread by <paramref name="ms"/> until disposed.</summary>
    internal static IDisposable BoundPnpLockWaits(int ms)
    {
        int saved = t_lockBoundMs;
        t_lockBoundMs = Math.Max(1, ms);
        return new Restore(() => t_lockBoundMs = saved);
    }

    private sealed class Restore(Action undo) : IDisposable
    {
        public void Dispose() => undo();
    }

    /// <summary>Takes the PnP lock within <paramref name="ms"/>, or returns null; <paramref name="waitedTicks"/>
    /// is the Stopwatch time spent waiting.</summary>
    internal static PnpLockHold? TryHoldPnpLock(int ms, out long waitedTicks)
    {
        long start = Stopwatch.GetTimestamp();
        var mutex = new Mutex(false, AdminNamespace.Name("Pnp"));
        bool owned;
        try { owned = mutex.WaitOne(ms); }
        catch (AbandonedMutexException) { owned = true; }
        waitedTicks = Stopwatch.GetTimestamp() - start;
        if (owned) return new PnpLockHold(mutex);
        mutex.Dispose();
        return null;
    }

    private static PnpLockHold HoldPnpLock()
    {
        int bound = t_lockBoundMs > 0 ? t_lockBoundMs : TimeoutScale.Apply(DefaultLockWaitMs);
        return TryHoldPnpLock(bound, out _) ?? throw new PnpLockBusyException($"The PnP lock was held past {bound} ms.");
    }

    /// <summary>The devnode's state as text ("started", "not started", "problem N", "not present"),
    /// or null when the tree no longer knows it.</summary>
    internal static string? DevnodeState(string instanceId)
    {
        if (!OperatingSystem.IsWindows()) return null;
        if (CM_Locate_DevNodeW(out uint node, instanceId, CM_LOCATE_DEVNODE_NORMAL) != 0)
            return CM_Locate_DevNodeW(out _, instanceId, CM_LOCATE_DEVNODE_PHANTOM) == 0 ? "not present" : null;
        if (CM_Get_DevNode_Status(out uint status, out uint problem, node, 0) != 0) return "unknown";
        if ((status & DN_HAS_PROBLEM) != 0) return "problem " + problem;
        return (status & DN_STARTED) != 0 ? "started" : "not started";
    }

    /// <summary>Whether removing the devnode leaves its record behind: a software device's record
    /// stays with its enumerator, so its removal is confirmed by the devnode leaving the present tree.</summary>
    internal static bool KeepsRecord(string instanceId) =>
        instanceId.StartsWith("SWD\\", StringComparison.OrdinalIgnoreCase);

    /// <summary>Waits up to <paramref name="ms"/> for the devnode's removal to complete. With
    /// <paramref name="ignoreMissing"/> the removal uninstalls the record, so it is complete once the
    /// tree no longer knows the devnode (also when that was so before the wait began); without, the
    /// record stays and the devnode leaving the present tree completes it.</summary>
    internal static bool WaitRemovalComplete(string instanceId, bool ignoreMissing, int ms)
    {
        if (!OperatingSystem.IsWindows()) return true;
        var clock = Stopwatch.StartNew();
        while (true)
        {
            bool present = CM_Locate_DevNodeW(out _, instanceId, CM_LOCATE_DEVNODE_NORMAL) == 0;
            bool recorded = CM_Locate_DevNodeW(out _, instanceId, CM_LOCATE_DEVNODE_PHANTOM) == 0;
            if (ignoreMissing ? !recorded : !present)
                return true;
            if (clock.ElapsedMilliseconds >= ms) return false;
            Thread.Sleep(50);
        }
    }

    /// <summary>
    /// Removes one devnode and its subtree. <paramref name="controlled"/>, when given, first asks
    /// the device's driver for a surprise removal; otherwise, or when it declines, PnP queries and
    /// removes the subtree. A refused query is reported to <paramref name="refusals"/>, which may
    /// take the removal over. With <paramref name="uninstall"/> the record is uninstalled as well;
    /// with <paramref name="disableFirst"/> a refused query is not retried here.
    /// </summary>
    internal static void RemoveDevice(string instanceId, int timeoutMs, bool disableFirst, bool uninstall,
        Func<bool>? controlled, IRefusalMemory? refusals)
    {
        if (!OperatingSystem.IsWindows()) return;
        string state = DevnodeState(instanceId) ?? "gone";
        if (state == "gone") { refusals?.Removed(instanceId); return; }
        if (refusals != null && refusals.AsksOutsideLock && refusals.Leaves(instanceId, state))
        {
            Interlocked.Increment(ref s_removalsLeftHere);
            return;
        }
        using (HoldPnpLock())
        {
            if (refusals != null && !refusals.AsksOutsideLock && refusals.Leaves(instanceId, state))
            {
                Interlocked.Increment(ref s_removalsLeftHere);
                return;
            }
            if (controlled != null && controlled() && WaitRemovalComplete(instanceId, true, timeoutMs))
            {
                refusals?.Removed(instanceId);
                return;
            }
            uint locate = CM_Locate_DevNodeW(out uint node, instanceId, CM_LOCATE_DEVNODE_NORMAL) == 0
                ? 0 : CM_Locate_DevNodeW(out node, instanceId, CM_LOCATE_DEVNODE_PHANTOM);
            if (locate != 0) { refusals?.Removed(instanceId); return; }
            if (state != "not present" && QueryAndRemove(node) is { } veto)
            {
                DeviceOrchestrator.LogDiag($"    removal of {instanceId} refused: {veto}");
                refusals?.Refused(instanceId, state);
                return;
            }
            if (uninstall)
                CM_Uninstall_DevNode(node, 0);
        }
        refusals?.Removed(instanceId);
    }

    /// <summary>Query-removes a subtree; null when it was removed, else the veto.</summary>
    private static unsafe string? QueryAndRemove(uint node)
    {
        char* veto = stackalloc char[MaxPath];
        uint result = CM_Query_And_Remove_SubTreeW(node, out int vetoType, veto, MaxPath, CM_REMOVE_NO_RESTART);
        return result == 0 ? null : $"CR {result}, veto {vetoType} {new string(veto)}";
    }

    /// <summary>Removes the HID children of HIDMaestro parents that no longer have their parent;
    /// fills <paramref name="removed"/> with each one it removed.</summary>
    internal static void RemoveOrphanHidChildren(List<string> removed)
    {
        if (!OperatingSystem.IsWindows()) return;
        var ids = AllInstanceIds();
        using (HoldPnpLock())
        {
            foreach (string id in ids)
            {
                string[] parts = id.Split('\\');
                if (parts.Length < 3 || !parts[0].Equals("HID", StringComparison.OrdinalIgnoreCase)
                    || !PresentationPlan.IsHidChildEnumerator(parts[1]) || DevnodeState(id) != "not present")
                    continue;
                if (CM_Locate_DevNodeW(out uint node, id, CM_LOCATE_DEVNODE_PHANTOM) == 0 && CM_Uninstall_DevNode(node, 0) == 0)
                    removed.Add(id);
            }
        }
    }

    /// <summary>
    /// Uninstalls the phantoms HIDMaestro devices left (parents and HID children no longer
    /// present), each behind the PnP lock <paramref name="takeLock"/> gives and confirmed by
    /// <paramref name="wait"/>, until <paramref name="stop"/> says the process is leaving.
    /// Returns how many were uninstalled.
    /// </summary>
    internal static int RemoveAccumulatedHmPhantoms(Func<string, bool> wait, Func<bool> stop,
        Func<PnpLockHold?> takeLock, IRefusalMemory? refusals)
    {
        IEnumerable<string> source = PhantomSource?.Invoke() ?? (OperatingSystem.IsWindows()
            ? AllInstanceIds().Where(id => (IsHmParent(id) || IsHmChild(id)) && DevnodeState(id) == "not present")
            : []);
        int removed = 0;
        foreach (string id in source.ToList())
        {
            if (stop()) break;
            using (var hold = takeLock())
            {
                if (hold == null) break;
                if (OperatingSystem.IsWindows()
                    && (CM_Locate_DevNodeW(out uint node, id, CM_LOCATE_DEVNODE_PHANTOM) != 0 || CM_Uninstall_DevNode(node, 0) != 0))
                    continue;
            }
            refusals?.Removed(id);
            if (wait(id)) removed++;
        }
        return removed;
    }

    private static bool IsHmChild(string instanceId)
    {
        string[] parts = instanceId.Split('\\');
        return parts.Length >= 3 && parts[0].Equals("HID", StringComparison.OrdinalIgnoreCase)
            && PresentationPlan.IsHidChildEnumerator(parts[1]);
    }

    private const int MaxPath = 260;
    private const uint DN_STARTED = 0x00000008;
    private const uint DN_HAS_PROBLEM = 0x00000400;
    private const uint CM_REMOVE_NO_RESTART = 0x00000002;

    [LibraryImport("cfgmgr32.dll")]
    private static partial uint CM_Get_DevNode_Status(out uint status, out uint problem, uint devInst, uint flags);

    [LibraryImport("cfgmgr32.dll")]
    private static unsafe partial uint CM_Query_And_Remove_SubTreeW(uint devInst, out int vetoType, char* vetoName, uint nameLength, uint flags);

    [LibraryImport("cfgmgr32.dll")]
    private static partial uint CM_Uninstall_DevNode(uint devInst, uint flags);
}
