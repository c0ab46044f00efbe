namespace PadForge.Common.Input;

/// <summary>
/// Where the effects a user's game drives are announced: a game mod changing what a slot's
/// triggers and lights hold, or a game light asking for a pad's peripherals to be drawn again.
/// The output side subscribes; the announcers never wait for it. The battery provider answers
/// the game mods' status reply.
/// </summary>
internal static class UserEffectsDispatcher
{
    /// <summary>Raised with the slot whose game mod effects changed.</summary>
    internal static event Action<int>? ModEffectsChanged;

    /// <summary>Raised with the pad whose peripherals should be drawn again, and whether at once.</summary>
    internal static event Action<int, bool>? PeripheralRefreshRequested;

    /// <summary>The battery level of the pad on a slot, by slot and device; null when not known.</summary>
    internal static Func<int, Guid, int?>? SlotBatteryPercentProvider { get; set; }

    /// <summary>Tells the output side that a slot's game mod effects changed.</summary>
    internal static void NotifyModEffectsChanged(int slot) => Raise(ModEffectsChanged, slot);

    /// <summary>Asks for a pad's peripherals to be drawn again; <paramref name="flush"/> asks for it at once.</summary>
    internal static void RequestPeripheralRefresh(int padIndex, bool flush)
    {
        Action<int, bool>? handlers = PeripheralRefreshRequested;
        if (handlers == null)
            return;
        foreach (Action<int, bool> handler in handlers.GetInvocationList().Cast<Action<int, bool>>())
        {
            // One listener failing does not keep the others from hearing it.
            try { handler(padIndex, flush); } catch (Exception) { }
        }
    }

    private static void Raise(Action<int>? handlers, int value)
    {
        if (handlers == null)
            return;
        foreach (Action<int> handler in handlers.GetInvocationList().Cast<Action<int>>())
        {
            try { handler(value); } catch (Exception) { }
        }
    }
}
