/*
 * Runs one force-feedback device on its own thread and exposes it as a three-axis, four-button
 * stick. The game thread calls Publish to turn pad settings and vibration into cached
 * FalconSettings and FalconGameForce objects, bundled in an immutable FalconHandoff. The Run loop
 * polls position and buttons, applies gravity and force cap, steps FalconController with the
 * latest handoff and reach, writes the force, and publishes a FalconReading that GetCurrentState
 * turns into axes. The threads share state by swapping whole references (_handoff, _reach,
 * _reading, _calibrationDone), never by mutating them. BeginCalibration hands Run a callback, and
 * the loop measures travel and reports the result through it.
 */
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using PadForge.Engine;
using PadForge.Engine.Common;
using PadForge.Engine.Common.ForceDimension;
using PadForge.Engine.Data;

namespace PadForge.Common.Input.Falcon;

internal sealed partial class FalconDevice : ISdlInputDevice, IDisposable
{
    public FalconDevice(IFalconLink link, int id, int index, ushort? serial)
    {
        _handoff = FalconHandoff.Unassigned;
        _reach = new ReachBox(FalconReach.Default);
        _reading = FalconReading.Rest;
        _settingsKey = new string?[11];
        _settings = FalconSettings.Unassigned;
        _game = FalconGameForce.Silent;
        _gameAxes = Array.Empty<ConditionAxisData>();
        _link = link ?? throw new ArgumentNullException(nameof(link));
        _id = id;
        Index = index;
        Serial = serial;

        // The identity follows the serial when there is one, so the same unit keeps its
        // InstanceGuid on any port; without a serial it falls back to the enumeration index.
        string key = serial.HasValue ? "pffalcon-serial-" + serial.Value.ToString(CultureInfo.InvariantCulture)
            : "pffalcon-index-" + index.ToString(CultureInfo.InvariantCulture);
        InstanceGuid = Md5Guid(key);
        ProductGuid = Md5Guid("pffalcon-product");
        DevicePath = "falcon://" + (serial.HasValue ? serial.Value.ToString(CultureInfo.InvariantCulture)
            : "index/" + index.ToString(CultureInfo.InvariantCulture));
        SerialNumber = serial.HasValue ? serial.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
        SdlInstanceId = SyntheticInstanceId.From(DevicePath);

        OpenedAtTicks = Environment.TickCount64;
        _attached = true;
        // The thread starts last, after every field it reads has been set.
        _thread = new Thread(Run) { IsBackground = true, Name = "PadForge.Falcon." + SerialNumber, Priority = ThreadPriority.Highest };
        _thread.Start();
    }

    public int Id => _id;

    public bool IsCalibrating => Volatile.Read(in _calibrationDone) is not null;

    public FalconReach Reach
    {
        get => _reach.Value;
        set => _reach = new ReachBox(value);
    }

    public FalconHandoff Handoff { get => _handoff; set => _handoff = value ?? FalconHandoff.Unassigned; }

    public FalconReading Reading => _reading;

    /// <summary>
    /// SettingsFor and GameFor return their cached objects when nothing has changed, so the
    /// ReferenceEquals checks below spot an unchanged frame and skip allocating a new handoff for
    /// the loop thread.
    /// </summary>
    internal void Publish(PadSetting? ps, Vibration? v, ushort left, ushort right)
    {
        var settings = SettingsFor(ps);
        var game = GameFor(v, left, right, settings.Overall);

        var handoff = _handoff;
        if (handoff.Assigned
            && ReferenceEquals(handoff.Settings, settings)
            && ReferenceEquals(handoff.Game, game))
            return;
        _handoff = new FalconHandoff(settings, game, Assigned: true);
    }

    internal void SilenceGame()
    {
        var handoff = _handoff;
        // Clearing the flag makes the next GameFor build a fresh force object even if the
        // vibration inputs are identical.
        _gameValid = false;
        if (!ReferenceEquals(handoff.Game, FalconGameForce.Silent))
            _handoff = handoff with { Game = FalconGameForce.Silent };
    }

