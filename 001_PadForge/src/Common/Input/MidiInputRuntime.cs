using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PadForge.Common.Input
{
    /// <summary>
    /// Process-lifetime MIDI input session, shared by every connection test
    /// and every engine instance.
    /// </summary>
    internal static class MidiInputRuntime
    {
        // The session under the lock so a ResetSession cannot slip between the
        // two halves and return one being torn down.
        private static readonly object _lock = new();
        /// <summary>
        /// Volatile so the lock-free read in the getter sees a session published inside the lock by
        /// another thread.
        /// </summary>
        private static volatile IMidiInputSession _session;

        /// <summary>
        /// Bounded wait, in ms, for the background create. Whatever is left of the connect window
        /// after it is waited out by RestartIfStillPending.
        /// </summary>
        internal static int SessionTimeoutMs = 3000;

        /// <summary>
        /// The process-wide input session, or null when it could not be created.
        /// </summary>
        public static IMidiInputSession Session
        {
            get
            {
                // The common call: already created. A plain read, no work.
                if (_session != null)
                {
                    return _session;
                }
                // No MIDI API available: nothing to talk to.
                if (!MidiVirtualController.IsAvailable())
                {
                    return null;
                }
                IMidiBackend backend = MidiVirtualController.Backend;
                if (backend == null)
                {
                    return null;
                }
                // Checked again under the lock, so two callers that both missed the fast path
                // create only one session.
                lock (_lock)
                {
                    if (_session != null)
                    {
                        return _session;
                    }
                    // The session-creation call blocks until the service is
                    // connected to, so it must not run inline: a service that
                    // is running but never answers would stall the caller here.
                    // Create on a background task and wait a bounded time. The
                    // wait is a ManualResetEventSlim; the backend calls run on
                    // the task's thread unchanged.
                    IMidiInputSession created = null;
                    // One claim between the bounded wait and the task: a
                    // session that completes after the wait has given up is
                    // disposed by the task.
                    int claim = 0;
                    var done = new ManualResetEventSlim(false);
                    Task.Run(() =>
                    {
                        try { created = backend.CreateInputSession("PadForge MIDI Input"); }
                        catch { /* ignored — created stays null */ }
                        finally
                        {
                            // The claim goes to whichever side gets there first. If the wait
                            // already gave up (claim 2), nobody will store this session, so the
                            // task disposes it here.
                            if (Interlocked.CompareExchange(ref claim, 1, 0) != 0)
                                try { created?.Dispose(); } catch { }
                            done.Set();
                        }
                    });
                    // The legacy flag is passed to the restart after a timeout. A null result from
                    // a legacy backend triggers no restart.
                    bool legacyCall = backend is MidiBackendLegacy;
                    // The wait gives up only if it wins the claim. If the task finished just after
                    // the timeout (claim 1), its result is used as if it had arrived in time.
                    if (!done.Wait(SessionTimeoutMs) && Interlocked.CompareExchange(ref claim, 2, 0) == 0)
                    {
                        // Gave up on the create: restart the service later if it is still pending then.
                        _ = RestartIfStillPending(done, SessionTimeoutMs, legacyCall, "MIDI input could not get a session");
                        return null;
                    }
                    if (created == null && !legacyCall)
                    {
                        // This returns null to the caller; the next read of Session tries again.
                        _ = Task.Run(() => MidiVirtualController.RestartService("MIDI input could not get a session", false));
                    }
                    // A null result is stored as well, which leaves _session null, so the next
                    // read of Session tries again.
                    _session = created;
                    return _session;
                }
            }
        }

        /// <summary>After a wait that gave up, waits out the rest of the connect window and restarts the service
        /// when the create is still pending by then.</summary>
        internal static Task RestartIfStillPending(ManualResetEventSlim done, int waitedMs, bool legacyCall, string trigger)
        {
            // For example, with a connect window of 10000 and 3000 already waited, the check runs
            // 7000 ms later. With a window no longer than the wait, it checks at once.
            var remainder = Math.Max(0, MidiVirtualController.ConnectTimeoutMs - waitedMs);
            return Task.Delay(remainder).ContinueWith(_ =>
            {
                try
                {
                    // Only a create still running after the whole connect window leads to a
                    // restart.
                    if (!done.IsSet)
                        MidiVirtualController.RestartService(trigger, legacyCall);
                }
                catch { }
            }, TaskScheduler.Default);
        }

        // ---------------- Helpers used by every caller ----------------

        /// <summary>
        /// Disconnects a connection off the calling thread, while a session
        /// exists. A null connection is a no-op.
        /// </summary>
        public static void Disconnect(IMidiInputConnection connection)
        {
            if (connection == null) return;
            // Runs on a pool thread, so a disconnect that blocks on the service does not stall the
            // caller.
            _ = Task.Run(() =>
            {
                try { if (_session != null) connection.Disconnect(); }
                catch { }
            });
        }

        /// <summary>
        /// Enumerates the backend's normal MIDI endpoints. Returns an empty
        /// list when no MIDI API is available.
        /// </summary>
        public static List<(string DeviceId, string Name)> EnumerateEndpoints(
            Action queryStarting = null)
        {
            // No API means no endpoints.
            if (!MidiVirtualController.IsAvailable())
                return new List<(string, string)>();
            try
            {
                IMidiBackend backend = MidiVirtualController.Backend;
                // queryStarting fires only when an enumeration actually runs.
                if (backend != null)
                {
                    if (queryStarting != null)
                        queryStarting();
                    // Any exception from the backend ends in the empty list below.
                    return backend.EnumerateNormalEndpoints();
                }
            }
            catch { }
            return new List<(string DeviceId, string Name)>();
        }

        // ---------------- Lifecycle ----------------

        public static void ResetSession()
        {
            IMidiInputSession old;
            // Taken and cleared under the lock, so Session cannot hand out the session being
            // disposed. The next read creates a new one.
            lock (_lock) { old = _session; _session = null; }
            if (old != null) _ = Task.Run(() => { try { old.Dispose(); } catch { } });
        }

        public static void Shutdown()
        {
            IMidiInputSession old;
            lock (_lock) { old = _session; _session = null; }
            // Disposed on the calling thread, unlike ResetSession.
            try { if (old != null) old.Dispose(); } catch { }
        }
    }
}
