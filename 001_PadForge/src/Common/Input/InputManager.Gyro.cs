using System;
using PadForge.Engine;
using PadForge.Engine.Data;

namespace PadForge.Common.Input;

// The gyro reads of the mapping pass: the rate the slot's devices turn at and their tilt, counted
// while the slot's gyro is engaged.
public sealed partial class InputManager
{
    /// <summary>
    /// The gyro descriptors the mapping reads, as the import writes them: the rate around the pad's
    /// x (pitch, nose up positive), y (yaw, turning left positive) and z axis (roll, rolling left
    /// positive), SDL's signs; then the tilt from the accelerometer, right (X) and nose up (Y) positive.
    /// </summary>
    public static readonly string[] GyroReads = { "Gyro Pitch", "Gyro Yaw", "Gyro Roll", "Gyro Lean X", "Gyro Lean Y" };

    /// <summary>The rate, in degrees per second, that reads as a whole axis at sensitivity 1.</summary>
    public const double GyroFullScaleDegPerSec = 360;

    /// <summary>The tilt, in degrees, that reads as a whole axis when GyroTiltRangeDeg names none.</summary>
    public const double DefaultGyroTiltRangeDeg = 45;

    /// <summary>A device's gyro as the slot reads it: <see cref="GyroReads"/> as axis values, the smoothed rates and the tilt's centre.</summary>
    private sealed class GyroState
    {
        public readonly double[] Read = new double[5];
        public readonly double[] Smoothed = new double[3];
        public bool Smoothing;
        public double CentreX, CentreY;
        public string? CalibrationText;
        public readonly double[] Calibration = new double[3];
    }

    /// <summary>
    /// Once a poll: whether the slot's gyro is engaged (SetGyroEngaged left it on, and the set's
    /// engage input and the pad's GyroAimEngageButton each engage it, an unset one always), and each
    /// device's gyro reads. A rate, in degrees per second, less the resting offset a calibration
    /// kept (GyroRealWorldCalibration), is smoothed (GyroSmoothingAlpha, the
    /// share of a new reading, below GyroSmoothingThresholdDegPerSec), loses the dead zone
    /// (GyroDeadZoneDegPerSec, else the set's WorkshopGyroDeadZone, else the calibration's 2 °/s),
    /// is tightened below GyroTighteningThresholdDegPerSec (scaled by its share of it), inverted by
    /// GyroInvertPitch/Yaw/Roll and scaled by GyroSensitivityV (pitch) or H over
    /// <see cref="GyroFullScaleDegPerSec"/>. A tilt is read from gravity, less the centre a
    /// GyroRecenter took, over GyroTiltRangeDeg; a recentre also starts the smoothing afresh.
    /// </summary>
    private static void UpdateGyro(MappingSet set, SlotRuntime rt, ReadContext ctx)
    {
        var pad = ctx.Devices.Count > 0 ? ctx.Devices[0].Setting : null;
        bool setEngaged = GyroEngageHeld(0, set.WorkshopGyroEngageDescriptor, null, set.WorkshopGyroEngageToggle, set.WorkshopGyroEngageInvert, rt, ctx);
        bool padEngaged = GyroEngageHeld(1, pad?.GyroAimEngageButton, pad?.GyroAimEngageDeviceGuid,
            pad?.GyroAimEngageMode == "Toggle", pad?.GyroAimEngageMode == "ReleaseToEngage", rt, ctx);
        rt.GyroEngaged = rt.GyroSwitchedOn && setEngaged && padEngaged;
        Span<bool> invert = stackalloc bool[3];
        foreach (var (device, own) in ctx.Devices)
        {
            if (ctx.State(device.InstanceGuid) is not { } state) continue;
            if (!rt.Gyro.TryGetValue(device.InstanceGuid, out var g)) rt.Gyro[device.InstanceGuid] = g = new GyroState();
            var s = own ?? pad;
            if (rt.GyroRecenter) g.Smoothing = false;
            double dz = Percent(s?.GyroDeadZoneDegPerSec, Percent(set.WorkshopGyroDeadZone, GryoCalibration.DefaultRestDegPerSec));
            double alpha = Percent(s?.GyroSmoothingAlpha, 1) is > 0 and < 1 and var share ? share : 1;
            double smoothBelow = Percent(s?.GyroSmoothingThresholdDegPerSec, double.MaxValue);
            double tighten = Percent(s?.GyroTighteningThresholdDegPerSec, 0);
            invert[0] = On(s?.GyroInvertPitch); invert[1] = On(s?.GyroInvertYaw); invert[2] = On(s?.GyroInvertRoll);
            if (!ReferenceEquals(g.CalibrationText, s?.GyroRealWorldCalibration))
            {
                g.CalibrationText = s?.GyroRealWorldCalibration;
                var parts = g.CalibrationText?.Split(',') ?? [];
                for (int i = 0; i < 3; i++) g.Calibration[i] = Percent(i < parts.Length ? parts[i] : null, 0);
            }
            for (int i = 0; i < 3; i++)
            {
                double rate = state.Gyro[i] * 180 / Math.PI - g.Calibration[i];
                g.Smoothed[i] = g.Smoothing ? g.Smoothed[i] + alpha * (rate - g.Smoothed[i]) : rate;
                if (Math.Abs(rate) < smoothBelow) rate = g.Smoothed[i];
                double m = Math.Max(0, Math.Abs(rate) - dz);
                if (m < tighten) m *= m / tighten;
                double scale = Percent(i == 0 ? s?.GyroSensitivityV : s?.GyroSensitivityH, 1) / GyroFullScaleDegPerSec;
                g.Read[i] = Math.Sign(rate) * m * scale * (invert[i] ? -1 : 1);
            }
            g.Smoothing = true;
            double ax = state.Accel[0], ay = state.Accel[1], az = state.Accel[2];
            if (ax == 0 && ay == 0 && az == 0) continue;
            double leanX = Math.Atan2(-ax, Math.Sqrt(ay * ay + az * az)) * 180 / Math.PI;
            double leanY = Math.Atan2(-az, Math.Sqrt(ax * ax + ay * ay)) * 180 / Math.PI;
            if (rt.GyroRecenter) (g.CentreX, g.CentreY) = (leanX, leanY);
            double range = Percent(s?.GyroTiltRangeDeg, 0) is > 0 and var deg ? deg : DefaultGyroTiltRangeDeg;
            g.Read[3] = (leanX - g.CentreX) / range * (invert[2] ? -1 : 1);
            g.Read[4] = (leanY - g.CentreY) / range * (invert[0] ? -1 : 1);
        }
        rt.GyroRecenter = false;
    }

