using System;

namespace PadForge.Common.Input.Falcon;

/// <summary>
/// Two independent rumble paths on one ForceMotor. Recoil pushes back along the
/// aim; the ambient path is a small tremor along a smoothly drifting direction,
/// used only while recoil is silent, so the two can never fight over the output.
/// </summary>
internal sealed class FalconRumble
{
    public const double AmbientLargeScale = 5.5;
    public const double AmbientSmallScale = 5.5;
    public const double RumbleDecay = 0.7;

    /// <summary>Recoil level under which the tail counts as gone.</summary>
    public const double AmbientTailQuiet = 0.05;

    public const double AmbientDirChangeMs = 140d;
    public const double AmbientDirSlewHz = 5d;
    public const double AmbientAttackHz = 7d;
    public const double AmbientReleaseHz = 3d;
    public const double RecoilLargeScale = 3.4;
    public const double RecoilSmallScale = 3.4;
    public const double RecoilWindowMs = 250d;
    public const double SustainThreshold = 0.5;
    public const double DecayMin = 0.25;
    public const double DecayMax = 0.75;
    public const double Fullscale = 4d;
    public const double DriveCurve = 0.65;
    public const double TimeCurve = 1d;
    public const double AimDamp = 0.4;
    public const double AimDampDecay = 8d;
    public const double ReleaseHz = 12d;
    public const double KickMinN = 4.5;
    public const double ShakeMinN = 3.2;
    public const double ShakeMaxN = 9d;
    public const double FloorGate = 0.05;
    public const double ForceMaxN = 8d;
    public const double FreshMs = 40d;
    public const double TextureDirChangeMs = 40d;
    public const double TextureScale = 0.15;
    public const double TextureDirSlewHz = 6d;
    public const double TextureGateHi = 0.8;
    public const double TextureGateLo = 0.5;
    public const double TextureSmoothHz = 18d;
    public const double TextureCutHz = 45d;
    public const double ShotRise = 0.02;

    private readonly System.Random random;

    private double large, small, lastHeavy, lastLight;
    private double lastLevelMs = double.NegativeInfinity, releasedMs = double.NegativeInfinity;
    private bool wasHeld, wasActive;
    private double dampEnv;

    // Ambient direction, slewed toward a random target.
    private double decay = 0.55;
    private double dirY = 1d, dirZ, tgtY = 1d, tgtZ, lastDirMs = double.NegativeInfinity, magSm;
    private bool firing;
    private double force, peak;
    private int rapidShots;
    private double xOut;
    private bool tailActive;

    // Shot-echo texture: direction-only ripple along the last shot's path.
    private bool textureOn;
    private double textureLevel;
    private double texDirY = 1d, texDirZ, texTgtY = 1d, texTgtZ, lastTexDirMs = double.NegativeInfinity;

    /// <summary>Aim multiplier while recoil is active. 1 = full.</summary>
    public double AimScale { get; private set; } = 1;

    public FalconRumble(int seed) => random = new System.Random(seed);

    /// <summary>Normalised force of the shot currently firing. 0 when no shot is firing.</summary>
    public double Bleed => firing ? Norm(force) : 0d;

    public void Reset()
    {
        large = small = lastHeavy = lastLight = 0d;
        lastLevelMs = releasedMs = double.NegativeInfinity;
        wasHeld = wasActive = firing = tailActive = textureOn = false;
        dampEnv = force = peak = xOut = magSm = textureLevel = 0d;
        decay = 0.55;
        rapidShots = 0;
        AimScale = 1d;
    }

    /// <summary>
    /// Maps a level onto 0..1 of Fullscale. A level of 2 gives 0.5, and anything from 4 up gives 1.
    /// </summary>
    private static double Norm(double mag) => FalconMath.Clamp01(mag / Fullscale);

    /// <summary>
    /// Example: a level of 2 normalises to 0.5, and 8 × 0.5^0.65 ≈ 5.1 N. A level of 4 or more
    /// gives the full 8 N.
    /// </summary>
    public static double KickN(double mag) => ForceMaxN * Math.Pow(Norm(mag), DriveCurve);

    /// <summary>
    /// Runs linearly from 0.25 at zero to 0.75 at full scale, so a level of 2 gives 0.5.
    /// </summary>
    public static double DecayFor(double mag) => DecayMin + Math.Pow(Norm(mag), TimeCurve) * (DecayMax - DecayMin);

    /// <summary>
    /// Values at or below FloorGate pass through untouched, so a fading tail is not lifted to the
    /// minimum. A limit of zero or less turns that side off. Min is applied after max, so min wins
    /// when it exceeds max.
    /// </summary>
    public static double Band(double f, double min, double max)
    {
        if (f <= FloorGate)
        {
            return f;
        }
        if (max > 0 && f > max)
        {
            f = max;
        }
        if (min > 0 && f < min)
        {
            f = min;
        }
        return f;
    }

