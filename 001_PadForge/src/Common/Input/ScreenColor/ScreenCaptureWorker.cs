using PadForge.Engine;

namespace PadForge.Common.Input.ScreenColor;

/// <summary>
/// Keeps one display's capture alive on its own thread: starts it, grabs
/// frames, and restarts it when the capture ends. Once nothing has read it
/// for a while, the engine decides whether it retires.
///
/// <para>
/// The restart policy is a property of the capture, not of its readers: a
/// display that went away is retried with a growing back-off rather than at
/// the frame rate.
/// </para>
/// </summary>
internal sealed class ScreenCaptureWorker
{
    internal const int IdleStopMs = 2000;
    /// <summary>
    /// 33 ms is about 30 frames a second, the pace when a grab costs little; the pacing in Step
    /// stretches it.
    /// </summary>
    internal const int FrameMs = 33;
    internal const int WorkShare = 4;
    internal const int GrabTimeoutMs = 100;

    /// <summary>
    /// Retry delays double from 250 ms. Waiting and Restarting go 250, 500, then 1000 and stay
    /// there; Unavailable goes on to 2000, 4000 and 8000.
    /// </summary>
    internal const int RetryMinMs = 250;
    internal const int RetryMaxMs = 8000;
    internal const int WaitRetryMaxMs = 1000;
    internal const int ReturnCheckMs = 1000;
    /// <summary>
    /// Three ends in a row without a grabbed frame turn Restarting into Unavailable. A successful
    /// start alone does not reset the count; only a frame does.
    /// </summary>
    internal const int EndsBeforeUnavailable = 3;

    private readonly Func<string, IScreenGrabber> _factory;
    private readonly Func<long> _clock;
    private readonly Func<ScreenCaptureWorker, bool> _retire;
    private readonly Func<string, bool>? _attached;
    private long _returnCheckAt;
    private string? _lastOutput;

    /// <summary>The display this worker captures.</summary>
    public string Display { get; }

    private IScreenGrabber? _grabber;

    public ScreenFrame? Latest
        => System.Threading.Volatile.Read(ref _latest);

    public ScreenCaptureState State
        => (ScreenCaptureState)System.Threading.Volatile.Read(ref _state);

    internal ScreenCaptureWorker(
        string display,
        Func<string, IScreenGrabber> factory,
        Func<long> clock,
        Func<ScreenCaptureWorker, bool> retire,
        Func<string, bool>? attached = null)
    {
        Display = display ?? string.Empty;
        _factory = factory;
        _clock = clock;
        _retire = retire;
        _attached = attached;
        // Counting from construction keeps a new worker from looking idle before its first reader
        // touches it.
        _lastRead = clock();
    }

    private int _retryMs = RetryMinMs;
    /// <summary>
    /// Held as an int because Volatile has no enum overload; State casts it back.
    /// </summary>
    private int _state = (int)ScreenCaptureState.Capturing;
    private ScreenFrame? _latest;
    private long _lastRead;
    private int _endsWithoutPicture;
    private string? _lastWhy;

    public void Touch()
        => System.Threading.Volatile.Write(ref _lastRead, _clock());

    internal bool IsIdle => _clock() - System.Threading.Volatile.Read(ref _lastRead) > IdleStopMs;

    internal void Start()
    {
        var thread = new Thread(Run)
        {
            Name = "PadForge Screen Color",
            IsBackground = true,
            Priority = ThreadPriority.BelowNormal,
        };
        // A background thread never keeps the process alive. Other threads see its results only
        // through the volatile fields.
        thread.SetApartmentState(ApartmentState.MTA);
        thread.Start();
    }

    private void Run()
    {
        try
        {
            while (true)
            {
                int wait = Step();
                if (wait < 0)
                    return;
                if (wait > 0)
                    Thread.Sleep(wait);
            }
        }
        finally
        {
            // Runs on every exit, including an exception out of Step, so the grabber is disposed.
            Drop();
        }
    }

