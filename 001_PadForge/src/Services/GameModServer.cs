using System.Net;
using System.Net.Sockets;
using PadForge.Common.Input;
using PadForge.Resources.Strings;

namespace PadForge.Services;

/// <summary>
/// The local UDP receiver that Game Mods talks to on 127.0.0.1.
///
/// <para>Every datagram is answered with the current controller status list
/// (<see cref="GameModStatusDevices"/>). Each source port is mapped to the process that
/// owns it, and the PlayStation instructions the datagram carries are applied to that
/// sender's controllers. A sender whose process has gone, or whose port has been silent
/// for too long, is released along with every effect it was holding.</para>
///
/// <para>Once listening, the bound port is written to the port file that Game Mods
/// reads.</para>
/// </summary>
public sealed class GameModServer : IDisposable
{
    #region Constants

    /// <summary>Game Mods' well-known port.</summary>
    internal const int DefaultPort = 6969;

    /// <summary><c>SIO_UDP_CONNRESET</c>: stops an ICMP port-unreachable turning the
    /// loop's next receive into a spurious <c>ConnectionReset</c>.</summary>
    private const int SIO_UDP_CONNRESET = unchecked((int)0x9800000C);

    /// <summary>How often the senders are re-checked while nothing is arriving; also the
    /// socket's receive timeout.</summary>
    private const int WatchMs = 500;

    #endregion

    #region Fields

    /// <summary>When set, <see cref="DefaultPort"/> is refused as if it were taken, so a
    /// test run never seizes the port an installed Game Mods listens on.</summary>
    internal static bool OffLimitsForTest;

    private Socket? _socket;
    private Thread? _receiveThread;
    /// <summary>
    /// Volatile because Stop clears it on another thread and the receive loop must see that on its
    /// next pass.
    /// </summary>
    private volatile bool _running;
    private int _port;

    /// <summary>Every sender holding an effect right now, one per process. This list — not
    /// the port table — is what is watched for going away, so it covers senders the port
    /// table has since lost.</summary>
    private readonly List<GameModSender> _senders = new();

    /// <summary>Guards <see cref="_senders"/>, <see cref="_ports"/> and the last-sender
    /// fields against readers on other threads.</summary>
    private readonly object _sendersLock = new();

    /// <summary>port → sender, so a datagram maps back to its process without scanning the
    /// senders.</summary>
    private readonly Dictionary<int, PortSeen> _ports = new();

    /// <summary>
    /// Recorded even while stopped, but Start overwrites it with its own argument.
    /// </summary>
    private bool _standInWanted;
    private bool _disposed;

    /// <summary>The environment tick the watch last ran, so it can be rate-limited and
    /// does not run on every datagram.</summary>
    private long _lastWatchMs;

    /// <summary>
    /// These two drive the status line; they are written under _sendersLock so FormatStatus reads a
    /// matching pair.
    /// </summary>
    private GameModSender? _lastSender;
    private int _lastIndex;

    public ServerState State { get; private set; } = ServerState.Stopped;
    public int Port => _port;

    #endregion

    #region Events

    public event EventHandler? StatusChanged;

    #endregion

    #region Lifecycle

    /// <summary>Binds 127.0.0.1:<paramref name="port"/> and starts the receive loop.
    /// <paramref name="standIn"/> also starts the DualSense Y stand-in.
    /// Returns false (leaving the server stopped) if the port is taken or the start
    /// fails.</summary>
    public bool Start(int port, bool standIn)
    {
        if (_running)
            return true;

        // Set before any failure path, so a PortInUse status line names the port that was asked
        // for.
        _port = port;
        _standInWanted = standIn;

        // Under test the well-known port is treated as taken, so a test run can attach
        // to an arbitrary port but never to the one an installed Game Mods listens on.
        if (OffLimitsForTest && port == DefaultPort)
        {
            SetState(ServerState.PortInUse);
            return false;
        }

        try
        {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // A failure here is ignored; the loop's catch-all then absorbs any reset it would have
            // stopped.
            try { _socket.IOControl(SIO_UDP_CONNRESET, new byte[4], null); } catch { }
            // The receive times out every WatchMs, so the watch still runs when no datagram
            // arrives.
            _socket.ReceiveTimeout = WatchMs;
            _socket.Bind(new IPEndPoint(IPAddress.Loopback, port));

            // Loopback only: nothing off this machine is meant to reach the receiver.
            _running = true;
            // Background, so the loop never keeps the process alive. _running is already true, or
            // the loop would exit at once.
            _receiveThread = new Thread(ReceiveLoop) { Name = "PadForge.GameModServer", IsBackground = true };
            _receiveThread.Start();
        }
        catch (SocketException ex) when (ex.SocketErrorCode == SocketError.AddressAlreadyInUse)
        {
            _socket?.Dispose();
            _socket = null;
            SetState(ServerState.PortInUse);
            return false;
        }
        catch (Exception)
        {
            // Anything else — a socket-option failure, an unbindable loopback — must not
            // simply escape: report it as a state instead, which the UI already surfaces,
            // and leave the server stopped so a later attempt starts from a known state.
            _socket?.Dispose();
            _socket = null;
            SetState(ServerState.Failed);
            return false;
        }

        SetState(ServerState.Listening);
        // Runs on the thread pool so Start does not wait on file I/O, and only once the bind has
        // succeeded.
        ThreadPool.QueueUserWorkItem(_ => GameModPortFiles.Write(port));
        if (_standInWanted)
            DsxStandIn.Start();
        return true;
    }

