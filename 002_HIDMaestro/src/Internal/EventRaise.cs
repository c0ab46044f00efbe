namespace HIDMaestro.Internal;

/// <summary>Invokes a public event's handler list one subscriber at a time, so a throwing subscriber is logged and does not keep the remaining
/// subscribers from being called.</summary>
internal static class EventRaise
{
    public static void Each<T1>(Action<T1>? handler, T1 a, string eventName)
    {
        // A null handler yields no subscribers, so nothing is raised. Each subscriber gets its own
        // try, so one failure never stops the rest.
        foreach (Action<T1> subscriber in Delegate.EnumerateInvocationList(handler))
            try { subscriber(a); }
            catch (Exception ex) { Dropped(eventName, ex); }
    }

    public static void Each<T1, T2>(Action<T1, T2>? handler, T1 a, T2 b, string eventName)
    {
        foreach (Action<T1, T2> subscriber in Delegate.EnumerateInvocationList(handler))
            try { subscriber(a, b); }
            catch (Exception ex) { Dropped(eventName, ex); }
    }

    public static void Each<TArgs>(EventHandler<TArgs>? handler, object? sender, TArgs args,
        string eventName)
    {
        foreach (EventHandler<TArgs> subscriber in Delegate.EnumerateInvocationList(handler))
            try { subscriber(sender, args); }
            catch (Exception ex) { Dropped(eventName, ex); }
    }

    private static void Dropped(string eventName, Exception ex)
    {
        // The exception goes no further; it is logged only when diagnostics are enabled, and is
        // otherwise lost.
        if (DeviceOrchestrator.DiagEnabled)
            DeviceOrchestrator.LogDiag($"a {eventName} handler threw {ex.GetType().FullName}: {ex.Message}");
    }
}
