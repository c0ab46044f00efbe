using PadForge.Engine;

namespace PadForge.Common.Input.Peripherals;

/// <summary>One backend that is a whole application running underneath ours, not a device of our own.</summary>
internal abstract class SdkCategoryBackend : IDirectUnitBackend, IDisposable
{
    // Whether the program the SDK talks to is running.
    protected abstract bool ProgramRuns(PeripheralPresence presence);

    // The succession a worker enters before it may open the SDK and must still hold to close it.
    protected abstract WorkerSuccession Workers { get; }

    private const string SdkKey = "sdk";

    private readonly int _pollMs;
    private readonly int _retryMs;
    private readonly int _stopWaitMs;
    private readonly int _predecessorWaitMs;
    /// <summary>
    /// The maximum of 1 folds many wakes into one extra pass of the loop.
    /// </summary>
    private readonly SemaphoreSlim _wake = new(0, 1);
    private readonly object _gate = new();
    private Thread _thread;
    private Run _run;
    private int _disposed;

    public abstract OutputFamily Family { get; }
    public DirectBackendSnapshot Snapshot { get; } = new(Array.Empty<DirectUnit>(), true);
    /// <summary>
    /// This backend has no units of its own, so its snapshot stays empty and handlers are never
    /// kept.
    /// </summary>
    public event Action SnapshotChanged { add { } remove { } }
    public event Action RescanRequested { add { } remove { } }

    public void Rescan(IReadOnlyList<HidCollectionInfo> present) { }

    protected SdkCategoryBackend(int pollMs, int retryMs, int stopWaitMs, int predecessorWaitMs)
    {
        _pollMs = pollMs;
        _retryMs = retryMs;
        _stopWaitMs = stopWaitMs;
        _predecessorWaitMs = predecessorWaitMs;
    }

    /// <summary>The run this worker is under.</summary>
    protected WorkerRun CurrentRun => _run;

    /// <summary>Whether the current run has been ended, by Stop or by the release asking for it back.</summary>
    protected bool RunEnded => _run?.Ended ?? false;

    /// <summary>
    /// How long a start waits for the worker it replaces before it goes on without it.
    /// </summary>
    internal const int DefaultPredecessorWaitMs = 15000;

    /// <summary>Hands one category back while the session stays open.</summary>
    protected virtual void Release(string category) { }

    /// <summary>Whether a category no longer wanted closes the whole session instead of being released alone.</summary>
    protected virtual bool HandsBackAllAtOnce => false;

    /// <summary>
    /// Filled by subclasses through NotePathRefused and cleared when a session closes.
    /// </summary>
    private readonly HashSet<string> _refusedPaths = new(StringComparer.Ordinal);

    protected void NotePathRefused(string category) => _refusedPaths.Add(category);

    public void Start()
    {
        lock (_gate)
        {
            // Does nothing while a worker is running or after Dispose.
            if (_thread != null || Volatile.Read(ref _disposed) != 0)
                return;

            // Each start gets its own run. The worker keeps that run, not the field, so a run that
            // has ended stays ended when a later start replaces it.
            var run = new Run();
            _run = run;
            PeripheralOutputs.LightingChanged += Wake;

            // The static maps first, before the session can open.
            foreach (string category in Categories)
                PeripheralLightMaps.Publish(PathOf(category), StaticMap(category));

            // A background thread, so a worker stuck inside the SDK does not keep the process
            // alive.
            _thread = new Thread(() => Loop(run))
            {
                IsBackground = true,
                Name = "PadForge " + LogName,
            };
            _thread.Start();
        }
    }

