/*
 * Drives slot handling end to end through the services the main window wires together: an
 * InputService running the engine, a DeviceService holding device-to-slot assignments, and a
 * MainViewModel whose Dashboard, sidebar cards and pad pages are checked after each step. Each
 * test starts from cleared static settings, creates slots, and often attaches SDL virtual
 * joysticks whose native callbacks record rumble, LED and player-index output into static fields.
 * The engine works on its own thread, so most checks poll through WaitFor. PumpSdlEvents plays the
 * window's timer tick that moves engine state into the view models. Tests that attach joysticks
 * stop the engine and detach them in finally blocks so SDL and settings state do not carry into
 * the next test.
 */
using System.Buffers.Binary;
using System.IO.Hashing;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using HIDMaestro.Device;
using SDL;
using static SDL.SDL3;
using PadForge.Common.Input;
using PadForge.Common.Input.KeyboardScreens;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>
/// Slots through the services the main window uses: added, reordered, switched off, deleted and
/// saved, with the engine, the Dashboard and the sidebar following.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed unsafe class SlotTests : IDisposable
{
    /// <summary>
    /// The one view model every service here is built on; assertions read the window's state back
    /// from it.
    /// </summary>
    private readonly MainViewModel _viewModel = new();
    private readonly InputService _input;
    private readonly DeviceService _devices;

    public SlotTests()
    {
        // SettingsManager is static, so it is cleared before and after each test; the class's
        // xUnit collection keeps other settings tests from running alongside.
        SettingsManager.Clear();
        // Set before any service is built, so the engine reads a 10 ms polling rate from the
        // start.
        SettingsManager.Settings.PollingRateMs = 10;
        // StandInHost.Devices is where tests later find created controllers by profile id, read
        // their input reports and see them marked removed.
        StandInHost.Install();
        // The chat and telemetry rows follow static settings other tests change.
        _input = new InputService(_viewModel) { SweepsCommonRows = false };
        _devices = new DeviceService(_viewModel, null);
        // Links the two services so the input side reads the assignments the tests change through
        // _devices.
        _input.DeviceAssignments = _devices;
    }

    public void Dispose()
    {
        // The input service is disposed while the host is still installed; static settings are
        // then reset for the next test.
        _input.Dispose();
        StandInHost.Uninstall();
        SettingsManager.Clear();
    }

    /// <summary>
    /// Polls the condition every 5 ms for up to five seconds. It returns true as soon as the
    /// condition holds, at once if it already does, and false after the deadline, so callers wrap
    /// it in Assert.True. The condition runs on every loop, so lambdas that assign captured
    /// variables leave the last value found behind.
    /// </summary>
    private static bool WaitFor(Func<bool> condition)
    {
        var until = DateTime.UtcNow.AddSeconds(5);
        while (!condition())
        {
            if (DateTime.UtcNow > until) return false;
            Thread.Sleep(5);
        }
        return true;
    }

    /// <summary>An SDL virtual gamepad of 6 axes and 15 buttons; SDL is started first.</summary>
    private static SDL_VirtualJoystickDesc GamepadDesc()
    {
        // Initialize starts SDL; if it fails, the assertion message is SDL's last error text.
        Assert.True(SdlEventPump.Initialize(), SDL_GetError());
        // SDL_INIT_INTERFACE zeroes the descriptor and fills its version field, which SDL checks
        // on attach; the fields set afterwards build on that.
        SDL_INIT_INTERFACE(out SDL_VirtualJoystickDesc desc);
        // The axis and button indexes the tests drive (axes 0 and 4, button 0, SOUTH) fit inside
        // these 6 axes and 15 buttons.
        desc.type = (ushort)SDL_JoystickType.SDL_JOYSTICK_TYPE_GAMEPAD;
        desc.naxes = 6;
        desc.nbuttons = 15;
        return desc;
    }

    /// <summary>Starts the engine, waits for the attached joystick's row and assigns it to a new slot of the type.</summary>
    private (ISdlInputDevice Pad, int Slot) StartWithPadOnNewSlot(SDL_JoystickID id, VirtualControllerType type)
    {
        _input.Start();
        _input.RefreshDeviceList();
        ISdlInputDevice? pad = null;
        // Discovery runs on the engine thread, so this joystick's row is polled for by SDL
        // instance id; pad is set inside the lambda and is non-null once the wait succeeds.
        Assert.True(WaitFor(() => (pad = _input.Engine!.Discovery.Devices.FirstOrDefault(d => d.SdlInstanceId == (uint)id)) != null));
        // The slot is created first, then the device is assigned to it by instance GUID, so the
        // caller gets a new slot fed by this joystick.
        int slot = _input.CreateSlot(type);
        _devices.AssignDeviceToSlot(pad!.InstanceGuid, slot);
        return (pad, slot);
    }

    [Fact]
    public void Slots_are_added_swapped_and_deleted_and_the_engine_follows()
    {
        _input.Start();
        // Starting flips the running flag, the Dashboard's state key and its localized status
        // together.
        Assert.True(_viewModel.IsEngineRunning);
        Assert.Equal(("Running", Strings.Instance.Common_Running), (_viewModel.Dashboard.EngineStateKey, _viewModel.Dashboard.EngineStatus));
        // CreateSlot returns the lowest free index. Clear left every slot free, so the three calls
        // give 0, 1 and 2.
        Assert.Equal(0, _input.CreateSlot(VirtualControllerType.Xbox));
        Assert.Equal(1, _input.CreateSlot(VirtualControllerType.Xbox));
        Assert.Equal(2, _input.CreateSlot(VirtualControllerType.PlayStation));
        // A PlayStation slot gets the 'dualshock-4-v2' profile id by default.
        Assert.Equal("dualshock-4-v2", SettingsManager.SlotProfileIds[2]);
        Assert.Equal(3, _viewModel.NavControllerItems.Count);
        // Each slot's virtual controller is made on the engine thread, so the wait covers all
        // three.
        Assert.True(WaitFor(() => _input.IsHmVcAt(0) && _input.IsHmVcAt(1) && _input.IsHmVcAt(2)));
        // The sidebar's cards show their live controllers at the window's next timer tick.
        _input.PumpSdlEvents();
        // Every card must be connected, with neither the initializing flag nor the failed flag
        // set.
        Assert.All(_viewModel.NavControllerItems, n => Assert.Equal((true, false, false), (n.IsVirtualControllerConnected, n.IsInitializing, n.IsCreateFailed)));

        // Swapping exchanges the two slots' numbers; slots of different groups do not swap.
        _input.SwapSlots(0, 1);
        // Global slot numbers are 1-based. Before the swap, slot 0 was 1 and slot 1 was 2; after
        // it, slot 1 reads 1 and slot 0 reads 2.
        Assert.Equal((1, 2), (SettingsManager.SlotOrders.GetGlobalSlotNumber(1), SettingsManager.SlotOrders.GetGlobalSlotNumber(0)));
        // Slot 2 is in the PlayStation group, not the Xbox one, so nothing changes and it keeps
        // number 3 after the two Xbox slots.
        _input.SwapSlots(0, 2);
        Assert.Equal(3, SettingsManager.SlotOrders.GetGlobalSlotNumber(2));

        // A slot switched off loses its virtual controller, and gets it back when switched on.
        _devices.SetSlotEnabled(1, false);
        // Switching a slot off or on shows only through the engine thread, so both directions are
        // waited for.
        Assert.True(WaitFor(() => !_input.IsHmVcAt(1)));
        _devices.SetSlotEnabled(1, true);
        Assert.True(WaitFor(() => _input.IsHmVcAt(1)));

        // Deleting: the slot, its place, its assignments and its macros go, and so does its device.
        _devices.AssignDeviceToSlot(Guid.NewGuid(), 0);
        SettingsManager.Macros.Add(new MacroData { PadIndex = 0 });
        // The device is picked before the delete; afterwards the check is only that some device in
        // the host was marked removed.
        var device = StandInHost.Devices.Last(d => d.Profile.Id == "xbox-360-wired" && !d.Removed);
        // DeleteSlot clears settings and returns what the input side needs; OnSlotDeleted then
        // updates the engine and view models with it, in that order.
        var info = _devices.DeleteSlot(0);
        _input.OnSlotDeleted(0, info.Type, info.OldGroupPosition, true);
        // OldGroupPosition is 0-based. After the swap the Xbox order was [1, 0], so slot 0 was at
        // position 1.
        Assert.Equal(new SlotDeletionInfo(VirtualControllerType.Xbox, 1), info);
        Assert.False(SettingsManager.SlotCreated[0]);
        // Slot 0's assignment was the only one, so no user settings remain.
        Assert.Empty(SettingsManager.UserSettings.Items);
        Assert.Empty(SettingsManager.Macros);
        // Only slot 1 is left in the Xbox order.
        Assert.Equal(new[] { 1 }, SettingsManager.SlotOrders.GetOrderFor(VirtualControllerType.Xbox));
        Assert.Equal(2, _viewModel.NavControllerItems.Count);
        // The virtual controller goes on the engine thread, so its removal is waited for.
        Assert.True(WaitFor(() => !_input.IsHmVcAt(0)));
        Assert.Contains(StandInHost.Devices, d => d.Removed);

        // The freed place is the next slot's.
        Assert.Equal(0, _input.CreateSlot(VirtualControllerType.Nintendo));

        // Stopping clears the running state and the Dashboard text at once.
        _input.Stop();
        Assert.False(_viewModel.IsEngineRunning);
        Assert.Equal(("Stopped", Strings.Instance.Common_Stopped), (_viewModel.Dashboard.EngineStateKey, _viewModel.Dashboard.EngineStatus));
        Assert.False(_input.IsHmVcAt(1));
        // One tick after the stop, no card may still show connected or initializing.
        _input.PumpSdlEvents();
        Assert.DoesNotContain(_viewModel.NavControllerItems, n => n.IsVirtualControllerConnected || n.IsInitializing);
    }

    [Fact]
    public void A_saved_slot_comes_back_as_it_was_and_a_deleted_slots_macros_stay_gone()
    {
        // A temporary settings file. The first SettingsService writes it, and a second one on a
        // fresh view model reads it back as after a restart.
        using var folder = new SettingsTestFolder();
        using (var settings = new SettingsService(_viewModel, folder.File))
        {
            settings.Initialize();
            // With the settings service attached, the created slots and pad edits are what Save
            // writes.
            _input.SettingsService = settings;
            _input.CreateSlot(VirtualControllerType.PlayStation);
            _input.CreateSlot(VirtualControllerType.MIDI);
            // Pads is indexed by slot, so Pads[1] is the MIDI slot created second.
            _viewModel.Pads[1].MidiConfig.PortName = "Synth";
            _viewModel.Pads[0].Macros.Add(new MacroItem { Name = "Turbo" });
            settings.Save();
        }

        // After a restart each pad shows its slot's type, profile and MIDI port.
        var restarted = new MainViewModel();
        using var again = new SettingsService(restarted, folder.File);
        again.Initialize();
        Assert.Equal((VirtualControllerType.PlayStation, "dualshock-4-v2"), (restarted.Pads[0].OutputType, restarted.Pads[0].ProfileId));
        Assert.Equal((VirtualControllerType.MIDI, "Synth"), (restarted.Pads[1].OutputType, restarted.Pads[1].MidiConfig.PortName));
        // The macro added on slot 0's page comes back as that pad's only macro.
        Assert.Equal("Turbo", Assert.Single(restarted.Pads[0].Macros).Name);

        // A deleted slot's macros are not saved back from its pad.
        new DeviceService(restarted, again).DeleteSlot(0);
        again.Save();
        // Saving afterwards must not copy the pad's macros back: both the stored list and the
        // pad's own list end empty.
        Assert.Empty(SettingsManager.Macros);
        Assert.Empty(restarted.Pads[0].Macros);
    }

    /// <summary>A MIDI API with one output port, "Synth", that keeps what it was sent.</summary>
    private sealed class SynthBackend : IMidiBackend, IMidiOutputPort
    {
        /// <summary>
        /// The engine's MIDI path adds to this list while the test thread reads it, so every access
        /// locks it.
        /// </summary>
        public readonly List<uint> Sent = new();
        /// <summary>
        /// Dispose may set this from another thread; volatile lets the polling test see the change.
        /// </summary>
        public volatile bool Closed;
        public IMidiInputSession CreateInputSession(string name) => null!;
        public List<(string DeviceId, string Name)> EnumerateNormalEndpoints() => [];
        /// <summary>
        /// Only the name 'Synth' opens a port, and that port is this same object; any other name
        /// gives null.
        /// </summary>
        public IMidiOutputPort? OpenOutput(string name) => name == "Synth" ? this : null;
        public void Send(uint word) { lock (Sent) Sent.Add(word); }
        public void Dispose() => Closed = true;
        /// <summary>
        /// Compares with the exact packed word MidiUmp.Midi1Word builds for the status and the two
        /// data bytes, with 0 as its second argument.
        /// </summary>
        public bool Got(Midi1Status status, int data1, int data2) { lock (Sent) return Sent.Contains(MidiUmp.Midi1Word(status, 0, data1, data2)); }
    }

    [Fact]
    public void A_midi_slot_sends_the_rows_recorded_on_its_page_on_the_port_it_picks_and_its_card_shows_whether_it_opened()
    {
        var synth = new SynthBackend();
        // The MIDI service's static state is reset and its backend factory pointed at the synth;
        // finally restores the platform factory.
        MidiVirtualController.ResetForTest();
        MidiVirtualController.BackendFactory = () => synth;
        var desc = GamepadDesc();
        SDL_JoystickID id = SDL_AttachVirtualJoystick(&desc);
        using var folder = new SettingsTestFolder();
        using var settings = new SettingsService(_viewModel, folder.File);
        using var recorder = new RecorderService(_viewModel);
        try
        {
            // Engine started, with the virtual gamepad assigned to a new MIDI slot.
            var (device, slot) = StartWithPadOnNewSlot(id, VirtualControllerType.MIDI);
            // As the main window joins them: a finished recording is pushed into the slot's set.
            recorder.RecordingCompleted += (_, _) => settings.PushUiExtraSourcesIntoSlotMappingSets();
            var page = _viewModel.Pads[slot];
            // Builds the page's mapping rows for the MIDI slot, as showing the page does.
            InputService.RefreshMappingsToViewModel(page);   // the pad page is shown
            Assert.Equal(23 + 1 + 128, page.Mappings.Count);
            // Note rows take their label from the localized format with the note number, 60 for
            // MidiNote60.
            Assert.Equal(string.Format(Strings.Instance.Mapping_MidiNote_Format, 60), page.Mappings.Single(m => m.TargetSettingName == "MidiNote60").TargetLabel);
            var stick = SDL_GetJoystickFromID(id);
            // Starts recording on the target's row and waits 100 ms so the move comes after
            // recording has begun. It then waits until the slot's mapping set holds a row for that
            // target and returns the page row.
            MappingItem Record(string target, Action move)
            {
                var row = page.Mappings.Single(m => m.TargetSettingName == target);
                recorder.StartRecording(row, slot, device.InstanceGuid);
                Thread.Sleep(100);
                move();
                Assert.True(WaitFor(() => SettingsManager.SlotMappingSets[slot].Rows.Any(r => r.Target == target)));
                return row;
            }
            // Pressing button 0 is recorded onto note 60.
            Record("MidiNote60", () => SDL_SetJoystickVirtualButton(stick, 0, true));
            // Axis 4 pushed to its maximum is recorded onto controller 7.
            Record("MidiCc7", () => SDL_SetJoystickVirtualAxis(stick, 4, 32767));
            // The pitch bend records the whole axis, as a stick does.
            var bend = Record("MidiPitchBend", () => SDL_SetJoystickVirtualAxis(stick, 0, 32767));
            // The recorded source is the whole axis, 'Axis 0', with IsHalfAxis false.
            Assert.Equal(("Axis 0", false), (bend.SourceDescriptor, bend.IsHalfAxis));

            // With no port picked the card shows the failure and the status line says why.
            var card = Assert.Single(_viewModel.NavControllerItems);
            // The card's failure is published only on a tick, so each poll pumps SDL events first.
            Assert.True(WaitFor(() => { _input.PumpSdlEvents(); return card.IsCreateFailed; }));
            // The status line carries the card's slot number through the localized format.
            Assert.Equal(string.Format(Strings.Instance.Status_MidiPortNotPicked_Format, card.SlotNumber), _viewModel.StatusText);

            // Once the port is picked, the slot opens 'Synth' and the inputs still held reach it:
            // note 60 on at velocity 127, controller 7 at 127, and pitch bend at its top, 0x3FFF
            // split into the two 7-bit bytes 0x7F and 0x7F.
            page.MidiConfig.PortName = "Synth";
            Assert.True(WaitFor(() => synth.Got(Midi1Status.NoteOn, 60, 127) && synth.Got(Midi1Status.ControlChange, 7, 127)
                && synth.Got(Midi1Status.PitchBend, 0x7F, 0x7F)));
            _input.PumpSdlEvents();
            // After a tick the card shows connected and no longer failed.
            Assert.Equal((true, false), (card.IsVirtualControllerConnected, card.IsCreateFailed));

            SDL_SetJoystickVirtualButton(stick, 0, false);
            // Releasing button 0 sends note 60 off with velocity 0.
            Assert.True(WaitFor(() => synth.Got(Midi1Status.NoteOff, 60, 0)));
            _devices.DeleteSlot(slot);
            // Deleting the slot closes its port, which ends in the synth's Dispose.
            Assert.True(WaitFor(() => synth.Closed));
        }
        finally
        {
            _input.Stop();
            // Detached after the stop so the engine no longer polls the joystick.
            SDL_DetachVirtualJoystick(id);
            MidiVirtualController.ResetForTest();
            MidiVirtualController.BackendFactory = () => OperatingSystem.IsWindows() ? new MidiBackendLegacy() : null;
        }
    }

    [Fact]
    public void A_slot_is_retyped_to_midi_only_once_the_window_finds_the_midi_service()
    {
        MidiVirtualController.ResetForTest();
        // With a factory that returns null, the MIDI service reports itself unavailable.
        MidiVirtualController.BackendFactory = () => null;
        try
        {
            int slot = _input.CreateSlot(VirtualControllerType.Xbox);
            // No MIDI API: the window's status refresh leaves the popups' MIDI rows off and the retype is refused.
            Assert.False(MidiVirtualController.IsAvailable());
            // RefreshMidiStatus returns the availability it finds; false leaves the MIDI rows off.
            Assert.False(_input.RefreshMidiStatus());
            // The retype is refused, so the pad keeps its Xbox type.
            _input.ChangeSlotType(slot, VirtualControllerType.MIDI);
            Assert.Equal(VirtualControllerType.Xbox, _viewModel.Pads[slot].OutputType);

            // After the service restart and a factory that gives a working backend, availability
            // is checked again and now holds.
            MidiVirtualController.RestartService("test", false);
            MidiVirtualController.BackendFactory = () => new SynthBackend();
            Assert.True(MidiVirtualController.IsAvailable());
            // The same refresh now returns true and sets the settings page's IsMidiAvailable.
            Assert.True(_input.RefreshMidiStatus());
            Assert.True(_viewModel.Settings.IsMidiAvailable);
            _input.ChangeSlotType(slot, VirtualControllerType.MIDI);
            // This time the retype goes through and is stored in SlotControllerTypes.
            Assert.Equal(VirtualControllerType.MIDI, SettingsManager.SlotControllerTypes[slot]);
        }
        finally
        {
            MidiVirtualController.ResetForTest();
            MidiVirtualController.BackendFactory = () => OperatingSystem.IsWindows() ? new MidiBackendLegacy() : null;
        }
    }

    [Fact]
    public void A_retyped_slot_shows_its_new_types_profile()
    {
        int slot = _input.CreateSlot(VirtualControllerType.Xbox);
        _input.ChangeSlotType(slot, VirtualControllerType.PlayStation);
        var pad = _viewModel.Pads[slot];
        // Retyping also switches the pad's profile to the new type's default, 'dualshock-4-v2',
        // and stores it for the slot.
        Assert.Equal((VirtualControllerType.PlayStation, "dualshock-4-v2"), (pad.OutputType, pad.ProfileId));
        Assert.Equal(pad.ProfileId, SettingsManager.SlotProfileIds[slot]);
    }

    [Fact]
    public void A_slots_card_counts_the_devices_the_devices_page_assigns_and_takes_off()
    {
        // As the main window joins them.
        _devices.DeviceAssignmentChanged += (_, _) => _input.RefreshAfterDeviceAssignmentChange();
        int slot = _input.CreateSlot(VirtualControllerType.Xbox);
        var card = Assert.Single(_viewModel.NavControllerItems);
        var device = Guid.NewGuid();
        // ToggleDeviceAssignment adds the device when it is absent and removes it when present, so
        // the count goes to 1, then back to 0. The GUID needs no real device behind it.
        _devices.ToggleDeviceAssignment(device, slot);
        Assert.Equal(1, card.MappedDeviceCount);
        _devices.ToggleDeviceAssignment(device, slot);
        Assert.Equal(0, card.MappedDeviceCount);
    }

    [Fact]
    public void A_reload_takes_a_slot_the_file_does_not_hold_off_the_sidebar_and_the_devices_page()
    {
        using var folder = new SettingsTestFolder();
        using var settings = new SettingsService(_viewModel, folder.File);
        settings.Initialize();
        _input.SettingsService = settings;
        _input.CreateSlot(VirtualControllerType.Xbox);
        // Slot 0 is saved to the file; the second slot exists only in memory when Reload rereads
        // it.
        settings.Save();
        int unsaved = _input.CreateSlot(VirtualControllerType.Xbox);
        // The slot buttons are built while the unsaved slot exists, so the reload has to clear its
        // IsCreated.
        _viewModel.Devices.RefreshSlotButtons();   // as the add popup does
        settings.Reload();
        // After the reload only slot 0, the saved one, has a card.
        Assert.Equal(new[] { 0 }, _viewModel.NavControllerItems.Select(n => n.PadIndex));
        Assert.False(_viewModel.Devices.SlotButtons[unsaved].IsCreated);
    }

    [Fact]
    public void Moving_a_slot_takes_the_other_slots_place_in_its_group()
    {
        // Three Xbox slots, 0, 1 and 2, in group order [0, 1, 2].
        foreach (var _ in Enumerable.Range(0, 3)) _input.CreateSlot(VirtualControllerType.Xbox);
        // Slot 2 takes slot 0's place and the others shift back: [0, 1, 2] becomes [2, 0, 1].
        _input.MoveSlot(2, 0);
        Assert.Equal(new[] { 2, 0, 1 }, SettingsManager.SlotOrders.GetOrderFor(VirtualControllerType.Xbox));
        // Slot 2 takes slot 1's place in [2, 0, 1], which gives [0, 1, 2].
        _input.MoveSlot(2, 1);
        Assert.Equal(new[] { 0, 1, 2 }, SettingsManager.SlotOrders.GetOrderFor(VirtualControllerType.Xbox));
    }

    [Fact]
    public void Only_one_vr_slot_is_created_and_a_full_table_creates_none()
    {
        // The first VR slot takes index 0, and a second VR slot is refused with -1.
        Assert.Equal(0, _input.CreateSlot(VirtualControllerType.VR));
        Assert.Equal(-1, _input.CreateSlot(VirtualControllerType.VR));
        // Xbox slots fill every remaining index up to MaxSlots; one more is refused with -1.
        for (int i = 1; i < SettingsManager.MaxSlots; i++) Assert.Equal(i, _input.CreateSlot(VirtualControllerType.Xbox));
        Assert.Equal(-1, _input.CreateSlot(VirtualControllerType.Xbox));
    }

    [Fact]
    public void Loading_a_profile_keeps_the_default_settings_to_return_to()
    {
        _input.CreateSlot(VirtualControllerType.PlayStation);
        _devices.AssignDeviceToSlot(Guid.NewGuid(), 0);
        // Executable paths are separated by '|'; FormatExePaths shows only the file names, joined
        // by ', '.
        var profile = _input.CreateEmptyProfile("Racing", @"C:\Games\race.exe|D:\kart.exe", 0);
        Assert.Equal("race.exe, kart.exe", InputService.FormatExePaths(profile.ExecutableNames));

        // The returned profile is edited before loading so that slot 3 is created as a Nintendo
        // slot.
        profile.SlotCreated![3] = true;
        profile.SlotControllerTypes![3] = (int)VirtualControllerType.Nintendo;
        // Loading replaces the slot table: slot 0 and its assignment go, and slot 3 becomes a
        // Nintendo slot with the 'switch-pro' default profile.
        _input.LoadProfile(profile.Id);
        Assert.Equal(profile.Id, SettingsManager.ActiveProfileId);
        Assert.False(SettingsManager.SlotCreated[0]);
        Assert.Empty(SettingsManager.UserSettings.Items);
        Assert.Equal(new[] { 3 }, SettingsManager.SlotOrders.GetOrderFor(VirtualControllerType.Nintendo));
        Assert.Equal((VirtualControllerType.Nintendo, "switch-pro"), (_viewModel.Pads[3].OutputType, _viewModel.Pads[3].ProfileId));

        // LoadProfile kept the state from before the load as a snapshot, in which slot 0 is still
        // created.
        var snapshot = SettingsManager.PendingDefaultSnapshot!;
        Assert.True(snapshot.SlotCreated![0]);
        // Applying that snapshot restores PlayStation slot 0, its one assignment with a pad
        // setting, and its place in the PlayStation order.
        InputService.ApplyProfile(snapshot);
        Assert.True(SettingsManager.SlotCreated[0]);
        Assert.Equal(VirtualControllerType.PlayStation, SettingsManager.SlotControllerTypes[0]);
        Assert.Equal(0, Assert.Single(SettingsManager.UserSettings.Items).MapTo);
        Assert.NotNull(SettingsManager.UserSettings.Items[0].GetPadSetting());
        Assert.Equal(new[] { 0 }, SettingsManager.SlotOrders.GetOrderFor(VirtualControllerType.PlayStation));
    }

    /// <summary>
    /// The native callbacks fill these. As UnmanagedCallersOnly methods they must be static and
    /// cannot capture variables. -1 lies outside the ushort range, so an untouched value differs
    /// from any motor level.
    /// </summary>
    private static int s_low = -1, s_high = -1, s_leftTrigger = -1, s_rightTrigger = -1;

    /// <summary>
    /// Handed to SDL as the virtual joystick's rumble callback; records the low- and high-frequency
    /// motor levels and reports success.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    private static SDLBool OnRumble(nint userdata, ushort low, ushort high)
    {
        (s_low, s_high) = (low, high);
        return true;
    }

    /// <summary>
    /// The trigger-rumble callback; records the left and right trigger motor levels and reports
    /// success.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    private static SDLBool OnTriggers(nint userdata, ushort left, ushort right)
    {
        (s_leftTrigger, s_rightTrigger) = (left, right);
        return true;
    }

    [Fact]
    public void A_new_device_is_offered_on_the_next_pad_page_shown_and_the_offer_taken_assigns_it()
    {
        // Turns on offering a newly found device for assignment.
        _viewModel.Settings.AssignOfferNewDevice = true;
        _input.Start();
        int slot = _input.CreateSlot(VirtualControllerType.Xbox);
        var page = _viewModel.Pads[slot];
        // As the main window joins them: a taken offer assigns the device to the page's slot.
        page.AssignOfferAccepted += (_, guid) => _devices.AssignDeviceToSlot(guid, page.PadIndex);
        _input.PumpSdlEvents();   // the devices known before the new one
        var desc = GamepadDesc();
        SDL_JoystickID id = SDL_AttachVirtualJoystick(&desc);
        try
        {
            _input.RefreshDeviceList();
            ISdlInputDevice? pad = null;
            // Waits until the engine has found the joystick and the devices page lists its row,
            // ticking on each poll so the row can appear.
            Assert.True(WaitFor(() => { _input.PumpSdlEvents(); return (pad = _input.Engine!.Discovery.Devices.FirstOrDefault(d => d.SdlInstanceId == (uint)id)) != null
                && _viewModel.Devices.Devices.Any(r => r.InstanceGuid == pad.InstanceGuid); }));
            Assert.Null(page.AssignOfferDeviceGuid);   // the Dashboard shows: the offer waits

            // Nav tags are 1-based, so slot 0's page is 'Pad1'.
            _viewModel.SelectedNavTag = "Pad" + (slot + 1);
            // With that page selected, the pending offer moves to it.
            _input.ReEvaluateAssignOffersForNav();
            Assert.Equal(pad!.InstanceGuid, page.AssignOfferDeviceGuid);
            // Accepting raises AssignOfferAccepted, whose handler above assigns the device; after
            // a tick it is the page's only mapped device.
            page.AcceptAssignOfferCommand.Execute(null);
            _input.PumpSdlEvents();
            Assert.Equal(pad.InstanceGuid, Assert.Single(page.MappedDevices).InstanceGuid);
            // Once the device is assigned, it is no longer offered.
            _input.ReEvaluateAssignOffersForNav();
            Assert.Null(page.AssignOfferDeviceGuid);
        }
        finally
        {
            _input.Stop();
            SDL_DetachVirtualJoystick(id);
        }
    }

    [Fact]
    public void A_gyro_at_rest_is_calibrated_on_the_pad_page_or_by_itself_after_the_quiet_time_and_reads_without_its_drift()
    {
        var desc = GamepadDesc();
        // One gyro at 250 Hz; desc.sensors points at this local, which stays alive through the
        // attach.
        var gyro = new SDL_VirtualJoystickSensorDesc { type = SDL_SensorType.SDL_SENSOR_GYRO, rate = 250 };
        desc.nsensors = 1;
        desc.sensors = &gyro;
        SDL_JoystickID id = SDL_AttachVirtualJoystick(&desc);
        // Sends a yaw rate, given in degrees per second, as SDL's radians per second on the gyro's
        // second component, then ticks so the engine reads it.
        void Yaw(float degPerSec)
        {
            float* data = stackalloc float[] { 0, degPerSec * MathF.PI / 180, 0 };
            SDL_SendJoystickVirtualSensorData(SDL_GetJoystickFromID(id), SDL_SensorType.SDL_SENSOR_GYRO, 0, data, 3);
            _input.PumpSdlEvents();
        }
        // A 0.1 s quiet period lets an automatic calibration finish within the waits; finally
        // restores 4.0.
        SettingsManager.GyroCalibrationPeriod = 0.1;
        try
        {
            _input.ArmGyroAutoCalibrationCooldown();   // as after a manual calibration: the automatic one waits
            var (pad, slot) = StartWithPadOnNewSlot(id, VirtualControllerType.Xbox);
            // An authoritative set with a single row, mapping gyro yaw onto the right stick's X.
            SettingsManager.SlotMappingSets[slot] = new MappingSet
            {
                Authoritative = true,
                Rows = { new MappingRow { Target = nameof(PadSetting.RightThumbAxisX), Sources = { new MappingSource { Descriptor = "Gyro Yaw" } } } },
            };
            // This device's pad setting on this slot, which both calibrations write to.
            var setting = SettingsManager.FindSettingByInstanceGuidAndSlot(pad.InstanceGuid, slot)!.GetPadSetting()!;
            // A resting drift, inside the 2 °/s a calibration allows.
            Assert.True(WaitFor(() => { Yaw(1.5f); return _input.Engine!.GetDeviceState(pad.InstanceGuid)?.Gyro[1] > 0; }));
            // Thirty 1.5 °/s samples over at least 300 ms outlast the 0.1 s period, yet leave no
            // calibration, because the cooldown armed above holds it back.
            for (int i = 0; i < 30; i++) { Yaw(1.5f); Thread.Sleep(10); }
            Assert.Null(setting.GyroRealWorldCalibration);

            // The pad page's calibration, then its reset, which asks for the automatic one at once.
            Assert.StartsWith(Strings.Instance.Calibration_Success, GryoCalibration.CalibrateRig(pad.InstanceGuid, setting));
            // The drift is stored as x,y,z in degrees per second, with yaw as the middle value.
            Assert.Equal("0,1.5,0", setting.GyroRealWorldCalibration);
            // Reset, latch cleared and a run requested: the automatic calibration stores the same
            // 1.5 °/s drift.
            _input.GyroCalibrator.ResetCalibration(setting);
            _input.ClearGyroAutoCalibLatch(pad.InstanceGuid, slot);
            _input.RequestGyroAutoCalibration();
            Assert.True(WaitFor(() => { Yaw(1.5f); return setting.GyroRealWorldCalibration == "0,1.5,0"; }));

            // With the gyro dead zone at 0, only the drift is taken off.
            setting.GyroDeadZoneDegPerSec = "0";
            // 36 °/s past the drift: a tenth of the stick.
            Assert.True(WaitFor(() => { Yaw(37.5f); return _input.Engine!.GetOutputState(slot).ThumbRX == 3277; }));
        }
        finally
        {
            SettingsManager.GyroCalibrationPeriod = 4.0;
            _input.Stop();
            SDL_DetachVirtualJoystick(id);
        }
    }

    [Fact]
    public void A_curve_the_pad_page_sets_on_the_second_pad_of_a_slot_shapes_that_pads_stick()
    {
        var desc = GamepadDesc();
        // Two joysticks from the same descriptor. The first goes on the new slot; the second is
        // assigned to the slot afterwards.
        SDL_JoystickID first = SDL_AttachVirtualJoystick(&desc), second = SDL_AttachVirtualJoystick(&desc);
        try
        {
            var (_, slot) = StartWithPadOnNewSlot(first, VirtualControllerType.PlayStation);
            ISdlInputDevice? pad = null;
            Assert.True(WaitFor(() => (pad = _input.Engine!.Discovery.Devices.FirstOrDefault(d => d.SdlInstanceId == (uint)second)) != null));
            _devices.AssignDeviceToSlot(pad!.InstanceGuid, slot);
            // The type popup maps both pads afresh; the page selects the second one and its curve editor sets its left stick's x.
            _input.ChangeSlotType(slot, VirtualControllerType.Xbox);
            var page = _viewModel.Pads[slot];
            _input.PumpSdlEvents();
            page.SelectedMappedDevice = page.MappedDevices.Single(r => r.InstanceGuid == pad.InstanceGuid);
            // Curve points are x,y pairs separated by ';', so an input of 0.5 gives 0.1.
            page.LeftSensitivityCurveX = "0,0;0.5,0.1;1,1";

            // 16384 is about half of the 32767 axis maximum.
            SDL_SetJoystickVirtualAxis(SDL_GetJoystickFromID(second), (int)SDL_GamepadAxis.SDL_GAMEPAD_AXIS_LEFTX, 16384);
            // The wired Xbox 360 report's X (at rest 0x8000): the half push reads a tenth.
            int x = 0;
            // Reads the first little-endian 16-bit value of the latest report from the live
            // 'xbox-360-wired' device and centres it by subtracting 0x8000, polling until it
            // leaves rest.
            Assert.True(WaitFor(() => StandInHost.Devices.LastOrDefault(d => d.Profile.Id == "xbox-360-wired" && !d.Removed)?.InputReports
                .LastOrDefault() is { } report && (x = BitConverter.ToUInt16(report, 0) - 0x8000) != 0));
            // A tenth of 32767 is about 3277; the range allows for rounding in the curve and the
            // report.
            Assert.InRange(x, 3200, 3350);
        }
        finally
        {
            _input.Stop();
            SDL_DetachVirtualJoystick(first);
            SDL_DetachVirtualJoystick(second);
        }
    }

    [Fact]
    public void A_slot_pad_whose_battery_falls_to_the_threshold_is_told_from_the_tray_with_a_rumble_again_each_period_and_when_full()
    {
        var desc = GamepadDesc();
        // With the rumble callback set, the notice's vibration can be read from s_low and s_high.
        desc.Rumble = &OnRumble;
        SDL_JoystickID id = SDL_AttachVirtualJoystick(&desc);
        var shown = new List<(string Title, string Text)>();
        // Notifications are collected in a list rather than shown from the tray.
        _input.ShowNotification = (title, text) => shown.Add((title, text));
        var settings = _viewModel.Settings;
        (settings.BatteryNotifyEnabled, settings.BatteryNotifyThreshold, settings.BatteryNotifyRepeatMinutes) = (true, 20, 5);
        (settings.BatteryNotifyFull, settings.BatteryNotifyVibrate) = (true, true);
        try
        {
            var (pad, slot) = StartWithPadOnNewSlot(id, VirtualControllerType.Xbox);
            // SDL's virtual pads report no charge, so the pad's reading is given at the engine's battery seam.
            int charge = 50;
            // The engine's provider is wrapped: this pad reads the local charge, and any other
            // device goes to the original provider.
            var sdl = UserEffectsDispatcher.SlotBatteryPercentProvider!;
            UserEffectsDispatcher.SlotBatteryPercentProvider = (s, device) => device == pad.InstanceGuid ? charge : sdl(s, device);
            string Low(int percent) => string.Format(Strings.Instance.Battery_LowText_Format, pad.Name, percent);
            // At 50 %, above the threshold, nothing is shown.
            _input.PumpSdlEvents();
            Assert.Empty(shown);

            charge = 20;
            // Cleared so the next check sees only the rumble from the notice.
            s_low = -1;
            _input.PumpSdlEvents();
            _input.PumpSdlEvents();
            // At 20 % the threshold is met: one low notice with the pad's name and the percent.
            Assert.Equal((Strings.Instance.Battery_LowTitle, Low(20)), Assert.Single(shown));
            // Both motors run at full, 65535.
            Assert.Equal((65535, 65535), (s_low, s_high));
            // Moving the clock one repeat period ahead shows the low notice again.
            _input.StepBatteryNotifications(DateTime.UtcNow.AddMinutes(5));
            Assert.Equal(Low(20), shown[^1].Text);

            charge = 100;
            _input.PumpSdlEvents();
            _input.PumpSdlEvents();
            // At 100 % the full notice follows the two low ones.
            Assert.Equal([Strings.Instance.Battery_LowTitle, Strings.Instance.Battery_LowTitle, Strings.Instance.Battery_FullTitle], shown.Select(n => n.Title));

            // The Settings page's test shows the pad's notice at once, whether or not notifications are on.
            settings.BatteryNotifyEnabled = false;
            // The test notice reads the pad's current charge, 100.
            settings.TestBatteryNotifyCommand.Execute(null);
            Assert.Equal(Low(100), shown[^1].Text);
        }
        finally
        {
            _input.Stop();
            SDL_DetachVirtualJoystick(id);
        }
    }

    [Fact]
    public void Test_rumble_and_a_trigger_impulse_reach_the_slots_device()
    {
        var desc = GamepadDesc();
        desc.Rumble = &OnRumble;
        desc.RumbleTriggers = &OnTriggers;
        SDL_JoystickID id = SDL_AttachVirtualJoystick(&desc);
        try
        {
            var (pad, slot) = StartWithPadOnNewSlot(id, VirtualControllerType.Xbox);

            // A left-only test rumble with no device GUID reaches the slot's pad as the low motor
            // at full and the high motor at 0.
            _input.SendTestRumble(slot, null, testLeft: true, testRight: false);
            Assert.Equal((65535, 0), (s_low, s_high));
            // A right trigger impulse for the named device drives only the right trigger motor.
            _input.SendTestImpulseTrigger(slot, pad.InstanceGuid, testLeft: false, testRight: true);
            Assert.Equal((0, 65535), (s_leftTrigger, s_rightTrigger));
        }
        finally
        {
            _input.Stop();
            SDL_DetachVirtualJoystick(id);
        }
    }

    /// <summary>The colour each virtual pad's lightbar was last set to, by the pad's userdata.</summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<nint, (byte R, byte G, byte B)> s_leds = new();

    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    private static SDLBool OnLed(nint userdata, byte red, byte green, byte blue)
    {
        // Keyed by userdata so each virtual pad keeps its own colour; the concurrent dictionary
        // takes writes from the native side while the test reads.
        s_leds[userdata] = (red, green, blue);
        return true;
    }

    /// <summary>
    /// Packs the last colour as 0xRRGGBB and compares it, so (0xFF, 0x40, 0x00) gives 0xFF4000; a
    /// pad with no entry is never lit.
    /// </summary>
    private static bool Lit(nint pad, int rgb) =>
        s_leds.TryGetValue(pad, out var led) && (led.R << 16 | led.G << 8 | led.B) == rgb;

    /// <summary>
    /// int.MinValue, so an untouched value differs from -1, which SDL is sent when the LEDs are
    /// off.
    /// </summary>
    private static int s_playerIndex = int.MinValue;

    /// <summary>
    /// Records the player index SDL asks the pad to show.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    private static void OnPlayerIndex(nint userdata, int index) => s_playerIndex = index;

    [Fact]
    public void A_lightbar_and_player_leds_following_the_player_number_show_the_slots_number_as_the_sidebar_gives_it()
    {
        var desc = GamepadDesc();
        desc.SetLED = &OnLed;
        desc.SetPlayerIndex = &OnPlayerIndex;
        // Userdata 50 keys this pad's entry in s_leds.
        desc.userdata = 50;
        s_leds.Clear();
        SDL_JoystickID id = SDL_AttachVirtualJoystick(&desc);
        try
        {
            var (pad, slot) = StartWithPadOnNewSlot(id, VirtualControllerType.Xbox);
            int other = _input.CreateSlot(VirtualControllerType.Xbox);
            // A player-number lightbar with a two-colour palette, red then green.
            SettingsManager.Settings.DeviceSlotConfigs =
            [
                new DeviceSlotConfigData { SlotIndex = slot, DeviceGuid = pad.InstanceGuid, LightbarEnabled = true,
                    LightbarMode = LightbarMode.PlayerNumber, LightbarPalette = [new() { R = 0xFF }, new() { G = 0xFF }] },
            ];
            // Slot number 1 lights the first colour, red, and SDL player index 0.
            Assert.True(WaitFor(() => Lit(50, 0xFF0000) && s_playerIndex == 0));

            // Swapped with the other slot, the pad's slot is the second in the sidebar and lights the
            // second colour and player 2's LEDs (SDL's player index 1).
            _input.SwapSlots(slot, other);
            // After the swap, the pad's slot is the sidebar's second card.
            Assert.Equal(2, _viewModel.NavControllerItems.Single(n => n.PadIndex == slot).SlotNumber);
            Assert.True(WaitFor(() => Lit(50, 0x00FF00) && s_playerIndex == 1));

            // The player LEDs picked off, or as player 4's.
            var config = SettingsManager.Settings.DeviceSlotConfigs[0];
            config.PlayerLedMode = PlayerLedMode.Off;
            // With the player LEDs off, SDL is sent index -1.
            Assert.True(WaitFor(() => s_playerIndex == -1));
            config.PlayerLedMode = PlayerLedMode.P4;
            // P4 gives SDL player index 3.
            Assert.True(WaitFor(() => s_playerIndex == 3));
        }
        finally
        {
            _input.Stop();
            SDL_DetachVirtualJoystick(id);
        }
    }

    /// <summary>
    /// Asks the motion server on the port for the slot's data, as an emulator does ("DSUC", protocol
    /// 1001, message 0x100002, by slot), and returns the first packet that comes back within a
    /// second with its CRC-32 checked, or null.
    /// </summary>
    private static byte[]? DsuData(int port, int slot)
    {
        // Bound to an ephemeral loopback port, with a one-second receive timeout.
        using var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        client.Client.ReceiveTimeout = 1000;
        // The 28-byte request keeps zeros wherever nothing is written, including the CRC field at
        // bytes 8 to 11 until it is hashed.
        var request = new byte[28];
        "DSUC"u8.CopyTo(request);
        BinaryPrimitives.WriteUInt16LittleEndian(request.AsSpan(4), 1001);
        BinaryPrimitives.WriteUInt16LittleEndian(request.AsSpan(6), 12);
        BinaryPrimitives.WriteUInt32LittleEndian(request.AsSpan(16), 0x100002);
        (request[20], request[21]) = (1, (byte)slot);
        // The CRC-32 of the whole request, taken while its own field is zero, goes into bytes 8 to
        // 11.
        BinaryPrimitives.WriteUInt32LittleEndian(request.AsSpan(8), Crc32.HashToUInt32(request));
        client.Send(request, new IPEndPoint(IPAddress.Loopback, port));
        byte[] packet;
        try { IPEndPoint? from = null; packet = client.Receive(ref from); }
        catch (SocketException) { return null; }
        // The reply is checked the same way: its CRC is read, the field is zeroed and the packet
        // is hashed again.
        uint crc = BinaryPrimitives.ReadUInt32LittleEndian(packet.AsSpan(8));
        packet.AsSpan(8, 4).Clear();
        Assert.Equal(crc, Crc32.HashToUInt32(packet));
        return packet;
    }

    private static int FreeUdpPort()
    {
        // Binding to port 0 lets the OS pick a free loopback port; its number is returned and the
        // socket released on dispose.
        using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
    }

    [Fact]
    public void The_motion_server_sends_a_loopback_client_the_slots_button_and_gyro_and_follows_its_setting_and_a_profile_switch()
    {
        var desc = GamepadDesc();
        var gyro = new SDL_VirtualJoystickSensorDesc { type = SDL_SensorType.SDL_SENSOR_GYRO, rate = 250 };
        desc.nsensors = 1;
        desc.sensors = &gyro;
        SDL_JoystickID id = SDL_AttachVirtualJoystick(&desc);
        try
        {
            var (_, slot) = StartWithPadOnNewSlot(id, VirtualControllerType.Xbox);
            var stick = SDL_GetJoystickFromID(id);
            // The SOUTH button, A on this layout, stays held for the whole test.
            SDL_SetJoystickVirtualButton(stick, (int)SDL_GamepadButton.SDL_GAMEPAD_BUTTON_SOUTH, true);
            // Two free ports: one to start on and one to move to.
            int port = FreeUdpPort(), moved = FreeUdpPort();
            _viewModel.Dashboard.DsuMotionServerPort = port;
            _viewModel.Dashboard.EnableDsuMotionServer = true;
            // Enabling the server reports the port in the status line.
            Assert.Equal(string.Format(Strings.Instance.Server_ListeningOn_Format, port), _viewModel.StatusText);

            // The pad's A (the protocol's cross) and its gyro: pitch as SDL reads it, yaw and roll turned round.
            bool Served(int at)
            {
                float* rates = stackalloc float[] { 10 * MathF.PI / 180, 20 * MathF.PI / 180, -30 * MathF.PI / 180 };
                SDL_SendJoystickVirtualSensorData(stick, SDL_SensorType.SDL_SENSOR_GYRO, 0, rates, 3);
                _input.PumpSdlEvents();
                if (DsuData(at, slot) is not { Length: 100 } p || !p.AsSpan(0, 4).SequenceEqual("DSUS"u8) || p[20] != slot || p[21] != 2)
                    return false;
                float Gyro(int i) => MathF.Round(BinaryPrimitives.ReadSingleLittleEndian(p.AsSpan(88 + 4 * i)));
                return (p[37] & 0x20) != 0 && (Gyro(0), Gyro(1), Gyro(2)) == (10, -20, 30);
            }
            Assert.True(WaitFor(() => Served(port)));

            // The server moves with the port, and a profile without it stops it.
            _viewModel.Dashboard.DsuMotionServerPort = moved;
            // Served on the new port at once, while the old port stays silent for the full second.
            Assert.True(Served(moved));
            Assert.Null(DsuData(port, slot));
            // Switching to a new empty profile turns the server off, and the moved port stops
            // answering too.
            _input.RunProfileShortcut(SwitchProfileMode.Specific, _input.CreateEmptyProfile("Quiet", "", 0).Id);
            Assert.False(_viewModel.Dashboard.EnableDsuMotionServer);
            Assert.Null(DsuData(moved, slot));
        }
        finally
        {
            _input.Stop();
            SDL_DetachVirtualJoystick(id);
        }
    }

    [Fact]
    public void A_game_mods_lightbar_reaches_a_pad_that_joins_later_and_the_keyboard_screens_drop_a_colour_that_is_gone()
    {
        var desc = GamepadDesc();
        desc.SetLED = &OnLed;
        // Both pads share one descriptor but get userdata 61 and 62, so their colours stay apart
        // in s_leds.
        desc.userdata = 61;
        SDL_JoystickID first = SDL_AttachVirtualJoystick(&desc);
        desc.userdata = 62;
        SDL_JoystickID second = SDL_AttachVirtualJoystick(&desc);
        s_leds.Clear();
        try
        {
            var (pad, slot) = StartWithPadOnNewSlot(first, VirtualControllerType.PlayStation);
            // Only this slot is in the mod effects' ordering.
            GameModEffects.OrderedSlotsOverrideForTest = () => [slot];
            GameModEffects.RefreshOrder();
            var sender = GameModSender.Identify(1, 0, 0);
            GameModEffects.Apply(new GameModProtocol.Instruction(GameModProtocol.InstructionType.SetLightbar, [0, 255, 64, 0]), sender);
            // A SetLightbar instruction whose last three values are 255, 64 and 0 lights the
            // slot's pad 0xFF4000.
            Assert.True(WaitFor(() => Lit(61, 0xFF4000)));
            // A keyboard screen set to the slot, or to none (the lowest slot with a colour), shows the colour (BGRA).
            byte[]? Shown(int? on = null) =>
                _input.KeyboardScreens.Render(KeyboardScreenInfo.Overlay(1), new KeyboardScreenData { LightbarSlot = on ?? slot }, null, "", 0).Frame;
            // The frame's first pixel in BGRA: blue 0, green 64, red 255, alpha 255.
            Assert.Equal([0, 64, 255, 255], Shown()![..4]);
            // -1 names no slot, so the lowest slot with a colour is used, here the same slot.
            Assert.Equal(Shown(), Shown(-1));

            // A second pad that joins the slot later shows the mod's colour too.
            ISdlInputDevice? later = null;
            Assert.True(WaitFor(() => (later = _input.Engine!.Discovery.Devices.FirstOrDefault(d => d.SdlInstanceId == (uint)second)) != null));
            // The second pad, assigned after the mod applied its colour, gets that colour too.
            _devices.AssignDeviceToSlot(later!.InstanceGuid, slot);
            Assert.True(WaitFor(() => Lit(62, 0xFF4000)));

            // The mod gone, and no pad lit by its own settings, the screen shows no colour.
            GameModEffects.ReleaseSender(sender);
            Assert.True(WaitFor(() => Shown() == null));

            // A pad's own lightbar shows there until the pad is unplugged.
            SettingsManager.Settings.DeviceSlotConfigs =
                [new DeviceSlotConfigData { SlotIndex = slot, DeviceGuid = pad.InstanceGuid, LightbarEnabled = true, LightbarMode = LightbarMode.Static }];
            // The first pad's static lightbar now shows in the frame's first pixel.
            Assert.True(WaitFor(() => Shown() is [0xFF, 0, 0, 255, ..]));
            SDL_DetachVirtualJoystick(first);
            // Unplugging the first pad and refreshing the device list clears its colour from the
            // screen.
            _input.RefreshDeviceList();
            Assert.True(WaitFor(() => Shown() == null));
        }
        finally
        {
            // Resets GameModEffects' static state, including the ordering override set above.
            GameModEffects.ResetForTest();
            _input.Stop();
            SDL_DetachVirtualJoystick(first);
            SDL_DetachVirtualJoystick(second);
        }
    }
}
