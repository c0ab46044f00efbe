using System.Runtime.InteropServices;

namespace HIDMaestro.Internal;

/// <summary>
/// The Win32 waitable-timer calls a <see cref="DeviceClock{TTick}"/> keeps time with. Off Windows
/// no timer is created (a zero handle), and the clock falls back to timed waits on its wake event.
/// </summary>
internal static partial class ClockNative
{
    public const uint CREATE_WAITABLE_TIMER_HIGH_RESOLUTION = 0x00000002;
    public const uint TIMER_ALL_ACCESS = 0x001F0003;

    /// <summary>A high-resolution timer handle, or zero when there is none (not Windows, or the call failed).</summary>
    public static IntPtr CreateWaitableTimerExW(IntPtr attributes, IntPtr name, uint flags, uint access)
        => OperatingSystem.IsWindows() ? CreateWaitableTimerExWNative(attributes, name, flags, access) : IntPtr.Zero;

    [LibraryImport("kernel32.dll", EntryPoint = "CreateWaitableTimerExW", SetLastError = true)]
    private static partial IntPtr CreateWaitableTimerExWNative(IntPtr attributes, IntPtr name, uint flags, uint access);

    /// <summary>Arms the timer; a negative due is relative, in 100ns units.</summary>
    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool SetWaitableTimer(IntPtr timer, ref long dueTime, int period,
        IntPtr completionRoutine, IntPtr argument, [MarshalAs(UnmanagedType.Bool)] bool resume);

    /// <summary>Waits on the handles; returns the index signalled, WAIT_TIMEOUT (0x102) or WAIT_FAILED (uint.MaxValue).</summary>
    [LibraryImport("kernel32.dll", SetLastError = true)]
    public static partial uint WaitForMultipleObjects(uint count, nint[] handles,
        [MarshalAs(UnmanagedType.Bool)] bool waitAll, uint milliseconds);

    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool CloseHandle(IntPtr handle);
}

/// <summary>
/// A clock as its owner drives it, whatever state it ticks for.
/// </summary>
internal interface IDeviceClock
{
    /// <summary>Starts the clock's thread.</summary>
    void Start();

    /// <summary>The clock's pump thread.</summary>
    Thread Thread { get; }

    /// <summary>One tick now, if the state is running; otherwise <c>false</c>.</summary>
    bool TickNow();

    /// <summary>A frame went out at the timestamp given: the next tick falls a period after it.</summary>
    void FrameSent(long at);

    /// <summary>Signals the loop to run a pass.</summary>
    void Wake();

    /// <summary>Stops the loop, waiting at most the time given for its thread.</summary>
    void Stop(int joinMs);
}

/// <summary>
/// Counts a loop's failing passes in a row: a pass that gets through resets the count, and only the
/// first failure of a run of them is logged, so a tick that keeps throwing does not flood the log.
/// </summary>
internal struct LoopFailures
{
    private int _inRow;
    private bool _threwThisPass;

    /// <summary>Starts a pass; the previous pass, if it did not throw, ends the run of failures.</summary>
    public void NextPass()
    {
        if (!_threwThisPass) _inRow = 0;
        _threwThisPass = false;
    }

    /// <summary>Records a pass's exception and returns the back-off, in milliseconds, before the next pass.</summary>
    public int Threw(Exception e, int backOffMs)
    {
        _threwThisPass = true;
        if (_inRow++ == 0)
            DeviceOrchestrator.LogDiag($"clock {Thread.CurrentThread.Name}: a pass threw {e.GetType().FullName}: {e.Message}");
        return backOffMs;
    }
}
