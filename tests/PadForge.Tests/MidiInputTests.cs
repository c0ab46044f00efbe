using PadForge.Common.Input;

namespace PadForge.Tests;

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
}
