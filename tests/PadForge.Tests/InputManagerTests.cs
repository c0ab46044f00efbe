/*
 * Runs InputManager against SDL virtual joysticks and a keyboard row whose held keys are the _keys
 * set. Tests check each slot's output state, the HIDMaestro reports, the rumble and LED callbacks,
 * and the keyboard batches caught by a swapped KeyboardOutputSink. Slots are built either by
 * writing SettingsManager through Slot, or through view models, SettingsService and imported
 * profiles as the UI does. Poll steps the engine, often with an injected Clock so that timed
 * behaviour can be traced in exact milliseconds. The constructor clears settings and installs
 * StandInHost before the engine exists, and Dispose puts back the replaced static hooks and
 * detaches every virtual joystick.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using HIDMaestro;
using HIDMaestro.Device;
using PadForge.Common;
using PadForge.Common.ConfigImport;
using PadForge.Common.Input;
using PadForge.Common.Input.Falcon;
using PadForge.Common.Input.Macro;
using PadForge.Common.Input.Peripherals;
using PadForge.Common.Input.Touchpads;
using PadForge.Engine.Common.ForceDimension;
using PadForge.Engine.Common.Mapping;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.ViewModels;
using SDL;
using static SDL.SDL3;

namespace PadForge.Tests;

/// <summary>
/// The engine end to end: an SDL virtual gamepad or the keyboard row feeds a slot, the slot's
/// mapping set, shift layers and macros make its state, and the state reaches the slot's
/// HIDMaestro controller (on the stand-in device host).
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed unsafe class InputManagerTests : IDisposable
{
    /// <summary>
    /// The last motor values SDL passed to OnRumble; -1 means no call since the test reset it, so a
    /// write of zero can be told from no write. These are static because the unmanaged callbacks
    /// get no instance.
    /// </summary>
    private static int s_rumbleLow = -1, s_rumbleHigh = -1;
    /// <summary>
    /// Every virtual joystick this test attached, detached again in Dispose.
    /// </summary>
    private readonly List<SDL_JoystickID> _attached = new();
    private readonly DeviceDiscovery _discovery = new(new DeviceCollection());
    private readonly InputManager _engine;
    /// <summary>
    /// The key codes the keyboard row reads as held: AddKeyboard hands the row this set's Contains,
    /// so tests press and release keys by editing the set.
    /// </summary>
    private readonly HashSet<int> _keys = new();
    /// <summary>
    /// Each keyboard batch the engine sent, as (virtual key, scan, flags) triples; in the tests
    /// flag 0 is a press and 2 a release.
    /// </summary>
    private readonly List<(ushort Vk, ushort Scan, uint Flags)[]> _keyboardOut = new();
    /// <summary>
    /// The engine's static hooks as they were before the test; tests replace them and Dispose puts
    /// them back so later tests see the originals.
    /// </summary>
    private readonly Action<(ushort, ushort, uint)[]> _sink;
    private readonly Action<ActionData?> _clampSink = InputManager.CursorClampSink;
    private readonly Action<ISdlInputDevice> _disconnector = InputManager.DeviceDisconnector;
    /// <summary>
    /// Objects made by ImportFile and ImportWithPad, which return only the joystick; Dispose
    /// disposes them last.
    /// </summary>
    private readonly List<IDisposable> _owned = new();

    public InputManagerTests()
    {
        // Settings are cleared before the engine is built, so no slot, macro or user setting from
        // an earlier test reaches it.
        SettingsManager.Clear();
        StandInHost.Install();
        // SDL must be running before any virtual joystick is attached; on failure the assert shows
        // SDL's error text.
        Assert.True(SdlEventPump.Initialize(), SDL_GetError());
        _engine = new InputManager(_discovery);
        _sink = InputManager.KeyboardOutputSink;
        // Keyboard output goes to _keyboardOut and not to the system, so tests can compare exact
        // batches.
        InputManager.KeyboardOutputSink = batch => _keyboardOut.Add(batch);
    }

    public void Dispose()
    {
        InputManager.KeyboardOutputSink = _sink;
        InputManager.CursorClampSink = _clampSink;
        InputManager.DeviceDisconnector = _disconnector;
        // The engine is disposed before the discovery it was built on, and the SDL joysticks are
        // detached after both.
        _engine.Dispose();
        _discovery.Dispose();
        foreach (var id in _attached) SDL_DetachVirtualJoystick(id);
        foreach (var owned in _owned) owned.Dispose();
        StandInHost.Uninstall();
        SettingsManager.Clear();
    }

    /// <summary>
    /// SDL calls this when the engine rumbles the virtual joystick. UnmanagedCallersOnly with cdecl
    /// lets its address fill the descriptor's Rumble pointer, and returning true reports the rumble
    /// as done.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    private static SDLBool OnRumble(nint userdata, ushort low, ushort high)
    {
        s_rumbleLow = low;
        s_rumbleHigh = high;
        return true;
    }

    /// <summary>
    /// The last trigger-motor values (left, right) SDL passed to OnRumbleTriggers; tests set (-1,
    /// -1) to spot a missing write.
    /// </summary>
    private static (int Left, int Right) s_triggerRumble;

    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    private static SDLBool OnRumbleTriggers(nint userdata, ushort left, ushort right)
    {
        s_triggerRumble = (left, right);
        return true;
    }

    /// <summary>
    /// The last LED colour SDL passed to OnLed, or null if there has been none since the test
    /// cleared it.
    /// </summary>
    private static (byte R, byte G, byte B)? s_led;

    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    private static SDLBool OnLed(nint userdata, byte red, byte green, byte blue)
    {
        s_led = (red, green, blue);
        return true;
    }

    /// <summary>
    /// Attaches a virtual joystick of 6 axes and 15 buttons, with a gyro and an accelerometer at
    /// 250 Hz when motion is asked, and wires the three callbacks. It adds the wrapper as a
    /// discovery row and returns the joystick pointer as nint, since a pointer type cannot be a
    /// tuple element.
    /// </summary>
    private (nint Stick, SdlDeviceWrapper Device) AttachGamepad(bool motion = false, SDL_JoystickType type = SDL_JoystickType.SDL_JOYSTICK_TYPE_GAMEPAD)
    {
        SDL_INIT_INTERFACE(out SDL_VirtualJoystickDesc desc);
        desc.type = (ushort)type;
        desc.naxes = 6;
        desc.nbuttons = 15;
        // The stackalloc array lives until this method returns, which covers the attach call that
        // reads it; it is filled either way but only handed to SDL when motion is set.
        var sensors = stackalloc SDL_VirtualJoystickSensorDesc[2];
        sensors[0].type = SDL_SensorType.SDL_SENSOR_GYRO;
        sensors[1].type = SDL_SensorType.SDL_SENSOR_ACCEL;
        sensors[0].rate = sensors[1].rate = 250;
        if (motion)
        {
            desc.nsensors = 2;
            desc.sensors = sensors;
        }
        desc.Rumble = &OnRumble;
        desc.RumbleTriggers = &OnRumbleTriggers;
        desc.SetLED = &OnLed;
        SDL_JoystickID id = SDL_AttachVirtualJoystick(&desc);
        // An id of zero means the attach failed.
        Assert.True((uint)id != 0, SDL_GetError());
        _attached.Add(id);
        var device = new SdlDeviceWrapper((uint)id);
        // AddRow returning false would mean discovery refused the row, and every later read would
        // find no device.
        Assert.True(_discovery.AddRow(device));
        return ((nint)SDL_GetJoystickFromID(id), device);
    }

    private SdlKeyboardWrapper AddKeyboard()
    {
        // A row for all keyboards at once; its key test is _keys.Contains.
        var keyboard = new SdlKeyboardWrapper(SdlKeyboardWrapper.AllKeyboardsPath, "Keyboard", _keys.Contains);
        Assert.True(_discovery.AddRow(keyboard));
        return keyboard;
    }

    /// <summary>
    /// Marks the slot created, sets its controller type and mapping set, and maps the device to it
    /// with an empty PadSetting, all in SettingsManager, which the next Poll reads.
    /// </summary>
    private static void Slot(int slot, VirtualControllerType type, ISdlInputDevice device, MappingSet set)
    {
        SettingsManager.SlotCreated[slot] = true;
        SettingsManager.SlotControllerTypes[slot] = type;
        SettingsManager.SlotMappingSets[slot] = set;
        var setting = new UserSetting { InstanceGuid = device.InstanceGuid, MapTo = slot };
        setting.SetPadSetting(new PadSetting());
        SettingsManager.UserSettings.Items.Add(setting);
    }

    /// <summary>
    /// A row of one source; a null layer mask puts it on the base layer.
    /// </summary>
    private static MappingRow Row(string target, string descriptor, string? layer = null) =>
        new() { Target = target, LayerMask = layer, Sources = { new MappingSource { Descriptor = descriptor } } };

    /// <summary>
    /// The live HIDMaestro device of a profile id. Last matters because a deleted controller stays
    /// in the list marked Removed, and a re-created one is added after it.
    /// </summary>
    private static StandInDevice DeviceOf(string profileId) =>
        StandInHost.Devices.Last(d => d.Profile.Id == profileId && !d.Removed);

    [Fact]
    public void A_gamepads_state_mapped_through_the_slots_rows_reaches_its_hidmaestro_controller()
    {
        var (handle, device) = AttachGamepad();
        var stick = (SDL_Joystick*)handle;
        // An authoritative set maps only its own rows; a target without a row stays unmapped, as
        // the dead-zone test shows at its end.
        Slot(0, VirtualControllerType.Xbox360, device, new MappingSet
        {
            Authoritative = true,
            Rows =
            {
                Row(nameof(PadSetting.ButtonA), "Button " + (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_EAST),
                Row(nameof(PadSetting.DPadUp), "Button " + (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_DPAD_UP),
                Row(nameof(PadSetting.LeftThumbAxisX), "Axis 0"),
                // SDL's Y grows downward: the row reads it inverted, as XInput's Y grows upward.
                Row(nameof(PadSetting.LeftThumbAxisY), "IAxis 1"),
                Row(nameof(PadSetting.LeftTrigger), "HAxis " + (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFT_TRIGGER),
            },
        });
        SDL_SetJoystickVirtualButton(stick, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_EAST, true);
        SDL_SetJoystickVirtualButton(stick, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_DPAD_UP, true);
        SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFTX, 32767);
        SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFTY, -32768);
        // The trigger's "HAxis" read at 32767 comes out as the full 65535 below.
        SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFT_TRIGGER, 32767);

        _engine.Poll();

        var pad = _engine.GetOutputState(0);
        Assert.Equal(Gamepad.A | Gamepad.DPadUp, pad.Buttons);
        // SDL's -32768 on Y, read through "IAxis", gives 32767 and not 32768, so the value still
        // fits a short.
        Assert.Equal((32767, 32767, 65535), (pad.ThumbLX, pad.ThumbLY, pad.LeftTrigger));
        // The wired Xbox 360 report: X full right, Y full up (HID's minimum), Rx/Ry at rest, the
        // shared Z pulled to its maximum by the left trigger, A, and the hat's North.
        Assert.Equal(new byte[] { 0xFF, 0xFF, 0x00, 0x00, 0x00, 0x80, 0x00, 0x80, 0xFF, 0xFF, 0x01, 0x04, 0x00, 0x00 },
            DeviceOf("xbox-360-wired").InputReports.Last());

        // A slot that is not created has no controller; deleting it removes the device.
        SettingsManager.SlotCreated[0] = false;
        // One Poll both sees the slot is no longer created and removes its controller.
        _engine.Poll();
        Assert.Null(_engine.GetController(0));
        Assert.DoesNotContain(StandInHost.Devices, d => d.Profile.Id == "xbox-360-wired" && !d.Removed);
    }

    [Fact]
    public void Curves_exponents_and_the_held_and_invert_on_hold_kinds_shape_the_slots_reads()
    {
        long now = 0;
        // Time comes from this variable, so the ramped row can be traced in exact milliseconds.
        _engine.Clock = () => now;
        var keyboard = AddKeyboard();
        var (handle, pad) = AttachGamepad();
        var stick = (SDL_Joystick*)handle;
        // Keyboard codes: 38 steps both stepping rows up, 40 steps them down, and 70 is the
        // InvertOnHold modifier.
        string up = "Button 38", down = "Button 40", hold = "Button 70";
        Slot(0, VirtualControllerType.Xbox360, pad, new MappingSet
        {
            Authoritative = true,
            WorkshopCurves = "LeftThumbAxisY=0,0;1,0.5",
            Rows =
            {
                Row(nameof(PadSetting.LeftThumbAxisX), "Axis 0"),
                Row(nameof(PadSetting.LeftThumbAxisY), "Axis 1"),
                new MappingRow { Target = nameof(PadSetting.LeftTrigger), Sources = { new MappingSource { Descriptor = "Axis 2", ParamCurveExponent = 2 } } },
                new MappingRow { Target = nameof(PadSetting.RightTrigger), Sources = { new MappingSource { Kind = "Ramped", ParamUp = up, ParamDown = down } } },
                new MappingRow { Target = nameof(PadSetting.RightThumbAxisX), Sources = { new MappingSource { Kind = "Incremental", ParamUp = up, ParamDown = down } } },
                new MappingRow { Target = nameof(PadSetting.ButtonA), Sources = { new MappingSource { Kind = "InvertOnHold", Descriptor = "Button 65", ParamModifier = hold } } },
                // An inverted button on a stick pushes it the other way.
                new MappingRow { Target = nameof(PadSetting.RightThumbAxisY), Sources = { new MappingSource { Descriptor = "Button 66", Invert = true } } },
            },
        });
        // The keyboard joins slot 0 after the pad, so UserSettings.Items[0] stays the pad's
        // setting, which is tuned below.
        SettingsManager.UserSettings.Items.Add(new UserSetting { InstanceGuid = keyboard.InstanceGuid, MapTo = 0 });
        // The axes are the pad's (the keyboard row's axes rest at an end), the held button the keyboard's.
        foreach (var row in SettingsManager.SlotMappingSets[0].Rows.Take(3))
            row.Sources[0].DeviceGuid = pad.InstanceGuid.ToString();
        // Rows[5] is the InvertOnHold row on ButtonA.
        SettingsManager.SlotMappingSets[0].Rows[5].Sources[0].DeviceGuid = keyboard.InstanceGuid.ToString();
        var tuning = SettingsManager.UserSettings.Items[0].GetPadSetting()!;
        // A curve through (0.5, 0.25): a stick half pushed reads a quarter.
        tuning.LeftSensitivityCurveX = "0,0;0.5,0.25;1,1";
        SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFTX, 16384);
        SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFTY, 32767);
        // Axis 2 is the right stick's x, read by the squared LeftTrigger row; 0 is the middle of
        // its range.
        SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_RIGHTX, 0);
        // Held from the first poll: 38 (up for both stepping rows), 65 (the InvertOnHold button)
        // and 66 (the inverted button on the right stick's y).
        _keys.UnionWith(new[] { 38, 65, 66 });

        _engine.Poll();
        var gp = _engine.GetOutputState(0);
        // The device's curve halves the half-pushed stick's travel again, the imported one halves
        // the full one, and the squared trigger read gives a quarter.
        Assert.InRange(gp.ThumbLX, 8100, 8300);
        Assert.InRange(gp.ThumbLY, 16300, 16500);
        Assert.InRange(gp.LeftTrigger, 16300, 16500);
        // At time 0 the ramped trigger has not risen yet, the incremental stick has stepped 32767
        // / 10 ≈ 3277 on the press of 38, and the inverted 66 pushes the right stick's y to
        // -32767.
        Assert.Equal((Gamepad.A, (short)-32767, (short)3277), (gp.Buttons, gp.ThumbRY, gp.ThumbRX));

        // Held up a quarter second, the ramped trigger rises a quarter; each new press steps the
        // incremental stick a tenth; the modifier turns the held button off.
        now = 250;
        _keys.Add(70);
        _engine.Poll();
        gp = _engine.GetOutputState(0);
        // A quarter second held with the full rise taking one second: 65535 / 4 ≈ 16384.
        Assert.InRange(gp.RightTrigger, 16300, 16500);
        Assert.Equal((0, (short)3277), (gp.Buttons, gp.ThumbRX));
        // Releasing 38 and then pressing 40 makes a new down press: the stick steps back to 0, and
        // 250 ms of down brings the trigger back from its quarter.
        _keys.Remove(38);
        _engine.Poll();
        _keys.Add(40);
        now = 500;
        _engine.Poll();
        gp = _engine.GetOutputState(0);
        Assert.Equal((short)0, gp.ThumbRX);
        Assert.InRange(gp.RightTrigger, 0, 100);

        // A stick set linear takes no curve.
        tuning.LeftLinear = "1";
        _engine.Poll();
        Assert.InRange(_engine.GetOutputState(0).ThumbLX, 16300, 16500);
    }

    [Fact]
    public void An_imported_row_with_a_sector_band_fires_only_while_the_stick_points_into_the_sector()
    {
        var (handle, device) = AttachGamepad();
        var stick = (SDL_Joystick*)handle;
        string south = "Button " + (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH;
        // The upward sector, 45 degrees either side, from 30 to 66 percent of the left stick's ring;
        // and the same button read only while the ring is under 50 percent.
        var sector = new ImportInput { Descriptor = south, Band = BoundedReads.Sector(90, 45, 30, 30, 66, 66, "Gamepad LeftStickRing") };
        var below = new ImportInput { Descriptor = south, Band = BoundedReads.Below("Gamepad LeftStickRing", 50) };
        Slot(0, VirtualControllerType.Xbox360, device, new MappingSet
        {
            Authoritative = true,
            Rows =
            {
                new MappingRow { Target = nameof(PadSetting.ButtonA), Sources = { sector.ToSource() } },
                new MappingRow { Target = nameof(PadSetting.ButtonB), Sources = { below.ToSource() } },
            },
        });
        // South stays held through every case below.
        SDL_SetJoystickVirtualButton(stick, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, true);

        // SDL's Y grows downward, so up is negative.
        (short X, short Y, ushort Expected)[] cases =
        {
            (0, 0, Gamepad.B),                    // at rest: no bearing, under the limit
            (0, -16384, Gamepad.A),               // half way up: in the sector, at the limit
            (9000, -16000, Gamepad.A),            // 60 degrees: inside the 45-135 window
            (0, -6000, Gamepad.B),                // up, inside the inner edge
            (0, -32768, 0),                       // up, past the outer edge
            (16384, 0, 0),                        // right: outside the window
            (0, 16384, 0),                        // down
        };
        foreach (var (x, y, expected) in cases)
        {
            // Case (9000, -16000) traced: the bearing is atan2(16000, 9000) ≈ 60.6°, inside 45 to
            // 135, and the length is about 18358 of 32767, 56 %, inside 30 to 66 and over 50, so
            // only A fires. At (0, -16384), exactly 50 %, B stays off, so Below is strict.
            SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFTX, x);
            SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFTY, y);
            _engine.Poll();
            // The message names the stick position of the failing case.
            Assert.True(expected == _engine.GetOutputState(0).Buttons, $"({x}, {y})");
        }
    }

    [Fact]
    public void A_slot_devices_own_lightbar_shows_the_colour_its_settings_resolve_to_and_flashes_on_a_press()
    {
        var (handle, device) = AttachGamepad();
        var stick = (SDL_Joystick*)handle;
        Slot(2, VirtualControllerType.Xbox, device, new MappingSet
        {
            Authoritative = true,
            Rows = { Row(nameof(PadSetting.ButtonA), "Button " + (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH) },
        });
        // Slot 2 and this device get a static colour of (0x10, 0x20, 0x30) and a fixed red for
        // presses. The 60 s hold keeps the red on for the whole test.
        SettingsManager.Settings.DeviceSlotConfigs =
        [
            new PadForge.ViewModels.DeviceSlotConfigData
            {
                SlotIndex = 2, DeviceGuid = device.InstanceGuid, LightbarEnabled = true,
                LightbarMode = PadForge.ViewModels.LightbarMode.Static, LightbarRed = 0x10, LightbarGreen = 0x20, LightbarBlue = 0x30,
                InputReactiveMode = PadForge.ViewModels.InputReactiveMode.Fixed, InputReactiveR = 0xFF, InputReactiveG = 0, InputReactiveB = 0,
                LightbarInputHoldMs = 60000,
            },
        ];
        // PeripheralLightFeed keeps state between tests, so it is reset here and again in the
        // finally block.
        PeripheralLightFeed.ResetForTest();
        s_led = null;
        try
        {
            // The feed runs before the poll; the colour reaches s_led only after both.
            PeripheralLightFeed.Feed();
            _engine.Poll();
            Assert.Equal(((byte)0x10, (byte)0x20, (byte)0x30), s_led);

            // A press flashes the input-reactive colour, held for the hold time.
            SDL_SetJoystickVirtualButton(stick, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, true);
            // The engine must see the press in one poll before the feed works out the flash
            // colour, and a second poll writes that colour to the device.
            _engine.Poll();
            PeripheralLightFeed.Feed();
            _engine.Poll();
            Assert.Equal(((byte)0xFF, (byte)0, (byte)0), s_led);
        }
        finally { PeripheralLightFeed.ResetForTest(); }
    }

    [Fact]
    public void A_game_mods_lightbar_reaches_the_slots_device_and_its_threshold_holds_the_trigger_back()
    {
        var (handle, device) = AttachGamepad();
        var stick = (SDL_Joystick*)handle;
        Slot(2, VirtualControllerType.PlayStation, device, new MappingSet
        {
            Authoritative = true,
            Rows = { Row(nameof(PadSetting.LeftTrigger), "Axis " + (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFT_TRIGGER) },
        });
        s_led = null;
        // Slot 2 is the only slot in the game-mod order, so the instructions below, whose first
        // byte is 0, land on it.
        GameModEffects.OrderedSlotsOverrideForTest = () => [2];
        try
        {
            GameModEffects.RefreshOrder();
            var sender = GameModSender.Identify(1, 0, 0);
            GameModEffects.Apply(new GameModProtocol.Instruction(GameModProtocol.InstructionType.SetLightbar, [0, 255, 64, 0]), sender);
            // A threshold of 128 on a byte scale is half travel; 128 * 257 puts it on the 16-bit
            // trigger scale used in the assert below.
            GameModEffects.Apply(new GameModProtocol.Instruction(GameModProtocol.InstructionType.SetTriggerThreshold, [0, 1, 128]), sender);

            // A quarter press (the virtual joystick's trigger runs -32768..32767) is under the stop
            // at half travel and reads as released.
            SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFT_TRIGGER, -16384);
            _engine.Poll();
            Assert.Equal(((byte)255, (byte)64, (byte)0), s_led);
            Assert.Equal(0, _engine.GetOutputState(2).LeftTrigger);

            // 24576 is (24576 + 32768) / 65535 ≈ 0.875 of travel, past the stop at half, so the
            // trigger reads above 128 * 257.
            SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFT_TRIGGER, 24576);
            _engine.Poll();
            Assert.True(_engine.GetOutputState(2).LeftTrigger > 128 * 257);
        }
        finally
        {
            // Resets the static slot-order override and the effects, so they do not leak into
            // other tests.
            GameModEffects.ResetForTest();
        }
    }

    [Fact]
    public void The_pad_settings_dead_zone_centre_offset_and_the_legacy_descriptors_shape_the_slot_when_the_set_has_no_row()
    {
        var (handle, device) = AttachGamepad();
        var stick = (SDL_Joystick*)handle;
        // An empty, non-authoritative set: the slot falls back to the descriptors in the pad
        // setting below.
        Slot(0, VirtualControllerType.Xbox360, device, new MappingSet());
        var setting = SettingsManager.UserSettings.Items[0].GetPadSetting()!;
        setting.LeftThumbAxisX = "Axis 0";
        setting.ButtonB = "Button 0";
        // "50" makes the inner half of the stick's travel dead.
        setting.LeftDeadZoneX = "50";

        SDL_SetJoystickVirtualAxis(stick, 0, 8192);   // a quarter of the way: inside the dead zone
        SDL_SetJoystickVirtualButton(stick, 0, true);
        _engine.Poll();
        Assert.Equal(0, _engine.GetOutputState(0).ThumbLX);
        Assert.Equal(Gamepad.B, _engine.GetOutputState(0).Buttons);

        SDL_SetJoystickVirtualAxis(stick, 0, 24576);  // three quarters: half way past the dead zone
        _engine.Poll();
        // 24576 is 0.75 of the positive half; with half of it dead, (0.75 - 0.5) / 0.5 = 0.5 of
        // 32767 ≈ 16384.
        Assert.InRange(_engine.GetOutputState(0).ThumbLX, 16000, 16800);

        // A stick that rests at a quarter, given that as its centre offset, reads nothing there.
        (setting.LeftDeadZoneX, setting.LeftCenterOffsetX) = (null, "25");
        SDL_SetJoystickVirtualAxis(stick, 0, 8192);
        _engine.Poll();
        // 8192 is a quarter of 32768, and the "25" offset takes it back to about 0; the range of
        // ±2 allows for rounding.
        Assert.InRange(_engine.GetOutputState(0).ThumbLX, -2, 2);
        (setting.LeftDeadZoneX, setting.LeftCenterOffsetX) = ("50", null);
        SDL_SetJoystickVirtualAxis(stick, 0, 24576);

        // The "Neg" descriptor pushes the other way: a button fully, a half axis by its travel.
        setting.LeftThumbAxisX = null;
        // Button 0 has been held since the first poll, so the "Neg" row pushes the stick fully
        // left.
        setting.LeftThumbAxisXNeg = "Button 0";
        _engine.Poll();
        Assert.Equal(-32767, _engine.GetOutputState(0).ThumbLX);
        // The same axis through "HAxis" on the "Neg" side reads about half of 32767, to the left.
        setting.LeftThumbAxisXNeg = "HAxis 0";
        _engine.Poll();
        Assert.InRange(_engine.GetOutputState(0).ThumbLX, -16800, -16000);

        // An authoritative set leaves targets without a row unmapped.
        SettingsManager.SlotMappingSets[0].Authoritative = true;
        _engine.Poll();
        // The pad setting's descriptors are still there, yet the authoritative set, which has no
        // rows, leaves both the stick and the buttons at 0.
        Assert.Equal((0, (ushort)0), ((int)_engine.GetOutputState(0).ThumbLX, _engine.GetOutputState(0).Buttons));
    }

    [Fact]
    public void A_macro_fires_on_its_trigger_and_takes_the_trigger_off_the_output()
    {
        var keyboard = AddKeyboard();
        // Keyboard 32 maps to A and 66 to B.
        Slot(0, VirtualControllerType.Xbox360, keyboard, new MappingSet
        {
            Rows = { Row(nameof(PadSetting.ButtonA), "Button 32"), Row(nameof(PadSetting.ButtonB), "Button 66") },
        });
        // OnPress fires once per press of output A, and ConsumeTriggerButtons takes A off the
        // output.
        SettingsManager.Macros.Add(new MacroData
        {
            PadIndex = 0,
            TriggerSource = MacroTriggerSource.OutputController,
            TriggerButtons = Gamepad.A,
            TriggerMode = MacroTriggerMode.OnPress,
            ConsumeTriggerButtons = true,
            Actions = new[] { new ActionData { Type = MacroActionType.KeyPress, KeyCode = 0x51 } },
        });

        _keys.Add(32);   // space → A
        _engine.Poll();
        var pressAndRelease = Assert.Single(_keyboardOut);
        // One batch holds both halves of the tap: 0x51 down, flag 0, then up, flag 2.
        Assert.Equal(new (ushort, ushort, uint)[] { (0x51, 0, 0), (0x51, 0, 2) }, pressAndRelease);
        Assert.Equal(0, _engine.GetOutputState(0).Buttons);

        // Held: it does not fire again, and other buttons still pass.
        _keys.Add(66);
        _engine.Poll();
        Assert.Single(_keyboardOut);
        Assert.Equal(Gamepad.B, _engine.GetOutputState(0).Buttons);

        // All keys up, then 32 again: a new press fires a second batch.
        _keys.Clear();
        _engine.Poll();
        _keys.Add(32);
        _engine.Poll();
        Assert.Equal(2, _keyboardOut.Count);
    }

    [Fact]
    public void A_macro_made_on_the_pad_page_records_its_trigger_and_runs_in_the_engine()
    {
        using var folder = new SettingsTestFolder();
        var vm = new MainViewModel();
        using var settings = new SettingsService(vm, folder.File);
        settings.Initialize();
        // The recorder gets the engine through a delegate, so it can read this test's engine.
        using var recorder = new RecorderService(vm, () => _engine);
        var (handle, device) = AttachGamepad();
        var stick = (SDL_Joystick*)handle;
        const int north = (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_NORTH, east = (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_EAST;
        Slot(1, VirtualControllerType.Xbox360, device, new MappingSet { Authoritative = true, Rows = { Row(nameof(PadSetting.ButtonA), "Button " + east) } });
        var pad = vm.Pads[1];
        // Copies the slot's rows into the pad view model as the page does when shown; the output
        // recording below reads them.
        InputService.RefreshMappingsToViewModel(pad);   // the pad page is shown
        // As MainWindow answers the trigger's record button.
        pad.MacroTriggerRecordRequested += (_, macro) =>
        {
            if (macro.TriggerSource == MacroTriggerSource.OutputController)
                recorder.StartRecordingOutputButtons(pad.PadIndex, buttons => pad.ApplyRecordedTriggerButtons(macro, buttons));
            else
                recorder.StartRecordingFreeform(pad.PadIndex, (guid, descriptor) => pad.ApplyRecordedTriggerInput(macro, guid, descriptor));
        };
        // Sets the button and polls in one step, so each press and release reaches the engine in a
        // poll of its own.
        void Button(int button, bool down)
        {
            SDL_SetJoystickVirtualButton(stick, button, down);
            _engine.Poll();
        }

        // A key macro on the pad's Y button, recorded from the pad.
        pad.NewMacroCommand.Execute(null);
        var save = pad.SelectedMacro!;
        save.Name = "Quick save";
        pad.AddActionCommand.Execute(null);
        pad.SelectedActionKey = pad.KeyChoices.Single(k => k.Key == VirtualKey.F5);
        pad.RecordMacroTriggerCommand.Execute(null);
        // The test polls once between the record request and the press, so the press lands on a
        // later poll.
        _engine.Poll();
        Button(north, true);
        Button(north, false);
        // North is button 3 in SDL's gamepad layout, so the recorded trigger's label is "Button
        // 3".
        Assert.Equal("Button 3", Assert.Single(pad.SelectedMacroTriggers).Label);

        // A latch macro on the output controller's A, recorded from the mapped output: it latches Y.
        pad.NewMacroCommand.Execute(null);
        var latch = pad.SelectedMacro!;
        latch.TriggerSource = MacroTriggerSource.OutputController;
        pad.AddActionCommand.Execute(null);
        pad.SelectedMacroAction!.Type = MacroActionType.ToggleVcButton;
        pad.SelectedActionButtons.Single(b => b.Label == "Y").IsChecked = true;
        pad.RecordMacroTriggerCommand.Execute(null);
        _engine.Poll();
        Button(east, true);
        Button(east, false);
        // East reaches output A through the slot's row, so recording the output records Gamepad.A.
        Assert.Equal((Gamepad.A, "A"), (latch.TriggerButtons, Assert.Single(pad.SelectedMacroTriggers).Label));

        // After Save, SettingsManager.Macros holds both macros, so the engine runs them.
        settings.Save();
        Assert.Equal(2, SettingsManager.Macros.Count);
        _keyboardOut.Clear();
        Button(north, true);
        // F5, chosen by name above, goes out as virtual key 0x74, down and up in one batch.
        Assert.Equal(new (ushort, ushort, uint)[] { (0x74, 0, 0), (0x74, 0, 2) }, Assert.Single(_keyboardOut));
        Button(east, true);
        // East gives A through the row, and the latch macro on A toggles Y on beside it.
        Assert.Equal(Gamepad.A | Gamepad.Y, _engine.GetOutputState(1).Buttons);

        // A removed macro no longer runs.
        pad.SelectedMacro = save;
        pad.RemoveMacroCommand.Execute(null);
        settings.Save();
        // North goes up and down again, a new press, yet no batch follows once the removed macro's
        // removal is saved.
        Button(north, false);
        Button(north, true);
        Assert.Single(_keyboardOut);
        Assert.Same(latch, Assert.Single(pad.Macros));
    }

    [Fact]
    public void A_shift_layer_made_on_the_pad_page_maps_its_own_rows_while_its_recorded_activator_is_held()
    {
        using var folder = new SettingsTestFolder();
        var vm = new MainViewModel();
        using var settings = new SettingsService(vm, folder.File);
        using var recorder = new RecorderService(vm, () => _engine);
        var (handle, device) = AttachGamepad();
        const int south = (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, shoulder = (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_LEFT_SHOULDER;
        Slot(0, VirtualControllerType.Xbox360, device, new MappingSet { Authoritative = true, Rows = { Row(nameof(PadSetting.ButtonA), "Button " + south) } });
        var pad = vm.Pads[0];
        // As MainWindow joins them: the activator's record button, a picked tab showing its layer's
        // rows, and a recorded row pushed into the slot's set.
        pad.LayerActivatorRecordRequested += (_, _) => recorder.StartRecordingFreeform(pad.PadIndex, pad.ApplyRecordedLayerActivator);
        // Each change of tab refreshes pad.Mappings, so they show the rows of the chosen layer.
        pad.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(PadViewModel.ActiveLayerMask)) InputService.RefreshMappingsToViewModel(pad);
        };
        // After each recording, the UI's extra sources go into the slot's mapping sets; this is
        // how the recorded B row reaches the engine.
        recorder.RecordingCompleted += (_, _) => settings.PushUiExtraSourcesIntoSlotMappingSets();
        InputService.RefreshMappingsToViewModel(pad);   // the pad page is shown
        void Press(int button, bool down)
        {
            SDL_SetJoystickVirtualButton((SDL_Joystick*)handle, button, down);
            _engine.Poll();
        }

        pad.AddLayerCommand.Execute(null);
        // AddLayer adds a "Shift1" tab beside "Base" and makes it active.
        Assert.Equal(["Base", "Shift1"], pad.LayerTabs.Select(t => t.LayerMask));
        Assert.True(pad.LayerTabs[1].IsActive);
        pad.RecordLayerActivatorCommand.Execute(null);
        _engine.Poll();
        Press(shoulder, true);
        Press(shoulder, false);
        // The left shoulder, pressed and released, becomes Shift1's activator.
        Assert.Equal("Button " + shoulder, pad.ActiveLayerActivator!.Descriptor);

        // On the layer's tab the south button is recorded onto B.
        var buttonB = pad.Mappings.Single(m => m.TargetSettingName == nameof(PadSetting.ButtonB));
        // Records onto B on the Shift1 tab, from this pad.
        recorder.StartRecording(buttonB, pad.PadIndex, device.InstanceGuid);
        _engine.Poll();
        // The first press and release complete the recording, and the second press is then read
        // through the slot's mapping.
        Press(south, true);
        Press(south, false);
        Press(south, true);
        // The shoulder is up: the base layer, where south gives A only.
        Assert.Equal(("Base", Gamepad.A), (_engine.GetActiveLayer(0), _engine.GetOutputState(0).Buttons));
        Press(shoulder, true);
        // The shoulder is held: on Shift1, south gives B from the layer row and A from the base
        // row.
        Assert.Equal(("Shift1", Gamepad.A | Gamepad.B), (_engine.GetActiveLayer(0), _engine.GetOutputState(0).Buttons));

        // The base tab shows the base rows; deleting the layer takes its activator and rows away.
        pad.SelectLayerTabCommand.Execute(pad.LayerTabs[0]);
        // On the base tab the active mask is empty and B has no source.
        Assert.Equal(("", ""), (pad.ActiveLayerMask, buttonB.SourceDescriptor));
        pad.SelectLayerTabCommand.Execute(pad.LayerTabs[1]);
        Assert.Equal("Button " + south, buttonB.SourceDescriptor);
        // Deletes the layer of the active tab, Shift1.
        pad.DeleteLayerCommand.Execute(null);
        Assert.Equal(["Base"], pad.LayerTabs.Select(t => t.LayerMask));
        _engine.Poll();
        // The shoulder is still held from the earlier press, but with no layer left the slot stays
        // on Base.
        Assert.Equal(("Base", Gamepad.A), (_engine.GetActiveLayer(0), _engine.GetOutputState(0).Buttons));
        Assert.DoesNotContain(SettingsManager.SlotMappingSets[0].Rows, r => r.LayerMask == "Shift1");
    }

    [Fact]
    public void A_macro_imported_from_a_rewasd_file_fires_on_its_input_device_trigger()
    {
        using var folder = new SettingsTestFolder();
        var vm = new MainViewModel();
        using var settings = new SettingsService(vm, folder.File);
        settings.Initialize();
        using var input = new InputService(vm) { SettingsService = settings, SweepsCommonRows = false };
        // The import dialog adds the profile, the profile switcher loads it and the settings are saved.
        var profile = ForeignProfileImport.Translate(RewasdImportTests.Profile, "Race.rewasd").Profile!;
        ForeignProfileImport.Add(profile);
        input.LoadProfile(profile.Id);
        settings.Save();
        // The loaded profile gives the pad two macros, and Save puts both into
        // SettingsManager.Macros.
        Assert.Equal(2, vm.Pads[0].Macros.Count);
        Assert.Equal(2, SettingsManager.Macros.Count);

        // The pad is assigned to the profile's slot; a double press of X latches A, then B after the pause.
        var (handle, device) = AttachGamepad();
        // No SettingsService here: the assignment writes the settings alone.
        new DeviceService(vm, null).AssignDeviceToSlot(device.InstanceGuid, 0);
        long now = 0;
        _engine.Clock = () => now;
        void X(bool down, long at)
        {
            now = at;
            SDL_SetJoystickVirtualButton((SDL_Joystick*)handle, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_WEST, down);
            _engine.Poll();
        }
        // The first press at 0 and its release at 10 give no output; the second press at 20
        // completes the double press.
        X(true, 0);
        X(false, 10);
        Assert.Equal(0, _engine.GetOutputState(0).Buttons);
        X(true, 20);
        Assert.Equal(Gamepad.A, _engine.GetOutputState(0).Buttons);
        // 110 ms after the second press, B has joined A.
        now = 130;
        _engine.Poll();
        Assert.Equal(Gamepad.A | Gamepad.B, _engine.GetOutputState(0).Buttons);
        X(false, 140);
        // Letting X go at 140 clears both latched buttons.
        Assert.Equal(0, _engine.GetOutputState(0).Buttons);
    }

    /// <summary>
    /// A reWASD file of the pad's button 1 (A) and 2 (B) imported from disk as the Profiles page
    /// does (read, added, loaded), with a pad put on each of <paramref name="slots"/> by the Devices
    /// page's slot buttons; the engine's clock is <paramref name="now"/>.
    /// </summary>
    private SDL_Joystick* ImportFile(string devices, string mappings, Func<long> now, params int[] slots)
    {
        // The $$ raw string reads {{...}} as an interpolation, so the JSON's single braces stay
        // literal.
        var folder = new SettingsTestFolder();
        var vm = new MainViewModel();
        var settings = new SettingsService(vm, folder.File);
        var input = new InputService(vm) { SettingsService = settings, SweepsCommonRows = false };
        // These are disposed in Dispose, since only the joystick is returned.
        _owned.AddRange([input, settings, folder]);
        var path = Path.Combine(folder.Folder, "Mouse.rewasd");
        File.WriteAllText(path, $$"""
            {
              "schemaVersion": "3.1",
              "devices": { {{devices}} },
              "masks": [ { "id": 1, "set": [ { "deviceId": 1, "buttonId": 1 } ] }, { "id": 2, "set": [ { "deviceId": 1, "buttonId": 2 } ] } ],
              "mappings": [ {{mappings}} ]
            }
            """);
        // Read loads the profile from the file on disk, unlike Translate, which takes text.
        var profile = ForeignProfileImport.Read(path).Profile!;
        settings.AddProfile(profile);
        input.LoadProfile(profile.Id);
        var (handle, device) = AttachGamepad();
        var devicesPage = new DeviceService(vm, settings);
        // Each slot's button toggles the one pad onto that slot, so one device can sit on several
        // slots.
        foreach (var slot in slots) devicesPage.ToggleDeviceAssignment(device.InstanceGuid, slot);
        // The clock is set last, after everything that could poll.
        _engine.Clock = now;
        return (SDL_Joystick*)handle;
    }

    /// <summary>The virtual mouse's reports (no id: buttons, X and Y in 16 bits, wheel, pan), sent off the
    /// poll thread, sum to <paramref name="moved"/> within 5 s.</summary>
    private static void AssertMouseMoved((int X, int Y, int Wheel) moved)
    {
        (int, int, int) Sum()
        {
            // Takes the latest live mouse device and keeps only its 7-byte reports. X and Y are
            // little-endian shorts at bytes 1 and 3, and the wheel is a signed byte at 5; pan at
            // byte 6 is not summed.
            var reports = StandInHost.Devices.Last(d => d.Profile.Type == "mouse" && !d.Removed).InputReports.Where(r => r.Length == 7).ToList();
            return (reports.Sum(r => BitConverter.ToInt16(r, 1)), reports.Sum(r => BitConverter.ToInt16(r, 3)), reports.Sum(r => (sbyte)r[5]));
        }
        // The reports come off the poll thread, so the sums are retried every 10 ms until they
        // match or 5 s pass; the assert then shows the real sums on failure.
        for (var until = DateTime.UtcNow.AddSeconds(5); Sum() != moved && DateTime.UtcNow < until;) Thread.Sleep(10);
        Assert.Equal(moved, Sum());
    }

    [Fact]
    public void Imported_accumulating_steps_push_the_stick_move_the_pointer_and_turn_the_wheel()
    {
        long now = 0;
        // A pushes the left stick half right, added to it (absolute false); B's held sequence moves
        // the mouse right, pauses 20 ms and turns the wheel up.
        var pad = ImportFile(""" "virtual": { "gamepads": [ { "id": 1, "type": "360" } ] } """, """
            { "condition": { "shiftId": 0, "mask": { "id": 1 } }, "macros": [ { "gamepad": { "buttonId": 43, "value": 16384, "absolute": false } } ] },
            { "condition": { "shiftId": 0, "mask": { "id": 2 } }, "macros": [ { "mouse": { "direction": "right" } }, { "pause": { "value": 20 } }, { "mouse": { "wheel": "up" } } ] }
            """, () => now, 0);
        // A and B held 300 ms, polled every millisecond.
        SDL_SetJoystickVirtualButton(pad, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, true);
        SDL_SetJoystickVirtualButton(pad, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_EAST, true);
        var x = new List<ushort>();
        // 300 polls, one for each millisecond of clock.
        for (; now < 300; now++)
        {
            _engine.Poll();
            // The report's first two bytes are X as an unsigned little-endian value centred on
            // 0x8000.
            x.Add(BitConverter.ToUInt16(DeviceOf("xbox-360-wired").InputReports.Last(), 0));
        }
        SDL_SetJoystickVirtualButton(pad, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, false);
        _engine.Poll();

        // The wired Xbox 360 report's X: half right at every poll while held, at rest once let go.
        Assert.Equal([0xC000], x.Distinct());
        // Only A is let go; B is still held, and X is back at its 0x8000 centre.
        Assert.Equal(0x8000, BitConverter.ToUInt16(DeviceOf("xbox-360-wired").InputReports.Last(), 0));
        // The sequence ran three times (at 0, 121 and 242 ms; a wheel tap holds its run 100 ms, a
        // wheel row's time a detent): a pixel right and a detent up each time.
        AssertMouseMoved((3, 0, 3));
    }

    [Fact]
    public void Imported_mouse_up_and_wheel_up_move_the_pointer_up_and_turn_the_wheel_up()
    {
        long now = 0;
        // No virtual pad: the keyboard/mouse slot is slot 0. A moves the mouse up, B turns the wheel up.
        var pad = ImportFile("", """
            { "condition": { "shiftId": 0, "mask": { "id": 1 } }, "macros": [ { "mouse": { "direction": "up" } } ] },
            { "condition": { "shiftId": 0, "mask": { "id": 2 } }, "macros": [ { "mouse": { "wheel": "up" } } ] }
            """, () => now, 0);
        // A and B held half a second, polled every 100 ms.
        SDL_SetJoystickVirtualButton(pad, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, true);
        SDL_SetJoystickVirtualButton(pad, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_EAST, true);
        // Six polls span 500 ms of clock.
        for (; now <= 500; now += 100) _engine.Poll();

        // 500 pixels up (HID's Y negative) and 5 detents up (HID's wheel positive).
        AssertMouseMoved((0, -500, 5));
    }

    [Fact]
    public void Imported_gamepad_reads_are_read_on_the_slots_gamepad_only()
    {
        using var folder = new SettingsTestFolder();
        var vm = new MainViewModel();
        using var settings = new SettingsService(vm, folder.File);
        settings.Initialize();
        using var input = new InputService(vm) { SettingsService = settings, SweepsCommonRows = false };
        var profile = ForeignProfileImport.Translate(RewasdImportTests.Profile, "Race.rewasd").Profile!;
        settings.AddProfile(profile);
        input.LoadProfile(profile.Id);
        // A flight stick beside the pad: its buttons 0 and 9 and its first axis sit where SDL's
        // gamepad layout has A, LB (the "Aim" shift) and the left stick's x.
        var (pad, device) = AttachGamepad();
        // The flight stick's buttons and axis are set where the pad's would map to A, the shift
        // and the stick.
        var (stick, flight) = AttachGamepad(type: SDL_JoystickType.SDL_JOYSTICK_TYPE_FLIGHT_STICK);
        var devices = new DeviceService(vm, null);
        devices.AssignDeviceToSlot(device.InstanceGuid, 0);
        // Both devices go on slot 0, so each one is read for the same slot.
        devices.AssignDeviceToSlot(flight.InstanceGuid, 0);
        SDL_SetJoystickVirtualButton((SDL_Joystick*)stick, 0, true);
        SDL_SetJoystickVirtualButton((SDL_Joystick*)stick, 9, true);
        SDL_SetJoystickVirtualAxis((SDL_Joystick*)stick, 0, -32768);
        _engine.Poll();
        // The wired Xbox 360 report: Rx at rest, no button.
        var report = DeviceOf("xbox-360-wired").InputReports.Last();
        // Bytes 4 and 5 are Rx at 0x8000, and byte 10 holds the button bits: none of the flight
        // stick's inputs reach the output or switch the layer.
        Assert.Equal(("Base", 0x00, 0x80, 0x00), (_engine.GetActiveLayer(0), report[4], report[5], report[10]));

        SDL_SetJoystickVirtualButton((SDL_Joystick*)pad, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, true);
        _engine.Poll();
        // The pad's own south button sets bit 0x02 of the button byte.
        Assert.Equal(0x02, DeviceOf("xbox-360-wired").InputReports.Last()[10]);
    }

    [Fact]
    public void One_pad_on_both_slots_of_an_imported_profile_drives_the_pad_and_the_mouse()
    {
        long now = 0;
        // A presses B on the pad slot (0); the left stick's x moves the pointer and B turns the
        // wheel down on the keyboard/mouse slot (1). The Devices page's buttons of both slots, for the one pad.
        var pad = ImportFile(""" "virtual": { "gamepads": [ { "id": 1, "type": "360" } ] } """, """
            { "condition": { "shiftId": 0, "mask": { "id": 1 } }, "macros": [ { "gamepad": { "buttonId": 2 } } ] },
            { "condition": { "shiftId": 0, "hardware": { "deviceId": 1, "stick": "left", "axis": "x" } }, "hardware": { "stick": "mouse", "axis": "x" } },
            { "condition": { "shiftId": 0, "mask": { "id": 2 } }, "macros": [ { "mouse": { "wheel": "down" } } ] }
            """, () => now, 0, 1);
        SDL_SetJoystickVirtualButton(pad, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, true);
        SDL_SetJoystickVirtualButton(pad, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_EAST, true);
        SDL_SetJoystickVirtualAxis(pad, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFTX, 32767);
        // Six polls over 500 ms with the stick fully right and B held.
        for (; now <= 500; now += 100) _engine.Poll();

        // The pad report holds B; over the 500 ms the pointer went 500 pixels right and the wheel 5 detents down.
        Assert.Equal(0x02, DeviceOf("xbox-360-wired").InputReports.Last()[10]);
        // Fully right for 500 ms gives 500 pixels, and B's wheel gives 5 detents down, negative in
        // the report.
        AssertMouseMoved((500, 0, -5));
    }

    /// <summary>
    /// A reWASD profile whose pad button 1 (A) runs <paramref name="mapping"/>, imported as the main
    /// window does (the import dialog adds it, the profile switcher loads it), with a pad assigned
    /// to its slot; the pad's south button presses A. The engine's clock is <paramref name="now"/>.
    /// </summary>
    private SDL_Joystick* ImportWithPad(string commands, string mapping, Func<long> now)
    {
        var folder = new SettingsTestFolder();
        var vm = new MainViewModel();
        var settings = new SettingsService(vm, folder.File);
        var input = new InputService(vm) { SettingsService = settings, SweepsCommonRows = false };
        _owned.AddRange([input, settings, folder]);
        var profile = ForeignProfileImport.Translate($$"""
            {
              "schemaVersion": "3.1",
              "devices": { "virtual": { "gamepads": [ { "id": 1, "type": "360" } ] } },
              "commands": [ {{commands}} ],
              "masks": [ { "id": 1, "set": [ { "deviceId": 1, "buttonId": 1 } ] } ],
              "mappings": [ {{mapping}} ]
            }
            """, "Keys.rewasd").Profile!;
        settings.AddProfile(profile);
        input.LoadProfile(profile.Id);
        var (handle, device) = AttachGamepad();
        // The assignment goes through DeviceService with this settings service.
        new DeviceService(vm, settings).AssignDeviceToSlot(device.InstanceGuid, 0);
        _engine.Clock = now;
        return (SDL_Joystick*)handle;
    }

    [Fact]
    public void An_imported_key_combination_command_sends_its_keys_down_in_order_and_up_in_reverse_once_a_press()
    {
        long now = 0;
        var pad = ImportWithPad("""{ "id": 7, "type": 12, "name": "Close" }""",
            """{ "condition": { "shiftId": 0, "mask": { "id": 1 } }, "macros": [ { "command": { "id": 7 } } ] }""", () => now);
        // The south button held 10 ms, polled every millisecond, then let go.
        for (; now <= 10; now++)
        {
            // The button is down for polls 0 to 9 and up at poll 10.
            SDL_SetJoystickVirtualButton(pad, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, now < 10);
            _engine.Poll();
        }

        // Alt+F4 once: Left Alt (0xA4) and F4 (0x73).
        Assert.Equal([(0xA4, 0, 0u), (0x73, 0, 0u), (0x73, 0, 2u), (0xA4, 0, 2u)],
            _keyboardOut.SelectMany(b => b).Select(k => ((int)k.Vk, (int)k.Scan, k.Flags)));
    }

    [Fact]
    public void An_imported_turbo_presses_again_only_once_its_timed_press_is_let_go()
    {
        long now = 0;
        var pad = ImportWithPad("",
            """{ "condition": { "shiftId": 0, "mask": { "id": 1, "activator": { "type": "single", "mode": "turbo" } } }, "macros": [ { "mouse": { "buttonId": 4 } } ] }""", () => now);
        // The south button held 400 ms, polled every millisecond, then let go.
        for (; now < 500; now++)
        {
            // The button is down for polls 0 to 399 and up after.
            SDL_SetJoystickVirtualButton(pad, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, now < 400);
            _engine.Poll();
        }

        // X1 (0x05) tapped for 50 ms, again the poll after each release: at 0, 51, …, 357.
        var x1 = _keyboardOut.SelectMany(b => b).Where(k => k.Vk == 0x05).ToList();
        // Each tap lasts 50 ms and the next starts on the poll after its release, 51 ms apart: 0,
        // 51, 102, 153, 204, 255, 306 and 357 make 8. A ninth would start at 408, after the
        // release at 400.
        Assert.Equal((8, 8), (x1.Count(k => k.Flags == 0), x1.Count(k => k.Flags == 2)));
    }

    [Fact]
    public void An_imported_held_sequence_let_go_mid_run_lets_go_of_its_keys_once_the_run_is_done()
    {
        long now = 0;
        var pad = ImportWithPad("",
            """{ "condition": { "shiftId": 0, "mask": { "id": 1 } }, "macros": [ { "keyboard": { "buttonId": 59 } }, { "pause": { "value": 200 } }, { "keyboard": { "buttonId": 60 } } ] }""", () => now);
        // The south button held 50 ms, polled every millisecond, then let go.
        for (; now < 300; now++)
        {
            // Held for polls 0 to 49 only; the run, with its 200 ms pause, goes on past the
            // release.
            SDL_SetJoystickVirtualButton(pad, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, now < 50);
            _engine.Poll();
        }

        // F1 (0x70) down, F2 (0x71) down after the pause, then both up, in reverse.
        Assert.Equal([(0x70, 0u), (0x71, 0u), (0x71, 2u), (0x70, 2u)],
            _keyboardOut.SelectMany(b => b).Select(k => ((int)k.Vk, k.Flags)));
    }

    [Fact]
    public void A_device_trigger_fires_with_all_its_inputs_held_and_an_axis_past_its_threshold()
    {
        var (handle, device) = AttachGamepad();
        var keyboard = AddKeyboard();
        // An empty mapping set; the macro reads the devices directly rather than the slot's
        // output.
        Slot(0, VirtualControllerType.Xbox360, device, new MappingSet());
        // The right trigger's upper half past 80 %, with a key of the keyboard (not the slot's) it names.
        SettingsManager.Macros.Add(new MacroData
        {
            PadIndex = 0,
            TriggerInputs = $"not-a-spec|:80:HAxis {(int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_RIGHT_TRIGGER}|{keyboard.InstanceGuid}:0:Button 65",
            Actions = new[] { new ActionData { Type = MacroActionType.KeyPress, KeyCode = 0x41 } },
        });
        void Trigger(short value)
        {
            SDL_SetJoystickVirtualAxis((SDL_Joystick*)handle, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_RIGHT_TRIGGER, value);
            _engine.Poll();
        }

        _keys.Add(65);
        // The key is held but the trigger is under 80 %: no output.
        Trigger(24000);   // its upper half reads 46 %
        Assert.Empty(_keyboardOut);
        _keys.Clear();
        // The trigger is past 80 % but the key is up: still no output.
        Trigger(30000);
        Assert.Empty(_keyboardOut);
        _keys.Add(65);
        // Both conditions hold on one poll, and the macro fires once.
        _engine.Poll();
        Assert.Single(_keyboardOut);
    }

    [Fact]
    public void A_held_shift_layer_changes_the_mapping_and_inherits_what_it_does_not_map()
    {
        var keyboard = AddKeyboard();
        Slot(0, VirtualControllerType.Xbox360, keyboard, new MappingSet
        {
            Rows =
            {
                Row(nameof(PadSetting.ButtonA), "Button 65"),
                Row(nameof(PadSetting.ButtonA), "Button 66", "Shift1"),
                Row(nameof(PadSetting.ButtonX), "Button 67"),
                new MappingRow { Target = nameof(PadSetting.ButtonY), LayerMask = "Shift1", NoInherit = true },
                Row(nameof(PadSetting.ButtonY), "Button 68"),
            },
            ShiftActivators = { new ShiftActivator { Descriptor = "Button 16", Mode = "Hold", LayerMask = "Shift1" } },
        });

        _keys.UnionWith(new[] { 65, 67, 68 });
        _engine.Poll();
        Assert.Equal("Base", _engine.GetActiveLayer(0));
        Assert.Equal(Gamepad.A | Gamepad.X | Gamepad.Y, _engine.GetOutputState(0).Buttons);

        _keys.Add(16);   // shift held
        _engine.Poll();
        Assert.Equal("Shift1", _engine.GetActiveLayer(0));
        // On Shift1, A's row reads 66, which is up, so A is off even with 65 held. X is inherited,
        // and Y is blanked.
        Assert.Equal(Gamepad.X, _engine.GetOutputState(0).Buttons);
        _keys.Add(66);
        _engine.Poll();
        // 66 drives A on the layer.
        Assert.Equal(Gamepad.A | Gamepad.X, _engine.GetOutputState(0).Buttons);

        _keys.Remove(16);
        _keys.Remove(65);
        _engine.Poll();
        Assert.Equal("Base", _engine.GetActiveLayer(0));
        // Back on base, 65 is up, so A is off, and Y's base row returns.
        Assert.Equal(Gamepad.X | Gamepad.Y, _engine.GetOutputState(0).Buttons);
    }

    [Fact]
    public void A_toggle_layer_stays_until_pressed_again_and_a_macro_can_switch_layers()
    {
        var keyboard = AddKeyboard();
        Slot(0, VirtualControllerType.Xbox360, keyboard, new MappingSet
        {
            Rows = { Row(nameof(PadSetting.ButtonA), "Button 65"), Row(nameof(PadSetting.ButtonB), "Button 65", "T") },
            ShiftActivators =
            {
                new ShiftActivator { Descriptor = "Button 84", Mode = "Toggle", LayerMask = "T", InheritUnmapped = false },
                new ShiftActivator { Mode = "Passive", LayerMask = "M" },
            },
        });
        // Pressing and releasing 84 turns T on, and it stays on after the release.
        _keys.Add(84);
        _engine.Poll();
        _keys.Remove(84);
        _keys.Add(65);
        _engine.Poll();
        Assert.Equal("T", _engine.GetActiveLayer(0));
        Assert.Equal(Gamepad.B, _engine.GetOutputState(0).Buttons);
        // The next press of 84 turns T off.
        _keys.Add(84);
        _engine.Poll();
        Assert.Equal("Base", _engine.GetActiveLayer(0));

        SettingsManager.Macros.Add(new MacroData
        {
            PadIndex = 0,
            TriggerSource = MacroTriggerSource.OutputController,
            TriggerButtons = Gamepad.A,
            TriggerMode = MacroTriggerMode.OnPress,
            Actions = new[] { new ActionData { Type = MacroActionType.SwitchLayer, SwitchLayerMask = "M" } },
        });
        // All keys up for a poll, so the press of 65 is a new press of output A.
        _keys.Clear();
        _engine.Poll();
        _keys.Add(65);
        _engine.Poll();
        // The test polls twice after the press before reading the layer.
        _engine.Poll();
        Assert.Equal("M", _engine.GetActiveLayer(0));
    }

    [Fact]
    public void Rumble_the_host_writes_to_the_virtual_controller_reaches_the_slots_device()
    {
        var (_, device) = AttachGamepad();
        Slot(2, VirtualControllerType.PlayStation, device, new MappingSet());
        var setting = SettingsManager.UserSettings.Items[0].GetPadSetting()!;
        // "50" halves the left motor.
        setting.LeftMotorStrength = "50";
        _engine.Poll();
        Assert.NotNull(_engine.GetController(2));
        s_rumbleLow = s_rumbleHigh = -1;

        // The DualShock 4's output report 0x05: flags (motors), two bytes, weak then strong motor.
        var report = new byte[31];
        report[0] = 0x01;
        report[3] = 0x40;
        report[4] = 0xFF;
        DeviceOf("dualshock-4-v2").SendOutput(0x05, report);
        Assert.Equal((65535 / 2, 0x40 * 257), (s_rumbleLow, s_rumbleHigh));

        // A report without the motor flag is not rumble.
        s_rumbleLow = -1;
        // Flag 0x02 without 0x01: the callbacks stay untouched at -1.
        report[0] = 0x02;
        DeviceOf("dualshock-4-v2").SendOutput(0x05, report);
        Assert.Equal(-1, s_rumbleLow);
    }

    [Fact]
    public void A_trigger_route_sends_the_games_motor_rumble_to_a_trigger_motor_while_its_activator_is_held()
    {
        var (handle, device) = AttachGamepad();
        Slot(2, VirtualControllerType.PlayStation, device, new MappingSet());
        var setting = SettingsManager.UserSettings.Items[0].GetPadSetting()!;
        // The left trigger takes half the left motor off it while button 0 is held; the right one
        // duplicates the right motor whatever its activator does.
        (setting.LeftTriggerRouteMode, setting.LeftTriggerRouteSource, setting.LeftTriggerRouteScale) = ("Redirect", "MainLeft", "50");
        (setting.LeftTriggerRouteActivator, setting.LeftTriggerRouteActivatorDeviceGuid) = ("Button 0", device.InstanceGuid.ToString());
        (setting.RightTriggerRouteMode, setting.RightTriggerRouteSource) = ("Duplicate", "MainRight");
        (setting.RightTriggerRouteActivator, setting.RightTriggerRouteActivatorMode) = ("Button 1", "AlwaysOn");
        _engine.Poll();
        var seen = new List<((int, int) Motors, (int, int) Triggers)>();
        void See() => seen.Add(((s_rumbleLow, s_rumbleHigh), s_triggerRumble));

        s_triggerRumble = (-1, -1);
        var report = new byte[31];
        (report[0], report[3], report[4]) = (0x01, 0x40, 0xFF);
        // The rumble reaches SDL as the report is sent, before any poll.
        DeviceOf("dualshock-4-v2").SendOutput(0x05, report);
        See();
        SDL_SetJoystickVirtualButton((SDL_Joystick*)handle, 0, true);
        _engine.Poll();
        See();
        SDL_SetJoystickVirtualButton((SDL_Joystick*)handle, 0, false);
        _engine.Poll();
        See();
        // Before and after the activator the motors run at (65535, 16448), and only the right
        // trigger copies 16448. While button 0 is held, the left motor drops to 0 and the left
        // trigger takes 65535 * 0.5 = 32767.
        Assert.Equal([((65535, 16448), (0, 16448)), ((0, 16448), (32767, 16448)), ((65535, 16448), (0, 16448))], seen);
    }

    [Fact]
    public void Audio_rumble_rumbles_the_chosen_motors_with_the_bass_below_its_cutoff_and_stops_in_silence()
    {
        // 48 samples per millisecond at 48 kHz, a sine at amplitude 0.2.
        static float[] Tone(double hz, int ms) => Enumerable.Range(0, 48 * ms).Select(i => (float)(0.2 * Math.Sin(2 * Math.PI * hz * i / 48000))).ToArray();
        var (_, device) = AttachGamepad();
        Slot(0, VirtualControllerType.Xbox360, device, new MappingSet());
        var setting = SettingsManager.UserSettings.Items[0].GetPadSetting()!;
        (setting.AudioRumbleEnabled, setting.AudioRumbleLeftMotor) = ("True", "True");
        (setting.AudioRumbleTriggersEnabled, setting.AudioRumbleTriggersSensitivity, setting.AudioRumbleRightTrigger) = ("1", "1", "1");
        AudioBassDetector.ResetForTest();
        _engine.Poll();
        // With audio rumble enabled on a slot, the engine reports that it wants audio.
        Assert.True(_engine.AudioRumbleWanted);

        // A 60 Hz tone: the left motor takes the bass below 150 Hz times 4, the right trigger motor times 1.
        AudioBassDetector.Feed(Tone(60, 100), 1, 48000);
        _engine.Poll();
        double level = AudioBassDetector.Level;
        Assert.True(level > 0.1, "the bass heard");
        // The left motor takes the level times 4 on 65535; the right motor, not chosen, stays 0.
        Assert.Equal(((int)(level * 4 * 65535), 0), (s_rumbleLow, s_rumbleHigh));
        // The right trigger motor takes the level times 1, and the left trigger motor stays 0.
        Assert.Equal((0, (int)(level * 65535)), s_triggerRumble);

        // Silence: the motors stop once the level has fallen away.
        for (int block = 0; block < 500 && s_rumbleLow != 0; block++)
        {
            AudioBassDetector.Feed(new float[480], 1, 48000);
            _engine.Poll();
        }
        Assert.Equal((0, 0), (s_rumbleLow, s_rumbleHigh));
        Assert.Equal((0, 0), s_triggerRumble);

        // A cutoff of 30 Hz hears less of the same tone; the setting turned off stops the motor.
        setting.AudioRumbleCutoffHz = "30";
        _engine.Poll();
        AudioBassDetector.Feed(Tone(60, 100), 1, 48000);
        _engine.Poll();
        Assert.Equal((int)(AudioBassDetector.LevelAt(30) * 4 * 65535), s_rumbleLow);
        // The 30 Hz cutoff reads under half of what the 150 Hz cutoff heard from the same tone.
        Assert.InRange(s_rumbleLow, 1, (int)(level * 4 * 65535) / 2);
        setting.AudioRumbleEnabled = "False";
        _engine.Poll();
        Assert.Equal(0, s_rumbleLow);
        // Resets the detector's static level, so it does not reach other tests.
        AudioBassDetector.ResetForTest();
    }

    [Fact]
    public void The_games_trigger_rumble_reaches_the_trigger_motors_swapped_and_scaled_and_folds_into_the_motors()
    {
        var (_, device) = AttachGamepad();
        Slot(0, VirtualControllerType.Xbox360, device, new MappingSet());
        // The slot's profile id decides which device's output report 0x03 goes to below.
        SettingsManager.SlotProfileIds[0] = "xbox-one-s-bt";
        var setting = SettingsManager.UserSettings.Items[0].GetPadSetting()!;
        (setting.ImpulseOverallGain, setting.ImpulseLeftStrength, setting.ImpulseSwapTriggers, setting.TriggerRumbleFold) = ("50", "50", "1", "1");
        _engine.Poll();
        s_triggerRumble = (-1, -1);

        // Report 0x03: enable mask, left and right trigger motor, strong and weak motor (percent).
        DeviceOf("xbox-one-s-bt").SendOutput(0x03, new byte[] { 0x0F, 100, 40, 0, 10, 0, 0, 0 });
        // With triggers swapped, the left motor gets the right's 40 % (26214), scaled by 0.5
        // overall and 0.5 left strength: 26214 / 4. The right gets the left's 100 % at 0.5
        // overall: 65535 / 2.
        Assert.Equal((26214 / 4, 65535 / 2), s_triggerRumble);
        // The motors match the raw trigger values, 100 % and 40 %, rather than the swapped and
        // scaled ones; the strong 0 and weak 10 % do not show.
        Assert.Equal((65535, 26214), (s_rumbleLow, s_rumbleHigh));
    }

    [Fact]
    public void A_common_rows_state_maps_into_the_slot_like_any_device()
    {
        const string touchpad = @"\\?\hid#vid_06cb&pid_cd40&col02#touchpad";
        using var reader = new PrecisionTouchpadReader();
        // The reader takes this touchpad path, so Feed below can drive it.
        reader.CaptureForTest(touchpad);
        var row = new TouchpadMouseDevice(touchpad, @"\\?\hid#vid_06cb&pid_cd40&col01#mouse", Guid.NewGuid(), "Touchpad", 0x06CB, 0xCD40, reader);
        Assert.True(_discovery.AddRow(row));
        Slot(0, VirtualControllerType.Xbox360, row, new MappingSet
        {
            Rows = { Row(nameof(PadSetting.RightThumbAxisX), "Axis 0"), Row(nameof(PadSetting.ButtonB), "Button 2") },
        });

        // A finger travels 30 to the right with the right button held.
        reader.Feed(touchpad, [new PrecisionTouchpadReader.Contact(0, true, 100, 100)], 0);
        // The same contact 30 units to the right, with button mask 0b10.
        reader.Feed(touchpad, [new PrecisionTouchpadReader.Contact(0, true, 130, 100)], 0b10);
        _engine.Poll();

        var pad = _engine.GetOutputState(0);
        // 30 * 10 * 2.048 = 614.4, truncated to 614.
        Assert.Equal((int)(30 * 10 * 2.048f), pad.ThumbRX);
        Assert.Equal(Gamepad.B, pad.Buttons);
    }

    private sealed class StillFalcon : IFalconLink
    {
        public int DeviceCount() => 1;
        public int Open(int index) => index;
        public int GetSerialNumber(int id, out ushort serial) { serial = 0; return -1; }
        public int GetPosition(int id, ref double x, ref double y, ref double z) { Thread.Sleep(1); return 0; }
        public int SetForce(int id, double fx, double fy, double fz) => 0;
        public int EnableForce(int id, bool on) => 0;
        public int SetGravityCompensation(int id, bool on) => 0;
        public int SetMaxForce(int id, double newtons) => 0;
        public int SetStandardGravity(int id, double gravity) => 0;
        public uint ButtonMask(int id) => 0;
        public double ComFrequency(int id) => 1.0;
        public int Close(int id) => 0;
        public string LastErrorText() => "";
    }

    [Fact]
    public void A_falcon_takes_its_slots_pad_setting_while_a_slot_reads_it_and_lets_go_after()
    {
        var falcon = new FalconDevice(new StillFalcon(), 0, 0, 4321);
        Assert.True(_discovery.AddRow(falcon));
        Slot(1, VirtualControllerType.Xbox360, falcon, new MappingSet());
        // The handoff is assigned only by a poll that reads the slot.
        Assert.False(falcon.Handoff.Assigned);

        _engine.Poll();
        Assert.True(falcon.Handoff.Assigned);

        SettingsManager.UserSettings.Items[0].MapTo = -1;
        _engine.Poll();
        // Unmapping the setting and polling puts back the shared Unassigned handoff.
        Assert.Same(FalconHandoff.Unassigned, falcon.Handoff);
    }

    [Fact]
    public void Panic_stops_rumble_releases_the_keys_macros_hold_and_clears_latched_buttons()
    {
        var (_, pad) = AttachGamepad();
        var keyboard = AddKeyboard();
        Slot(0, VirtualControllerType.Xbox360, keyboard, new MappingSet { Rows = { Row(nameof(PadSetting.ButtonA), "Button 32") } });
        // The pad also goes on slot 0, so the macro's rumble reaches a device with a rumble
        // callback.
        SettingsManager.UserSettings.Items.Add(new UserSetting { InstanceGuid = pad.InstanceGuid, MapTo = 0 });
        SettingsManager.Macros.Add(new MacroData
        {
            PadIndex = 0,
            TriggerSource = MacroTriggerSource.OutputController,
            TriggerButtons = Gamepad.A,
            TriggerMode = MacroTriggerMode.OnPress,
            Actions = new[]
            {
                new ActionData { Type = MacroActionType.ToggleVcButton, ButtonFlags = Gamepad.Y },
                new ActionData { Type = MacroActionType.Rumble, RumbleStrengthLeft = 100, RumbleStrengthRight = 100 },
                new ActionData { Type = MacroActionType.KeyPress, KeyCode = 0x10, DurationMs = 60_000 },
            },
        });
        _keys.Add(32);
        _engine.Poll();
        Assert.Equal((65535, 65535), (s_rumbleLow, s_rumbleHigh));
        // The 60 s duration keeps 0x10 down, so only its press has gone out.
        Assert.Equal(new (ushort, ushort, uint)[] { (0x10, 0, 0) }, Assert.Single(_keyboardOut));
        _keys.Clear();
        _engine.Poll();
        // With 32 up, A is off, but the toggled Y stays latched.
        Assert.Equal(Gamepad.Y, _engine.GetOutputState(0).Buttons);

        // PanicQuiesce works at once, with no poll: the motors go to 0, and the held key's release
        // goes out as its own batch.
        _engine.PanicQuiesce();
        Assert.Equal((0, 0), (s_rumbleLow, s_rumbleHigh));
        Assert.Equal(new (ushort, ushort, uint)[] { (0x10, 0, 2) }, _keyboardOut[^1]);
        _engine.Poll();
        // The next poll clears the latched Y and sends no more batches.
        Assert.Equal(0, _engine.GetOutputState(0).Buttons);
        Assert.Equal(2, _keyboardOut.Count);
    }

    /// <summary>
    /// A macro on slot 0 that fires on a press of one key descriptor; Spec gives the trigger entry
    /// as the string TriggerInputs takes.
    /// </summary>
    private static MacroData OnKey(int key, params ActionData[] actions) => new()
    {
        PadIndex = 0,
        TriggerInputs = new MacroItem.TriggerInputEntry { SourceDescriptor = "Button " + key }.Spec,
        TriggerMode = MacroTriggerMode.OnPress,
        Actions = actions,
    };

    [Fact]
    public void A_mouse_button_action_holds_its_button_and_a_cursor_clamp_holds_until_let_go()
    {
        Slot(0, VirtualControllerType.Xbox360, AddKeyboard(), new MappingSet());
        var clamps = new List<ActionData?>();
        InputManager.CursorClampSink = clamps.Add;
        var clamp = new ActionData { Type = MacroActionType.MouseLimitRegion, CursorClampInsetX = 480, LatchDirection = MacroLatchDirection.On };
        // Key 65 latches mouse button 1 and sets the clamp; key 66 toggles button 1, which is then
        // held and so is let go, and lifts the clamp.
        SettingsManager.Macros.Add(OnKey(65, new ActionData { Type = MacroActionType.ToggleMouseButton, MouseButton = 1, LatchDirection = MacroLatchDirection.On }, clamp));
        SettingsManager.Macros.Add(OnKey(66, new ActionData { Type = MacroActionType.ToggleMouseButton, MouseButton = 1 },
            new ActionData { Type = MacroActionType.MouseLimitRegion, LatchDirection = MacroLatchDirection.Off }));

        _keys.Add(65);
        _engine.Poll();
        // Mouse button 1 goes through the keyboard sink as code 0x02.
        Assert.Equal(new (ushort, ushort, uint)[] { (0x02, 0, 0) }, Assert.Single(_keyboardOut));
        Assert.Same(clamp, Assert.Single(clamps));
        _keys.Add(66);
        _engine.Poll();
        Assert.Equal(new (ushort, ushort, uint)[] { (0x02, 0, 2) }, _keyboardOut[^1]);
        // null tells the sink the clamp is released.
        Assert.Equal([clamp, null], clamps);
        _engine.PanicQuiesce();
        // No clamp is held any more, so the panic sends no further release.
        Assert.Equal(2, clamps.Count);
    }

    [Fact]
    public void A_combo_break_ends_the_run_there_once_its_trigger_was_let_go()
    {
        long now = 0;
        _engine.Clock = () => now;
        Slot(0, VirtualControllerType.Xbox360, AddKeyboard(), new MappingSet());
        SettingsManager.Macros.Add(OnKey(65,
            new ActionData { Type = MacroActionType.KeyPress, KeyCode = 0x51 },
            new ActionData { Type = MacroActionType.Delay, DurationMs = 100 },
            new ActionData { Type = MacroActionType.ComboBreak },
            new ActionData { Type = MacroActionType.KeyPress, KeyCode = 0x57 }));
        // Counts the batches whose first event has this key.
        int Sent(int vk) => _keyboardOut.Count(b => b[0].Vk == vk);
        void Step(bool down, long ms)
        {
            if (down) _keys.Add(65); else _keys.Remove(65);
            now += ms;
            _engine.Poll();
        }

        // At 0, 0x51 is sent and the 100 ms delay starts; at 100, 65 is still held, so the break
        // is passed and 0x57 is sent.
        Step(true, 0); Step(true, 100);
        Assert.Equal((1, 1), (Sent(0x51), Sent(0x57)));
        // Released at 110 and pressed at 120, a new run sends 0x51; by 230 the trigger is up
        // again, so the run ends at the break without 0x57.
        Step(false, 10); Step(true, 10); Step(false, 10); Step(false, 100);
        Assert.Equal((2, 1), (Sent(0x51), Sent(0x57)));
    }

    [Fact]
    public void A_run_program_action_starts_its_program_with_its_arguments_in_its_folder()
    {
        using var folder = new SettingsTestFolder();
        string dir = folder.Folder;
        Slot(0, VirtualControllerType.Xbox360, AddKeyboard(), new MappingSet());
        SettingsManager.Macros.Add(OnKey(65, new ActionData
        {
            Type = MacroActionType.RunProgram, ProgramPath = "touch", ProgramArgs = "ran", ProgramWorkingDir = dir,
        }));
        _keys.Add(65);
        _engine.Poll();
        // The program runs off the poll, so the test waits up to 5 s for the file it makes.
        Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(dir, "ran")), 5000));
    }

    [Fact]
    public void A_trigger_rumble_action_reaches_the_trigger_motors_of_the_slots_pad()
    {
        var (handle, device) = AttachGamepad();
        Slot(0, VirtualControllerType.Xbox360, device, new MappingSet());
        SettingsManager.Macros.Add(new MacroData
        {
            PadIndex = 0, TriggerMode = MacroTriggerMode.OnPress,
            TriggerInputs = new MacroItem.TriggerInputEntry { SourceDescriptor = "Button 0" }.Spec,
            Actions = [new ActionData { Type = MacroActionType.RumbleTrigger, RumbleStrengthLeft = 100, RumbleStrengthRight = 50, RumbleHoldMs = 200 }],
        });
        s_triggerRumble = (-1, -1);
        SDL_SetJoystickVirtualButton((SDL_Joystick*)handle, 0, true);
        _engine.Poll();
        // 100 % gives 65535 and 50 % gives 32767.
        Assert.Equal((65535, 32767), s_triggerRumble);
    }

    [Fact]
    public void A_macro_rumble_holds_its_time_then_fades_out_and_stops_and_a_sticky_one_waits_for_a_stop()
    {
        long now = 1000;
        _engine.Clock = () => now;
        var (handle, device) = AttachGamepad();
        Slot(0, VirtualControllerType.Xbox360, device, new MappingSet());
        SettingsManager.Macros.Add(OnKey(0, new ActionData
        {
            Type = MacroActionType.Rumble, RumbleStrengthLeft = 100, RumbleStrengthRight = 50, RumbleHoldMs = 100, RumbleFadeMs = 100,
        }));
        SettingsManager.Macros.Add(OnKey(1, new ActionData { Type = MacroActionType.Rumble, RumbleStrengthLeft = 20, RumbleHoldMode = MacroRumbleHoldMode.Sticky }));
        SettingsManager.Macros.Add(OnKey(2, new ActionData { Type = MacroActionType.RumbleStop }));
        var seen = new List<(int, int)>();
        // Buttons are only ever pressed, never released; each OnPress macro fires on its own
        // button's press.
        foreach (var (at, button) in new (long, int)[] { (1000, 0), (1050, -1), (1150, -1), (1200, -1), (1300, 1), (9000, -1), (9010, 2) })
        {
            now = at;
            if (button >= 0) SDL_SetJoystickVirtualButton((SDL_Joystick*)handle, button, true);
            _engine.Poll();
            seen.Add((s_rumbleLow, s_rumbleHigh));
        }
        // The hold lasts until 1100, and at 1150 the fade is half done: (32768, 16384). It reaches
        // 0 at 1200. The sticky 20 % (13107) is still on at 9000, and only the stop at 9010 ends
        // it.
        Assert.Equal([(65535, 32767), (65535, 32767), (32768, 16384), (0, 0), (13107, 0), (13107, 0), (0, 0)], seen);
    }

    [Fact]
    public void An_imported_pad_button_tap_presses_its_buttons_for_its_time_or_one_poll()
    {
        long now = 0;
        _engine.Clock = () => now;
        Slot(0, VirtualControllerType.Xbox360, AddKeyboard(), new MappingSet());
        // Tap(50) holds B for 50 ms. The KeyPress with ButtonFlags X and no key code presses X for
        // one poll and sends no key.
        SettingsManager.Macros.Add(OnKey(65, ImportOutput.Pad(nameof(PadSetting.ButtonB)).Tap(50)!,
            new ActionData { Type = MacroActionType.KeyPress, ButtonFlags = Gamepad.X }));
        _keys.Add(65);
        var seen = new List<ushort>();
        foreach (long at in new long[] { 0, 10, 50 })
        {
            now = at;
            _engine.Poll();
            seen.Add(_engine.GetOutputState(0).Buttons);
        }
        // At 0 both, at 10 only B, and at 50 neither.
        Assert.Equal([(ushort)(Gamepad.B | Gamepad.X), Gamepad.B, (ushort)0], seen);
        Assert.Empty(_keyboardOut);
    }

    [Fact]
    public void Key_colours_made_on_the_pad_page_light_the_slots_keyboard_until_a_clear()
    {
        PeripheralOutputs.ResetForTest();
        PeripheralLightFeed.ResetForTest();
        try
        {
            var keyboard = AddKeyboard();
            Slot(0, VirtualControllerType.Xbox360, keyboard, new MappingSet());
            SettingsManager.Settings.DeviceSlotConfigs = [new DeviceSlotConfigData { SlotIndex = 0, DeviceGuid = keyboard.InstanceGuid, PeripheralLightingEnabled = true }];
            var path = new OutputPath(OutputFamily.HidLightingUnit, "keyboard-light");
            // Links the keyboard to a lighting path, the path W resolves below.
            PeripheralOutputs.SetLinks(new LinkTable([new DeviceLinks { Device = keyboard.InstanceGuid, Lighting = [path] }]));
            var pad = new MainViewModel().Pads[0];
            void Made(int key, MacroActionType type)
            {
                pad.NewMacroCommand.Execute(null);
                // A null device guid records the trigger as a key descriptor alone.
                pad.ApplyRecordedTriggerInput(pad.SelectedMacro!, null, "Button " + key);
                pad.AddActionCommand.Execute(null);
                pad.SelectedMacroAction!.Type = type;
                pad.SelectedActionKeyTargets!.SelectWasdCommand.Execute(null);
            }
            Made(65, MacroActionType.SetKeyColors);
            pad.SelectedActionColorHex = "FF0000";
            // Held until Cleared: the colour stays after the key goes up, until a clear action.
            pad.SelectedMacroAction!.KeyColorHold = MacroKeyColorHold.Cleared;
            Made(66, MacroActionType.ClearKeyColors);
            SettingsManager.Macros.AddRange(pad.Macros.Select(m => SettingsService.BuildMacroDataForMacro(m, 0)));
            int? W()
            {
                PeripheralLightFeed.Feed();
                Assert.True(PeripheralOutputs.TryResolveColor(path, out _, out var by));
                // The per-key colour for code 0x1A on the resolved output, or null if there is
                // none.
                return by.Keys?.Keys.TryGetValue(0x1A, out var rgb) == true ? rgb : null;
            }

            _engine.Poll();
            Assert.Null(W());
            _keys.Add(65);
            _engine.Poll();
            _keys.Clear();
            _engine.Poll();
            // The red stays after 65 is released.
            Assert.Equal(0xFF0000, W());
            _keys.Add(66);
            _engine.Poll();
            Assert.Null(W());
        }
        finally
        {
            PeripheralLightFeed.ResetForTest();
            PeripheralOutputs.ResetForTest();
        }
    }

    [Fact]
    public void A_chroma_colour_made_on_the_pad_page_is_written_to_the_Razer_mouse_in_the_pads_container_when_its_button_goes_down()
    {
        PeripheralOutputs.ResetForTest();
        PeripheralLightFeed.ResetForTest();
        LearnedKeyMaps.ResetForTest();
        // A Naga Trinity in memory, in the container of the SDL pad that feeds slot 0.
        const string path = @"\\?\hid#vid_1532&pid_0067&mi_00&col02#7&1a2b3c51&0&0001#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        var container = Guid.NewGuid();
        var mouse = new RazerDirectBackendTests.MemoryRazer { Path = path };
        // The backend opens only this path, reports one container for every path and ticks every
        // 10 ms.
        var razer = new RazerDirectBackend(open: p => p == path ? mouse : null, containerOf: _ => container, wait: _ => Thread.Sleep(1),
            guard: new RazerDirectBackendTests.OpenGuard(), setFeatureOnce: (_, _, _) => false, idleTickMs: 10);
        var collection = new HidCollectionInfo { Path = path, VendorId = 0x1532, ProductId = 0x0067, UsagePage = 0x0001, Usage = 0x02, InterfaceNumber = 0, FeatureReportLength = 91 };
        using var executor = new PeripheralExecutor(() => [razer], () => [collection], null, new VendorProgramWatch());
        var (handle, device) = AttachGamepad();
        _engine.Peripherals = executor;
        // The pad's path is in the same container, so the executor links the memory device to the
        // pad.
        _engine.ContainerOf = p => p == device.DevicePath ? container : Guid.Empty;
        Slot(0, VirtualControllerType.Xbox360, device, new MappingSet());
        var pad = new MainViewModel().Pads[0];
        pad.NewMacroCommand.Execute(null);
        pad.ApplyRecordedTriggerInput(pad.SelectedMacro!, null, "Button 0");
        pad.AddActionCommand.Execute(null);
        pad.SelectedMacroAction!.Type = pad.MacroTypeChoices.Single(c => c.Label == Strings.Instance.MacroAction_Type_SetChromaColor).Type;
        pad.SelectedActionColorHex = "2040C0";
        pad.SelectedMacroAction.LightbarHoldMs = 60000;
        SettingsManager.Macros.Add(SettingsService.BuildMacroDataForMacro(pad.SelectedMacro!, 0));
        // The frame the memory device must receive: the macro's colour painted for product 0x0067.
        var frame = RazerDirectProtocol.Paint(RazerDirectTable.Find(0x0067)!, 0x1F, [0], 0x2040C0)[0];
        bool Written() => mouse.Frames().Any(f => f.SequenceEqual(frame));
        // Polls and feeds until the condition holds or 10 s pass, since the executor runs on its
        // own thread.
        bool Pass(Func<bool> done) => TouchSenseTests.WaitFor(() => { _engine.Poll(); PeripheralLightFeed.Feed(); return done(); }, 10000);
        try
        {
            executor.Start();
            Assert.True(Pass(() => PeripheralOutputs.Links.For(device.InstanceGuid) != null), "linked");
            // The link exists, but no colour is written until the button goes down.
            Assert.False(Written());
            SDL_SetJoystickVirtualButton((SDL_Joystick*)handle, 0, true);
            Assert.True(Pass(Written), "the macro's colour");
        }
        finally
        {
            executor.Stop();
            PeripheralLightFeed.ResetForTest();
            PeripheralOutputs.ResetForTest();
        }
    }

    [Fact]
    public void A_trigger_effect_made_on_the_pad_page_holds_its_block_until_let_go_or_stopped()
    {
        Slot(0, VirtualControllerType.Xbox360, AddKeyboard(), new MappingSet());
        var pad = new MainViewModel().Pads[0];
        pad.NewMacroCommand.Execute(null);
        pad.ApplyRecordedTriggerInput(pad.SelectedMacro!, null, "Button 65");
        pad.AddActionCommand.Execute(null);
        var effect = pad.SelectedMacroAction!;
        effect.Type = MacroActionType.TriggerEffect;
        effect.TriggerEffectMode = TriggerEffectCatalog.WeaponMode;
        effect.TriggerEffectSide = MacroTriggerEffectSide.Right;
        effect.TriggerEffectHold = MacroTriggerEffectHold.Release;
        // Only the third parameter is changed; the first two keep 3 and 6, as the encoded
        // expectation shows.
        pad.SelectedActionTriggerParameters[2].Value = 5;
        SettingsManager.Macros.Add(SettingsService.BuildMacroDataForMacro(pad.SelectedMacro!, 0));
        SettingsManager.Macros.Add(OnKey(66, new ActionData { Type = MacroActionType.TriggerEffectStop, TriggerEffectSide = MacroTriggerEffectSide.Right }));
        var weapon = TriggerEffectCatalog.Encode(TriggerEffectCatalog.WeaponMode, [3, 6, 5]);
        byte[]? Right()
        {
            _engine.Poll();
            // Reads the slot's macro trigger effects at the current tick; the left side stays
            // empty.
            GameModEffects.MacroTriggersOf(0).Read(Environment.TickCount64, out var left, out var right);
            Assert.Null(left);
            return right;
        }

        _keys.Add(65);
        Assert.Equal(weapon, Right());
        _keys.Add(66);
        // The stop clears the right effect even while 65 is still held.
        Assert.Null(Right());
        _keys.Clear();
        // One poll with all keys up, so 65 can be pressed afresh.
        Right();
        _keys.Add(65);
        Assert.Equal(weapon, Right());
        _keys.Clear();
        // Release hold: letting 65 go removes the effect.
        Assert.Null(Right());
    }

    [Fact]
    public void A_disconnect_action_hands_the_devices_it_targets_to_the_disconnector()
    {
        var (_, pad) = AttachGamepad();
        var keyboard = AddKeyboard();
        Slot(0, VirtualControllerType.Xbox360, keyboard, new MappingSet());
        SettingsManager.UserSettings.Items.Add(new UserSetting { InstanceGuid = pad.InstanceGuid, MapTo = 0 });
        var dropped = new List<ISdlInputDevice>();
        InputManager.DeviceDisconnector = dropped.Add;
        SettingsManager.Macros.Add(OnKey(65, new ActionData { Type = MacroActionType.DisconnectController }));
        SettingsManager.Macros.Add(OnKey(66, new ActionData { Type = MacroActionType.DisconnectController, DisconnectTarget = MacroDisconnectTarget.SpecificDevice, DisconnectDeviceGuid = pad.InstanceGuid }));
        SettingsManager.Macros.Add(OnKey(67, new ActionData { Type = MacroActionType.DisconnectController, DisconnectTarget = MacroDisconnectTarget.TriggeringDevice }));

        _keys.Add(65);
        _engine.Poll();
        // With no target the macro hands over each device on slot 0: the keyboard first, then the
        // pad added after it.
        Assert.Equal([keyboard, pad], dropped);
        dropped.Clear();
        _keys.Add(66);
        _keys.Add(67);
        _engine.Poll();
        Assert.Equal([pad, keyboard, pad], dropped);
    }

    [Fact]
    public void Timed_triggers_fire_on_a_double_press_a_long_hold_and_repeat_until_release()
    {
        long now = 1000;
        _engine.Clock = () => now;
        var keyboard = AddKeyboard();
        Slot(0, VirtualControllerType.Xbox360, keyboard, new MappingSet
        {
            Rows = { Row(nameof(PadSetting.ButtonA), "Button 65"), Row(nameof(PadSetting.ButtonB), "Button 66") },
        });
        MacroData Key(ushort trigger, MacroTriggerMode mode, int vk, MacroRepeatMode repeat = MacroRepeatMode.Once) => new()
        {
            PadIndex = 0,
            TriggerSource = MacroTriggerSource.OutputController,
            TriggerButtons = trigger,
            TriggerMode = mode,
            TriggerHoldMs = 500,
            TriggerDoublePressMs = 300,
            RepeatMode = repeat,
            RepeatDelayMs = 100,
            Actions = new[] { new ActionData { Type = MacroActionType.KeyPress, KeyCode = vk } },
        };
        // A double press within 300 ms of output A sends 0x31.
        SettingsManager.Macros.Add(Key(Gamepad.A, MacroTriggerMode.DoublePress, 0x31));
        // Output B held 500 ms sends 0x32, then again every 100 ms until released.
        SettingsManager.Macros.Add(Key(Gamepad.B, MacroTriggerMode.HoldForMs, 0x32, MacroRepeatMode.UntilRelease));
        int Fired(int vk) => _keyboardOut.Count(b => b[0].Vk == vk);
        void Step(int key, bool down, long ms)
        {
            if (down) _keys.Add(key); else _keys.Remove(key);
            now += ms;
            _engine.Poll();
        }

        // Two presses 200 ms apart are a double press; a third 400 ms later starts again.
        Step(65, true, 0); Step(65, false, 100); Step(65, true, 100);
        // Pressed at 1000, released at 1100, pressed at 1200: 200 ms apart, within 300.
        Assert.Equal(1, Fired(0x31));
        Step(65, false, 100); Step(65, true, 400); Step(65, false, 100);
        // The press at 1700 is 500 ms after the last one, too late to pair, and it starts a new
        // count that never completes.
        Assert.Equal(1, Fired(0x31));

        // B fires once held 500 ms, then repeats every 100 ms until released.
        Step(66, true, 0); Step(66, true, 400);
        // Pressed at 1800, the key has been held 400 ms at 2200.
        Assert.Equal(0, Fired(0x32));
        Step(66, true, 100);
        // At 2300, 500 ms held, the macro fires.
        Assert.Equal(1, Fired(0x32));
        Step(66, true, 50);
        Assert.Equal(1, Fired(0x32));
        Step(66, true, 60);
        // 2350 is only 50 ms after the fire; 2410 is 110 ms after it, past the 100 ms repeat.
        Assert.Equal(2, Fired(0x32));
        Step(66, false, 200); Step(66, false, 200);
        Assert.Equal(2, Fired(0x32));
    }

    [Fact]
    public void Macro_axis_actions_scale_a_stick_on_their_layer_and_latch_an_axis_until_released()
    {
        var (handle, device) = AttachGamepad();
        var stick = (SDL_Joystick*)handle;
        Slot(0, VirtualControllerType.Xbox360, device, new MappingSet
        {
            Rows = { Row(nameof(PadSetting.LeftThumbAxisX), "Axis 0"), Row(nameof(PadSetting.ButtonA), "Button 0"), Row(nameof(PadSetting.ButtonB), "Button 1") },
            ShiftActivators = { new ShiftActivator { Descriptor = "Button 2", Mode = "Hold", LayerMask = "Aim" } },
        });
        // Always active on Base: -8192 of 32768 takes a quarter off the left stick's x, held with
        // no end.
        SettingsManager.Macros.Add(new MacroData
        {
            PadIndex = 0, LayerMask = "Base", TriggerMode = MacroTriggerMode.Always,
            Actions = new[] { new ActionData { Type = MacroActionType.AxisScale, AxisTarget = MacroAxisTarget.LeftStickX, AxisValue = -8192, DurationMs = int.MaxValue } },
        });
        MacroData OnPress(ushort trigger, params ActionData[] actions) => new()
        {
            PadIndex = 0, TriggerSource = MacroTriggerSource.OutputController, TriggerButtons = trigger,
            TriggerMode = MacroTriggerMode.OnPress, ConsumeTriggerButtons = true, Actions = actions,
        };
        SettingsManager.Macros.Add(OnPress(Gamepad.A,
            new ActionData { Type = MacroActionType.AxisSetLatched, AxisTarget = MacroAxisTarget.RightTrigger, AxisValue = 32767, LatchDirection = MacroLatchDirection.On },
            new ActionData { Type = MacroActionType.ToggleKey, KeyCode = 0x11 }));
        SettingsManager.Macros.Add(OnPress(Gamepad.B,
            new ActionData { Type = MacroActionType.AxisLatchRelease, AxisTarget = MacroAxisTarget.RightTrigger },
            new ActionData { Type = MacroActionType.ToggleKey, KeyCode = 0x11 }));

        SDL_SetJoystickVirtualAxis(stick, 0, 32767);
        _engine.Poll();
        // 32767 * 0.75 = 24575.25, read as 24575.
        Assert.Equal(24575, _engine.GetOutputState(0).ThumbLX);   // three quarters on the base layer
        SDL_SetJoystickVirtualButton(stick, 2, true);
        _engine.Poll();
        // The scale macro is tied to Base, so on Aim the stick is whole.
        Assert.Equal(32767, _engine.GetOutputState(0).ThumbLX);   // the full stick on the aim layer
        // The release is seen on the next poll, together with the press of button 0.
        SDL_SetJoystickVirtualButton(stick, 2, false);

        SDL_SetJoystickVirtualButton(stick, 0, true);
        _engine.Poll();
        SDL_SetJoystickVirtualButton(stick, 0, false);
        _engine.Poll();
        // A's press latched the trigger at full, and it stays after the release; ToggleKey sent
        // 0x11 down.
        Assert.Equal((ushort)65535, _engine.GetOutputState(0).RightTrigger);
        Assert.Equal(new (ushort, ushort, uint)[] { (0x11, 0, 0) }, _keyboardOut[^1]);
        SDL_SetJoystickVirtualButton(stick, 1, true);
        _engine.Poll();
        // B's press releases the latch and toggles 0x11 back up.
        Assert.Equal((ushort)0, _engine.GetOutputState(0).RightTrigger);
        Assert.Equal(new (ushort, ushort, uint)[] { (0x11, 0, 2) }, _keyboardOut[^1]);
    }

    [Fact]
    public void A_slot_resting_past_the_inactivity_timeout_loses_its_controller_until_it_moves()
    {
        long now = 0;
        _engine.Clock = () => now;
        // Two seconds of rest remove the slot's controller.
        _engine.InactivityDestroyTimeoutSeconds = 2;
        var inactive = new List<int>();
        _engine.SlotInactive += inactive.Add;
        var (handle, device) = AttachGamepad();
        var stick = (SDL_Joystick*)handle;
        const int south = (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH;
        Slot(0, VirtualControllerType.Xbox360, device, new MappingSet
        {
            Authoritative = true,
            Rows = { Row(nameof(PadSetting.ButtonA), "Button " + south) },
        });

        _engine.Poll();
        Assert.NotNull(_engine.GetController(0));
        now = 1999;
        _engine.Poll();
        // 1999 ms after the first poll at 0, the controller is still there.
        Assert.NotNull(_engine.GetController(0));
        now = 2000;
        _engine.Poll();
        Assert.Null(_engine.GetController(0));
        now = 5000;
        _engine.Poll();
        // By 5000, SlotInactive has been raised once, for slot 0.
        Assert.Equal([0], inactive);

        // A press brings the controller back with the press on it.
        SDL_SetJoystickVirtualButton(stick, south, true);
        now = 5001;
        _engine.Poll();
        // The press at 5001 re-creates the controller, and its first state already holds A.
        Assert.Equal(Gamepad.A, _engine.GetController(0)!.LastState.Buttons);
    }

    [Fact]
    public void Rows_with_gamepad_descriptors_read_the_device_in_sdls_gamepad_layout()
    {
        var (handle, device) = AttachGamepad();
        var stick = (SDL_Joystick*)handle;
        Slot(0, VirtualControllerType.Xbox360, device, new MappingSet
        {
            Authoritative = true,
            Rows =
            {
                Row(nameof(PadSetting.ButtonB), "Gamepad ButtonA"),
                Row(nameof(PadSetting.DPadUp), "Gamepad DPadUp"),
                Row(nameof(PadSetting.LeftThumbAxisX), "Gamepad LeftStickX"),
                Row(nameof(PadSetting.RightTrigger), "Gamepad LeftTrigger"),
                Row(nameof(PadSetting.ButtonY), "Gamepad NoSuchButton"),
            },
        });
        SDL_SetJoystickVirtualButton(stick, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, true);
        SDL_SetJoystickVirtualButton(stick, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_DPAD_UP, true);
        SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFTX, 32767);

        _engine.Poll();

        // The trigger is at rest: it reads its low end, not its centre.
        var pad = _engine.GetOutputState(0);
        Assert.Equal((Gamepad.B | Gamepad.DPadUp, (short)32767, (ushort)0), (pad.Buttons, pad.ThumbLX, pad.RightTrigger));
    }

    [Fact]
    public void A_rewasd_profiles_imported_rows_fire_on_the_slots_gamepad()
    {
        // A presses B; the left stick's x axis drives the right stick's x axis.
        const string profile = """
            {
              "schemaVersion": "3.1",
              "devices": { "virtual": { "gamepads": [ { "id": 1, "type": "360" } ] } },
              "masks": [ { "id": 1, "set": [ { "deviceId": 1, "buttonId": 1 } ] } ],
              "mappings": [
                { "condition": { "shiftId": 0, "mask": { "id": 1 } }, "macros": [ { "gamepad": { "buttonId": 2 } } ] },
                { "condition": { "shiftId": 0, "hardware": { "deviceId": 1, "stick": "left", "axis": "x" } },
                  "hardware": { "stick": "right", "axis": "x" } }
              ]
            }
            """;
        var (handle, device) = AttachGamepad();
        var stick = (SDL_Joystick*)handle;
        // The first mapping set of the translated profile goes onto slot 0 unchanged.
        Slot(0, VirtualControllerType.Xbox360, device, ForeignProfileImport.Translate(profile, "Race.rewasd").Profile!.SlotMappingSets![0]);
        SDL_SetJoystickVirtualButton(stick, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, true);
        SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFTX, -32768);

        _engine.Poll();

        var pad = _engine.GetOutputState(0);
        // -32768 on the left x comes out as -32767 on the right x, the smallest value a stick
        // gives.
        Assert.Equal((Gamepad.B, (short)-32767), (pad.Buttons, pad.ThumbRX));
    }

    /// <summary>Sends the virtual pad's gyro (degrees per second around x, y, z) or accelerometer reading and polls.</summary>
    private void Motion(nint handle, SDL_SensorType type, float x, float y, float z)
    {
        // SDL takes gyro rates in radians per second, so degrees are converted; accelerometer
        // values pass as given, in m/s².
        float scale = type == SDL_SensorType.SDL_SENSOR_GYRO ? MathF.PI / 180 : 1;
        float* data = stackalloc float[] { x * scale, y * scale, z * scale };
        Assert.True(SDL_SendJoystickVirtualSensorData((SDL_Joystick*)handle, type, 0, data, 3), SDL_GetError());
        // Each call polls, so the reading is in the state when the method returns.
        _engine.Poll();
    }

    [Fact]
    public void An_imported_gyro_row_moves_its_stick_only_while_the_pads_engage_input_and_the_gyro_macro_engage_it()
    {
        const string profile = """
            {
              "schemaVersion": "3.1",
              "config": { "appName": "Aim" },
              "devices": { "virtual": { "gamepads": [ { "id": 1, "type": "360" } ] } },
              "mappings": [
                { "condition": { "shiftId": 0, "hardware": { "deviceId": 1, "stick": "gyro", "axis": "x" } },
                  "hardware": { "stick": "right", "axis": "x" } }
              ]
            }
            """;
        var imported = ForeignProfileImport.Translate(profile, "Aim.rewasd").Profile!;
        var (handle, device) = AttachGamepad(motion: true);
        Slot(0, VirtualControllerType.Xbox360, device, imported.SlotMappingSets![0]);
        const int shoulder = (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_LEFT_SHOULDER, north = (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_NORTH;
        // The pad's engage input as the pad page records it; the north button turns the gyro round.
        var setting = SettingsManager.UserSettings.Items.Last().GetPadSetting()!;
        (setting.GyroAimEngageButton, setting.GyroAimEngageDeviceGuid) = ("Button " + shoulder, device.InstanceGuid.ToString());
        SettingsManager.Macros.Add(new MacroData
        {
            PadIndex = 0,
            TriggerInputs = ":0:Button " + north,
            Actions = new[] { new ActionData { Type = MacroActionType.SetGyroEngaged, SetGyroEngagedMode = MacroSetGyroEngagedMode.Toggle } },
        });
        short Press(int button, bool down)
        {
            SDL_SetJoystickVirtualButton((SDL_Joystick*)handle, button, down);
            _engine.Poll();
            return _engine.GetOutputState(0).ThumbRX;
        }

        // Rolling left at 92 °/s, 90 past the 2 °/s dead zone: a quarter of the stick, to the left
        // (the import turns the roll round toward a stick), only while the shoulder is held.
        Motion(handle, SDL_SensorType.SDL_SENSOR_GYRO, 0, 0, 92);
        // The same reading goes on being read at later polls; the stick moves only while the
        // engage input is held.
        Assert.Equal(0, _engine.GetOutputState(0).ThumbRX);
        Assert.Equal(-8192, Press(shoulder, true));
        // The macro turns the gyro off (from the next poll) and on again.
        Press(north, true);
        Assert.Equal(0, Press(north, false));
        Press(north, true);
        Assert.Equal(-8192, Press(north, false));
        // Gyro on again, but with the shoulder up the stick is back at 0.
        Assert.Equal(0, Press(shoulder, false));
    }

    [Fact]
    public void Gyro_reads_lose_the_dead_zone_turn_round_when_inverted_read_half_an_axis_and_lean_from_a_recentred_tilt()
    {
        var (handle, device) = AttachGamepad(motion: true);
        var halfPitch = Row(nameof(PadSetting.LeftTrigger), "Gyro Pitch");
        halfPitch.Sources[0].HalfAxis = true;
        Slot(0, VirtualControllerType.Xbox360, device, new MappingSet
        {
            Authoritative = true,
            Rows = { Row(nameof(PadSetting.RightThumbAxisX), "Gyro Yaw"), halfPitch, Row(nameof(PadSetting.LeftThumbAxisX), "Gyro Lean X") },
        });
        var setting = SettingsManager.UserSettings.Items.Last().GetPadSetting()!;
        (setting.GyroDeadZoneDegPerSec, setting.GyroInvertYaw, setting.GyroSensitivityH) = ("10", "True", "2");
        const int north = (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_NORTH;
        SettingsManager.Macros.Add(new MacroData
        {
            PadIndex = 0,
            TriggerInputs = ":0:Button " + north,
            Actions = new[] { new ActionData { Type = MacroActionType.GyroRecenter } },
        });

        // Inside the dead zone the yaw reads nothing; past it, what lies beyond it, twice over 360 °/s, turned round.
        Motion(handle, SDL_SensorType.SDL_SENSOR_GYRO, 0, 8, 0);
        Assert.Equal(0, _engine.GetOutputState(0).ThumbRX);
        // Yaw 100 minus 10 is 90, times 2 is 180 of 360, half of 32767, turned round to -16384.
        // Pitch -100 is nose down, which the half-axis row does not read.
        Motion(handle, SDL_SensorType.SDL_SENSOR_GYRO, -100, 100, 0);
        Assert.Equal((-16384, 0), (_engine.GetOutputState(0).ThumbRX, _engine.GetOutputState(0).LeftTrigger));
        // The half-axis pitch reads only nose up.
        Motion(handle, SDL_SensorType.SDL_SENSOR_GYRO, 100, 0, 0);
        // Pitch 100 minus 10 is 90 of 360, a quarter of 65535 ≈ 16384 on the trigger.
        Assert.Equal((0, 16384), (_engine.GetOutputState(0).ThumbRX, _engine.GetOutputState(0).LeftTrigger));

        // Tilted 30° to the right: two thirds of the 45° tilt range; a recentre takes that as its centre.
        Motion(handle, SDL_SensorType.SDL_SENSOR_ACCEL, -9.80665f * 0.5f, 9.80665f * MathF.Sqrt(3) / 2, 0);
        // Gravity 30° off the y axis; 30 of 45 is 0.667 of 32767 ≈ 21845.
        Assert.InRange(_engine.GetOutputState(0).ThumbLX, 21800, 21900);
        SDL_SetJoystickVirtualButton((SDL_Joystick*)handle, north, true);
        // The macro fires on the first poll, and the test reads the stick after a second.
        _engine.Poll();
        _engine.Poll();
        Assert.Equal(0, _engine.GetOutputState(0).ThumbLX);
    }
    [Fact]
    public void An_imported_dualshock_4_profile_passes_the_pads_motion_to_its_controller_and_a_stick_on_motion_adds_a_yaw_rate()
    {
        const string profile = """
            {
              "schemaVersion": "3.1",
              "config": { "appName": "Tilt" },
              "devices": {
                "hardware": [ { "id": 1, "name": "gamepad" } ],
                "virtual": { "gamepads": [ { "id": 1, "type": "ds4" } ] }
              },
              "mappings": [
                { "condition": { "shiftId": 0, "hardware": { "deviceId": 1, "stick": "left", "axis": "x" } },
                  "hardware": { "stick": "gyro", "axis": "x" } }
              ]
            }
            """;
        var imported = ForeignProfileImport.Translate(profile, "Tilt.rewasd").Profile!;
        var (handle, device) = AttachGamepad(motion: true);
        Slot(0, VirtualControllerType.DualShock4, device, imported.SlotMappingSets![0]);
        // The offset the pad page's calibration kept comes off the rates passed through.
        SettingsManager.UserSettings.Items.Last().GetPadSetting()!.GyroRealWorldCalibration = "0,2,0";
        HMGamepadState Sent() => HMaestroVirtualController.ToState(_engine.GetController(0)!.LastState);

        // The pad's gyro (°/s) and accelerometer (in G) reach the DualShock 4 controller's state.
        Motion(handle, SDL_SensorType.SDL_SENSOR_ACCEL, 0, 9.80665f, 0);
        Motion(handle, SDL_SensorType.SDL_SENSOR_GYRO, 10, 20, -30);
        var sent = Sent();
        Assert.Equal((10, 18, -30), (MathF.Round(sent.GyroDpsX), MathF.Round(sent.GyroDpsY), MathF.Round(sent.GyroDpsZ)));
        // 9.80665 m/s² on y is 1 G; the y value is rounded to 3 places.
        Assert.Equal((0, 1, 0), (sent.AccelGX, MathF.Round(sent.AccelGY, 3), sent.AccelGZ));

        // The left stick half right, imported onto the motion's x, adds half of 360 °/s to the yaw.
        SDL_SetJoystickVirtualAxis((SDL_Joystick*)handle, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFTX, 16384);
        _engine.Poll();
        // Half right adds 180 of 360 °/s: 18 + 180 = 198 on the y rate, while x stays 10.
        Assert.Equal((10, 198), (MathF.Round(Sent().GyroDpsX), MathF.Round(Sent().GyroDpsY)));
        // The pad page lists the motion rows on a slot with motion only.
        Assert.Contains("MotionRoll", InputService.GridTargets(VirtualControllerType.DualShock4, null));
        Assert.DoesNotContain("MotionRoll", InputService.GridTargets(VirtualControllerType.Xbox360, null));
    }
}
