using PadForge.Engine;
using PadForge.Services;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The direct backend that drives TouchSense mice.
///
/// <see cref="TouchSenseChannel"/> owns the WinUSB handle to a unit; this class
/// owns the worker thread and the device list, and reads the link table to
/// decide what each mouse plays.
///
/// A write that fails closes that mouse and retries it every 5 s.
/// </summary>
internal sealed class TouchSenseBackend : IDirectUnitBackend
{
    /// <summary>One mouse the worker knows about.</summary>
    private sealed class Mouse
    {
        public string Key;
        public ushort VendorId, ProductId;
        public Guid Container;
        public ITouchSenseChannel Channel;
        public bool Asleep;
        public long RetryAt;
        /// <summary>True while the mouse is known to be vibrating, so an idle
        /// pass sends it a single stop frame and nothing after.</summary>
        public bool Buzzing;
        /// <summary>Strength of the last requested frame, because its cadence
        /// depends on it.</summary>
        public byte Strength;
        public long SentAt;
    }

    internal const int ActiveTickMs = 10;
    internal const int IdleTickMs = 100;
    /// <summary>How long a mouse whose write failed is left alone before it is tried again.</summary>
    internal const int ReopenMs = 5000;

    /// <summary>
    /// How long a worker waits for a predecessor to finish before starting anyway.
    /// </summary>
    internal const int PredecessorJoinMs = 5000;

    /// <summary>
    /// The last worker past its wait for a predecessor; only that one hands the
    /// mice back.
    /// </summary>
    private static Thread s_pastItsWait;
    private static Thread s_lastWorker;
    internal const int StopJoinMs = 3000;

    private readonly TouchSenseChannels _channels;
    private readonly Func<string, ITouchSenseChannel> _channelOf;
    private readonly Func<IReadOnlyList<TouchSenseMouse>> _find;
    private readonly Func<string, Guid> _containerOf;
    private readonly Func<long> _ticks;
    private readonly int _activeTickMs, _idleTickMs;
    private readonly bool _keepAlive;
    private readonly int _predecessorJoinMs, _stopJoinMs;
    private readonly AutoResetEvent _wake = new(false);

    private Thread _thread;

    private volatile WorkerRun _run;
    private volatile WorkerRun _muted;

    private DirectBackendSnapshot _snapshot = DirectBackendSnapshot.NotScanned;
    private int _disposed;

    // Flags set from other threads for the worker to pick up.
    private int _lookAsked;    // interlocked flag: a rescan asked for a look
    private int _retryNow;     // interlocked flag: the pool opened a channel

    // Pass count and last wait, plus whether a pass is running and how many mice
    // are buzzing; moved only by the worker and read by WaitForSilence and tests.
    private int _passes, _waitMs, _passing, _buzzing;

    public OutputFamily Family => OutputFamily.TouchSenseUnit;
    public DirectBackendSnapshot Snapshot => Volatile.Read(ref _snapshot);
    public event Action SnapshotChanged;
    public event Action RescanRequested;

    public TouchSenseBackend()
        : this(TouchSenseChannels.Shared, find: TouchSenseBinding.FindBound,
            containerOf: AudioPassthroughService.DevicePathContainerId) { }

    /// <summary>
    /// Timing and discovery are injectable so the worker can be tested
    /// deterministically. Defaults give the real ones.
    /// </summary>
    internal TouchSenseBackend(
        TouchSenseChannels channels,
        Func<string, ITouchSenseChannel> channelOf = null,
        Func<IReadOnlyList<TouchSenseMouse>> find = null, Func<string, Guid> containerOf = null,
        Func<long> ticks = null,
        int activeTickMs = ActiveTickMs, int idleTickMs = IdleTickMs,
        bool keepAlive = false,
        int predecessorJoinMs = PredecessorJoinMs, int stopJoinMs = StopJoinMs)
    {
        _channels = channels;
        // Without a pool every lookup yields null, so each mouse that needs a frame goes to sleep
        // and is retried every ReopenMs.
        _channelOf = channelOf ?? (channels != null
            ? channels.Find
            : (_ => null));
        _find = find ?? TouchSenseBinding.FindBound;
        _containerOf = containerOf ?? AudioPassthroughService.DevicePathContainerId;
        _ticks = ticks ?? (() => Environment.TickCount64);
        _activeTickMs = activeTickMs;
        _idleTickMs = idleTickMs;
        _keepAlive = keepAlive;
        _predecessorJoinMs = predecessorJoinMs;
        _stopJoinMs = stopJoinMs;
    }

