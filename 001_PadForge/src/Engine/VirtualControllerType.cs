namespace PadForge.Engine;

/// <summary>
/// The kind of virtual controller a slot drives. The code names several types in more than
/// one way; the extra spellings are aliases of the value they mean, so a slot stores one number
/// whichever name set it.
/// </summary>
public enum VirtualControllerType
{
    /// <summary>Xbox 360 controller (the default type).</summary>
    Xbox = 0,

    /// <summary>PlayStation controller (DualShock 4 and the DualShock profiles).</summary>
    PlayStation = 1,
    DualShock4 = PlayStation,
    HidMaestro_DS4 = PlayStation,

    /// <summary>Nintendo controller (Switch Pro profiles).</summary>
    Nintendo = 2,
    SwitchPro = Nintendo,
    Switch = Nintendo,

    /// <summary>Extended controller: any device profile (the retype popup's Xbox360 row).</summary>
    Extended = 3,
    Xbox360 = Extended,

    /// <summary>Keyboard and mouse output.</summary>
    KeyboardMouse = 4,

    /// <summary>MIDI output.</summary>
    MIDI = 5,
    Midi = MIDI,
    MidiGamepad = MIDI,

    /// <summary>VR controller.</summary>
    VR = 6,
    VrController = VR,

    /// <summary>DualSense output; kept apart from PlayStation where the two are told apart.</summary>
    DualSense = 7,
}

/// <summary>
/// The order in which the slot groups are shown and numbered: each group holds the slots of one
/// controller type.
/// </summary>
public static class VirtualControllerGroups
{
    public static readonly IReadOnlyList<VirtualControllerType> InOrder = new[]
    {
        VirtualControllerType.Xbox,
        VirtualControllerType.PlayStation,
        VirtualControllerType.Nintendo,
        VirtualControllerType.Extended,
        VirtualControllerType.KeyboardMouse,
        VirtualControllerType.MIDI,
        VirtualControllerType.VR,
    };
}
