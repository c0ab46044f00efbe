/*
 * These tests check the Falcon device: handle position and buttons read as a stick, and the game's
 * force plus the centring spring are written back as force. A FakeFalcon in memory records each
 * call, and FalconDevice polls it on its own thread. So the tests wait with a five-second timeout
 * for the written forces to settle, rather than stepping the device. Further tests cover the
 * joystick feel's velocity, closing after failed reads, how pad settings are parsed, and loading
 * the SDK library.
 */
using System.Diagnostics;
using PadForge.Common.Input.Falcon;
using PadForge.Engine;
using PadForge.Engine.Common.ForceDimension;
using PadForge.Engine.Data;

namespace PadForge.Tests;

/// <summary>The Novint Falcon row: handle position and game force in, stick and written force out, through a stand-in link.</summary>
public sealed class FalconDeviceTests
{
    /// <summary>A Falcon in memory: the handle sits where the test puts it and every call is recorded.</summary>
    private sealed class FakeFalcon : IFalconLink
    {
        /// <summary>
        /// The device's thread reads the position and writes forces while the test thread moves the
        /// handle and reads the forces, so both sides take this lock.
        /// </summary>
        private readonly object _lock = new();
        private readonly List<(double X, double Y, double Z)> _forces = [];
        /// <summary>
        /// The test thread sets this and the device's thread reads it, so it is volatile.
        /// </summary>
        public volatile bool ReadsFail;
        public double X, Y, Z;
        public uint Buttons;
        public double? Gravity, MaxForce;
        public int Closes;

        public int DeviceCount() => 1;
        public int Open(int index) => index;
        /// <summary>
        /// The call reports failure and sets serial to 0.
        /// </summary>
        public int GetSerialNumber(int id, out ushort serial) { serial = 0; return -1; }

        public int GetPosition(int id, ref double x, ref double y, ref double z)
        {
            if (ReadsFail) return -1;
            lock (_lock) { x = X; y = Y; z = Z; }
            // Each read that succeeds holds the calling thread for about a millisecond.
            Thread.Sleep(1);
            return 0;
        }

        public int SetForce(int id, double fx, double fy, double fz) { lock (_lock) _forces.Add((fx, fy, fz)); return 0; }
        public int EnableForce(int id, bool on) => 0;
        public int SetGravityCompensation(int id, bool on) => 0;
        public int SetMaxForce(int id, double newtons) { MaxForce = newtons; return 0; }
        public int SetStandardGravity(int id, double gravity) { Gravity = gravity; return 0; }
        public uint ButtonMask(int id) => Buttons;
        public double ComFrequency(int id) => 1.0;
        /// <summary>
        /// Closes is counted atomically because a close can come from the device's thread or from
        /// Dispose.
        /// </summary>
        public int Close(int id) { Interlocked.Increment(ref Closes); return 0; }
        public string LastErrorText() => "no error";

        public void MoveTo(double x, double y, double z) { lock (_lock) { X = x; Y = y; Z = z; } }
        public int ForceCount { get { lock (_lock) return _forces.Count; } }
        /// <summary>
        /// This throws on an empty list, so the tests read it only once at least one force has been
        /// written.
        /// </summary>
        public (double X, double Y, double Z) LastForce { get { lock (_lock) return _forces[^1]; } }
        /// <summary>
        /// Forces written before index `from` are skipped, and any force other than zero counts.
        /// </summary>
        public bool AnyForce(int from) { lock (_lock) return _forces.Skip(from).Any(f => f != (0, 0, 0)); }
    }

    /// <summary>
    /// This waits on TouchSenseTests.WaitFor, five seconds unless told otherwise.
    /// </summary>
    private static bool WaitFor(Func<bool> done, int ms = 5000) => TouchSenseTests.WaitFor(done, ms);

    [Fact]
    public void HandlePositionAndTheGamesForceBecomeTheStickAndTheForceWritten()
    {
        var link = new FakeFalcon();
        link.MoveTo(0, 0.03, 0);                        // half the default reach to the right
        link.Buttons = 0b10;
        // The third argument is the index that shows up in DevicePath, as the failed-read test
        // checks.
        using var falcon = new FalconDevice(link, 0, 0, 4321);

        // Unassigned: the stick follows the handle and no force is written.
        Assert.True(WaitFor(() => link.ForceCount > 50));
        var stick = falcon.GetCurrentState()!;
        // A Y of 0.03 is half the reach, and scaled by FullDeflection it gives axis 0. Axis 1 sits
        // at its centre, 32768.
        Assert.Equal(FalconDevice.ToAxis(0.5 / FalconJoystickFeel.FullDeflection), stick.Axis[0]);
        Assert.Equal(32768, stick.Axis[1]);
        // Bit 1 of the mask (0b10) reads as button 1.
        Assert.True(stick.Buttons[1]);
        Assert.False(link.AnyForce(0));
        Assert.Equal(FalconDevice.StandardGravity, link.Gravity);
        // Opening sets standard gravity and an 8 N cap, the same cap the defaults give.
        Assert.Equal(8.0, link.MaxForce);

        // The game plays a constant force, half strength, direction 0: it pushes along -Z.
        var game = new Vibration { EffectType = 1, SignedMagnitude = 5000, Direction = 0, HasDirectionalData = true };
        // 5000 is half of 10000, and half of the 8 N cap gives 4 N along -Z.
        falcon.Publish(new PadSetting(), game, 0, 0);

        // Once the fade is in, the centring spring pulls the handle back left and the game pushes down.
        Assert.True(WaitFor(() => link.LastForce.Z <= -3.995));
        var (fx, fy, fz) = link.LastForce;
        // The spring pulls against the deflection: SpringN times 0.5 over FullDeflection, written
        // as a negative Y.
        double spring = FalconJoystickFeel.SpringN * 0.5 / FalconJoystickFeel.FullDeflection;
        Assert.Equal(0, fx, 3);
        Assert.Equal(-spring, fy, 1);
        Assert.Equal(-4.0, fz, 2);

        // Silencing the game leaves only the spring.
        falcon.SilenceGame();
        // SilenceGame drops only the game force, so the spring's Y stays as it was.
        Assert.True(WaitFor(() => Math.Abs(link.LastForce.Z) < 1e-6));
        Assert.Equal(-spring, link.LastForce.Y, 1);
    }

