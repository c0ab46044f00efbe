/*
 * Exercises RecorderService against a real InputManager: a recording ends with the first input
 * that changes on a device mapped to the chosen slot. The constructor registers one keyboard row,
 * whose pressed keys are whatever _keys holds, and maps it to slot 1. The axis test adds an SDL
 * virtual gamepad whose axes it sets directly. Each test starts a recording, polls once with its
 * inputs unchanged, changes an input and polls again. It then checks the mapping, the captured
 * descriptor or the events raised.
 */
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Services;
using PadForge.ViewModels;
using SDL;
using static SDL.SDL3;

namespace PadForge.Tests;

/// <summary>Recording: the next input that moves on the slot's devices becomes the mapping's source.</summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed unsafe class RecorderServiceTests : IDisposable
{
    private readonly DeviceDiscovery _discovery = new(new DeviceCollection());
    private readonly InputManager _engine;
    private readonly RecorderService _recorder;
    private readonly HashSet<int> _keys = new();
    private readonly SdlKeyboardWrapper _keyboard;
    private readonly List<RecordingResult> _completed = new();
    private readonly List<SDL_JoystickID> _attached = new();

    public RecorderServiceTests()
    {
        // SettingsManager is static and shared across the collection, so it is cleared here and
        // again in Dispose.
        SettingsManager.Clear();
        // SDL must be initialised before a virtual joystick can be attached; SDL_GetError supplies
        // the failure message.
        Assert.True(SdlEventPump.Initialize(), SDL_GetError());
        _engine = new InputManager(_discovery);
        _recorder = new RecorderService(new MainViewModel(), () => _engine);
        _recorder.RecordingCompleted += (_, r) => _completed.Add(r);
        // _keys.Contains is the key query, so adding a code to _keys is how a test presses a key;
        // nothing here ever releases one.
        _keyboard = new SdlKeyboardWrapper(SdlKeyboardWrapper.AllKeyboardsPath, "Keyboard", _keys.Contains);
        Assert.True(_discovery.AddRow(_keyboard));
        // Slot 1 is created and the keyboard is mapped to it, so recordings on slot 1 watch this
        // keyboard.
        SettingsManager.SlotCreated[1] = true;
        SettingsManager.UserSettings.Items.Add(new UserSetting { InstanceGuid = _keyboard.InstanceGuid, MapTo = 1 });
    }

    public void Dispose()
    {
        _recorder.Dispose();
        _engine.Dispose();
        _discovery.Dispose();
        // Any virtual joysticks a test attached are detached here, so they don't outlive the test.
        foreach (var id in _attached) SDL_DetachVirtualJoystick(id);
        SettingsManager.Clear();
    }

    [Fact]
    public void The_next_pressed_input_becomes_the_mappings_source()
    {
        _keys.Add(16);   // held before the recording starts: not a capture
        var mapping = new MappingItem(nameof(PadSetting.ButtonA), "A");
        _recorder.StartRecording(mapping, 1, Guid.Empty);
        Assert.True(_recorder.IsRecording);
        Assert.True(mapping.IsRecording);
        // Two polls with only key 16 held bring no change since the start, so no result arrives.
        _engine.Poll();
        _engine.Poll();
        Assert.Empty(_completed);

        _keys.Add(65);
        _engine.Poll();

        Assert.False(_recorder.IsRecording);
        Assert.False(mapping.IsRecording);
        // The key code becomes the button number in the descriptor: key 65 gives Button 65.
        Assert.Equal("Button 65", mapping.SourceDescriptor);
        Assert.Equal(_keyboard.InstanceGuid.ToString(), mapping.PrimarySourceDeviceGuid);
        var result = Assert.Single(_completed);
        Assert.Same(mapping, result.Mapping);
        Assert.Equal(MapType.Button, result.Type);

        // Nothing more is captured once the recording ended.
        _keys.Add(66);
        // A key pressed after completion must leave the single result alone.
        _engine.Poll();
        Assert.Single(_completed);
    }

    [Fact]
    public void An_axis_is_recorded_whole_for_a_stick_or_from_its_end_and_by_the_half_it_moved_into_otherwise()
    {
        SDL_INIT_INTERFACE(out SDL_VirtualJoystickDesc desc);
        desc.type = (ushort)SDL_JoystickType.SDL_JOYSTICK_TYPE_GAMEPAD;
        desc.naxes = 6;
        desc.nbuttons = 15;
        SDL_JoystickID id = SDL_AttachVirtualJoystick(&desc);
        _attached.Add(id);
        var pad = new SdlDeviceWrapper((uint)id);
        Assert.True(_discovery.AddRow(pad));
        SDL_Joystick* stick = SDL_GetJoystickFromID(id);

        // The third argument names the negative half's setting. After Y is pushed to -32768, the
        // asserts show that the whole axis is kept as Axis 1 and marked inverted.
        var stickY = new MappingItem(nameof(PadSetting.LeftThumbAxisY), "Left Y", nameof(PadSetting.LeftThumbAxisYNeg));
        _recorder.StartRecording(stickY, 1, pad.InstanceGuid);
        _engine.Poll();
        SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFTY, -32768);
        _engine.Poll();
        Assert.Equal("Axis 1", stickY.SourceDescriptor);
        Assert.True(stickY.IsInverted);
        Assert.Equal(MapType.Analog, _completed.Single().Type);

        string? captured = null;
        _recorder.StartRecordingFreeform(1, (guid, descriptor) => captured = guid + " " + descriptor);
        _engine.Poll();
        SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_RIGHT_TRIGGER, 32767);
        _engine.Poll();
        // Right trigger moved here, but the pad isn't mapped to slot 1 yet, so the recording keeps
        // waiting.
        Assert.Null(captured);   // the slot's devices are watched, and the pad is not the slot's
        SettingsManager.UserSettings.Items.Add(new UserSetting { InstanceGuid = pad.InstanceGuid, MapTo = 1 });
        _recorder.StartRecordingFreeform(1, (guid, descriptor) => captured = guid + " " + descriptor);
        _engine.Poll();
        SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_RIGHTX, 32767);
        _engine.Poll();
        // Freeform capture reports the device guid plus a descriptor; right X pushed from rest to
        // +32767 gives HAxis 2 rather than a plain Axis descriptor.
        Assert.Equal(pad.InstanceGuid + " HAxis 2", captured);

        // No slot (a profile shortcut learned on the Profiles page): any device, an assigned one too while another is unassigned.
        SettingsManager.UserSettings.Items.Last().MapTo = -1;
        _recorder.StartRecordingFreeform(-1, (guid, descriptor) => captured = guid + " " + descriptor);
        _engine.Poll();
        _keys.Add(70);
        _engine.Poll();
        Assert.Equal(_keyboard.InstanceGuid + " Button 70", captured);
        SettingsManager.UserSettings.Items.Last().MapTo = 1;

        // A trigger rests at an end of its travel: its whole pull is the read.
        SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_RIGHT_TRIGGER, -32768);
        _engine.Poll();
        var trigger = new MappingItem(nameof(PadSetting.RightTrigger), "Right trigger");
        _recorder.StartRecording(trigger, 1, pad.InstanceGuid);
        _engine.Poll();
        SDL_SetJoystickVirtualAxis(stick, (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_RIGHT_TRIGGER, 32767);
        _engine.Poll();
        // Unlike right X, the trigger is recorded as a plain Axis 5, neither half nor inverted.
        Assert.Equal(("Axis 5", false, false), (trigger.SourceDescriptor, trigger.IsHalfAxis, trigger.IsInverted));
    }

    [Fact]
    public void A_recording_can_be_cancelled_and_times_out_without_input()
    {
        int canceled = 0, timedOut = 0;
        bool? rowDone = null;
        _recorder.RecordingCanceled += (_, _) => canceled++;
        _recorder.RecordingTimedOut += (_, _) => timedOut++;
        var mapping = new MappingItem(nameof(PadSetting.ButtonB), "B");
        _recorder.StartRecording(mapping, 1, Guid.Empty);
        // Cancelling raises RecordingCanceled once and clears the mapping's recording flag.
        _recorder.CancelRecording();
        Assert.Equal(1, canceled);
        Assert.False(mapping.IsRecording);

        // A zero Timeout makes the first Poll after the start time the recording out.
        _recorder.Timeout = TimeSpan.Zero;
        _recorder.StartRecordingKeyboardRow(1, done => rowDone = done, (_, _) => { }, _ => { });
        _engine.Poll();
        Assert.Equal(1, timedOut);
        // On timeout the keyboard-row recording passes false to its done callback, and keys
        // pressed afterwards produce no completed result.
        Assert.False(rowDone);
        Assert.False(_recorder.IsRecording);
        _keys.Add(65);
        _engine.Poll();
        Assert.Empty(_completed);
    }
}
