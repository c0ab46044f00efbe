using System;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// How a Razer device is lit, in order: the families from <see cref="PerKey"/> on carry a
/// colour path; the ones before it have no light the backend can colour.
/// </summary>
internal enum RazerFamily
{
    /// <summary>No lighting at all.</summary>
    None,
    /// <summary>Older devices with no lighting command set.</summary>
    Legacy,
    /// <summary>Single-colour leds, on or off only.</summary>
    Mono,
    /// <summary>The first family with a colour path.</summary>
    PerKey,
    /// <summary>Class 0x03 commands 0x00/0x01/0x02: state, colour and effect per led.</summary>
    Classic,
    /// <summary>Class 0x03 command 0x0D: an effect per led on a mouse.</summary>
    MouseExtended,
    /// <summary>Class 0x03 commands 0x0A/0x0B/0x0C: matrix rows, then a show.</summary>
    Standard,
    /// <summary>Class 0x0F command 0x02: an effect per led.</summary>
    Extended,
    /// <summary>Extended, painted as one frame row after a custom-frame mode report.</summary>
    ExtendedFrame,
    /// <summary>Extended, painted as matrix rows then a custom-frame report.</summary>
    ExtendedMatrix,
}

/// <summary>The read a row is probed with before it is claimed.</summary>
internal enum RazerProbe
{
    /// <summary>No probe.</summary>
    None,
    ExtendedBrightness,
    StandardBrightness,
    LaptopBrightness,
    ClassicState,
    RegionList,
    PairedDevices,
    RegionEffects,
    PadVersion,
    ChromaVersion,
}

/// <summary>How a row's lights are laid out: a Rows by Columns frame, or one colour per led.</summary>
internal enum RazerLightPlan
{
    Frame,
    PerLed,
}

/// <summary>What one step of a row's fallback chain paints.</summary>
internal enum RazerFallbackKind
{
    /// <summary>One matrix row of Columns cells, then a show.</summary>
    MatrixRow,
    /// <summary>One line of Columns cells, then a show.</summary>
    LineRow,
    /// <summary>A static effect in the colour.</summary>
    Effect,
}

/// <summary>Per-model behaviour flags of a <see cref="RazerDirectRow"/>.</summary>
[Flags]
internal enum RazerRowFlags
{
    None = 0,
    /// <summary>A laptop keyboard.</summary>
    Laptop = 1 << 0,
    /// <summary>A Classic row whose leds take no on/off state.</summary>
    NoState = 1 << 1,
    /// <summary>A Classic row that takes the static effect before the colour.</summary>
    EffectFirst = 1 << 2,
    /// <summary>A Standard row lit by one static effect, with no frame.</summary>
    HeldEffect = 1 << 3,
    /// <summary>A Standard row whose frame is one line (0x03 0x0C) rather than matrix rows.</summary>
    LineRows = 1 << 4,
    /// <summary>A Standard row handed back with the spectrum effect.</summary>
    SpectrumBack = 1 << 5,
}

/// <summary>What a reply says about the request it answers.</summary>
internal enum RazerReply
{
    /// <summary>No answer to this request yet.</summary>
    Early,
    Accepted,
    Failure,
    Timeout,
    NotSupported,
}
