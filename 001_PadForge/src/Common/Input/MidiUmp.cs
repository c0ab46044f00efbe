namespace PadForge.Common.Input;

using ViewModels;

/// <summary>
/// Universal MIDI Packet construction.
///
/// A MIDI 1.0 channel-voice message is carried in its own UMP format (message type 0x2), one 32-bit word:
/// type, group, status, channel, data 1, data 2.
/// </summary>
internal static class MidiUmp
{
    /// <summary>One MIDI 1.0 channel-voice message as a single MT-2 packet word.</summary>
    internal static uint Midi1Word(Midi1Status status, int channel, int data1, int data2)
        => (0x2u << 28) | (((uint)status & 0xFu) << 20) | (uint)(((channel & 0xF) << 16) | ((data1 & 0x7F) << 8) | (data2 & 0x7F));
}
