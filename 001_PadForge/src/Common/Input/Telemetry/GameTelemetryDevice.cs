using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using PadForge.Common.Telemetry;
using PadForge.Engine;
using PadForge.Engine.Common;

namespace PadForge.Common.Input.Telemetry;

/// <summary>
/// An input device fed by a game's live telemetry: UDP packets and Kunos shared memory become axes (speed, RPM, pedals,
/// steering, custom variables) and buttons (driving, reverse, neutral, gears) that the user can map.
/// </summary>
internal sealed partial class GameTelemetryDevice : ISdlInputDevice, IDisposable
{
    /// <summary>UDP ports that another telemetry reader may also want.</summary>
    internal static bool IsSharedPort(int port) => port is 5606 or 20777 or 49001;

    public static GameTelemetryDevice FromCurrentSettings()
    {
        int version = GameTelemetryRuntime.Version;
        GameTelemetryRuntime.ReadFormats(out CompiledTelemetryFormat[] formats, out TelemetryVariable[] tiles);
        CompiledTelemetryFormat[] detectable = Array.FindAll(formats, f => f.Detectable);
        var reader = new TelemetryReader(GameTelemetryRuntime.Format, GameTelemetryRuntime.FindPinned(formats), detectable, tiles.Length);
        return new GameTelemetryDevice(GameTelemetryRuntime.Port, reader, tiles, version);
    }

    /// <summary>
    /// Counts up to the highest slot listed rather than the number of entries, so a gap still
    /// counts: slots 0-6 plus 9 give 10. Relies on the last entry being the highest and on the
    /// array never being empty.
    /// </summary>
    public int NumAxes => _axisIndices[^1] + 1;
    public int NumButtons => ButtonCount;
    public int RawButtonCount => ButtonCount;
    public int NumHats => 0;
    public int[] SupportedButtonIndices => null;
    public int[] SupportedAxisIndices => _axisIndices;
    public nint GamepadHandle => nint.Zero;

    public bool HasRumble => false;
    public bool HasRumbleTriggers => false;
    public bool HasHaptic => false;
    public HapticEffectStrategy HapticStrategy => HapticEffectStrategy.None;
    public bool HasGyro => false;
    public bool HasAccel => false;
    public bool HasTouchpad => false;
    public nint HapticHandle => nint.Zero;
    public uint HapticFeatures => 0;
    public int NumHapticAxes => 0;

    public bool IsAttached => _attached && !_disposed;
    public ushort VendorId => 0x4754;   // "GT"
    public ushort ProductId => 0x5544;  // "UD"
    public string SerialNumber => string.Empty;
    public string SdlGuid => string.Empty;

    public int GetInputDeviceType() => (int)PadDeviceType.GameTelemetry;

    public bool SetRumble(ushort low, ushort high, uint durationMs = 0xFFFFFFFF) => false;
    public bool StopRumble() => false;

    /// <summary>
    /// The name shown for an axis: the fixed axes first, then the user's variables by their slot. Unknown slots get an empty name.
    /// </summary>
    internal static string AxisName(int index, TelemetryVariable[] variables)
    {
        // Axes 0-6 are the fixed ones, and variable slot k sits at axis 7 + k, so axis 9 is slot
        // 2. With two variables on one slot the first wins.
        if (index < s_axisNames.Length)
            return s_axisNames[index];
        foreach (var variable in variables)
            if (variable.Slot == index - s_axisNames.Length)
                return variable.Name;
        return string.Empty;
    }

    /// <summary>
    /// Same layout as Fill: 0-2 are fixed, then index 3 is gear 1, index 4 is gear 2, and so on.
    /// </summary>
    internal static string ButtonName(int index) => index switch
    {
        0 => "Driving",
        1 => "Reverse",
        2 => "Neutral",
        _ => "Gear " + (index - 2)
    };

    public DeviceObjectItem[] GetDeviceObjects()
    {
        int axisCount = _axisIndices.Length;
        var objects = new DeviceObjectItem[axisCount + ButtonCount];
        for (int i = 0; i < axisCount; i++)
        {
            // The list holds only the supported slots, so InputIndex and Offset follow the slot,
            // not i, at four bytes per slot. Slots past the fixed axes reuse the ZAxis GUID.
            int slot = _axisIndices[i];
            objects[i] = new DeviceObjectItem
            {
                Name = AxisName(slot, _variables),
                ObjectType = DeviceObjectTypeFlags.Axis,
                ObjectTypeGuid = slot < s_axisGuids.Length ? s_axisGuids[slot] : ObjectGuid.ZAxis,
                InputIndex = slot,
                Offset = slot * 4
            };
        }
        for (int i = 0; i < ButtonCount; i++)
        {
            objects[axisCount + i] = new DeviceObjectItem
            {
                Name = ButtonName(i),
                ObjectType = DeviceObjectTypeFlags.Button,
                ObjectTypeGuid = ObjectGuid.Button,
                InputIndex = i
            };
        }
        return objects;
    }

