using System.Collections;

namespace HIDMaestro;

/// <summary>
/// A profile's ports, one controller behind each: Ports[0] is port 1, so every index here is
/// 0-based where the port numbers are 1-based.
/// </summary>
public sealed class HMPortSet : IReadOnlyList<HMPort>
{
    private readonly HMController _controller;
    private readonly Internal.PortLayout? _in;
    private readonly Internal.PortLayout? _out;
    private readonly HMPort[] _ports;
    private readonly byte _outputReportId;
    /// <summary>
    /// The arrays start out empty, so a profile without an extendedReport allocates nothing and
    /// every port list stays empty.
    /// </summary>
    private readonly byte[] _report = Array.Empty<byte>();
    private readonly int[] _connection = Array.Empty<int>();
    private readonly bool[] _flags = Array.Empty<bool>();
    private readonly byte[] _scratch = Array.Empty<byte>();
    private readonly Internal.VendorBlobCodec.EncoderState[] _encoders = Array.Empty<Internal.VendorBlobCodec.EncoderState>();
    private readonly int[][] _output = Array.Empty<int[]>();

    internal HMPortSet(HMController controller, Internal.ControllerProfile profile)
    {
        _controller = controller;
        profile.ValidatePorts();
        _in = Internal.PortLayout.Of(
            profile.ExtendedReport, $"Profile '{profile.Id}': extendedReport", false);
        _out = Internal.PortLayout.Of(
            profile.ExtendedOutputReport, $"Profile '{profile.Id}': extendedOutputReport", true);
        // Flags is set before the early return, so it exists even when the profile declares no
        // ports.
        Flags = new HMPortFlags(this, _in);
        if (_in == null)
        {
            _ports = Array.Empty<HMPort>();
            return;
        }
        var spec = profile.ExtendedReport!;
        _report = new byte[spec.Size];
        // Byte 0 of the report holds the report id, so the offsets from BlockAt are measured from
        // the start of the whole report.
        _report[0] = spec.ReportIdByte;
        _connection = new int[_in.Count];
        _flags = new bool[_in.Flags.Count];
        // Flags start at the profile's defaults, because every status byte is built from them.
        for (int f = 0; f < _flags.Length; f++)
            _flags[f] = _in.FlagDefault(f);
        _scratch = new byte[_in.Stride];
        _encoders = new Internal.VendorBlobCodec.EncoderState[_in.Count];
        _ports = new HMPort[_in.Count];
        for (int p = 0; p < _in.Count; p++)
        {
            _encoders[p] = new Internal.VendorBlobCodec.EncoderState();
            _ports[p] = new HMPort(this, p + 1);
            // Every port starts out with nothing plugged in.
            if (_in.StatusByte >= 0)
                _report[_in.BlockAt(p) + _in.StatusByte] = _in.Status(0, _flags);
        }
        if (_out != null)
        {
            _out.PrepareOutput("extendedOutputReport");
            _outputReportId = profile.ExtendedOutputReport!.ReportIdByte;
            // Output values are kept per port and per field, in OutputNames order, so
            // OnOutputReport and GetOutput can index by position.
            _output = new int[_in.Count][];
            for (int p = 0; p < _in.Count; p++)
                _output[p] = new int[_out.OutputNames.Count];
        }
    }

    /// <summary>The controller these ports belong to.</summary>
    public HMController Controller => _controller;

    /// <summary>Number of ports: the ports are 1..Count.</summary>
    public int Count => _ports.Length;

    /// <summary>The port at index (0-based: <c>Ports[0]</c> is port 1).</summary>
    public HMPort this[int index] => _ports[index];

    public IEnumerator<HMPort> GetEnumerator() => ((IEnumerable<HMPort>)_ports).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => _ports.GetEnumerator();

    /// <summary>The flags the profile declares for its ports (see <see cref="HMPortFlags"/>).</summary>
    public HMPortFlags Flags { get; }

    /// <summary>Connection names a port accepts: index 0 is empty, nothing plugged in.</summary>
    public IReadOnlyList<string> Connections => _in?.Connections ?? Array.Empty<string>();

