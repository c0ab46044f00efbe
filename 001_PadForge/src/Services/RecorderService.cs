using System;
using System.Collections.Generic;
using System.Threading;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Menus;
using PadForge.ViewModels;

namespace PadForge.Services;

/// <summary>What a recording captured, and for which mapping.</summary>
public sealed class RecordingResult : EventArgs
{
    /// <summary>The mapping the recording was for; null for a freeform recording.</summary>
    public MappingItem? Mapping { get; init; }
    /// <summary>The extra source the recording filled; null when it filled the primary source.</summary>
    public MappingSourceItem? ExtraSource { get; init; }
    /// <summary>True when the recording filled one of the extra source's parameter inputs.</summary>
    public bool IsParamRecording { get; init; }
    /// <summary>The captured input, with the legacy read flags ("I", "H") where they apply.</summary>
    public string Descriptor { get; init; } = "";
    /// <summary>The device the input was captured on.</summary>
    public Guid DeviceGuid { get; init; }
    /// <summary>A button or hat direction, or an axis.</summary>
    public MapType Type { get; init; }
}

/// <summary>
/// Records a mapping from live input: after a recording starts, the first input that moves on
/// the slot's devices (or on the named device) becomes the source. A button or hat direction
/// that is pressed, or an axis that travels a quarter of its range (half a stick's throw) from
/// where it was when the recording began, counts as moved. An axis recorded for a stick target, or
/// one that rested at an end of its travel (a trigger), reads over its full travel ("Axis N",
/// "IAxis N" when moved downward); for any other target it reads the half it moved into ("HAxis N",
/// "IHAxis N"). Results arrive on the thread that made the service.
/// </summary>
public sealed class RecorderService : IDisposable
{
    /// <summary>Which parameter input of an extra source a parameter recording fills.</summary>
    public enum ParamTarget
    {
        None,
        Up,
        Down,
        Modifier,
    }

    private const int AxisTravel = 16384;

    /// <summary>How near an end of its 0..65535 travel an axis rests to count as resting there.</summary>
    private const int RestAtEnd = 4096;

    private readonly Func<InputManager?> _engine;
    private readonly SynchronizationContext? _context;
    private readonly object _lock = new();
    private Session? _session;
    private InputManager? _attached;

    public RecorderService(MainViewModel viewModel) : this(viewModel, () => InputManager.Current) { }

    /// <summary>A recorder reading the engine <paramref name="engine"/> gives.</summary>
    public RecorderService(MainViewModel viewModel, Func<InputManager?> engine)
    {
        _engine = engine;
        _context = SynchronizationContext.Current;
    }

    /// <summary>How long a recording waits for input before it times out.</summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);

    public bool IsRecording
    {
        get { lock (_lock) return _session != null; }
    }

    public event EventHandler<RecordingResult>? RecordingCompleted;
    public event EventHandler? RecordingCanceled;
    public event EventHandler? RecordingTimedOut;

    /// <summary>What one recording waits for and where its capture goes.</summary>
    private sealed class Session
    {
        public int PadIndex;
        public Guid Device;
        public MappingItem? Mapping;
        public MappingSourceItem? ExtraSource;
        public ParamTarget Param;
        public bool FullAxis;
        public bool IsNeg;
        public Action<string?, string?>? Freeform;
        public Action<bool>? RowDone;
        public Action<string, string>? RowAxis;
        public Action<KeyboardInput>? RowPress;
        /// <summary>An output-button recording: the buttons held at its start, and those pressed since.</summary>
        public Action<ushort>? OutputButtons;
        public ushort? OutputBaseline;
        public ushort OutputHeld;
        public long Deadline;
        public readonly Dictionary<Guid, CustomInputState> Baseline = new();
    }

    // ----- Starting -----

    /// <summary>Records the mapping's primary source (or, with <paramref name="isNegDirection"/>, its negative direction).</summary>
    public void StartRecording(MappingItem mapping, int padIndex, Guid targetGuid, bool isContinuation = false, bool isNegDirection = false)
    {
        if (mapping == null) return;
        Begin(new Session
        {
            PadIndex = padIndex,
            Device = targetGuid,
            Mapping = mapping,
            IsNeg = isNegDirection,
            FullAxis = !isNegDirection && mapping.HasNegDirection,
        });
        if (IsRecording) mapping.IsRecording = true;
    }

