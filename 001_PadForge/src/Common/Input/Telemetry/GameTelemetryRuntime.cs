using System;
using System.Collections.Generic;
using System.Net;

namespace PadForge.Common.Input.Telemetry;

/// <summary>
/// The telemetry settings the controller-input loop reads.
/// The settings UI writes them from the UI thread, so the scalar settings are volatile: they are
/// single references or 32-bit values, and a volatile read is atomic. The format list is published
/// as a whole array, which is swapped atomically and never mutated once published.
/// </summary>
internal static class GameTelemetryRuntime
{
    /// <summary>The default telemetry UDP port, used by the formats that do not say their own.</summary>
    public const int DefaultPort = 20777;

    /// <summary>Project CARS 2's telemetry port.</summary>
    public const int ProjectCars2Port = 5606;

    /// <summary>The truck simulator telemetry port.</summary>
    public const int TruckSimulatorPort = 49001;

    /// <summary>The default for <see cref="FullSpeedKmh"/>.</summary>
    public const int DefaultFullSpeedKmh = 300;

    /// <summary>How many axes the standard set has.</summary>
    public const int StandardAxisCount = 7;

    /// <summary>The most variable axes the device can carry.</summary>
    public static int MaxVariableAxes => 17;

    private static volatile bool _enabled;
    private static volatile int _port = DefaultPort;
    private static volatile GameTelemetryFormat _format = GameTelemetryFormat.Auto;
    private static volatile string _customFormatName = string.Empty;
    private static volatile int _forwardPort;
    private static volatile int _fullSpeedKmh = DefaultFullSpeedKmh;
    private static volatile int _version;

    // The custom formats, their variables, their compiled forms and the axis each variable
    // drives are replaced and read as one unit under this lock, so a reader never sees a
    // format paired with variables built from a different list.
    private static readonly object _formatsLock = new();
    private static CustomTelemetryFormat[] _formats = Array.Empty<CustomTelemetryFormat>();
    private static volatile TelemetryVariable[] _variables = Array.Empty<TelemetryVariable>();
    private static volatile CompiledTelemetryFormat[] _compiled = Array.Empty<CompiledTelemetryFormat>();
    private static Dictionary<string, int> _axes = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Whether readings drive the mapped axes.
    /// The enable is an explicit switch rather than "a telemetry mapping exists".
    /// </summary>
    public static bool Enabled
    {
        get => _enabled;
        set
        {
            if (_enabled == value)
                return;

            _enabled = value;
            // Toggling always bumps Version, so a driver picks up the port and format as they
            // stand now, including changes made while disabled.
            _version++;
        }
    }

    /// <summary>The UDP port telemetry is sent to. PadForge listens here.</summary>
    public static int Port
    {
        get => _port;
        set
        {
            // Clamped before the comparison, so 0 becomes 1 and 70000 becomes 65535. A value that
            // clamps to the current port is no change.
            int clamped = Math.Clamp(value, 1, 65535);
            if (_port == clamped)
                return;

            _port = clamped;
            // Only bumps while enabled. Changes made while disabled are picked up by the bump that
            // comes with enabling.
            if (_enabled)
                _version++;
        }
    }

    private static volatile IPAddress _bindAddress = IPAddress.Any;

    /// <summary>
    /// The local address the UDP port is bound on: every interface, so a console on the network
    /// can send, or loopback for games on this machine only.
    /// </summary>
    public static IPAddress BindAddress
    {
        get => _bindAddress;
        set
        {
            var address = value ?? IPAddress.Any;
            if (_bindAddress.Equals(address))
                return;

            _bindAddress = address;
            if (_enabled)
                _version++;
        }
    }

    /// <summary>Which format telemetry is received in.</summary>
    public static GameTelemetryFormat Format
    {
        get => _format;
        set
        {
            if (_format == value)
                return;

            _format = value;
            if (_enabled)
                _version++;
        }
    }

    /// <summary>
    /// The <see cref="CustomTelemetryFormat"/> to receive with when <see cref="Format"/> is
    /// <see cref="GameTelemetryFormat.Custom"/>. A name rather than an object, so a format removed
    /// from <see cref="Formats"/> leaves the device idle rather than driving from one the user
    /// thought they had removed.
    /// </summary>
    public static string CustomFormatName
    {
        // Guards the getter against a null ever reaching callers.
        get => _customFormatName ?? string.Empty;
        set
        {
            string name = value ?? string.Empty;
            if (string.Equals(_customFormatName, name, StringComparison.Ordinal))
                return;

            _customFormatName = name;
            // The name only matters while the Custom format is in use. Switching Format to Custom
            // bumps Version by itself.
            if (_enabled && _format == GameTelemetryFormat.Custom)
                _version++;
        }
    }