    // ----- UDP ---------------------------------------------------------------

    /// <summary>Which port the user listens on - the one their game sends to.</summary>
    public int Port => _port;

    /// <summary>The local port actually bound, once <see cref="Open"/> succeeded. Zero before that.</summary>
    internal int BoundPort => (_socket?.LocalEndPoint as IPEndPoint)?.Port ?? 0;

    /// <summary>The address actually bound. Null before <see cref="Open"/>.</summary>
    internal IPAddress BoundAddress => (_socket?.LocalEndPoint as IPEndPoint)?.Address;

    /// <summary>
    /// Bumps whenever the status shown to the user changes - a new peer, source, car or listen state. Readers fetch
    /// <see cref="Status"/> only when this moves.
    /// </summary>
    public int StatusVersion => _statusVersion;

    public TelemetryStatus Status
    {
        get
        {
            // Built under the lock so peer, source, year and name come from one consistent moment.
            lock (_stateLock)
                return new TelemetryStatus(_listen, _port, _source, _f1Year, _customName, _peer, GameTelemetryRuntime.ForwardPort);
        }
    }

    /// <summary>The format this reader parses.</summary>
    public GameTelemetryFormat Format => _reader.Format;

    /// <summary>
    /// Opens the UDP port and/or the shared memory. A port already taken still leaves the device attached; <see cref="RetryBind"/>
    /// tries it again later. Returns false only once disposed.
    /// </summary>
    public bool Open()
    {
        if (_disposed)
            return false;

        // A failed bind is not an error here: it leaves the listen state at PortInUse and the
        // device still attaches.
        if (_reader.ReadsUdp)
            BindUdp();

        if (_reader.ReadsSharedMemory)
            _kunos = _kunosFactory();

        _attached = true;
        _statusVersion++;
        return true;
    }

    /// <summary>
    /// Retries a port that was taken, with a single attempt. Returns true only when the port came free this time.
    /// </summary>
    internal bool RetryBind()
    {
        // Only a port left at PortInUse is retried, so a listening socket is never rebound and no
        // second receive thread starts.
        if (_disposed || !_reader.ReadsUdp || _listen != TelemetryListenState.PortInUse)
            return false;

        BindUdp();
        if (_listen != TelemetryListenState.Listening)
            return false;

        lock (_stateLock)
            _statusVersion++;
        return true;
    }

    private void BindUdp()
    {
        BindAttempts++;

        // Test hook: the shared ports count as already taken.
        if (OffLimitsForTest && IsSharedPort(_port))
        {
            _listen = TelemetryListenState.PortInUse;
            return;
        }

        try
        {
            NetworkListenerGate.Enter(BindAddress);

            // Ask the telemetry hub to give up the port before binding it exclusively.
            TelemetryHub.YieldPort(_port);
            // Set right after yielding, so the failure path below and Dispose hand the port back
            // exactly once.
            _yieldedPort = true;

            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Stored before Bind so the failure path can dispose a socket whose bind threw.
            _socket = socket;

            // Opt out of Windows' "connection reset on a closed datagram" - no peer can matter to a one-way listener.
            try { socket.IOControl(SIO_UDP_CONNRESET, new byte[4], null); }
            catch { }

            // Must be set before Bind. With it no other socket can share the port, so a port
            // already held makes the bind throw and lands in PortInUse.
            socket.ExclusiveAddressUse = true;
            socket.Bind(new IPEndPoint(BindAddress, _port));

            // A failure creating or binding this sender also drops the listener into PortInUse and
            // closes the socket bound above.
            var forward = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try { forward.IOControl(SIO_UDP_CONNRESET, new byte[4], null); }
            catch { }

            // Any free loopback port for the forwarding sender - see Forward.
            forward.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            _forward = forward;

            // Set before the thread starts, or the loop would see false and exit at once.
            _running = true;
            _listen = TelemetryListenState.Listening;
            // Re-arms the failure log, so the first failure after a successful bind is logged
            // again.
            _bindFailureLogged = false;

            _thread = new Thread(ReceiveLoop)
            {
                Name = "PadForge.GameTelemetryUdp",
                IsBackground = true
            };
            _thread.Start();

            SdlDiagLog.WriteLine($"Game telemetry: listening on UDP port {_port}");

            // A non-loopback bind needs an inbound firewall rule for remote senders.
            if (!IPAddress.IsLoopback(BindAddress))
                _configureFirewall(_port);
        }
        catch (Exception ex)
        {
            // Any exception on the way counts as PortInUse, not only a taken port.
            _listen = TelemetryListenState.PortInUse;

            try { _socket?.Dispose(); }
            catch { }

            try { _forward?.Dispose(); }
            catch { }

            _socket = null;
            _forward = null;
            // Hand the port back to the hub.
            ReclaimHubPort();

            if (!_bindFailureLogged)
            {
                _bindFailureLogged = true;
                SdlDiagLog.WriteLine($"Game telemetry: UDP port {_port} bind failed: {ex.Message}");
            }
        }
    }

