using System;

namespace HIDMaestro.Internal;

internal static class PackedMap
{
    // `(value + offset) * numerator / denominator`, clamped to a 0..255 level, or 0 when the
    // offset value lies outside lo..hi. Floored when `down`, rounded otherwise.
    public static int Level(long value, long offset, long lo, long hi, double numerator, double denominator, bool down)
    {
        long a = value + offset;
        // E.g. value 100, offset 0, range 0..1023, 255/1023 gives 24.93: 25 rounded, 24 floored.
        if (a < lo || a > hi) return 0;
        double b = a * numerator / denominator;
        return (int)Math.Clamp(down ? Math.Floor(b) : Math.Round(b), 0, 255);
    }
}