    public void Stop()
    {
        Thread thread;
        lock (_gate)
        {
            thread = _thread;
            if (thread == null)
                return;

            // Cleared under the lock so a new Start can begin before the old worker exits. The new
            // worker then waits in Workers.Enter.
            _thread = null;
            PeripheralOutputs.LightingChanged -= Wake;
            _run.Stop = true;
        }

        // Wakes a worker sleeping in Wait so it sees Stop now, not after a whole poll.
        Wake();
        bool exited;
        try { exited = thread.Join(_stopWaitMs); }
        catch { exited = true; }
        // The maps are still removed below. An ended run's CloseSession does not publish them
        // again.
        if (!exited)
            SdlDiagLog.WriteLine($"PERIPHERAL {LogName} stop timed out after {_stopWaitMs} ms, worker left inside the SDK");

        // The published maps go with the worker.
        foreach (string category in Categories)
            PeripheralLightMaps.Remove(PathOf(category));
        PeripheralOutputs.SetProgramRefusal(Family, null);
        PeripheralOutputs.SetBackendState(Family, BackendState.Idle);
    }

    // Ends the run without waiting for the worker.
    public void SignalStop()
    {
        // Leaves the thread in place, so Start stays a no-op until Stop.
        Run run = _run;
        if (run != null)
            run.Signaled = true;
        Wake();
    }

    // Ends the run and waits, at most 250 ms and never past the deadline, for the worker to hand the device back.
    public void ReleaseClaimedNow(long deadline)
    {
        Run run = _run;
        if (run == null || _thread == null)
            return;
        run.Signaled = true;
        Wake();

        // With 100 ms left to the deadline the wait is 100 ms, with 1000 ms it is 250, and past it
        // there is no wait.
        long budget = Math.Min(250, deadline - Environment.TickCount64);
        if (budget <= 0)
            return;
        try { run.Released.Wait((int)budget); }
        catch { }
    }

    internal OutputPath PathOf(string category) => new(Family, category);

    /// <summary>The SDK category keys this backend owns, also the keys its working maps are published under through PathOf.</summary>
    protected abstract IReadOnlyList<string> Categories { get; }

    protected abstract string LogName { get; }

    private void Wake()
    {
        // Two wakes racing can both see a count of 0. The second release then throws
        // SemaphoreFullException, which is ignored.
        try { if (_wake.CurrentCount == 0) _wake.Release(); }
        catch (SemaphoreFullException) { }
        catch (ObjectDisposedException) { }
    }

    private void Wait(int ms)
    {
        try { _wake.Wait(ms); }
        catch (ObjectDisposedException) { Thread.Sleep(ms); }
    }

    internal readonly record struct Want(string Category, int Rgb, KeyFrame Keys);

    /// <summary>Every category with a colour resolved for it right now.</summary>
    internal List<Want> Wanted()
    {
        var wanted = new List<Want>();
        foreach (string category in Categories)
        {
            if (PeripheralOutputs.TryResolveColor(PathOf(category), out int rgb, out var claimant))
                wanted.Add(new Want(category, rgb, claimant.Keys));
        }
        return wanted;
    }

    /// <summary>The picture for one category, per light where the map has light addresses for it and a single fill where it does not.</summary>
    internal static SdkPicture PictureOf(Want want, LightMap map)
    {
        // A single fill keeps only the low 24 bits of the colour. Rgb itself is kept whole.
        if (map == null || !map.PerLight || want.Keys == null || want.Keys.IsEmpty)
            return new SdkPicture(want.Rgb, null, null, want.Rgb & 0xFFFFFF);
        return new SdkPicture(want.Rgb, map, LightRenderer.Render(map, want.Rgb, want.Keys),
            LightRenderer.Fill(want.Rgb, want.Keys));
    }

    // Worker side: nothing is reported once the run has ended.
    private void Report(Run run, BackendState state)
    {
        // An ended run reports nothing, so a late worker cannot overwrite what Stop or a newer run
        // has set.
        if (!run.Ended)
            PeripheralOutputs.SetBackendState(Family, state);
    }

    private void ReportRefusal(Run run, bool everything = false)
    {
        if (run.Ended)
            return;
        PeripheralOutputs.SetProgramRefusal(Family, everything
            ? ProgramRefusal.Everything
            : _refusedPaths.Count > 0
                ? new ProgramRefusal([.. _refusedPaths], false)
                : null);
    }

