using System;
using System.Threading;
using System.Threading.Tasks;

namespace PadForge.Common.Input;

/// <summary>
/// What a native API switch costs MIDI: releasing MIDI and its inputs for an
/// external runtime uninstall, and tracking an installer whose outcome is
/// unknown.
///
/// The release and the switch are separate steps. RunInstall switches the
/// API after the installer exits; RunUninstall releases and shuts inputs
/// down before the uninstaller starts, then ends the hold once it is done.
/// </summary>
internal static class MidiRuntimeSwitch
{
    /// <summary>Upper bound on each wait for a release to finish.</summary>
    internal static int ReleaseTimeoutMs = 60_000;

    /// <summary>The newest release; a new one waits for it to finish before it starts.</summary>
    private static readonly object s_newestLock = new();
    /// <summary>
    /// Read and replaced only under s_newestLock.
    /// </summary>
    private static Release s_newest;

    /// <summary>The release whose shutdownInputs runs on this thread, or null.</summary>
    [ThreadStatic]
    private static Release t_closingInputs;

    /// <summary>Uninstallers that have started and not yet exited. A counter, so that one uninstall cannot
    /// clear another's count.</summary>
    private static int s_uninstallersRunning;

    /// <summary>
    /// Milliseconds from a monotonic clock, unless a test clock is set.
    /// </summary>
    private static long NowMs => TickSeam?.Invoke() ?? Environment.TickCount64;

    /// <summary>
    /// Releases MIDI for one uninstall, or reports that it could not:
    /// shutdownInputs takes the inputs down once MIDI is released;
    /// resumeInputs puts them back when the wait is given up. Returns false
    /// when the release did not finish in time.
    /// </summary>
    internal static bool ReleaseForUninstall(Action shutdownInputs, Action resumeInputs, out MidiUninstallHold hold)
    {
        hold = MidiUninstallHold.None;
        // Each wait phase gets its own full timeout. At the default, a caller can block up to
        // 120000 ms: 60000 for an earlier release and 60000 for its own.
        var deadline = NowMs + ReleaseTimeoutMs;

        // Serialized releases: a new one waits for the earlier one to finish,
        // bounded by the same timeout.
        Release mine;
        while (true)
        {
            Release earlier;
            lock (s_newestLock)
            {
                earlier = s_newest;
                // The check and the replacement happen in one lock, so two callers cannot both
                // start a release.
                if (earlier == null || earlier.Done.IsSet)
                {
                    mine = new Release();
                    s_newest = mine;
                    var started = mine;
                    _ = Task.Run(() => Work(started, shutdownInputs, resumeInputs));
                    break;
                }
            }

            MidiVirtualController.SyncPointForTest?.Invoke("release-waits-for-earlier");
            // Once the earlier release finishes, the loop checks again, since another caller may
            // have become the newest in the meantime.
            if (!earlier.Done.Wait(Remaining(deadline)))
            {
                // Gave up on the earlier release: ask for a service restart
                // if its worker looks stuck.
                AskForServiceRestart(earlier);
                return false;
            }
        }

        deadline = NowMs + ReleaseTimeoutMs;
        MidiVirtualController.SyncPointForTest?.Invoke("release-waits");
        if (!mine.Done.Wait(Remaining(deadline)))
        {
            // Give up the wait, not the release — under this release's lock,
            // so a worker that already finished is not abandoned. Inputs that
            // already went down go back up.
            lock (mine)
            {
                // A worker that finished between the timeout and this lock keeps its result. The
                // code below then returns its hold as success.
                if (!mine.Finished)
                {
                    mine.Abandoned = true;
                    // InputsDown is set only once MIDI itself was released, so only inputs that
                    // actually went down are resumed.
                    if (mine.InputsDown)
                    {
                        try { resumeInputs?.Invoke(); } catch { }
                    }
                }
            }
            if (mine.Abandoned)
            {
                AskForServiceRestart(mine);
                return false;
            }
        }
        lock (mine)
        {
            hold = mine.Hold;
        }
        return true;
    }

    /// <summary>
    /// A deadline already passed gives 0, so Wait returns at once. The cast cannot overflow.
    /// </summary>
    private static int Remaining(long deadline) =>
        (int)Math.Clamp(deadline - NowMs, 0, int.MaxValue);

    internal static bool ReleaseInFlight
    {
        get
        {
            lock (s_newestLock) { return s_newest != null && !s_newest.Done.IsSet; }
        }
    }

    // The body of the release for one uninstall. One in flight at a time
    // (the worker runs under s_releaseLock below); if the caller gives up first the hold may be backed out
    // before it completes, and the inputs go straight back up.
    private sealed class Release
    {
        public readonly ManualResetEventSlim Done = new(false);
        // Under the release's lock.
        public bool Finished;
        public bool Abandoned;
        public MidiUninstallHold Hold;
        /// <summary>
        /// Both flags are read without the lock by threads that gave up waiting.
        /// </summary>
        public volatile bool InputsDown;
        // True while the worker runs shutdownInputs.
        public volatile bool InTeardown;
        /// <summary>
        /// Ticks when the worker took the release lock, not when it merely
        /// entered the release queue; 0 until then.
        /// </summary>
        public long WorkBeganMs;
    }

