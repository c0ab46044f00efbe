using HIDMaestro.Internal;
using HIDMaestro.Internal.Programs;
using HIDMaestro.Internal.Usbip;
using Microsoft.Win32.SafeHandles;

namespace HIDMaestro;

/// <summary>
/// One virtual controller: the device a profile describes, driven by the states, reports and
/// keys submitted to it. What the host sends back (output and feature reports, keyboard LEDs,
/// hub port outputs) arrives as events. Dispose removes the device.
/// </summary>
public sealed class HMController : IDisposable
{
    private readonly IVirtualDevice _device;
    private readonly ControllerProfile _inner;
    private readonly ReportBuilder _builder;
    private readonly byte[] _frame;
    private readonly float[] _slots = new float[6];
    private readonly KeyboardMousePacker? _kbm;
    private readonly KeyboardMouseBuffers _kbmBuffers = new();
    private uint _lastExtraButtons;
    private bool _extraSent;
    /// <summary>The last gamepad or hub frame, which a stream repeats between submits, and when it went out.</summary>
    private byte[]? _lastFrame;
    private long _lastFrameAt;
    /// <summary>The stream's heartbeat, for a profile that asks for a repeat.</summary>
    private readonly DeviceClock<StreamTick>? _stream;
    /// <summary>The host's last LED report, -1 until it sends one.</summary>
    private int _leds = -1;
    private int _outputSeq;
    private int _disposed;
    /// <summary>The protocol host of a profile that declares a protocol, null otherwise.</summary>
    private readonly ProtocolHost? _host;
    private readonly StateRunner? _stateRunner;
    private readonly byte[] _block = [];
    private readonly uint[] _counters = [];
    /// <summary>The profile's feature answers, null for a profile that gives none.</summary>
    private readonly FeatureStubTable? _answers;
    private readonly SafeFileHandle? _identityClaim;
    private readonly SafeFileHandle _indexClaim;

    /// <summary>The controller's identity token: claimed machine-wide while it runs and listed,
    /// with its index, in this program's owner record.</summary>
    internal string Token { get; } = Guid.NewGuid().ToString("N");

    /// <summary>The controller's index: the lowest no running program holds, claimed while it runs.
    /// The feature answers and the protocol read it as the device's index.</summary>
    internal int Index { get; }

    /// <summary>More controllers than a machine runs at once.</summary>
    private const int MaxIndexClaims = 256;

    /// <summary>Held by every submit, so each report is built and written whole.</summary>
    internal readonly object SubmitLock = new();

    /// <summary>Called after each submit with its time in microseconds, the wait for the lock
    /// included; null for none.</summary>
    public Action<long>? OnSubmitLatencyMicros { get; set; }

    /// <summary>The profile the device presents.</summary>
    public HMProfile Profile { get; }

    /// <summary>The device's declared protocol, observed; null for a profile that declares none.</summary>
    public HMDeviceProtocol? Protocol { get; }

    /// <summary>The hub's ports; empty for a profile that declares none.</summary>
    public HMPortSet Ports { get; }

    /// <summary>The keyboard LEDs the host set last, or null until it sets them.</summary>
    public HMKeyboardLeds? KeyboardLeds
    {
        get
        {
            int leds = Volatile.Read(ref _leds);
            return leds < 0 ? null : (HMKeyboardLeds)(byte)leds;
        }
    }

    /// <summary>Raised when the host sets the keyboard LEDs to a new value, on the device's thread.</summary>
    public event Action<HMController, HMKeyboardLeds>? KeyboardLedsChanged;

    /// <summary>Raised for every output or feature report the host writes (rumble, force feedback,
    /// LEDs), and for each feature read whose answer asks to notify, on the device's thread. The
    /// packet carries its own copy of the data.</summary>
    public event Action<HMController, HMOutputPacket>? OutputReceived;