    private void Loop(Run run)
    {
        bool open = false;
        string lastOpenFailure = null;
        // Starts in the past so the first open is not delayed.
        long retryAt = long.MinValue;
        var sent = new Dictionary<string, SdkPicture>(StringComparer.Ordinal);
        var maps = new Dictionary<string, LightMap>(StringComparer.Ordinal);

        try
        {
            // Waits for the predecessor's worker before anything here opens.
            Workers.Enter(run, _predecessorWaitMs, LogName);

            while (!run.Ended)
            {
                List<Want> wanted = Wanted();
                PeripheralPresence presence = PeripheralOutputs.Presence;

                if (wanted.Count == 0)
                {
                    // With nothing wanted the session closes and the device goes back to the
                    // vendor's program.
                    if (open)
                        CloseSession(run, ref open, sent);
                    lastOpenFailure = null;
                    ReportRefusal(run);
                    Report(run, BackendState.Idle);
                    Wait(_pollMs);
                    continue;
                }

                if (!Installed(presence) || !ProgramRuns(presence))
                {
                    if (open)
                        CloseSession(run, ref open, sent);
                    lastOpenFailure = null;
                    ReportRefusal(run);
                    Report(run, BackendState.Waiting);
                    Wait(_pollMs);
                    continue;
                }


                if (!open)
                {
                    if (Environment.TickCount64 < retryAt)
                    {
                        Report(run, BackendState.Waiting);
                        Wait(_pollMs);
                        continue;
                    }

                    if (!Open(out string failure))
                    {
                        // Logged only when the text changes, so the same failure every poll writes
                        // one line.
                        if (failure != lastOpenFailure)
                        {
                            lastOpenFailure = failure;
                            SdlDiagLog.WriteLine($"PERIPHERAL {LogName} open failed: {failure}");
                        }
                        retryAt = Environment.TickCount64 + _retryMs;
                        ReportRefusal(run, everything: true);
                        Report(run, BackendState.Waiting);
                        Wait(_pollMs);
                        continue;
                    }

                    // The SDK is this run's until its close.
                    Workers.Claim(SdkKey, run);
                    open = true;
                    lastOpenFailure = null;
                    // A new session starts with nothing sent, so every wanted category is painted.
                    sent.Clear();

                    // The session's own map where it has one, the static map otherwise.
                    maps.Clear();
                    foreach (string category in Categories)
                    {
                        var map = SessionMap(category) ?? StaticMap(category);
                        maps[category] = map;
                        // Not published once ended, so Stop's removal is not undone.
                        if (!run.Ended)
                            PeripheralLightMaps.Publish(PathOf(category), map);
                    }

                    ReportRefusal(run);
                    Report(run, BackendState.Connected);
                    SdlDiagLog.WriteLine($"PERIPHERAL {LogName} session open");
                }

                // Categories no longer wanted are released, or the whole session is closed.
                bool handedBack = false;
                // Iterates over a copy because sent is changed inside the loop.
                foreach (string category in new List<string>(sent.Keys))
                {
                    bool wantedStill = wanted.Exists(w => w.Category == category);
                    if (!wantedStill)
                    {
                        if (HandsBackAllAtOnce)
                        {
                            handedBack = true;
                            break;
                        }
                        Release(category);
                        sent.Remove(category);
                    }
                }
                if (handedBack)
                {
                    CloseSession(run, ref open, sent);
                    // Skips the wait, so the next pass opens a fresh session at once.
                    continue;
                }

                bool failed = false;
                foreach (Want want in wanted)
                {
                    if (run.Ended)
                        break;

                    maps.TryGetValue(want.Category, out LightMap map);
                    SdkPicture picture = PictureOf(want, map);
                    sent.TryGetValue(want.Category, out SdkPicture previous);
                    // Unchanged pictures are not sent again.
                    if (picture.Same(previous))
                        continue;

                    bool done;
                    try { done = Paint(want.Category, picture, previous); }
                    catch (Exception ex)
                    {
                        SdlDiagLog.WriteLine($"PERIPHERAL {LogName} paint fault: {ex.GetType().Name}");
                        done = false;
                    }

                    if (!done)
                    {
                        failed = true;
                        break;
                    }
                    // Recorded only after a successful paint, so a failed category is painted
                    // again in the next session.
                    sent[want.Category] = picture;
                }

                // Every wanted category refused: the session is closed and retried.
                if (!failed && !run.Ended && wanted.TrueForAll(w => _refusedPaths.Contains(w.Category)))
                    failed = true;

                // wanted is never empty here, so TrueForAll above holds only when every wanted
                // category was refused.
                if (failed)
                {
                    CloseSession(run, ref open, sent);
                    retryAt = Environment.TickCount64 + _retryMs;
                    ReportRefusal(run, everything: true);
                    Report(run, BackendState.Waiting);
                }
                else
                {
                    ReportRefusal(run);
                }

                Wait(_pollMs);
            }
        }
        catch (Exception ex)
        {
            SdlDiagLog.WriteLine($"PERIPHERAL {LogName} worker fault: {ex.GetType().Name}");
        }
        finally
        {
            if (open)
                CloseSession(run, ref open, sent);
            // Set last, after the close, so ReleaseClaimedNow returns only once the device has
            // been handed back.
            run.Released.Set();
        }
    }

