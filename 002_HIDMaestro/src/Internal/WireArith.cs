using System.Runtime.CompilerServices;

namespace HIDMaestro.Internal;

/// <summary>
/// Clamp-map-quantize on a <c>double</c> carrier. Rounding is half-to-even, done by adding
/// <see cref="RoundingBias"/> and reading the integer back from the low bits of the double.
/// </summary>
internal static class WireArith
{
    /// <summary><c>1.5 * 2^52</c>: adding it rounds half-to-even and leaves the integer in the low bits.</summary>
    private const double RoundingBias = 6_755_399_441_055_744d;

    /// <summary>
    /// The linear map. A <c>NaN</c> takes <paramref name="rest"/>; the value is clamped to
    /// <c>[0, 1]</c>, optionally inverted, and rounded half-to-even onto <c>[min, max]</c>.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Linear(double v, int min, int max, bool invert, double rest)
    {
        // The rest value is then clamped and inverted like any other input.
        if(double.IsNaN(v)) { v = rest; }
        double x = Math.Max(0d, Math.Min(v, 1d));
        if(invert) { x = 1d - x; }
        // The cast keeps the low 32 bits of the biased sum. Those bits hold the rounded integer in
        // two's complement, negatives included. Example: 0.5 over [0, 255] is 127.5, which rounds
        // to the even 128.
        return min + (int)BitConverter.DoubleToInt64Bits((x * ((long)max - min)) + RoundingBias);
    }

    /// <summary>
    /// A unit-range value scaled by <paramref name="span"/> and rounded half-to-even.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Unit(double c, double span) =>
        (int)BitConverter.DoubleToInt64Bits((c * span) + RoundingBias);

    /// <summary>
    /// The centered map. <paramref name="slopeLow"/> and <paramref name="slopeStep"/> come from
    /// <see cref="Slopes"/>: below the midpoint the value moves by <paramref name="slopeLow"/>,
    /// above it by <c>slopeLow + slopeStep</c>.
    /// </summary>
    /// <returns>the neutral for a <c>NaN</c> input and at <c>v = 0.5</c></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Centered(double v, int min, int center, int max,
                               double slopeLow, double slopeStep, bool invert)
    {
        // This check must come before the clamp, because Math.Min and Math.Max pass a NaN through.
        if(double.IsNaN(v)) { return center; }
        double x = Math.Max(0d, Math.Min(v, 1d));
        if(invert) { x = 1d - x; }
        double d = x - 0.5d;
        // Math.Round defaults to half-to-even, which matches the biased rounding used elsewhere.
        return center + (int)Math.Round((d * slopeLow) + (Math.Max(d, 0d) * slopeStep));
    }

    /// <summary>
    /// <see cref="Centered"/> on a value already known to be unit-range, non-NaN and
    /// not inverted, rounded with <see cref="RoundingBias"/>.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int CenteredUnit(double c, int center, double slopeLow, double slopeStep)
    {
        // With c in [0, 1], d stays in [-0.5, 0.5], so the biased sum keeps its integer in the low
        // bits.
        double d = c - 0.5d;
        return center + (int)BitConverter.DoubleToInt64Bits(
            (d * slopeLow) + (Math.Max(d, 0d) * slopeStep) + RoundingBias);
    }

    /// <summary>
    /// A centered axis's two slopes: <c>2 * (center - min)</c> and
    /// <c>2 * (max - center)</c> minus the first.
    /// </summary>
    public static (double Low, double Step) Slopes(int min, int center, int max)
    {
        // Widened to long so that center - min cannot overflow int. Example: min 0, center 128,
        // max 255 gives low 256 and step -2, so v = 1 maps to 128 + 128 - 1 = 255.
        double low = 2 * ((long)center - min);
        double high = 2 * ((long)max - center);
        return (low, high - low);
    }

    /// <summary>
    /// A motion component scaled by <c>numerator / denominator</c>, rounded half-to-even and
    /// saturated to a <c>short</c>. A <c>NaN</c> gives <c>0</c>.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short Scaled(float v, double numerator, double denominator) =>
        float.IsNaN(v) ? (short)0 : Counts((v * numerator) / denominator);

    /// <summary>
    /// Saturates to <c>[-32768, 32767]</c>, then rounds half-to-even.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static short Counts(double x) =>
        (short)(int)BitConverter.DoubleToInt64Bits(Math.Min(Math.Max(x, -32768d), 32767d) + RoundingBias);

    /// <summary>
    /// A motion component scaled by a finished multiplier, rounded half-to-even and saturated
    /// to a <c>short</c>. A <c>NaN</c> gives <c>0</c>.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short ScaledBy(float v, double multiplier) =>
        float.IsNaN(v) ? (short)0 : Counts(v * multiplier);

    /// <summary>
    /// A multiplier from a quotient. The denominator must be a positive, finite, normal power
    /// of two and the numerator finite, so the division is exact; the quotient must be normal.
    /// Anything else gives <c>0</c>.
    /// </summary>
    public static double ExactMultiplier(double numerator, double denominator)
    {
        // The negated comparison also rejects a NaN, zero or negative denominator.
        if(!(denominator > 0d) || !double.IsFinite(denominator) || !double.IsFinite(numerator))
        {
            return 0d;
        }
        long db = BitConverter.DoubleToInt64Bits(denominator);
        // A zero mantissa field with an exponent field from 1 to 2046 means a positive normal
        // power of two, so the division only shifts the exponent.
        bool normalOrZero = (db & ((1L << 52) - 1)) == 0
            && ((db >> 52) & 0x7FF) is var e && (e > 0 && e < 2047);
        if(!normalOrZero)
        {
            return 0d;
        }
        double q = numerator / denominator;
        // An exact quotient can still be zero, subnormal or infinite, and each of these gives 0. A
        // zero numerator therefore yields 0.
        return double.IsNormal(q) ? q : 0d;
    }

    /// <summary>
    /// The least non-negative <c>float</c> whose <see cref="Linear"/> value over
    /// <c>[0, max]</c> is at least <paramref name="at"/>, found by binary search over the
    /// floats up to <c>1.0f</c>.
    /// </summary>
    public static float LeastAtLeast(int max, int at)
    {
        // Non-negative finite floats' bits ascend with their value, so this is a search over
        // unsigned integers in which the predicate is monotone.
        uint lo = 0;
        // The bits of +0f and 1f bound the search, so the result always lies in [0, 1].
        uint hi = BitConverter.SingleToUInt32Bits(1f);
        while(lo < hi)
        {
            uint mid = lo + (hi - lo) / 2;  // no overflow, mid <= hi
            // Every float below lo fails, and hi either passes or is 1f. If no float below 1f
            // reaches at, the search ends on 1f, which is never tested itself.
            if(Linear(BitConverter.UInt32BitsToSingle(mid), 0, max, false, 0d) >= at)
            {
                hi = mid;
            }
            else
            {
                lo = mid + 1;
            }
        }
        return BitConverter.UInt32BitsToSingle(lo);
    }

    /// <summary>
    /// A unit-range value, clamped but never rounded. <c>NaN</c> is the given rest.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Normalized(float v, double rest) =>
        float.IsNaN(v) ? rest : Math.Clamp(v, 0f, 1f);
}