    private void ReceiveLoop()
    {
        // 64 KiB holds the largest possible UDP datagram, so no packet is cut short.
        var buf = new byte[65536];
        // Reused across receives, so no new endpoint is allocated per packet.
        EndPoint any = new IPEndPoint(IPAddress.Any, 0);
        IPAddress lastPeer = null;
        int consecutiveErrors = 0;

        while (_running)
        {
            int n;
            // Dispose closes the socket, which surfaces here as ObjectDisposedException or as
            // SocketException with _running already false; both end the loop.
            try
            {
                n = _socket.ReceiveFrom(buf, ref any);
                consecutiveErrors = 0;
            }
            catch (ObjectDisposedException) { break; }
            catch (SocketException)
            {
                // Stopped means no more data will ever arrive; anything else is transient.
                if (!_running)
                    break;
                // After more than ten errors in a row each retry waits 50 ms, so a lasting fault
                // does not spin a core. One good receive resets the count.
                if (++consecutiveErrors > 10)
                    Thread.Sleep(50);
                continue;
            }
            catch (Exception) { break; }

            // Forwarded before parsing, so the other tool also gets packets the reader rejects.
            Forward(buf, n);

            string peer = null;
            // A peer string is made only when the sender's address changes; null tells Receive
            // nothing changed.
            if (any is IPEndPoint ep && !ep.Address.Equals(lastPeer))
            {
                lastPeer = ep.Address;
                peer = lastPeer.ToString();
            }

            // A packet that throws while parsing is dropped without stopping the thread.
            try { Receive(buf.AsSpan(0, n), peer); }
            catch { }
        }
    }

    /// <summary>
    /// Hands a copy of each packet to the user's forwarding port, so another tool can read the same feed. Loopback only, a no-op
    /// when unset or equal to the listening port, send failures ignored.
    /// </summary>
    private void Forward(byte[] buf, int n)
    {
        int port = GameTelemetryRuntime.ForwardPort;
        // Read once into locals, so a Dispose that nulls the field between the check and the send
        // cannot cause a null dereference.
        var socket = _forward;
        // Sending to the listening port would feed every packet back into this listener.
        if (port <= 0 || port == _port || socket == null)
            return;

        // One endpoint per port, rebuilt only when the forward port changes.
        var endpoint = _forwardEndpoint;
        if (endpoint == null || endpoint.Port != port)
            _forwardEndpoint = endpoint = new IPEndPoint(IPAddress.Loopback, port);

        try { socket.SendTo(buf, 0, n, SocketFlags.None, endpoint); }
        catch { }
    }

    private void Receive(ReadOnlySpan<byte> packet, string peer)
    {
        long now = _now();
        bool fresh;

        lock (_stateLock)
        {
            if (peer != null && peer != _peer)
            {
                _peer = peer;
                _statusVersion++;
            }

            // Read returns true only for a new frame, and only then are status and frame count
            // updated.
            fresh = _reader.Read(packet, now);
            if (fresh)
                NoteFrame();
        }
    }

