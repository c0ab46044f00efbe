using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Serializes managed access to the Razer keyboard across processes.
///
/// <para>The lock is the named system-wide mutex that Synapse also uses. It is
/// created with an access rule that grants everyone full control; when that
/// fails, for instance because another process already created it under its
/// own security, the existing mutex is opened instead with Modify plus
/// Synchronize. If neither works, callers go on without the lock.</para>
/// </summary>
internal sealed class RazerGuard : IRazerGuard
{
    internal const string Name = @"Global\RazerLinkReadWriteGuardMutex";

    /// <summary>How long to wait for the lock around a single paint's send.</summary>
    internal const int PaintWaitMs = 25;

    /// <summary>Longer wait for the standalone commands (brightness, an effect):
    /// they are rare and there is no paint to abandon by waiting for them.</summary>
    internal const int CommandWaitMs = 250;

    private readonly string _name;
    private readonly object _gate = new();
    private Mutex _mutex;
    private bool _opened;
    private bool _disposed;

    public RazerGuard() : this(Name) { }

    internal RazerGuard(string name) => _name = name;

    // Set by tests so that a guard for the shared name never touches the real
    // system-wide mutex. Read and written through Volatile because it may be set
    // and read from different threads.
    private static int s_sharedOffLimits;

    internal static bool SharedMutexOffLimits => Volatile.Read(ref s_sharedOffLimits) != 0;

    internal static void KeepOffTheSharedMutexForTest() =>
        Volatile.Write(ref s_sharedOffLimits, 1);

    /// <summary>True when the part of the name after the last backslash matches
    /// the shared mutex's, ignoring case.</summary>
    internal static bool IsShared(string name)
    {
        if (string.IsNullOrEmpty(name)) return false;
        // With no backslash, LastIndexOf gives -1 and the whole name is compared.
        // "Local\razerlinkreadwriteguardmutex" counts as shared.
        var leaf = Name[(Name.LastIndexOf('\\') + 1)..];
        var given = name[(name.LastIndexOf('\\') + 1)..];
        return string.Equals(given, leaf, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>True once the open was attempted and no mutex could be had.</summary>
    internal bool Unavailable
    {
        // False until the first Take or Open, even if opening would fail.
        get { lock (_gate) return _opened && _mutex == null; }
    }

    private Mutex Open()
    {
        lock (_gate)
        {
            // After Dispose this returns null, so Take reports success without waiting.
            if (_opened || _disposed) return _mutex;
            // Marked before trying, so a failed open is never retried; every later Take goes on
            // without the lock for this guard's life.
            _opened = true;

            // Only the shared name is blocked; guards that tests build under other names still
            // create real mutexes.
            if (SharedMutexOffLimits && IsShared(_name))
            {
                SdlDiagLog.WriteLine("PERIPHERAL Razer lock not available (off limits in the test host), going on without it");
                return _mutex;
            }

            try
            {
                // Grant everyone full control so that any process can use the
                // mutex regardless of which one created it.
                var security = new MutexSecurity();
                security.AddAccessRule(new MutexAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    MutexRights.FullControl,
                    AccessControlType.Allow));
                // Created unowned, so building the guard never takes the lock; only Take waits for
                // it.
                _mutex = MutexAcl.Create(false, _name, out _, security);
            }
            catch (Exception createEx)
            {
                // A mutex another process created: open what is there with
                // Modify plus Synchronize.
                try { _mutex = MutexAcl.OpenExisting(_name, MutexRights.Modify | MutexRights.Synchronize); }
                catch (Exception openEx)
                {
                    _mutex = null;
                    SdlDiagLog.WriteLine($"PERIPHERAL Razer lock not available ({createEx.GetType().Name}, {openEx.GetType().Name}), going on without it");
                }
            }
            return _mutex;
        }
    }

    /// <inheritdoc />
    public bool Take(int waitMs)
    {
        var m = Open();
        // Without the lock the device keeps working, just without anything to
        // serialize against: the alternative, skipping frames, serves nobody.
        if (m == null) return true;
        // The clamp turns any negative wait, including -1 (infinite), into a poll, so a paint
        // never blocks indefinitely on another process.
        try { return m.WaitOne(Math.Max(0, waitMs)); }
        // A holder that died mid-work left it held; ownership passes.
        catch (AbandonedMutexException) { return true; }
        catch (ObjectDisposedException) { return true; } // disposed between open and wait
    }

    /// <inheritdoc />
    public void Release()
    {
        Mutex m;
        // Mutex ownership belongs to a thread, so Release must run on the thread whose Take
        // succeeded. Otherwise ReleaseMutex throws and the catch below swallows it, leaving the
        // lock held.
        lock (_gate) m = _mutex;
        if (m == null) return;
        try { m.ReleaseMutex(); }
        // Never taken because Take lost the wait (or found no lock), or the
        // holder already gave it up; releasing then is not an error here.
        catch (ApplicationException) { }
        catch (ObjectDisposedException) { }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            // Set under the gate, so a concurrent Open sees it and never reopens a handle here.
            _disposed = true;
            // Only the handle is closed here; no Release is attempted.
            try { _mutex?.Dispose(); } catch { }
            _mutex = null;
        }
    }
}