    private static bool GaveUp(Release release)
    {
        lock (release)
        {
            return release.Abandoned;
        }
    }

    internal static bool CallerGaveUp
    {
        // True only on the worker thread while it runs shutdownInputs, and only if that caller has
        // since given up.
        get { var r = t_closingInputs; return r != null && GaveUp(r); }
    }

    private static readonly object s_releaseLock = new();

    // ---------------- uninstall ----------------

    private static void Work(Release mine, Action shutdownInputs, Action resumeInputs)
    {
        MidiVirtualController.SyncPointForTest?.Invoke("release-worker");
        lock (s_releaseLock)
        {
            // Max(1, …) keeps 0 free to mean "not begun", even if the clock reads 0.
            Interlocked.Exchange(ref mine.WorkBeganMs, Math.Max(1, NowMs));
            MidiUninstallHold result = MidiUninstallHold.None;
            try
            {
                // A release abandoned while queued does no work and publishes None.
                if (!GaveUp(mine))
                {
                    var hold = MidiVirtualController.TryHoldWithoutRelease();
                    // Any outcome other than Released is published as the hold, and the inputs
                    // stay up.
                    if (hold != MidiUninstallHold.Released)
                    {
                        result = hold;
                    }
                    else if (!GaveUp(mine))
                    {
                        // Inputs go down before the uninstaller runs: only
                        // once MIDI itself is released, and only when the
                        // caller has not already given up, by which point
                        // the resume has put the inputs back.
                        mine.InputsDown = true;
                        mine.InTeardown = true;
                        result = MidiUninstallHold.Released;
                        t_closingInputs = mine;
                        try
                        {
                            shutdownInputs?.Invoke();
                        }
                        finally
                        {
                            t_closingInputs = null;
                            mine.InTeardown = false;
                            // Runs even when shutdownInputs throws.
                            MidiVirtualController.SuppressForUninstall();
                        }
                    }
                }
            }
            catch { }
            finally
            {
                // Publish under the release's lock; an abandoned release is
                // ended here, since no caller is waiting for its hold.
                bool abandoned;
                lock (mine)
                {
                    mine.Hold = result;
                    mine.Finished = true;
                    abandoned = mine.Abandoned;
                }
                // No caller will end an abandoned hold, so the worker ends it. EndUninstall takes
                // s_releaseLock again, which Monitor allows on the same thread.
                if (abandoned)
                    EndUninstall(result, resumeInputs);
                // Set last, so a waiter that wakes finds Hold and Finished already published.
                mine.Done.Set();
            }
        }
    }

    /// <summary>
    /// The wait on a release ran out. Asks for a service restart only when
    /// the worker has been at its work for a full connect timeout, so a
    /// worker that is merely queued is not reported.
    /// </summary>
    private static void AskForServiceRestart(Release waitedOn)
    {
        var since = Interlocked.Read(ref waitedOn.WorkBeganMs);
        // 0 means the worker is still queued behind s_releaseLock.
        if (since == 0 || NowMs - since < MidiVirtualController.ConnectTimeoutMs)
            return;
        // A hang the probe already reports is not restarted again here,
        // unless the worker is inside shutdownInputs.
        if (!waitedOn.InTeardown && MidiVirtualController.ProbeHung)
            return;
        MidiVirtualController.SyncPointForTest?.Invoke("release-asks-for-restart");
        _ = Task.Run(() => MidiVirtualController.RestartService("the MIDI release for an uninstall did not finish", false));
    }

    /// <summary>
    /// Drop the hold taken by ReleaseForUninstall and resume the inputs when
    /// the hold says so. Must bracket the uninstaller the release was taken
    /// for.
    /// </summary>
    internal static void EndUninstall(MidiUninstallHold hold, Action resumeInputs)
    {
        MidiVirtualController.SyncPointForTest?.Invoke("end-before-release-lock");
        // Serialized with Work, so an abandoned release still in flight
        // finishes first.
        lock (s_releaseLock)
        {
            MidiVirtualController.SyncPointForTest?.Invoke("end-in-release-lock");
            try
            {
                // The inputs are resumed only when ending the hold says so.
                if (MidiVirtualController.EndUninstallHold(hold))
                    resumeInputs?.Invoke();
            }
            catch { }
        }
    }

