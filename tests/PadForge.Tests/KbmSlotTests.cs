using System.Runtime.InteropServices;
using HIDMaestro;
using HIDMaestro.Device;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Services;
using SDL;
using static SDL.SDL3;

namespace PadForge.Tests;

/// <summary>
/// A keyboard-and-mouse slot: a device's inputs mapped to keys, mouse buttons and motion reach
/// the slot's virtual keyboard and mouse (on the stand-in device host), and the host's keyboard
/// LEDs come back to the engine.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed unsafe class KbmSlotTests : IDisposable
{
    private readonly List<SDL_JoystickID> _attached = new();
    private readonly DeviceDiscovery _discovery = new(new DeviceCollection());
    private readonly InputManager _engine;
    private long _now = 1000;

    public KbmSlotTests()
    {
        SettingsManager.Clear();
        StandInHost.Install();
        Assert.True(SdlEventPump.Initialize(), SDL_GetError());
        _engine = new InputManager(_discovery) { Clock = () => _now };
    }

    public void Dispose()
    {
        _engine.Dispose();
        _discovery.Dispose();
        foreach (var id in _attached) SDL_DetachVirtualJoystick(id);
        StandInHost.Uninstall();
        SettingsManager.Clear();
    }

    private (nint Stick, SdlDeviceWrapper Device) AttachGamepad()
    {
        SDL_INIT_INTERFACE(out SDL_VirtualJoystickDesc desc);
        desc.type = (ushort)SDL_JoystickType.SDL_JOYSTICK_TYPE_GAMEPAD;
        desc.naxes = 6;
        desc.nbuttons = 15;
        SDL_JoystickID id = SDL_AttachVirtualJoystick(&desc);
        Assert.True((uint)id != 0, SDL_GetError());
        _attached.Add(id);
        var device = new SdlDeviceWrapper((uint)id);
        Assert.True(_discovery.AddRow(device));
        return ((nint)SDL_GetJoystickFromID(id), device);
    }

    private static MappingRow Row(string target, string descriptor) =>
        new() { Target = target, Sources = { new MappingSource { Descriptor = descriptor } } };

    private static void Await(StandInDevice device, Func<byte[], bool> match)
    {
        var until = DateTime.UtcNow.AddSeconds(5);
        while (!device.InputReports.Any(match))
        {
            Assert.True(DateTime.UtcNow < until,
                $"never received; got {string.Join(" ", device.InputReports.Select(Convert.ToHexString))}");
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void A_button_mapped_to_a_key_on_a_kbm_slot_reaches_its_virtual_keyboard_and_the_leds_come_back()
    {
        var (handle, device) = AttachGamepad();
        var stick = (SDL_Joystick*)handle;
        const int south = (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH;
        SettingsManager.SlotCreated[0] = true;
        SettingsManager.SlotControllerTypes[0] = VirtualControllerType.KeyboardMouse;
        SettingsManager.SlotMappingSets[0] = new MappingSet
        {
            Authoritative = true,
            Rows = { Row("KbmKey65", "Button " + south), Row("KbmMouseLeft", "Button " + south), Row("KbmMouseX", "Axis 0") },
        };
        var setting = new UserSetting { InstanceGuid = device.InstanceGuid, MapTo = 0 };
        setting.SetPadSetting(new PadSetting());
        SettingsManager.UserSettings.Items.Add(setting);

        SDL_SetJoystickVirtualButton(stick, south, true);
        _engine.Poll();
        // Half a second later with the stick pushed fully right.
        SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFTX, 32767);
        _now += 500;
        _engine.Poll();

        // The keyboard's report 1: no modifiers, A (usage 0x04) in the first key slot.
        var keyboard = StandInHost.Devices.Last(d => d.Profile.Type == "keyboard" && !d.Removed);
        Await(keyboard, r => r.Length > 3 && r[0] == 0x01 && r[1] == 0x00 && r[3] == 0x04);
        // The mouse's report (no id): the left button held, then 500 pixels to the right.
        var mouse = StandInHost.Devices.Last(d => d.Profile.Type == "mouse" && !d.Removed);
        Await(mouse, r => r.Length == 7 && r[0] == 0x01 && r[1] == 0xF4 && r[2] == 0x01);

        // Caps Lock from the host comes back as the slot's keyboard LEDs.
        Assert.Null(_engine.GetKeyboardLeds(0));
        keyboard.SendOutput(0x01, [0x02]);
        Assert.Equal(HMKeyboardLeds.CapsLock, _engine.GetKeyboardLeds(0));

        // Releasing lets the key go; deleting the slot removes both devices.
        SDL_SetJoystickVirtualButton(stick, south, false);
        _engine.Poll();
        Await(keyboard, r => r.Length > 3 && r[0] == 0x01 && r.Skip(1).All(b => b == 0));
        SettingsManager.SlotCreated[0] = false;
        _engine.Poll();
        Assert.True(keyboard.Removed);
        Assert.True(mouse.Removed);
    }
}