    /// <summary>
    /// One turn of the capture: frame, start, restart -- or the signal that this
    /// worker has outlived every reader. Separated from the loop only so a test
    /// can drive it without a thread or a sleep.
    /// </summary>
    internal int Step()
    {
        // The engine decides whether an idle capture retires; the next
        // reader that asks gets a fresh one.
        if (IsIdle && _retire(this))
        {
            // Drop comes before Stopped is published, and -1 ends Run.
            Drop();
            System.Threading.Volatile.Write(ref _state, (int)ScreenCaptureState.Stopped);
            SdlDiagLog.WriteLine($"SCREEN capture of '{Display}' stopped: nothing reads it.");
            return -1;
        }

        if (_grabber is null)
        {
            try
            {
                // A failed factory leaves _grabber null, so the next Step tries again after the
                // back-off. Factory failures do not count towards EndsBeforeUnavailable.
                _grabber = _factory(Display);
                System.Threading.Volatile.Write(ref _state, (int)ScreenCaptureState.Capturing);
                _lastWhy = null;
                _lastOutput = _grabber.Output;
                SdlDiagLog.WriteLine(
                    $"SCREEN capture of '{Display}' started through {_grabber.Kind} on '{_grabber.Output}'.");
            }
            catch (ScreenGrabberWaiting waiting)
            {
                return NextRetry(ScreenCaptureState.Waiting, waiting.Message);
            }
            catch (Exception ex)
            {
                return NextRetry(ScreenCaptureState.Unavailable, ex.Message);
            }
        }

        // A capture that ended up on another output goes back to its own
        // display once that display is attached again, checked at most once
        // every ReturnCheckMs.
        if (_attached != null && Display.Length > 0
            && _grabber.Output != null
            && !string.Equals(_grabber.Output, Display, StringComparison.OrdinalIgnoreCase))
        {
            long clock = _clock();
            // _returnCheckAt starts at 0, so the first check runs at once.
            if (clock >= _returnCheckAt)
            {
                _returnCheckAt = clock + ReturnCheckMs;
                if (_attached(Display))
                {
                    Drop();
                    SdlDiagLog.WriteLine(
                        $"SCREEN capture of '{Display}' goes back to its display from {_lastOutput}.");
                    // With zero wait, the next Step builds a fresh grabber on Display through the
                    // factory.
                    return 0;
                }
            }
        }

        ScreenGrabResult result;
        ScreenFrame? frame;
        try
        {
            result = _grabber.Grab(GrabTimeoutMs, out frame);
        }
        catch (Exception ex)
        {
            // A throwing grab counts as an ended capture, the same as an end result.
            Drop();
            return CaptureEnded(ex.Message);
        }

        switch (result)
        {
            case ScreenGrabResult.Frame:
                System.Threading.Volatile.Write(ref _latest, frame);
                System.Threading.Volatile.Write(ref _state, (int)ScreenCaptureState.Capturing);
                _retryMs = RetryMinMs;
                _endsWithoutPicture = 0;

                // Pace by what the work cost rather than by a fixed rate: the
                // grab gets one share of the time, the wait the other three.
                long worked = _grabber.LastWorkMs;
                // For example, 5 ms of work gives max(28, 15) = 28 ms of wait, while 20 ms gives
                // max(13, 60) = 60 ms. A costly grab therefore lowers the frame rate.
                return (int)Math.Max(FrameMs - worked, worked * (WorkShare - 1));

            case ScreenGrabResult.NoChange:
                // Loops straight into the next grab, leaving the retry state as it is.
                return 0;

            default:
                Drop();
                return CaptureEnded("The capture ended.");
        }
    }

    private int CaptureEnded(string why)
    {
        _endsWithoutPicture++;

        return NextRetry(
            _endsWithoutPicture >= EndsBeforeUnavailable
                ? ScreenCaptureState.Unavailable
                : ScreenCaptureState.Restarting,
            why);
    }

    private int NextRetry(ScreenCaptureState state, string why)
    {
        System.Threading.Volatile.Write(ref _state, (int)state);
        // String != compares values, so the same reason is not logged twice in a row. A successful
        // start clears _lastWhy.
        if (why != _lastWhy)
        {
            // Logged once per episode: a machine with no secondary display
            // asks an unanswerable question every retry.
            _lastWhy = why;
            SdlDiagLog.WriteLine($"SCREEN capture of '{Display}' {state}: {why}");
        }

        // Waiting and Restarting retry at least once every WaitRetryMaxMs;
        // anything else backs off up to RetryMaxMs.
        int cap = state is ScreenCaptureState.Waiting or ScreenCaptureState.Restarting
            ? WaitRetryMaxMs
            : RetryMaxMs;
        // _retryMs is shared across states and reset only by a grabbed frame. After an 8000 ms
        // Unavailable delay, a Waiting retry waits 1000 ms and drops the next delay to 1000.
        int wait = Math.Min(_retryMs, cap);
        _retryMs = Math.Min(_retryMs * 2, cap);
        return wait;
    }

    private void Drop()
    {
        var grabber = _grabber;
        // Cleared before Dispose so a second Drop does nothing; a Dispose failure is logged
        // instead of ending the loop.
        _grabber = null;
        if (grabber is null)
            return;

        try
        {
            grabber.Dispose();
        }
        catch (Exception ex)
        {
            SdlDiagLog.WriteLine("SCREEN capture close failed: " + ex.Message);
        }
    }
}

/// <summary>Immutable: one grabbed frame as a grid of cells.</summary>
internal sealed class ScreenFrame
{
    public int Cols { get; }
    public int Rows { get; }
    public int[] Cells { get; }

    public ScreenFrame(int cols, int rows, int[] cells)
    {
        Cols = cols;
        Rows = rows;
        Cells = cells;
    }
}
