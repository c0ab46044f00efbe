using PadForge.Common.Input.Twitch;
using HIDMaestro.Device;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Services;
using PadForge.ViewModels;
using SDL;
using static SDL.SDL3;

namespace PadForge.Tests;

/// <summary>
/// The pad page's mapping rows through the services the main window joins: a slot is created, a
/// device assigned and a row recorded, and the slot's virtual controller follows.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed unsafe class PadPageMappingTests : IDisposable
{
    private readonly SettingsTestFolder _tmp = new();
    private readonly MainViewModel _viewModel = new();
    private readonly SettingsService _settings;
    private readonly InputService _input;
    private readonly DeviceService _devices;
    private readonly RecorderService _recorder;
    private readonly List<SDL_JoystickID> _attached = new();
    private readonly List<SdlDeviceWrapper> _opened = new();

    public PadPageMappingTests()
    {
        SettingsManager.Settings.PollingRateMs = 5;
        StandInHost.Install();
        _settings = new SettingsService(_viewModel, _tmp.File);
        _input = new InputService(_viewModel) { SweepsCommonRows = false, SettingsService = _settings };
        _devices = new DeviceService(_viewModel, _settings);
        _input.DeviceAssignments = _devices;
        _recorder = new RecorderService(_viewModel);

        // As the main window joins them: an edited source keeps the slot's own row, and an edited
        // read flag or dead zone and a finished recording are pushed into the slot's live mapping set.
        foreach (var pad in _viewModel.Pads)
        {
            var captured = pad;
            pad.Mappings.CollectionChanged += (_, e) =>
            {
                foreach (MappingItem item in e.NewItems ?? Array.Empty<MappingItem>())
                    item.PropertyChanged += (_, p) =>
                    {
                        if (p.PropertyName == nameof(MappingItem.SourceDescriptor) && !InputService.SuppressMappingEditPush && !InputService.VmMappingsStale)
                            DeviceService.KeepAuthoredRow(captured.PadIndex, captured.ActiveLayerMask, item.TargetSettingName, item.NegSettingName);
                        if (!InputService.SuppressMappingEditPush && p.PropertyName is nameof(MappingItem.IsInverted) or nameof(MappingItem.IsHalfAxis) or nameof(MappingItem.MappingDeadZone))
                            _settings.PushUiExtraSourcesIntoSlotMappingSets();
                    };
            };
        }
        _recorder.RecordingCompleted += (_, _) => _settings.PushUiExtraSourcesIntoSlotMappingSets();
    }

    public void Dispose()
    {
        _recorder.Dispose();
        _input.Dispose();
        _settings.Dispose();
        foreach (var opened in _opened) opened.Dispose();
        foreach (var id in _attached) SDL_DetachVirtualJoystick(id);
        StandInHost.Uninstall();
        _tmp.Dispose();
    }

    private (nint Stick, Guid Device) AttachGamepad(SDL_JoystickType type = SDL_JoystickType.SDL_JOYSTICK_TYPE_GAMEPAD)
    {
        Assert.True(SdlEventPump.Initialize(), SDL_GetError());
        SDL_INIT_INTERFACE(out SDL_VirtualJoystickDesc desc);
        desc.type = (ushort)type;
        desc.naxes = 6;
        desc.nbuttons = 15;
        SDL_JoystickID id = SDL_AttachVirtualJoystick(&desc);
        _attached.Add(id);
        // Held open here so the test can move it; the engine opens it again as it starts.
        var held = new SdlDeviceWrapper((uint)id);
        Assert.True(held.Open());
        _opened.Add(held);
        return ((nint)SDL_GetJoystickFromID(id), held.InstanceGuid);
    }

    [Fact]
    public void A_created_slot_given_a_device_and_recorded_on_its_page_drives_its_virtual_controller_and_a_save_keeps_what_a_row_holds()
    {
        var (handle, device) = AttachGamepad();
        var stick = (SDL_Joystick*)handle;
        _input.Start();
        int slot = _input.CreateSlot(VirtualControllerType.Xbox);
        _devices.AssignDeviceToSlot(device, slot);
        var pad = _viewModel.Pads[slot];
        InputService.RefreshMappingsToViewModel(pad);   // the pad page is shown

        // The rows are the slot's targets, showing the default map the device was given.
        Assert.Equal(22, pad.Mappings.Count);
        var buttonA = pad.Mappings[0];
        Assert.Equal((nameof(PadSetting.ButtonA), "A", "Gamepad ButtonA"), (buttonA.TargetSettingName, buttonA.TargetLabel, buttonA.SourceDescriptor));
        Assert.Equal("LeftThumbAxisXNeg", pad.Mappings.Single(m => m.TargetSettingName == nameof(PadSetting.LeftThumbAxisX)).NegSettingName);

        // Record the north face button onto A.
        _recorder.StartRecording(buttonA, slot, device);
        Thread.Sleep(100);
        SDL_SetJoystickVirtualButton(stick, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_NORTH, true);
        var row = SettingsManager.SlotMappingSets[slot].Rows.Single(r => r.Target == nameof(PadSetting.ButtonA));
        // The row's first source, and the device's own descriptor after it, read the button.
        var setting = SettingsManager.FindSettingByInstanceGuidAndSlot(device, slot)!.GetPadSetting()!;
        Assert.True(TouchSenseTests.WaitFor(() => setting.ButtonA == "Button 3"));
        Assert.Equal(("Button 3", device.ToString()), (row.Sources[0].Descriptor, row.Sources[0].DeviceGuid));
        // The wired Xbox 360 report carries A (and Y, the button's own default) in its button byte.
        bool ReportsA() => StandInHost.Devices.LastOrDefault(d => d.Profile.Id == "xbox-360-wired" && !d.Removed)
            is { } vc && vc.InputReports.Count > 0 && (vc.InputReports.Last()[10] & 0x01) != 0;
        Assert.True(TouchSenseTests.WaitFor(ReportsA));
        SDL_SetJoystickVirtualButton(stick, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_NORTH, false);
        Assert.True(TouchSenseTests.WaitFor(() => !ReportsA()));

        // A save keeps what an Incremental source holds: each press of the south button steps the right stick a tenth.
        pad.Mappings.Single(m => m.TargetSettingName == nameof(PadSetting.RightThumbAxisX)).AdditionalSources
            .Add(new MappingSourceItem { Kind = "Incremental", ParamUp = "Button 0", ParamUpDeviceGuid = device.ToString() });
        _settings.PushUiExtraSourcesIntoSlotMappingSets();
        bool Step(int atLeast)
        {
            SDL_SetJoystickVirtualButton(stick, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, true);
            bool reached = TouchSenseTests.WaitFor(() => _input.Engine!.GetOutputState(slot).ThumbRX >= atLeast);
            SDL_SetJoystickVirtualButton(stick, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, false);
            Thread.Sleep(50);
            return reached;
        }
        Assert.True(Step(3000));
        _settings.Save();
        Assert.True(Step(6000));
    }

    /// <summary>
    /// Gamepads each on a new slot of the types, the first slot's page given, as recorded there on its pad, a layer
    /// held by the left shoulder whose tab maps the south button onto B, and a keyboard menu opened by the Guide button.
    /// </summary>
    private (nint Stick, int Slot)[] DonorWithLayerAndMenu(params VirtualControllerType[] types)
    {
        var pads = types.Select(_ => AttachGamepad()).ToArray();
        var slots = types.Select(t => _input.CreateSlot(t)).ToArray();
        _input.Start();   // the first poll makes the slots' controllers in slot order
        for (int i = 0; i < pads.Length; i++) _devices.AssignDeviceToSlot(pads[i].Device, slots[i]);
        var (donorStick, donor, from) = (pads[0].Stick, pads[0].Device, slots[0]);

        var page = _viewModel.Pads[from];
        page.AddLayerCommand.Execute(null);
        InputService.RefreshMappingsToViewModel(page);   // the layer's tab is shown
        Record(() => _recorder.StartRecordingFreeform(from, page.ApplyRecordedLayerActivator),
            donorStick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_LEFT_SHOULDER, () => page.ActiveLayerActivator!.Descriptor.Length > 0);
        Record(() => _recorder.StartRecording(page.Mappings.Single(m => m.TargetSettingName == nameof(PadSetting.ButtonB)), from, donor),
            donorStick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, () => SettingsManager.SlotMappingSets[from].Rows.Any(r => r.LayerMask == "Shift1"));
        page.AddKeyboardMenuCommand.Execute(null);
        var menu = page.SelectedMenu!;
        Record(() => _recorder.StartRecordingKeyboardRow(from, _ => { }, (guid, d) => menu.TryApplyKeyboardAxis(menu.KeyboardOpensWithRow, d, guid),
            press => menu.TryApplyKeyboardPress(menu.KeyboardOpensWithRow, press)), donorStick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_GUIDE, () => menu.Entry.KeyboardOpen != null);
        return pads.Select((p, i) => (p.Stick, slots[i])).ToArray();
    }

    /// <summary>Starts a recording, then holds the pad's button until it is done.</summary>
    private static void Record(Action start, nint stick, SDL_GamepadButton button, Func<bool> done)
    {
        start();
        Thread.Sleep(100);
        Press(stick, button, true);
        Assert.True(TouchSenseTests.WaitFor(done));
        Press(stick, button, false);
    }

    private static void Press(nint stick, SDL_GamepadButton button, bool down) => SDL_SetJoystickVirtualButton((SDL_Joystick*)stick, (int)button, down);

    /// <summary>
    /// The donor's south button presses Cross on its own slot only; the target's own pad presses it on the target,
    /// Circle as well while its own left shoulder holds the layer, and its own Guide opens the menu.
    /// </summary>
    private void AssertTargetReadsItsOwnPad(nint donorStick, nint ownStick, int to)
    {
        Assert.Equal("Shift1", Assert.Single(SettingsManager.SlotMappingSets[to].ShiftActivators).LayerMask);
        bool Reports(int nth, int button) => StandInHost.Devices.Where(d => d.Profile.Id == "dualshock-4-v2" && !d.Removed).ElementAtOrDefault(nth)
            is { } vc && vc.InputReports.Count > 0 && (vc.InputReports.Last()[5] & button) != 0;
        const int cross = 0x20, circle = 0x40;
        Press(donorStick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, true);
        Assert.True(TouchSenseTests.WaitFor(() => Reports(0, cross)));
        Thread.Sleep(50);
        Assert.False(Reports(1, cross));
        Press(ownStick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, true);
        Assert.True(TouchSenseTests.WaitFor(() => Reports(1, cross)));
        Assert.False(Reports(1, circle));
        Press(ownStick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_LEFT_SHOULDER, true);
        Assert.True(TouchSenseTests.WaitFor(() => Reports(1, circle)));
        Press(ownStick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_GUIDE, true);
        Assert.True(TouchSenseTests.WaitFor(() => _input.Engine!.Osk.IsOpen(to)));
    }

    [Fact]
    public void A_slot_copied_and_pasted_onto_one_of_its_type_keeps_its_shift_layers_and_menus_and_they_read_the_targets_own_device()
    {
        var slots = DonorWithLayerAndMenu(VirtualControllerType.PlayStation, VirtualControllerType.PlayStation);
        var ((donorStick, from), (ownStick, to)) = (slots[0], slots[1]);

        // As the main window's Copy writes the clipboard and its Paste reads it.
        var copied = new PadSetting
        {
            SlotMultiSourceRows = InputService.ExtractAllRowsForSlot(from), SlotShiftActivatorsJson = InputService.BuildShiftLayerSnapshotJson(from),
            SlotMenusJson = InputService.BuildMenusSnapshotJson(from),
        };
        var pasted = PadSetting.FromJson(copied.ToJson(_viewModel.Pads[from].OutputType, InputService.SlotLayoutOf(_viewModel.Pads[from]).IsExtended), out var type, out var flag)!;
        var target = InputService.SlotLayoutOf(_viewModel.Pads[to]);
        InputService.ApplySlotRowsFromClipboard(to, pasted, type, flag, target);
        Assert.True(InputService.CopiesWhole(InputService.ClipboardSlotLayout(pasted, type, flag), target));
        InputService.ApplyShiftLayerSnapshotJson(to, pasted.SlotShiftActivatorsJson);
        InputService.ApplyMenusSnapshotJson(to, pasted.SlotMenusJson);
        AssertTargetReadsItsOwnPad(donorStick, ownStick, to);
    }

    [Fact]
    public void Copy_from_a_slot_onto_one_of_its_type_or_of_another_type_reads_the_targets_own_device()
    {
        var slots = DonorWithLayerAndMenu(VirtualControllerType.PlayStation, VirtualControllerType.PlayStation, VirtualControllerType.Xbox);
        var ((donorStick, from), (ownStick, to), (xboxStick, xbox)) = (slots[0], slots[1], slots[2]);

        // As the main window's "Copy from" takes a donor slot: whole onto a slot of its layout, translated onto another.
        var donor = InputService.SlotLayoutOf(_viewModel.Pads[from]);
        Assert.True(InputService.CopiesWhole(donor, InputService.SlotLayoutOf(_viewModel.Pads[to])));
        InputService.ReplaceSlotMappingSet(to, from, InputService.WireMoveOf(donor, InputService.SlotLayoutOf(_viewModel.Pads[to])));
        Assert.False(InputService.CopiesWhole(donor, InputService.SlotLayoutOf(_viewModel.Pads[xbox])));
        InputService.TranslateSlotMappingSet(xbox, from, donor, InputService.SlotLayoutOf(_viewModel.Pads[xbox]));
        AssertTargetReadsItsOwnPad(donorStick, ownStick, to);

        // The donor's south button, still held, leaves the Xbox slot's A off; that slot's own pad presses it.
        bool ReportsA() => StandInHost.Devices.LastOrDefault(d => d.Profile.Id == "xbox-360-wired" && !d.Removed)
            is { } vc && vc.InputReports.Count > 0 && (vc.InputReports.Last()[10] & 0x01) != 0;
        Assert.False(ReportsA());
        Press(xboxStick, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, true);
        Assert.True(TouchSenseTests.WaitFor(ReportsA));
    }

    private static PadSetting SettingOf(Guid device) =>
        SettingsManager.UserSettings.Items.Single(u => u.InstanceGuid == device).GetPadSetting()!;

    [Fact]
    public void A_device_assigned_to_a_gamepad_slot_that_maps_nothing_takes_the_default_reads()
    {
        var ((_, first), (_, second)) = (AttachGamepad(), AttachGamepad());
        var (_, stick) = AttachGamepad(SDL_JoystickType.SDL_JOYSTICK_TYPE_FLIGHT_STICK);
        _input.Start();
        int pad = _input.CreateSlot(VirtualControllerType.Xbox), keys = _input.CreateSlot(VirtualControllerType.KeyboardMouse);
        Guid keyboard = Guid.NewGuid();
        // A device that is not a gamepad takes no "Gamepad …" reads, and leaves its slot unmapped.
        int sticks = _input.CreateSlot(VirtualControllerType.Xbox);
        _devices.AssignDeviceToSlot(stick, sticks);
        Assert.False(SettingOf(stick).HasAnyMapping);
        Assert.Empty(SettingsManager.SlotMappingSets[sticks].Rows);
        _devices.AssignDeviceToSlot(first, pad);
        _devices.AssignDeviceToSlot(second, pad);
        _devices.AssignDeviceToSlot(keyboard, keys);

        Assert.Equal(("Gamepad ButtonA", "IGamepad LeftStickY"), (SettingOf(first).ButtonA, SettingOf(first).LeftThumbAxisY));
        var row = SettingsManager.SlotMappingSets[pad].Rows.Single(r => r.Target == nameof(PadSetting.ButtonA));
        Assert.Equal(first.ToString(), Assert.Single(row.Sources).DeviceGuid);
        // Once the slot maps, a further device is left as it is; a keyboard-and-mouse slot has no gamepad reads.
        Assert.False(SettingOf(second).HasAnyMapping);
        Assert.False(SettingOf(keyboard).HasAnyMapping);
        Assert.Empty(SettingsManager.SlotMappingSets[keys].Rows);

        // The Twitch chat row takes the buttons of the chat words placed on the controls.
        int chatPad = _input.CreateSlot(VirtualControllerType.Xbox);
        Guid chat = Guid.NewGuid();
        lock (SettingsManager.UserDevices.SyncRoot)
            SettingsManager.UserDevices.Items.Add(new UserDevice { InstanceGuid = chat, CapType = (int)PadDeviceType.TwitchChat });
        _devices.AssignDeviceToSlot(chat, chatPad);
        Assert.Equal(("Button " + ChatCommandRegistry.ButtonFor("a"), "Button " + ChatCommandRegistry.ButtonFor("up"), ""),
            (SettingOf(chat).ButtonA, SettingOf(chat).DPadUp, SettingOf(chat).ButtonGuide));
    }

    [Fact]
    public void A_keyboard_and_mouse_slots_key_rows_show_the_keys_names()
    {
        int keys = _input.CreateSlot(VirtualControllerType.KeyboardMouse);
        SettingsManager.SlotMappingSets[keys].Rows.AddRange(new[] { 0x41, 0x7C, 0xAD }.Select(vk => new MappingRow { Target = "KbmKey" + vk }));
        var pad = _viewModel.Pads[keys];
        InputService.RefreshMappingsToViewModel(pad);

        Assert.Equal(new[] { "A", "F13", PadForge.Resources.Strings.Strings.Instance.DevObj_ConsumerMute }, pad.Mappings.Select(m => m.TargetLabel));
    }

    [Fact]
    public void A_rows_primary_source_becomes_its_first_source_and_another_input_starts_it_afresh()
    {
        int slot = _input.CreateSlot(VirtualControllerType.Xbox);
        string device = Guid.NewGuid().ToString();
        SettingsManager.SlotMappingSets[slot].Rows.Add(new MappingRow
        {
            Target = nameof(PadSetting.LeftTrigger),
            Sources = { new() { Descriptor = "Axis 5", DeviceGuid = device, Sensitivity = 2 }, new() { Descriptor = "Button 1", DeviceGuid = device } },
        });
        var pad = _viewModel.Pads[slot];
        InputService.RefreshMappingsToViewModel(pad);
        var trigger = pad.Mappings.Single(m => m.TargetSettingName == nameof(PadSetting.LeftTrigger));
        Assert.Equal(("Axis 5", "Button 1"), (trigger.SourceDescriptor, Assert.Single(trigger.ExtraSources).Descriptor));

        // The edits reach the set as they are made: the page shown again before a save keeps them.
        trigger.IsInverted = true;
        trigger.MappingDeadZone = 10;
        InputService.RefreshMappingsToViewModel(pad);
        Assert.Equal((true, 10.0), (trigger.IsInverted, trigger.MappingDeadZone));
        var row = SettingsManager.SlotMappingSets[slot].Rows.Single();
        Assert.Equal(("Axis 5", true, 10.0, 2.0, "Button 1"),
            (row.Sources[0].Descriptor, row.Sources[0].Invert, row.Sources[0].DeadZone, row.Sources[0].Sensitivity, row.Sources[1].Descriptor));

        trigger.LoadDescriptor("HAxis 4");
        _settings.PushUiExtraSourcesIntoSlotMappingSets();
        Assert.Equal(("Axis 4", true, 1.0), (row.Sources[0].Descriptor, row.Sources[0].HalfAxis, row.Sources[0].Sensitivity));

        // On a shift layer the rows show that layer's rows, and a push leaves the base row alone.
        pad.ActiveLayerMask = "L1";
        Assert.False(trigger.HasSource);
        _settings.PushUiExtraSourcesIntoSlotMappingSets();
        Assert.Equal("Axis 4", Assert.Single(SettingsManager.SlotMappingSets[slot].Rows).Sources[0].Descriptor);
    }

    [Fact]
    public void An_extra_source_removed_on_the_pad_page_stops_pressing_its_target_at_once()
    {
        _settings.AutoSaveDelay = TimeSpan.FromMinutes(1);
        var (handle, device) = AttachGamepad();
        _input.Start();
        int slot = _input.CreateSlot(VirtualControllerType.Xbox);
        _devices.AssignDeviceToSlot(device, slot);
        var pad = _viewModel.Pads[slot];
        InputService.RefreshMappingsToViewModel(pad);   // the pad page is shown
        // B also read from the north face button ("Button 3"), as the window pushes a changed source list.
        var buttonB = pad.Mappings.Single(m => m.TargetSettingName == nameof(PadSetting.ButtonB));
        var extra = new MappingSourceItem { Kind = "Direct", Descriptor = "Button 3", DeviceGuid = device.ToString() };
        buttonB.AdditionalSources.Add(extra);
        _settings.PushEditedSources(pad, buttonB);
        SDL_SetJoystickVirtualButton((SDL_Joystick*)handle, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_NORTH, true);
        bool ReportsB() => StandInHost.Devices.LastOrDefault(d => d.Profile.Id == "xbox-360-wired" && !d.Removed)
            is { } vc && vc.InputReports.Count > 0 && (vc.InputReports.Last()[10] & 0x02) != 0;
        Assert.True(TouchSenseTests.WaitFor(ReportsB));

        // The row's Remove: the held button no longer presses B, with no save in between (the
        // auto-save waits a minute).
        buttonB.RemoveSourceCommand.Execute(extra);
        _settings.PushEditedSources(pad, buttonB);
        Assert.True(TouchSenseTests.WaitFor(() => !ReportsB()));
    }

    [Fact]
    public void The_devices_pages_slot_toggle_takes_an_assigned_device_off_its_rows_and_layers_past_its_shown_pad_page_and_a_save_and_puts_it_back()
    {
        var (handle, device) = AttachGamepad();
        var (otherHandle, other) = AttachGamepad();
        _input.Start();
        int slot = _input.CreateSlot(VirtualControllerType.Xbox);
        _devices.ToggleDeviceAssignment(device, slot);
        _devices.ToggleDeviceAssignment(other, slot);   // keeps the slot's controller while the first is off it
        var setting = SettingsManager.FindSettingByInstanceGuidAndSlot(device, slot)!;
        byte[]? Report() => StandInHost.Devices.LastOrDefault(d => d.Profile.Id == "xbox-360-wired" && !d.Removed)
            is { } vc && vc.InputReports.Count > 0 ? vc.InputReports.Last() : null;
        bool Reports(int button) => Report() is { } r && (r[10] & button) != 0;
        bool ReportsA() => Reports(0x01);
        int Hat() => Report() is { } r ? (r[11] >> 2) & 0x0F : 0;   // 1 up, 5 down, 0 centred
        const SDL_GamepadButton south = SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, west = SDL_GamepadButton.SDL_GAMEPAD_BUTTON_WEST,
            east = SDL_GamepadButton.SDL_GAMEPAD_BUTTON_EAST;

        // Recorded on the pad page: a layer held by this pad's right shoulder whose West button presses
        // DPadUp, one held by the other pad's left shoulder whose West button presses DPadDown, and
        // on the base layer B from the other pad's East button.
        var page = _viewModel.Pads[slot];
        void RecordRow(nint stick, Guid pad, SDL_GamepadButton button, string target)
        {
            Record(() => _recorder.StartRecording(page.Mappings.Single(m => m.TargetSettingName == target), slot, pad), stick, button,
                () => SettingsManager.SlotMappingSets[slot].Rows.Any(r => r.Target == target && (r.LayerMask ?? "") == page.ActiveLayerMask
                    && r.Sources.FirstOrDefault()?.DeviceGuid == pad.ToString()));
        }
        foreach (var (stick, pad, shoulder, target) in new[] { (handle, device, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_RIGHT_SHOULDER, nameof(PadSetting.DPadUp)),
            (otherHandle, other, SDL_GamepadButton.SDL_GAMEPAD_BUTTON_LEFT_SHOULDER, nameof(PadSetting.DPadDown)) })
        {
            page.AddLayerCommand.Execute(null);
            InputService.RefreshMappingsToViewModel(page);   // the layer's tab is shown
            Record(() => _recorder.StartRecordingFreeform(slot, page.ApplyRecordedLayerActivator), stick, shoulder, () => page.ActiveLayerActivator!.Descriptor.Length > 0);
            RecordRow(stick, pad, west, target);
        }
        page.ActiveLayerMask = "";
        InputService.RefreshMappingsToViewModel(page);   // the base tab is shown
        RecordRow(otherHandle, other, east, nameof(PadSetting.ButtonB));
        foreach (var button in new[] { SDL_GamepadButton.SDL_GAMEPAD_BUTTON_RIGHT_SHOULDER, west, south }) Press(handle, button, true);
        Assert.True(TouchSenseTests.WaitFor(() => ReportsA() && Hat() == 1));

        // Taken off with the slot's pad page shown, the held buttons no longer reach the slot's
        // controller on any layer, also after the save the auto-save runs.
        _devices.ToggleDeviceAssignment(device, slot);
        _settings.Save();
        Assert.Equal(-1, setting.MapTo);
        Assert.True(TouchSenseTests.WaitFor(() => !ReportsA() && Hat() == 0 && _input.IsHmVcAt(slot)));
        Thread.Sleep(50);
        Assert.Equal((false, 0, InputManager.BaseLayer), (ReportsA(), Hat(), _input.Engine!.GetActiveLayer(slot)));
        Assert.Equal("Gamepad ButtonA", setting.GetPadSetting()!.ButtonA);   // its setting stays
        // The other pad keeps its own base row and layer.
        var others = new[] { SDL_GamepadButton.SDL_GAMEPAD_BUTTON_LEFT_SHOULDER, west, east };
        foreach (var button in others) Press(otherHandle, button, true);
        Assert.True(TouchSenseTests.WaitFor(() => Reports(0x02) && Hat() == 5));
        foreach (var button in others) Press(otherHandle, button, false);

        _devices.ToggleDeviceAssignment(device, slot);
        Assert.Same(setting, SettingsManager.FindSettingByInstanceGuidAndSlot(device, slot));
        Assert.True(TouchSenseTests.WaitFor(ReportsA));
    }
}