    internal int PassCount => Volatile.Read(ref _passes);
    internal int WaitMs => Volatile.Read(ref _waitMs);
    internal bool WorkerAlive => _thread?.IsAlive == true;

    /// <summary>Wakes the worker at once rather than letting it finish its tick.</summary>
    internal void Nudge() => Wake();

    public void Start()
    {
        // A disposed backend never starts and a running one is not started twice; after Stop
        // clears the thread it can start again with a new run.
        if (Volatile.Read(ref _disposed) != 0 || _thread != null) return;
        var run = new WorkerRun();
        _run = run;
        _thread = new Thread(() => Worker(run)) { IsBackground = true, Name = "PeripheralTouchSense" };
        PeripheralOutputs.HapticsChanged += Wake;
        if (_channels != null) _channels.Opened += ChannelOpened;
        _thread.Start();
    }

    public void Stop()
    {
        // Handlers are removed before the thread check, so a Stop without a Start still leaves
        // nothing subscribed.
        PeripheralOutputs.HapticsChanged -= Wake;
        if (_channels != null) _channels.Opened -= ChannelOpened;
        if (_thread == null) return;

        _run.Stop = true;
        Wake();
        // The join is bounded; a worker still running afterwards finds _run null in its finally
        // and clears the shared state itself.
        try { _thread.Join(_stopJoinMs); } catch { }
        _thread = null;
        _run = null;

        Volatile.Write(ref _snapshot, DirectBackendSnapshot.NotScanned);
    }

    /// <summary>
    /// Asks the worker to look for mice again; the list passed in is not used,
    /// the worker runs its own discovery.
    /// </summary>
    public void Rescan(IReadOnlyList<HidCollectionInfo> present)
    {
        Interlocked.Exchange(ref _lookAsked, 1);
        Wake();
    }

    /// <summary>
    /// The pool opened a channel: wakes the worker so a sleeping mouse is
    /// retried at once rather than at its next retry time.
    /// </summary>
    internal void ChannelOpened()
    {
        Interlocked.Exchange(ref _retryNow, 1);
        Wake();
    }

    /// <summary>
    /// Mutes this run's output so the mice it drives are sent stop frames.
    /// Never blocks.
    /// </summary>
    public void SignalStop()
    {
        var run = _run;
        if (run == null) return;
        // The mute is tied to this run by reference, so a run begun by a later Start plays
        // normally.
        _muted = run;
        Wake();
    }

    /// <summary>
    /// TouchSense holds no link open, so there is nothing for this to release.
    /// </summary>
    public void ReleaseClaimedNow(long deadline) { }

    public void WaitForSilence(int waitMs)
    {
        if (!WorkerAlive) return;
        Wake();
        // Returns once no pass is running and no mouse is buzzing, or the worker has died, or
        // waitMs has passed; a negative wait counts as zero.
        SpinWait.SpinUntil(
            () => !WorkerAlive || (Volatile.Read(ref _passing) == 0 && Volatile.Read(ref _buzzing) == 0),
            Math.Max(0, waitMs));
    }

    private void Wake()
    {
        // HapticsChanged can still call this while Dispose runs, so a wake on a disposed event is
        // dropped.
        try { _wake.Set(); } catch (ObjectDisposedException) { }
    }

