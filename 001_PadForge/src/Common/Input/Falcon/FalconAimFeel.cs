namespace PadForge.Common.Input.Falcon;

/// <summary>
/// Aim &amp; Fire feel. The stick follows a zone curve of each axis's shaped
/// rate, blended toward a slow position trim near rest, plus the flick carry;
/// past the rim the edge push takes over. The force side composes an edge wall,
/// a ridge before the push edge, a release nudge, friction cancel and a
/// stiction break.
/// </summary>
internal sealed class FalconAimFeel
{
    // Zone-curve sensitivities and exponents for the three rate bands.
    public const double VlowSens = 22.0;
    public const double VlowCurve = 0.8;
    /// <summary>
    /// Each band's zone saturates at a rate of 1/sens: about 0.045, 0.056 and 0.083.
    /// </summary>
    public const double LowSens = 18.0;
    public const double LowCurve = 0.88;
    public const double HighSens = 12.0;
    public const double HighCurve = 0.95;

    /// <summary>Rate span over which the zone curve fades in from zero.</summary>
    public const double SoftRamp = 0.004;

    /// <summary>Gain on the slow-reference trim before it is clamped to a stick fraction.</summary>
    public const double VlowPosScale = 4.0;

    /// <summary>Combined rate at which the position trim has fully faded out.</summary>
    public const double PosBlendMax = 0.05;

    /// <summary>Slew cutoff of the position-trim blend.</summary>
    public const double PosBlendSlewHz = 6.0;

    /// <summary>Push damper level per unit of inward push power.</summary>
    public const double PushDampCoeff = 0.9;

    /// <summary>Push damper decay rate, per second.</summary>
    public const double PushDampDecay = 3.0;

    /// <summary>Stick scale while braced outside the push.</summary>
    public const double BraceVelScale = 0.3;

    /// <summary>Stick scale while braced in the push.</summary>
    public const double BracePushScale = 0.3;

    // ── The edge wall ──
    public const double WallStart = 0.78;
    /// <summary>
    /// The wall starts at 0.78, inside the push entry at 0.81, so the hand feels resistance before
    /// the latch.
    /// </summary>
    public const double WallFull = 0.95;
    public const double WallN = 8.0;
    public const double WallExponent = 2.3;
    public const double WallDamping = 1.0;

    // Speed band over which the outward wall damping rises.
    public const double DampVelMin = 0.01;
    public const double DampVelMax = 0.02;

    // ── The ridge before the push edge ──
    public const double RidgeWidth = 0.12;
    public const double RidgePeakN = 1.4;

    /// <summary>Hysteresis below the push edge before the ridge re-arms.</summary>
    public const double EdgeHysteresis = 0.02;

    // ── The release nudge ──
    public const double NudgePeakN = 1.3;
    public const double NudgeDecay = 0.9;

    public const double PlaneCapN = 7.8;

    // ── Friction cancel and stiction break ──
    public const double FrictionCancelN = 0.18;
    public const double FrictionVelMin = 0.003;
    public const double FrictionVelFull = 0.004;
    public const double FrictionVelMax = 0.08;
    public const double StictionBreakN = 0.09;
    public const double StictionVelOn = 0.0005;

    private double _pushDamp;
    private double _posBlend;
    private double _nudge;
    private bool _wasInPush;
    private bool _edgePopped;
    private bool _edgePoppedPrev;

    /// <summary>The horizontal axis.</summary>
    public readonly FalconAimAxis AxisY = new FalconAimAxis();

    /// <inheritdoc cref="AxisY"/>
    public readonly FalconAimAxis AxisZ = new FalconAimAxis();

    /// <summary>The edge push.</summary>
    public readonly FalconAimPush Push = new FalconAimPush();

    /// <summary>Restores every integrator, carry and damper to rest.</summary>
    public void Reset()
    {
        AxisY.Reset();
        AxisZ.Reset();
        Push.Reset();
        _pushDamp = _posBlend = _nudge = 0.0;
        _wasInPush = _edgePopped = _edgePoppedPrev = false;
    }

    /// <summary>
    /// The curve exponent below 1 lifts small rates above a straight line.
    /// </summary>
    private static double Zone(double speed, double sens, double curve)
        => Math.Pow(Math.Min(speed * sens, 1.0), curve);

