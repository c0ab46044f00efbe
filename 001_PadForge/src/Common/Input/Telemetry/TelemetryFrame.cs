namespace PadForge.Common.Input.Telemetry;

/// <summary>
/// One decoded telemetry packet, in fixed slots. Forza, F1, Codemasters and
/// Project CARS 2 all describe the same car with different packets; this is where
/// their differences end, so the VM-side rules never learn which game they read.
/// SpeedMs is metres per second; RPM is zero when a game does not report it, and
/// MaxRpm falls back to the highest RPM seen on this reader.
/// </summary>
internal sealed class TelemetryFrame
{
    public float SpeedMs;
    public float Rpm;
    public float MaxRpm;

    /// <summary>
    /// Set when <see cref="MaxRpm"/> is the reader's own peak rather than the
    /// game's limit. A learned cap climbs with every new high.
    /// </summary>
    public bool MaxRpmLearned;
    /// <summary>
    /// 0 is neutral and -1 is reverse in every decoder; positive values are forward gears.
    /// </summary>
    public int Gear;
    public float Throttle;
    public float Brake;
    public float Clutch;
    public float Handbrake;
    public float Steering;

    /// <summary>
    /// When the stream says whether the car is being driven -- Forza's race
    /// flag, Project CARS 2/AMS2's game state, the Kunos status. Streams that
    /// do not report it leave <see cref="DrivingReported"/> false.
    /// </summary>
    public bool Driving;
    public bool DrivingReported;

    public TelemetrySource Source;

    /// <summary>F1: the game year, taken from the header's game-year byte when a 2023 or later format carries one.</summary>
    public int F1Year;

    /// <summary>
    /// Declared custom channel values, in the format's own declaration order.
    /// One array sized at pin time, never resized: a hundred frames a second
    /// should not allocate, and Array.Empty is the common default. Reset
    /// clears it, so a channel a format did not set stays zero rather than
    /// holding the previous packet's value.
    /// </summary>
    public float[] Variables = Array.Empty<float>();

    /// <summary>
    /// The sender's tag, when the reader's format has sender signatures and
    /// the packet matched one. Empty means the format's own name.
    /// </summary>
    public string CustomName = string.Empty;

    /// <summary>
    /// Clears every slot so fields a decoder does not write read as zero. Variables is replaced
    /// only when the count changes and is otherwise cleared in place, so steady decoding does not
    /// allocate.
    /// </summary>
    public void Reset(int variableCount)
    {
        SpeedMs = Rpm = MaxRpm = 0f;
        MaxRpmLearned = false;
        Gear = 0;
        Throttle = Brake = Clutch = Handbrake = Steering = 0f;
        Driving = DrivingReported = false;
        if (Variables.Length != variableCount)
            Variables = variableCount == 0 ? Array.Empty<float>() : new float[variableCount];
        else
            Array.Clear(Variables);
        Source = TelemetrySource.None;
        F1Year = 0;
        CustomName = string.Empty;
    }

    public void CopyTo(TelemetryFrame dst)
    {
        dst.SpeedMs = SpeedMs;
        dst.Rpm = Rpm;
        dst.MaxRpm = MaxRpm;
        dst.MaxRpmLearned = MaxRpmLearned;
        dst.Gear = Gear;
        dst.Throttle = Throttle;
        dst.Brake = Brake;
        dst.Clutch = Clutch;
        dst.Handbrake = Handbrake;
        dst.Steering = Steering;
        dst.Driving = Driving;
        dst.DrivingReported = DrivingReported;
        // The values are copied, not the array reference, so later writes to this frame's
        // Variables do not show through dst.
        if (dst.Variables.Length != Variables.Length)
            dst.Variables = Variables.Length == 0 ? Array.Empty<float>() : new float[Variables.Length];
        Array.Copy(Variables, dst.Variables, Variables.Length);
        dst.Source = Source;
        dst.F1Year = F1Year;
        dst.CustomName = CustomName;
    }

    /// <summary>
    /// Keep one bad decode from reaching the mappers: finite, non-negative
    /// speed and RPM, pedal and handbrake inputs in [0, 1], steering in [-1, 1].
    /// </summary>
    public void Clamp()
    {
        // Speed is made non-negative by absolute value, so a reverse speed keeps its size, and NaN
        // or infinity becomes 0. Gear and Variables are left as decoded.
        SpeedMs = Finite(Math.Abs(SpeedMs));
        Rpm = Math.Max(0f, Finite(Rpm));
        MaxRpm = Math.Max(0f, Finite(MaxRpm));
        Throttle = Unit(Throttle);
        Brake = Unit(Brake);
        Clutch = Unit(Clutch);
        Handbrake = Unit(Handbrake);
        Steering = Math.Clamp(Finite(Steering), -1f, 1f);
    }

    private static float Finite(float v) => float.IsFinite(v) ? v : 0f;
    private static float Unit(float v) => Math.Clamp(Finite(v), 0f, 1f);
}