    private FalconSettings SettingsFor(PadSetting? ps)
    {
        if (ps is null)
            return FalconSettings.Unassigned;

        // Check runs for all ten slots even after a mismatch, so the whole key is brought up to
        // date in one pass and matches the settings built from it.
        bool same = _settingsValid;
        void Check(int i, string? value)
        {
            if (!string.Equals(_settingsKey[i], value, StringComparison.Ordinal))
            {
                same = false;
                _settingsKey[i] = value;
            }
        }
        Check(0, ps.FalconFeel);
        Check(1, ps.FalconSpring);
        Check(2, ps.FalconKickButton);
        Check(3, ps.FalconKick);
        Check(4, ps.FalconShake);
        Check(5, ps.FalconBraceButton);
        Check(6, ps.FalconPreloadButton);
        Check(7, ps.FalconGravity);
        Check(8, ps.FalconForceCap);
        Check(9, ps.ForceOverall);
        if (!same)
        {
            _settings = FalconSettings.From(ps);
            _settingsValid = true;
        }
        return _settings;
    }

    private FalconGameForce GameFor(Vibration? v, ushort left, ushort right, double overall)
    {
        if (v is null)
            return FalconGameForce.Silent;

        // Only axes present in both the declared count and the array are compared or stored.
        // Without condition data the count is zero.
        int axes = v.HasConditionData && v.ConditionAxes is not null
            ? Math.Min(v.ConditionAxisCount, v.ConditionAxes.Length) : 0;

        bool same = _gameValid
            && left == _gameLeft && right == _gameRight && overall == _gameOverall
            && v.HasDirectionalData == _gameDirectional
            && v.HasConditionData == _gameCondition
            && v.EffectType == _gameType
            && v.SignedMagnitude == _gameMagnitude
            && v.Direction == _gameDirection
            && v.Period == _gamePeriod
            && v.DeviceGain == _gameGain
            && axes == _gameAxes.Length;
        for (int i = 0; same && i < axes; i++)
            same = SameAxis(v.ConditionAxes![i], _gameAxes[i]);
        if (same)
            return _game;

        _gameLeft = left;
        _gameRight = right;
        _gameOverall = overall;
        _gameDirectional = v.HasDirectionalData;
        _gameCondition = v.HasConditionData;
        _gameType = v.EffectType;
        _gameMagnitude = v.SignedMagnitude;
        _gameDirection = v.Direction;
        _gamePeriod = v.Period;
        _gameGain = v.DeviceGain;
        // ToArray copies the axes, so later changes to the caller's array cannot alter the cached
        // comparison key.
        _gameAxes = axes == 0 ? Array.Empty<ConditionAxisData>()
            : v.ConditionAxes!.AsSpan(0, axes).ToArray();
        _game = FalconGameForce.From(v, left, right, overall);
        _gameValid = true;
        return _game;
    }

    private static bool SameAxis(in ConditionAxisData a, in ConditionAxisData b)
        => a.PositiveCoefficient == b.PositiveCoefficient
            && a.NegativeCoefficient == b.NegativeCoefficient
            && a.Offset == b.Offset
            && a.DeadBand == b.DeadBand
            && a.PositiveSaturation == b.PositiveSaturation
            && a.NegativeSaturation == b.NegativeSaturation;

    /// <summary>
    /// Returns false when a callback is null, the device is disposed, or a calibration is already
    /// pending. The first CompareExchange installs the callback only if the slot is empty.
    /// </summary>
    public bool BeginCalibration(Action<FalconCalibration> done)
    {
        if (done is null || _disposed) return false;
        if (Interlocked.CompareExchange(ref _calibrationDone, done, null) is not null) return false;
        // With the loop already gone, nothing would ever answer. The second CompareExchange takes
        // the callback back, so only one of this path and Run's finally invokes it, and it reports
        // zero spans against the current reach.
        if (!_attached && Interlocked.CompareExchange(ref _calibrationDone, null, done) == done)
        {
            try { done(Measure(_reach.Value, 0, 0, 0)); } catch (Exception) { }
        }
        return true;
    }

