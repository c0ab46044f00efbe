namespace PadForge.Engine;

/// <summary>
/// How rumble is played through SDL's haptic API on a device that has haptics but no rumble of its own,
/// picked from the effects the device supports, best first.
/// </summary>
public enum HapticEffectStrategy
{
    /// <summary>No haptics, or none that can play rumble.</summary>
    None,
    /// <summary>SDL_HAPTIC_LEFTRIGHT: the two motor levels as they are.</summary>
    LeftRight,
    /// <summary>SDL_HAPTIC_SINE: a periodic effect at the stronger motor's level.</summary>
    Sine,
    /// <summary>SDL_HAPTIC_CONSTANT: a constant force at the stronger motor's level.</summary>
    Constant,
    /// <summary>SDL's simple rumble (SDL_PlayHapticRumble).</summary>
    SimpleRumble,
}
