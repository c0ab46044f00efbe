using System.Buffers.Binary;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using PadForge.Common.Input.WinUsbKeyboards;
using PadForge.Engine.Common;

namespace PadForge.Engine;

/// <summary>
/// A keyboard or mouse read on its own through Windows' Raw Input (<see cref="RawInputReader"/>).
/// Its id is <see cref="SdlKeyboardWrapper.BuildGuid"/> of the HID path Raw Input's device list
/// gives, so a WinUSB takeover of it (which names this row) keeps its settings, and the Devices
/// page's driver offer reads that path. The reader hands it each RAWKEYBOARD or RAWMOUSE block of
/// its device through <see cref="Feed"/>.
/// </summary>
internal abstract class RawInputRow : ISdlInputDevice
{
    private volatile bool _disposed;

    protected RawInputRow(string path, string name, string kind)
    {
        DevicePath = path ?? string.Empty;
        Name = string.IsNullOrWhiteSpace(name) ? kind : name;
        InstanceGuid = SdlKeyboardWrapper.BuildGuid(DevicePath);
        ProductGuid = SdlKeyboardWrapper.BuildGuid(kind);
        SdlInstanceId = SyntheticInstanceId.From(DevicePath);
        var ids = Regex.Match(DevicePath, "VID_([0-9A-F]{4}).*?PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
        if (ids.Success)
        {
            VendorId = ushort.Parse(ids.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            ProductId = ushort.Parse(ids.Groups[2].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Told when the row closes, so the reader feeds it no more.</summary>
    internal Action<RawInputRow>? Closed { get; set; }

    public string Name { get; }
    public string DevicePath { get; }
    public Guid InstanceGuid { get; }
    public Guid ProductGuid { get; }
    public uint SdlInstanceId { get; }
    public ushort VendorId { get; }
    public ushort ProductId { get; }
    public string SerialNumber => string.Empty;
    public string SdlGuid => string.Empty;
    public abstract int NumAxes { get; }
    public abstract int NumButtons { get; }
    public int RawButtonCount => 0;
    public int NumHats => 0;
    public abstract int[]? SupportedButtonIndices { get; }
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
    public bool IsAttached => !_disposed;

    public abstract int GetInputDeviceType();
    public abstract DeviceObjectItem[] GetDeviceObjects();
    public abstract CustomInputState? GetCurrentState(bool forceRaw = false);

    /// <summary>Nothing to open: the reader feeds the row. False once closed.</summary>
    public bool Open() => IsAttached;

    public bool SetRumble(ushort low, ushort high, uint durationMs = uint.MaxValue) => false;
    public bool StopRumble() => false;

    /// <summary>One RAWKEYBOARD or RAWMOUSE block, the part of a RAWINPUT after its header.</summary>
    internal abstract void Feed(ReadOnlySpan<byte> data);

    public void Dispose()
    {
        _disposed = true;
        Closed?.Invoke(this);
    }
}

/// <summary>
/// One keyboard through Raw Input, with the keyboard row's keys: one button per virtual-key code.
/// Raw Input names Shift, Ctrl and Alt without a side, so the side is read from the scan code (Shift)
/// or the E0 prefix (Ctrl, Alt); either side also holds the plain key, as on the WinUSB keyboard row.
/// </summary>
internal sealed class RawInputKeyboardDevice : RawInputRow
{
    private const ushort RI_KEY_BREAK = 0x01, RI_KEY_E0 = 0x02;
    private readonly bool[] _held = new bool[CustomInputState.MaxButtons];
    private readonly SdlKeyboardWrapper _keys;

    public RawInputKeyboardDevice(string path, string name) : base(path, name, "Keyboard")
    {
        _keys = new SdlKeyboardWrapper(DevicePath, Name, vk => _held[vk]);
        _keys.Open();
    }

    public override int NumAxes => 0;
    public override int NumButtons => _keys.NumButtons;
    public override int[]? SupportedButtonIndices => _keys.SupportedButtonIndices;
    public override int GetInputDeviceType() => (int)SdlDeviceType.Keyboard;
    public override DeviceObjectItem[] GetDeviceObjects() => _keys.GetDeviceObjects();
    public override CustomInputState? GetCurrentState(bool forceRaw = false) => IsAttached ? _keys.GetCurrentState() : null;

    /// <summary>RAWKEYBOARD: MakeCode, Flags, Reserved, VKey (16 bits each), then Message and ExtraInformation.</summary>
    internal override void Feed(ReadOnlySpan<byte> data)
    {
        if (data.Length < 8) return;
        ushort make = BinaryPrimitives.ReadUInt16LittleEndian(data);
        ushort flags = BinaryPrimitives.ReadUInt16LittleEndian(data[2..]);
        int vk = BinaryPrimitives.ReadUInt16LittleEndian(data[6..]);
        // 0xFF is the fake key of an escaped sequence.
        if (vk is 0 or >= 0xFF) return;
        bool e0 = (flags & RI_KEY_E0) != 0;
        vk = vk switch
        {
            0x10 => make == 0x36 ? 0xA1 : 0xA0,
            0x11 => e0 ? 0xA3 : 0xA2,
            0x12 => e0 ? 0xA5 : 0xA4,
            _ => vk,
        };
        lock (_held)
        {
            _held[vk] = (flags & RI_KEY_BREAK) == 0;
            _held[0x10] = _held[0xA0] || _held[0xA1];
            _held[0x11] = _held[0xA2] || _held[0xA3];
            _held[0x12] = _held[0xA4] || _held[0xA5];
        }
    }
}

/// <summary>
/// One mouse through Raw Input, or every mouse at once (<see cref="AllMicePath"/>), shaped as the
/// WinUSB mouse row: axes 0 and 1 pointer speed, axis 2 scroll, buttons left, middle, right, X1, X2.
/// </summary>
internal sealed class RawInputMouseDevice : RawInputRow
{
    /// <summary>The row that reads every mouse at once.</summary>
    public const string AllMicePath = "aggregate://mice";

    private const ushort MOUSE_MOVE_ABSOLUTE = 0x01, RI_MOUSE_WHEEL = 0x0400;
    private static readonly int[] s_buttonIndices = [0, 1, 2, 3, 4];
    private readonly object _sync = new();
    private readonly RelativeVelocityWindow _velocity = new();
    private readonly CustomInputStatePool _statePool = new();
    private readonly Func<long> _timestamp;

    // Motion summed since the last poll, and the buttons held now by their HID bits; guarded by _sync.
    private int _dx, _dy, _wheel, _buttons;

    public RawInputMouseDevice(string path, string name, Func<long>? timestamp = null) : base(path, name, "Mouse")
        => _timestamp = timestamp ?? Stopwatch.GetTimestamp;

    public override int NumAxes => 3;
    public override int NumButtons => 5;
    public override int[]? SupportedButtonIndices => s_buttonIndices;
    public override int GetInputDeviceType() => (int)SdlDeviceType.Mouse;
    public override DeviceObjectItem[] GetDeviceObjects() => WinUsbMouseDevice.MouseObjects();

    public override CustomInputState? GetCurrentState(bool forceRaw = false)
    {
        if (!IsAttached) return null;
        int dx, dy, wheel, buttons;
        lock (_sync)
        {
            (dx, dy, wheel, buttons) = (_dx, _dy, _wheel, _buttons);
            _dx = _dy = _wheel = 0;
        }
        return WinUsbMouseDevice.MouseState(_statePool.Next(), _velocity, _timestamp(), dx, dy, wheel, buttons);
    }

    /// <summary>
    /// RAWMOUSE: usFlags (16 bits, then 2 bytes of padding), usButtonFlags and usButtonData (16 bits
    /// each), ulRawButtons, lLastX, lLastY. Button N's down flag is bit 2N and its up flag bit 2N+1,
    /// in the HID order left, right, middle, X1, X2. A move in absolute coordinates (a tablet, a
    /// remote session) is no relative motion and gives no speed.
    /// </summary>
    internal override void Feed(ReadOnlySpan<byte> data)
    {
        if (data.Length < 20) return;
        ushort flags = BinaryPrimitives.ReadUInt16LittleEndian(data);
        ushort buttonFlags = BinaryPrimitives.ReadUInt16LittleEndian(data[4..]);
        short buttonData = BinaryPrimitives.ReadInt16LittleEndian(data[6..]);
        int x = BinaryPrimitives.ReadInt32LittleEndian(data[12..]);
        int y = BinaryPrimitives.ReadInt32LittleEndian(data[16..]);
        lock (_sync)
        {
            if ((flags & MOUSE_MOVE_ABSOLUTE) == 0)
            {
                _dx += x;
                _dy += y;
            }
            for (int b = 0; b < 5; b++)
            {
                if ((buttonFlags & (1 << (2 * b))) != 0) _buttons |= 1 << b;
                if ((buttonFlags & (2 << (2 * b))) != 0) _buttons &= ~(1 << b);
            }
            if ((buttonFlags & RI_MOUSE_WHEEL) != 0) _wheel += buttonData;
        }
    }
}
