using System.Diagnostics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace HIDMaestro.Internal;

/// <summary>
/// What a clock's loop asks of the state it runs against. Read on the clock's own thread.
/// </summary>
internal interface IClockTick
{
    /// <summary>The state's tick period, in stopwatch ticks.</summary>
    long Period { get; }

    /// <summary>
    /// Whether the state wants ticks this pass, and - when it does - the origin the first
    /// tick's due is computed from. A changed origin starts a new schedule.
    /// </summary>
    bool Running(out long origin);

    /// <summary>
    /// The earliest timestamp the next tick may go at. A due earlier than this is moved to it.
    /// </summary>
    long NotBefore { get; }

    /// <summary>Builds and publishes one tick, at the timestamp given. Its exceptions are the
    /// loop's to take.</summary>
    void Tick(long now);

    /// <summary>
    /// The run has just ended: <see cref="Running"/> reported <c>false</c> for a run that had
    /// reported <c>true</c>. Runs on the clock's thread, like <see cref="Tick"/>.
    /// </summary>
    void RunEnded();
}

/// <summary>
/// How the clock places its next due after a tick comes later than its period.
/// </summary>
internal enum MissedTick { Owe, Drop, NextPoll }

/// <summary>
/// One thread raising the state's ticks on a fixed schedule. On Windows the schedule is a
/// high-resolution waitable timer, and a wake signal runs a pass without advancing the due.
/// </summary>
internal sealed class DeviceClock<TTick> : IDeviceClock, IDisposable where TTick : struct, IClockTick
{
    private TTick _tick;
    private readonly MissedTick _missed;
    /// <summary>
    /// Zero when the high-resolution timer cannot be created. Every use checks for that and falls
    /// back to timed waits on the wake event.
    /// </summary>
    private readonly IntPtr _timer;
    private readonly uint _waitCapMs;
    private readonly Thread _thread;
    /// <summary>
    /// Set by Stop on another thread and read by the loop without a lock.
    /// </summary>
    private volatile bool _stop;

    /// <summary>
    /// Guards the timer and event against being closed while <see cref="FrameSent"/> arms the
    /// timer or <see cref="Wake"/> signals the event. Close is once-only, guarded by
    /// <see cref="_closed"/>.
    /// </summary>
    private readonly object _lifetime = new();
    /// <summary>
    /// Read and written only under _lifetime.
    /// </summary>
    private bool _closed;

    /// <summary>
    /// The due timestamp the native timer was last armed at.
    /// </summary>
    private long _armedDue;

    /// <summary>An auto-reset event signalled to run a pass, folded into the loop's wait.</summary>
    private readonly AutoResetEvent _wake = new(false);

    public DeviceClock(TTick tick, MissedTick missed, string threadName, bool everyChangeWakes = false)
    {
        _tick = tick;
        _missed = missed;
        // With everyChangeWakes the combined wait is unbounded; otherwise it is capped at 100ms.
        _waitCapMs = everyChangeWakes ? unchecked((uint)-1) : 100;
        _timer = ClockNative.CreateWaitableTimerExW(
            IntPtr.Zero, IntPtr.Zero,
            ClockNative.CREATE_WAITABLE_TIMER_HIGH_RESOLUTION,
            ClockNative.TIMER_ALL_ACCESS);
        // Highest: the published cadence must not be scheduled behind the client's own threads.
        _thread = new Thread(Loop)
        {
            IsBackground = true,
            Name = threadName,
            Priority = ThreadPriority.Highest,
        };
    }

    public void Start() => _thread.Start();

    /// <summary>The clock's pump thread.</summary>
    public Thread Thread => _thread;

    /// <summary>One tick now, if the state is running; otherwise <c>false</c>.
    /// Throws what the state's tick throws.</summary>
    public bool TickNow()
    {
        if (!_tick.Running(out _))
        {
            return false;
        }
        _tick.Tick(Stopwatch.GetTimestamp());
        return true;
    }