    /// <summary>CRITICAL: called with <see cref="_stateLock"/> held.</summary>
    private void NoteFrame()
    {
        var frame = _reader.Frame;
        // Only a change of source, year or name bumps the version, so readers are not woken by
        // every frame.
        if (frame.Source != _source || frame.F1Year != _f1Year || !string.Equals(frame.CustomName, _customName, StringComparison.Ordinal))
        {
            _source = frame.Source;
            _f1Year = frame.F1Year;
            _customName = frame.CustomName;
            _statusVersion++;
        }

        // 1, 2, 4, ... 64, then every 4096th frame, so the diag log is not flooded.
        long n = Interlocked.Increment(ref _frames);
        // n & (n - 1) is zero only for powers of two. The factor 3.6 turns m/s into km/h.
        if ((n <= 64 && (n & (n - 1)) == 0) || (n & 4095) == 0)
            SdlDiagLog.WriteLine($"Game telemetry: frame #{n} from {frame.Source} speed={frame.SpeedMs * 3.6f:F0}km/h rpm={frame.Rpm:F0}/{frame.MaxRpm:F0} gear={frame.Gear} thr={frame.Throttle:F2} brk={frame.Brake:F2}");
    }

    // ----- Shared --------------------------------------------------------------

    public CustomInputState GetCurrentState(bool forceRaw = false)
    {
        if (_disposed || !_attached)
            return null;

        long now = _now();
        var kunos = _kunos;
        // The shared memory is read outside the lock; only parsing its views takes it.
        if (kunos != null && kunos.TryRead(now))
        {
            lock (_stateLock)
            {
                if (_reader.ReadKunos(kunos.Physics, kunos.Statics, kunos.Graphics, now))
                    NoteFrame();
            }
        }

        lock (_stateLock)
        {
            var frame = _reader.Frame;

            // Truck simulators get a longer quiet window before the frame counts as stale.
            long hold = frame.Source == TelemetrySource.TruckSimulator ? TruckSimulatorHoldMs : SilenceMs;
            // A LastFrameMs of zero means no frame yet, which never counts as live.
            bool live = _reader.LastFrameMs != 0 && now - _reader.LastFrameMs <= hold;
            if (live)
            {
                Fill(frame);
            }
            else
            {
                // Clearing the source means the next frame from the same game counts as a change
                // and bumps the version again.
                Rest();
                if (_source != TelemetrySource.None)
                {
                    _source = TelemetrySource.None;
                    _f1Year = 0;
                    _customName = string.Empty;
                    _statusVersion++;
                }
            }

            // Published whether live or not, with the flag telling readers which.
            GameTelemetryRuntime.Publish(frame, _variables, live, now);

            // The caller gets a copy, so the next call can rewrite _state while the caller still
            // holds this one.
            var snapshot = _statePool.Next();
            _state.CopyInto(snapshot);
            return snapshot;
        }
    }

    /// <summary>CRITICAL: called with <see cref="_stateLock"/> held.</summary>
    private void Fill(TelemetryFrame f)
    {
        var axes = _state.Axis;
        // The floor of 1 keeps the divisor positive. For example, 50 m/s is 180 km/h, and with a
        // full speed of 300 that is 0.6, or 39321.
        float full = Math.Max(1, GameTelemetryRuntime.FullSpeedKmh);
        axes[0] = Unipolar(f.SpeedMs * 3.6f / full);
        // A MaxRpm of zero reads as 0 rather than dividing by zero.
        axes[1] = Unipolar(f.MaxRpm > 0 ? f.Rpm / f.MaxRpm : 0f);
        axes[2] = Unipolar(f.Throttle);
        axes[3] = Unipolar(f.Brake);
        axes[4] = Unipolar(f.Clutch);
        axes[5] = Unipolar(f.Handbrake);
        axes[6] = Centered(f.Steering);

        // Custom variables are scaled from their Min..Max range to 0-1.
        for (int i = 0; i < _variables.Length; i++)
        {
            var variable = _variables[i];
            // Variables with a slot outside 0..MaxVariableAxes-1 get no axis. Values pair with
            // variables by list position, not by slot, and a missing value counts as 0.
            if (variable.Slot >= 0 && variable.Slot < GameTelemetryRuntime.MaxVariableAxes)
            {
                float value = i < f.Variables.Length ? f.Variables[i] : 0f;
                double span = variable.Max - variable.Min;
                // For example, Min 20, Max 120 and value 70 give 0.5, or 32768. A zero span
                // becomes a step: 1 at or above Max, else 0. A Max below Min runs the scale
                // backwards.
                double share = span != 0 ? (value - variable.Min) / span : (value >= variable.Max ? 1d : 0d);
                axes[7 + variable.Slot] = Unipolar((float)share);
            }
        }

        var buttons = _state.Buttons;
        // All buttons are cleared first, so at most one gear button is lit per frame.
        for (int i = 0; i < ButtonCount; i++)
            buttons[i] = false;

        // A game that doesn't report driving counts as driving.
        buttons[0] = !f.DrivingReported || f.Driving;

        // A gear above MaxGearButtons lights no gear button.
        if (f.Gear < 0)
            buttons[1] = true;
        else if (f.Gear == 0)
            buttons[2] = true;
        else if (f.Gear <= MaxGearButtons)
            buttons[3 + f.Gear - 1] = true;
    }

