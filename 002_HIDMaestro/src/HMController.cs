using HIDMaestro.Internal;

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
    /// <summary>The hub report as last written, kept so a stream can repeat it.</summary>
    private byte[]? _portsReport;
    /// <summary>The host's last LED report, -1 until it sends one.</summary>
    private int _leds = -1;
    private int _outputSeq;
    private int _disposed;

    /// <summary>Held by every submit, so each report is built and written whole.</summary>
    internal readonly object SubmitLock = new();

    /// <summary>Called after each submit with its time in microseconds, the wait for the lock
    /// included; null for none.</summary>
    public Action<long>? OnSubmitLatencyMicros { get; set; }

    /// <summary>The profile the device presents.</summary>
    public HMProfile Profile { get; }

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
    /// LEDs), on the device's thread. The packet's data is valid only during the call.</summary>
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
        _device = factory(profile, new Owner(this));
        try
        {
            lock (SubmitLock)
                Ports.PublishInitialLocked();
        }
        catch
        {
            _device.Dispose();
            throw;
        }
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
        if (_builder.Report == null)
            throw new InvalidOperationException($"Profile '{Profile.Id}' declares no input report for a gamepad state.");
        var submitted = OnSubmitLatencyMicros;
        long t0 = submitted != null ? System.Diagnostics.Stopwatch.GetTimestamp() : 0;
        lock (SubmitLock)
        {
            ThrowIfDisposedInternal();
            ResolveSlots(in state, out _slots[0], out _slots[1], out _slots[2], out _slots[3], out _slots[4], out _slots[5]);
            _builder.Build(in state, _slots, _frame);
            _device.WriteInput(_frame);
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
        RememberPortsReportLocked(report);
        _device.WriteInput(report);
    }

    /// <summary>Keeps a copy of the hub report as the one to repeat, without writing it.</summary>
    internal void RememberPortsReportLocked(byte[] report)
    {
        if (_portsReport == null || _portsReport.Length != report.Length)
            _portsReport = new byte[report.Length];
        report.CopyTo(_portsReport, 0);
    }

    internal void ThrowIfDisposedInternal() =>
        ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) != 0, this);

    private void OnOutput(HMOutputSource source, byte reportId, ReadOnlySpan<byte> data)
    {
        if (Volatile.Read(ref _disposed) != 0) return;
        uint seq = (uint)Interlocked.Increment(ref _outputSeq);
        var output = OutputReceived;
        if (output != null)
            EventRaise.Each(output, this, new HMOutputPacket(source, reportId, data.ToArray(), seq), nameof(OutputReceived));
        if (source != HMOutputSource.OutputReport) return;
        Ports.OnOutputReport(reportId, data);
        if (_kbm?.DecodeLeds(reportId, data) is HMKeyboardLeds leds
            && Interlocked.Exchange(ref _leds, (byte)leds) != (byte)leds)
            EventRaise.Each(KeyboardLedsChanged, this, leds, nameof(KeyboardLedsChanged));
    }

    /// <summary>Removes the device. Later submits throw <see cref="ObjectDisposedException"/>.</summary>
    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        lock (SubmitLock)
            _device.Dispose();
    }

    /// <summary>The controller's side of its device, kept apart so the callbacks stay internal.</summary>
    private sealed class Owner(HMController controller) : IVirtualDeviceOwner
    {
        public void OnOutput(HMOutputSource source, byte reportId, ReadOnlySpan<byte> data) =>
            controller.OnOutput(source, reportId, data);

        public void OnDeviceReset()
        {
            if (Volatile.Read(ref controller._disposed) == 0)
                controller.Ports.OnDeviceReset();
        }
    }
}