    public void FrameSent(long at)
    {
        if (_timer == IntPtr.Zero)
        {
            return;
        }
        // Example: with a period of 1000 and a send at 10000, an armed due of 10800 (800 > 500) is
        // left alone. An armed due of 10400 is re-armed to 11000.
        long period = Math.Max(1, _tick.Period);
        // While the armed due is still more than half a period past the send, the timer already
        // covers it.
        if (Volatile.Read(in _armedDue) - at > period / 2)
        {
            return;
        }
        long due = at + period;
        // Under the close's lock so the handle is never closed under this re-arm.
        lock (_lifetime)
        {
            if (_closed)
            {
                return;
            }
            // A stopwatch due relative to now, in relative 100ns units (negative for relative).
            // Clamped so a due that is already behind still arms a non-zero wait.
            long gap = Math.Max(1,
                (due - Stopwatch.GetTimestamp()) * 10_000_000 / Stopwatch.Frequency);
            long dx = -gap;
            // Published only once the timer is actually armed to it.
            if (ClockNative.SetWaitableTimer(_timer, ref dx, 0, IntPtr.Zero, IntPtr.Zero, false))
            {
                Volatile.Write(ref _armedDue, due);
            }
        }
    }

    /// <summary>
    /// Signals the loop to run a pass.
    /// </summary>
    public void Wake()
    {
        // Under the lifetime lock: closing disposes the event.
        lock (_lifetime)
        {
            if (!_closed)
            {
                _wake.Set();
            }
        }
    }

    public void Stop(int joinMs)
    {
        // Set before the wake, so the woken loop sees it and leaves.
        _stop = true;
        Wake();
        if ((_thread.ThreadState & System.Threading.ThreadState.Unstarted) != 0)
        {
            // Never started: nothing will ever close the handle.
            Close();
            return;
        }
        // Stopping from the clock's own thread (a tick that tears the clock down) must not join
        // itself; the loop ends on its own once it sees the stop.
        if (Thread.CurrentThread != _thread)
        {
            try
            {
                // A Join that times out is ignored. The loop still closes the handles itself when
                // it sees the stop.
                _thread.Join(joinMs);
            }
            catch (ThreadStateException)
            {
                // The clock was stopping while its thread was still starting: not a failure to
                // shut down.
            }
        }
    }

    /// <summary>
    /// Waits without limit, except when called on the clock's own thread.
    /// </summary>
    public void Dispose() => Stop(-1);

    /// <summary>
    /// The first due of a fresh run: a period past the origin for <see cref="MissedTick.Owe"/>,
    /// the next period boundary after now for <see cref="MissedTick.NextPoll"/>, and the origin
    /// itself otherwise.
    /// </summary>
    internal static long FirstDue(MissedTick missed, long origin, long now, long period) => missed switch
    {
        MissedTick.Owe => origin + period,
        MissedTick.NextPoll => origin + (now - origin) / period * period + period,
        _ => origin,
    };

    /// <summary>
    /// The next due after one that has been paid. If it is already behind, it moves to the next
    /// period boundary after now, or to now plus a period for <see cref="MissedTick.Drop"/>.
    /// </summary>
    internal static long NextDue(MissedTick missed, long due, long now, long period)
    {
        // Example: period 10, due 20, now 47. The due of 30 is behind, so it becomes 50, or 57 for
        // Drop. The division needs a period of at least 1, which callers ensure.
        due += period;
        if (due > now)
        {
            return due;
        }
        return missed != MissedTick.Drop
            ? due + (now - due) / period * period + period
            : now + period;
    }