    /// <summary>Records an extra source of the mapping.</summary>
    public void StartRecordingExtraSource(MappingItem mapping, MappingSourceItem source, int padIndex, bool isParamRecording = false, bool isNegDirection = false)
    {
        if (mapping == null || source == null) return;
        Begin(new Session
        {
            PadIndex = padIndex,
            Mapping = mapping,
            ExtraSource = source,
            IsNeg = isNegDirection,
            FullAxis = !isNegDirection && mapping.HasNegDirection,
        });
    }

    /// <summary>Records one parameter input (Up, Down or Modifier) of an extra source.</summary>
    public void StartRecordingExtraSourceParam(MappingItem mapping, MappingSourceItem source, int padIndex, ParamTarget target)
    {
        if (mapping == null || source == null || target == ParamTarget.None) return;
        Begin(new Session { PadIndex = padIndex, Mapping = mapping, ExtraSource = source, Param = target });
    }

    /// <summary>Records any input and hands its device and descriptor to <paramref name="completed"/>.</summary>
    public void StartRecordingFreeform(int padIndex, Action<string?, string?> completed)
    {
        if (completed == null) return;
        Begin(new Session { PadIndex = padIndex, Freeform = completed });
    }

    /// <summary>
    /// Records the input of a keyboard-menu row: a press goes to <paramref name="press"/>, an
    /// axis to <paramref name="axis"/> (device, descriptor); a cancel or a timeout calls
    /// <paramref name="completed"/> with false.
    /// </summary>
    public void StartRecordingKeyboardRow(int padIndex, Action<bool> completed, Action<string, string> axis, Action<KeyboardInput> press)
    {
        Begin(new Session { PadIndex = padIndex, RowDone = completed, RowAxis = axis, RowPress = press });
    }

    /// <summary>
    /// Records output-controller buttons: the buttons of the slot's mapped state pressed once the
    /// recording started go to <paramref name="completed"/> together, once they are all released.
    /// </summary>
    public void StartRecordingOutputButtons(int padIndex, Action<ushort> completed)
    {
        if (completed == null) return;
        Begin(new Session { PadIndex = padIndex, OutputButtons = completed });
    }

    private void Begin(Session session)
    {
        CancelRecording();
        var engine = _engine();
        if (engine == null) return;
        session.Deadline = Environment.TickCount64 + (long)Timeout.TotalMilliseconds;
        lock (_lock)
        {
            _session = session;
            if (_attached != engine)
            {
                if (_attached != null) _attached.Polled -= OnPolled;
                _attached = engine;
                engine.Polled += OnPolled;
            }
        }
    }

    /// <summary>Ends the recording without a capture.</summary>
    public void CancelRecording()
    {
        Session? session;
        lock (_lock)
        {
            session = _session;
            _session = null;
        }
        if (session == null) return;
        if (session.Mapping != null) session.Mapping.IsRecording = false;
        Raise(() =>
        {
            session.RowDone?.Invoke(false);
            RecordingCanceled?.Invoke(this, EventArgs.Empty);
        });
    }

    // ----- Watching -----

    private void OnPolled(InputManager engine)
    {
        Session? session;
        lock (_lock) session = _session;
        if (session == null) return;

        if (Environment.TickCount64 >= session.Deadline)
        {
            if (!Finish(session)) return;
            if (session.Mapping != null) session.Mapping.IsRecording = false;
            Raise(() =>
            {
                session.RowDone?.Invoke(false);
                RecordingTimedOut?.Invoke(this, EventArgs.Empty);
            });
            return;
        }

        if (session.OutputButtons is { } done)
        {
            ushort held = engine.GetOutputState(session.PadIndex).Buttons;
            session.OutputBaseline ??= held;
            held &= (ushort)~session.OutputBaseline.Value;
            if (held != 0) session.OutputHeld |= held;
            else if (session.OutputHeld != 0 && Finish(session)) Raise(() => done(session.OutputHeld));
            return;
        }

        foreach (var guid in Candidates(engine, session))
        {
            var state = engine.GetDeviceState(guid);
            if (state == null) continue;
            if (!session.Baseline.TryGetValue(guid, out var baseline))
            {
                session.Baseline[guid] = state;
                continue;
            }
            if (Moved(state, baseline, session.FullAxis) is not { } capture) continue;
            if (!Finish(session)) return;
            Complete(session, guid, capture.Descriptor, capture.Type);
            return;
        }
    }

