namespace HIDMaestro;

/// <summary>
/// One gamepad frame as the caller submits it. A profile's state program picks the members its
/// report carries; members it does not carry are ignored.
/// </summary>
public struct HMGamepadState
{
    /// <summary>The held buttons.</summary>
    public HMButton Buttons;

    /// <summary>The D-pad.</summary>
    public HMHat Hat;

    /// <summary>Sticks, -1 to 1 with 0 at rest; NaN reads as the rest position.</summary>
    public float LeftStickX, LeftStickY, RightStickX, RightStickY;

    /// <summary>Triggers, 0 released to 1 fully pulled.</summary>
    public float LeftTrigger, RightTrigger;

    /// <summary>Accelerometer in G and gyroscope in degrees per second, for reports that
    /// scale them to the device's own counts.</summary>
    public float AccelGX, AccelGY, AccelGZ;
    public float GyroDpsX, GyroDpsY, GyroDpsZ;

    /// <summary>Motion as the device's raw counts, written as they are.</summary>
    public short GyroPitch, GyroYaw, GyroRoll;
    public short AccelX, AccelY, AccelZ;

    /// <summary>The sensor clock, written as the report's 32-bit timestamp.</summary>
    public uint SensorTimestamp;

    /// <summary>Analog button pressures, 0 to 255. A held button whose pressure is 0 reads
    /// as fully pressed.</summary>
    public byte PressureA, PressureB, PressureX, PressureY;
    public byte PressureLeftBumper, PressureRightBumper;
    public byte PressureDpadUp, PressureDpadRight, PressureDpadDown, PressureDpadLeft;

    /// <summary>Touchpad finger 0: whether it touches, its 7-bit tracking id, its position in
    /// pad counts (12 bits each) and its pressure, 0 to 1.</summary>
    public bool TouchpadFinger0Active;
    public byte TouchpadFinger0Id;
    public ushort TouchpadFinger0X, TouchpadFinger0Y;
    public float TouchpadFinger0Pressure;

    /// <summary>Touchpad finger 1, as finger 0.</summary>
    public bool TouchpadFinger1Active;
    public byte TouchpadFinger1Id;
    public ushort TouchpadFinger1X, TouchpadFinger1Y;
    public float TouchpadFinger1Pressure;

    /// <summary>The touchpad's packet counter.</summary>
    public byte TouchpadPacketCounter;

    /// <summary>Battery level, 0 (empty) to 10 (full), and the charger state.</summary>
    public byte BatteryLevel;
    public bool BatteryCharging, BatteryFull;

    public bool HeadphonesConnected;
    public bool MicMuted;
}
