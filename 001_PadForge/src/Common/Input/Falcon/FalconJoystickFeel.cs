namespace PadForge.Common.Input.Falcon;

/// <summary>
/// The Joystick feel: a linear stick that saturates at <see cref="FullDeflection"/>,
/// and a restoring force built from a centering spring, an end-stop ramp past full
/// deflection and a radial damper on the filtered velocity.
/// </summary>
internal sealed class FalconJoystickFeel
{
    /// <summary>The deflection magnitude at which the stick saturates.</summary>
    public const double FullDeflection = 0.85;

    // Force tuning.
    public const double SpringN = 3.0;          // centering spring
    public const double DampingNsPerM = 4.0;    // resistance to flicking
    public const double EndStopN = 8.0;         // edge-of-travel ramp (anti-bottoming)
    /// <summary>
    /// With FullDeflection 0.85, the end-stop ramp spans offsets 0.85 to 1.0.
    /// </summary>
    public const double EndStopRadius = 1.0;
    public const double EndStopExponent = 2.3;

    /// <summary>Velocity low-pass cutoff, applied on top of the finite-difference window.</summary>
    public const double VelocityCutoffHz = 30.0;

    private readonly FalconVelocityWindow _wy = new();
    private readonly FalconVelocityWindow _wz = new();

    private double _vy;
    private double _vz;

    /// <summary>Latest filtered horizontal velocity, in the profile's published units.</summary>
    public double VelocityY => _vy;

    /// <summary>Latest filtered vertical velocity, in the profile's published units.</summary>
    public double VelocityZ => _vz;

    /// <summary>Differentiates position into the filtered velocity the force loop damps against.</summary>
    public void Update(double y, double z, double dt)
    {
        // The low-pass beneath the finite difference stays in addition to the
        // six-sample window for both published velocity and force damping.
        double k = FalconMath.Alpha(VelocityCutoffHz, dt);
        _wy.Push(y, dt, out double vy, out _);
        _wz.Push(z, dt, out double vz, out _);
        // This is exponential smoothing on top of the window. At 30 Hz and dt = 1 ms, k is about
        // 0.17, so each frame moves about 17% toward the windowed velocity.
        _vy += k * (vy - _vy);
        _vz += k * (vz - _vz);
    }

    public void Reset()
    {
        _wy.Reset();
        _wz.Reset();
        // The filter state is zeroed as well, so the first Update after a reset starts from zero
        // velocity, matching the freshly seeded window.
        _vy = _vz = 0;
    }

    /// <summary>
    /// Sends the stick along the offset's direction with its magnitude scaled by
    /// <see cref="FullDeflection"/>, saturating at full deflection.
    /// </summary>
    public static (double X, double Y) Stick(double offY, double offZ)
    {
        double d = Math.Sqrt(offY * offY + offZ * offZ);
        // A centred stick has no direction, so it returns zero instead of dividing by zero.
        if (d < 1e-9) return (0, 0);

        // An offset of 0.425 gives half deflection, and any offset at or past 0.85 gives a
        // unit-length stick.
        double t = Math.Min(d / FullDeflection, 1.0);
        return (offY / d * t, offZ / d * t);
    }

    /// <summary>
    /// The restoring force for a normalized offset, in newtons, pointing toward the centre.
    ///
    /// <paramref name="springScale"/> scales the centering spring; the end-stop tops the
    /// force up toward <see cref="EndStopN"/> past full deflection.
    /// <paramref name="centering"/> off drops the spring entirely.
    /// </summary>
    public static (double X, double Y) Force(
        double offY, double offZ, double velY, double velZ, double springScale, bool centering)
    {
        double d = Math.Sqrt(offY * offY + offZ * offZ);
        // This threshold sits higher than the one in Stick. Within 1e-4 of centre there is no
        // force at all, damping included.
        if (d <= 1e-4) return (0, 0);

        double nx = offY / d, nz = offZ / d;

        double spring = SpringN * springScale;
        double force = 0;

        if (centering)
        {
            // Ramps to the full spring at FullDeflection.
            double t = Math.Min(d / FullDeflection, 1.0);
            force += t * spring;
        }

        if (d > FullDeflection)
        {
            double e = FalconMath.Clamp01((d - FullDeflection) / (EndStopRadius - FullDeflection));
            // The end-stop adds only the gap between the spring and EndStopN. With centering on,
            // the total at d = 1 is max(spring, 8 N). For example, at d = 0.925, e = 0.5 and
            // 0.5^2.3 ≈ 0.203, which adds about 1.02 N when springScale is 1.
            force += Math.Pow(e, EndStopExponent) * Math.Max(EndStopN - spring, 0.0);
        }

        // Radial component of the filtered velocity. Motion away from centre
        // (v·n > 0) adds to the restoring force; motion toward it subtracts.
        double vr = velY * nx + velZ * nz;
        force += vr * DampingNsPerM;

        // The recentre force must not flip into an ejector.
        if (force < 0) force = 0;

        // The normal is negated so the force points back toward centre.
        return (-nx * force, -nz * force);
    }
}
