namespace PadForge.Common.Input.Falcon;

/// <summary>
/// One Aim &amp; Fire axis: a smoothed rate whose low-pass cutoff follows a
/// three-band table on the rate's magnitude, a slow position reference for
/// trimming near rest, and a decaying flick carry.
/// </summary>
internal sealed class FalconAimAxis
{
    /// <summary>Rate below which a frame counts as quiet toward the zero window.</summary>
    public const double VelDeadzone = 0.0001;

    /// <summary>Upper edge of the lowest band of the Fc table.</summary>
    public const double BlendVlow = 0.004;

    /// <summary>Upper edge of the low band of the Fc table.</summary>
    public const double BlendLow = 0.025;

    /// <summary>Upper edge of the high band of the Fc table.</summary>
    public const double BlendHigh = 0.15;

    /// <summary>Disagreement between the short and full-window velocity below which the full window is kept.</summary>
    public const double ShortVelNoise = 0.0005;

    /// <summary>Cutoff in the lowest band.</summary>
    public const double FcVlow = 9.0;

    /// <summary>Cutoff reached at the top of the low band.</summary>
    public const double FcLow = 18.0;

    /// <summary>Cutoff reached at the top of the high band.</summary>
    public const double FcHigh = 30.0;

    /// <summary>Cutoff ceiling of the top band.</summary>
    public const double FcMax = 55.0;

    /// <summary>Speed span of the top band's ramp above <see cref="BlendHigh"/>.</summary>
    public const double FcSpeedCeil = 0.06;

    /// <summary>Fc multiplier while the rate is releasing.</summary>
    public const double ReleaseMult = 35.0;

    /// <summary>Cutoff of the slow position reference.</summary>
    public const double SlowRefHz = 1.2;

    /// <summary>Consecutive quiet frames before <see cref="SmoothVel"/> is pinned to exactly zero.</summary>
    public const int ZeroFrames = 10;

    /// <summary>Rate above which the excess feeds the flick pop.</summary>
    public const double FlickVelOn = 0.01;

    /// <summary>Carry per unit of rate excess above <see cref="FlickVelOn"/>.</summary>
    public const double FlickGain = 4.0;

    /// <summary>Fraction of the carry retained per millisecond once the pop stops growing.</summary>
    public const double FlickDecay = 0.92;

    /// <summary>Ceiling on <see cref="FlickCarry"/>.</summary>
    public const double FlickCarryMax = 0.9;

    /// <summary>The finite-difference window feeding the rate.</summary>
    private readonly FalconVelocityWindow _window = new();

    private double _slowRef;
    private bool _slowRefSeeded;
    private int _zeroCount;

    /// <summary>The shaped rate, kept at exactly zero at rest by its deadzone window.</summary>
    public double SmoothVel { get; set; }

    /// <summary>
    /// Signed flick impulse, decoupled from <see cref="SmoothVel"/>: it jumps with a
    /// fast rate and then decays over time.
    /// </summary>
    public double FlickCarry { get; private set; }

    public void Reset()
    {
        _window.Reset();
        _slowRefSeeded = false;
        _zeroCount = 0;
        SmoothVel = 0;
        FlickCarry = 0;
    }