    /// <summary>Names of the per-port output fields GetOutput and OutputChanged use.</summary>
    public IReadOnlyList<string> OutputNames => _out?.OutputNames ?? Array.Empty<string>();

    internal void PublishInitialLocked()
    {
        if (_in != null)
            _controller.WritePortsReportLocked(_report, false);
    }

    internal void RememberReportLocked()
    {
        if (_in != null)
            _controller.RememberPortsReportLocked(_report);
    }

    internal string ConnectionOf(int port)
    {
        RequireStatus();
        lock (_controller.SubmitLock)
            return _in!.Connections[_connection[port]];
    }

    internal bool IsConnected(int port)
    {
        RequireStatus();
        lock (_controller.SubmitLock)
            return _connection[port] != 0;
    }

    internal void Connect(int port, string? connection)
    {
        RequireStatus();
        // A null connection means index 1, the first connection after the empty one.
        int index = connection == null ? 1 : _in!.ConnectionIndex(connection);
        lock (_controller.SubmitLock)
        {
            _controller.ThrowIfDisposedInternal();
            // A neutral state is encoded only when an empty port gets a controller. Changing the
            // connection type of an occupied port keeps its current data.
            bool wasEmpty = _connection[port] == 0;
            SetConnectionLocked(port, index);
            if (wasEmpty && index != 0)
                EncodeLocked(port, default);
            _controller.WritePortsReportLocked(_report, true);
        }
    }

    internal void Connect(int port, string? connection, in HMGamepadState state)
    {
        RequireStatus();
        int index = connection == null ? 1 : _in!.ConnectionIndex(connection);
        // This check runs before the lock, so passing the empty connection changes nothing.
        if (index == 0)
            throw new ArgumentException("The empty connection holds no controller, so it takes no input. Use Disconnect.",
                nameof(connection));
        lock (_controller.SubmitLock)
        {
            _controller.ThrowIfDisposedInternal();
            SetConnectionLocked(port, index);
            // A nonzero connection does not clear the data, so the given state has to be encoded
            // right after it. The status and the data then go out in one report.
            EncodeLocked(port, in state);
            _controller.WritePortsReportLocked(_report, true);
        }
    }

    /// <summary>
    /// A layout either has a contiguous data range (DataLo, DataLength) or uses the whole stride
    /// except the status byte. In both cases the status byte is never overwritten.
    /// </summary>
    private void EncodeLocked(int port, in HMGamepadState state)
    {
        var layout = _in!;
        _controller.ResolveSlots(in state,
            out float lx, out float ly, out float rx, out float ry, out float lt, out float rt);
        Internal.VendorBlobCodec.EncodeInput(layout.FieldSpec, in state,
            lx, ly, rx, ry, lt, rt, _scratch, _encoders[port]);
        int block = layout.BlockAt(port);
        if (layout.DataLo >= 0)
        {
            _scratch.AsSpan(layout.DataLo, layout.DataLength)
                .CopyTo(_report.AsSpan(block + layout.DataLo));
            return;
        }
        for (int i = 0; i < layout.Stride; i++)
            if (i != layout.StatusByte)
                _report[block + i] = _scratch[i];
    }

    internal void Disconnect(int port)
    {
        RequireStatus();
        lock (_controller.SubmitLock)
        {
            _controller.ThrowIfDisposedInternal();
            SetConnectionLocked(port, 0);
            _controller.WritePortsReportLocked(_report, true);
        }
    }

    private void RequireStatus()
    {
        if (_in == null || _in.StatusByte < 0)
            throw new InvalidOperationException(
                $"Profile '{_controller.Profile.Id}' declares no port status byte, so its ports have no connection.");
    }

    private void SetConnectionLocked(int port, int connection)
    {
        int block = _in!.BlockAt(port);
        _report[block + _in.StatusByte] = _in.Status(connection, _flags);
        _connection[port] = connection;
        // Disconnecting zeroes the block's data, so an empty port never carries the last input it
        // had.
        if (connection == 0)
            ClearData(block);
    }

