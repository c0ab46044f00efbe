/*
 * Turns a pointer-reporting channel into a relative-axis mouse device with five buttons. A
 * background reader pulls reports of up to eight bytes from the channel and hands them to Feed,
 * which decodes them and adds the motion and wheel deltas to totals under _sync. GetCurrentState
 * takes and zeroes those totals, feeds them into a velocity window, and maps the resulting rates
 * onto axes centred at AxisCenter. The reader's exit marks the device ended and disposes the
 * channel. Close also disposes the channel and waits for the reader, while Dispose leaves the
 * channel to the reader when one exists.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using PadForge.Engine;
using PadForge.Engine.Common;

namespace PadForge.Common.Input.Peripherals;

internal sealed partial class TouchSenseMouseDevice : ISdlInputDevice, IDisposable
{
    /// <summary>
    /// With start false no reader thread exists and reports arrive only through Feed. A timestamp
    /// function can replace Stopwatch.GetTimestamp for the velocity window.
    /// </summary>
    public TouchSenseMouseDevice(TouchSenseMouse mouse, ITouchSenseChannel channel,
        bool start = true, Func<long>? timestamp = null)
    {
        _sync = new object();
        _velocity = new RelativeVelocityWindow();
        _channel = channel ?? throw new ArgumentNullException(nameof(channel));
        _timestamp = timestamp ?? Stopwatch.GetTimestamp;

        VendorId = mouse.VendorId;
        ProductId = mouse.ProductId;
        DevicePath = mouse.Path ?? string.Empty;
        Name = TouchSenseProtocol.NameOf(mouse.VendorId, mouse.ProductId)
            ?? $"TouchSense mouse {mouse.VendorId:X4}:{mouse.ProductId:X4}";
        InstanceGuid = IdentityFor(DevicePath);
        // Every mouse of this kind shares one ProductGuid, while InstanceGuid is per interface
        // path.
        ProductGuid = Md5Guid("Mouse");
        SdlInstanceId = SyntheticInstanceId.From(DevicePath);

        if (start)
        {
            _reader = new Thread(ReadLoop) { IsBackground = true, Name = "TouchSenseMouse" };
            _reader.Start();
        }
    }

    /// <summary>
    /// The path is uppercased first, so paths that differ only in letter case map to the same Guid.
    /// </summary>
    public static Guid IdentityFor(string interfacePath)
        => Md5Guid("pftouchsense:" + (interfacePath ?? string.Empty).ToUpperInvariant());

    internal ITouchSenseChannel Channel => _channel;

    public int NumAxes => 3;
    public int NumButtons => 5;
    public int RawButtonCount => 0;
    public int NumHats => 0;
    public int[]? SupportedButtonIndices => s_buttonIndices;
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
    public string SerialNumber => string.Empty;
    public string SdlGuid => string.Empty;

    public bool IsAttached => !_stop && !_ended && _channel.IsOpen;

    public int GetInputDeviceType() => (int)SdlDeviceType.Mouse;
    public bool SetRumble(ushort low, ushort high, uint durationMs = 0xFFFFFFFF) => false;
    public bool StopRumble() => false;

    public DeviceObjectItem[] GetDeviceObjects()
    {
        var items = new DeviceObjectItem[8];
        int w = 0;
        items[w++] = new DeviceObjectItem
        {
            InputIndex = 0, ObjectTypeGuid = ObjectGuid.XAxis, Name = "Mouse Speed X",
            ObjectType = DeviceObjectTypeFlags.RelativeAxis, Offset = 0,
        };
        items[w++] = new DeviceObjectItem
        {
            InputIndex = 1, ObjectTypeGuid = ObjectGuid.YAxis, Name = "Mouse Speed Y",
            ObjectType = DeviceObjectTypeFlags.RelativeAxis, Offset = 4,
        };
        items[w++] = new DeviceObjectItem
        {
            InputIndex = 2, ObjectTypeGuid = ObjectGuid.ZAxis, Name = "Mouse Scroll",
            ObjectType = DeviceObjectTypeFlags.RelativeAxis, Offset = 8,
        };
        string[] buttonNames = ["Left Click", "Middle Click", "Right Click", "X1", "X2"];
        for (int i = 0; i < 5; i++)
            items[w++] = new DeviceObjectItem
            {
                InputIndex = i, ObjectTypeGuid = ObjectGuid.Button, Name = buttonNames[i],
                ObjectType = DeviceObjectTypeFlags.PushButton, Offset = (3 + i) * 4,
            };
        return items;
    }

    public CustomInputState? GetCurrentState(bool forceRaw = false)
    {
        if (!IsAttached) return null;

        int dx, dy, wheel;
        byte buttons;
        lock (_sync)
        {
            dx = _dx; dy = _dy; wheel = _wheel; buttons = _buttons;
            // Reading and zeroing under one lock means motion that arrives between polls is
            // counted exactly once.
            _dx = _dy = _wheel = 0; // Consume the accumulated motion.
        }

        var state = _statePool.Next();
        // Wheel steps are scaled by WheelDelta before they enter the window alongside the pointer
        // counts.
        _velocity.Add(_timestamp(), dx, dy, wheel * WheelDelta);
        _velocity.CountsPerSecond(out float vx, out float vy, out float sumX);
        // The rate in counts per second is scaled by 2.048 and added to the centre, so 1000
        // counts/s lands 2048 above AxisCenter. The result is clamped to 0–65535.
        state.Axis[0] = Math.Clamp(AxisCenter + (int)(vx * 2.048f), 0, 65535);
        state.Axis[1] = Math.Clamp(AxisCenter + (int)(vy * 2.048f), 0, 65535);
        state.MouseRawDX = dx;
        state.MouseRawDY = dy;

        float sumY = 0, stepsPerSecond = 0;
        _velocity.WindowSums(ref sumX, ref sumY, ref stepsPerSecond);
        // The scroll axis uses the window's wheel steps per second, scaled by ScrollScale and
        // clamped like the pointer axes.
        state.Axis[2] = Math.Clamp(AxisCenter + (int)(stepsPerSecond * ScrollScale), 0, 65535);

        state.Buttons[0] = (buttons & 0x01) != 0; // Left
        // In the report, bit 2 is middle and bit 1 is right, so the bits are swapped to keep the
        // device's button order left, middle, right.
        state.Buttons[1] = (buttons & 0x04) != 0; // Middle
        state.Buttons[2] = (buttons & 0x02) != 0; // Right
        state.Buttons[3] = (buttons & 0x08) != 0; // X1
        state.Buttons[4] = (buttons & 0x10) != 0; // X2
        return state;
    }

    internal void Feed(ReadOnlySpan<byte> report)
    {
        // Reports are dropped entirely when the channel does not read the pointer, and also when
        // they fail to decode.
        if (!_channel.ReadsPointer) return;
        if (!TouchSenseProtocol.TryDecodeInput(report, out byte buttons, out sbyte mdx, out sbyte mdy, out sbyte wheel))
            return;
        lock (_sync)
        {
            // Deltas add up across reports until the next poll, while the button byte is simply
            // replaced by the newest report.
            _dx += mdx;
            _dy += mdy;
            _wheel += wheel;
            _buttons = buttons;
        }
    }

    private void ReadLoop()
    {
        var buffer = new byte[8];
        try
        {
            while (!_stop)
            {
                // A failed read ends the loop, and a zero-length read is skipped without decoding.
                if (!_channel.TryRead(buffer, out int length)) break;
                if (length > 0) Feed(buffer.AsSpan(0, length));
            }
        }
        catch
        {
        }
        finally
        {
            // Setting _ended makes IsAttached false, and the channel is disposed here so a loop
            // that stopped on its own still releases it.
            _ended = true;
            try { _channel.Dispose(); } catch { }
        }
    }

    public void Dispose()
    {
        _stop = true;
        // When a reader thread exists, Dispose only signals it and leaves disposing the channel to
        // the reader's finally block.
        if (_reader is not null) return;
        try { _channel.Dispose(); } catch { }
    }

    internal void Close()
    {
        _stop = true;
        try { _channel.Dispose(); } catch { }
        // The join is skipped on the reader thread itself, which would otherwise wait for its own
        // exit.
        if (_reader is not null && _reader != Thread.CurrentThread)
        {
            try { _reader.Join(ReaderJoinMs); } catch { }
        }
    }

    private static Guid Md5Guid(string identifier)
    {
        using var md5 = MD5.Create();
        return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(identifier)));
    }

    static TouchSenseMouseDevice()
    {
        // Indices 0 to 4 match the five buttons filled in GetCurrentState.
        s_buttonIndices = [0, 1, 2, 3, 4];
    }
}
