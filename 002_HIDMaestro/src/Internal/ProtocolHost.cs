using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using HIDMaestro.Internal.Programs;
using HIDMaestro.Internal.Usbip;

namespace HIDMaestro.Internal;

/// <summary>
/// One controller driven as a byte stream over a host channel. <see cref="ProtocolEngine" /> decides
/// what to answer; this type moves the bytes, on a clock, in answer to commands and on state changes.
/// </summary>
internal sealed class ProtocolHost : IDisposable
{
    /// <summary>How long a send waits for the host to take the previous one before going on.</summary>
    internal const int DeliveryTimeoutMs = 200;

    private readonly LayoutRunner? _runner;
    private readonly Builder _clockBuilder, _submitBuilder;
    private readonly IHostChannel _channel;
    private readonly object _sendLock;

    // The channel writes are async: the host queues and returns. Each send is accounted for on its
    // ticket rather than assumed, and no second read goes out while the first is in doubt.
    private readonly byte[] _reply;
    private uint _replySeq;
    private bool _replyPending;

    // A report the clock or a state change delivered; replies wait until it has been taken.
    private uint _reportSeq;
    private bool _reportPending;

    private readonly byte[] _feature;
    private readonly byte _featureId;
    private readonly bool _hasFeature;   // a state change also refreshes the live feature
    private readonly bool _sendsOnSubmit; // a state change can itself owe a report

    // Consecutive deliveries the host missed; after three, sends stop waiting for it.
    private int _misses;

    private readonly int _index;
    private DeviceClock<HostTick>? _clock;
    private long _origin;
    private int _started;

    public ProtocolEngine Engine { get; }

    public CompiledProtocol Protocol { get; }

    public ProtocolHost(ControllerProfile profile, CompiledProtocol protocol, int index,
        IHostChannel channel, object sendLock)
    {
        Protocol = protocol;
        _runner = ProgramBinder.BindLayouts(protocol.Model, false);
        Engine = new ProtocolEngine(protocol, profile.SerialString, index, _runner);

        if (protocol.BuildsReports || protocol.Model.LiveFeatures.Length > 0)
            Engine.SetStateBlock(profile.StateBlockAtRest());

        _channel = channel;
        _sendLock = sendLock;
        _index = index;

        // Starting at 1 keeps the buffers non-empty even with no layouts.
        int biggest = 1;
        foreach (var form in protocol.Model.Layouts) biggest = Math.Max(biggest, form.Size);
        _clockBuilder = new Builder { Engine = Engine, Buffer = new byte[biggest] };
        _submitBuilder = new Builder
        {
            Engine = Engine,
            Buffer = new byte[biggest],
            Submit = true,
            Block = new byte[protocol.Model.StateSize],
        };
        _reply = new byte[Math.Max(1, protocol.MaxReplyLength)];

        var model = protocol.Model;
        _hasFeature = model.LiveFeatures.Length > 0;
        _sendsOnSubmit = Array.Exists(model.Layouts, l => l.Send == SendRule.Submit);
        if (_hasFeature)
        {
            // Only the first live feature is refreshed on state changes.
            _featureId = (byte)model.LiveFeatureIds[0];
            _feature = new byte[model.LiveFeatures[0].Spec.Size];
            _submitBuilder.FeatureId = _featureId;
            _submitBuilder.Feature = _feature;
        }
        else _feature = Array.Empty<byte>();
    }

    public void Start()
    {
        if (Interlocked.Exchange(ref _started, 1) != 0) return;

        // Sends the current state once at start, so Submit reports and the live feature begin from
        // it rather than waiting for the first state change.
        if (Protocol.Model.LiveFeatures.Length > 0 ||
            Array.Exists(Protocol.Model.Layouts, l => l.Send == SendRule.Submit))
            OnState(Engine.CopyStateBlock());

        // When every layout is sent on Submit, reports come only from state changes and no clock
        // runs.
        if (!NeedsClock()) return;

        _origin = Stopwatch.GetTimestamp();
        // The period is in Stopwatch ticks. For example, 4 ms at a frequency of 10,000,000 gives
        // 40,000. The floor of 1 keeps a tiny period from becoming zero.
        long period = Math.Max(1, (long)Math.Round(
            Protocol.ClockPeriodMs * Stopwatch.Frequency / 1000.0));
        _clock = new DeviceClock<HostTick>(new HostTick(this, period), MissedTick.Drop,
            $"HMProtocolClock_{_index}", false);
        _clock.Start();
    }

