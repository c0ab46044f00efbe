namespace PadForge.Common.Input;

/// <summary>
/// The MIDI 1.0 channel-voice messages, by the high nibble of their status byte (the low nibble is
/// the channel).
/// </summary>
internal enum Midi1Status
{
    NoteOff = 0x8,
    NoteOn = 0x9,
    PolyPressure = 0xA,
    ControlChange = 0xB,
    ProgramChange = 0xC,
    ChannelPressure = 0xD,
    PitchBend = 0xE,
}
