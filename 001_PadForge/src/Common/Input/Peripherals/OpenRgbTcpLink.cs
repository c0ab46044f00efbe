using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PadForge.Common.Input.Peripherals;

// The real link: a TCP connection to the SDK server. Reads accumulate into one buffer (so a
// 16-byte header split across segments can never desynchronise), and a send that stalls
// fails within SendTimeoutMs instead of freezing the caller.
internal sealed class OpenRgbTcpLink : IOpenRgbLink
{
    /// <summary>
    /// When set, Connect returns null before any socket is created.
    /// </summary>
    internal static bool OffLimitsForTest;

    // A send that cannot move within this long means the server stopped draining — dead.
    internal const int SendTimeoutMs = 250;

    private const int HeaderSize = 16;
    /// <summary>
    /// 8 MiB (8,388,608 bytes). A header advertising more closes the link, and the cap keeps the
    /// (int) casts in Take from overflowing.
    /// </summary>
    private const uint MaxPacketLength = 8 * 1024 * 1024;

    private readonly TcpClient _client;
    private readonly Socket _socket;
    private int _closed;
    private readonly object _sendGate = new();
    /// <summary>
    /// Bytes received but not yet taken as a packet. This can be the tail of one packet followed by
    /// the start of the next.
    /// </summary>
    private readonly List<byte> _buffer = new();
    private readonly byte[] _chunk = new byte[16384];

    private OpenRgbTcpLink(TcpClient client)
    {
        _client = client;
        _socket = client.Client;
    }

    internal static IOpenRgbLink? Connect(OpenRgbServerAddress address, int timeoutMs)
    {
        if (OffLimitsForTest)
            return null;

        var client = new TcpClient(address.Host.AddressFamily);
        try
        {
            client.NoDelay = true;
            client.SendTimeout = SendTimeoutMs;
            var connect = client.ConnectAsync(address.Host, address.Port);
            // Only a faulted connect reaches this. Reading its Exception marks it observed, so a
            // connect that fails after Wait gave up raises no unobserved task exception.
            connect.ContinueWith(static t => t.Exception, TaskContinuationOptions.NotOnRanToCompletion
                | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
            // Wait throws if the connect faulted in time, and the catch turns that into null. On a
            // timeout the client is disposed, which abandons the pending connect.
            if (!connect.Wait(timeoutMs) || !client.Connected)
            {
                client.Dispose();
                return null;
            }

            return new OpenRgbTcpLink(client);
        }
        catch
        {
            try { client.Dispose(); } catch { }
            return null;
        }
    }

    public bool Send(byte[] packet)
    {
        if (packet == null || System.Threading.Volatile.Read(ref _closed) != 0)
            return false;

        // Serialises senders so the bytes of two packets never interleave on the stream.
        lock (_sendGate)
        {
            try
            {
                // Send honours SendTimeout; a timeout or a short write fails the link.
                int offset = 0;
                while (offset < packet.Length)
                {
                    int sent = _socket.Send(packet, offset, packet.Length - offset, SocketFlags.None);
                    if (sent <= 0)
                        return false;
                    offset += sent;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    public OpenRgbReceive Receive(int timeoutMs, out OpenRgbPacket? packet)
    {
        packet = null;
        long deadline = Environment.TickCount64 + Math.Max(0, timeoutMs);
        while (true)
        {
            if (System.Threading.Volatile.Read(ref _closed) != 0)
                return OpenRgbReceive.Closed;

            // Buffered bytes are checked first, so a packet already received returns without
            // touching the socket.
            var status = Take(out packet);
            if (status != OpenRgbReceive.Timeout)
                return status;

            long waitMs = deadline - Environment.TickCount64;
            if (waitMs < 0)
                waitMs = 0;

            try
            {
                // Poll takes microseconds: 1000 ms becomes 1,000,000, clamped to int.MaxValue. A
                // timeout of 0 only checks readiness and does not block.
                if (!_socket.Poll((int)Math.Min(waitMs * 1000, int.MaxValue), SelectMode.SelectRead))
                    return OpenRgbReceive.Timeout;

                int n = _socket.Receive(_chunk, 0, _chunk.Length, SocketFlags.None);
                // The socket was readable but gave zero bytes, which means the peer closed.
                if (n <= 0)
                    return OpenRgbReceive.Closed;

                for (int i = 0; i < n; i++)
                    _buffer.Add(_chunk[i]);
            }
            catch
            {
                return OpenRgbReceive.Closed;
            }
        }
    }

    // Returns a complete packet once the buffer holds the whole body, Timeout while it is
    // still partial, Closed once the header is bad or advertises more than the cap.
    private OpenRgbReceive Take(out OpenRgbPacket? packet)
    {
        packet = null;
        if (_buffer.Count < HeaderSize)
            return OpenRgbReceive.Timeout;

        var header = new byte[HeaderSize];
        _buffer.CopyTo(0, header, 0, header.Length);
        if (!OpenRgbProtocol.TryReadHeader(header, out uint device, out uint id, out uint length)
            || length > MaxPacketLength)
            return OpenRgbReceive.Closed;

        if (_buffer.Count < HeaderSize + length)
            return OpenRgbReceive.Timeout;

        var body = new byte[(int)length];
        _buffer.CopyTo(HeaderSize, body, 0, (int)length);
        // Header and body leave the buffer only together. Until the body is complete, the header
        // stays put and is reparsed on each call.
        _buffer.RemoveRange(0, HeaderSize + (int)length);
        packet = new OpenRgbPacket(device, id, body);
        return OpenRgbReceive.Packet;
    }

    public void Dispose()
    {
        // Only the first call disposes. Send and Receive read _closed and stop after it.
        if (System.Threading.Interlocked.Exchange(ref _closed, 1) != 0)
            return;

        try { _client.Dispose(); } catch { }
    }
}