    /// <summary>
    /// One zone curve over a signed rate: three zone shapes blended by smoothstep
    /// across the same bands as the axis's Fc table, faded in over <see cref="SoftRamp"/>.
    /// </summary>
    public static double ZoneCurve(double v)
    {
        double speed = Math.Abs(v);
        if (speed < 1e-4) return 0.0;
        double sign = v > 0 ? 1.0 : -1.0;
        // Output fades in from zero over rates from 1e-4 to 0.0041, so it does not jump at the
        // deadzone.
        double envelopeT = FalconMath.Smoothstep((speed - 1e-4) / SoftRamp);
        double velLow = Zone(speed, VlowSens, VlowCurve);
        double velHigh = Zone(speed, LowSens, LowCurve);
        double velNew = Zone(speed, HighSens, HighCurve);
        // The band edges are read from FalconAimAxis, so moving them there moves both the cutoff
        // table and this curve.
        double phase1 = FalconMath.Smoothstep((speed - FalconAimAxis.BlendVlow) / (FalconAimAxis.BlendLow - FalconAimAxis.BlendVlow));
        double lowTail = velLow + (velHigh - velLow) * phase1;
        double phase2 = FalconMath.Smoothstep((speed - FalconAimAxis.BlendLow) / (FalconAimAxis.BlendHigh - FalconAimAxis.BlendLow));
        return sign * (lowTail * (1.0 - phase2) + velNew * phase2) * envelopeT;
    }

    /// <summary>
    /// The stick pair for one frame, and whether the edge push is active.
    /// <paramref name="bleed"/> drains the shaped rates; <paramref name="braced"/>
    /// scales the output down.
    /// </summary>
    public (double X, double Y, bool InPush) Stick(
        double y, double z, double reachY, double reachZ, double dt, double bleed, bool braced)
    {
        // Rates and slow references must be refreshed first. The push damper, flick and trim below
        // all read them.
        AxisY.UpdateVelocity(y, dt);
        AxisZ.UpdateVelocity(z, dt);
        AxisY.UpdateSlowRef(y, dt);
        AxisZ.UpdateSlowRef(z, dt);

        double offY = Offset(y, reachY);
        double offZ = Offset(z, reachZ);

        double vx = 0.0, vy = 0.0;
        // vx and vy enter as zero, so the push takes no entry magnitude from here.
        bool inPush = Push.Update(offY, offZ, dt, ref vx, ref vy);

        // ── The push damper ──
        // Grows while the offset moves inward during the push, jumps to full on
        // leaving it, and decays over time.
        if (inPush)
        {
            // This is positive when the offset moves toward centre.
            double inward = -(offY * AxisY.SmoothVel) - offZ * AxisZ.SmoothVel;
            if (inward > 0.0)
            {
                double level = inward * PushDampCoeff;
                if (level > _pushDamp) _pushDamp = level;
            }
        }
        else if (_wasInPush)
        {
            // On the frame the push releases, the damper jumps to full. That mutes the stick
            // entirely through the remaining factor, then fades out.
            _pushDamp = 1.0;
        }
        _wasInPush = inPush;
        // The decay is stepped per frame. At 1 ms steps it keeps 99.7% per frame, a time constant
        // of about 333 ms. A step over 1/3 s would go negative, and the clamp holds it at zero.
        _pushDamp -= _pushDamp * PushDampDecay * dt;
        _pushDamp = FalconMath.Clamp01(_pushDamp);

        if (bleed > 0.0)
        {
            AxisY.SmoothVel *= 1.0 - bleed * 0.5;
            // The drain is asymmetric. A bleed of 1 halves Y, cuts negative Z rates by 80% and
            // positive Z by 40%. The bleed runs before the flick, so the flick sees the drained
            // rate.
            AxisZ.SmoothVel *= AxisZ.SmoothVel < 0.0 ? 1.0 - bleed * 0.8 : 1.0 - bleed * 0.4;
        }

        AxisY.UpdateFlick(dt);
        AxisZ.UpdateFlick(dt);

        if (!inPush)
        {
            vx = ZoneCurve(AxisY.SmoothVel);
            vy = ZoneCurve(AxisZ.SmoothVel);

            // The position trim fades in as the combined rate falls toward rest.
            double flow = Math.Sqrt(AxisY.SmoothVel * AxisY.SmoothVel + AxisZ.SmoothVel * AxisZ.SmoothVel);
            // A flow of 0 gives a blend of 1, 0.025 gives 0.5, and 0.05 or more gives 0.
            double blend = FalconMath.Smoothstep(1.0 - flow / PosBlendMax);
            // The blend is slewed so the switch between rate and trim never steps.
            _posBlend += FalconMath.Alpha(PosBlendSlewHz, dt) * (blend - _posBlend);
            if (_posBlend > 0.0)
            {
                // With the ×4 gain, the trim saturates at a quarter of the reach away from the
                // slow reference.
                double trimY = Math.Clamp(AxisY.PosError(y, reachY) * VlowPosScale, -1.0, 1.0);
                double trimZ = Math.Clamp(AxisZ.PosError(z, reachZ) * VlowPosScale, -1.0, 1.0);
                vx = vx * (1.0 - _posBlend) + trimY * _posBlend;
                vy = vy * (1.0 - _posBlend) + trimZ * _posBlend;
            }

            // The carry is added after the blend so the trim does not dilute it. No carry is added
            // while pushing.
            vx += AxisY.FlickCarry;
            vy += AxisZ.FlickCarry;
        }

        if (braced)
        {
            double scale = inPush ? BracePushScale : BraceVelScale;
            vx *= scale;
            vy *= scale;
        }

        double remaining = Math.Max(1.0 - _pushDamp, 0.0);
        return (vx * remaining, vy * remaining, inPush);
    }