    private HMController(HMProfile profile, VirtualDeviceFactory factory)
    {
        Profile = profile ?? throw new ArgumentNullException(nameof(profile));
        _inner = profile.Inner;
        _builder = _inner.GetOrBuildReportBuilder();
        _frame = new byte[_builder.InputReportByteSize];
        var kbm = new KeyboardMousePacker(_inner.GetOrBuildReportMap());
        _kbm = kbm.HasKeyboard || kbm.HasMouse || kbm.HasConsumer ? kbm : null;
        Ports = new HMPortSet(this, _inner);
        CompiledProtocol? protocol = null;
        if (_inner.Protocol != null)
        {
            // A device on the USB/IP backend presents a USB configuration the backend builds; that
            // backend is not part of this library, so only a HID-driver protocol runs here.
            if (_inner.RequiresUsbipBackend)
                throw new NotSupportedException(
                    $"Profile '{Profile.Id}' is served by the USB/IP backend, which this library does not carry.");
            protocol = CompiledProtocol.Compile(_inner, null!);
            if (protocol!.Model.StateProgram is { } program)
            {
                _stateRunner = new StateRunner(program);
                _block = new byte[protocol.Model.StateSize + ProgramForm.Slack + 1];
                _counters = new uint[ProgramForm.MaxCounters];
            }
        }
        // The session's first create reclaims the devices dead owners left; this program's own go
        // at its exit.
        OwnerSweep.SessionSweepOnce();
        OwnerSweep.RegisterExitCleanup();
        _identityClaim = MachineClaims.TryClaim(MachineClaims.IdentityPipeName(Token));
        int index = 0;
        SafeFileHandle? indexClaim;
        // A claim that fails for another reason than a holder fails at every index: past
        // MaxIndexClaims the create gives up rather than trying for ever.
        while ((indexClaim = MachineClaims.TryClaim(MachineClaims.IndexPipeName(index))) == null)
            if (++index == MaxIndexClaims)
            {
                _identityClaim?.Dispose();
                throw new InvalidOperationException($"No controller index below {MaxIndexClaims} could be claimed.");
            }
        Index = index;
        _indexClaim = indexClaim;
        MachineClaims.AddController(new MachineClaims.ControllerEntry(Token, "umdf2", Index));
        try
        {
            // Without a serial variant of its own, the instance serial counts up by the index.
            _answers = FeatureStubTable.From(_inner, Index, _inner.SerialString!, Index);
            // A create holds the gate shared, so no removal of the sweeps crosses it.
            OwnerSweep.CreateGate.EnterReadLock();
            try { _device = factory(profile, new Owner(this)); }
            finally { OwnerSweep.CreateGate.ExitReadLock(); }
        }
        catch
        {
            ReleaseClaims();
            throw;
        }
        try
        {
            if (protocol != null)
            {
                _host = new ProtocolHost(_inner, protocol, Index, new DeviceChannel(_device), SubmitLock);
                Protocol = new HMDeviceProtocol(_host.Engine);
                _host.Start();
            }
            if (StreamClock.Compile(_inner, protocol?.Model.Registers ?? RegisterTable.Empty) is { } stream)
            {
                _stream = new DeviceClock<StreamTick>(
                    new StreamTick(stream, _host?.Engine.RegisterWords ?? [], RepeatLastFrame, () => Volatile.Read(ref _lastFrameAt)),
                    MissedTick.Drop, "HMStream_" + Profile.Id, false);
                // A register the stream reads may start or stop it.
                if (_host != null) _host.Engine.RegistersChanged += _stream.Wake;
                _stream.Start();
            }
            lock (SubmitLock)
                Ports.PublishInitialLocked();
        }
        catch
        {
            _stream?.Stop(2000);
            _host?.Dispose();
            _device.Dispose();
            ReleaseClaims();
            throw;
        }
    }

    /// <summary>Takes the controller off this program's owner record and lets its claims go.</summary>
    private void ReleaseClaims()
    {
        MachineClaims.RemoveController(Token);
        _indexClaim.Dispose();
        _identityClaim?.Dispose();
    }

