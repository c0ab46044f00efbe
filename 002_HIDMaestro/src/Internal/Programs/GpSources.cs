namespace HIDMaestro.Internal.Programs;

/// <summary>
/// The digital values a state program writes as single bits. The second names are the words a
/// codec's fields use for the same values.
/// </summary>
internal enum GpFlag
{
    LeftTriggerOn,
    RightTriggerOn,
    DpadUp,
    DpadDown,
    DpadLeft,
    DpadRight,
    Finger0Active,
    Finger1Active,
    BatteryCharging,
    BatteryFull,
    MicMuted,
    HeadphonesConnected,
    CableConnected,
    DpadUpResolved,
    DpadDownResolved,
    DpadLeftResolved,
    DpadRightResolved,

    TriggerLeft = LeftTriggerOn,
    TriggerRight = RightTriggerOn,
    Touch1 = Finger0Active,
    Touch2 = Finger1Active,
    Charging = BatteryCharging,
    Mute = MicMuted,
    Headphone = HeadphonesConnected,
}

/// <summary>
/// The float values a state program reads: the six unit-range slots (sticks then triggers),
/// then the calibrated motion values read from HMGamepadState.
/// </summary>
internal enum GpFloat : byte
{
    LeftStickX,
    LeftStickY,
    RightStickX,
    RightStickY,
    LeftTrigger,
    RightTrigger,
    AccelGX,
    AccelGY,
    AccelGZ,
    GyroDpsX,
    GyroDpsY,
    GyroDpsZ,

    // The emitter writes a motion source by its name, which must come out as the state's own
    // member (AccelGX, not AccelX): in this order the runtime names each value by it.
    AccelY = AccelGY,
    AccelZ = AccelGZ,
    AccelerometerX = AccelGX,
    AccelX = AccelGX,
    GyroY = GyroDpsY,
    GyroX = GyroDpsX,
    GyroZ = GyroDpsZ,
}

/// <summary>
/// The raw integer values a state program writes as they are: the six motion counts first,
/// then the sensor timestamp and the touchpad packet counter.
/// </summary>
internal enum GpRaw
{
    GyroPitch,
    GyroYaw,
    GyroRoll,
    AccelX,
    AccelY,
    AccelZ,
    SensorTimestamp,
    TouchpadPacketCounter,

    /// <summary>The last raw motion value.</summary>
    ThirdMotionY = AccelZ,
    Timestamp32 = SensorTimestamp,
    TouchpadCounter = TouchpadPacketCounter,
}

/// <summary>The pressure-sensitive buttons; the D-pad ones come after the others.</summary>
internal enum GpPressure
{
    A,
    B,
    X,
    Y,
    LeftBumper,
    RightBumper,
    DpadUp,
    DpadRight,
    DpadDown,
    DpadLeft,
}

/// <summary>How a linear value is stored: a clamped byte, the low byte, or a 16-bit word.</summary>
internal enum GpStore
{
    ByteClamped,
    Byte,
    Word,
}

/// <summary>The byte values a table op looks up.</summary>
internal enum GpByte
{
    Hat,
    BatteryLevel,

    Battery = BatteryLevel,
}