    public string Name => "Novint Falcon";
    public int NumAxes => 3;
    public int NumButtons => 4;
    public int RawButtonCount => 4;
    public int NumHats => 0;
    public int[]? SupportedButtonIndices => null;
    public nint GamepadHandle => nint.Zero;
    public bool HasRumble => false;
    public bool HasRumbleTriggers => false;
    public bool HasHaptic => false;
    public bool HasGyro => false;
    public bool HasAccel => false;
    public bool HasTouchpad => false;
    public HapticEffectStrategy HapticStrategy => HapticEffectStrategy.None;
    public nint HapticHandle => nint.Zero;
    public uint HapticFeatures => 0;
    public int NumHapticAxes => 0;
    public bool IsAttached => _attached && !_disposed;
    public ushort VendorId => UsbVendorId;
    public ushort ProductId => UsbProductId;

    /// <summary>The Falcon's USB vendor and product ids.</summary>
    internal const ushort UsbVendorId = 0x0403, UsbProductId = 0xCB48;
    public string SdlGuid => string.Empty;

    public int GetInputDeviceType() => (int)SdlDeviceType.Stick;
    public bool SetRumble(ushort low, ushort high, uint durationMs = uint.MaxValue) => false;
    public bool StopRumble() => false;
    public bool Open() => IsAttached;

    public DeviceObjectItem[] GetDeviceObjects() => DeviceObjects();

    /// <summary>
    /// Three absolute axes at offsets 0, 4 and 8, then four push buttons with input indices 0 to 3.
    /// </summary>
    internal static DeviceObjectItem[] DeviceObjects()
    {
        var items = new DeviceObjectItem[7];
        items[0] = Axis(AxisNameLeftRight, ObjectGuid.XAxis, 0);
        items[1] = Axis(AxisNameUpDown, ObjectGuid.YAxis, 1);
        items[2] = Axis(AxisNameInOut, ObjectGuid.ZAxis, 2);
        for (int b = 0; b < 4; b++)
        {
            items[3 + b] = new DeviceObjectItem
            {
                Name = ButtonName(b),
                ObjectType = DeviceObjectTypeFlags.PushButton,
                ObjectTypeGuid = ObjectGuid.Button,
                InputIndex = b,
            };
        }
        return items;
    }

    private static DeviceObjectItem Axis(string name, Guid guid, int index) => new()
    {
        Name = name,
        ObjectType = DeviceObjectTypeFlags.AbsoluteAxis,
        ObjectTypeGuid = guid,
        InputIndex = index,
        Offset = index * 4,
    };

    /// <summary>
    /// One-based label: button 0 becomes "Button 1".
    /// </summary>
    internal static string ButtonName(int button)
        => string.Format(CultureInfo.InvariantCulture, "Button {0}", button + 1);

    public CustomInputState? GetCurrentState(bool forceRaw = false)
    {
        if (_disposed || !_attached) return null;

        var reading = _reading;
        var state = _statePool.Next();
        state.Axis[0] = ToAxis(reading.StickX);
        // Y is negated before mapping, so the reading's up direction comes out inverted on axis 1.
        state.Axis[1] = ToAxis(-reading.StickY);
        state.Axis[2] = ToAxis(reading.InOut);
        for (int b = 0; b < 4; b++)
            state.Buttons[b] = (reading.Buttons & (1 << b)) != 0;
        return state;
    }

    /// <summary>
    /// Clamps to [-1, 1], scales by 32767, rounds and shifts up by 32768. So 0 gives 32768, 1 gives
    /// 65535, -1 gives 1, and 0.5 gives 16383.5, which rounds to 16384 and yields 49152.
    /// </summary>
    internal static int ToAxis(double v)
        => (int)Math.Round(Math.Clamp(v, -1.0, 1.0) * 32767.0) + 32768;

