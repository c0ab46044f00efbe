using PadForge.Engine;
using PadForge.Engine.Common;
using S = PadForge.Resources.Strings.Strings;

namespace PadForge.Common.Input;

/// <summary>
/// A MIDI input endpoint as a device row, read through the process's MIDI input session
/// (<see cref="MidiInputRuntime"/>), on every channel alike. Notes are buttons 0–127, held from note
/// on to note off. Control changes 0–22 are axes 0–22 (0 to 127 over the axis) and pitch bend is
/// axis 23 (centred at rest). Control changes 0–63 also give an up and a down button (128 + 2·CC and
/// 129 + 2·CC), pressed for one reading after a message raised or lowered the control's value. The
/// engine's reading has 24 axes and 256 buttons, so the other control changes are not read.
/// </summary>
internal sealed class MidiInputDevice : ISdlInputDevice
{
    internal const int CcAxes = 23, PitchBendAxis = 23, CcButtonBase = 128, CcButtons = 64;

    private readonly object _sync = new();
    private readonly CustomInputStatePool _statePool = new();
    private readonly bool[] _notes = new bool[128];
    private readonly int[] _cc = new int[128];
    private readonly bool[] _ccUp = new bool[CcButtons], _ccDown = new bool[CcButtons];
    private int _pitchBend = 8192;
    private IMidiInputConnection? _connection;
    private volatile bool _closed;

    public MidiInputDevice(IMidiInputSession session, string deviceId, string name)
    {
        Session = session;
        DeviceId = deviceId ?? string.Empty;
        DevicePath = "midi://" + DeviceId;
        Name = string.IsNullOrWhiteSpace(name) ? S.Instance.DeviceType_Midi : name;
        InstanceGuid = SdlKeyboardWrapper.BuildGuid(DevicePath);
        ProductGuid = SdlKeyboardWrapper.BuildGuid("Midi");
        SdlInstanceId = SyntheticInstanceId.From(DevicePath);
    }

    /// <summary>The session the endpoint is open on; a new session opens it again.</summary>
    internal IMidiInputSession Session { get; }

    /// <summary>The endpoint's id as the backend enumerated it.</summary>
    internal string DeviceId { get; }

    public string Name { get; }
    public string DevicePath { get; }
    public Guid InstanceGuid { get; }
    public Guid ProductGuid { get; }
    public uint SdlInstanceId { get; }
    public ushort VendorId => 0;
    public ushort ProductId => 0;
    public string SerialNumber => string.Empty;
    public string SdlGuid => string.Empty;
    public int NumAxes => CustomInputState.MaxAxis;
    public int NumButtons => CustomInputState.MaxButtons;
    public int RawButtonCount => CustomInputState.MaxButtons;
    public int NumHats => 0;
    public int[]? SupportedButtonIndices => null;
    public nint GamepadHandle => nint.Zero;
    public bool HasRumble => false;
    public bool HasRumbleTriggers => false;
    public bool HasHaptic => false;
    public bool HasGyro => false;
    public bool HasAccel => false;
    public bool HasTouchpad => false;
    public HapticEffectStrategy HapticStrategy => HapticEffectStrategy.None;
    public nint HapticHandle => nint.Zero;
    public uint HapticFeatures => 0;
    public int NumHapticAxes => 0;
    public bool IsAttached => !_closed && _connection != null;

    public int GetInputDeviceType() => (int)SdlDeviceType.Device;

    /// <summary>Opens the endpoint on the session; false when it does not open.</summary>
    public bool Open()
    {
        if (_closed) return false;
        _connection ??= Session.OpenEndpoint(DeviceId, Receive);
        return _connection != null;
    }

    /// <summary>One MIDI 1.0 channel-voice message as its packet word.</summary>
    internal void Receive(uint word)
    {
        var status = (Midi1Status)((word >> 20) & 0xF);
        int data1 = (int)(word >> 8) & 0x7F, data2 = (int)word & 0x7F;
        lock (_sync)
        {
            switch (status)
            {
                case Midi1Status.NoteOn: _notes[data1] = data2 > 0; break;
                case Midi1Status.NoteOff: _notes[data1] = false; break;
                case Midi1Status.PitchBend: _pitchBend = data1 | data2 << 7; break;
                case Midi1Status.ControlChange:
                    if (data1 < CcButtons && data2 != _cc[data1])
                        (data2 > _cc[data1] ? _ccUp : _ccDown)[data1] = true;
                    _cc[data1] = data2;
                    break;
            }
        }
    }

    public DeviceObjectItem[] GetDeviceObjects()
    {
        var s = S.Instance;
        var items = new List<DeviceObjectItem>();
        void Add(string name, int index, bool axis) => items.Add(new DeviceObjectItem
        {
            Name = name, InputIndex = index, Offset = items.Count * 4,
            ObjectType = axis ? DeviceObjectTypeFlags.AbsoluteAxis : DeviceObjectTypeFlags.PushButton,
            ObjectTypeGuid = axis ? ObjectGuid.Slider : ObjectGuid.Button,
        });
        for (int cc = 0; cc < CcAxes; cc++) Add(string.Format(s.Mapping_MidiCc_Format, cc), cc, true);
        Add(s.Mapping_MidiPitchBend, PitchBendAxis, true);
        for (int note = 0; note < 128; note++) Add(string.Format(s.Mapping_MidiNote_Format, note), note, false);
        for (int cc = 0; cc < CcButtons; cc++)
        {
            Add(string.Format(s.Mapping_MidiCcUp_Format, cc), CcButtonBase + 2 * cc, false);
            Add(string.Format(s.Mapping_MidiCcDown_Format, cc), CcButtonBase + 2 * cc + 1, false);
        }
        return items.ToArray();
    }

    /// <summary>The notes held, the controls' values and the up and down presses since the last reading (then let go).</summary>
    public CustomInputState? GetCurrentState(bool forceRaw = false)
    {
        if (!IsAttached) return null;
        var state = _statePool.Next();
        lock (_sync)
        {
            Array.Copy(_notes, state.Buttons, _notes.Length);
            for (int cc = 0; cc < CcButtons; cc++)
            {
                state.Buttons[CcButtonBase + 2 * cc] = _ccUp[cc];
                state.Buttons[CcButtonBase + 2 * cc + 1] = _ccDown[cc];
            }
            Array.Clear(_ccUp);
            Array.Clear(_ccDown);
            for (int cc = 0; cc < CcAxes; cc++)
                state.Axis[cc] = _cc[cc] * 65535 / 127;
            state.Axis[PitchBendAxis] = _pitchBend * 65535 / 16383;
        }
        return state;
    }

    public bool SetRumble(ushort low, ushort high, uint durationMs = uint.MaxValue) => false;
    public bool StopRumble() => false;

    /// <summary>Closes the endpoint, off the calling thread.</summary>
    public void Dispose()
    {
        _closed = true;
        MidiInputRuntime.Disconnect(_connection);
    }
}
