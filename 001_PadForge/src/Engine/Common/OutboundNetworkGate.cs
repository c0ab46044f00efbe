using System.Net;

namespace PadForge.Engine.Common;

/// <summary>
/// The one place an outbound connection asks before it dials. While <see cref="Blocked"/> is set,
/// only loopback hosts may be reached.
/// </summary>
public static class OutboundNetworkGate
{
    private static volatile bool _blocked;

    /// <summary>Refuses every outbound connection beyond this machine.</summary>
    public static bool Blocked
    {
        get => _blocked;
        set => _blocked = value;
    }

    /// <summary>True when a connection to <paramref name="host"/> may not be made.</summary>
    public static bool RefusesHost(string host)
    {
        if (string.IsNullOrWhiteSpace(host))
            return true;
        if (!_blocked)
            return false;
        return !(string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
            || IPAddress.TryParse(host, out var address) && IPAddress.IsLoopback(address));
    }
}