    private bool NeedsClock()
    {
        foreach (var form in Protocol.Model.Layouts)
            if (form.Send != SendRule.Submit) return true;
        return false;
    }

    /// <summary>Sends any pending reply, then the next clocked report.</summary>
    public void Tick(int waitMs)
    {
        lock (_sendLock)
        {
            PumpLocked(waitMs);
            if (_runner == null) return;
            int length = _runner.Visit(_clockBuilder);
            if (length <= 0) return;
            if (!AwaitReplyLocked(waitMs)) return;   // never overwriting one that was never read
            uint seq = _channel.Write(_feature, 0, _clockBuilder.Buffer, length);
            // Only Change-rule reports are tracked as pending. Other clocked reports can be
            // overwritten by the next tick.
            if (_clockBuilder.Layout >= 0 &&
                Protocol.Model.Layouts[_clockBuilder.Layout].Send == SendRule.Change)
                NoteReportLocked(seq);
        }
    }

    /// <summary>
    /// Hands an output report to the engine. Returns how many bytes of <paramref name="report"/> the
    /// host passes on: 0 when the command is consumed, otherwise the command or what it emits.
    /// </summary>
    public int OnOutput(Span<byte> report, int length, int waitMs)
    {
        Span<byte> command = report.Slice(0, length);
        var result = Engine.HandleCommand(command, Stopwatch.GetTimestamp());
        if ((result.Effect & ProtocolEngine.Effect.Reply) != 0)
            Pump(waitMs);

        // Returning 0 tells the host to pass nothing on.
        if (Protocol.ConsumesCommands || result.Consume) return 0;
        if (result.Emit < 0) return length;

        Span<byte> emitted = stackalloc byte[64];
        int emittedLength = Engine.BuildEmit(result.Emit, command, emitted);
        // Clipped so the emitted bytes fit in the caller's report.
        emittedLength = Math.Min(emittedLength, report.Length);
        emitted.Slice(0, emittedLength).CopyTo(report);
        return emittedLength;
    }

    public void Pump(int waitMs)
    {
        lock (_sendLock)
        {
            PumpLocked(waitMs);
        }
    }

    private void PumpLocked(int waitMs)
    {
        while (Engine.ReplyWaiting)
        {
            // A reply waits for both the previous reply and any noted report, so the host never
            // gets a reply overwritten before it was read.
            if (!AwaitReplyLocked(waitMs) || !AwaitReportLocked(waitMs)) return;
            int length = Engine.TakeReply(_reply.Length, _reply);
            // Stops the loop when the engine yields nothing, even if ReplyWaiting stays set; this
            // keeps it from spinning under the lock.
            if (length <= 0) return;
            _replySeq = _channel.Write(_feature, 0, _reply, length);
            // Channels that never acknowledge leave nothing pending, so later sends do not wait on
            // them.
            _replyPending = _channel.AcknowledgesDelivery;
        }
    }

    private bool AwaitReplyLocked(int waitMs) => AwaitLocked(ref _replyPending, _replySeq, waitMs);

    private bool AwaitReportLocked(int waitMs) => AwaitLocked(ref _reportPending, _reportSeq, waitMs);

    private void NoteReportLocked(uint seq)
    {
        _reportSeq = seq;
        _reportPending = _channel.AcknowledgesDelivery;
    }

