using System.Buffers.Binary;
using System.Diagnostics;
using System.IO.Hashing;
using System.Net;
using System.Net.Sockets;
using PadForge.Engine;
using PadForge.Resources.Strings;

namespace PadForge.Services;

/// <summary>
/// The DSU (cemuhook) motion server the Dashboard switches on: a UDP server on 127.0.0.1 that answers
/// an emulator's requests with the protocol version and the first four slots' information, and sends
/// each client that asked for a slot's data (or every slot's) within the last five seconds that
/// slot's buttons, sticks, triggers, gyro and accelerometer every few milliseconds.
/// </summary>
public sealed class DsuMotionServer : IDisposable
{
    /// <summary>The port cemuhook asks at.</summary>
    internal const int DefaultPort = 26760;

    private const ushort ProtocolVersion = 1001;
    private const uint MessageVersion = 0x100000, MessageInfo = 0x100001, MessageData = 0x100002;

    /// <summary>The slots the protocol has room for.</summary>
    private const int Slots = 4;

    /// <summary>How long a request for data holds: a client asks again within it or the data stops.</summary>
    private const long SubscriptionMs = 5000;

    private const long SendIntervalMs = 4;

    /// <summary><c>SIO_UDP_CONNRESET</c>: a client gone does not turn the next receive into a reset.</summary>
    private const int SIO_UDP_CONNRESET = unchecked((int)0x9800000C);

    /// <summary>A slot's state as a client sees it (gyro in °/s, accelerometer in G, SDL's axes); null while it is not connected.</summary>
    private readonly Func<int, Gamepad?> _readSlot;

    /// <summary>(client, slot or -1 for every slot) → when it last asked, on the server's clock; the server's thread alone uses these two.</summary>
    private readonly Dictionary<(IPEndPoint Client, int Slot), long> _requests = new();
    private readonly Dictionary<IPEndPoint, uint> _packetNumbers = new();
    private readonly uint _serverId = (uint)Random.Shared.Next();
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private Socket? _socket;
    private Thread? _thread;
    private volatile bool _running;

    public DsuMotionServer(Func<int, Gamepad?> readSlot) => _readSlot = readSlot;

    public GameModServer.ServerState State { get; private set; } = GameModServer.ServerState.Stopped;
    public int Port { get; private set; }

    /// <summary>Raised on the thread that starts or stops the server.</summary>
    public event EventHandler? StatusChanged;

    /// <summary>Binds 127.0.0.1:<paramref name="port"/> and starts serving; false (left stopped) when the port is taken or the start fails.</summary>
    public bool Start(int port)
    {
        if (_running)
            return true;
        Port = port;
        try
        {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try { _socket.IOControl(SIO_UDP_CONNRESET, new byte[4], null); } catch { }
            _socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
            _running = true;
            _thread = new Thread(Serve) { Name = "PadForge.DsuMotionServer", IsBackground = true };
            _thread.Start();
        }
        catch (Exception ex)
        {
            _socket?.Dispose();
            _socket = null;
            SetState(ex is SocketException { SocketErrorCode: SocketError.AddressAlreadyInUse }
                ? GameModServer.ServerState.PortInUse : GameModServer.ServerState.Failed);
            return false;
        }
        SetState(GameModServer.ServerState.Listening);
        return true;
    }

    public void Stop()
    {
        if (!_running)
            return;
        _running = false;
        try { _socket?.Close(); } catch { }
        _thread?.Join(2000);
        _thread = null;
        _socket = null;
        _requests.Clear();
        _packetNumbers.Clear();
        SetState(GameModServer.ServerState.Stopped);
    }

    public void Dispose() => Stop();

    /// <summary>The status line, as the game mod receiver words its own.</summary>
    public string FormatStatus()
    {
        var s = Strings.Instance;
        return State switch
        {
            GameModServer.ServerState.Listening => string.Format(s.Server_ListeningOn_Format, Port),
            GameModServer.ServerState.PortInUse => string.Format(s.Server_PortInUse_Format, Port),
            GameModServer.ServerState.Failed => s.Server_FailedToStart,
            _ => s.Common_Stopped,
        };
    }

