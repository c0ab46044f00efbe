using System;

namespace PadForge.Common.Input.Peripherals;

/// <summary>A connection to an OpenRGB SDK server.</summary>
internal interface IOpenRgbLink : IDisposable
{
    /// <summary>Sends one whole packet; false when the connection is gone.</summary>
    bool Send(byte[] packet);

    /// <summary>Waits up to <paramref name="timeoutMs"/> for the next whole packet.</summary>
    OpenRgbReceive Receive(int timeoutMs, out OpenRgbPacket? packet);
}