    /// <summary>
    /// Returns true when the caller may write. With nothing pending it goes on at once. When the
    /// host takes the write, the miss count resets. A zero wait only polls, so on failure it
    /// returns false and the write stays pending. A timed-out wait counts a miss, forgets the write
    /// and goes on.
    /// </summary>
    private bool AwaitLocked(ref bool pending, uint seq, int waitMs)
    {
        if (!pending) return true;

        // After three misses in a row, it polls instead of waiting, so an unresponsive host costs
        // no time per send. One taken write brings back the full wait.
        if (_channel.Delivered(seq, _misses >= 3 ? 0 : waitMs))
        {
            _misses = 0;
            pending = false;
            return true;
        }

        if (waitMs == 0) return false;

        _misses++;
        pending = false;
        return true;
    }

    /// <summary>Takes a new state block, sending what it owes when the protocol reports on state.</summary>
    public void OnState(ReadOnlySpan<byte> block)
    {
        // With nothing owed on state changes, the block is only stored, and no lock or send
        // happens.
        if (!_sendsOnSubmit && !_hasFeature)
        {
            Engine.SetStateBlock(block);
            return;
        }
        SendState(block);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SendState(ReadOnlySpan<byte> block)
    {
        lock (_sendLock)
        {
            int reportLength, featureLength;
            // A block of the wrong length skips the layouts. The engine still takes it, but only
            // the live feature is rebuilt.
            if (_runner != null && block.Length == _submitBuilder.Block.Length)
            {
                block.CopyTo(_submitBuilder.Block);
                reportLength = _runner.Visit(_submitBuilder);
                featureLength = _submitBuilder.FeatureLength;
            }
            else
            {
                Engine.SetStateBlock(block);
                reportLength = 0;
                featureLength = _hasFeature ? Engine.BuildLiveFeature(_featureId, _feature) : 0;
            }

            if (reportLength <= 0 && featureLength <= 0) return;
            if (!AwaitReplyLocked(DeliveryTimeoutMs)) return;

            // One write carries both the feature and the report. A length of zero leaves that part
            // out.
            uint seq = _channel.Write(_feature, Math.Max(0, featureLength),
                _submitBuilder.Buffer, Math.Max(0, reportLength));
            // A write that carries only the feature is not tracked, so replies do not wait for it.
            if (reportLength > 0) NoteReportLocked(seq);
        }
    }

    public void Dispose()
    {
        _clock?.Stop(2000);
    }

    /// <summary>Forgets every pending delivery; a removed device will never acknowledge them.</summary>
    public void DeviceRemoved()
    {
        lock (_sendLock)
        {
            _replyPending = false;
            _reportPending = false;
        }
    }

    internal Thread? ClockThread => _clock?.Thread;

    private readonly struct HostTick : IClockTick
    {
        private readonly ProtocolHost _host;
        private readonly long _period;

        public HostTick(ProtocolHost host, long period)
        {
            _host = host;
            _period = period;
        }

        /// <summary>
        /// Always reports running; the clock stops only through Dispose.
        /// </summary>
        public bool Running(out long origin)
        {
            origin = _host._origin;
            return true;
        }

        public long Period => _period;

        public long NotBefore => 0;

        /// <summary>
        /// The due time is unused; each tick waits at most DeliveryTimeoutMs per send.
        /// </summary>
        public void Tick(long due) => _host.Tick(DeliveryTimeoutMs);

        public void RunEnded() { }
    }

    private sealed class Builder : ILayoutVisitor<int>
    {
        public ProtocolEngine Engine = null!;
        public bool Submit;
        public int FeatureLength;
        public byte[] Buffer = Array.Empty<byte>();
        public byte[] Block = Array.Empty<byte>();
        public int FeatureId = -1;
        public byte[] Feature = Array.Empty<byte>();
        public int Layout = -1;

        public int Visit<TSet>(ref TSet set) where TSet : struct, IReportSet
        {
            if (!Submit)
                return Engine.BuildNext(ref set, Buffer, out Layout);
            return Engine.Submit(ref set, Block, Buffer, FeatureId, Feature, out FeatureLength);
        }
    }
}
