namespace PadForge.Engine;

/// <summary>
/// One reading of an input device, in the engine's own layout: axes are 0..65535 with 32768 at centre,
/// hats are point-of-view angles in hundredths of a degree clockwise from up (-1 when centred).
/// Devices hand these out from a <see cref="CustomInputStatePool"/>.
/// </summary>
public sealed class CustomInputState
{
    public const int MaxButtons = 256;
    public const int MaxAxis = 24;
    public const int MaxPovs = 4;
    public const int MaxTouchFingers = 2;

    public bool[] Buttons { get; } = new bool[MaxButtons];
    public int[] Axis { get; } = new int[MaxAxis];
    public int[] Povs { get; } = new int[MaxPovs];

    /// <summary>Relative mouse motion since the last reading, in counts.</summary>
    public int MouseRawDX { get; set; }
    public int MouseRawDY { get; set; }

    /// <summary>Angular rate around X, Y and Z, radians per second.</summary>
    public float[] Gyro { get; } = new float[3];

    /// <summary>Acceleration along X, Y and Z, metres per second squared.</summary>
    public float[] Accel { get; } = new float[3];

    /// <summary>Touchpad fingers: down, and position 0..1 from the top left.</summary>
    public bool[] TouchDown { get; } = new bool[MaxTouchFingers];
    public float[] TouchX { get; } = new float[MaxTouchFingers];
    public float[] TouchY { get; } = new float[MaxTouchFingers];

    public CustomInputState() => Clear();

    /// <summary>Back to rest: nothing pressed, axes 0, hats centred, no motion or touch.</summary>
    public void Clear()
    {
        Array.Clear(Buttons);
        Array.Clear(Axis);
        Array.Fill(Povs, -1);
        MouseRawDX = 0;
        MouseRawDY = 0;
        Array.Clear(Gyro);
        Array.Clear(Accel);
        Array.Clear(TouchDown);
        Array.Clear(TouchX);
        Array.Clear(TouchY);
    }

    /// <summary>Copies every value of this state into <paramref name="target"/>.</summary>
    public void CopyInto(CustomInputState target)
    {
        Array.Copy(Buttons, target.Buttons, MaxButtons);
        Array.Copy(Axis, target.Axis, MaxAxis);
        Array.Copy(Povs, target.Povs, MaxPovs);
        target.MouseRawDX = MouseRawDX;
        target.MouseRawDY = MouseRawDY;
        Array.Copy(Gyro, target.Gyro, 3);
        Array.Copy(Accel, target.Accel, 3);
        Array.Copy(TouchDown, target.TouchDown, MaxTouchFingers);
        Array.Copy(TouchX, target.TouchX, MaxTouchFingers);
        Array.Copy(TouchY, target.TouchY, MaxTouchFingers);
    }
}
