namespace PadForge.Engine.Common;

/// <summary>
/// Shares the telemetry UDP ports between readers. A reader that needs a port to itself yields it
/// here before binding and reclaims it when done; the hub's own listeners stay off a yielded port.
/// </summary>
public static class TelemetryHub
{
    private static readonly object _lock = new();
    private static readonly Dictionary<int, int> _yielded = new();

    /// <summary>Asks the hub to give up <paramref name="port"/>; yields nest.</summary>
    public static void YieldPort(int port)
    {
        lock (_lock)
        {
            _yielded.TryGetValue(port, out int count);
            _yielded[port] = count + 1;
        }
    }

    /// <summary>Hands back a port yielded with <see cref="YieldPort"/>.</summary>
    public static void ReclaimPort(int port)
    {
        lock (_lock)
        {
            if (!_yielded.TryGetValue(port, out int count))
                return;
            if (count <= 1)
                _yielded.Remove(port);
            else
                _yielded[port] = count - 1;
        }
    }

    /// <summary>True while some reader holds <paramref name="port"/>.</summary>
    public static bool IsYielded(int port)
    {
        lock (_lock)
            return _yielded.ContainsKey(port);
    }
}