    /// <summary>One tick. Returns the recoil force and the rumble's two direction components; ambient only plays while recoil is silent.</summary>
    public (double kickN, double rumbleX, double rumbleZ) Step(double heavy, double light, bool kickHeld, double nowMs, double dt)
    {
        // Shot edge: a rise in either level, or any level after silence.
        var shotStart = false;
        if (heavy > 0 || light > 0)
        {
            // Only a rise of more than ShotRise over last tick counts as a new shot, so a steady
            // held level does not retrigger.
            if (heavy > lastHeavy + ShotRise || light > lastLight + ShotRise
                || (lastHeavy <= 0 && lastLight <= 0))
            {
                shotStart = true;
            }

            // Only a nonzero level refreshes this, so levelFresh means some level arrived within
            // the last FreshMs.
            lastLevelMs = nowMs;
            // These are held peaks. They only rise here and fall only through the decay at the end
            // of Step.
            if (heavy > large)
            {
                large = heavy;
            }

            if (light > small)
            {
                small = light;
            }
        }

        lastHeavy = heavy;
        lastLight = light;

        var levelFresh = nowMs - lastLevelMs < FreshMs;
        // Sampled before the end-of-tick decay, so this tick renders the undecayed hold.
        var sampledLarge = large;
        var sampledSmall = small;

        if (wasHeld && !kickHeld)
        {
            // Release edge: recoil stays active for RecoilWindowMs after this.
            releasedMs = nowMs;
        }

        wasHeld = kickHeld;
        var recoilActive = kickHeld || nowMs - releasedMs < RecoilWindowMs;

        if (recoilActive && !wasActive)
        {
            // The aim envelope restarts only on the rising edge of recoil activity, not on every
            // shot.
            dampEnv = FalconMath.Clamp01(1d);
        }

        wasActive = recoilActive;
        // Clamped at zero so a large dt cannot drive the envelope negative. At dt 0.01 it loses 8%
        // per tick.
        dampEnv = Math.Max(dampEnv - dampEnv * AimDampDecay * dt, 0d);
        // Aim drops to 0.4 at the start of recoil and eases back to 1. A dampEnv of 0.5 gives 0.7.
        AimScale = recoilActive ? 1d - (1d - AimDamp) * dampEnv : 1d;

        double kickN = 0d, rx = 0d, rz = 0d, recoil = heavy * RecoilLargeScale + light * RecoilSmallScale;

        if (recoilActive)
        {
            if (!kickHeld && !levelFresh)
            {
                recoil = 0d;
            }

            if (shotStart)
            {
                if (!firing)
                {
                    force = peak = recoil;
                    firing = true;
                    rapidShots = 0; // first shot of a cluster, any gap ended the last one
                }
                else
                {
                    // A shot inside a firing cluster keeps the larger of the old and new force,
                    // and peak restarts from it.
                    rapidShots++;
                    if (recoil > force)
                    {
                        force = recoil;
                    }

                    peak = force;
                }

                decay = DecayFor(recoil); // rate from one value only, else the cluster decays twice
            }

            // Above SustainThreshold the level holds the force. Decay only runs once the level
            // drops back.
            var pulsing = recoil > SustainThreshold;
            if (pulsing)
            {
                if (recoil > force)
                {
                    force = peak = recoil;
                }

                if (!firing && recoil > 0.01)
                {
                    force = peak = recoil;
                    firing = true;
                }
            }

            if (firing)
            {
                // Rendered from peak before this tick's decay.
                kickN = KickN(peak);
                if (!pulsing)
                {
                    var retain = FalconMath.Retain(decay, dt);
                    force *= retain;
                    peak *= retain;
                    // Below 0.01 the shot ends, so the next level edge starts a fresh cluster.
                    if (force < 0.01)
                    {
                        force = 0d;
                        firing = false;
                        rapidShots = 0;
                    }
                }
            }
        }
        else
        {
            // Outside the recoil window no new shot starts. Only a tail that is already firing
            // decays out.
            if (!firing)
            {
                force = peak = 0d;
            }

            rapidShots = 0;

            if (firing)
            {
                var retain = FalconMath.Retain(decay, dt);
                force *= retain;
                peak *= retain;
                kickN = KickN(peak);
                if (force < 0.01)
                {
                    force = 0d;
                    firing = false;
                }
            }
        }

        // Any kick above FloorGate is lifted to at least KickMinN. Example: a peak of 0.5 gives
        // KickN ≈ 2.07 N, which becomes 4.5 N.
        kickN = Band(kickN, KickMinN, 0d); // max side is already capped by KickN

        // Only the fall is rate-capped; a rise lands at once.
        if (kickN >= xOut)
        {
            xOut = kickN;
        }
        else
        {
            xOut += FalconMath.Alpha(ReleaseHz, dt) * (kickN - xOut);
        }

        // The 12 Hz fall only approaches zero, and ambient is gated on kickN being exactly zero.
        // Without this snap, ambient would never play again.
        if (Math.Abs(xOut) < 0.01)
        {
            xOut = 0d;
        }

        kickN = xOut;

        // Hold ambient silent through the recoil window and any firing tail.
        if (recoilActive || firing)
        {
            // The flag outlives the window until the level goes stale or quiet, so ambient does
            // not start from a shot's own tail.
            tailActive = true;
        }
        else if (!levelFresh || (recoil < AmbientTailQuiet))
        {
            tailActive = false;
        }

        // Recoil owns the motor. While it holds, ambient is not rendered, so
        // the two layers never sum past the force cap.
        if (kickN == 0d)
        {
            // Ambient comes from the held levels: (large + small) × 5.5, banded into 3.2..9 N.
            var ambientLarge = sampledLarge * AmbientLargeScale + sampledSmall * AmbientSmallScale;
            var ambient = Band(ambientLarge, ShakeMinN, ShakeMaxN);

            if (tailActive)
            {
                ambient = 0d;
            }

            // A new random target is picked every AmbientDirChangeMs. The direction slews toward
            // it instead of jumping.
            if (nowMs - lastDirMs > AmbientDirChangeMs)
            {
                lastDirMs = nowMs;
                var da = random.NextDouble() * 2 * Math.PI;
                tgtY = Math.Cos(da);
                tgtZ = Math.Sin(da);
            }

            var dirAlpha = FalconMath.Alpha(AmbientDirSlewHz, dt);
            dirY += dirAlpha * (tgtY - dirY);
            dirZ += dirAlpha * (tgtZ - dirZ);
            // Slewing cuts across the circle and shortens the vector, so it is scaled back to unit
            // length. The guard covers a target straight opposite.
            var dirNorm = Math.Sqrt(dirY * dirY + dirZ * dirZ);
            if (dirNorm > 1e-6)
            {
                dirY /= dirNorm;
                dirZ /= dirNorm;
            }

            // Attack is 7 Hz and release is 3 Hz, so the tremor builds faster than it fades.
            magSm += FalconMath.Alpha(ambient > magSm ? AmbientAttackHz : AmbientReleaseHz, dt) * (ambient - magSm);

            if (magSm > 0.001)
            {
                rx = dirY * magSm;
                rz = dirZ * magSm;
            }
        }

        // Hysteresis on the recoil level, so the ripple does not toggle every shot.
        if (!recoilActive || !levelFresh)
        {
            // The texture needs a live recoil window and a fresh level. Losing either turns it off
            // at once.
            textureOn = false;
        }
        else if (recoil > TextureGateHi)
        {
            textureOn = true;
        }
        else if (recoil < TextureGateLo)
        {
            textureOn = false;
        }

        if (textureOn && nowMs - lastTexDirMs > TextureDirChangeMs)
        {
            lastTexDirMs = nowMs;
            var da = random.NextDouble() * 2 * Math.PI;
            texTgtY = Math.Cos(da);
            texTgtZ = Math.Sin(da);
        }

        // Held level: exactly zero once the texture fades, else a null component adds bias current.
        var targetLevel = textureOn ? recoil * TextureScale : 0d;
        // Rises at TextureSmoothHz and falls faster, at TextureCutHz.
        textureLevel += FalconMath.Alpha(targetLevel > textureLevel ? TextureSmoothHz : TextureCutHz, dt) * (targetLevel - textureLevel);
        if (textureLevel < 0.001)
        {
            textureLevel = 0d;
        }

        if (textureLevel > 0)
        {
            var texAlpha = FalconMath.Alpha(TextureDirSlewHz, dt);
            texDirY += texAlpha * (texTgtY - texDirY);
            texDirZ += texAlpha * (texTgtZ - texDirZ);
            var norm = Math.Sqrt(texDirY * texDirY + texDirZ * texDirZ);
            if (norm > 1e-6)
            {
                texDirY /= norm;
                texDirZ /= norm;
            }

            // Added on top of the ambient or zero, so the ripple also plays while recoil holds the
            // motor.
            rx += texDirY * textureLevel;
            rz += texDirZ * textureLevel;
        }

        var retainAmbient = FalconMath.Retain(RumbleDecay, dt);
        // Held levels decay once per tick after use. A higher incoming level replaces them at
        // once.
        large = sampledLarge * retainAmbient;
        small = sampledSmall * retainAmbient;
        return (kickN, rx, rz);
    }
}
