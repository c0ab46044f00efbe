using System.Net;

namespace PadForge.Engine.Common;

/// <summary>
/// The one place a listener asks before it binds. While <see cref="LoopbackOnly"/> is set, only
/// loopback addresses may be bound, so nothing on the network can reach PadForge's listeners.
/// </summary>
public static class NetworkListenerGate
{
    private static volatile bool _loopbackOnly;

    /// <summary>Refuses every listener bound beyond the loopback interface.</summary>
    public static bool LoopbackOnly
    {
        get => _loopbackOnly;
        set => _loopbackOnly = value;
    }

    /// <summary>Throws when a listener may not bind <paramref name="address"/>.</summary>
    public static void Enter(IPAddress address)
    {
        ArgumentNullException.ThrowIfNull(address);
        if (_loopbackOnly && !IPAddress.IsLoopback(address))
            throw new InvalidOperationException($"Listening on {address} is turned off; only loopback listeners are allowed.");
    }
}