    private void SetState(GameModServer.ServerState state)
    {
        State = state;
        StatusChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Answers each request as it comes and sends the data asked for every <see cref="SendIntervalMs"/>.</summary>
    private void Serve()
    {
        var buffer = new byte[1024];
        EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
        long nextSend = 0;
        while (_running)
        {
            try
            {
                // Waits a millisecond for a request while data is asked for, half a second while none is.
                if (_socket!.Poll(_requests.Count > 0 ? 1000 : 500_000, SelectMode.SelectRead) && _socket.ReceiveFrom(buffer, ref remote) is var n && remote is IPEndPoint client)
                    Answer(buffer.AsSpan(0, n), client);
                if (_clock.ElapsedMilliseconds >= nextSend)
                {
                    nextSend = _clock.ElapsedMilliseconds + SendIntervalMs;
                    SendData();
                }
            }
            catch (Exception) when (!_running)
            {
                break;
            }
            catch
            {
                // A bad datagram or a client gone must not end the server.
            }
        }
    }

    /// <summary>
    /// One client datagram: "DSUC", the protocol version, the length after the header, its CRC, the
    /// client's id, then the message type and its payload.
    /// </summary>
    private void Answer(ReadOnlySpan<byte> datagram, IPEndPoint client)
    {
        if (datagram.Length < 20 || !datagram[..4].SequenceEqual("DSUC"u8))
            return;
        var payload = datagram[20..];
        switch (BinaryPrimitives.ReadUInt32LittleEndian(datagram[16..]))
        {
        case MessageVersion:
            var version = Packet(MessageVersion, 2);
            BinaryPrimitives.WriteUInt16LittleEndian(version.AsSpan(20), ProtocolVersion);
            Send(version, client);
            break;
        case MessageInfo when payload.Length >= 4:
            // The number of slots asked about, then one byte a slot.
            int count = Math.Min(BinaryPrimitives.ReadInt32LittleEndian(payload), Math.Min(Slots, payload.Length - 4));
            for (int i = 0; i < count; i++)
            {
                var info = Packet(MessageInfo, 12);
                Describe(info, payload[4 + i], payload[4 + i] < Slots && _readSlot(payload[4 + i]) != null);
                Send(info, client);
            }
            break;
        case MessageData when payload.Length >= 2:
            // Flag 1: the slot of the next byte; otherwise (every slot, or a MAC address, which no
            // slot here has) every slot.
            _requests[(client, (payload[0] & 1) != 0 ? payload[1] : -1)] = _clock.ElapsedMilliseconds;
            break;
        }
    }

    /// <summary>Sends each connected slot's data to the clients that asked for it lately; forgets the requests that lapsed.</summary>
    private void SendData()
    {
        foreach (var lapsed in _requests.Where(r => _clock.ElapsedMilliseconds - r.Value > SubscriptionMs).ToList())
            _requests.Remove(lapsed.Key);
        for (int slot = 0; slot < Slots; slot++)
        {
            var clients = _requests.Keys.Where(r => r.Slot == slot || r.Slot < 0).Select(r => r.Client).Distinct().ToList();
            if (clients.Count == 0 || _readSlot(slot) is not { } pad)
                continue;
            foreach (var client in clients)
            {
                _packetNumbers[client] = _packetNumbers.GetValueOrDefault(client) + 1;
                Send(DataPacket(slot, pad, _packetNumbers[client]), client);
            }
        }
    }

    /// <summary>
    /// A slot's data: the slot's description, connected, the packet's number for this client, the
    /// buttons (d-pad left, down, right, up, Options, R3, L3, Share from the top bit; then Y, B, A,
    /// X, R1, L1, R2, L2), the PS and touch buttons, the sticks (128 at rest, up positive), the
    /// analog d-pad, face buttons, shoulders and triggers, two touches, the motion's time in µs,
    /// the accelerometer in G and the gyro's pitch, yaw and roll in °/s, in the DualShock 4's axes.
    /// </summary>
    private byte[] DataPacket(int slot, Gamepad pad, uint number)
    {
        var packet = Packet(MessageData, 80);
        var p = packet.AsSpan(20);
        Describe(packet, slot, true);
        p[11] = 1;
        BinaryPrimitives.WriteUInt32LittleEndian(p[12..], number);
        ReadOnlySpan<ushort> first = [Gamepad.DPadLeft, Gamepad.DPadDown, Gamepad.DPadRight, Gamepad.DPadUp, Gamepad.Start, Gamepad.RightThumb, Gamepad.LeftThumb, Gamepad.Back];
        ReadOnlySpan<ushort> second = [Gamepad.Y, Gamepad.B, Gamepad.A, Gamepad.X, Gamepad.RightShoulder, Gamepad.LeftShoulder];
        for (int i = 0; i < first.Length; i++)
            if (pad.IsButtonPressed(first[i])) p[16] |= (byte)(0x80 >> i);
        for (int i = 0; i < second.Length; i++)
            if (pad.IsButtonPressed(second[i])) p[17] |= (byte)(0x80 >> i);
        if (pad.RightTrigger > 0) p[17] |= 0x02;
        if (pad.LeftTrigger > 0) p[17] |= 0x01;
        p[18] = pad.IsButtonPressed(Gamepad.Guide) ? (byte)1 : (byte)0;
        p[20] = (byte)((pad.ThumbLX + 32768) >> 8);
        p[21] = (byte)((pad.ThumbLY + 32768) >> 8);
        p[22] = (byte)((pad.ThumbRX + 32768) >> 8);
        p[23] = (byte)((pad.ThumbRY + 32768) >> 8);
        for (int i = 0; i < 4; i++)
            p[24 + i] = pad.IsButtonPressed(first[i]) ? (byte)255 : (byte)0;
        for (int i = 0; i < second.Length; i++)
            p[28 + i] = pad.IsButtonPressed(second[i]) ? (byte)255 : (byte)0;
        p[34] = (byte)(pad.RightTrigger >> 8);
        p[35] = (byte)(pad.LeftTrigger >> 8);
        BinaryPrimitives.WriteUInt64LittleEndian(p[48..], (ulong)(_clock.Elapsed.Ticks / 10));
        // SDL's axes turned into the DualShock 4's: the accelerometer reversed; pitch kept, yaw and roll reversed.
        ReadOnlySpan<float> motion = [-pad.AccelX, -pad.AccelY, -pad.AccelZ, pad.GyroX, -pad.GyroY, -pad.GyroZ];
        for (int i = 0; i < motion.Length; i++)
            BinaryPrimitives.WriteSingleLittleEndian(p[(56 + 4 * i)..], motion[i]);
        return packet;
    }

    /// <summary>
    /// The description both slot answers begin with: the slot, its state (2 connected, 0 not), its
    /// model (2: full gyro), connection and MAC address (none) and battery (not applicable).
    /// </summary>
    private static void Describe(byte[] packet, int slot, bool connected)
    {
        packet[20] = (byte)slot;
        packet[21] = connected ? (byte)2 : (byte)0;
        packet[22] = connected ? (byte)2 : (byte)0;
    }

    /// <summary>A server packet of the message type with room for its payload: "DSUS", the version, the length after the header, the CRC (written on sending) and this server's id.</summary>
    private byte[] Packet(uint type, int payload)
    {
        var packet = new byte[20 + payload];
        "DSUS"u8.CopyTo(packet);
        BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(4), ProtocolVersion);
        BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(6), (ushort)(4 + payload));
        BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(12), _serverId);
        BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(16), type);
        return packet;
    }

    /// <summary>Writes the CRC-32 of the whole packet (its CRC field zero) and sends it.</summary>
    private void Send(byte[] packet, IPEndPoint client)
    {
        BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(8), Crc32.HashToUInt32(packet));
        _socket?.SendTo(packet, client);
    }
}