    private void CloseSession(Run run, ref bool open, Dictionary<string, SdkPicture> sent)
    {
        // Only a run that may still reach the SDK closes it.
        if (!Workers.MayReach(SdkKey, run))
        {
            open = false;
            return;
        }
        try { Close(); }
        catch { }
        open = false;
        sent.Clear();
        // Refusals belong to the session just closed.
        _refusedPaths.Clear();
        // A run that has ended leaves the maps to Stop.
        if (!run.Ended)
        {
            foreach (string category in Categories)
                PeripheralLightMaps.Publish(PathOf(category), StaticMap(category));
        }
        SdlDiagLog.WriteLine($"PERIPHERAL {LogName} handed back");
    }

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
            return;
        Stop();
        // A worker left behind by a join timeout may still call Wake or Wait, and both catch
        // ObjectDisposedException.
        _wake.Dispose();
    }

    // Subclass sessions: the static map of a category, whether the SDK is installed, the open, the per-model map once the session is open, the picture on the panel, and the close.
    protected abstract LightMap StaticMap(string category);
    protected abstract bool Installed(PeripheralPresence presence);
    protected abstract bool Open(out string detail);
    protected abstract LightMap SessionMap(string category);
    protected abstract bool Paint(string category, SdkPicture picture, SdkPicture last);
    protected abstract void Close();

    private sealed class Run : WorkerRun
    {
        /// <summary>
        /// Set from other threads without the lock.
        /// </summary>
        public volatile bool Signaled;

        public bool Ended => Stop || Signaled;

        // Set by the worker as it exits, whatever ended the run. Manual so an already set signal returns at once.
        public readonly ManualResetEventSlim Released = new(false);
    }
}

/// <summary>
/// The picture sent for one category: per light colours over a map, or a single fill.
/// </summary>
internal sealed record SdkPicture(int Rgb, LightMap Map, int[] Colors, int Fill)
{
    public bool Same(SdkPicture other)
    {
        if (other is null)
            return false;
        // Maps compare by reference, so a new map object always counts as a change.
        if (Colors != null)
            return ReferenceEquals(Map, other.Map) && Fill == other.Fill && LightRenderer.Same(Colors, other.Colors);
        // Rgb is not compared. Fills equal in value count as the same picture.
        return other.Colors == null && Fill == other.Fill;
    }

    /// <summary>The colour of one light address in the picture the map describes.</summary>
    public int ColorAt(int address)
    {
        if (Colors == null || Map == null)
            return Fill;
        var lights = Map.Lights;
        // The first light with the address wins. An address with no light gets the fill.
        for (int i = 0; i < lights.Count; i++)
        {
            if (lights[i].Address == address)
                return Colors[i];
        }
        return Fill;
    }
}