    /// <summary>CRITICAL: called with <see cref="_stateLock"/> held.</summary>
    private void Rest()
    {
        var axes = _state.Axis;
        // NumAxes reaches the highest slot, so variable axes rest at 0 too.
        for (int i = 0; i < NumAxes; i++)
            axes[i] = 0;
        // Steering rests at centre, not at full left.
        axes[6] = 32768;

        var buttons = _state.Buttons;
        for (int i = 0; i < ButtonCount; i++)
            buttons[i] = false;
    }

    /// <summary>
    /// 0..1 maps to 0..65535, and NaN and infinities read as 0.
    /// </summary>
    internal static int Unipolar(float share) =>
        float.IsFinite(share) ? (int)MathF.Round(Math.Clamp(share, 0f, 1f) * 65535f) : 0;

    internal static int Centered(float value)
    {
        if (!float.IsFinite(value))
            return 32768;
        float v = Math.Clamp(value, -1f, 1f);
        // Each half has its own scale so both ends land exactly: -1 gives 0, 0 gives 32768 and 1
        // gives 65535. NaN and infinities read as centre.
        return v >= 0f
            ? (int)MathF.Round(32768f + v * 32767f)
            : (int)MathF.Round(32768f + v * 32768f);
    }

    /// <summary>Feeds a packet in as though it had arrived on the socket. For tests.</summary>
    internal void InjectUdp(byte[] packet, string peer)
    {
        Forward(packet, packet.Length);
        Receive(packet, peer);
    }

    /// <summary>Attaches without opening a socket, for tests that drive the reader directly.</summary>
    internal void AttachForTest() => _attached = true;

    public void Dispose()
    {
        if (_disposed)
            return;
        // The flags go down first, so GetCurrentState returns null and IsAttached is false while
        // teardown runs.
        _disposed = true;
        _attached = false;

        // Cleared before the close so the receive loop's error path breaks instead of retrying.
        _running = false;
        try { _socket?.Close(); }
        catch { }

        // Bounded: the receive loop wakes on the close above.
        try { _thread?.Join(50); }
        catch { }
        _thread = null;
        _socket = null;

        try { _forward?.Close(); }
        catch { }
        _forward = null;
        // The socket is closed by now, so the hub can bind the port it gets back.
        ReclaimHubPort();

        try { _kunos?.Dispose(); }
        catch { }
        _kunos = null;

        // Clears the published values so the last car's numbers don't linger.
        GameTelemetryRuntime.ClearValues();
    }

    /// <summary>Hands the yielded port back to the telemetry hub, once.</summary>
    private void ReclaimHubPort()
    {
        if (!_yieldedPort)
            return;
        _yieldedPort = false;
        TelemetryHub.ReclaimPort(_port);
    }

    /// <summary>A stable GUID from a string via MD5.</summary>
    private static Guid Md5Guid(string identifier)
    {
        using var md5 = MD5.Create();
        // MD5 yields exactly the 16 bytes a Guid takes, and the same string always gives the same
        // GUID.
        return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(identifier)));
    }

    /// <summary>
    /// This order fixes the axis slots: Fill writes speed to 0 through steering to 6, and Rest
    /// centres slot 6. s_axisGuids follows the same order.
    /// </summary>
    private static readonly string[] s_axisNames = { "Speed", "RPM", "Throttle", "Brake", "Clutch", "Handbrake", "Steering" };

    private static readonly Guid[] s_axisGuids =
    {
        ObjectGuid.XAxis, ObjectGuid.YAxis, ObjectGuid.ZAxis, ObjectGuid.RxAxis, ObjectGuid.RyAxis, ObjectGuid.RzAxis, ObjectGuid.ZAxis
    };
}
