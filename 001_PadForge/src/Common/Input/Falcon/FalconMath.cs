namespace PadForge.Common.Input.Falcon;

/// <summary>Shared scalar helpers: clamping, the smoothstep that eases band transitions, and the two filter-coefficient forms.</summary>
internal static class FalconMath
{
    /// <summary>Clamps <paramref name="v"/> to [0, 1].</summary>
    public static double Clamp01(double v) => v < 0 ? 0 : (v > 1 ? 1 : v);

    /// <summary>Hermite easing in [0, 1].</summary>
    public static double Smoothstep(double t)
    {
        // Clamping first matters because the cubic turns back outside [0, 1]: t = 2 would give -4.
        // Inputs outside a band therefore hold flat at 0 or 1.
        t = Clamp01(t);
        // The slope is zero at both ends, so neighbouring bands meet without a kink. For example,
        // t = 0.25 gives 0.15625 and t = 0.5 gives 0.5.
        return t * t * (3.0 - 2.0 * t);
    }

    /// <summary>First-order low-pass coefficient for cutoff frequency <paramref name="hz"/> and step <paramref name="dt"/>: <c>1 - e^(-2π·f·dt)</c>.</summary>
    public static double Alpha(double hz, double dt) => 1.0 - Math.Exp(-2.0 * Math.PI * hz * dt);

    /// <summary>State retained per millisecond: <c>perMs ^ (dt·1000)</c> — a time-based decay that is frame-rate independent.</summary>
    public static double Retain(double perMs, double dt) => Math.Pow(perMs, dt * 1000.0);
}