    private void Worker(WorkerRun run)
    {
        // The slot is static, so a worker from any instance waits here for the previous one to end
        // before touching the same mice; after _predecessorJoinMs it goes on regardless.
        var gone = Interlocked.Exchange(ref s_lastWorker, Thread.CurrentThread);
        if (gone != null && !ReferenceEquals(gone, Thread.CurrentThread)
            && gone.IsAlive && !gone.Join(_predecessorJoinMs))
        {
            SdlDiagLog.WriteLine($"PERIPHERAL TouchSense previous worker still running after {_predecessorJoinMs} ms, starting anyway");
        }

        // Written after the wait, so when two workers overlap only the later one still finds
        // itself here in its finally.
        Volatile.Write(ref s_pastItsWait, Thread.CurrentThread);
        var mice = new Dictionary<string, Mouse>(StringComparer.OrdinalIgnoreCase);
        try
        {
            bool seenOne = false;
            // No look is timed until a listing fails; otherwise discovery runs only when a rescan
            // has asked for one.
            long lookedAt = long.MaxValue;
            while (!run.Stop)
            {
                Interlocked.Increment(ref _passes);
                long now = _ticks();
                bool changed = false;
                bool ask = false;

                if (Interlocked.Exchange(ref _lookAsked, 0) != 0 || now >= lookedAt)
                {
                    if (Look(mice, now, ref changed))
                    {
                        // The first good listing publishes even when it found nothing, so the
                        // snapshot moves off NotScanned.
                        changed |= !seenOne;
                        seenOne = true;
                        lookedAt = long.MaxValue;
                    }
                    else
                    {
                        // A failed listing is tried again after ReopenMs: a failure at 1000 ms is
                        // retried on the first pass at or after 6000 ms.
                        lookedAt = now + ReopenMs;
                    }
                }

                // Raised before the pass so WaitForSilence cannot see zero while frames are still
                // being decided.
                Interlocked.Exchange(ref _passing, 1);
                bool playing = Play(run, mice, now, ref changed, ref ask);
                // A stop seen during play skips publishing; the finally clears _passing and
                // _buzzing.
                if (run.Stop) break;

                // How many mice are buzzing right now, which WaitForSilence waits
                // to see reach zero.
                int buzzing = 0;
                foreach (var m in mice.Values)
                    if (m.Buzzing) buzzing++;
                Volatile.Write(ref _buzzing, buzzing);

                Volatile.Write(ref _passing, 0);

                if (changed && seenOne) Publish(mice);
                if (ask)
                {
                    try { RescanRequested?.Invoke(); } catch { }
                }

                // 10 ms ticks while anything plays keep buzz frames on cadence; 100 ms when idle.
                int wait = playing ? _activeTickMs : _idleTickMs;
                Volatile.Write(ref _waitMs, wait);
                // A disposed wake event ends the loop only while stopping; otherwise the exception
                // reaches the fault log below.
                try { _wake.WaitOne(wait); }
                catch (ObjectDisposedException) when (run.Stop) { break; }
            }
        }
        catch (Exception e)
        {
            SdlDiagLog.WriteLine($"PERIPHERAL TouchSense worker fault: {e.GetType().Name}");
        }
        finally
        {
            // Only the newest worker hands the mice back.
            if (Volatile.Read(ref s_pastItsWait) == Thread.CurrentThread)
                HandBack(mice);

            // A replaced run leaves the state to the worker that replaced it.
            var current = _run;
            // Shared state is reset only when no newer run has taken over, so a newer run's
            // snapshot and counts survive.
            if (current == null || ReferenceEquals(current, run))
            {
                Volatile.Write(ref _buzzing, 0);
                Volatile.Write(ref _passing, 0);
                Volatile.Write(ref _snapshot, DirectBackendSnapshot.NotScanned);
            }
        }
    }

    /// <summary>
    /// Stops every mouse the worker holds and lets go of its channel. A channel
    /// that has closed is looked up in the pool again; only open channels are
    /// written to.
    /// </summary>
    private void HandBack(Dictionary<string, Mouse> mice)
    {
        foreach (var mouse in mice.Values)
        {
            var channel = mouse.Channel;

            mouse.Channel = null;
            mouse.Buzzing = false;

            if (channel == null) continue;
            // A channel closed since it was stored is replaced by the pool's open one for the same
            // key, or the mouse is skipped.
            if (!channel.IsOpen) channel = ChannelOf(mouse.Key);
            if (channel == null) continue;

            try
            {
                // StopAll follows only a Stop that was written, so a mouse that refused the first
                // frame gets no second.
                if (channel.Send(TouchSenseProtocol.Stop()))
                    channel.Send(TouchSenseProtocol.StopAll());
            }
            catch { }
        }
    }

