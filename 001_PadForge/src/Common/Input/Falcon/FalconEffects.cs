using System;
using PadForge.Engine;

namespace PadForge.Common.Input.Falcon;

/// <summary>
/// Game-effect rendering, split out so it carries no state and tests without a
/// device.
/// </summary>
internal static class FalconEffects
{
    public const double FullDampingNsPerM = 20d;
    public const double FullInertiaKg = 0.2;
    public const double FrictionRampMps = 0.005;

    private const double ForceMaxN = 8d;

    private const uint EffectConstant = 1;
    private const uint EffectRamp = 2;
    private const uint EffectSquare = 3;
    private const uint EffectSine = 4;
    private const uint EffectTriangle = 5;
    private const uint EffectSawtoothUp = 6;
    private const uint EffectSawtoothDown = 7;
    private const uint EffectSpring = 8;
    private const uint EffectDamper = 9;
    private const uint EffectInertia = 10;
    private const uint EffectFriction = 11;

    /// <summary>
    /// The game's effect as an output force in newtons: conditions read
    /// against the measured offset, velocity and acceleration, constant and
    /// periodic read as a direction in the aim plane.
    /// <para>Velocity and acceleration pass through unfiltered.</para></summary>
    public static (double forceY, double forceZ) Render(FalconGameForce game, double offY, double offZ,
        double velY, double velZ, double accY, double accZ, double fullN, double nowMs)
    {
        // A null game, no effect, or a non-positive full-scale force renders nothing.
        if (game == null || !game.HasEffect || fullN <= 0)
        {
            return (0d, 0d);
        }

        if (game.IsCondition)
        {
            // The Z axis is mirrored. force = -coeff*(sample-offset) clamped
            // to the side's saturation.
            var axes = game.Axes;
            // Axes must hold at least one entry. A single-axis effect drives both axes from it.
            var axY = axes[0];
            var axZ = axes.Length > 1 ? axes[1] : axY;
            var gain = game.ConditionGain;
            var forceY = Condition(game.EffectType, axY, offY, velY, accY, gain) * fullN;
            var forceZ = -Condition(game.EffectType, axZ, -offZ, -velZ, -accZ, gain) * fullN;
            return (forceY, forceZ);
        }

        // Constant and ramp both render at their magnitude alone, with no waveform.
        var n = game.EffectType is EffectConstant or EffectRamp
            ? 1d
            : Waveform(game.EffectType, game.PeriodMs, nowMs);
        var mag = game.Magnitude * n * fullN;
        // The force points opposite DirectionRad, with Y from the sine and Z from the cosine. A
        // direction of 0 gives (0, -mag).
        var a = game.DirectionRad + Math.PI;
        return (mag * Math.Sin(a), mag * Math.Cos(a));
    }

    /// <summary>
    /// Condition response, linear behind the deadband and saturation. The
    /// deadband is subtracted, not thresholded: a threshold pops the full
    /// coefficient in at the edge of the flat zone, which is a step in force.
    /// </summary>
    public static double Condition(uint type, ConditionAxisData axis, double d, double v, double acc, double gain)
    {
        // Axis fields are in ten-thousandths, so an offset of 5000 is 0.5.
        var center = axis.Offset / 10000d;
        var deadband = axis.DeadBand / 10000d;

        // Each input is scaled so that 1 is full scale. Damper reaches it at 0.4 m/s and inertia
        // at 40 m/s². Friction saturates at 5 mm/s.
        var x = type switch
        {
            EffectSpring => d - center,
            EffectDamper => v * FullDampingNsPerM / ForceMaxN,
            EffectFriction => Math.Clamp(v / FrictionRampMps, -1d, 1d),
            EffectInertia => acc * FullInertiaKg / ForceMaxN,
            _ => 0d,
        };

        if (type == EffectSpring)
        {
            if (Math.Abs(x) <= deadband)
            {
                return 0d;
            }

            // Example: a deadband of 0.1 and an x of 0.3 give 0.2, so the response grows from zero
            // at the edge.
            x -= Math.Sign(x) * deadband;
        }

        var positive = x > 0;
        var coeff = (positive ? axis.PositiveCoefficient : axis.NegativeCoefficient) / 10000d * gain;
        var saturation = (positive ? axis.PositiveSaturation : axis.NegativeSaturation) / 10000d;

        // Negated so the force opposes the sample. An x of exactly zero takes the negative side's
        // values and still yields 0.
        return Math.Clamp(-coeff * x, -saturation, saturation);
    }

    /// <summary>+1 to -1, expressed as one full cycle however long the game's
    /// periodic effect says the period is.</summary>
    public static double Waveform(uint type, uint periodMs, double nowMs)
    {
        // A zero period renders as a constant full level.
        if (periodMs == 0)
        {
            return 1d;
        }

        // Phase lies in 0..1, and a negative time is wrapped back into range.
        var ph = (nowMs % periodMs) / periodMs;
        if (ph < 0)
        {
            ph++;
        }

        return type switch
        {
            EffectSquare => ph < 0.5 ? 1d : -1d,
            EffectSine => Math.Sin(ph * 2 * Math.PI),
            EffectTriangle => 4 * Math.Abs(ph - 0.5) - 1,
            EffectSawtoothUp => 2 * ph - 1,
            EffectSawtoothDown => 1 - 2 * ph,
            _ => 1d,
        };
    }
}
