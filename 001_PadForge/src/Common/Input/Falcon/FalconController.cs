using System;

namespace PadForge.Common.Input.Falcon;

/// <summary>One data report.</summary>
internal readonly record struct FalconSample(double X, double Y, double Z, uint Buttons);

/// <summary>
/// Metres of axis travel on each axis.
/// </summary>
internal readonly record struct FalconReach(double X, double Y, double Z)
{
    /// <summary>The default reach per axis, in metres.</summary>
    public const double DefaultMeters = 0.06;

    /// <summary>The round number until measured.</summary>
    public static readonly FalconReach Default = new(DefaultMeters,
        DefaultMeters, DefaultMeters);
}

/// <summary>
/// One tick's result: stick axes, the in/out axis and the force on each axis.
/// </summary>
internal readonly record struct FalconOutput(double StickX, double StickY, double InOut,
    double Fx, double Fy, double Fz);

/// <summary>
/// The controller pipeline: the feel of the current mode, rumble and effects,
/// then the lateral and total force caps and the fade.
/// </summary>
internal sealed class FalconController
{
    /// <summary>The held-factor fade length.</summary>
    public const double FadeSeconds = 0.5;
    /// <summary>The brace preload added during a hold, N.</summary>
    public const double PreloadN = 1.6;
    /// <summary>Acceleration low pass for the effect renders, Hz.</summary>
    public const double AccelCutoffHz = 30.0;

    readonly FalconRumble _rumble;
    readonly FalconJoystickFeel _joystick = new();
    readonly FalconAimFeel _aim = new();
    double _fade;
    bool _assigned;
    FalconFeel _feel;
    // Velocity at the last tick, and its filtered derivative.
    double _prevVelY, _prevVelZ, _accY, _accZ;
    bool _velSeeded;

    public FalconController(int seed) => _rumble = new FalconRumble(seed);

    /// <summary>0..1; restarts at zero on assignment or a feel change, then
    /// ramps in while assigned.</summary>
    public double Fade => _fade;

    /// <summary>Centred value to normalised offset at a measured reach.</summary>
    public static double Offset(double pos, double reach) => FalconAimFeel.Offset(pos, reach);

