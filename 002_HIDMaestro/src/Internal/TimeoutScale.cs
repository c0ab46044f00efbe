using System.Globalization;

namespace HIDMaestro.Internal;

/// <summary>
/// Stretches the library's waits on a machine that is slower than the waits were measured on
/// (a loaded build server, a virtual machine): the factor is read once from the
/// HIDMAESTRO_TIMEOUT_SCALE environment variable, 1 when it is unset or not a number of at least 1.
/// </summary>
internal static class TimeoutScale
{
    internal const string Variable = "HIDMAESTRO_TIMEOUT_SCALE";

    private static readonly double s_factor = Read(Environment.GetEnvironmentVariable(Variable));

    internal static double Read(string? text) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double f) && f >= 1 && double.IsFinite(f)
            ? f : 1;

    /// <summary>The wait scaled; a negative (infinite) wait stays as it is, and the result stays an int.</summary>
    internal static int Apply(int milliseconds) =>
        milliseconds < 0 ? milliseconds : (int)Math.Min(int.MaxValue, Math.Round(milliseconds * s_factor));
}