    /// <summary>
    /// The local UDP port incoming packets are resent to unchanged, for games such as F1 that
    /// do not allow two receivers at once. Zero turns the forwarding off.
    /// </summary>
    public static int ForwardPort
    {
        get => _forwardPort;
        set => _forwardPort = Math.Clamp(value, 0, 65535);
    }

    /// <summary>
    /// The speed, in km/h, that an axis set to <see cref="TelemetryChannel.SpeedKmh"/> or
    /// <see cref="TelemetryChannel.SpeedMph"/> reaches its maximum at.
    /// </summary>
    public static int FullSpeedKmh
    {
        get => _fullSpeedKmh;
        set => _fullSpeedKmh = Math.Clamp(value, 10, 1000);
    }

    /// <summary>The user's custom formats, in list order. Each is a copy.</summary>
    public static CustomTelemetryFormat[] Formats
    {
        get
        {
            lock (_formatsLock)
            {
                var copy = new CustomTelemetryFormat[_formats.Length];
                for (int i = 0; i < copy.Length; i++)
                    copy[i] = _formats[i].Clone();

                return copy;
            }
        }
        set
        {
            // Validation and cloning happen outside the lock. The first format with a name wins
            // case-insensitively, so "Boost" followed by "boost" keeps only "Boost". Null or
            // invalid names are dropped.
            var clones = new List<CustomTelemetryFormat>();
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (value != null)
            {
                foreach (var format in value)
                {
                    if (format == null || !CustomTelemetryFormat.IsValidName(format.Name))
                        continue;

                    if (names.Add(format.Name))
                        clones.Add(format.Clone());
                }
            }

            lock (_formatsLock)
            {
                // Every device asks _variables for the names it writes and _axes for the axis
                // each name drives, so all three move together or a device writes a world that
                // does not exist.
                var variables = AssignAxes(clones, BuildVariables(clones));
                var compiled = new CompiledTelemetryFormat[clones.Count];
                for (int i = 0; i < compiled.Length; i++)
                    compiled[i] = new CompiledTelemetryFormat(clones[i], variables);

                _formats = clones.ToArray();
                _variables = variables;
                _compiled = compiled;
            }

            _version++;
        }
    }

    /// <summary>The variables built from <see cref="Formats"/>, each with the axis it drives.</summary>
    public static TelemetryVariable[] Variables => _variables;

    /// <summary>
    /// Gives every variable an axis, settling a conflict one way: the variable that already had
    /// the axis keeps it, so retyping a definition never moves the axis a user mapped.
    /// </summary>
    private static TelemetryVariable[] AssignAxes(
        IReadOnlyList<CustomTelemetryFormat> formats, TelemetryVariable[] variables)
    {
        var axes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        var used = new bool[MaxVariableAxes];

        // 1. What each variable was already driving, where that axis still exists.
        foreach (var variable in variables)
        {
            // The bounds check skips any stored axis outside 0..MaxVariableAxes-1. The used check
            // stops two variables from sharing an axis.
            if (_axes.TryGetValue(variable.Name, out int axis) && axis >= 0 && axis < used.Length
                && !used[axis])
            {
                axes[variable.Name] = axis;
                used[axis] = true;
            }
        }

        // 2. What its own definition names it, now given.
        foreach (var variable in variables)
        {
            if (!axes.ContainsKey(variable.Name))
            {
                // The first matching definition across the formats decides. An axis that is
                // already taken, or out of range, falls through to step 3.
                int axis = CarriedAxis(formats, variable.Name);
                if (axis >= 0 && axis < used.Length && !used[axis])
                {
                    axes[variable.Name] = axis;
                    used[axis] = true;
                }
            }
        }

        // 3. The rest, first come first served.
        foreach (var variable in variables)
        {
            if (!axes.ContainsKey(variable.Name))
            {
                // Takes the lowest free axis. Once all 17 are taken, every remaining variable gets
                // -1 below.
                int free = Array.IndexOf(used, false);
                if (free < 0)
                    break;

                axes[variable.Name] = free;
                used[free] = true;
            }
        }

        // Kept for the next call's step 1. For example, if A and B held axes 0 and 1 and the new
        // list is B then C, B keeps 1 and C takes 0, unless its definition carries a free axis.
        _axes = axes;

        var numbered = new TelemetryVariable[variables.Length];
        for (int i = 0; i < numbered.Length; i++)
        {
            // Replaces the positional Slot that BuildVariables gave with the axis assigned here.
            numbered[i] = variables[i] with
            {
                Slot = axes.TryGetValue(variables[i].Name, out int axis) ? axis : -1
            };
        }

        return numbered;
    }