    /// <summary>
    /// Reconciles the discovered mice with the ones already known. Keys are the
    /// device path. A mouse no longer listed is sent a stop if it was buzzing
    /// and removed. Returns false when the listing could not be read.
    /// </summary>
    private bool Look(Dictionary<string, Mouse> mice, long now, ref bool changed)
    {
        IReadOnlyList<TouchSenseMouse> found;
        try { found = _find(); } catch { found = null; }
        // A failed listing is never mistaken for an empty one.
        if (found == null) return false;

        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var hit in found)
        {
            // Empty paths and repeats within one listing are skipped; the set compares
            // case-insensitively, like the dictionary.
            if (string.IsNullOrEmpty(hit.Path) || !seen.Add(hit.Path)) continue;

            if (!mice.TryGetValue(hit.Path, out var mouse))
            {
                mouse = new Mouse { Key = hit.Path, VendorId = hit.VendorId, ProductId = hit.ProductId, SentAt = now };
                mice[hit.Path] = mouse;
                changed = true;
                SdlDiagLog.WriteLine($"PERIPHERAL TouchSense found {hit.VendorId:X4}:{hit.ProductId:X4} at {hit.Path}");
            }

            // A container that could not be resolved stays empty and is tried again on every look
            // until one is found.
            if (mouse.Container == Guid.Empty)
            {
                Guid container; try { container = _containerOf(hit.Path); } catch { container = Guid.Empty; }
                if (container != Guid.Empty)
                {
                    mouse.Container = container;
                    changed = true;
                }
            }
        }

        List<string> gone = null;
        // Keys are gathered first because removing from the dictionary while enumerating it
        // throws.
        foreach (var pair in mice)
            if (!seen.Contains(pair.Key)) (gone ??= new()).Add(pair.Key);
        if (gone == null) return true;

        foreach (var key in gone)
        {
            var mouse = mice[key];
            // Only a buzzing mouse with an open channel is stopped; the channel itself is not
            // disposed here.
            if (mouse.Buzzing && mouse.Channel is { IsOpen: true })
            {
                try { mouse.Channel.Send(TouchSenseProtocol.Stop()); }
                catch { }
            }
            mice.Remove(key); changed = true;
            SdlDiagLog.WriteLine($"PERIPHERAL TouchSense gone {key}");
        }

