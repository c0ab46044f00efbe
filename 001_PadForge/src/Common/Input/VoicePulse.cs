using System;
using System.Collections.Concurrent;
using PadForge.Engine;

namespace PadForge.Common.Input;

/// <summary>
/// One-shot voice-triggered key pulses per pad. A press marks
/// <see cref="ButtonBase"/> + registryButton, plus slot 0, for a short
/// window; the poll loop sets those buttons on the pad's state until the
/// window lapses.
/// </summary>
internal static class VoicePulse
{
    /// <summary>
    /// First button index used for pulse slots in the pad's state.
    /// </summary>
    public const int ButtonBase = 200;

    private const int PulseMs = 175;

    private static readonly ConcurrentDictionary<Guid, long[]> _pulses = new();

    /// <summary>
    /// Marks slot 0 and slot registryButton (when in range) for the same
    /// window.
    /// </summary>
    public static void Stamp(Guid padGuid, int registryButton)
    {
        // Each pad gets 56 slots, so writes reach buttons 200 through 255, and the state's button
        // array must hold at least 256 entries.
        var pulse = _pulses.GetOrAdd(padGuid, _ => new long[56]);
        // A slot stamped at tick 1000 reads active while now is below 1175; stamping again
        // restarts the window.
        long expiry = Environment.TickCount64 + PulseMs;
        pulse[0] = expiry;
        // Slot 0 marks every press; a registryButton of 0 or out of range only sets slot 0.
        if (registryButton > 0 && registryButton < pulse.Length)
            pulse[registryButton] = expiry;
    }

    /// <summary>
    /// Called once per poll before the state is sent: pulse buttons are set
    /// while their window lasts and cleared once it has lapsed.
    /// </summary>
    public static void Apply(Guid padGuid, CustomInputState state)
    {
        if (!_pulses.TryGetValue(padGuid, out var pulse))
            return;
        long now = Environment.TickCount64;
        for (int i = 0; i < pulse.Length; i++)
        {
            long expiry = pulse[i];
            if (expiry == 0 && !state.Buttons[ButtonBase + i])
                continue;
            bool active = expiry != 0 && now < expiry;
            // Resetting a lapsed slot to 0 lets later polls skip it once its button is off.
            if (!active)
                pulse[i] = 0;
            state.Buttons[ButtonBase + i] = active;
        }
    }

    /// <summary>Called when a pad is destroyed.</summary>
    public static void Forget(Guid padGuid) => _pulses.TryRemove(padGuid, out _);
}