    public FalconOutput Step(FalconSample s, FalconReach reach, FalconSettings set,
        FalconGameForce game, bool assigned, double dt, double nowMs)
    {
        // Only buttons 1 to 4 can be held, and button n tests bit n-1. Button 3 tests the value 4,
        // and any other number is never held.
        bool Held(int button) => button is >= 1 and <= 4 && ((s.Buttons >> (button - 1)) & 1) != 0;
        set ??= FalconSettings.Unassigned;
        game ??= FalconGameForce.Silent;

        // A mode change clears both feels' state and the fade, so the new mode ramps in from zero
        // force.
        if (set.Feel != _feel)
        {
            _joystick.Reset();
            _aim.Reset();
            _fade = 0;
            _feel = set.Feel;
        }
        // Gaining ownership restarts the fade; losing it resets the rumble.
        if (assigned != _assigned)
        {
            if (assigned) _fade = 0;
            else _rumble.Reset();
            _assigned = assigned;
        }
        // With dt=0.01, the fade reaches 1 after 50 ticks. It stays put while unassigned, but
        // forces are zeroed then anyway.
        if (assigned) _fade = Math.Min(_fade + dt / FadeSeconds, 1.0);
        // Device Y drives stick X, Z drives stick Y, and X becomes the in/out axis.
        var x = Offset(s.Y, reach.Y);
        var y = Offset(s.Z, reach.Z);
        var pitch = Offset(s.X, reach.X);

        double recoil = 0, shakeFx = 0, shakeFy = 0;
        if (assigned)
        {
            (recoil, shakeFx, shakeFy) = _rumble.Step(game.Heavy, game.Light, Held(set.KickButton),
                nowMs, dt);
        }

        double stickX, stickY, gpx, gpy;
        double velY, velZ;
        if (set.Feel == FalconFeel.Aim)
        {
            (stickX, stickY, _) = _aim.Stick(s.Y, s.Z, reach.Y, reach.Z, dt, assigned ? _rumble.Bleed : 0,
                assigned && Held(set.BraceButton));
            var aimScale = assigned ? _rumble.AimScale : 1.0;
            stickX *= aimScale;
            stickY *= aimScale;
            (gpx, gpy) = _aim.Force(x, y, dt);
            velY = _aim.AxisY.SmoothVel;
            velZ = _aim.AxisZ.SmoothVel;
        }
        else
        {
            _joystick.Update(s.Y, s.Z, dt);
            (stickX, stickY) = FalconJoystickFeel.Stick(x, y);
            velY = _joystick.VelocityY;
            velZ = _joystick.VelocityZ;
            (gpx, gpy) = FalconJoystickFeel.Force(x, y, velY, velZ, set.Spring, !game.GameSpring);
        }
        // Seed the previous velocity on the first tick.
        if (!_velSeeded) { _prevVelY = velY; _prevVelZ = velZ; _velSeeded = true; }
        // A zero dt would divide by zero, so 1 ms stands in.
        var vdt = dt > 0 ? dt : 1e-3;
        var alpha = FalconMath.Alpha(AccelCutoffHz, vdt);
        // Low-passes the finite-difference acceleration. Seeding the previous velocity keeps the
        // first tick from spiking.
        _accY += alpha * ((velY - _prevVelY) / vdt - _accY);
        _accZ += alpha * ((velZ - _prevVelZ) / vdt - _accZ);
        _prevVelY = velY;
        _prevVelZ = velZ;

        double ffbX = 0;
        if (assigned)
        {
            // Overall scales kick, shake and the effect cap alike.
            var kick = set.Kick * set.Overall;
            var shake = set.Shake * set.Overall;
            ffbX = recoil * kick;
            gpx += shakeFx * shake;
            gpy += shakeFy * shake;
            if (set.Feel == FalconFeel.Aim && Held(set.PreloadButton))
                ffbX += PreloadN;

            var (ex, ey) = FalconEffects.Render(game, x, y, velY, velZ, _accY, _accZ,
                set.ForceCap * set.Overall, nowMs);
            gpx += ex;
            gpy += ey;
        }
        else gpx = gpy = 0;

        // Lateral in circle, recoil and the sum in sphere.
        var headroom = set.ForceCap;
        // Scaling both lateral parts keeps their direction. With a cap of 7.8, (9, 12) has length
        // 15 and shrinks by 0.52 to (4.68, 6.24).
        var lateralCap = Math.Min(7.8, headroom);
        var measure = Math.Sqrt(gpx * gpx + gpy * gpy);
        if (measure > lateralCap)
        {
            var shrink = lateralCap / measure;
            gpx *= shrink;
            gpy *= shrink;
        }
        ffbX = Math.Clamp(ffbX, -headroom, headroom);

        // With headroom 5, ffbX=5 and gpy=5 total 7.07, so all three scale by 0.707 to about 3.54.
        var total = Math.Sqrt(ffbX * ffbX + gpx * gpx + gpy * gpy);
        if (total > headroom)
        {
            var shrink = headroom / total;
            ffbX *= shrink;
            gpx *= shrink;
            gpy *= shrink;
        }

        // The fade comes after the caps, so a faded force never exceeds them.
        ffbX *= _fade;
        gpx *= _fade;
        gpy *= _fade;

        // Only the stick axes are clamped. The in/out axis passes through as computed.
        return new FalconOutput(Math.Clamp(stickX, -1, 1), Math.Clamp(stickY, -1, 1), pitch,
            ffbX, gpx, gpy);
    }
}

/// <summary>Settings, game force and assignment handed over together.</summary>
internal sealed record FalconHandoff(FalconSettings Settings, FalconGameForce Game,
    bool Assigned)
{
    /// <summary>The shared unassigned, silent instance.</summary>
    public static readonly FalconHandoff Unassigned =
        new(FalconSettings.Unassigned, FalconGameForce.Silent, false);
}