    /// <summary>
    /// The motion targets of a slot with motion: the pad's gyro and accelerometer passed through,
    /// then the rates around x (pitch), y (yaw) and z (roll) that a row drives as a stick axis.
    /// </summary>
    internal static readonly string[] MotionTargets = { "MotionGyro", "MotionAccel", "MotionPitch", "MotionYaw", "MotionRoll" };

    /// <summary>The gravity, in m/s², that SDL's accelerometer reads as 1 G.</summary>
    internal const double StandardGravity = 9.80665;

    /// <summary>
    /// The slot's motion: a "MotionGyro" row's "Motion Gyro" source passes its device's gyro on in
    /// degrees per second, less the offset its calibration kept, a "MotionAccel" row's "Motion
    /// Accel" its accelerometer in G; then each of MotionPitch, MotionYaw and MotionRoll, read as a
    /// stick axis is (with its "Neg" row), adds its value times <see cref="GyroFullScaleDegPerSec"/>
    /// to the rate around x, y or z, with SDL's signs.
    /// </summary>
    private static void MapMotion(MappingSet set, SlotRuntime rt, ReadContext ctx, ref Gamepad gp)
    {
        Span<double> gyro = stackalloc double[3];
        if (MotionDevice(set, rt.ActiveLayer, 0, ctx) is (var guid, var state))
        {
            rt.Gyro.TryGetValue(guid, out var g);
            for (int i = 0; i < 3; i++) gyro[i] = state.Gyro[i] * 180 / Math.PI - (g?.Calibration[i] ?? 0);
        }
        if (MotionDevice(set, rt.ActiveLayer, 1, ctx) is (_, var accel))
            (gp.AccelX, gp.AccelY, gp.AccelZ) = ((float)(accel.Accel[0] / StandardGravity), (float)(accel.Accel[1] / StandardGravity), (float)(accel.Accel[2] / StandardGravity));
        for (int i = 0; i < 3; i++)
            gyro[i] += StickAxis(set, rt.ActiveLayer, MotionTargets[2 + i], ctx) * GyroFullScaleDegPerSec;
        (gp.GyroX, gp.GyroY, gp.GyroZ) = ((float)gyro[0], (float)gyro[1], (float)gyro[2]);
    }

    /// <summary>
    /// The device whose motion a passthrough row (<see cref="MotionTargets"/> 0 or 1) reads: the one
    /// its source names, else the slot's first with a state; null while the row has no such source.
    /// </summary>
    private static (Guid, CustomInputState)? MotionDevice(MappingSet set, string layer, int which, ReadContext ctx)
    {
        string descriptor = which == 0 ? "Motion Gyro" : "Motion Accel";
        foreach (var s in SourcesFor(set, layer, MotionTargets[which]) ?? [])
        {
            if (s?.Descriptor != descriptor || !GatesHeld(s.GateDescriptor, s.Gate2Descriptor, s.DeviceGuid, ctx)) continue;
            string? named = !string.IsNullOrEmpty(s.DescriptorDeviceGuid) ? s.DescriptorDeviceGuid : s.DeviceGuid;
            if (Guid.TryParse(named, out var guid))
                return ctx.State(guid) is { } state ? (guid, state) : null;
            foreach (var (device, _) in ctx.Devices)
                if (ctx.State(device.InstanceGuid) is { } state)
                    return (device.InstanceGuid, state);
        }
        return null;
    }

    /// <summary>Whether an engage input engages the gyro: unset always; else while held, toggled by each press, each turned round by <paramref name="invert"/>.</summary>
    private static bool GyroEngageHeld(int which, string? descriptor, string? deviceGuid, bool toggle, bool invert, SlotRuntime rt, ReadContext ctx)
    {
        if (string.IsNullOrEmpty(descriptor)) return true;
        bool down = ctx.Pressed(descriptor, deviceGuid);
        if (toggle && down && !rt.GyroEngageWasDown[which]) rt.GyroEngageToggled[which] = !rt.GyroEngageToggled[which];
        rt.GyroEngageWasDown[which] = down;
        return (toggle ? rt.GyroEngageToggled[which] : down) != invert;
    }

    /// <summary>A setting's switch: "True" (as a check box writes it) or "1".</summary>
    private static bool On(string? value) => value == "1" || bool.TryParse(value, out var on) && on;
}