    /// <summary>
    /// Creates the virtual device <paramref name="profile"/> describes and a controller to drive it.
    /// </summary>
    /// <exception cref="HMPayloadMissingException">No device host is installed and this build
    /// carries no driver for the machine.</exception>
    public static HMController Create(HMProfile profile)
    {
        ArgumentNullException.ThrowIfNull(profile);
        var factory = VirtualDeviceHost.Factory;
        if (factory == null)
        {
            HMBuildInfo.ThrowIfMissing(HMPayload.Driver, $"Creating a '{profile.Id}' controller needs the HIDMaestro driver.");
            throw new PlatformNotSupportedException(
                "No device host is installed in this process: the channel to the HIDMaestro driver is not part of this library.");
        }
        return new HMController(profile, factory);
    }

    /// <summary>Creates a controller on the device <paramref name="factory"/> makes.</summary>
    internal static HMController Create(HMProfile profile, VirtualDeviceFactory factory) =>
        new(profile, factory ?? throw new ArgumentNullException(nameof(factory)));

    /// <summary>
    /// Sends one gamepad state as the profile's input report.
    /// </summary>
    public void SubmitState(in HMGamepadState state)
    {
        ThrowIfDisposedInternal();
        if (_host == null && _builder.Report == null)
            throw new InvalidOperationException($"Profile '{Profile.Id}' declares no input report for a gamepad state.");
        var submitted = OnSubmitLatencyMicros;
        long t0 = submitted != null ? System.Diagnostics.Stopwatch.GetTimestamp() : 0;
        lock (SubmitLock)
        {
            ThrowIfDisposedInternal();
            ResolveSlots(in state, out _slots[0], out _slots[1], out _slots[2], out _slots[3], out _slots[4], out _slots[5]);
            if (_host != null)
                SubmitToProtocolLocked(in state);
            else
            {
                _builder.Build(in state, _slots, _frame);
                _device.WriteInput(_frame);
                FrameSentLocked(_frame, true);
            }
        }
        if (submitted != null)
            submitted((System.Diagnostics.Stopwatch.GetTimestamp() - t0) * 1_000_000 / System.Diagnostics.Stopwatch.Frequency);
    }

    /// <summary>
    /// Sends one input report as given, its report id first when the descriptor numbers reports.
    /// </summary>
    public void SubmitRaw(ReadOnlySpan<byte> report)
    {
        if (report.IsEmpty)
            throw new ArgumentException("An input report has at least one byte.", nameof(report));
        lock (SubmitLock)
        {
            ThrowIfDisposedInternal();
            _device.WriteInput(report);
        }
    }

    /// <summary>Sends the held modifiers and keys as the keyboard's input report.</summary>
    public void SubmitKeyboard(HMKeyModifiers modifiers, ReadOnlySpan<HMKey> keys)
    {
        var kbm = RequireKbm();
        lock (SubmitLock)
        {
            ThrowIfDisposedInternal();
            _device.WriteInput(kbm.PackKeyboard(modifiers, keys, _kbmBuffers));
        }
    }

    /// <summary>Sends the held consumer-control usages (media keys) as their input report.</summary>
    public void SubmitConsumer(ReadOnlySpan<ushort> usages)
    {
        var kbm = RequireKbm();
        lock (SubmitLock)
        {
            ThrowIfDisposedInternal();
            _device.WriteInput(kbm.PackConsumer(usages, _kbmBuffers));
        }
    }

    /// <summary>Sends one mouse state: motion that does not fit one report goes out in as many
    /// reports as it takes.</summary>
    public void SubmitMouse(in HMMouseState state)
    {
        var kbm = RequireKbm();
        lock (SubmitLock)
        {
            ThrowIfDisposedInternal();
            foreach (var frame in kbm.PackMouse(in state, ref _lastExtraButtons, ref _extraSent, _kbmBuffers))
                _device.WriteInput(frame);
        }
    }