    /// <summary>The frame's raw position normalized against this axis's travel limit; zero when the limit is unset.</summary>
    public static double Offset(double pos, double reach)
    {
        if (reach < 1e-3) return 0.0;
        return Math.Clamp(pos / reach, -1.0, 1.0);
    }

    /// <summary>
    /// The force pair for one frame, in newtons: the edge wall with outward
    /// damping, the ridge before the push edge, the nudge after the push
    /// releases, friction cancel and the stiction break.
    /// </summary>
    public (double X, double Y) Force(double offY, double offZ, double dt)
    {
        // These are the rates left by the last Stick call, bleed included, so Stick must run first
        // each frame.
        double velY = AxisY.SmoothVel;
        double velZ = AxisZ.SmoothVel;
        double radius = Math.Sqrt(offY * offY + offZ * offZ);
        double fy = 0.0, fz = 0.0;

        // ── The edge wall ──
        if (radius > WallStart)
        {
            double ny = offY / radius;
            double nz = offZ / radius;
            // For example, a radius of 0.865 gives 0.5^2.3 × 8 ≈ 1.62 N before damping.
            double wall = Math.Pow(FalconMath.Clamp01((radius - WallStart) / (WallFull - WallStart)), WallExponent) * WallN;
            double vr = velY * ny + velZ * nz;
            double damping = WallDamping;
            if (vr > 0.0)
            {
                // Outward motion is damped harder with depth and speed.
                double depth = FalconMath.Clamp01((radius - WallStart) / (FalconAimPush.EnterRadius - WallStart));
                // The depth is measured against the push entry, so it saturates at 0.81, and
                // outward damping can reach three times WallDamping.
                double speedT = FalconMath.Smoothstep((Math.Sqrt(velY * velY + velZ * velZ) - DampVelMin) / (DampVelMax - DampVelMin));
                damping = WallDamping * (1.0 + depth * 2.0 * speedT);
            }
            wall += vr * damping;
            // The wall never pulls outward.
            if (wall < 0.0) wall = 0.0;
            fy = -ny * wall;
            fz = -nz * wall;
        }

        // ── The ridge and release nudge ──
        if (radius >= FalconAimPush.EnterRadius)
            _edgePopped = true;
        else if (radius < 0.79)
            _edgePopped = false;

        // The ridge spans radii 0.69 to 0.81. Once the push edge is reached it stays off until the
        // radius falls under 0.79.
        double ridgeStart = FalconAimPush.EnterRadius - RidgeWidth;
        if (!_edgePopped && radius > ridgeStart && radius < FalconAimPush.EnterRadius && radius > 1e-4)
        {
            double ridge = FalconMath.Smoothstep((radius - ridgeStart) / RidgeWidth) * RidgePeakN;
            fy += -offY / radius * ridge;
            fz += -offZ / radius * ridge;
        }

        // The nudge fires once, on the frame the popped flag clears.
        if (_edgePoppedPrev && !_edgePopped) _nudge = 1.0;
        _edgePoppedPrev = _edgePopped;

        if (_nudge > 0.01 && radius > 1e-4)
        {
            fy += -offY / radius * NudgePeakN * _nudge;
            fz += -offZ / radius * NudgePeakN * _nudge;
        }
        // Retaining 0.9 per ms, the nudge falls under 0.01 and snaps to zero after about 44 ms.
        _nudge *= FalconMath.Retain(NudgeDecay, dt);
        if (_nudge < 0.01) _nudge = 0.0;

        // ── Friction cancel and stiction break, along the motion ──
        double speed = Math.Sqrt(velY * velY + velZ * velZ);
        if (speed > FrictionVelMin)
        {
            double ramp = Math.Min((speed - FrictionVelMin) / (FrictionVelFull - FrictionVelMin), 1.0);
            // The cancel force is zero at 0.003, full from 0.004, and fades to zero at 0.08. For
            // example, a speed of 0.042 gets 0.09 N along the motion.
            double fade = Math.Max(1.0 - (speed - FrictionVelFull) / (FrictionVelMax - FrictionVelFull), 0.0);
            fy += velY / speed * FrictionCancelN * ramp * fade;
            fz += velZ / speed * FrictionCancelN * ramp * fade;
        }
        if (speed > StictionVelOn)
        {
            // Above a rate of 0.0005 a constant 0.09 N is always added along the motion.
            fy += velY / speed * StictionBreakN;
            fz += velZ / speed * StictionBreakN;
        }

        return (fy, fz);
    }
}
