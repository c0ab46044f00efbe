namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The observer half: every <see cref="WatchMs"/> it looks at each pad's light. A pad whose game
/// has published nothing new for <see cref="GraceMs"/> counts as stopped and is drawn again; one
/// stopped for <see cref="LapseMs"/> is removed from the watch and drawn again once more. The
/// light itself stays in its slot.
/// </summary>
internal static partial class GameLightbarCapture
{
    /// <summary>
    /// The light each pad held at the last pass, when it first appeared, and whether the watch
    /// has reported it stopped or removed. Touched by the timer thread only, one pass at a time.
    /// </summary>
    private static readonly GameLightbar?[] s_seen = new GameLightbar?[16];

    private static readonly long[] s_seenMs = new long[16];

    private static readonly byte[] s_seenState = new byte[16];

    private const byte Live = 0, Stopped = 1, Removed = 2;

    private static void Watch()
    {
        // A pass that overruns WatchMs makes the next tick skip rather than run beside it.
        if (System.Threading.Interlocked.Exchange(ref s_watchBusy, 1) != 0)
        {
            return;
        }

        try
        {
            Watch(System.Environment.TickCount64);
        }
        finally
        {
            System.Threading.Volatile.Write(ref s_watchBusy, 0);
        }
    }

    /// <summary>
    /// One pass at <paramref name="now"/>. Each publish stores a new light, so a light that is
    /// not the one seen last time is fresh from the game.
    /// </summary>
    private static void Watch(long now)
    {
        for (var i = 0; i < s_bySlot.Length; i++)
        {
            var light = System.Threading.Volatile.Read(ref s_bySlot[i]);
            if (light == null)
            {
                continue;
            }

            if (!ReferenceEquals(light, s_seen[i]))
            {
                s_seen[i] = light;
                s_seenMs[i] = now;
                s_seenState[i] = Live;
                continue;
            }

            var quiet = now - s_seenMs[i];
            if (s_seenState[i] == Live && quiet >= GraceMs)
            {
                s_seenState[i] = Stopped;
                NotifyChanged(i);
            }
            else if (s_seenState[i] == Stopped && quiet >= LapseMs)
            {
                s_seenState[i] = Removed;
                NotifyChanged(i);
            }
        }
    }
}

/// <summary>
/// One light a game published for a pad: the colour it asks the pad's lightbar, and the
/// peripherals that follow it, to show.
/// </summary>
internal sealed record GameLightbar(byte R, byte G, byte B);
