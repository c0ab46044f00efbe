/*
 * Adapts a captured touchpad pointer into a mouse-shaped input row. Each GetCurrentState call
 * pulls one report through _consume, which by default reads the PrecisionTouchpadReader for
 * TouchpadPath. The pointer and scroll deltas go into a timestamped velocity window, and its rates
 * become centered, clamped 16-bit axes. Buttons are decoded from the report's bitmask. A failed
 * read clears _reading and Dispose sets _retired; either one makes IsAttached false.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using PadForge.Engine;
using PadForge.Engine.Common;

namespace PadForge.Common.Input.Touchpads;

/// <summary>
/// The touchpad as a mouse: its captured relative pointer feeds a mouse-shaped
/// row. Axes 0 and 1 carry pointer speed, axis 2 carries scroll; buttons are
/// left, middle, right, X1 and X2.
/// </summary>
internal sealed partial class TouchpadMouseDevice : ISdlInputDevice, IDisposable
{
    /// <summary>
    /// Keeps timestamped deltas across calls, so each reported rate depends on earlier reports as
    /// well as the current one.
    /// </summary>
    private readonly RelativeVelocityWindow _velocity = new();
    /// <summary>
    /// Returns ok plus the pointer deltas, scroll and button bitmask. The constructor can replace
    /// it; otherwise it wraps the reader.
    /// </summary>
    private readonly Func<(bool ok, int dx, int dy, int scroll, int buttons)> _consume;
    /// <summary>
    /// Defaults to Stopwatch ticks. These are the only times the velocity window receives.
    /// </summary>
    private readonly Func<long> _timestamp;
    /// <summary>
    /// Starts true and is cleared on the first failed consume. Nothing here sets it back, so the
    /// row stays detached after that.
    /// </summary>
    private bool _reading = true;

    public TouchpadMouseDevice(
        string touchpadPath,
        string mousePath,
        Guid rowId,
        string name,
        ushort vendorId,
        ushort productId,
        PadForge.Engine.PrecisionTouchpadReader? reader,
        Func<(bool ok, int dx, int dy, int scroll, int buttons)>? consume = null,
        Func<long>? timestamp = null)
    {
        // Null paths become empty strings, so the synthetic instance id is always computed from a
        // non-null path.
        TouchpadPath = touchpadPath ?? string.Empty;
        DevicePath = mousePath ?? string.Empty;
        InstanceGuid = rowId;
        Name = string.IsNullOrWhiteSpace(name) ? "Touchpad" : name;
        VendorId = vendorId;
        ProductId = productId;
        // Hashed from a fixed string, so every instance gets the same product GUID. The 16-byte
        // MD5 digest fills the Guid exactly.
        ProductGuid = Md5Guid("Mouse");
        SdlInstanceId = SyntheticInstanceId.From(DevicePath);
        _timestamp = timestamp ?? Stopwatch.GetTimestamp;
        // With a null reader, or when ConsumeCapturedPointer returns false, this yields ok =
        // false, and the first poll then detaches the row.
        _consume = consume ?? (() => reader != null &&
            reader.ConsumeCapturedPointer(TouchpadPath, out int dx, out int dy, out int scroll, out int buttons)
                ? (true, dx, dy, scroll, buttons)
                : (false, 0, 0, 0, 0));
    }

    // ---------------- ISdlInputDevice surface ----------------

    public int RawButtonCount => 0;
    public int NumAxes => 3;
    public int NumButtons => 5;
    public int NumHats => 0;
    private static readonly int[] s_buttonIndices = { 0, 1, 2, 3, 4 };
    public int[] SupportedButtonIndices => s_buttonIndices;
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
    public bool IsAttached => !_retired && _reading;

    public int GetInputDeviceType() => 18;

    public bool SetRumble(ushort low, ushort high, uint durationMs = 0xFFFFFFFF) => false;
    public bool StopRumble() => false;

    public DeviceObjectItem[] GetDeviceObjects()
    {
        // Eight items, three axes and five buttons, with 4-byte offsets: the axes sit at 0, 4 and
        // 8, and the buttons at 12 through 28.
        var items = new DeviceObjectItem[8];
        int i = 0;
        items[i++] = new DeviceObjectItem { InputIndex = 0, ObjectTypeGuid = ObjectGuid.XAxis, Name = "Mouse Speed X", ObjectType = DeviceObjectTypeFlags.Axis, Offset = 0 };
        items[i++] = new DeviceObjectItem { InputIndex = 1, ObjectTypeGuid = ObjectGuid.YAxis, Name = "Mouse Speed Y", ObjectType = DeviceObjectTypeFlags.Axis, Offset = 4 };
        items[i++] = new DeviceObjectItem { InputIndex = 2, ObjectTypeGuid = ObjectGuid.ZAxis, Name = "Mouse Scroll", ObjectType = DeviceObjectTypeFlags.Axis, Offset = 8 };
        string[] names = { "Left Click", "Middle Click", "Right Click", "X1", "X2" };
        for (int b = 0; b < 5; b++)
            items[i++] = new DeviceObjectItem
            {
                InputIndex = b,
                ObjectTypeGuid = ObjectGuid.Button,
                Name = names[b],
                ObjectType = DeviceObjectTypeFlags.Button,
                Offset = (3 + b) * 4,   // after the three axis offsets
            };
        return items;
    }

    public CustomInputState? GetCurrentState(bool forceRaw = false)
    {
        // A retired device returns null without consuming, so no report is taken from the reader.
        if (_retired) return null;
        (bool ok, int dx, int dy, int scroll, int buttons) = _consume();
        if (!ok)
        {
            // A failed consume leaves the row detached.
            _reading = false;
            return null;
        }

        CustomInputState state = _statePool.Next();
        // Feed the window, then read the stick axes from its rates:
        // counts/second, independent of the report rate.
        _velocity.Add(_timestamp(), dx, dy, scroll);
        _velocity.CountsPerSecond(out float dxRate, out float dyRate, out float scrollRate);
        // Example: a dxRate of 1000 counts/second gives AxisCenter + 2048. The result is clamped
        // to the 0..65535 range.
        state.Axis[0] = Math.Clamp(AxisCenter + (int)(dxRate * 2.048f), 0, 65535);   // LS right = cursor right
        state.Axis[1] = Math.Clamp(AxisCenter + (int)(dyRate * 2.048f), 0, 65535);
        state.MouseRawDX = dx;
        state.MouseRawDY = dy;
        float windowY = 0f;
        float wheel = 0f;
        // Axis 2 comes from the wheel value that WindowSums writes, scaled by ScrollScale, not
        // from scrollRate.
        _velocity.WindowSums(ref scrollRate, ref windowY, ref wheel);
        state.Axis[2] = Math.Clamp(AxisCenter + (int)(wheel * ScrollScale), 0, 65535);
        // Bit 0 is left, bit 1 right and bit 2 middle. For example, buttons = 0x6 presses middle
        // and right.
        state.Buttons[0] = (buttons & 0x1) != 0;   // left
        state.Buttons[1] = (buttons & 0x4) != 0;   // middle
        state.Buttons[2] = (buttons & 0x2) != 0;   // right
        // X1/X2 are not reported.
        state.Buttons[3] = false;
        state.Buttons[4] = false;
        return state;
    }

    /// <summary>
    /// Only sets a flag. Later polls return null and IsAttached reports false.
    /// </summary>
    public void Dispose() => _retired = true;

    /// <summary>
    /// The same identifier always yields the same GUID.
    /// </summary>
    private static Guid Md5Guid(string identifier)
    {
        using var md5 = MD5.Create();
        return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(identifier)));
    }
}
