namespace PadForge.Common.Input;

/// <summary>Which MIDI API the program talks to.</summary>
internal enum MidiApiKind
{
    /// <summary>No MIDI API is available.</summary>
    None,

    /// <summary>The classic Windows MIDI API (winmm).</summary>
    Legacy,

    /// <summary>Windows MIDI Services.</summary>
    Services,
}

/// <summary>What releasing MIDI for a runtime uninstall achieved.</summary>
internal enum MidiUninstallHold
{
    /// <summary>Nothing is held; the inputs stay as they are.</summary>
    None,

    /// <summary>MIDI was not using the runtime, so there was nothing to release.</summary>
    NotInUse,

    /// <summary>MIDI let go of the runtime and stays off it until the hold ends.</summary>
    Released,
}
