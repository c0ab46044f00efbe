using System.Net;

namespace PadForge.Common.Input.Peripherals;

/// <summary>Where an OpenRGB server can be reached.</summary>
internal readonly record struct OpenRgbServerAddress(IPAddress Host, int Port)
{
    /// <summary>Loopback on the server's default port.</summary>
    public static OpenRgbServerAddress Default => new(IPAddress.Loopback, OpenRgbProtocol.DefaultPort);
}