    /// <summary>
    /// The loop: ticks at each due, and between dues waits on the timer and the wake event. A
    /// wake runs a pass without advancing the due.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private void Loop()
    {
        // Timer first, then the wake event. The event is disposed only by Close, which runs in
        // this loop's finally, so the raw handle is valid for the whole loop.
        var handles = new nint[] { _timer, _wake.SafeWaitHandle.DangerousGetHandle() };
        long frequency = Stopwatch.Frequency;

        bool running = false;
        long last = 0;
        long period = 0;
        long due = 0;
        var failures = new LoopFailures();
        try
        {
            while (!_stop)
            {
                failures.NextPass();
                try
                {
                    if (!_tick.Running(out long origin))
                    {
                        // Nothing running: the schedule starts again at the next origin.
                        if (running)
                        {
                            running = false;
                            // Called only for a run that had reported true, once per run.
                            _tick.RunEnded();
                        }
                        // Re-checks whether the state runs again at least every 500ms.
                        _wake.WaitOne(500);
                        continue;
                    }

                    long period2 = Math.Max(1, _tick.Period);
                    long now = Stopwatch.GetTimestamp();
                    // A new origin or a changed period starts the schedule again from FirstDue.
                    if (!running || origin != last || period2 != period)
                    {
                        running = true;
                        last = origin;
                        period = period2;
                        due = FirstDue(_missed, last, now, period);
                    }
                    // The state's floor: a due earlier than it moves to it.
                    long floor = _tick.NotBefore;
                    if (floor > due)
                    {
                        due = floor;
                    }

                    if (now >= due)
                    {
                        // The tick gets its due, not now, so its timestamps follow the schedule.
                        // The loop continues without waiting, so ticks that are owed run back to
                        // back.
                        _tick.Tick(due);
                        // A throwing tick never reaches this line, so after the back-off the same
                        // due is ticked again.
                        due = NextDue(_missed, due, now, period);
                        continue;
                    }

                    // Nothing due yet: wait on the timer armed to the due, or on the wake event.
                    long gap = due - now;
                    if (_timer != IntPtr.Zero)
                    {
                        // At least one 100ns unit, so a gap that rounds to zero still arms a wait.
                        long dx = -Math.Max(1, gap * 10_000_000 / frequency);
                        bool armed = ClockNative.SetWaitableTimer(
                            _timer, ref dx, 0, IntPtr.Zero, IntPtr.Zero, false);
                        if (armed)
                        {
                            Volatile.Write(ref _armedDue, due);
                        }
                        // uint.MaxValue is WAIT_FAILED. Any other result is re-evaluated from the
                        // top.
                        if (armed
                            && ClockNative.WaitForMultipleObjects(
                                2, handles, false, _waitCapMs) != uint.MaxValue)
                        {
                            // Signalled or timed out: re-evaluate.
                            continue;
                        }
                    }
                    // No timer, or the timer wait failed: a bounded park that a wake also ends.
                    _wake.WaitOne((int)Math.Max(1, gap * 1000 / frequency));
                }
                catch (Exception e)
                {
                    // A throwing tick does not kill the loop: the pass backs off and resumes.
                    Pause(failures.Threw(e, 100));
                }
            }
        }
        finally
        {
            // In the finally, so the handles are released however the loop ends.
            Close();
        }
    }

    /// <summary>Waits the back-off out, ended early by a stop.</summary>
    private void Pause(int ms)
    {
        // A plain Wake ends the wait early, but the loop then waits out the remaining time. Only a
        // stop ends the back-off early.
        long deadline = Stopwatch.GetTimestamp() + (long)ms * Stopwatch.Frequency / 1000;
        while (!_stop)
        {
            long left = deadline - Stopwatch.GetTimestamp();
            if (left <= 0)
            {
                return;
            }
            _wake.WaitOne((int)Math.Max(1, left * 1000 / Stopwatch.Frequency));
        }
    }

    private void Close()
    {
        lock (_lifetime)
        {
            if (_closed)
            {
                return;
            }
            // Once this is set under the lock, FrameSent and Wake return without touching the
            // handles. Closing them outside the lock is then never concurrent with a re-arm or a
            // signal.
            _closed = true;
        }
        if (_timer != IntPtr.Zero)
        {
            ClockNative.CloseHandle(_timer);
        }
        _wake.Dispose();
    }
}
