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
        var rest = new RestWindow();
        var clock = Stopwatch.StartNew();
        double periodMs = Math.Max(1.0, SettingsManager.GyroCalibrationPeriod) * 1000;
        while (clock.Elapsed.TotalMilliseconds < periodMs)
        {
            if (InputManager.Current?.GetDeviceState(device) is { } state) rest.Add(state.Gyro);
            Thread.Sleep(SampleMs);
        }
        if (rest.Count == 0) return "the device sent no gyro reading";
        if (rest.Moved(setting)) return "the device moved";
        var offset = rest.Keep(setting);
        return string.Format(CultureInfo.CurrentCulture, "{0} ({1:0.00}, {2:0.00}, {3:0.00} °/s)",
            Strings.Instance.Calibration_Success, offset[0], offset[1], offset[2]);
    }

    /// <summary>A device's gyro readings while it should rest: each axis's range and mean, in degrees per second.</summary>
    internal sealed class RestWindow
    {
        private readonly double[] _min = { double.MaxValue, double.MaxValue, double.MaxValue };
        private readonly double[] _max = { double.MinValue, double.MinValue, double.MinValue };
        private readonly double[] _sum = new double[3];
        public int Count { get; private set; }

        public void Add(float[] gyro)
        {
            for (int i = 0; i < 3; i++)
            {
                double degPerSec = gyro[i] * 180 / Math.PI;
                _min[i] = Math.Min(_min[i], degPerSec);
                _max[i] = Math.Max(_max[i], degPerSec);
                _sum[i] += degPerSec;
            }
            Count++;
        }

        /// <summary>Whether an axis moved by more than the setting's gyro dead zone (<see cref="DefaultRestDegPerSec"/> when it names none).</summary>
        public bool Moved(PadSetting? setting)
        {
            double limit = double.TryParse(setting?.GyroDeadZoneDegPerSec, NumberStyles.Float, CultureInfo.InvariantCulture, out var dz) && dz > 0
                ? dz : DefaultRestDegPerSec;
            for (int i = 0; i < 3; i++)
                if (_max[i] - _min[i] > limit) return true;
            return false;
        }

        /// <summary>Keeps the mean, the resting offset, as the setting's calibration ("x,y,z"), which the engine takes off each rate.</summary>
        public double[] Keep(PadSetting? setting)
        {
            var offset = _sum.Select(v => v / Count).ToArray();
            if (setting != null)
                setting.GyroRealWorldCalibration = string.Join(",", offset.Select(v => v.ToString("0.###", CultureInfo.InvariantCulture)));
            return offset;
        }
    }
}