    /// <summary>
    /// The velocity leg: differentiates position through the window and low-passes
    /// the result with a cutoff chosen from the rate's magnitude.
    /// </summary>
    public void UpdateVelocity(double pos, double dt)
    {
        // The short two-interval velocity wins only when it disagrees with the
        // full-window average by more than the noise floor and is the larger.
        _window.Push(pos, dt, out double avg, out double shortT);
        // For example, with avg 0.002 and short 0.004, the gap of 0.002 exceeds the noise floor
        // and short is larger, so 0.004 is used. A short reading smaller than avg never wins, so
        // it can only quicken onsets.
        double vel = Math.Abs(shortT - avg) > ShortVelNoise && Math.Abs(shortT) > Math.Abs(avg)
            ? shortT : avg;

        // Three-band Fc table against the rate's magnitude, eased between bands.
        double m = Math.Abs(vel);
        double velFc;
        // Inside the low band the cutoff eases from 9 to 18 Hz. A rate of 0.0145 sits midway and
        // gives 13.5 Hz.
        if (m < BlendVlow)
            velFc = FcVlow;
        else if (m < BlendLow)
            velFc = FcVlow + (FcLow - FcVlow) * FalconMath.Smoothstep((m - BlendVlow) / (BlendLow - BlendVlow));
        else if (m < BlendHigh)
            velFc = FcLow + (FcHigh - FcLow) * FalconMath.Smoothstep((m - BlendLow) / (BlendHigh - BlendLow));
        else
            velFc = FcHigh + (FcMax - FcHigh) * FalconMath.Clamp01((m - BlendHigh) / FcSpeedCeil);

        // A releasing rate settles ReleaseMult times faster.
        SmoothVel += FalconMath.Alpha(
            Math.Abs(vel) < Math.Abs(SmoothVel) ? velFc * ReleaseMult : velFc, dt) * (vel - SmoothVel);

        // Near rest, more than ZeroFrames quiet frames in a row pin the rate to zero.
        if (Math.Abs(vel) < VelDeadzone && Math.Abs(SmoothVel) < VelDeadzone * 2)
        {
            // Pre-increment with > means the pin lands on the eleventh quiet frame in a row. Any
            // frame above the deadzone restarts the count.
            if (++_zeroCount > ZeroFrames) SmoothVel = 0;
        }
        else
            _zeroCount = 0;
    }

    /// <summary>
    /// The slow, position-only reference stream, seeded with the first position
    /// and then low-passed at <see cref="SlowRefHz"/>.
    /// </summary>
    public void UpdateSlowRef(double pos, double dt)
    {
        if (!_slowRefSeeded)
        {
            _slowRef = pos;
            _slowRefSeeded = true;
            // The first call only seeds the reference. Filtering from zero would drag it up from
            // the origin and produce a false trim.
            return;
        }
        // At 1.2 Hz and dt = 1 ms the coefficient is about 0.0075, so the reference lags position
        // with a time constant of about 130 ms.
        _slowRef += FalconMath.Alpha(SlowRefHz, dt) * (pos - _slowRef);
    }

    /// <summary>The slow-reference trim as a signed, clamped stick fraction.</summary>
    public double PosError(double pos, double reach)
    {
        // An unset or near-zero reach gives no trim rather than a huge fraction.
        if (reach < 1e-3) return 0;
        return Math.Clamp((pos - _slowRef) / reach, -1.0, 1.0);
    }

    /// <summary>
    /// The flick carry: a fast rate's excess over <see cref="FlickVelOn"/> sets a
    /// pop; a larger pop replaces the carry, otherwise the carry decays. A carry
    /// opposing the current rate is cleared.
    /// </summary>
    public void UpdateFlick(double dt)
    {
        // ── Flick pop ──
        double popExcess = Math.Max(Math.Abs(SmoothVel) - FlickVelOn, 0);
        // For example, SmoothVel -0.03 gives an excess of 0.02 and a pop of -0.08. A rate of
        // exactly zero counts as positive.
        double popImpulse = (SmoothVel >= 0 ? 1.0 : -1.0) * popExcess * FlickGain;
        double existingCarry = FlickCarry;
        // Near rest the sign check is skipped, so a carry survives a stalled rate and keeps
        // decaying.
        if (existingCarry != 0 && Math.Abs(SmoothVel) > VelDeadzone)
        {
            // Sign is of the rate only; an opposite rate clears the carry.
            double carrySign = SmoothVel >= 0 ? 1.0 : -1.0;
            if (carrySign * existingCarry < 0) existingCarry = 0;
        }
        // The carry is multiplied by 0.92^(dt·1000) each frame: 0.92 at 1 ms, or about 0.66 over 5
        // ms.
        double impulse = Math.Abs(popImpulse) > Math.Abs(existingCarry) ? popImpulse : existingCarry * FalconMath.Retain(FlickDecay, dt);
        FlickCarry = Math.Clamp(impulse, -FlickCarryMax, FlickCarryMax);
        // A carry under 0.001 is snapped to zero, so decay ends at exact rest instead of a lasting
        // tail.
        if (Math.Abs(FlickCarry) < 1e-3) FlickCarry = 0;
    }
}
