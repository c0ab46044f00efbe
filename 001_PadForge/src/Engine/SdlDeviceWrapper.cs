/*
 * Wraps one SDL joystick by its instance id. The constructor reads what SDL tells about the id
 * without opening it. Open then picks the gamepad or the plain joystick path and fills the counts,
 * button list and capabilities that GetDeviceObjects and GetCurrentState rely on. Until Open
 * succeeds, IsAttached is false, so state, rumble, LED and battery calls do nothing. Rumble uses
 * SDL's rumble where the device reports it and otherwise a haptic effect that is created once and
 * then updated. Dispose closes the haptic device first and then the gamepad or the joystick.
 */
using SDL;
using static SDL.SDL3;

namespace PadForge.Engine;

/// <summary>
/// One SDL joystick as an input device. A joystick SDL knows as a gamepad is opened as one and read in
/// SDL's gamepad layout: axes left X, left Y, right X, right Y, left trigger, right trigger, and the
/// buttons by SDL_GamepadButton; stick Y grows downward, as SDL gives it. Any other joystick is read in its own layout: its axes, buttons and
/// hats. Rumble goes to the joystick's own motors, or through SDL's haptic API where it has none.
/// </summary>
public sealed unsafe class SdlDeviceWrapper : ISdlInputDevice
{
    /// <summary>
    /// Indexes both gamepad axis tables, so each table needs at least this many entries.
    /// </summary>
    private const int GamepadAxisCount = 6;
    /// <summary>
    /// GetDeviceObjects looks up s_gamepadButtonNames by every supported button index below this
    /// count, so that table must be at least this long.
    /// </summary>
    private const int GamepadButtonCount = (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_COUNT;

    /// <summary>
    /// In SDL_GamepadAxis order: the left stick maps to X/Y, the right stick to Rx/Ry, and the
    /// triggers to Z and Rz.
    /// </summary>
    private static readonly Guid[] s_gamepadAxisGuids =
        [ObjectGuid.XAxis, ObjectGuid.YAxis, ObjectGuid.RxAxis, ObjectGuid.RyAxis, ObjectGuid.ZAxis, ObjectGuid.RzAxis];
    private static readonly string[] s_gamepadAxisNames =
        ["Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "Left Trigger", "Right Trigger"];
    /// <summary>
    /// Raw joystick axes take these in order; any axis past the sixth is listed as a slider.
    /// </summary>
    private static readonly Guid[] s_rawAxisGuids =
        [ObjectGuid.XAxis, ObjectGuid.YAxis, ObjectGuid.ZAxis, ObjectGuid.RxAxis, ObjectGuid.RyAxis, ObjectGuid.RzAxis];
    private static readonly string[] s_gamepadButtonNames =
    [
        "South", "East", "West", "North", "Back", "Guide", "Start", "Left Stick", "Right Stick",
        "Left Shoulder", "Right Shoulder", "D-Pad Up", "D-Pad Down", "D-Pad Left", "D-Pad Right",
        "Misc 1", "Right Paddle 1", "Left Paddle 1", "Right Paddle 2", "Left Paddle 2", "Touchpad",
        "Misc 2", "Misc 3", "Misc 4", "Misc 5", "Misc 6",
    ];

    /// <summary>
    /// GetCurrentState takes each returned state object from this pool.
    /// </summary>
    private readonly CustomInputStatePool _statePool = new();
    private SDL_Joystick* _joystick;
    private SDL_Gamepad* _gamepad;
    private SDL_Haptic* _haptic;
    /// <summary>
    /// A negative id means no effect exists yet. PlayHaptic creates the effect on first use and
    /// updates it after that.
    /// </summary>
    private SDL_HapticEffectID _hapticEffect = (SDL_HapticEffectID)(-1);
    /// <summary>
    /// Null for a raw joystick, which means every button below NumButtons is listed. For a gamepad
    /// it holds only the SDL buttons the pad has.
    /// </summary>
    private int[]? _supportedButtons;
    private bool _disposed;

    /// <summary>Wraps the joystick SDL enumerates under <paramref name="instanceId"/>; <see cref="Open"/> opens it.</summary>
    public SdlDeviceWrapper(uint instanceId)
    {
        // Everything here comes from the id alone. The name may be replaced and InstanceGuid is
        // set only once Open runs.
        SdlInstanceId = instanceId;
        var id = (SDL_JoystickID)instanceId;
        Name = SDL_GetJoystickNameForID(id) ?? string.Empty;
        SdlDevicePath = SDL_GetJoystickPathForID(id) ?? string.Empty;
        VendorId = SDL_GetJoystickVendorForID(id);
        ProductId = SDL_GetJoystickProductForID(id);
        SdlGuid = GuidText(SDL_GetJoystickGUIDForID(id));
        JoystickType = SDL_GetJoystickTypeForID(id);
        ProductGuid = ProductGuidOf(VendorId, ProductId);
    }

    public string Name { get; private set; }

    /// <summary>SDL's path of the device; empty for devices without one (virtual joysticks).</summary>
    public string SdlDevicePath { get; }

    public string DevicePath => SdlDevicePath;

    /// <summary>
    /// From the device path where there is one, else from SDL's GUID, serial number and instance id: MD5,
    /// as every row's identity in PadForge.
    /// </summary>
    public Guid InstanceGuid { get; private set; }

    public Guid ProductGuid { get; }
    public uint SdlInstanceId { get; }
    public ushort VendorId { get; }
    public ushort ProductId { get; }
    public string SerialNumber { get; private set; } = string.Empty;
    public string SdlGuid { get; }
    public SDL_JoystickType JoystickType { get; }

    /// <summary>True when the device is read in SDL's gamepad layout.</summary>
    public bool IsGamepad => _gamepad != null;

    public int NumAxes { get; private set; }
    public int NumButtons { get; private set; }
    public int RawButtonCount { get; private set; }
    public int NumHats { get; private set; }
    public int[]? SupportedButtonIndices => _supportedButtons;
    public nint GamepadHandle => (nint)_gamepad;
    public bool HasRumble { get; private set; }
    public bool HasRumbleTriggers { get; private set; }
    public bool HasHaptic => _haptic != null;
    public bool HasGyro { get; private set; }
    public bool HasAccel { get; private set; }
    public bool HasTouchpad { get; private set; }
    public HapticEffectStrategy HapticStrategy { get; private set; }
    public nint HapticHandle => (nint)_haptic;
    public uint HapticFeatures { get; private set; }
    public int NumHapticAxes { get; private set; }

    /// <summary>
    /// _joystick is set only by a successful Open, so a wrapper that has not been opened counts as
    /// detached.
    /// </summary>
    public bool IsAttached => !_disposed && _joystick != null && SDL_JoystickConnected(_joystick);

    /// <summary>
    /// Unknown SDL types fall back to the layout in use. Before Open, _gamepad is null, so an
    /// unknown type gives Stick.
    /// </summary>
    public int GetInputDeviceType() => (int)(JoystickType switch
    {
        SDL_JoystickType.SDL_JOYSTICK_TYPE_GAMEPAD => SdlDeviceType.Gamepad,
        SDL_JoystickType.SDL_JOYSTICK_TYPE_WHEEL => SdlDeviceType.Driving,
        SDL_JoystickType.SDL_JOYSTICK_TYPE_FLIGHT_STICK or SDL_JoystickType.SDL_JOYSTICK_TYPE_THROTTLE => SdlDeviceType.Flight,
        _ => _gamepad != null ? SdlDeviceType.Gamepad : SdlDeviceType.Stick,
    });

    /// <summary>
    /// Opening twice is harmless: a joystick that is already open returns true without reading
    /// anything again.
    /// </summary>
    public bool Open()
    {
        if (_disposed)
            return false;
        if (_joystick != null)
            return true;
        var id = (SDL_JoystickID)SdlInstanceId;
        // A gamepad's joystick handle belongs to the gamepad. If SDL_OpenGamepad fails, the device
        // is opened as a plain joystick instead and read in its raw layout.
        if (SDL_IsGamepad(id))
        {
            _gamepad = SDL_OpenGamepad(id);
            if (_gamepad != null)
                _joystick = SDL_GetGamepadJoystick(_gamepad);
        }
        if (_joystick == null)
            _joystick = SDL_OpenJoystick(id);
        if (_joystick == null)
        {
            SdlDiagLog.WriteLine($"SDL: cannot open joystick {SdlInstanceId}: {SDL_GetError()}");
            return false;
        }

        // Keeps the name read at construction when the open handle gives none.
        Name = SDL_GetJoystickName(_joystick) ?? Name;
        SerialNumber = SDL_GetJoystickSerial(_joystick) ?? string.Empty;
        // Must follow the serial read, because a device without a path hashes its serial into the
        // identity.
        InstanceGuid = BuildInstanceGuid();
        // The joystick's own button count is kept even in gamepad mode, for forced raw reads.
        RawButtonCount = SDL_GetNumJoystickButtons(_joystick);
        SDL_PropertiesID props = SDL_GetJoystickProperties(_joystick);
        HasRumble = SDL_GetBooleanProperty(props, SDL_PROP_JOYSTICK_CAP_RUMBLE_BOOLEAN, false);
        HasRumbleTriggers = SDL_GetBooleanProperty(props, SDL_PROP_JOYSTICK_CAP_TRIGGER_RUMBLE_BOOLEAN, false);

        // The gamepad layout is fixed. Buttons the pad lacks stay out of the supported list and so
        // out of GetDeviceObjects.
        if (_gamepad != null)
        {
            NumAxes = GamepadAxisCount;
            NumButtons = GamepadButtonCount;
            NumHats = 0;
            var supported = new List<int>();
            for (int b = 0; b < GamepadButtonCount; b++)
                if (SDL_GamepadHasButton(_gamepad, (SDL_GamepadButton)b))
                    supported.Add(b);
            _supportedButtons = supported.ToArray();
            // Enabling the sensors is what makes ReadGamepad's sensor reads return data.
            HasGyro = EnableSensor(SDL_SensorType.SDL_SENSOR_GYRO);
            HasAccel = EnableSensor(SDL_SensorType.SDL_SENSOR_ACCEL);
            HasTouchpad = SDL_GetNumGamepadTouchpads(_gamepad) > 0;
        }
        else
        {
            // Raw counts are clipped to the arrays of CustomInputState.
            NumAxes = Math.Min(SDL_GetNumJoystickAxes(_joystick), CustomInputState.MaxAxis);
            NumButtons = Math.Min(RawButtonCount, CustomInputState.MaxButtons);
            NumHats = Math.Min(SDL_GetNumJoystickHats(_joystick), CustomInputState.MaxPovs);
            _supportedButtons = null;
        }

        // The haptic API is used only as a fallback for devices without SDL rumble.
        if (!HasRumble && SDL_IsJoystickHaptic(_joystick))
            OpenHaptic();
        return true;
    }

    /// <summary>
    /// True only when the pad has the sensor and SDL accepted enabling it.
    /// </summary>
    private bool EnableSensor(SDL_SensorType type) =>
        SDL_GamepadHasSensor(_gamepad, type) && SDL_SetGamepadSensorEnabled(_gamepad, type, true);

    private void OpenHaptic()
    {
        _haptic = SDL_OpenHapticFromJoystick(_joystick);
        if (_haptic == null)
            return;
        HapticFeatures = SDL_GetHapticFeatures(_haptic);
        NumHapticAxes = SDL_GetNumHapticAxes(_haptic);
        // Checked in order of preference. Simple rumble counts only if SDL also initialises it;
        // otherwise the strategy is None and SetRumble returns false.
        HapticStrategy =
            (HapticFeatures & (uint)SDL_HapticEffectType.SDL_HAPTIC_LEFTRIGHT) != 0 ? HapticEffectStrategy.LeftRight
            : (HapticFeatures & (uint)SDL_HapticEffectType.SDL_HAPTIC_SINE) != 0 ? HapticEffectStrategy.Sine
            : (HapticFeatures & (uint)SDL_HapticEffectType.SDL_HAPTIC_CONSTANT) != 0 ? HapticEffectStrategy.Constant
            : SDL_HapticRumbleSupported(_haptic) && SDL_InitHapticRumble(_haptic) ? HapticEffectStrategy.SimpleRumble
            : HapticEffectStrategy.None;
    }

    /// <summary>
    /// Each object takes a 4-byte slot. Axes start at slot 0, POVs come after the MaxAxis axis
    /// slots, and buttons come after both; for example, axis 2 sits at offset 8.
    /// </summary>
    public DeviceObjectItem[] GetDeviceObjects()
    {
        var items = new List<DeviceObjectItem>();
        for (int a = 0; a < NumAxes; a++)
            items.Add(new DeviceObjectItem
            {
                Name = _gamepad != null ? s_gamepadAxisNames[a] : $"Axis {a}",
                ObjectType = DeviceObjectTypeFlags.AbsoluteAxis,
                ObjectTypeGuid = _gamepad != null ? s_gamepadAxisGuids[a] : a < s_rawAxisGuids.Length ? s_rawAxisGuids[a] : ObjectGuid.Slider,
                InputIndex = a,
                Offset = a * 4,
            });
        for (int h = 0; h < NumHats; h++)
            items.Add(new DeviceObjectItem
            {
                Name = $"POV {h}",
                ObjectType = DeviceObjectTypeFlags.PointOfViewController,
                ObjectTypeGuid = ObjectGuid.PovController,
                InputIndex = h,
                Offset = (CustomInputState.MaxAxis + h) * 4,
            });
        for (int b = 0; b < NumButtons; b++)
        {
            // Skipped gamepad buttons leave gaps, because InputIndex keeps SDL's button number
            // instead of being renumbered.
            if (_supportedButtons != null && Array.IndexOf(_supportedButtons, b) < 0)
                continue;
            items.Add(new DeviceObjectItem
            {
                Name = _gamepad != null ? s_gamepadButtonNames[b] : $"Button {b}",
                ObjectType = DeviceObjectTypeFlags.PushButton,
                ObjectTypeGuid = ObjectGuid.Button,
                InputIndex = b,
                Offset = (CustomInputState.MaxAxis + CustomInputState.MaxPovs + b) * 4,
            });
        }
        return items.ToArray();
    }

    /// <summary>
    /// forceRaw reads a gamepad through its joystick layout. That layout's counts come from SDL on
    /// each read and can differ from NumAxes and NumButtons.
    /// </summary>
    public CustomInputState? GetCurrentState(bool forceRaw = false)
    {
        if (!IsAttached)
            return null;
        CustomInputState state = _statePool.Next();
        if (_gamepad != null && !forceRaw)
            ReadGamepad(state);
        else
            ReadJoystick(state);
        return state;
    }

    private void ReadGamepad(CustomInputState state)
    {
        for (int a = 0; a < GamepadAxisCount; a++)
        {
            // Example: a trigger at 16384 gives 16384*65535/32767 = 32768, and a negative trigger
            // value clamps to 0. A stick at -32768 gives 0, at 0 gives 32768, and at 32767 gives
            // 65535.
            short v = SDL_GetGamepadAxis(_gamepad, (SDL_GamepadAxis)a);
            // Triggers run 0..32767 and are stretched to the full range; sticks are centred at 32768.
            state.Axis[a] = a >= (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFT_TRIGGER
                ? (int)(Math.Max((short)0, v) * 65535L / 32767)
                : v + 32768;
        }
        // Every SDL button is read, and ones the pad lacks simply read false.
        for (int b = 0; b < GamepadButtonCount; b++)
            state.Buttons[b] = SDL_GetGamepadButton(_gamepad, (SDL_GamepadButton)b);
        if (HasGyro)
            ReadSensor(SDL_SensorType.SDL_SENSOR_GYRO, state.Gyro);
        if (HasAccel)
            ReadSensor(SDL_SensorType.SDL_SENSOR_ACCEL, state.Accel);
        if (HasTouchpad)
        {
            // Only the first touchpad is read. A finger is written only when SDL returns its data.
            for (int f = 0; f < CustomInputState.MaxTouchFingers; f++)
            {
                SDLBool down;
                float x, y, pressure;
                if (SDL_GetGamepadTouchpadFinger(_gamepad, 0, f, &down, &x, &y, &pressure))
                {
                    state.TouchDown[f] = down;
                    state.TouchX[f] = x;
                    state.TouchY[f] = y;
                }
            }
        }
    }

    private void ReadSensor(SDL_SensorType type, float[] values)
    {
        // The array is pinned while SDL writes values.Length floats into it.
        fixed (float* data = values)
            SDL_GetGamepadSensorData(_gamepad, type, data, values.Length);
    }

    private void ReadJoystick(CustomInputState state)
    {
        // Counts are asked of SDL on each read and clipped like Open's.
        int axes = Math.Min(SDL_GetNumJoystickAxes(_joystick), CustomInputState.MaxAxis);
        for (int a = 0; a < axes; a++)
            state.Axis[a] = SDL_GetJoystickAxis(_joystick, a) + 32768;
        int buttons = Math.Min(RawButtonCount, CustomInputState.MaxButtons);
        for (int b = 0; b < buttons; b++)
            state.Buttons[b] = SDL_GetJoystickButton(_joystick, b);
        int hats = Math.Min(SDL_GetNumJoystickHats(_joystick), CustomInputState.MaxPovs);
        for (int h = 0; h < hats; h++)
            state.Povs[h] = HatToPov(SDL_GetJoystickHat(_joystick, h));
    }

    /// <summary>Starts the trigger motors (left, right); false when the device has none.</summary>
    public bool SetRumbleTriggers(ushort left, ushort right, uint durationMs = uint.MaxValue)
    {
        // Goes through the gamepad handle when there is one, since the joystick under a gamepad is
        // owned by it.
        if (!IsAttached || !HasRumbleTriggers)
            return false;
        return _gamepad != null
            ? SDL_RumbleGamepadTriggers(_gamepad, left, right, durationMs)
            : SDL_RumbleJoystickTriggers(_joystick, left, right, durationMs);
    }

    /// <summary>The battery's charge in percent as SDL reads it; null when the device has no battery or does not say.</summary>
    public int? BatteryPercent
    {
        get
        {
            // A percent is returned only when it is known and the state involves a battery. A
            // charged device with an unknown percent reads 100; a wired device or an unknown state
            // reads null.
            if (!IsAttached) return null;
            int percent;
            var state = SDL_GetJoystickPowerInfo(_joystick, &percent);
            if (percent >= 0 && state is SDL_PowerState.SDL_POWERSTATE_ON_BATTERY or SDL_PowerState.SDL_POWERSTATE_CHARGING or SDL_PowerState.SDL_POWERSTATE_CHARGED)
                return percent;
            return state == SDL_PowerState.SDL_POWERSTATE_CHARGED ? 100 : null;
        }
    }

    /// <summary>Sets the device's light (a lightbar) to the colour; false when it has none.</summary>
    public bool SetLed(byte red, byte green, byte blue)
    {
        // The result is SDL's, so a device without a light returns false here.
        if (!IsAttached)
            return false;
        return _gamepad != null
            ? SDL_SetGamepadLED(_gamepad, red, green, blue)
            : SDL_SetJoystickLED(_joystick, red, green, blue);
    }

    /// <summary>Shows a player's pattern (SDL's player index, from 0) on the device's player LEDs; -1 turns them off.</summary>
    public void SetPlayerIndex(int index)
    {
        // SDL gives no result here, so a device without player LEDs is silently ignored.
        if (!IsAttached)
            return;
        if (_gamepad != null)
            SDL_SetGamepadPlayerIndex(_gamepad, index);
        else
            SDL_SetJoystickPlayerIndex(_joystick, index);
    }

    /// <summary>
    /// SDL's hat bits as a point-of-view angle: hundredths of a degree clockwise from up, -1 when centred.
    /// Opposite directions held together count as centred on that axis.
    /// </summary>
    internal static int HatToPov(byte hat)
    {
        // Example: up and right give (1, 1), which is 4500. Up, down and left give (-1, 0), which
        // is 27000. No bits give (0, 0), which is -1.
        bool up = (hat & SDL_HAT_UP) != 0, down = (hat & SDL_HAT_DOWN) != 0;
        bool right = (hat & SDL_HAT_RIGHT) != 0, left = (hat & SDL_HAT_LEFT) != 0;
        int y = up == down ? 0 : up ? 1 : -1;
        int x = right == left ? 0 : right ? 1 : -1;
        return (x, y) switch
        {
            (0, 1) => 0,
            (1, 1) => 4500,
            (1, 0) => 9000,
            (1, -1) => 13500,
            (0, -1) => 18000,
            (-1, -1) => 22500,
            (-1, 0) => 27000,
            (-1, 1) => 31500,
            _ => -1,
        };
    }

    public bool SetRumble(ushort low, ushort high, uint durationMs = uint.MaxValue)
    {
        if (!IsAttached)
            return false;
        // Native rumble takes priority. Only when it is missing does the haptic effect play, and
        // without either the call returns false.
        if (HasRumble)
            return _gamepad != null
                ? SDL_RumbleGamepad(_gamepad, low, high, durationMs)
                : SDL_RumbleJoystick(_joystick, low, high, durationMs);
        if (_haptic != null && HapticStrategy != HapticEffectStrategy.None)
            return PlayHaptic(low, high, durationMs);
        return false;
    }

    public bool StopRumble()
    {
        if (!IsAttached)
            return false;
        // Zero strength with zero duration stops the native motors.
        if (HasRumble)
            return SetRumble(0, 0, 0);
        if (_haptic == null)
            return false;
        // Simple rumble has its own stop call. With effects, the call succeeds when no effect was
        // ever created.
        return HapticStrategy == HapticEffectStrategy.SimpleRumble
            ? SDL_StopHapticRumble(_haptic)
            : (int)_hapticEffect < 0 || SDL_StopHapticEffect(_haptic, _hapticEffect);
    }

    private bool PlayHaptic(ushort low, ushort high, uint durationMs)
    {
        // Haptic effects have one strength, so the stronger motor wins; if both are zero, rumble
        // stops instead of playing a silent effect.
        ushort strongest = Math.Max(low, high);
        if (strongest == 0)
            return StopRumble();
        if (HapticStrategy == HapticEffectStrategy.SimpleRumble)
            return SDL_PlayHapticRumble(_haptic, strongest / 65535f, durationMs);

        SDL_HapticEffect effect = default;
        // Halving keeps the value within short range: 65535 gives 32767.
        short level = (short)(strongest / 2);
        switch (HapticStrategy)
        {
            case HapticEffectStrategy.LeftRight:
                effect.leftright.type = SDL_HapticEffectType.SDL_HAPTIC_LEFTRIGHT;
                effect.leftright.length = durationMs;
                // LeftRight is the one strategy that keeps both motors apart; the others use the
                // single level.
                effect.leftright.large_magnitude = low;
                effect.leftright.small_magnitude = high;
                break;
            case HapticEffectStrategy.Sine:
                effect.periodic.type = SDL_HapticEffectType.SDL_HAPTIC_SINE;
                effect.periodic.direction.type = SDL_HapticDirectionType.SDL_HAPTIC_POLAR;
                effect.periodic.length = durationMs;
                effect.periodic.period = 50;
                effect.periodic.magnitude = level;
                break;
            default:
                effect.constant.type = SDL_HapticEffectType.SDL_HAPTIC_CONSTANT;
                effect.constant.direction.type = SDL_HapticDirectionType.SDL_HAPTIC_POLAR;
                effect.constant.length = durationMs;
                effect.constant.level = level;
                break;
        }

        // If creation fails, the id stays negative, so the next call tries to create the effect
        // again.
        if ((int)_hapticEffect < 0)
        {
            _hapticEffect = SDL_CreateHapticEffect(_haptic, &effect);
            if ((int)_hapticEffect < 0)
            {
                SdlDiagLog.WriteLine($"SDL: haptic effect refused on {Name}: {SDL_GetError()}");
                return false;
            }
        }
        else if (!SDL_UpdateHapticEffect(_haptic, _hapticEffect, &effect))
        {
            return false;
        }
        // The effect runs once, for the length set in the effect.
        return SDL_RunHapticEffect(_haptic, _hapticEffect, 1);
    }

    public void Dispose()
    {
        // Repeated calls do nothing. After this, IsAttached is false, so every other call returns
        // early.
        if (_disposed)
            return;
        _disposed = true;
        // The haptic device is opened from the joystick, so it is closed before the joystick.
        if (_haptic != null)
        {
            SDL_CloseHaptic(_haptic);
            _haptic = null;
        }
        // Closing the gamepad also releases its joystick, so the joystick is closed directly only
        // when no gamepad was opened.
        if (_gamepad != null)
            SDL_CloseGamepad(_gamepad);
        else if (_joystick != null)
            SDL_CloseJoystick(_joystick);
        _gamepad = null;
        _joystick = null;
    }

    /// <summary>
    /// The path keeps the identity stable across reconnects. Without a path, the instance id is
    /// part of the hash, so that identity can change when SDL gives the device a new id.
    /// </summary>
    private Guid BuildInstanceGuid() => SdlKeyboardWrapper.BuildGuid(SdlDevicePath.Length > 0
        ? "sdl:" + SdlDevicePath
        : "sdl:" + SdlGuid + ":" + SerialNumber + ":" + SdlInstanceId.ToString(System.Globalization.CultureInfo.InvariantCulture));

    /// <summary>DirectInput's product GUID: product and vendor id, then "PIDVID".</summary>
    internal static Guid ProductGuidOf(ushort vendorId, ushort productId) =>
        new((productId << 16) | vendorId, 0, 0, 0, 0, (byte)'P', (byte)'I', (byte)'D', (byte)'V', (byte)'I', (byte)'D');

    private static string GuidText(SDL_GUID guid)
    {
        // 33 bytes: the GUID's 32 hex characters and the terminating zero.
        byte* text = stackalloc byte[33];
        SDL_GUIDToString(guid, text, 33);
        return new string((sbyte*)text);
    }
}
