using System;
using System.Globalization;
using PadForge.Resources.Strings;
using PadForge.ViewModels;

namespace PadForge.Services;

/// <summary>
/// Timed status texts on a slot's gyro calibration label: the text is formatted from a string
/// key and held for a number of seconds.
/// </summary>
internal static class FormattedStatus
{
    /// <summary>
    /// Shows <paramref name="formatKey"/>'s string formatted with <paramref name="arg"/> on the
    /// calibration label and holds it for <paramref name="seconds"/>.
    /// </summary>
    internal static void SetTimed(PadViewModel pad, string formatKey, double seconds, object arg) =>
        SetTimed(pad, formatKey, seconds, DateTime.UtcNow, arg);

    /// <summary>As <see cref="SetTimed(PadViewModel,string,double,object)"/>, counted from <paramref name="nowUtc"/>.</summary>
    internal static void SetTimed(PadViewModel pad, string formatKey, double seconds, DateTime nowUtc, object arg)
    {
        pad.GyroCalibrationLabel = string.Format(CultureInfo.CurrentCulture, Strings.Get(formatKey), arg);
        pad.GyroCalibrationLabelHoldUntilUtc = nowUtc.AddSeconds(seconds);
    }

    /// <summary>Shows a failed calibration's message for 6 seconds.</summary>
    internal static void CalibrationFailed(PadViewModel pad, Exception ex) =>
        SetTimed(pad, "Calibration_Failed_Format", 6, ex.Message);
}