    /// <summary>Starts or stops the DualSense Y presence that makes it stand down.</summary>
    public void SetStandIn(bool on)
    {
        _standInWanted = on;
        if (!_running)
            return;
        if (on) DsxStandIn.Start();
        else DsxStandIn.Stop();
    }

    public void Stop()
    {
        if (!_running)
            return;

        // _running is cleared before the close, so the SocketException the close raises in
        // ReceiveFrom ends the loop instead of being swallowed.
        DsxStandIn.Stop();
        _running = false;
        try { _socket?.Close(); } catch { }
        // Bounded wait: Stop carries on after 2 s even if the loop has not yet returned.
        _receiveThread?.Join(2000);
        _receiveThread = null;
        _socket = null;

        // The lock is held for the clear, since the sender lists are also read from other
        // threads. The lists are cleared rather than released one sender at a time: the
        // effects are cleared as a whole just before.
        GameModEffects.ClearAll();
        lock (_sendersLock)
        {
            foreach (var sender in _senders)
                sender.Dispose();
            _senders.Clear();
            _ports.Clear();
            _lastSender = null;
        }
        SetState(ServerState.Stopped);
    }

    /// <summary>
    /// StatusChanged is raised on whichever thread calls this, and Process also raises it from the
    /// receive thread.
    /// </summary>
    private void SetState(ServerState state)
    {
        State = state;
        StatusChanged?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    #region Receive loop

    private void ReceiveLoop()
    {
        // 64 KiB holds any UDP datagram, so none is truncated.
        var buffer = new byte[65536];
        EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
        while (_running)
        {
            try
            {
                int n = _socket!.ReceiveFrom(buffer, ref remote);

                // Only loopback senders are handled; anything else is dropped before it
                // costs the identification or the reply.
                if (remote is IPEndPoint peer && IPAddress.IsLoopback(peer.Address))
                    Process(buffer.AsSpan(0, n), peer);
            }
            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
            {
                // Nothing arrived; the watch below still runs.
            }
            catch (SocketException) when (!_running)
            {
                break;
            }
            catch (ObjectDisposedException)
            {
                break;
            }
            catch
            {
                // One bad datagram must not end a receiver that would need a restart
                // mid-play. Isolated so it cannot starve the watch below.
            }

            // Runs after every receive, timeout or error. Its own rate limit keeps it to one sweep
            // per WatchMs.
            try { WatchSenders(Environment.TickCount64); } catch { }
        }
    }

    /// <summary>Handles one inbound datagram: replies with the controller status, then
    /// applies every instruction it carries to that sender's pads.</summary>
    internal void Process(ReadOnlySpan<byte> datagram, IPEndPoint peer)
    {
        long now = Environment.TickCount64;
        var instructions = GameModProtocol.Parse(datagram);
        // Index is the first parameter of the first non-zero-type instruction that has parameters,
        // else 0. For example, [type 0], [type 5, {2, …}] gives 2.
        int index = 0;
        if (instructions != null)
        {
            foreach (var ins in instructions)
            {
                if (ins.Type != 0 && ins.Parameters.Length > 0)
                {
                    index = ins.Parameters[0];
                    break;
                }
            }
        }

        // Every datagram is answered, whether or not it carries an instruction.
        try
        {
            // The reply is built before this datagram's effects are applied. A send failure is
            // swallowed so the effects still apply.
            var status = GameModProtocol.BuildReply(GameModStatusDevices.Read(), index, DateTime.Now);
            _socket?.SendTo(status, peer);
        }
        catch { }

        // Unparseable or empty datagrams still get a reply, but create no sender, so polling alone
        // never costs an identification.
        if (instructions == null || instructions.Count == 0)
            return;

        var sender = SenderFor(peer.Port, now);
        bool changed = false;
        foreach (var ins in instructions)
        {
            GameModEffects.Apply(in ins, sender);
            if (!changed && ins.Type != 0 && ins.Parameters.Length > 0)
                changed = true; // a real PlayStation effect landed, not just discovery traffic
        }

        // The status line follows the latest sender and controller index that carried an
        // effect.
        if (changed)
        {
            // Raised only when the sender or index changes, so a steady stream of effects does not
            // flood listeners.
            if (!ReferenceEquals(_lastSender, sender) || _lastIndex != index)
            {
                lock (_sendersLock)
                {
                    _lastSender = sender;
                    _lastIndex = index;
                }
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>The sender that owns datagrams from <paramref name="port"/>. Identifying
    /// one is costly, so it happens once per port and not once per packet.</summary>
    private GameModSender SenderFor(int port, long now)
    {
        if (_ports.TryGetValue(port, out var seen))
        {
            var known = seen.Sender;
            // A sender with ProcessId 0 stays bound to its port even when IsGone reports true,
            // until WatchSenders releases it.
            if (!known.IsGone(now) || known.ProcessId == 0)
            {
                seen.LastMs = now;
                known.Touch(now);
                return known;
            }

            // The port's owner has gone: the port is a stranger's now, and answering its
            // packets with the old sender would let one game's effects move another's
            // controllers.
            Release(known);
        }

        // The process that owns the source port tells two concurrently running Game Mods
        // apart, and maps a new port of an already known process to its existing sender.
        int udpOwner = GameModSender.FindUdpOwner(port);
        GameModSender? sender = null;
        // Without a known owner, no existing sender is reused and each new port gets its own.
        if (udpOwner > 0)
        {
            foreach (var existing in _senders)
            {
                // A gone sender with the same process id is not revived; a fresh one is identified
                // instead.
                if (existing.ProcessId == udpOwner && !existing.IsGone(now))
                {
                    sender = existing;
                    break;
                }
            }
        }

        // Identified and published under the lock, so other threads never read the
        // lists mid-edit.
        lock (_sendersLock)
        {
            if (sender == null)
            {
                sender = GameModSender.Identify(port, udpOwner, now);
                _senders.Add(sender);
            }
            // Replaces any earlier entry for this port.
            _ports[port] = new PortSeen { Sender = sender, LastMs = now };
        }
        sender.Touch(now);
        return sender;
    }

    /// <summary>
    /// Drops ports that have been silent too long and releases senders whose process has
    /// gone, and with them every effect that was held for them.
    /// </summary>
    private void WatchSenders(long now)
    {
        // Rate-limited here rather than trusting how often the loop comes round.
        if (now - _lastWatchMs < WatchMs)
            return;
        // The 15 s expiry below only drops the port entry. Its sender stays in _senders until it
        // reports gone.
        _lastWatchMs = now;

        // A source port with no datagram for 15 s is dropped from the port table.
        List<int>? stale = null;
        foreach (var kv in _ports)
        {
            // For example, LastMs 1000 and now 16000 gives 15000, which is dropped.
            if (now - kv.Value.LastMs >= 15000)
                (stale ??= new List<int>()).Add(kv.Key);
        }
        if (stale != null)
        {
            // Under the lock, since the port table is also read from other threads.
            lock (_sendersLock)
            {
                foreach (int port in stale)
                    _ports.Remove(port);
            }
        }

        // Collected first because Release removes from _senders, which cannot change while it is
        // being enumerated.
        List<GameModSender>? gone = null;
        foreach (var sender in _senders)
        {
            if (sender.IsGone(now))
                (gone ??= new List<GameModSender>()).Add(sender);
        }
        if (gone == null)
            return;

        foreach (var sender in gone)
            Release(sender);

        // Raised once per sweep, and only when something was released.
        StatusChanged?.Invoke(this, EventArgs.Empty);
    }

    private void Release(GameModSender sender)
    {
        // The port removal is folded into the same critical section as the sender's, so
        // a reader never sees the sender gone from one structure but still registered
        // under its port in the other.
        lock (_sendersLock)
        {
            // A second Release of the same sender is a no-op, so it is never disposed twice.
            if (!_senders.Remove(sender))
                return; // already released

            // Every port that still maps to this sender goes with it.
            List<int>? stale = null;
            foreach (var kv in _ports)
            {
                if (ReferenceEquals(kv.Value.Sender, sender))
                    (stale ??= new List<int>()).Add(kv.Key);
            }
            if (stale != null)
            {
                foreach (int port in stale)
                    _ports.Remove(port);
            }

            // Cleared only when it is still this sender: a status line that has since
            // moved to a later Game Mods must not be blanked by an older one going away.
            if (ReferenceEquals(_lastSender, sender))
                _lastSender = null;
        }

        // Touches no GameModServer state, so it runs after the lock is let go.
        GameModEffects.ReleaseSender(sender);
        sender.Dispose();
    }

    /// <summary>
    /// The status line: the last sender's name and the controller its effects landed on.
    /// </summary>
    public string FormatStatus()
    {
        string? sender;
        int index;
        lock (_sendersLock)
        {
            // A sender with no name shows as the localized unknown sender. No sender at all gives
            // the plain listening line.
            sender = _lastSender == null ? null : _lastSender.Name ?? Strings.Instance.GameMods_UnknownSender;
            index = _lastIndex;
        }

        int controllerNumber = 0;
        int pastIndex = -1;
        if (sender != null)
        {
            var slots = GameModEffects.OrderedSlots();
            // A negative index is read as the first listed controller.
            int offset = index < 0 ? 0 : index;
            if (offset < slots.Length)
            {
                // For example, with slots [2, 0] and index 1, slot 0 is used; if it has no global
                // number (≤ 0), it shows as 1.
                controllerNumber = SettingsManager.SlotOrders.GetGlobalSlotNumber(slots[offset]);
                if (controllerNumber <= 0)
                    controllerNumber = slots[offset] + 1;
            }
            else if (slots.Length > 0)
            {
                // The index lies beyond the listed controllers.
                pastIndex = offset;
            }
        }

        return FormatStatus(State, _port, sender, controllerNumber, pastIndex);
    }

    /// <summary>Pure formatting of a status line, exposed for the runner.</summary>
    internal static string FormatStatus(ServerState state, int port, string? sender,
        int virtualController, int pastIndex = -1)
    {
        var s = Strings.Instance;
        // Arm order matters: no sender first, then a known controller, then no listed controller,
        // then past the list.
        return state switch
        {
            ServerState.Listening when sender == null => string.Format(s.Server_ListeningOn_Format, port),
            ServerState.Listening when virtualController > 0 => string.Format(s.GameMods_Sending_Format, port, sender, virtualController),
            ServerState.Listening when pastIndex < 0 => string.Format(s.GameMods_SendingNoController_Format, port, sender),
            ServerState.Listening => string.Format(s.GameMods_SendingPastControllers_Format, port, sender, pastIndex),
            ServerState.PortInUse => string.Format(s.GameMods_PortInUse_Format, port),
            ServerState.Failed => s.Server_FailedToStart,
            _ => s.Common_Stopped,
        };
    }

    public void Dispose()
    {
        // Idempotent; Stop itself does nothing when the server is not running.
        if (_disposed)
            return;

        Stop();
        _disposed = true;
    }

    #endregion

    /// <summary>One port's current owner and when a datagram last arrived on it.</summary>
    private sealed class PortSeen
    {
        /// <summary>
        /// Always set at construction in SenderFor.
        /// </summary>
        public GameModSender Sender = null!;
        public long LastMs;
    }

    /// <summary>Sender-table counts for the runner, so the tests can see that stale
    /// entries are removed.</summary>
    internal int PortCountForTest { get { lock (_sendersLock) return _ports.Count; } }
    internal int SenderCountForTest { get { lock (_sendersLock) return _senders.Count; } }

    public enum ServerState
    {
        Stopped,
        Listening,
        PortInUse,
        /// <summary>The bind or start threw something that was not a port clash. Not
        /// user-actionable, but recoverable: the next Start tries again from a clean
        /// state.</summary>
        Failed,
    }
}
