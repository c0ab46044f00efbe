using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using PadForge.Engine.Data;
using PadForge.Resources.Strings;

namespace PadForge.Common.Input;

/// <summary>
/// The manual gyro calibration: the device rests for <see cref="SettingsManager.GyroCalibrationPeriod"/>
/// while the engine's readings of its gyro are sampled. It succeeds when every axis stays within
/// the slot's gyro dead zone, and reports the resting offset it measured and keeps it as the
/// setting's GyroRealWorldCalibration ("x,y,z" in degrees per second), which the engine takes off.
/// </summary>
public static class GryoCalibration
{
    /// <summary>The dead zone, in degrees per second, of a pad setting that names none.</summary>
    public const double DefaultRestDegPerSec = 2.0;

    private const int SampleMs = 10;

    /// <summary>
    /// Samples the device's gyro over the calibration period and returns the outcome: the
    /// <see cref="Strings.Calibration_Success"/> text with the offset in degrees per second, or the
    /// reason it failed (no reading, or the device moved).
    /// </summary>
    public static string CalibrateRig(Guid device, PadSetting setting)
    {
        double limit = double.TryParse(setting?.GyroDeadZoneDegPerSec, NumberStyles.Float, CultureInfo.InvariantCulture, out var dz) && dz > 0
            ? dz : DefaultRestDegPerSec;
        var min = new double[] { double.MaxValue, double.MaxValue, double.MaxValue };
        var max = new double[] { double.MinValue, double.MinValue, double.MinValue };
        var sum = new double[3];
        int count = 0;
        var clock = Stopwatch.StartNew();
        double periodMs = Math.Max(1.0, SettingsManager.GyroCalibrationPeriod) * 1000;
        while (clock.Elapsed.TotalMilliseconds < periodMs)
        {
            if (InputManager.Current?.GetDeviceState(device) is { } state)
            {
                for (int i = 0; i < 3; i++)
                {
                    double degPerSec = state.Gyro[i] * 180 / Math.PI;
                    min[i] = Math.Min(min[i], degPerSec);
                    max[i] = Math.Max(max[i], degPerSec);
                    sum[i] += degPerSec;
                }
                count++;
            }
            Thread.Sleep(SampleMs);
        }
        if (count == 0) return "the device sent no gyro reading";
        for (int i = 0; i < 3; i++)
            if (max[i] - min[i] > limit) return "the device moved";
        // The resting offset is the setting's calibration: the engine takes it off each rate.
        if (setting != null)
            setting.GyroRealWorldCalibration = string.Join(",", sum.Select(v => (v / count).ToString("0.###", CultureInfo.InvariantCulture)));
        return string.Format(CultureInfo.CurrentCulture, "{0} ({1:0.00}, {2:0.00}, {3:0.00} °/s)",
            Strings.Instance.Calibration_Success, sum[0] / count, sum[1] / count, sum[2] / count);
    }
}