    private void ClearData(int block)
    {
        var layout = _in!;
        if (layout.DataLo >= 0)
        {
            _report.AsSpan(block + layout.DataLo, layout.DataLength).Clear();
            return;
        }
        for (int i = 0; i < layout.Stride; i++)
            if (i != layout.StatusByte)
                _report[block + i] = 0;
    }

    /// <summary>State submit for callers already holding SubmitLock.</summary>
    internal void SubmitLocked(int port, in HMGamepadState state, bool direct,
        float lx, float ly, float rx, float ry, float lt, float rt)
    {
        var layout = _in!;
        Internal.VendorBlobCodec.EncodeInput(layout.FieldSpec, in state,
            lx, ly, rx, ry, lt, rt, _scratch, _encoders[port]);
        int block = layout.BlockAt(port);
        if (layout.DataLo >= 0)
        {
            _scratch.AsSpan(layout.DataLo, layout.DataLength)
                .CopyTo(_report.AsSpan(block + layout.DataLo));
        }
        else
        {
            for (int i = 0; i < layout.Stride; i++)
                if (i != layout.StatusByte)
                    _report[block + i] = _scratch[i];
        }
        // Submitting to an empty port plugs in connection 1. The data is already copied, and a
        // nonzero connection leaves it in place.
        if (layout.StatusByte >= 0 && _connection[port] == 0)
            SetConnectionLocked(port, 1);
        _controller.WritePortsReportLocked(_report, direct);
    }

    internal void Submit(int port, in HMGamepadState state)
    {
        // Checking before the lock avoids the wait and the timing when the controller is already
        // disposed.
        _controller.ThrowIfDisposedInternal();
        var submitted = _controller.OnSubmitLatencyMicros;
        // The timestamp is taken only when a listener exists, and the wait for the lock counts
        // toward the latency.
        long t0 = submitted != null ? System.Diagnostics.Stopwatch.GetTimestamp() : 0;
        lock (_controller.SubmitLock)
        {
            _controller.ThrowIfDisposedInternal(); // Dispose may have run while waiting on the lock
            _controller.ResolveSlots(in state,
                out float lx, out float ly, out float rx, out float ry, out float lt, out float rt);
            SubmitLocked(port, in state, true, lx, ly, rx, ry, lt, rt);
        }
        // The callback runs outside the lock. For example, 25 ticks at a Frequency of 10,000,000
        // give 2 µs, because integer division drops the rest.
        if (submitted != null)
            submitted((System.Diagnostics.Stopwatch.GetTimestamp() - t0) * 1_000_000 / System.Diagnostics.Stopwatch.Frequency);
    }

    // The data bytes only; the status byte is skipped, so a submission never changes the connection.
    internal void SubmitRaw(int port, ReadOnlySpan<byte> data)
    {
        var layout = _in!;
        // For example, a stride of 8 with a status byte takes 7 data bytes.
        int expected = layout.DataLo >= 0
            ? layout.DataLength
            : layout.Stride - (layout.StatusByte >= 0 ? 1 : 0);
        if (data.Length != expected)
            throw new ArgumentException(
                $"A port of profile '{_controller.Profile.Id}' takes {expected} data bytes, not {data.Length}.",
                nameof(data));
        lock (_controller.SubmitLock)
        {
            _controller.ThrowIfDisposedInternal();
            int block = layout.BlockAt(port);
            if (layout.DataLo >= 0)
            {
                data.CopyTo(_report.AsSpan(block + layout.DataLo));
            }
            else
            {
                // The source index moves only on data bytes, so data[0] lands in the first byte
                // that is not the status byte.
                int source = 0;
                for (int i = 0; i < layout.Stride; i++)
                    if (i != layout.StatusByte)
                        _report[block + i] = data[source++];
            }
            if (layout.StatusByte >= 0 && _connection[port] == 0)
                SetConnectionLocked(port, 1);
            _controller.WritePortsReportLocked(_report, true);
        }
    }

    internal bool GetFlag(int flag)
    {
        lock (_controller.SubmitLock)
            return _flags[flag];
    }

