using PadForge.Engine;
using PadForge.Engine.Common.ForceDimension;

namespace PadForge.Common.Input.Falcon;

internal sealed partial class FalconDevice
{
    /// <summary>The axis names in the device legend: the handle's sideways, vertical and push-pull travel.</summary>
    internal const string AxisNameLeftRight = "Left/Right";
    internal const string AxisNameUpDown = "Up/Down";
    internal const string AxisNameInOut = "In/Out";

    /// <summary>The gravity the compensation works against, m/s².</summary>
    internal const double StandardGravity = 9.81;

    /// <summary>How long a calibration pass tracks the handle's extremes.</summary>
    internal const int CalibrationMs = 5000;

    /// <summary>The share of the measured half-span that reaches full stick, so the edge is not the end stop.</summary>
    internal const double CalibrationFill = 0.9;

    /// <summary>The reach a calibration may give, metres; outside it the measurement is refused.</summary>
    internal const double CalibrationMin = 0.02;
    internal const double CalibrationMax = 0.1;

    private readonly IFalconLink _link;
    private readonly int _id;
    private readonly Thread _thread;
    private readonly CustomInputStatePool _statePool = new();

    private volatile bool _attached;
    private volatile bool _disposed;
    private volatile bool _stop;
    private Action<FalconCalibration>? _calibrationDone;
    private volatile ReachBox _reach;
    private volatile FalconHandoff _handoff;
    private volatile FalconReading _reading;

    // Publish's caches, touched only on the engine thread: the settings row's knob texts and the
    // game force's inputs, so unchanged inputs hand back the same instances.
    private readonly string?[] _settingsKey;
    private FalconSettings _settings;
    private bool _settingsValid;
    private FalconGameForce _game;
    private bool _gameValid;
    private ushort _gameLeft, _gameRight;
    private double _gameOverall;
    private bool _gameDirectional, _gameCondition;
    private uint _gameType;
    private int _gameMagnitude, _gameDirection;
    private uint _gamePeriod;
    private byte _gameGain;
    private ConditionAxisData[] _gameAxes;

    /// <summary>The device's index among the SDK's devices.</summary>
    public int Index { get; }

    /// <summary>The device's serial, when the SDK reports one.</summary>
    public ushort? Serial { get; }

    public Guid InstanceGuid { get; }
    public Guid ProductGuid { get; }
    public string DevicePath { get; }
    public string SerialNumber { get; }
    public uint SdlInstanceId { get; }

    /// <summary>When the row was opened, Environment.TickCount64.</summary>
    public long OpenedAtTicks { get; }

    /// <summary>The communication rate the SDK last reported, kHz.</summary>
    public double RateKhz { get; private set; }
}
