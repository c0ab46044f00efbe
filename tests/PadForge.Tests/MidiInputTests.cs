using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;

namespace PadForge.Tests;

[Collection(SettingsCollectionDefinition.Name)]
public class MidiInputTests
{
    [Fact]
    public void A_midi1_message_packs_into_one_type_2_packet_word()
    {
        // Note on, channel 3, note 60, velocity 100.
        Assert.Equal(0x20933C64u, MidiUmp.Midi1Word(Midi1Status.NoteOn, 3, 60, 100));
        Assert.Equal(0x20B0_0740u, MidiUmp.Midi1Word(Midi1Status.ControlChange, 0, 7, 64));
        // Channel and data bytes keep only their own bits.
        Assert.Equal(0x2081_487Fu, MidiUmp.Midi1Word(Midi1Status.NoteOff, 0x11, 200, 0xFF));
    }

    [Fact]
    public void Api_choice_follows_the_runtime_the_engine_and_an_uninstall_hold()
    {
        // The card shows the engine's API once it runs, nothing while released for an uninstall,
        // and a failed start only when an API was expected.
        Assert.Equal((MidiApiKind.Legacy, false),
            MidiApiSelection.ForCard(MidiApiKind.Services, MidiApiKind.Legacy, probeFailed: true, suppressedForUninstall: false));
        Assert.Equal((MidiApiKind.None, false),
            MidiApiSelection.ForCard(MidiApiKind.Services, MidiApiKind.Services, probeFailed: false, suppressedForUninstall: true));
        Assert.Equal((MidiApiKind.None, true),
            MidiApiSelection.ForCard(MidiApiKind.Legacy, MidiApiKind.None, probeFailed: true, suppressedForUninstall: false));
        Assert.Equal((MidiApiKind.Services, false),
            MidiApiSelection.ForCard(MidiApiKind.Services, MidiApiKind.None, probeFailed: false, suppressedForUninstall: false));

        // A pending install switches only once the runtime is there, the engine is not on it and
        // nothing holds MIDI for an uninstall.
        Assert.True(MidiApiSelection.SwitchAfterPendingInstall(true, true, MidiApiKind.Legacy, false));
        Assert.False(MidiApiSelection.SwitchAfterPendingInstall(false, true, MidiApiKind.Legacy, false));
        Assert.False(MidiApiSelection.SwitchAfterPendingInstall(true, false, MidiApiKind.Legacy, false));
        Assert.False(MidiApiSelection.SwitchAfterPendingInstall(true, true, MidiApiKind.Services, false));
        Assert.False(MidiApiSelection.SwitchAfterPendingInstall(true, true, MidiApiKind.None, true));
    }

    /// <summary>A session whose endpoints open at once; the handler each one got is kept.</summary>
    private sealed class FakeSession : IMidiInputSession
    {
        public readonly Dictionary<string, Action<uint>> Open = new();

        public IMidiInputConnection? OpenEndpoint(string deviceId, Action<uint> received)
        {
            Open[deviceId] = received;
            return new Connection();
        }

        public void Dispose() { }

        private sealed class Connection : IMidiInputConnection
        {
            public void Disconnect() { }
        }
    }

    [Fact]
    public void Each_input_endpoint_is_a_row_whose_notes_are_buttons_and_whose_controls_and_pitch_bend_are_axes()
    {
        var session = new FakeSession();
        (IMidiInputSession? Session, List<(string, string)> Endpoints) midi = (session, [("winmm:0", "Keys")]);
        using var discovery = new DeviceDiscovery(new DeviceCollection());
        using var engine = new InputManager(discovery) { SweepsCommonRows = true, FindWinUsbKeyboards = () => null, FindMidiInputs = () => midi };
        engine.Poll();
        var row = Assert.IsType<MidiInputDevice>(Assert.Single(discovery.Devices));
        Assert.Equal("Keys", row.Name);
        Assert.Contains(row.GetDeviceObjects(), o => o.Name == "MIDI note 60" && o.InputIndex == 60 && o.IsButton);
        Assert.Contains(row.GetDeviceObjects(), o => o.Name == "MIDI cc up: 7" && o.InputIndex == 128 + 14);
        Assert.Contains(row.GetDeviceObjects(), o => o.Name == "MIDI pitch bend" && o.InputIndex == 23 && o.IsAxis);

        // The classic API's short messages come as packet words; a clock tick is no channel message.
        var received = session.Open["winmm:0"];
        received(MidiBackendLegacy.WordOf(0x643C92));
        Assert.Equal(0u, MidiBackendLegacy.WordOf(0xF8));
        received(MidiUmp.Midi1Word(Midi1Status.ControlChange, 0, 7, 127));
        received(MidiUmp.Midi1Word(Midi1Status.PitchBend, 0, 0x7F, 0x7F));
        engine.Poll();
        var state = engine.GetDeviceState(row.InstanceGuid)!;
        Assert.True(state.Buttons[60]);
        Assert.Equal((65535, 65535), (state.Axis[7], state.Axis[MidiInputDevice.PitchBendAxis]));
        Assert.True(state.Buttons[128 + 14] && !state.Buttons[129 + 14]);

        // The up press lasts one reading; the control going down presses down; a note on at velocity 0 lets go.
        engine.Poll();
        Assert.False(engine.GetDeviceState(row.InstanceGuid)!.Buttons[128 + 14]);
        received(MidiUmp.Midi1Word(Midi1Status.ControlChange, 5, 7, 0));
        received(MidiUmp.Midi1Word(Midi1Status.NoteOn, 2, 60, 0));
        engine.Poll();
        state = engine.GetDeviceState(row.InstanceGuid)!;
        Assert.True(state.Buttons[129 + 14]);
        Assert.False(state.Buttons[60]);

        // A new session (the API was switched) opens the endpoint again; without one the row closes.
        var next = new FakeSession();
        midi = (next, midi.Endpoints);
        engine.RefreshDevices();
        engine.Poll();
        Assert.Same(next, Assert.IsType<MidiInputDevice>(Assert.Single(discovery.Devices)).Session);
        Assert.False(row.IsAttached);
        midi = (null, []);
        engine.RefreshDevices();
        engine.Poll();
        Assert.Empty(discovery.Devices);
    }
}
