using System.Runtime.InteropServices;
using HIDMaestro.Device;
using PadForge.Common.Input;
using PadForge.Common.Input.OnScreenKeyboard;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Engine.Menus;
using PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.ViewModels;
using SDL;
using static SDL.SDL3;

namespace PadForge.Tests;

/// <summary>
/// The slots' on-screen keyboards as the engine hosts them: a keyboard menu's opening input on
/// the slot's pad opens it, the pad types through it into the keyboard output queue, and its
/// exit action or the overlay's Close closes it.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed unsafe class OskHostTests : IDisposable
{
    /// <summary>
    /// Win32 SendInput key flags: each typed character arrives as a down entry with
    /// KEYEVENTF_UNICODE, then an up entry that also carries KEYEVENTF_KEYUP.
    /// </summary>
    private const uint KEYEVENTF_UNICODE = 0x4, KEYEVENTF_KEYUP = 0x2;
    /// <summary>
    /// Every virtual joystick attached by a test, so Dispose can detach all of them.
    /// </summary>
    private readonly List<SDL_JoystickID> _attached = new();
    private readonly DeviceDiscovery _discovery = new(new DeviceCollection());
    private readonly InputManager _engine;
    /// <summary>
    /// All keyboard output from the engine, in order across batches, as (virtual key, scan code,
    /// flags).
    /// </summary>
    private readonly List<(ushort Vk, ushort Scan, uint Flags)> _keyboardOut = new();
    /// <summary>
    /// The sink that was installed before the test, kept so Dispose can put it back.
    /// </summary>
    private readonly Action<(ushort, ushort, uint)[]> _sink;

    public OskHostTests()
    {
        // Clearing first keeps slots, menus and user settings left by an earlier test in the
        // collection out of this one.
        SettingsManager.Clear();
        StandInHost.Install();
        // Must succeed before AttachSlotGamepad can attach virtual joysticks; SDL's error text is
        // the failure message.
        Assert.True(SdlEventPump.Initialize(), SDL_GetError());
        _engine = new InputManager(_discovery);
        _sink = InputManager.KeyboardOutputSink;
        InputManager.KeyboardOutputSink = batch => _keyboardOut.AddRange(batch);
    }

    public void Dispose()
    {
        // The sink is static, so a later test would still write into this test's list unless it is
        // restored.
        InputManager.KeyboardOutputSink = _sink;
        _engine.Dispose();
        _discovery.Dispose();
        // Joysticks are detached only after the engine and discovery are disposed.
        foreach (var id in _attached) SDL_DetachVirtualJoystick(id);
        StandInHost.Uninstall();
        SettingsManager.Clear();
    }

    /// <summary>A grid keyboard menu opened with the pad's Guide button.</summary>
    private static MenuDefinitionEntry GridMenu()
    {
        // MenuId 1 is the id that the tests pass to Open and check in ViewOf.
        var menu = new MenuDefinitionEntry { MenuId = 1, Kind = MenuKind.Keyboard, KeyboardLayout = KeyboardLayout.Grid };
        KeyboardMenuDefaults.SetOpenInput(menu, new KeyboardInput("Gamepad ButtonGuide"));
        return menu;
    }

    /// <summary>
    /// Attaches a 6-axis, 15-button virtual gamepad, adds it to discovery, and gives slot 0 an Xbox
    /// 360 controller whose set maps four SDL buttons and holds the given menu. It also adds a user
    /// setting mapping the device to slot 0, then returns the joystick pointer as nint so Tap can
    /// cast it back.
    /// </summary>
    private nint AttachSlotGamepad(MenuDefinitionEntry menu)
    {
        SDL_INIT_INTERFACE(out SDL_VirtualJoystickDesc desc);
        desc.type = (ushort)SDL_JoystickType.SDL_JOYSTICK_TYPE_GAMEPAD;
        desc.naxes = 6;
        desc.nbuttons = 15;
        SDL_JoystickID id = SDL_AttachVirtualJoystick(&desc);
        // An id of 0 means the attach failed.
        Assert.True((uint)id != 0, SDL_GetError());
        _attached.Add(id);
        var device = new SdlDeviceWrapper((uint)id);
        Assert.True(_discovery.AddRow(device));

        // Descriptors use SDL's button index, so SOUTH (0) becomes "Button 0" and GUIDE (5)
        // becomes "Button 5".
        static MappingRow Row(string target, SDL_GamepadButton button) =>
            new() { Target = target, Sources = { new MappingSource { Descriptor = "Button " + (int)button } } };
        var set = new MappingSet
        {
            Authoritative = true,
            Rows =
            {
                Row(nameof(PadSetting.ButtonA), SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH),
                Row(nameof(PadSetting.ButtonB), SDL_GamepadButton.SDL_GAMEPAD_BUTTON_EAST),
                Row(nameof(PadSetting.ButtonGuide), SDL_GamepadButton.SDL_GAMEPAD_BUTTON_GUIDE),
                Row(nameof(PadSetting.RightThumbButton), SDL_GamepadButton.SDL_GAMEPAD_BUTTON_RIGHT_STICK),
            },
            Menus = { menu },
        };
        SettingsManager.SlotCreated[0] = true;
        SettingsManager.SlotControllerTypes[0] = VirtualControllerType.Xbox360;
        SettingsManager.SlotMappingSets[0] = set;
        // MapTo = 0 assigns this device to slot 0, the slot configured above.
        var setting = new UserSetting { InstanceGuid = device.InstanceGuid, MapTo = 0 };
        setting.SetPadSetting(new PadSetting());
        SettingsManager.UserSettings.Items.Add(setting);
        return (nint)SDL_GetJoystickFromID(id);
    }

    /// <summary>Records a device button as the menu's opening input, as the main window records a keyboard row.</summary>
    private void RecordOpensWith(RecorderService recorder, MenuEditorItem menu, nint stick, SDL_GamepadButton button)
    {
        // The row is captured once, so the axis callback and the press callback both write into
        // the same opens-with row.
        var row = menu.KeyboardOpensWithRow;
        recorder.StartRecordingKeyboardRow(0, _ => { }, (guid, descriptor) => menu.TryApplyKeyboardAxis(row, descriptor, guid),
            press => menu.TryApplyKeyboardPress(row, press));
        // This poll runs before the tap, so the press lands on a later poll than the one that
        // began recording.
        _engine.Poll();
        Tap(stick, button);
    }

    /// <summary>Presses a button for one poll, then lets it go for the next.</summary>
    private void Tap(nint stick, SDL_GamepadButton button)
    {
        // The press and the release each get their own poll, so an action that fires on a press
        // edge fires exactly once.
        SDL_SetJoystickVirtualButton((SDL_Joystick*)stick, (int)button, true);
        _engine.Poll();
        SDL_SetJoystickVirtualButton((SDL_Joystick*)stick, (int)button, false);
        _engine.Poll();
    }

    [Fact]
    public void The_menus_opening_input_opens_the_keyboard_the_pad_types_through_it_and_its_exit_action_closes_it()
    {
        var entry = GridMenu();
        // GridMenu sets Guide as the opening input; clearing it here means only the recorded input
        // can open the menu.
        KeyboardMenuDefaults.SetOpenInput(entry, KeyboardInput.None);
        var stick = AttachSlotGamepad(entry);
        // The opening input recorded on the pad page: the device's Guide button.
        using var recorder = new RecorderService(new MainViewModel(), () => _engine);
        RecordOpensWith(recorder, new MenuEditorItem(entry), stick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_GUIDE);
        // An extra poll after recording shows that the recording tap itself opened nothing.
        _engine.Poll();
        Assert.False(_engine.Osk.IsOpen(0));

        Tap(stick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_GUIDE);
        Assert.True(_engine.Osk.IsOpen(0));
        // ViewOf returns both the rendered view and the menu entry that opened it.
        var (view, menu) = _engine.Osk.ViewOf(0, default, 0);
        Assert.True(view.Open);
        Assert.Equal(OskStyle.Grid, view.Style);
        Assert.Equal(1, menu!.MenuId);

        // The right stick's click turns to the symbol page; A types the focused key as its text.
        Tap(stick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_RIGHT_STICK);
        (view, _) = _engine.Osk.ViewOf(0, default, 0);
        // The focused key is read after the page turn, so the check follows whatever symbol sits
        // under focus.
        var board = view.Boards[0];
        var focused = board.Rows[board.FocusRow][board.FocusIndex].Label;
        Assert.False(string.IsNullOrEmpty(focused));
        Tap(stick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH);
        // With a virtual key of 0, the scan field carries the UTF-16 character. Take(2) compares
        // only the first key down and key up.
        Assert.Equal(new (ushort, ushort, uint)[]
        {
            (0, focused[0], KEYEVENTF_UNICODE),
            (0, focused[0], KEYEVENTF_UNICODE | KEYEVENTF_KEYUP),
        }, _keyboardOut.Take(2));

        // East is mapped to ButtonB, which the keyboard treats as its exit action.
        Tap(stick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_EAST);
        Assert.False(_engine.Osk.IsOpen(0));
        Assert.False(_engine.Osk.ViewOf(0, default, 0).View.Open);
    }

    [Fact]
    public void A_keyboard_menu_made_on_the_pad_page_opens_with_the_device_button_recorded_for_it()
    {
        var stick = AttachSlotGamepad(GridMenu());
        // The attached device and slot stay; clearing the menus leaves only the menu the page
        // adds.
        SettingsManager.SlotMappingSets[0]!.Menus.Clear();
        var pad = new PadViewModel(0);
        pad.AddKeyboardMenuCommand.Execute(null);
        var menu = pad.SelectedMenu!;
        Assert.True(menu.IsKeyboard);
        // The page's menu is the very entry stored in the slot's set, not a copy.
        Assert.Same(menu.Entry, Assert.Single(SettingsManager.SlotMappingSets[0]!.Menus));
        Assert.Equal("Menu 1", menu.Entry.Name);

        // Recorded as the main window records a keyboard row: the device's reading and its guid.
        var row = menu.KeyboardOpensWithRow;
        using var recorder = new RecorderService(new MainViewModel(), () => _engine);
        // West is button 2, which none of the slot's rows maps, so it only reaches the keyboard
        // through the recording.
        RecordOpensWith(recorder, menu, stick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_WEST);
        // The expected descriptor is "Button 2".
        Assert.Equal("Button " + (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_WEST, row.Input.Descriptor);
        Assert.False(string.IsNullOrEmpty(row.Input.DeviceGuid));
        Assert.False(_engine.Osk.IsOpen(0));

        Tap(stick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_WEST);
        Assert.True(_engine.Osk.IsOpen(0));
        Assert.Equal(menu.MenuId, _engine.Osk.ViewOf(0, default, 0).Menu!.MenuId);
    }

    [Fact]
    public void Holding_the_move_button_with_the_stick_moves_the_menus_place_and_a_touch_surface_click_types_the_key_under_the_finger()
    {
        // A standalone host whose typed output lands in Output.Typed; its second factory returns
        // null.
        var output = new Output();
        var host = new OskHost(() => output, () => null);
        var menu = GridMenu();
        var menus = new[] { menu };
        host.Open(0, 1);
        // The first tick at time 0 with nothing held lets the timed ticks that follow measure from
        // here.
        host.Tick(0, menus, Pad(), 0);
        // Back held with the left stick fully right is the move gesture.
        var moving = new Gamepad { Buttons = Gamepad.Back, ThumbLX = short.MaxValue };
        host.Tick(0, menus, moving, 100);
        // Moving across 500 ms pushes the horizontal place past 50. The vertical place stays at 50
        // because the stick's Y is 0.
        host.Tick(0, menus, moving, 600);
        Assert.True(menu.PosXPercent > 50);
        Assert.Equal(50, menu.PosYPercent);

        // A finger on the right of the first device's surface, then a press of the surface.
        var device = Guid.NewGuid();
        // A finger at 95% across and halfway down the surface.
        var touch = new CustomInputState();
        touch.TouchDown[0] = true;
        touch.TouchX[0] = 0.95f;
        touch.TouchY[0] = 0.5f;
        // The lookup returns the touch reading only for the listed device guid.
        host.Tick(0, menus, Pad(), 700, g => g == device ? touch : null, [device]);
        Assert.True(host.ViewOf(0, default, 700).View.Boards[0].FocusIndex > 0);
        // Moving focus under the finger types nothing.
        Assert.Empty(output.Typed);
        // Pressing the touchpad button on the same reading clicks the key under the finger, 16 ms
        // after the touch.
        touch.Buttons[(int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_TOUCHPAD] = true;
        host.Tick(0, menus, Pad(), 716, g => g == device ? touch : null, [device]);
        Assert.Single(output.Typed);
    }

    [Fact]
    public void The_layout_picked_on_the_pad_page_is_kept_in_the_menu_and_the_keyboard_opens_in_it()
    {
        AttachSlotGamepad(GridMenu());
        SettingsManager.SlotMappingSets[0]!.Menus.Clear();
        var pad = new PadViewModel(0);
        // Hooks the page's Open request to the engine, as the main window would, so
        // OpenMenuCommand reaches slot 0.
        pad.MenuOpenRequested += (_, m) => _engine.Osk.Open(0, m.MenuId);
        pad.AddKeyboardMenuCommand.Execute(null);
        pad.SelectedMenu!.KeyboardLayoutChoice = MenuEditorItem.KeyboardLayoutOptions.Single(o => o.Value == (int)KeyboardLayout.Wheel);

        // The page shown again reads the pick back from the menu, and the keyboard opens in it.
        pad.ReloadMenus();
        // ReloadMenus builds new items, so the single item is selected again before it is read.
        pad.SelectedMenu = Assert.Single(pad.Menus);
        Assert.Equal(KeyboardLayout.Wheel, pad.SelectedMenu.KeyboardLayout);
        pad.OpenMenuCommand.Execute(null);
        // The engine reports the open only after it polls.
        _engine.Poll();
        Assert.Equal(OskStyle.Wheel, _engine.Osk.ViewOf(0, default, 0).View.Style);
    }

    [Fact]
    public void A_menu_set_to_open_on_text_focus_opens_while_a_desktop_text_field_has_focus_and_closes_as_it_leaves()
    {
        // Slot 0 exists with no device on it; this test only needs text focus.
        SettingsManager.SlotCreated[0] = true;
        var vm = new MainViewModel();
        vm.Pads[0].AddKeyboardMenuCommand.Execute(null);
        var menu = vm.Pads[0].SelectedMenu!;
        menu.OpenOnTextFocus = true;
        // UI Automation's focus events come through the watcher's own seam.
        Action<int[], bool>? focus = null;
        using var input = new InputService(vm) { SweepsCommonRows = false };
        // The hook function stores the focus callback and returns an unsubscribe action that
        // clears it, so a non-null focus means the watcher is subscribed.
        input.TextFocusWatcher = (wanted, report) =>
            new OskTextFocusWatcher(wanted, report, () => (null!, false), changed => { focus = changed; return () => focus = null; });
        input.Start();

        Assert.True(TouchSenseTests.WaitFor(() => focus != null));
        // A report with true opens the menu, and a report with false closes it.
        focus!([1], true);
        Assert.True(TouchSenseTests.WaitFor(() => input.Engine!.Osk.IsOpen(0)));
        Assert.Equal(menu.MenuId, input.Engine!.Osk.ViewOf(0, default, 0).Menu!.MenuId);
        focus!([2], false);
        Assert.True(TouchSenseTests.WaitFor(() => !input.Engine!.Osk.IsOpen(0)));

        // A menu no longer asking for it lets go of the focus events.
        menu.OpenOnTextFocus = false;
        // Turning the option off must unsubscribe, which clears focus.
        Assert.True(TouchSenseTests.WaitFor(() => focus == null));
    }

    [Fact]
    public void A_menu_its_layer_holds_open_opens_and_closes_with_the_layers_activator_and_its_opening_input_counts_only_on_its_layer()
    {
        var stick = AttachSlotGamepad(GridMenu());
        SettingsManager.SlotMappingSets[0]!.Menus.Clear();
        var pad = new PadViewModel(0);
        pad.AddLayerCommand.Execute(null);
        using var recorder = new RecorderService(new MainViewModel(), () => _engine);
        // The next recorded press becomes the new layer's activator, so North holds Shift1.
        recorder.StartRecordingFreeform(0, pad.ApplyRecordedLayerActivator);
        _engine.Poll();
        Tap(stick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_NORTH);
        pad.AddKeyboardMenuCommand.Execute(null);
        var menu = pad.SelectedMenu!;
        menu.LayerChoice = menu.LayerOptions.Single(o => o.Value == "Shift1");
        menu.LayerHoldsOpen = true;

        // Unlike Tap, the button keeps its state across polls until it is set again.
        void Hold(SDL_GamepadButton button, bool down)
        {
            SDL_SetJoystickVirtualButton((SDL_Joystick*)stick, (int)button, down);
            _engine.Poll();
        }
        Hold(SDL_GamepadButton.SDL_GAMEPAD_BUTTON_NORTH, true);
        Assert.True(_engine.Osk.IsOpen(0));
        // With LayerHoldsOpen, releasing the activator closes the menu.
        Hold(SDL_GamepadButton.SDL_GAMEPAD_BUTTON_NORTH, false);
        Assert.False(_engine.Osk.IsOpen(0));

        // An opening input pressed off the menu's layer opens nothing.
        menu.LayerHoldsOpen = false;
        RecordOpensWith(recorder, menu, stick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_WEST);
        // West pressed on the base layer does nothing, because the menu belongs to Shift1.
        Tap(stick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_WEST);
        Assert.False(_engine.Osk.IsOpen(0));
        Hold(SDL_GamepadButton.SDL_GAMEPAD_BUTTON_NORTH, true);
        // With LayerHoldsOpen off, holding the layer alone no longer opens the menu.
        Assert.False(_engine.Osk.IsOpen(0));
        // West pressed while North holds Shift1 opens it.
        Tap(stick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_WEST);
        Assert.True(_engine.Osk.IsOpen(0));
    }

    [Fact]
    public void The_host_picked_for_the_menu_steers_the_keyboard_the_right_stick_a_finger_or_a_recorded_device_axis()
    {
        var host = new OskHost(() => new Output(), () => null);
        var menu = GridMenu();
        var editor = new MenuEditorItem(menu);
        var menus = new[] { menu };
        var device = Guid.NewGuid();
        var read = new CustomInputState();
        // 32768 is the middle of the 0–65535 range, so every axis starts at rest.
        Array.Fill(read.Axis, 32768);
        long now = 0;
        // Ticks once with the given input, then clears the finger and recentres axis 2 for a
        // second tick. Each call is therefore one steer and one release, 10 ms apart, and returns
        // the focus index.
        int Steer(Gamepad pad)
        {
            host.Tick(0, menus, pad, now += 10, g => g == device ? read : null, [device]);
            read.TouchDown[0] = false;
            read.Axis[2] = 32768;
            host.Tick(0, menus, Pad(), now += 10, g => g == device ? read : null, [device]);
            return host.ViewOf(0, default, now).View.Boards[0].FocusIndex;
        }
        host.Open(0, 1);
        host.Tick(0, menus, Pad(), now);
        int start = host.ViewOf(0, default, now).View.Boards[0].FocusIndex;

        editor.HostChoice = editor.HostOptions.Single(o => o.Label == Strings.Instance.Menu_Host_RightStick);
        // With the right stick as host, the left stick moves nothing.
        Assert.Equal(start, Steer(new Gamepad { ThumbLX = short.MaxValue }));
        Assert.Equal(start + 1, Steer(new Gamepad { ThumbRX = short.MaxValue }));
        // The view's Move binding shows the chosen host's descriptor.
        Assert.Equal("Gamepad RightStickX", host.ViewOf(0, default, now).View.Bindings[KeyboardControlAction.Move].Descriptor);

        // A finger right of the touch surface's middle steers right; it does not touch the key under it.
        editor.HostChoice = editor.HostOptions.Single(o => o.IsTouchpad);
        (read.TouchDown[0], read.TouchX[0], read.TouchY[0]) = (true, 0.95f, 0.5f);
        // The finger was set before this call, so this is the touch host's single step: start+1
        // becomes start+2.
        Assert.Equal(start + 2, Steer(Pad()));

        // A host recorded with the host input button: the device's right stick, axes 2 and 3.
        Assert.True(editor.TryApplyRecorded(MenuRecordTarget.Host, "HAxis 2"));
        Assert.Equal(editor.HostDescriptor, editor.HostChoice.Descriptor);
        // 65535 is axis 2 fully to one end, and it steers one more step right.
        read.Axis[2] = 65535;
        Assert.Equal(start + 3, Steer(Pad()));
    }

    /// <summary>
    /// Records TapKey as "scan N" and TypeText as its own text, in call order.
    /// </summary>
    private sealed class Output : IOskOutput
    {
        public readonly List<string> Typed = new();
        public void TapKey(ushort scan, OskMods mods) => Typed.Add("scan " + scan);
        public void TypeText(string text) => Typed.Add(text);
    }

    private static Gamepad Pad(ushort buttons = 0) => new() { Buttons = buttons };

    [Fact]
    public void The_overlays_commands_press_keys_on_the_slot_they_name_and_close_it()
    {
        var output = new Output();
        var host = new OskHost(() => output, () => null);
        var menus = new[] { GridMenu() };
        host.Open(0, 1);
        host.Tick(0, menus, Pad(), 0);
        // A right-thumb tap across ticks 10 and 20 turns the page before the key is read.
        host.Tick(0, menus, Pad(Gamepad.RightThumb), 10);
        host.Tick(0, menus, Pad(), 20);
        var board = host.ViewOf(0, default, 20).View.Boards[0];
        // Rows start at RowOffset, so this is the label of the key at row 1, index 2.
        var label = board.Rows[1 - board.RowOffset][2].Label;

        // A command for another slot waits for that slot and presses nothing here.
        host.Post(1, new OskCommand(OskCommandKind.ClickKey, 0, 1, 2));
        // Ticking slot 0 leaves slot 1's command queued.
        host.Tick(0, menus, Pad(), 30);
        Assert.Empty(output.Typed);

        host.Post(0, new OskCommand(OskCommandKind.ClickKey, 0, 1, 2));
        host.Tick(0, menus, Pad(), 40);
        // Clicking the key types its label as text.
        Assert.Equal([label], output.Typed);

        host.Post(0, new OskCommand(OskCommandKind.Close));
        host.Tick(0, menus, Pad(), 50);
        Assert.False(host.IsOpen(0));
    }

    [Fact]
    public void Only_a_keyboard_menus_own_opening_press_opens_it_and_a_held_opening_input_types_nothing()
    {
        var output = new Output();
        var host = new OskHost(() => output, () => null);
        var radial = new MenuDefinitionEntry { MenuId = 2, Kind = MenuKind.Radial };
        KeyboardMenuDefaults.SetOpenInput(radial, new KeyboardInput("Gamepad ButtonY"));
        var menus = new[] { radial, GridMenu() };

        // The radial menu's Y input belongs to another kind of menu, so the keyboard host ignores
        // it.
        host.Tick(0, menus, Pad(Gamepad.Y), 0);
        Assert.False(host.IsOpen(0));
        // Held from before the keyboard existed: the Guide press opens it along with A held, and
        // A only types once it is pressed again.
        host.Tick(0, menus, Pad(Gamepad.Guide | Gamepad.A | Gamepad.RightThumb), 10);
        Assert.True(host.IsOpen(0));
        // Right thumb released and A still held: nothing typed and page 0 show that neither held
        // button acted.
        host.Tick(0, menus, Pad(Gamepad.Guide | Gamepad.A), 20);
        Assert.Empty(output.Typed);
        Assert.Equal(0, host.ViewOf(0, default, 20).View.Page);
    }
}