    /// <summary>
    /// Ends the uninstall hold once the uninstaller has exited, then refreshes.
    /// Runs off the calling thread.
    /// </summary>
    internal static Task LiftWhenExited(Task exited, MidiUninstallHold hold, Action resumeInputs, Action refresh)
    {
        // A null task counts as already exited, so the hold ends at once.
        exited ??= Task.CompletedTask;
        // The default scheduler keeps the continuation off any scheduler current on the calling
        // thread.
        return exited.ContinueWith(_ =>
        {
            EndUninstall(hold, resumeInputs);
            try { refresh?.Invoke(); }
            catch { }
        }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
    }

    /// <summary>True while an uninstaller started by RunUninstall has not exited.</summary>
    internal static bool UninstallerRunning => Volatile.Read(ref s_uninstallersRunning) != 0;

    /// <summary>
    /// The external driver installer's outcome: runs the install, then
    /// switches the API. An install whose outcome is unknown is marked
    /// pending instead and its failure rethrown.
    /// </summary>
    internal static void RunInstall(Action install, Action switchApi)
    {
        try
        {
            install();
        }
        catch (InstallerFailedException ex) when (ex.OutcomeUnknown)
        {
            // The installer may or may not have run in full: mark it pending
            // so a later Start can still take the switch.
            MarkInstallPending();
            // The switch is not taken. The caller still sees the failure.
            throw;
        }
        // A known outcome clears any earlier pending install before the switch.
        ClearPendingInstall();
        switchApi?.Invoke();
    }

    /// <summary>
    /// The external runtime uninstaller. Releases MIDI (shutting the inputs
    /// down), runs the uninstaller, then ends the hold — at once, or once a
    /// still-running uninstaller has exited. Throws DriverCheckException when
    /// MIDI could not be released in time.
    /// </summary>
    internal static void RunUninstall(
        Func<(bool Attempted, Task Exited)> uninstall,
        Action shutdownInputs,
        Action resumeInputs,
        Action refresh)
    {
        ClearPendingInstall();
        if (!ReleaseForUninstall(shutdownInputs, resumeInputs, out var hold))
        {
            // A classic driver that did not answer is reported apart from a plain timeout.
            if (MidiVirtualController.ProbeHungInDriver)
                throw new DriverCheckException(DriverCheckFailure.MidiReleaseTimedOutOnDriver,
                    "A classic MIDI driver did not answer, so MIDI was not released and the runtime's uninstaller was not started.");
            throw new DriverCheckException(DriverCheckFailure.MidiReleaseTimedOut,
                "MIDI was not released in time, so the runtime's uninstaller was not started.");
        }
        // Counted from here until the uninstaller has exited.
        Interlocked.Increment(ref s_uninstallersRunning);
        // False by default, so if uninstall throws, the finally takes the first branch: the count
        // drops and the hold ends before the exception propagates.
        var started = false;
        Task exited = null;
        try
        {
            (started, exited) = uninstall();
        }
        finally
        {
            if (!started)
            {
                Interlocked.Decrement(ref s_uninstallersRunning);
                EndUninstall(hold, resumeInputs);
            }
            else
            {
                // The uninstaller is still running: the hold comes back only
                // once it has exited, off this thread.
                LiftWhenExited((exited ?? Task.CompletedTask).ContinueWith(_ => Interlocked.Decrement(ref s_uninstallersRunning),
                    CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default), hold, resumeInputs, refresh);
            }
        }
    }

    // ---------------- Install pending outcome ----------------

    /// <summary>Environment.TickCount64 when an install with an unknown outcome was marked; 0 while none is
    /// outstanding.</summary>
    private static long s_pendingInstallSinceMs;

    /// <summary>How long a pending install is waited on before it is dropped.</summary>
    internal const long PendingInstallWatchMs = 30 * 60 * 1000;

    /// <summary>
    /// Max(1, …) keeps 0 meaning "none outstanding".
    /// </summary>
    internal static void MarkInstallPending() =>
        Interlocked.Exchange(ref s_pendingInstallSinceMs, Math.Max(1, Environment.TickCount64));

    internal static bool InstallPending => Interlocked.Read(ref s_pendingInstallSinceMs) != 0;

    /// <summary>Returns true once per pending install when the switch is due; an expired pending install is
    /// dropped, and a switch that is refused leaves it pending.</summary>
    internal static bool TakePendingSwitch(bool runtimeInstalled, MidiApiKind engineActive, bool heldForUninstall)
    {
        var since = Interlocked.Read(ref s_pendingInstallSinceMs);
        if (since == 0) return false;
        // For example, marked at 1000 ms: from 1801001 ms on, it has expired.
        if (Environment.TickCount64 - since > PendingInstallWatchMs)
        {
            // Waited too long: drop this pending install, unless a newer one replaced it.
            Interlocked.CompareExchange(ref s_pendingInstallSinceMs, 0, since);
            return false;
        }
        if (!MidiApiSelection.SwitchAfterPendingInstall(true, runtimeInstalled, engineActive, heldForUninstall))
            return false;
        // Only one caller can take the switch for a given mark. A mark cleared or replaced
        // meanwhile returns false.
        return Interlocked.CompareExchange(ref s_pendingInstallSinceMs, 0, since) == since;
    }

    internal static void ClearPendingInstall() => Interlocked.Exchange(ref s_pendingInstallSinceMs, 0);

    /// <summary>
    /// Test-only reset of the clock seam, the serialized-release chain, the
    /// uninstaller count and the pending install.
    /// </summary>
    internal static void ResetForTest()
    {
        // A clock seam de-anchors across a test class boundary without this.
        TickSeam = null;
        lock (s_newestLock)
        {
            s_newest = null;
        }
        Interlocked.Exchange(ref s_uninstallersRunning, 0);
        ClearPendingInstall();
    }

    /// <summary>Test clock seam: NowMs reads this when set.</summary>
    internal static Func<long> TickSeam;
}