    private bool Finish(Session session)
    {
        lock (_lock)
        {
            if (_session != session) return false;
            _session = null;
            return true;
        }
    }

    /// <summary>The named device, else the slot's devices, else (no slot, or none on it) every open device.</summary>
    private static IEnumerable<Guid> Candidates(InputManager engine, Session session)
    {
        if (session.Device != Guid.Empty) return new[] { session.Device };
        var list = new List<Guid>();
        if (session.PadIndex >= 0)
            foreach (var (device, _) in engine.SlotDevices(session.PadIndex))
                list.Add(device.InstanceGuid);
        if (list.Count == 0)
            foreach (var device in engine.Discovery.Devices)
                list.Add(device.InstanceGuid);
        return list;
    }

    /// <summary>The first input of <paramref name="now"/> that moved from <paramref name="baseline"/>, or null.</summary>
    internal static (string Descriptor, MapType Type)? Moved(CustomInputState now, CustomInputState baseline, bool fullAxis)
    {
        for (int b = 0; b < now.Buttons.Length; b++)
            if (now.Buttons[b] && !baseline.Buttons[b])
                return ($"Button {b}", MapType.Button);
        for (int p = 0; p < now.Povs.Length; p++)
        {
            if (now.Povs[p] < 0 || now.Povs[p] == baseline.Povs[p]) continue;
            int dir = (int)Math.Round(now.Povs[p] / 9000.0) % 4;
            return ($"POV {p} {InputManager.PovDirections[dir]}", MapType.Button);
        }
        for (int a = 0; a < now.Axis.Length; a++)
        {
            int delta = now.Axis[a] - baseline.Axis[a];
            if (Math.Abs(delta) < AxisTravel) continue;
            bool down = delta < 0;
            // An axis resting at an end of its travel (a trigger) has one way to move: all of it counts.
            bool atEnd = baseline.Axis[a] <= RestAtEnd || baseline.Axis[a] >= 65535 - RestAtEnd;
            string prefix = fullAxis || atEnd ? (down ? "I" : "") : (down ? "IH" : "H");
            return ($"{prefix}Axis {a}", MapType.Analog);
        }
        return null;
    }

    private void Complete(Session session, Guid device, string descriptor, MapType type)
    {
        string guid = device.ToString();
        Raise(() =>
        {
            if (session.Freeform != null)
            {
                session.Freeform(guid, descriptor);
                return;
            }
            if (session.RowPress != null || session.RowAxis != null)
            {
                if (type == MapType.Analog) session.RowAxis?.Invoke(guid, descriptor);
                else session.RowPress?.Invoke(new KeyboardInput(descriptor, guid));
                return;
            }
            var mapping = session.Mapping!;
            mapping.IsRecording = false;
            if (session.ExtraSource is { } extra)
            {
                string bare = PadForge.Engine.Common.Mapping.SourceCoercion.StripLegacyPrefix(descriptor, out bool invert, out bool half);
                switch (session.Param)
                {
                    case ParamTarget.Up: extra.ParamUp = bare; extra.ParamUpDeviceGuid = guid; break;
                    case ParamTarget.Down: extra.ParamDown = bare; extra.ParamDownDeviceGuid = guid; break;
                    case ParamTarget.Modifier: extra.ParamModifier = bare; extra.ParamModifierDeviceGuid = guid; break;
                    default:
                        extra.Descriptor = bare;
                        extra.DeviceGuid = guid;
                        extra.Invert = session.IsNeg ? !invert : invert;
                        extra.HalfAxis = half;
                        break;
                }
            }
            else
            {
                mapping.LoadDescriptor(descriptor);
                mapping.PrimarySourceDeviceGuid = guid;
            }
            RecordingCompleted?.Invoke(this, new RecordingResult
            {
                Mapping = mapping,
                ExtraSource = session.ExtraSource,
                IsParamRecording = session.Param != ParamTarget.None,
                Descriptor = descriptor,
                DeviceGuid = device,
                Type = type,
            });
        });
    }

    private void Raise(Action action)
    {
        if (_context != null && SynchronizationContext.Current != _context) _context.Post(_ => action(), null);
        else action();
    }

    public void Dispose()
    {
        lock (_lock)
        {
            _session = null;
            if (_attached != null) _attached.Polled -= OnPolled;
            _attached = null;
        }
    }
}
