using System.Net.WebSockets;
using System.Text;

namespace PadForge.Common.Input.Twitch;

/// <summary>
/// The real <see cref="IChatSocket"/>: IRC lines carried as text messages over a
/// <see cref="ClientWebSocket"/>, no library beyond what ships with .NET.
/// </summary>
internal sealed class WebChatSocket : IChatSocket
{
    private readonly ClientWebSocket _socket = new();
    /// <summary>
    /// The buffer is shared, so only one ReceiveAsync may run at a time. Longer messages take
    /// several reads.
    /// </summary>
    private readonly byte[] _buffer = new byte[8192];

    public Task ConnectAsync(Uri uri, CancellationToken ct) => _socket.ConnectAsync(uri, ct);
    /// <summary>
    /// Each line goes out as one complete text message, and no line ending is added.
    /// </summary>
    public Task SendAsync(string line, CancellationToken ct)
        => _socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(line)), WebSocketMessageType.Text, true, ct);

    /// <summary>One message, reassembled across frames; null once the connection is gone.</summary>
    public async Task<string> ReceiveAsync(CancellationToken ct)
    {
        using var message = new System.IO.MemoryStream();
        while (true)
        {
            WebSocketReceiveResult result = await _socket.ReceiveAsync(new ArraySegment<byte>(_buffer), ct).ConfigureAwait(false);
            // A Close frame discards any partly read message.
            if (result.MessageType == WebSocketMessageType.Close)
                return null;
            message.Write(_buffer, 0, result.Count);
            if (result.EndOfMessage)
                return Encoding.UTF8.GetString(message.ToArray());
        }
    }

    public void Dispose() => _socket.Dispose();
}
