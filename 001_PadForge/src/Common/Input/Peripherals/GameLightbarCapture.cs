using System.Diagnostics.CodeAnalysis;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Remembers the most recent GameSense light published for each pad of a user, so the
/// configuration dialog can preview what the game is doing. The value must not be cleared
/// when the game stops: the dialog may open afterwards and needs it. A pad whose game has
/// stopped for <see cref="LapseMs"/> is removed, so an old value is not shown forever. The
/// observer reads every <see cref="WatchMs"/> without holding a lock the publisher also
/// holds.
/// </summary>
[SuppressMessage("Performance", "CA1001:Types that own disposable fields should be disposable", Justification = "timer live for the whole run")]
internal static partial class GameLightbarCapture
{
    internal const long GraceMs = 1500;

    internal const long LapseMs = 15000;

    internal const int WatchMs = 250;

    private static System.Threading.Timer? s_watch;

    private static int s_watchBusy;

    /// <summary>
    /// One slot per pad index, 0 to 15; a slot keeps its last light and only ResetForTest empties
    /// it.
    /// </summary>
    private static readonly GameLightbar?[] s_bySlot = new GameLightbar?[16];

    private static readonly object s_watchLock = new();

    /// <summary>
    /// Remembers <paramref name="source"/> for <paramref name="padIndex"/>.
    /// </summary>
    public static void Publish(int padIndex, GameLightbar source)
    {
        // The unsigned cast turns negative indices into large ones, so one compare rejects both
        // ends; a null source is dropped, never stored.
        if ((uint)padIndex >= (uint)s_bySlot.Length || source == null)
        {
            return;
        }

        // Volatile write so the timer thread, which reads slots without the lock, sees the fully
        // built light.
        System.Threading.Volatile.Write(ref s_bySlot[padIndex], source);

        lock (s_watchLock)
        {
            // Created on the first publish only; the lock stops two first publishers from both
            // starting a timer.
            s_watch ??= new System.Threading.Timer(static _ => Watch(),
                state: null, WatchMs, WatchMs);
        }
    }

    /// <summary>
    /// The last light published for <paramref name="padIndex"/>; null when none was.
    /// </summary>
    public static GameLightbar? LightOf(int padIndex) =>
        (uint)padIndex < (uint)s_bySlot.Length ? System.Threading.Volatile.Read(ref s_bySlot[padIndex]) : null;

    /// <summary>
    /// Asks the dialog to redraw this pad's light.
    /// </summary>
    public static void NotifyChanged(int padIndex) =>
        UserEffectsDispatcher.RequestPeripheralRefresh(padIndex, flush: false);

    /// <summary>
    /// Returns the capture to its pristine state for tests.
    /// </summary>
    internal static void ResetForTest()
    {
        for (var i = 0; i < s_bySlot.Length; i++)
        {
            System.Threading.Volatile.Write(ref s_bySlot[i], null);
        }

        lock (s_watchLock)
        {
            // Nulled after disposal so the next Publish starts a fresh timer.
            s_watch?.Dispose();
            s_watch = null;
        }
    }
}