    /// <summary>The axis a definition says it carries, or -1.</summary>
    private static int CarriedAxis(IReadOnlyList<CustomTelemetryFormat> formats, string name)
    {
        foreach (var format in formats)
        {
            foreach (var field in format.Fields)
            {
                if (field != null && field.Target == CustomTelemetryTarget.Variable && field.Axis >= 0
                    && string.Equals(field.Name?.Trim(), name, StringComparison.OrdinalIgnoreCase))
                {
                    return field.Axis;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Writes each variable definition's <see cref="CustomTelemetryField.Axis"/> from the
    /// variables as numbered; a definition whose variable has no axis gets -1.
    /// </summary>
    internal static void WriteAxes(IEnumerable<CustomTelemetryFormat> formats)
    {
        if (formats == null)
            return;

        // Read once, so the whole pass matches fields against a single list.
        var variables = _variables;
        foreach (var format in formats)
        {
            if (format == null)
                continue;

            foreach (var field in format.Fields)
            {
                if (field == null || field.Target != CustomTelemetryTarget.Variable)
                    continue;

                // Trimmed the same way BuildVariables trims, so names with surrounding spaces
                // still match. A field with no match gets -1.
                string name = field.Name?.Trim();
                int axis = -1;
                foreach (var variable in variables)
                {
                    if (string.Equals(variable.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        axis = variable.Slot;
                        break;
                    }
                }

                field.Axis = axis;
            }
        }
    }

    /// <summary>The compiled <see cref="Formats"/>, in the same order. Shared and immutable.</summary>
    public static CompiledTelemetryFormat[] CompiledFormats => _compiled;

    /// <summary>The formats and the variables built from them, as one consistent pair.</summary>
    internal static void ReadFormats(
        out CompiledTelemetryFormat[] compiled, out TelemetryVariable[] variables)
    {
        // Each field is volatile on its own, but reading both under the writer's lock guarantees
        // they come from the same Formats assignment.
        lock (_formatsLock)
        {
            compiled = _compiled;
            variables = _variables;
        }
    }

    /// <summary>The compiled format <see cref="CustomFormatName"/> names, or null if none does.</summary>
    internal static CompiledTelemetryFormat FindPinned(CompiledTelemetryFormat[] compiled)
    {
        string name = CustomFormatName;
        foreach (var format in compiled)
        {
            if (string.Equals(format.Name, name, StringComparison.OrdinalIgnoreCase))
                return format;
        }

        return null;
    }

    /// <summary>Bumped when settings a device driver would act on change.</summary>
    public static int Version => _version;

    /// <summary>
    /// The variables the custom formats name, in first-mention order across the list: the names
    /// the device writes, and the order <see cref="TelemetryFrame.Variables"/> holds them.
    /// The first <see cref="MaxVariableAxes"/> get a slot by position; the rest get -1.
    /// </summary>
    internal static TelemetryVariable[] BuildVariables(IReadOnlyList<CustomTelemetryFormat> formats)
    {
        var result = new List<TelemetryVariable>();
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var format in formats)
        {
            foreach (var field in format.Fields)
            {
                if (field == null || field.Target != CustomTelemetryTarget.Variable)
                    continue;

                string name = field.Name?.Trim() ?? string.Empty;
                // The first mention of a name decides its Min and Max, and later definitions with
                // that name are ignored. For example, the 18th distinct name gets slot -1.
                if (CustomTelemetryFormat.IsValidName(name) && names.Add(name))
                    result.Add(new TelemetryVariable(name, field.Min, field.Max,
                        result.Count < MaxVariableAxes ? result.Count : -1));
            }
        }

        return result.ToArray();
    }

    /// <summary>The most recent readings the device driver mapped, with the liveness they describe.</summary>
    private static readonly TelemetryFrame _values = new();
    private static TelemetryVariable[] _valueVariables = Array.Empty<TelemetryVariable>();
    private static bool _live;

    /// <summary>Publishes readings for the device drivers; live is false whenever no port is listening.</summary>
    internal static void Publish(
        TelemetryFrame frame, TelemetryVariable[] variables, bool live, long nowMs)
    {
        _live = live;
        _valueVariables = variables ?? Array.Empty<TelemetryVariable>();
        // When not live, the readings are zeroed and Variables is resized to the variable count,
        // keeping index i aligned with _valueVariables[i].
        if (live)
            frame.CopyTo(_values);
        else
            _values.Reset(_valueVariables.Length);

        // The engine reading is stamped with the caller's time, so readers can tell when it
        // has gone stale.
        lock (_engineLock)
        {
            // The engine counts as live only when the port is live and the format either does not
            // report driving or reports driving.
            _engineLive = live && (!frame.DrivingReported || frame.Driving);
            _engineRpm = frame.Rpm;
            _engineMaxRpm = frame.MaxRpm;
            _engineMaxLearned = frame.MaxRpmLearned;
            _engineAtMs = nowMs;
        }
    }

    /// <summary>Clears the published readings, for drivers that drive on no telemetry.</summary>
    internal static void ClearValues()
    {
        _live = false;
        _values.Reset(_valueVariables.Length);
        lock (_engineLock)
            _engineLive = false;
    }

    /// <summary>Whether a format is currently driving, and its readings are fresh.</summary>
    internal static bool Live => _live;

    /// <summary>How stale the engine readings may grow before they are treated as dead.</summary>
    public const long EngineStaleMs = 1000;

    private static readonly object _engineLock = new();
    private static float _engineRpm;
    private static float _engineMaxRpm;
    private static bool _engineLive;
    private static bool _engineMaxLearned;
    private static long _engineAtMs;

    /// <summary>
    /// The latest engine reading any receiving format published.
    /// False until the engine is live and has reported a maximum RPM, or once it has been quiet
    /// longer than <see cref="EngineStaleMs"/>.
    /// </summary>
    internal static bool TryGetEngine(long nowMs, out float rpm, out float maxRpm, out bool maxLearned)
    {
        lock (_engineLock)
        {
            rpm = _engineRpm;
            maxRpm = _engineMaxRpm;
            maxLearned = _engineMaxLearned;
            // Stale after EngineStaleMs. For example, an engine stamped at 5000 still counts at
            // 6000, but not at 6001. A MaxRpm of 0 is also never reported.
            return _engineLive && maxRpm > 0f && nowMs - _engineAtMs <= EngineStaleMs;
        }
    }

    /// <summary>The latest reading of a channel, or zero when nothing is being received.</summary>
    internal static float Read(TelemetryChannel channel, string variable)
    {
        if (!_live)
            return 0;

        var frame = _values;
        switch (channel)
        {
            case TelemetryChannel.SpeedKmh:
                // Converts m/s to km/h: 25 m/s reads as 90.
                return frame.SpeedMs * 3.6f;

            case TelemetryChannel.SpeedMph:
                // Converts m/s to mph: 25 m/s reads as about 55.9.
                return frame.SpeedMs * 2.2369363f;

            case TelemetryChannel.Rpm:
                return frame.Rpm;

            case TelemetryChannel.MaxRpm:
                return frame.MaxRpm;

            case TelemetryChannel.RpmPercent:
                // For example, 7200 of 8000 reads as 90. The result is capped at 100, and a MaxRpm
                // of 0 reads as 0 instead of dividing by zero.
                return frame.MaxRpm > 0 ? Math.Min(100f, frame.Rpm / frame.MaxRpm * 100f) : 0f;

            case TelemetryChannel.Gear:
                return frame.Gear;

            case TelemetryChannel.ThrottlePercent:
                return frame.Throttle * 100f;

            case TelemetryChannel.BrakePercent:
                return frame.Brake * 100f;

            case TelemetryChannel.ClutchPercent:
                return frame.Clutch * 100f;

            case TelemetryChannel.HandbrakePercent:
                return frame.Handbrake * 100f;

            case TelemetryChannel.SteeringPercent:
                return frame.Steering * 100f;

            case TelemetryChannel.Driving:
                // A live port with nothing on it reports not driving, so the idle output applies.
                return frame.DrivingReported && !frame.Driving ? 0f : 1f;

            case TelemetryChannel.Variable:
                var valueVariables = _valueVariables;
                // Both lengths bound the loop, so a frame shorter than the variable list never
                // indexes out of range. An unknown name reads as 0.
                for (int i = 0; i < valueVariables.Length && i < frame.Variables.Length; i++)
                {
                    if (string.Equals(valueVariables[i].Name, variable,
                        StringComparison.OrdinalIgnoreCase))
                    {
                        return frame.Variables[i];
                    }
                }

                return 0;

            default:
                return 0;
        }
    }

    /// <summary>Resets the settings. Test support.</summary>
    internal static void ResetForTest()
    {
        _enabled = false;
        _port = DefaultPort;
        _bindAddress = IPAddress.Any;
        _format = GameTelemetryFormat.Auto;
        _customFormatName = string.Empty;
        _forwardPort = 0;
        _fullSpeedKmh = DefaultFullSpeedKmh;
        // Goes through the setter, which also rebuilds _axes and bumps Version. Version itself is
        // not reset.
        Formats = Array.Empty<CustomTelemetryFormat>();
        _valueVariables = Array.Empty<TelemetryVariable>();
        ClearValues();
    }
}