    /// <summary>A protocol device takes the state as its state block, which its report programs
    /// read; a model without a state program keeps the block it has.</summary>
    private unsafe void SubmitToProtocolLocked(in HMGamepadState state)
    {
        if (_stateRunner == null) return;
        fixed (byte* d = _block)
        fixed (float* sl = _slots)
        fixed (uint* c = _counters)
            _stateRunner.Run(in state, sl, d, c);
        _host!.OnState(_block.AsSpan(0, _block.Length - ProgramForm.Slack - 1));
    }

    private KeyboardMousePacker RequireKbm()
    {
        ThrowIfDisposedInternal();
        return _kbm ?? throw new InvalidOperationException(
            $"Profile '{Profile.Id}' declares no keyboard, mouse or consumer-control collection.");
    }

    /// <summary>
    /// The six unit-range slots the report programs read: each stick axis from -1..1 to 0..1 and
    /// each trigger clamped to 0..1. NaN stays NaN, which every encoder reads as the rest position.
    /// </summary>
    internal void ResolveSlots(in HMGamepadState state,
        out float lx, out float ly, out float rx, out float ry, out float lt, out float rt)
    {
        lx = Axis(state.LeftStickX);
        ly = Axis(state.LeftStickY);
        rx = Axis(state.RightStickX);
        ry = Axis(state.RightStickY);
        lt = Trigger(state.LeftTrigger);
        rt = Trigger(state.RightTrigger);
    }

    private static float Axis(float v) => float.IsNaN(v) ? float.NaN : Math.Clamp((v + 1f) * 0.5f, 0f, 1f);
    private static float Trigger(float v) => float.IsNaN(v) ? float.NaN : Math.Clamp(v, 0f, 1f);

    /// <summary>Writes the hub report, for callers holding <see cref="SubmitLock"/>. A direct write
    /// goes to the host now; the first publication is remembered and written as well, so the host
    /// reads the ports' initial status.</summary>
    internal void WritePortsReportLocked(byte[] report, bool direct)
    {
        _device.WriteInput(report);
        FrameSentLocked(report, direct);
    }

    /// <summary>Keeps a copy of the hub report as the one a stream repeats, without writing it.</summary>
    internal void RememberPortsReportLocked(byte[] report)
    {
        if (_lastFrame == null || _lastFrame.Length != report.Length)
            _lastFrame = new byte[report.Length];
        report.CopyTo(_lastFrame, 0);
    }

    /// <summary>Notes a frame written: a stream repeats it, and a direct write (a submit) restarts
    /// the stream's period from now.</summary>
    private void FrameSentLocked(byte[] frame, bool direct)
    {
        if (_stream == null) return;
        RememberPortsReportLocked(frame);
        if (!direct) return;
        long now = System.Diagnostics.Stopwatch.GetTimestamp();
        Volatile.Write(ref _lastFrameAt, now);
        _stream.FrameSent(now);
    }

    /// <summary>One beat of the stream: the last frame again.</summary>
    private void RepeatLastFrame()
    {
        lock (SubmitLock)
        {
            if (Volatile.Read(ref _disposed) != 0 || _lastFrame == null) return;
            _device.WriteInput(_lastFrame);
            Volatile.Write(ref _lastFrameAt, System.Diagnostics.Stopwatch.GetTimestamp());
        }
    }

