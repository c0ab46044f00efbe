namespace PadForge.Engine;

/// <summary>
/// A normalized gamepad state: XInput's button mask, signed sticks, 16-bit triggers, and the controls
/// XInput has no bit for as flags of their own.
/// </summary>
public struct Gamepad
{
    public const ushort DPadUp = 0x0001;
    public const ushort DPadDown = 0x0002;
    public const ushort DPadLeft = 0x0004;
    public const ushort DPadRight = 0x0008;
    public const ushort Start = 0x0010;
    public const ushort Back = 0x0020;
    public const ushort LeftThumb = 0x0040;
    public const ushort RightThumb = 0x0080;
    public const ushort LeftShoulder = 0x0100;
    public const ushort RightShoulder = 0x0200;
    public const ushort Guide = 0x0400;
    public const ushort A = 0x1000;
    public const ushort B = 0x2000;
    public const ushort X = 0x4000;
    public const ushort Y = 0x8000;

    public ushort Buttons;
    /// <summary>0..65535.</summary>
    public ushort LeftTrigger;
    public ushort RightTrigger;
    public short ThumbLX;
    public short ThumbLY;
    public short ThumbRX;
    public short ThumbRY;
    public bool Share;
    public bool MicMute;
    public bool LeftPaddle;
    public bool RightPaddle;
    public bool LeftFunction;
    public bool RightFunction;
    /// <summary>Motion: the gyro's rate around the pad's x, y and z axes in degrees per second, and
    /// the accelerometer in G, with SDL's axes and signs.</summary>
    public float GyroX, GyroY, GyroZ;
    public float AccelX, AccelY, AccelZ;

    /// <summary>True when every bit of <paramref name="mask"/> is pressed.</summary>
    public readonly bool IsButtonPressed(ushort mask) => mask != 0 && (Buttons & mask) == mask;
}