    private void Run()
    {
        double px = 0, py = 0, pz = 0;
        var controller = new FalconController(Serial ?? Index);
        // The -1 starting values never match a real setting, so gravity and force cap are both
        // sent to the device on the first pass.
        double appliedGravity = -1, appliedCap = -1;
        int dead = 0, failures = 0;
        var clock = Stopwatch.StartNew();
        double last = clock.Elapsed.TotalMilliseconds, nextRate = last + 1000;
        double calibrateUntil = 0;
        double minX = 0, maxX = 0, minY = 0, maxY = 0, minZ = 0, maxZ = 0;
        bool measuring = false;
        try
        {
            // Gravity compensation and then forces must both be enabled before the loop. If either
            // call fails, the finally block still zeroes force and closes the device.
            if (_link.SetGravityCompensation(_id, true) < 0)
            {
                LogClose("could not turn on gravity compensation");
                return;
            }
            if (_link.EnableForce(_id, true) < 0) { LogClose("could not turn on its forces"); return; }

            while (!_stop)
            {
                double now = clock.Elapsed.TotalMilliseconds;
                double dt = (now - last) / 1000.0;
                last = now;
                // A zero or negative step becomes 0.5 ms, and any gap over 50 ms is treated as 10
                // ms.
                if (dt <= 0) dt = 0.0005;
                if (dt > 0.05) dt = 0.01;          // A resume gap does not shove the sphere.

                if (_link.GetPosition(_id, ref px, ref py, ref pz) < 0)
                {
                    // Only three consecutive failed reads end the loop. Each failure waits about a
                    // millisecond and skips the force write, and one good read resets the count.
                    if (++dead >= 3) { LogClose("failed 3 reads in a row"); break; }
                    Thread.Sleep(1);
                    continue;
                }
                dead = 0;

                // Only the low four bits are kept, matching the four reported buttons.
                uint raw = _link.ButtonMask(_id) & 15u;
                var handoff = _handoff;
                var settings = handoff.Settings ?? FalconSettings.Unassigned;

                // Without an assigned handoff the settings' gravity factor is ignored and plain
                // standard gravity is used.
                double gravity = StandardGravity * (handoff.Assigned ? settings.Gravity : 1.0);
                if (gravity != appliedGravity)
                {
                    _link.SetStandardGravity(_id, gravity);
                    appliedGravity = gravity;
                }
                if (settings.ForceCap != appliedCap)
                {
                    _link.SetMaxForce(_id, settings.ForceCap);
                    appliedCap = settings.ForceCap;
                }

                var reach = _reach.Value;
                FalconOutput write;
                // While a calibration callback is pending, the controller is bypassed and zero
                // force is written, so the user can move the grip freely through its travel.
                if (Volatile.Read(in _calibrationDone) is not null)
                {
                    if (!measuring)
                    {
                        // The first pass of a calibration starts the timer and seeds the bounding
                        // box at the current position, so the box does not include the stale
                        // values from a previous run.
                        measuring = true;
                        calibrateUntil = now + CalibrationMs;
                        minX = maxX = px;
                        minY = maxY = py;
                        minZ = maxZ = pz;
                    }
                    minX = Math.Min(minX, px); maxX = Math.Max(maxX, px);
                    minY = Math.Min(minY, py); maxY = Math.Max(maxY, py);
                    minZ = Math.Min(minZ, pz); maxZ = Math.Max(maxZ, pz);
                    write = new FalconOutput(0, 0, 0, 0, 0, 0);
                    if (now >= calibrateUntil)
                    {
                        measuring = false;
                        // The measured spans go through Measure against the current reach, and the
                        // new reach takes effect on the next loop pass before the callback is
                        // told. Exchange empties the slot first so a new calibration can begin
                        // from inside the callback.
                        var calibration = Measure(reach, maxX - minX, maxY - minY, maxZ - minZ);
                        Reach = calibration.Reach;
                        var done = Interlocked.Exchange(ref _calibrationDone, null);
                        try { done?.Invoke(calibration); } catch (Exception) { }
                    }
                }
                else
                {
                    write = controller.Step(new FalconSample(px, py, pz, raw), reach, settings,
                        handoff.Game, handoff.Assigned, dt, now);
                }

                // Write failures are counted separately from read failures. Three in a row end the
                // loop, and any success resets the count.
                if (_link.SetForce(_id, write.Fx, write.Fy, write.Fz) < 0)
                {
                    if (++failures >= 3) { LogClose("failed 3 force writes in a row"); break; }
                }
                else
                {
                    failures = 0;
                }

                _reading = new FalconReading(write.StickX, write.StickY, write.InOut, raw);

                // Once a second the link's communication rate is sampled into RateKhz.
                if (now >= nextRate) { nextRate = now + 1000; RateKhz = _link.ComFrequency(_id); }
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            // Whatever ended the loop, the device is marked detached and shows a rest reading, its
            // force is zeroed before it is closed, and any waiting calibration callback gets a
            // zero-span result so its caller is never left hanging.
            _attached = false;
            _reading = FalconReading.Rest;
            try { _link.SetForce(_id, 0, 0, 0); } catch (Exception) { }
            try { _link.Close(_id); } catch (Exception) { }
            var pending = Interlocked.Exchange(ref _calibrationDone, null);
            try { pending?.Invoke(Measure(_reach.Value, 0, 0, 0)); } catch (Exception) { }
        }
    }

    private void LogClose(string why)
        => SdlDiagLog.WriteLine($"Falcon: device {_id} {why}, so it closes: {_link.LastErrorText()}");

    /// <summary>
    /// Each axis is judged on its own: an axis whose span gives an out-of-range reach keeps its old
    /// value, and its flag reports false.
    /// </summary>
    internal static FalconCalibration Measure(FalconReach old, double spanX, double spanY, double spanZ)
    {
        bool okX = FalconCentreFrom(spanX, old.X, out double x);
        bool okY = FalconCentreFrom(spanY, old.Y, out double y);
        bool okZ = FalconCentreFrom(spanZ, old.Z, out double z);
        return new FalconCalibration(new FalconReach(x, y, z), okX, okY, okZ);
    }

    public void Quiesce(long untilTicks)
    {
        _stop = true;
        // A deadline already passed gives a zero wait. If the loop has not exited by the deadline,
        // force is zeroed from this thread so the device does not keep pushing.
        int wait = (int)Math.Clamp(untilTicks - Environment.TickCount64, 0, int.MaxValue);
        if (Thread.CurrentThread == _thread || _thread.Join(wait)) return;
        try { _link.SetForce(_id, 0, 0, 0); } catch (Exception) { }
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _stop = true;
        // The wait is up to two seconds. If the loop is still running, force is zeroed and the
        // device closed from here; when Dispose runs on the loop thread itself, the join is
        // skipped and Run's finally does the cleanup.
        if (Thread.CurrentThread != _thread && !_thread.Join(2000))
        {
            try { _link.SetForce(_id, 0, 0, 0); } catch (Exception) { }
            try { _link.Close(_id); } catch (Exception) { }
        }
        _attached = false;
    }

    /// <summary>
    /// The MD5 of the UTF-8 key supplies exactly the 16 bytes a Guid needs, so the same key always
    /// gives the same Guid.
    /// </summary>
    private static Guid Md5Guid(string identifier)
    {
        using var md5 = MD5.Create();
        return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(identifier)));
    }

    /// <summary>
    /// Stored in millimetres with one decimal, for example reach 0.06, 0.06, 0.05 m becomes
    /// "60.0,60.0,50.0". ParseReach reads it back.
    /// </summary>
    internal static string FormatReach(FalconReach reach)
        => string.Format(CultureInfo.InvariantCulture, "{0:0.0},{1:0.0},{2:0.0}",
            reach.X * 1000, reach.Y * 1000, reach.Z * 1000);

    internal static FalconReach ParseReach(string? stored)
    {
        // An axis that does not parse, is not finite, or falls outside the calibration range after
        // conversion to metres becomes 0.06 m.
        static double Axis(string s)
        {
            if (!double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double mm)
                || !double.IsFinite(mm))
                return 0.06;
            double metres = mm / 1000.0;
            if (metres < CalibrationMin || metres > CalibrationMax)
                return 0.06;
            return metres;
        }
        if (string.IsNullOrWhiteSpace(stored))
            return FalconReach.Default;
        var parts = stored.Split(',');
        // Anything other than exactly three comma-separated fields falls back to the default reach
        // as a whole.
        if (parts.Length != 3)
            return FalconReach.Default;
        return new FalconReach(Axis(parts[0]), Axis(parts[1]), Axis(parts[2]));
    }

    internal static bool FalconCentreFrom(double span, double fallback, out double reach)
    {
        // Half the measured span, scaled by the fill factor, is the candidate reach. It is used
        // only when it lies inside the calibration range; otherwise the fallback is kept and false
        // is returned.
        double derived = span * 0.5 * CalibrationFill;
        bool measured = derived >= CalibrationMin && derived <= CalibrationMax;
        reach = measured ? derived : fallback;
        return measured;
    }

    /// <summary>
    /// Wrapping the reach in a reference lets the loop thread read _reach.Value as one reference,
    /// so a reach set from another thread arrives whole.
    /// </summary>
    private sealed record ReachBox(FalconReach Value);
}