    internal void ThrowIfDisposedInternal() =>
        ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) != 0, this);

    private void OnOutput(HMOutputSource source, byte reportId, ReadOnlySpan<byte> data)
    {
        if (Volatile.Read(ref _disposed) != 0) return;
        if (_host != null && source == HMOutputSource.OutputReport)
        {
            // The protocol sees the report as the host wrote it, its id first; it passes on the
            // bytes it does not consume, which are what the events carry.
            int idBytes = reportId != 0 ? 1 : 0;
            var command = new byte[Math.Max(64, idBytes + data.Length)];
            if (idBytes != 0) command[0] = reportId;
            data.CopyTo(command.AsSpan(idBytes));
            int passed = _host.OnOutput(command, idBytes + data.Length, ProtocolHost.DeliveryTimeoutMs);
            if (passed <= 0) return;
            reportId = idBytes != 0 ? command[0] : (byte)0;
            data = command.AsSpan(idBytes, Math.Max(0, passed - idBytes));
        }
        if (source == HMOutputSource.FeatureReport && _answers != null)
        {
            // The answers keep the report as the host wrote it, its id first when the descriptor
            // numbers reports.
            var report = new byte[(reportId != 0 ? 1 : 0) + data.Length];
            if (reportId != 0) report[0] = reportId;
            data.CopyTo(report.AsSpan(report.Length - data.Length));
            _answers.OnSetFeature(reportId, report);
        }
        RaiseOutput(source, reportId, data);
        if (source != HMOutputSource.OutputReport) return;
        Ports.OnOutputReport(reportId, data);
        if (_kbm?.DecodeLeds(reportId, data) is HMKeyboardLeds leds
            && Interlocked.Exchange(ref _leds, (byte)leds) != (byte)leds)
            EventRaise.Each(KeyboardLedsChanged, this, leds, nameof(KeyboardLedsChanged));
    }

    private void RaiseOutput(HMOutputSource source, byte reportId, ReadOnlySpan<byte> data)
    {
        uint seq = (uint)Interlocked.Increment(ref _outputSeq);
        var output = OutputReceived;
        if (output != null)
            EventRaise.Each(output, this, new HMOutputPacket(source, reportId, data.ToArray(), seq), nameof(OutputReceived));
    }

    /// <summary>The host's read of a feature report: the profile's answer, raised as well when the
    /// answer asks to notify.</summary>
    private int OnGetFeature(byte reportId, Span<byte> answer)
    {
        if (_answers == null || Volatile.Read(ref _disposed) != 0) return -1;
        int length;
        bool notify;
        // An answer is valid until the table's next read, so it is copied out under one lock.
        lock (_answers)
        {
            length = _answers.Lookup(reportId, answer.Length, out notify);
            if (length < 0) return length;
            _answers.Answer(length).CopyTo(answer);
        }
        if (notify)
            RaiseOutput(HMOutputSource.FeatureRead, reportId, answer[Math.Min(length, reportId != 0 ? 1 : 0)..length]);
        return length;
    }

    /// <summary>Removes the device. Later submits throw <see cref="ObjectDisposedException"/>.</summary>
    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        _stream?.Stop(2000);
        _host?.Dispose();
        _host?.DeviceRemoved();
        lock (SubmitLock)
            _device.Dispose();
        ReleaseClaims();
    }

    /// <summary>The protocol host's writes, delivered to the device: the live feature it answers
    /// with and the input report. The device takes each write at once and acknowledges none.</summary>
    private sealed class DeviceChannel(IVirtualDevice device) : IHostChannel
    {
        private uint _ticket;

        public bool AcknowledgesDelivery => false;

        public uint Write(byte[] feature, int featureLength, byte[] report, int reportLength)
        {
            if (featureLength > 0) device.WriteFeature(feature.AsSpan(0, featureLength));
            if (reportLength > 0) device.WriteInput(report.AsSpan(0, reportLength));
            return ++_ticket;
        }

        public bool Delivered(uint ticket, int waitMs) => true;
    }

    /// <summary>The controller's side of its device, kept apart so the callbacks stay internal.</summary>
    private sealed class Owner(HMController controller) : IVirtualDeviceOwner
    {
        public void OnOutput(HMOutputSource source, byte reportId, ReadOnlySpan<byte> data) =>
            controller.OnOutput(source, reportId, data);

        public int OnGetFeature(byte reportId, Span<byte> answer) => controller.OnGetFeature(reportId, answer);

        public void OnDeviceReset()
        {
            if (Volatile.Read(ref controller._disposed) == 0)
                controller.Ports.OnDeviceReset();
        }
    }
}
