namespace PadForge.Common.Input.KeyboardScreens;

/// <summary>
/// Scripted key presses driven into a keyboard's screen buttons. The bits are the bare screen-button
/// indexes: screens are told apart by name rather than by key numbering, so their indexes may overlap
/// freely. Per screen the bits are held per pressing keyboard and pulsed on the rising edge; the held
/// mask is the union. Bits past a screen's button count live on in the held masks and are clamped at
/// Read.
/// </summary>
internal static class KeyboardScreenKeys
{
    private static readonly object _lock = new();
    private static readonly Dictionary<string, Screen> _screens = new(StringComparer.Ordinal);

    private const int ButtonCount = 8;

    /// <summary>How long a fresh press is guaranteed to read as pressed, so a screen polling slower
    /// than the engine sees any press.</summary>
    public const int PulseMs = 175;

    /// <summary>One screen's key state, behind the global lock: every reported mask from every
    /// keyboard, and when each bit's pulse runs out.</summary>
    private sealed class Screen
    {
        public readonly Dictionary<string, int> Held = new(StringComparer.Ordinal);
        public readonly long[] PulseUntil = new long[ButtonCount];
    }

    /// <summary>
    /// Records <paramref name="source"/>'s key state on <paramref name="screen"/>: its held mask
    /// replaces that keyboard's previous one, and every bit newly set by it arms a pulse.
    /// </summary>
    public static void Report(string screen, string source, int bits)
    {
        if (string.IsNullOrEmpty(screen) || string.IsNullOrEmpty(source))
            return;

        // Only the eight tracked buttons are kept, so 0x1FF is stored as 0xFF.
        bits &= (1 << ButtonCount) - 1;
        // Read compares against a caller-supplied now, which must come from this same TickCount64
        // clock.
        long now = Environment.TickCount64;

        lock (_lock)
        {
            if (!_screens.TryGetValue(screen, out Screen? state))
            {
                // A release on a screen with no state creates no entry.
                if (bits == 0)
                    return;

                _screens[screen] = state = new Screen();
            }

            // An unknown source reads as previous 0, so its first report pulses every bit it sets.
            state.Held.TryGetValue(source, out int previous);
            // Previous 0b0101 with bits 0b0110 gives rose 0b0010; only that button's pulse is
            // re-armed.
            int rose = bits & ~previous;

            for (int bit = 0; bit < ButtonCount; bit++)
                if ((rose & (1 << bit)) != 0)
                    state.PulseUntil[bit] = now + PulseMs;

            // An empty mask removes the source but keeps the screen entry, so armed pulses still
            // run out.
            if (bits == 0)
                state.Held.Remove(source);
            else
                state.Held[source] = bits;
        }
    }

    /// <summary>Releases everything <paramref name="source"/> holds on <paramref name="screen"/>.</summary>
    public static void Clear(string screen, string source)
    {
        if (string.IsNullOrEmpty(screen) || string.IsNullOrEmpty(source))
            return;

        lock (_lock)
        {
            // Only the held mask goes; pulses it already armed still last their PulseMs.
            if (_screens.TryGetValue(screen, out Screen? state))
                state.Held.Remove(source);
        }
    }

    /// <summary>Forgets all of one screen's key state.</summary>
    public static void ClearScreen(string screen)
    {
        if (string.IsNullOrEmpty(screen))
            return;

        lock (_lock)
            _screens.Remove(screen);
    }

    /// <summary>Releases every key everywhere.</summary>
    public static void ClearAll()
    {
        lock (_lock)
            _screens.Clear();
    }

    /// <summary>
    /// Writes the pressed state per button into <paramref name="buttons"/>: the screen's held buttons
    /// plus pulse-extended ones. A screen unknown to the scripted keys reads all false.
    /// </summary>
    public static void Read(string? screen, bool[] buttons, long now)
    {
        if (buttons == null)
            return;

        lock (_lock)
        {
            if (screen == null || !_screens.TryGetValue(screen, out Screen? state))
            {
                // The whole array is cleared so values from an earlier read never linger.
                Array.Clear(buttons);
                return;
            }

            int mask = 0;

            foreach (int bits in state.Held.Values)
                mask |= bits;

            // Entries past the eight tracked buttons always read false, e.g. a 10-slot array
            // leaves 8 and 9 false.
            int slots = Math.Min(buttons.Length, ButtonCount);

            for (int bit = 0; bit < buttons.Length; bit++)
            {
                // A PulseUntil of 0 means no pulse is armed.
                bool pressed = bit < slots && ((mask & (1 << bit)) != 0
                    || (state.PulseUntil[bit] != 0 && now < state.PulseUntil[bit]));

                // Drop only finished pulses; out-of-range bits beyond this screen's slots keep theirs.
                if (!pressed && bit < slots)
                    state.PulseUntil[bit] = 0;

                buttons[bit] = pressed;
            }
        }
    }
}
