using System;
using PadForge.Engine;

namespace PadForge.Common.Input.Falcon;

/// <summary>
/// The engine's game force as the Falcon reads it -- the magnitudes scaled and clamped once, so the loop keeps
/// nothing but arithmetic.
/// </summary>
internal sealed class FalconGameForce
{
    /// <summary>0..1, the heavy motor's level, scaled by the inverse of the overall gain.</summary>
    public double Heavy { get; }
    /// <summary>0..1, the light motor's level, scaled by the inverse of the overall gain.</summary>
    public double Light { get; }

    /// <summary>A game effect with condition or directional data is running on the pad.</summary>
    public bool HasEffect { get; }

    /// <summary>The game's effect type, 0 when there is no effect.</summary>
    public uint EffectType { get; }

    /// <summary>Signed magnitude -1..1: the effect's own strength times the device gain.</summary>
    public double Magnitude { get; }

    /// <summary>Effect direction, radians.</summary>
    public double DirectionRad { get; }

    /// <summary>Effect period, ms.</summary>
    public uint PeriodMs { get; }

    /// <summary>The condition effect's per-axis data, null when the effect carries none.</summary>
    public ConditionAxisData[]? Axes { get; }

    /// <summary>The device gain, 0..1.</summary>
    public double ConditionGain { get; }

    public FalconGameForce(double heavy, double light, bool hasEffect, uint effectType, double magnitude, double directionRad, uint periodMs,
        ConditionAxisData[]? axes, double conditionGain)
    {
        // The motor levels arrive already scaled by the inverse gain, so they can exceed 1: 65535
        // at overall 0.5 reads 2.0 and is held to 1.0.
        Heavy = Math.Clamp(heavy, 0.0, 1.0);
        Light = Math.Clamp(light, 0.0, 1.0);
        HasEffect = hasEffect;
        EffectType = effectType;
        // A signed magnitude beyond ±10000 would otherwise leave -1..1.
        Magnitude = Math.Clamp(magnitude, -1.0, 1.0);
        DirectionRad = directionRad;
        PeriodMs = periodMs;
        Axes = axes;
        ConditionGain = Math.Clamp(conditionGain, 0.0, 1.0);
    }

    /// <summary>True for the condition effect types 8..11 when axis data is present.</summary>
    public bool IsCondition => HasEffect && Axes is { Length: > 0 } && EffectType is >= 8 and <= 11;

    /// <summary>True for a game spring, type 8.</summary>
    public bool GameSpring => IsCondition && EffectType == 8;

    /// <summary>The force this pad currently holds, scaled.</summary>
    public static FalconGameForce From(Vibration? v, ushort left, ushort right, double overall)
    {
        // A pad without vibration state shares the single Silent record.
        if (v == null) return Silent;
        // Dividing undoes the overall gain. Overall 0 would give infinity, and a zero motor level
        // times infinity is NaN, so at or below 0.001 the motors read 0.
        double gain = overall > 0.001 ? 1.0 / overall : 0.0;
        // 32768 at overall 0.5 reads about 0.5 × 2 = 1.0.
        double h = left / 65535.0 * gain;
        double l = right / 65535.0 * gain;
        // Only types 8..11 with a non-zero axis count and an axis array count as a condition
        // effect.
        bool hasEffect = v.HasConditionData && v.ConditionAxisCount > 0 && v.ConditionAxes != null && v.EffectType is >= 8 and <= 11;
        ConditionAxisData[]? axes = null;
        if (hasEffect)
        {
            // The copy is sized to the smaller of the count and the array length so an oversized
            // count cannot overrun. The record keeps its own array, so later changes to entries in
            // v's array do not reach it.
            axes = new ConditionAxisData[Math.Min(v.ConditionAxisCount, v.ConditionAxes!.Length)];
            Array.Copy(v.ConditionAxes!, axes, axes.Length);
        }
        // Directional data alone also sets HasEffect, but IsCondition stays false because Axes is
        // null.
        bool hasForce = hasEffect || v.HasDirectionalData;
        uint ft = hasForce ? v.EffectType : 0;
        // Device gain 0..255 becomes 0..1: 255 gives 1.0, 128 about 0.502.
        double dg = v.DeviceGain / 255.0;
        // A signed magnitude of -5000 at gain 255 gives -0.5.
        double magnitude = v.SignedMagnitude / 10000.0 * dg;
        // 0..32767 spans one full turn, so 8192 gives about 1.571 rad.
        double direction = v.Direction / 32767.0 * 2.0 * 3.141592653589793;
        uint period = v.Period;
        return new FalconGameForce(h, l, hasForce, ft, magnitude, direction, period, axes, dg);
    }

    /// <summary>No game force on this pad -- the neutral record.</summary>
    public static readonly FalconGameForce Silent = new(0, 0, false, 0, 0, 0, 0, null, 0);
}
