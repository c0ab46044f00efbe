namespace PadForge.Engine;

/// <summary>
/// The force-feedback effect a game plays on a virtual controller, beside its two motor levels: the effect
/// type (1 constant, 2 ramp, 3–7 periodic, 8 spring, 9 damper, 10 inertia, 11 friction), its signed
/// magnitude (ten-thousandths), direction (0..32767 for one full turn), period and device gain.
/// </summary>
public sealed class Vibration
{
    public uint EffectType { get; set; }
    public int SignedMagnitude { get; set; }
    public int Direction { get; set; }

    /// <summary>Period of a periodic effect, ms.</summary>
    public uint Period { get; set; }

    /// <summary>The device gain, 0..255.</summary>
    public byte DeviceGain { get; set; } = 255;

    /// <summary>True when the effect carries a direction and magnitude.</summary>
    public bool HasDirectionalData { get; set; }

    /// <summary>True when the effect carries condition axes.</summary>
    public bool HasConditionData { get; set; }

    public ConditionAxisData[]? ConditionAxes { get; set; }

    /// <summary>How many of <see cref="ConditionAxes"/> are in use.</summary>
    public int ConditionAxisCount { get; set; }
}
