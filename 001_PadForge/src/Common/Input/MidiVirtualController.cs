using System;
using System.Threading;
using System.Threading.Tasks;

namespace PadForge.Common.Input;

/// <summary>
/// The MIDI API the program runs on, for MIDI slots and MIDI inputs alike: which one is active,
/// the backend to reach it, and the hold a runtime uninstall puts on it. The API is probed once,
/// on first use: the probe enumerates the API's inputs, bounded by <see cref="ConnectTimeoutMs"/>.
/// This build carries the classic Windows API only (the Windows MIDI Services SDK is not part of
/// it), so MIDI Services is never the active API here.
/// </summary>
internal static class MidiVirtualController
{
    private static readonly object s_lock = new();
    private static IMidiBackend? s_backend;
    private static MidiApiKind s_active;
    private static bool s_probed;
    private static volatile bool s_probeFailed, s_probeHung, s_probeHungInDriver;
    private static volatile bool s_held, s_suppressed;

    /// <summary>How long a connect to the MIDI API may take before it counts as hung.</summary>
    internal static int ConnectTimeoutMs = 10_000;

    /// <summary>Called at the named points of a release, for tests to order threads; null otherwise.</summary>
    internal static Action<string>? SyncPointForTest;

    /// <summary>The backend the probe chose (null on another system), for tests to replace.</summary>
    internal static Func<IMidiBackend?> BackendFactory = () => OperatingSystem.IsWindows() ? new MidiBackendLegacy() : null;

    /// <summary>The API in use, None before the probe, when it failed or while MIDI is held for an uninstall.</summary>
    internal static MidiApiKind ActiveApi
    {
        get { lock (s_lock) return s_active; }
    }

    /// <summary>The active API's backend, or null when there is none.</summary>
    internal static IMidiBackend? Backend
    {
        get { lock (s_lock) return s_active == MidiApiKind.None ? null : s_backend; }
    }

    internal static bool ProbeFailed => s_probeFailed;

    /// <summary>
    /// Why MIDI does not run, or null while it does: "UninstallHold" while held or suppressed
    /// for an uninstall, "ProbeHung" or "ProbeFailed" after the probe, "NoApi" when this system
    /// has no MIDI API, "NotProbed" before the probe.
    /// </summary>
    internal static string? NotRunningReason
    {
        get
        {
            if (s_held || s_suppressed) return "UninstallHold";
            if (s_probeHung) return "ProbeHung";
            if (s_probeFailed) return "ProbeFailed";
            lock (s_lock)
            {
                if (!s_probed) return "NotProbed";
                return s_active == MidiApiKind.None ? "NoApi" : null;
            }
        }
    }

    /// <summary>Why the in-box MIDI Services API failed to start: always null, as only the classic API is written (README).</summary>
    internal static string? InBoxActivationFailure => null;

    /// <summary>The probe did not return within the connect timeout.</summary>
    internal static bool ProbeHung => s_probeHung;

    /// <summary>The probe that hung was in a classic driver.</summary>
    internal static bool ProbeHungInDriver => s_probeHungInDriver;

    /// <summary>MIDI let go of the runtime for an uninstall and stays off it until the hold ends.</summary>
    internal static bool IsHeldForUninstall => s_held;

    /// <summary>MIDI stays off while an uninstall runs.</summary>
    internal static bool IsSuppressedForUninstall => s_suppressed;

    /// <summary>Whether a MIDI API can be used now; probes it the first time.</summary>
    internal static bool IsAvailable()
    {
        if (s_suppressed) return false;
        Probe();
        lock (s_lock) return s_active != MidiApiKind.None;
    }

    private static void Probe()
    {
        IMidiBackend? backend;
        lock (s_lock)
        {
            if (s_probed) return;
            s_probed = true;
            backend = BackendFactory();
            s_backend = backend;
        }
        if (backend == null) return;
        var probe = Task.Run(() => backend.EnumerateNormalEndpoints());
        bool finished;
        try { finished = probe.Wait(ConnectTimeoutMs); }
        catch (AggregateException ex)
        {
            s_probeFailed = true;
            PadForge.Engine.SdlDiagLog.WriteLine("MIDI: the probe failed: " + ex.InnerException?.Message);
            return;
        }
        if (!finished)
        {
            s_probeFailed = true;
            s_probeHung = true;
            s_probeHungInDriver = backend is MidiBackendLegacy;
            PadForge.Engine.SdlDiagLog.WriteLine("MIDI: the probe did not answer in time");
            return;
        }
        lock (s_lock) s_active = backend is MidiBackendLegacy ? MidiApiKind.Legacy : MidiApiKind.Services;
    }

    /// <summary>
    /// Lets go of the MIDI Services runtime for an uninstall without touching the inputs: Released
    /// when MIDI was on it (it stays off until the hold ends), NotInUse when it was not.
    /// </summary>
    internal static MidiUninstallHold TryHoldWithoutRelease()
    {
        lock (s_lock)
        {
            if (s_active != MidiApiKind.Services) return MidiUninstallHold.NotInUse;
            s_active = MidiApiKind.None;
            s_held = true;
        }
        MidiInputRuntime.ResetSession();
        return MidiUninstallHold.Released;
    }

    /// <summary>Keeps MIDI off while the uninstaller runs.</summary>
    internal static void SuppressForUninstall() => s_suppressed = true;

    /// <summary>
    /// Ends the hold an uninstall took; true when MIDI was released for it, so the inputs that
    /// went down come back. The API is probed again at its next use.
    /// </summary>
    internal static bool EndUninstallHold(MidiUninstallHold hold)
    {
        if (hold != MidiUninstallHold.Released) return false;
        lock (s_lock)
        {
            s_held = false;
            s_probed = false;
        }
        s_suppressed = false;
        return true;
    }

    /// <summary>
    /// After a connect that did not answer: drops the session so the next use makes a new one,
    /// and probes the API again. Restarting the operating system's MIDI service itself is not
    /// part of this build.
    /// </summary>
    internal static void RestartService(string trigger, bool legacyCall)
    {
        PadForge.Engine.SdlDiagLog.WriteLine($"MIDI: reconnecting ({trigger}{(legacyCall ? ", classic API" : "")})");
        MidiInputRuntime.ResetSession();
        lock (s_lock)
        {
            s_probed = false;
            s_active = MidiApiKind.None;
        }
        s_probeFailed = s_probeHung = s_probeHungInDriver = false;
    }

    /// <summary>Closes the MIDI session at exit, waiting at most <paramref name="timeoutMs"/>.</summary>
    internal static void ShutdownForExit(int timeoutMs)
    {
        var shutdown = Task.Run(MidiInputRuntime.Shutdown);
        try { shutdown.Wait(timeoutMs); }
        catch (AggregateException) { }
    }

    /// <summary>Forgets the probe and the holds, for tests.</summary>
    internal static void ResetForTest()
    {
        lock (s_lock)
        {
            s_probed = false;
            s_active = MidiApiKind.None;
            s_backend = null;
            s_held = false;
        }
        s_suppressed = s_probeFailed = s_probeHung = s_probeHungInDriver = false;
    }
}