    internal void SetFlag(int flag, bool on)
    {
        lock (_controller.SubmitLock)
        {
            _controller.ThrowIfDisposedInternal();
            // An unchanged flag returns early and writes no report.
            if (_flags[flag] == on)
                return;
            _flags[flag] = on;
            // The flag's bit is in every port's status byte, so all blocks follow.
            for (int i = 0; i < _ports.Length; i++)
                _report[_in!.BlockAt(i) + _in.StatusByte] = _in.Status(_connection[i], _flags);
            _controller.WritePortsReportLocked(_report, true);
        }
    }

    internal int GetOutput(int port, string name)
    {
        int f = OutputField(name);
        // The value is written by Interlocked.Exchange on the output-report path without
        // SubmitLock. A volatile read is enough to see it.
        return Volatile.Read(ref _output[port][f]);
    }

    private int OutputField(string name)
    {
        if (_out == null)
            throw new InvalidOperationException(
                $"Profile '{_controller.Profile.Id}' declares no extendedOutputReport.ports, so its ports have no output.");
        // Names are matched ordinally, so case matters.
        for (int i = 0; i < _out.OutputNames.Count; i++)
            if (string.Equals(_out.OutputNames[i], name, StringComparison.Ordinal))
                return i;
        throw new ArgumentException(
            $"'{name}' is not an output field of this device's ports: {string.Join(", ", _out.OutputNames)}.",
            nameof(name));
    }

    internal void OnOutputReport(byte reportId, ReadOnlySpan<byte> data)
    {
        var layout = _out;
        if (layout == null || reportId != _outputReportId)
            return;
        // BlockAt(Count) is the offset just past the last port, which is the full report length
        // including the id byte.
        int blob = layout.BlockAt(layout.Count);
        // The data excludes the id byte, so with a blob of 17 it needs at least 16 bytes. Bytes
        // past that are ignored.
        if (1 + data.Length < blob) // short write: ignored
            return;
        // The report is rebuilt with its id at index 0, so BlockAt offsets match the layout. The
        // size comes from the profile.
        Span<byte> report = stackalloc byte[blob];
        report[0] = reportId;
        data[..(blob - 1)].CopyTo(report[1..]);
        for (int p = 0; p < layout.Count; p++)
        {
            var part = report.Slice(layout.BlockAt(p), layout.Stride);
            for (int f = 0; f < _output[p].Length; f++)
                SetOutput(p, f, layout.ReadOutput(f, part));
        }
    }

    // A reset returns every output field to zero; SetOutput only raises OutputChanged for
    // fields that actually change.
    internal void OnDeviceReset()
    {
        for (int p = 0; p < _output.Length; p++)
            for (int f = 0; f < _output[p].Length; f++)
                SetOutput(p, f, 0);
    }

    private void SetOutput(int port, int field, int value)
    {
        // Exchange returns the previous value, so an event is raised only on a real change. It
        // runs on the caller's thread, outside SubmitLock.
        if (Interlocked.Exchange(ref _output[port][field], value) == value)
            return;
        _ports[port].RaiseOutputChanged(_out!.OutputNames[field], value);
    }

    /// <summary>
    /// Uses the same length rule as OnOutputReport but only fills the dictionary. Stored outputs
    /// and events are untouched.
    /// </summary>
    internal void AddDecoded(Dictionary<string, object> fields, byte reportId, ReadOnlySpan<byte> data)
    {
        var layout = _out;
        if (layout == null || reportId != _outputReportId)
            return;
        int blob = layout.BlockAt(layout.Count);
        if (1 + data.Length < blob)
            return;
        Span<byte> report = stackalloc byte[blob];
        report[0] = reportId;
        data[..(blob - 1)].CopyTo(report[1..]);
        for (int p = 0; p < layout.Count; p++)
        {
            var part = report.Slice(layout.BlockAt(p), layout.Stride);
            for (int f = 0; f < layout.OutputNames.Count; f++)
                fields[layout.OutputKey(p, f)] = layout.ReadOutput(f, part);
        }
    }

    internal int FlagIndex(string name)
    {
        if (_in == null)
            throw new ArgumentException($"'{name}' is not a flag this device declares: none.", nameof(name));
        return _in.FlagIndex(name);
    }
}

