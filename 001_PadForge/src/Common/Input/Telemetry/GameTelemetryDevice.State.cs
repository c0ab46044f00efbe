using System.Net;
using System.Net.Sockets;
using PadForge.Engine;

namespace PadForge.Common.Input.Telemetry;

internal sealed partial class GameTelemetryDevice
{
    /// <summary>How long without a frame before the row rests.</summary>
    internal const long SilenceMs = 1000;

    /// <summary>The truck simulators send slowly while parked, so their frames are held longer.</summary>
    internal const long TruckSimulatorHoldMs = 5000;

    /// <summary>Gears 1 to this many each have a button.</summary>
    internal const int MaxGearButtons = 10;

    /// <summary>Driving, reverse and neutral, then one button per gear.</summary>
    internal const int ButtonCount = 3 + MaxGearButtons;

    /// <summary>WSAIoctl code that stops a port-unreachable reply from failing the next receive.</summary>
    private const int SIO_UDP_CONNRESET = unchecked((int)0x9800000C);

    /// <summary>The row's identity, the same in every run: an MD5 hash of a fixed string.</summary>
    internal static readonly Guid Identity = Md5Guid("pftelemetry:game");

    /// <summary>Test support: the shared ports count as taken, so tests never hold a game's port.</summary>
    internal static bool OffLimitsForTest;

    private readonly object _stateLock = new();
    private readonly CustomInputStatePool _statePool = new();
    private readonly CustomInputState _state = new();
    private readonly TelemetryReader _reader;
    private readonly TelemetryVariable[] _variables;
    private readonly int[] _axisIndices;
    private readonly int _port;
    private readonly Func<long> _now;
    private readonly Func<KunosSharedMemory> _kunosFactory;
    private readonly Action<int> _configureFirewall;

    private volatile bool _attached;
    private volatile bool _disposed;
    private volatile bool _running;
    private Socket _socket;
    private Socket _forward;
    private IPEndPoint _forwardEndpoint;
    private Thread _thread;
    private KunosSharedMemory _kunos;
    private bool _yieldedPort;
    private bool _bindFailureLogged;
    private volatile TelemetryListenState _listen;
    private int _statusVersion;
    private long _frames;
    private string _peer = string.Empty;
    private TelemetrySource _source;
    private int _f1Year;
    private string _customName = string.Empty;

    /// <summary>
    /// A row listening on <paramref name="port"/> through <paramref name="reader"/>, with axes for
    /// <paramref name="variables"/>. <paramref name="configVersion"/> is the settings version it
    /// was built from. The rest are seams: the clock, the shared-memory reader and the firewall
    /// rule for a non-loopback bind.
    /// </summary>
    internal GameTelemetryDevice(int port, TelemetryReader reader, TelemetryVariable[] variables, int configVersion,
        Func<long> now = null, Func<KunosSharedMemory> kunosFactory = null, Action<int> configureFirewall = null)
    {
        _port = port;
        _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        _variables = variables ?? Array.Empty<TelemetryVariable>();
        ConfigVersion = configVersion;
        BindAddress = GameTelemetryRuntime.BindAddress;
        _now = now ?? (() => Environment.TickCount64);
        _kunosFactory = kunosFactory ?? (() => new KunosSharedMemory());
        _configureFirewall = configureFirewall ?? (p =>
            SdlDiagLog.WriteLine($"Game telemetry: UDP port {p} takes senders from the network; it needs an inbound firewall rule"));

        // The standard axes, then one per variable slot in use, ascending.
        var axes = new SortedSet<int>(Enumerable.Range(0, s_axisNames.Length));
        foreach (var variable in _variables)
            if (variable.Slot >= 0 && variable.Slot < GameTelemetryRuntime.MaxVariableAxes)
                axes.Add(s_axisNames.Length + variable.Slot);
        _axisIndices = axes.ToArray();

        Name = "Game Telemetry";
        DevicePath = "telemetry://game";
        InstanceGuid = Identity;
        ProductGuid = Md5Guid("pftelemetry-product");
        SdlInstanceId = SyntheticInstanceId.From(DevicePath);
    }

    public string Name { get; }
    public string DevicePath { get; }
    public Guid InstanceGuid { get; }
    public Guid ProductGuid { get; }
    public uint SdlInstanceId { get; }

    /// <summary>The settings version this row was built from; a newer one rebuilds it.</summary>
    public int ConfigVersion { get; }

    /// <summary>The address the UDP port is bound on, from the settings.</summary>
    internal IPAddress BindAddress { get; }

    /// <summary>How many times a bind was tried.</summary>
    internal int BindAttempts { get; private set; }
}
