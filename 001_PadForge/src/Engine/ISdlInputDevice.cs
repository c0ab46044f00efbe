namespace PadForge.Engine;

/// <summary>
/// One input device as the engine reads it: an SDL joystick or gamepad, the SDL keyboard, or one of
/// the synthetic rows (telemetry, chat, touchpads, keyboard screens, peripheral units…). The engine
/// opens it, reads a <see cref="CustomInputState"/> from it every poll and sends rumble back to it.
/// </summary>
public interface ISdlInputDevice : IDisposable
{
    /// <summary>Display name.</summary>
    string Name { get; }

    /// <summary>The device's path; synthetic rows use a scheme of their own (for example "twitch://chat").</summary>
    string DevicePath { get; }

    /// <summary>Identity of this device instance, the key its settings are stored under.</summary>
    Guid InstanceGuid { get; }

    /// <summary>Identity of the device's product.</summary>
    Guid ProductGuid { get; }

    /// <summary>SDL's instance id; synthetic rows take one from <see cref="SyntheticInstanceId.From"/>.</summary>
    uint SdlInstanceId { get; }

    ushort VendorId { get; }
    ushort ProductId { get; }
    string SerialNumber { get; }

    /// <summary>SDL's joystick GUID as text, empty for rows SDL does not know.</summary>
    string SdlGuid { get; }

    int NumAxes { get; }
    int NumButtons { get; }

    /// <summary>The device's own button count, before any buttons the engine adds.</summary>
    int RawButtonCount { get; }

    int NumHats { get; }

    /// <summary>The button indices the device really has, or null when every index below NumButtons is used.</summary>
    int[]? SupportedButtonIndices { get; }

    /// <summary>The axis indices the device really has, or null when every index below NumAxes is used.</summary>
    int[]? SupportedAxisIndices => null;

    /// <summary>SDL's gamepad handle, zero when the device is not opened as a gamepad.</summary>
    nint GamepadHandle { get; }

    bool HasRumble { get; }
    bool HasRumbleTriggers { get; }
    bool HasHaptic { get; }
    bool HasGyro { get; }
    bool HasAccel { get; }
    bool HasTouchpad { get; }

    /// <summary>How force feedback is played where the device has haptics but no rumble.</summary>
    HapticEffectStrategy HapticStrategy { get; }

    /// <summary>SDL's haptic handle, zero without haptics.</summary>
    nint HapticHandle { get; }

    /// <summary>SDL's haptic feature bits (SDL_HAPTIC_*).</summary>
    uint HapticFeatures { get; }

    int NumHapticAxes { get; }

    /// <summary>True while the device is open and connected.</summary>
    bool IsAttached { get; }

    /// <summary>The device type as a number: a <see cref="SdlDeviceType"/> or a <see cref="PadDeviceType"/>.</summary>
    int GetInputDeviceType();

    /// <summary>The device's axes, buttons and hats, named for the device legend.</summary>
    DeviceObjectItem[] GetDeviceObjects();

    /// <summary>Opens the device; false when it cannot be read.</summary>
    bool Open();

    /// <summary>
    /// The device's current state in a pooled <see cref="CustomInputState"/>, or null when the device
    /// cannot be read. <paramref name="forceRaw"/> asks for the joystick's own layout even where the
    /// device is opened as a gamepad.
    /// </summary>
    CustomInputState? GetCurrentState(bool forceRaw = false);

    /// <summary>Starts rumble on the low- and high-frequency motors; false when the device has none.</summary>
    bool SetRumble(ushort low, ushort high, uint durationMs = uint.MaxValue);

    /// <summary>Stops any rumble.</summary>
    bool StopRumble();
}