        return true;
    }

    /// <summary>
    /// One pass of output for every mouse. The strongest amplitude of the
    /// devices linked to a mouse becomes a buzz frame; silence after a buzz
    /// becomes a single stop frame. A failed write closes the channel and puts
    /// the mouse to sleep until its retry time. Returns whether anything played.
    /// </summary>
    private bool Play(WorkerRun run, Dictionary<string, Mouse> mice, long now, ref bool changed, ref bool ask)
    {
        var table = PeripheralOutputs.Links;
        // A muted run plays nothing, so every buzzing mouse gets its stop.
        bool standAside = ReferenceEquals(_muted, run);

        // Set when the pool opened a channel, so sleeping mice are retried now.
        bool rerouted = Interlocked.Exchange(ref _retryNow, 0) != 0;
        bool played = false;
        foreach (var mouse in mice.Values)
        {
            if (mouse.Asleep)
            {
                // A sleeping mouse is skipped until its RetryAt, unless the pool has just opened a
                // channel.
                if (!rerouted && now < mouse.RetryAt) continue;
                if (ChannelOf(mouse.Key) == null)
                {
                    // An early retry prompted by the pool keeps the existing RetryAt; a due retry
                    // that still finds no channel pushes it ReopenMs further.
                    if (now < mouse.RetryAt) continue;
                    mouse.RetryAt = now + ReopenMs;
                    continue;
                }
                mouse.Asleep = false;
                // Waking resets SentAt so the keep-alive interval counts from now.
                mouse.SentAt = now;
                changed = true;
                SdlDiagLog.WriteLine($"PERIPHERAL TouchSense answers again {mouse.Key}");
            }

            var path = new OutputPath(OutputFamily.TouchSenseUnit, mouse.Key);
            bool linked = table.ByPath.TryGetValue(path, out var devices);
            float amplitude = 0;
            if (linked && !standAside)
            {
                foreach (var id in devices)
                {
                    var link = table.For(id);
                    // A device listed against this path counts only while its own link still names
                    // the path among its haptics; the strongest such amplitude wins.
                    if (link == null || Array.IndexOf(link.Haptics, path) < 0) continue;
                    float a = PeripheralOutputs.AmplitudeOf(id);
                    if (a > amplitude) amplitude = a;
                }
            }
            if (amplitude > 0) played = true;

            // The level depends on the product id as well as the amplitude; zero means silence.
            byte level = TouchSenseProtocol.StrengthFor(amplitude, mouse.ProductId);

            byte[] frame = null;
            // Only a buzz frame leaves the mouse marked buzzing after a good write; a stop or
            // keep-alive clears it.
            bool sentStrength = false;
            if (level == 0)
            {
                // Once, and only for a mouse still buzzing; an optional keep-alive
                // otherwise goes to a linked mouse at most once a second.
                if (mouse.Buzzing) frame = TouchSenseProtocol.Stop();
                else if (_keepAlive && linked && now - mouse.SentAt >= 1000) frame = TouchSenseProtocol.KeepAlive();
            }
            // A strength is sent on change after 33 ms, and otherwise refreshed
            // every IdleTickMs.
            else if (!mouse.Buzzing || now - mouse.SentAt >= (level != mouse.Strength ? 33 : IdleTickMs))
            {
                // Stopping mid-pass leaves the remaining mice to the worker's finally.
                if (run.Stop) break;
                // A mouse buzzing at one level since t=0 gets a changed level no sooner than t=33
                // and the same level again at t=100; a mouse not buzzing is sent at once.
                frame = TouchSenseProtocol.Buzz(level, ActiveTickMs, 30);
                sentStrength = true;
            }

            if (frame != null)
            {
                var channel = mouse.Channel;
                // A missing or closed channel is looked up again and stored, so later frames reuse
                // it.
                if (channel == null || !channel.IsOpen) channel = mouse.Channel = ChannelOf(mouse.Key);
                bool wrote = false;
                if (channel != null)
                {
                    try { wrote = channel.Send(frame); }
                    catch { wrote = false; }
                }

                if (!wrote)
                {
                    // Closed here, since nothing else disposes the channel, and a
                    // rescan is asked for.
                    mouse.Channel = null;
                    if (channel != null)
                    {
                        try { channel.Dispose(); }
                        catch { }
                        // A rescan is asked for only when a write actually failed, not when no
                        // channel was found.
                        ask = true;
                    }
                    mouse.Asleep = true;
                    // A failure at 2000 ms is retried from 7000 ms, or sooner if the pool opens a
                    // channel.
                    mouse.RetryAt = now + ReopenMs;
                    mouse.Buzzing = false;
                    changed = true;
                    SdlDiagLog.WriteLine(channel != null
                        ? $"PERIPHERAL TouchSense write failed, closing {mouse.Key}"
                        : $"PERIPHERAL TouchSense has no open channel for {mouse.Key}");
                }
                else
                {
                    mouse.SentAt = now;
                    mouse.Buzzing = sentStrength;
                    // Strength tracks only buzz frames, so the change-or-refresh cadence compares
                    // against the last level actually sent.
                    if (sentStrength) mouse.Strength = level;
                }
            }
        }
        return played;
    }

    /// <summary>An open channel for <paramref name="key"/>, or null.</summary>
    private ITouchSenseChannel ChannelOf(string key)
    {
        try
        {
            var channel = _channelOf(key);
            return channel is { IsOpen: true } ? channel : null;
        }
        catch { return null; }
    }

    private void Publish(Dictionary<string, Mouse> mice)
    {
        var units = new List<DirectUnit>(mice.Count);
        foreach (var mouse in mice.Values)
        {
            units.Add(new DirectUnit(OutputFamily.TouchSenseUnit, mouse.Key, mouse.Container,
                mouse.VendorId, mouse.ProductId)
            {
                Name = TouchSenseProtocol.NameOf(mouse.VendorId, mouse.ProductId),
                Asleep = mouse.Asleep,
            });
        }
        // Ordinal sort makes the snapshot order independent of dictionary order.
        units.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));
        // The snapshot is replaced whole, so readers through Snapshot never see a partly built
        // list.
        Volatile.Write(ref _snapshot, new DirectBackendSnapshot(units, true));
        try { SnapshotChanged?.Invoke(); } catch { }
    }

    public void Dispose()
    {
        // Dispose runs once; the wake event is disposed only after Stop has joined or given up on
        // the worker.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        Stop();
        _wake.Dispose();
    }
}