/// <summary>One of the hub's ports: connect a controller to it, drive it, read its outputs, subscribe to changes.</summary>
public sealed class HMPort
{
    private readonly HMPortSet _set;

    /// <summary>
    /// Number is 1-based. Every member below subtracts 1 to index the set.
    /// </summary>
    internal HMPort(HMPortSet set, int number)
    {
        _set = set;
        Number = number;
    }

    /// <summary>The port's number on the hub, 1 through Ports.Count.</summary>
    public int Number { get; }

    /// <summary>The hub this port belongs to.</summary>
    public HMPortSet Ports => _set;

    /// <summary>Connection on this port: a name from <see cref="HMPortSet.Connections"/>.</summary>
    public string Connection => _set.ConnectionOf(Number - 1);

    /// <summary>True when something is plugged in.</summary>
    public bool IsConnected => _set.IsConnected(Number - 1);

    /// <summary>Plug a controller into the port: a name from <see cref="HMPortSet.Connections"/>, null for the first one after the empty one.</summary>
    public void Connect(string? connection = null) => _set.Connect(Number - 1, connection);

    /// <summary>
    /// Plug a controller in with a state, published as one report. <paramref name="connection"/>
    /// is a name from <see cref="HMPortSet.Connections"/>, never the empty one.
    /// </summary>
    public void Connect(string connection, in HMGamepadState state) =>
        _set.Connect(Number - 1, connection, in state);

    /// <summary>Unplug the controller from the port.</summary>
    public void Disconnect() => _set.Disconnect(Number - 1);

    /// <summary>Drive the controller on this port: only its block of the hub report changes.</summary>
    public void SubmitState(in HMGamepadState state) => _set.Submit(Number - 1, in state);

    /// <summary>
    /// Drive this port with raw data bytes, without the status byte; throws when the length
    /// doesn't match the port's data size.
    /// </summary>
    public void SubmitRaw(ReadOnlySpan<byte> data) => _set.SubmitRaw(Number - 1, data);

    /// <summary>Read one of this port's output fields; names are in <see cref="HMPortSet.OutputNames"/>.</summary>
    public int GetOutput(string name) => _set.GetOutput(Number - 1, name);

    /// <summary>Fires when one of this port's output fields changes; fields are in <see cref="HMPortSet.OutputNames"/>.</summary>
    public event EventHandler<HMPortOutputEventArgs>? OutputChanged;

    internal void RaiseOutputChanged(string name, int value)
    {
        // Copying the handler first means an unsubscribe between the null check and the call
        // cannot leave a null delegate.
        var handler = OutputChanged;
        if (handler == null)
            return;
        Internal.EventRaise.Each(handler, this, new HMPortOutputEventArgs(this, name, value), nameof(OutputChanged));
    }
}

/// <summary>The flags a profile declares for its ports.</summary>
public sealed class HMPortFlags
{
    private readonly HMPortSet _set;
    private readonly Internal.PortLayout? _layout;

    internal HMPortFlags(HMPortSet set, Internal.PortLayout? layout)
    {
        _set = set;
        _layout = layout;
    }

    /// <summary>Names of the flags the profile declares.</summary>
    public IReadOnlyList<string> Names => _layout?.Flags ?? Array.Empty<string>();

    /// <summary>Read or write one flag, by name from <see cref="Names"/>; throws for names it doesn't declare.</summary>
    public bool this[string name]
    {
        get => _set.GetFlag(_set.FlagIndex(name));
        set => _set.SetFlag(_set.FlagIndex(name), value);
    }
}

/// <summary>One change of an output field of a port.</summary>
public sealed class HMPortOutputEventArgs : EventArgs
{
    internal HMPortOutputEventArgs(HMPort port, string name, int value)
    {
        Port = port;
        Name = name;
        Value = value;
    }

    /// <summary>The port the output went to.</summary>
    public HMPort Port { get; }

    /// <summary>The output field, one of <see cref="HMPortSet.OutputNames"/>.</summary>
    public string Name { get; }

    /// <summary>The field's new value.</summary>
    public int Value { get; }
}
