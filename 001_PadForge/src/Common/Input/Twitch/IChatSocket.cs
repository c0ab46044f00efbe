namespace PadForge.Common.Input.Twitch;

/// <summary>
/// One connection to the chat server, carrying IRC lines: <see cref="WebChatSocket"/> in the
/// product, a fake in tests.
/// </summary>
internal interface IChatSocket : IDisposable
{
    Task ConnectAsync(Uri uri, CancellationToken ct);

    /// <summary>Sends one IRC line, without its line ending.</summary>
    Task SendAsync(string line, CancellationToken ct);

    /// <summary>One message from the server, possibly several CRLF-separated lines; null once the connection is gone.</summary>
    Task<string?> ReceiveAsync(CancellationToken ct);
}