    [Fact]
    public void ASteadyHandleMotionReadsItsFullSpeed()
    {
        // 0.05 a second, a sample each millisecond.
        var feel = new FalconJoystickFeel();
        // There are 201 samples, 1 ms apart, moving from Y 0 to 0.01 at a steady 0.05 a second, so
        // the velocity must match to four decimals.
        for (int i = 0; i <= 200; i++) feel.Update(0.05 * i * 0.001, 0, 0.001);
        Assert.Equal(0.05, feel.VelocityY, 4);
    }

    [Fact]
    public void ThreeFailedReadsCloseTheDeviceWithItsForceZeroed()
    {
        var link = new FakeFalcon();
        // Index 1 and a null serial give the path that is checked next.
        var falcon = new FalconDevice(link, 0, 1, null);
        Assert.Equal("falcon://index/1", falcon.DevicePath);
        // Full magnitude makes sure a force other than zero is written before the reads start to
        // fail.
        falcon.Publish(new PadSetting(), new Vibration { EffectType = 1, SignedMagnitude = 10000, HasDirectionalData = true }, 0, 0);
        Assert.True(WaitFor(() => link.AnyForce(0)));

        link.ReadsFail = true;
        Assert.True(WaitFor(() => !falcon.IsAttached));
        // Before it closes, the device writes a zero force, and it closes the link once.
        Assert.Equal((0, 0, 0), link.LastForce);
        Assert.Equal(1, link.Closes);
        Assert.Null(falcon.GetCurrentState());

        // A calibration asked of a closed device is answered at once, with nothing measured.
        FalconCalibration? result = null;
        // The callback runs before BeginCalibration returns, so the result is already set.
        Assert.True(falcon.BeginCalibration(c => result = c));
        Assert.NotNull(result);
        Assert.False(result.Value.MeasuredX || result.Value.MeasuredY || result.Value.MeasuredZ);
        Assert.Equal(FalconReach.Default, result.Value.Reach);
        falcon.Dispose();
        // Dispose after a close does not close the link a second time.
        Assert.Equal(1, link.Closes);
    }

    [Fact]
    public void AnUnreadablePadSettingFallsBackKnobByKnob()
    {
        // Each field parses on its own: "1" gives Aim, "250" reads as 2.0, "abc" gives 1.0, "NaN"
        // gives the 8.0 cap, and "50" gives 0.5.
        var set = FalconSettings.From(new PadSetting { FalconFeel = "1", FalconSpring = "250", FalconKick = "abc", FalconForceCap = "NaN", ForceOverall = "50" });
        Assert.Equal(FalconFeel.Aim, set.Feel);
        Assert.Equal(2.0, set.Spring);
        Assert.Equal(1.0, set.Kick);
        Assert.Equal(8.0, set.ForceCap);
        Assert.Equal(0.5, set.Overall);
        // The settings taken to the wire and read back come out equal to those read straight from
        // the PadSetting.
        Assert.Equal(set, FalconSettings.FromWire(FalconSettings.ToWire(new PadSetting { FalconFeel = "1", FalconSpring = "250", FalconKick = "abc", FalconForceCap = "NaN", ForceOverall = "50" })));
    }

    [Fact]
    public void TheSdkLibraryThatIsNotThereLoadsAsNullWithItsReason()
    {
        // A path that does not exist fails with "missing", and no load is tried.
        Assert.Null(ForceDimensionLibrary.TryLoad(Path.Combine(Path.GetTempPath(), "no-such-dir", "dhd64.dll"), out string reason));
        Assert.Equal("missing", reason);

        string notALibrary = Path.GetTempFileName();
        try
        {
            // A file that exists but is not a library fails at load time with "load".
            File.WriteAllText(notALibrary, "not a library");
            Assert.Null(ForceDimensionLibrary.TryLoad(notALibrary, out reason));
            Assert.Equal("load", reason);
        }
        finally
        {
            // The temp file is deleted even if an assertion throws.
            File.Delete(notALibrary);
        }
    }
}
