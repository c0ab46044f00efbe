/*
 * Checks SdlDeviceWrapper, SdlKeyboardWrapper and DeviceDiscovery against SDL virtual joysticks,
 * which SDL reports like real controllers. Each test attaches a stick through Attach or its own
 * descriptor, sets controls with SDL's virtual-joystick calls, calls SdlEventPump.UpdateDevices or
 * Pump so SDL takes them in, and then reads the result through the wrapper. _attached and _names
 * hold what each test created, and Dispose detaches and frees them. The rumble callback writes to
 * static fields because an unmanaged function pointer cannot reach the test instance.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PadForge.Engine;
using SDL;
using static SDL.SDL3;

namespace PadForge.Tests;

/// <summary>
/// SDL's own virtual joystick stands in for a controller: the tests set its controls through SDL and read
/// them back through <see cref="SdlDeviceWrapper"/>, as the engine does.
/// </summary>
public sealed unsafe class SdlDeviceTests : IDisposable
{
    /// <summary>
    /// Written only by OnRumble. They start at -1 so that a callback that never ran cannot pass for
    /// a request of 0.
    /// </summary>
    private static int s_rumbleLow = -1, s_rumbleHigh = -1;
    /// <summary>
    /// Sticks still attached at Dispose. A test that detaches one itself removes it here so it is
    /// not detached a second time.
    /// </summary>
    private readonly List<SDL_JoystickID> _attached = new();
    /// <summary>
    /// UTF-8 name buffers from Attach, freed only in Dispose after every stick on _attached is
    /// detached.
    /// </summary>
    private readonly List<nint> _names = new();

    /// <summary>
    /// xUnit builds a new instance for each test, so each test checks that SDL and the event pump
    /// are up before it starts, with SDL's error text as the failure message.
    /// </summary>
    public SdlDeviceTests() => Assert.True(SdlEventPump.Initialize(), SDL_GetError());

    /// <summary>
    /// The attribute lets &amp;OnRumble be a cdecl function pointer that SDL can call. A method
    /// with it cannot take a closure, so it reports through the static fields.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    private static SDLBool OnRumble(nint userdata, ushort low, ushort high)
    {
        s_rumbleLow = low;
        s_rumbleHigh = high;
        return true;
    }

    /// <summary>
    /// Attaches a virtual stick with the given type and control counts and returns its SDL id. When
    /// rumble is true, rumble requests go to OnRumble.
    /// </summary>
    private SDL_JoystickID Attach(SDL_JoystickType type, int axes, int buttons, int hats, bool rumble)
    {
        // Zeroes the descriptor and sets its version field, which SDL checks before it reads the
        // other fields.
        SDL_INIT_INTERFACE(out SDL_VirtualJoystickDesc desc);
        desc.type = (ushort)type;
        desc.vendor_id = 0x1209;
        desc.product_id = 0x0001;
        desc.naxes = (ushort)axes;
        desc.nbuttons = (ushort)buttons;
        desc.nhats = (ushort)hats;
        // The buffer stays allocated until Dispose.
        nint name = Marshal.StringToCoTaskMemUTF8("Test stick");
        _names.Add(name);
        desc.name = (byte*)name;
        if (rumble)
            desc.Rumble = &OnRumble;
        SDL_JoystickID id = SDL_AttachVirtualJoystick(&desc);
        // SDL returns id 0 when the attach fails.
        Assert.True((uint)id != 0, SDL_GetError());
        _attached.Add(id);
        return id;
    }

    [Fact]
    public void A_joysticks_axes_buttons_and_hats_reach_the_state_in_its_own_layout()
    {
        SDL_JoystickID id = Attach(SDL_JoystickType.SDL_JOYSTICK_TYPE_FLIGHT_STICK, axes: 3, buttons: 6, hats: 1, rumble: false);
        Assert.Contains((uint)id, SdlEventPump.GetJoystickIds());
        using var device = new SdlDeviceWrapper((uint)id);
        Assert.True(device.Open());
        Assert.False(device.IsGamepad);
        Assert.Equal((3, 6, 1), (device.NumAxes, device.NumButtons, device.NumHats));
        Assert.Equal((int)SdlDeviceType.Flight, device.GetInputDeviceType());
        // One object per axis, per hat and per button: 3 + 1 + 6 = 10.
        Assert.Equal(3 + 1 + 6, device.GetDeviceObjects().Length);

        SDL_Joystick* stick = SDL_GetJoystickFromID(id);
        SDL_SetJoystickVirtualAxis(stick, 0, -32768);
        SDL_SetJoystickVirtualAxis(stick, 2, 16384);
        SDL_SetJoystickVirtualButton(stick, 4, true);
        SDL_SetJoystickVirtualHat(stick, 0, (byte)(SDL_HAT_DOWN | SDL_HAT_LEFT));
        // Without this update SDL has not taken in the virtual values, and the wrapper would read
        // the old ones.
        SdlEventPump.UpdateDevices();

        CustomInputState? state = device.GetCurrentState();
        Assert.NotNull(state);
        // Axes are moved from SDL's signed range into 0..65535 by adding 32768: -32768 gives 0 and
        // the untouched axis 1 gives 32768.
        Assert.Equal(0, state.Axis[0]);
        Assert.Equal(32768, state.Axis[1]);
        Assert.Equal(16384 + 32768, state.Axis[2]);
        Assert.True(state.Buttons[4]);
        Assert.False(state.Buttons[3]);
        // Down plus left is 225 degrees, stored in hundredths of a degree.
        Assert.Equal(22500, state.Povs[0]);
    }

    [Fact]
    public void A_gamepad_is_read_in_sdls_gamepad_layout_with_triggers_stretched_to_the_full_range()
    {
        SDL_JoystickID id = Attach(SDL_JoystickType.SDL_JOYSTICK_TYPE_GAMEPAD, axes: 6, buttons: 15, hats: 0, rumble: false);
        using var device = new SdlDeviceWrapper((uint)id);
        Assert.True(device.Open());
        Assert.True(device.IsGamepad);

        SDL_Joystick* stick = SDL_GetJoystickFromID(id);
        SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_RIGHTX, 32767);
        SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_RIGHT_TRIGGER, 32767);
        SDL_SetJoystickVirtualButton(stick, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_EAST, true);
        SdlEventPump.UpdateDevices();

        CustomInputState state = device.GetCurrentState()!;
        // In SDL's gamepad order, index 2 is right X and index 5 is the right trigger. Both at
        // 32767 read 65535, so the trigger uses the full range and does not stop at the middle.
        Assert.Equal(65535, state.Axis[2]);
        Assert.Equal(65535, state.Axis[5]);
        // Index 4 is the left trigger, which was left at rest. A resting trigger reads 0 and not
        // the 32768 that a resting stick axis gives.
        Assert.Equal(0, state.Axis[4]);
        Assert.True(state.Buttons[(int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_EAST]);
        Assert.Contains(device.GetDeviceObjects(), o => o.IsButton && o.Name == "East");
    }

    [Fact]
    public void A_gamepads_gyro_accelerometer_and_touchpad_reach_the_state()
    {
        // Attach cannot describe sensors or touchpads, so this test fills in its own descriptor.
        // The touchpad and sensor descriptions are locals that stay alive until the attach call
        // returns.
        SDL_INIT_INTERFACE(out SDL_VirtualJoystickDesc desc);
        desc.type = (ushort)SDL_JoystickType.SDL_JOYSTICK_TYPE_GAMEPAD;
        desc.naxes = 6;
        desc.nbuttons = 15;
        var touchpad = new SDL_VirtualJoystickTouchpadDesc { nfingers = 2 };
        SDL_VirtualJoystickSensorDesc* sensors = stackalloc SDL_VirtualJoystickSensorDesc[2];
        sensors[0] = new SDL_VirtualJoystickSensorDesc { type = SDL_SensorType.SDL_SENSOR_GYRO, rate = 250 };
        sensors[1] = new SDL_VirtualJoystickSensorDesc { type = SDL_SensorType.SDL_SENSOR_ACCEL, rate = 250 };
        desc.ntouchpads = 1;
        desc.touchpads = &touchpad;
        desc.nsensors = 2;
        desc.sensors = sensors;
        SDL_JoystickID id = SDL_AttachVirtualJoystick(&desc);
        Assert.True((uint)id != 0, SDL_GetError());
        _attached.Add(id);

        using var device = new SdlDeviceWrapper((uint)id);
        Assert.True(device.Open());
        Assert.True(device.HasGyro && device.HasAccel && device.HasTouchpad);

        SDL_Joystick* stick = SDL_GetJoystickFromID(id);
        float* gyro = stackalloc float[] { 0.5f, -1f, 2f };
        float* accel = stackalloc float[] { 0f, 9.81f, 0f };
        // Arguments are timestamp 1 and three values: x, y and z.
        SDL_SendJoystickVirtualSensorData(stick, SDL_SensorType.SDL_SENSOR_GYRO, 1, gyro, 3);
        SDL_SendJoystickVirtualSensorData(stick, SDL_SensorType.SDL_SENSOR_ACCEL, 1, accel, 3);
        // Touchpad 0, finger 1, pressed at (0.25, 0.75) with pressure 1. Finger 0 is never
        // touched, so it stays up.
        SDL_SetJoystickVirtualTouchpad(stick, 0, 1, true, 0.25f, 0.75f, 1f);
        SdlEventPump.UpdateDevices();

        CustomInputState state = device.GetCurrentState()!;
        Assert.Equal(new[] { 0.5f, -1f, 2f }, state.Gyro);
        Assert.Equal(9.81f, state.Accel[1]);
        Assert.False(state.TouchDown[0]);
        Assert.True(state.TouchDown[1]);
        Assert.Equal((0.25f, 0.75f), (state.TouchX[1], state.TouchY[1]));
    }

    [Fact]
    public void Rumble_sent_through_the_wrapper_reaches_the_device_and_stops()
    {
        SDL_JoystickID id = Attach(SDL_JoystickType.SDL_JOYSTICK_TYPE_GAMEPAD, axes: 6, buttons: 15, hats: 0, rumble: true);
        using var device = new SdlDeviceWrapper((uint)id);
        Assert.True(device.Open());
        Assert.True(device.HasRumble);

        Assert.True(device.SetRumble(0x1234, 0xABCD));
        Assert.Equal((0x1234, 0xABCD), (s_rumbleLow, s_rumbleHigh));
        Assert.True(device.StopRumble());
        Assert.Equal((0, 0), (s_rumbleLow, s_rumbleHigh));
    }

    [Fact]
    public void A_device_that_is_gone_reads_no_state_and_takes_no_rumble()
    {
        SDL_JoystickID id = Attach(SDL_JoystickType.SDL_JOYSTICK_TYPE_GAMEPAD, axes: 6, buttons: 15, hats: 0, rumble: true);
        using var device = new SdlDeviceWrapper((uint)id);
        Assert.True(device.Open());
        // After the detach, Pump lets SDL report the removal, so the wrapper's open handle is seen
        // as gone.
        SDL_DetachVirtualJoystick(id);
        _attached.Remove(id);
        SdlEventPump.Pump();

        Assert.False(device.IsAttached);
        Assert.Null(device.GetCurrentState());
        Assert.False(device.SetRumble(1, 1));
    }

    [Fact]
    public void The_keyboard_row_reports_each_held_key_as_the_button_of_its_virtual_key()
    {
        // The held-key check is a predicate over Windows virtual-key codes, and each code is also
        // the button index it sets.
        var held = new HashSet<int> { 0x41, 0xA2 };   // A and left Ctrl
        using var keyboard = new SdlKeyboardWrapper(SdlKeyboardWrapper.AllKeyboardsPath, "Keyboard", held.Contains);
        // Nothing can be read before Open.
        Assert.Null(keyboard.GetCurrentState());
        Assert.True(keyboard.Open());
        Assert.Equal(SdlKeyboardWrapper.BuildGuid("aggregate://keyboards"), keyboard.InstanceGuid);

        CustomInputState state = keyboard.GetCurrentState()!;
        Assert.True(state.Buttons[0x41]);
        Assert.True(state.Buttons[0xA2]);
        // Checks that no key other than the two held ones shows as pressed.
        Assert.Equal(2, state.Buttons.Count(b => b));
        Assert.Contains(keyboard.GetDeviceObjects(), o => o.InputIndex == 0x41 && o.Name == "A");
    }

    [Fact]
    public void Discovery_opens_a_joystick_that_comes_puts_it_online_in_the_roster_and_drops_it_when_it_goes()
    {
        // The roster is the user-device list that discovery keeps up to date.
        var roster = new PadForge.Common.Input.DeviceCollection();
        using var discovery = new DeviceDiscovery(roster);
        SDL_JoystickID id = Attach(SDL_JoystickType.SDL_JOYSTICK_TYPE_GAMEPAD, axes: 6, buttons: 15, hats: 0, rumble: false);

        // Refresh returns true when it found a change. The second call below finds nothing new and
        // returns false.
        Assert.True(discovery.Refresh());
        var pad = Assert.Single(discovery.Devices, d => d.SdlInstanceId == (uint)id);
        Assert.True(pad.IsAttached);
        var entry = Assert.Single(roster.Items, u => u.InstanceGuid == pad.InstanceGuid);
        Assert.True(entry.IsOnline);
        // The vendor and product ids come from the ones Attach gives every stick.
        Assert.Equal((0x1209, 0x0001), (entry.VendorId, entry.ProdId));
        Assert.Equal((int)SdlDeviceType.Gamepad, entry.CapType);
        Assert.False(discovery.Refresh());

        var keyboard = new SdlKeyboardWrapper(SdlKeyboardWrapper.AllKeyboardsPath, "Keyboard", _ => false);
        // Adds a row that SDL does not enumerate. The later Refresh leaves it online while the
        // detached stick goes offline.
        Assert.True(discovery.AddRow(keyboard));
        Assert.Same(keyboard, discovery.Find(keyboard.InstanceGuid));

        SDL_DetachVirtualJoystick(id);
        _attached.Remove(id);
        Assert.True(discovery.Refresh());
        Assert.DoesNotContain(discovery.Devices, d => d.SdlInstanceId == (uint)id);
        // The pad leaves Devices, but its roster entry is kept and marked offline.
        Assert.False(pad.IsAttached);
        Assert.False(entry.IsOnline);
        Assert.True(roster.Items.Single(u => u.InstanceGuid == keyboard.InstanceGuid).IsOnline);

        // Removing the row detaches the keyboard. Every roster entry is now offline, but none has
        // been deleted.
        Assert.True(discovery.RemoveRow(keyboard.InstanceGuid));
        Assert.False(keyboard.IsAttached);
        Assert.All(roster.Items, u => Assert.False(u.IsOnline));
    }

    /// <summary>
    /// The hat bits are SDL's: 1 up, 2 right, 4 down, 8 left. The angle is in hundredths of a
    /// degree clockwise from up, and -1 means centred. Opposite directions cancel each other, so
    /// 1|4|8 leaves only left, which gives 27000.
    /// </summary>
    [Theory]
    [InlineData(0, -1)]
    [InlineData(1, 0)]            // up
    [InlineData(1 | 2, 4500)]     // up and right
    [InlineData(4 | 8, 22500)]    // down and left
    [InlineData(1 | 4, -1)]       // up and down cancel
    [InlineData(1 | 4 | 8, 27000)]
    public void Hats_become_point_of_view_angles(byte hat, int pov) =>
        Assert.Equal(pov, SdlDeviceWrapper.HatToPov(hat));

    public void Dispose()
    {
        // The sticks are detached before their name buffers are freed.
        foreach (var id in _attached)
            SDL_DetachVirtualJoystick(id);
        foreach (var name in _names)
            Marshal.FreeCoTaskMem(name);
    }
}
