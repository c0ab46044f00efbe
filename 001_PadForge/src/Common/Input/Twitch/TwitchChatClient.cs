namespace PadForge.Common.Input.Twitch;

using System.Collections.Concurrent;
using PadForge.Engine;
using PadForge.Engine.Common;

/// <summary>
/// One anonymous Twitch chat read over a WebSocket on port 443, logged in as a <c>justinfan</c> number
/// with no account.
/// <para>
/// It listens and never posts to the channel, and only <see cref="Host"/>, the chat server the settings
/// name, is ever contacted.
/// </para>
/// <para>
/// A watchdog closes a socket that falls silent, because a dead TCP link can sit half open without
/// erroring.
/// </para>
/// </summary>
sealed class TwitchChatClient : IDisposable
{
    /// <summary>Twitch's chat server, the default for <see cref="TwitchChatRuntime.Server"/>.</summary>
    public static readonly Uri DefaultEndpoint = new("wss://irc-ws.chat.twitch.tv:443");

    /// <summary>The chat server's host.</summary>
    public string Host => Endpoint.IdnHost;

    /// <summary>The WebSocket address of the chat server.</summary>
    public Uri Endpoint { get; }

    /// <summary>How often a PING is sent while the link is otherwise quiet.</summary>
    public const int KeepAliveMs = 60_000;

    /// <summary>How long nothing of any kind may come back before we assume the link is dead.</summary>
    public const int SilenceMs = 90_000;

    public const int MaxRetryMs = 30_000;
    public const int FirstRetryMs = 1_000;

    internal int KeepAlivePeriodMs { get; init; } = KeepAliveMs;
    internal int SilencePeriodMs { get; init; } = SilenceMs;

    /// <summary>How long one connection may take before the attempt is called off.</summary>
    public const int ConnectMs = 15_000;

    /// <summary>How long the channel may stay unanswered before the JOIN is sent again.</summary>
    public const int JoinAnswerMs = 10_000;

    internal int ConnectPeriodMs { get; init; } = ConnectMs;
    internal int JoinAnswerPeriodMs { get; init; } = JoinAnswerMs;

    /// <summary>How many message ids to remember, to not act on the same line twice.</summary>
    public const int RememberedIds = 256;

    private readonly CancellationTokenSource _stop = new();
    private readonly object _lock = new();
    private readonly string _channel;
    private readonly Func<IChatSocket> _newSocket;

    private Task? _loop;
    private TwitchChatState _state;
    private string _problem = string.Empty;
    private int _statusVersion;
    private bool _joined;

    private readonly HashSet<string> _seenIds = new(StringComparer.Ordinal);
    private readonly Queue<string> _seenOrder = new();

    /// <summary>One chat line: sender, the name to show, whether they are a moderator (or the streamer),
    /// whether they are the streamer, and the message text.</summary>
    public event Action<string, string, bool, bool, string>? Message;

    /// <summary><paramref name="endpoint"/> null reads the server from <see cref="TwitchChatRuntime.Server"/>.</summary>
    public TwitchChatClient(string channel, Func<IChatSocket>? newSocket = null, Uri? endpoint = null)
    {
        _channel = channel ?? throw new ArgumentNullException(nameof(channel));
        Endpoint = endpoint ?? TwitchChatRuntime.Server;
        _newSocket = newSocket ?? (() => new WebChatSocket());
    }

    /// <summary>Lower-case and cleaned the way Twitch stores it; empty when it is no channel at all.</summary>
    public static string NormalizeChannel(string? channel)
    {
        // Null, empty and whitespace-only input all give the empty string, which callers take to
        // mean no channel.
        if (string.IsNullOrWhiteSpace(channel))
            return string.Empty;

        var value = channel.Trim();
        foreach (var scheme in new[] { "https://", "http://" })
            if (value.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
                value = value[scheme.Length..];
        foreach (var site in new[] { "www.", "m.", "twitch.tv/" })
            if (value.StartsWith(site, StringComparison.OrdinalIgnoreCase))
                value = value[site.Length..];

        value = value.TrimStart('#').TrimEnd('/').ToLowerInvariant();
        // A name longer than 25 characters is refused outright, not cut short.
        if (value.Length == 0 || value.Length > 25)
            return string.Empty;
        foreach (var c in value)
        {
            var letter = c is >= 'a' and <= 'z';
            var number = c is >= '0' and <= '9';
            // Anything outside ASCII a-z, 0-9 and underscore rejects the whole name rather than
            // being stripped.
            if (!letter && !number && c != '_')
                return string.Empty;
        }
        return value;
    }

    public string Channel => _channel;

    public TwitchChatState State { get { lock (_lock) return _state; } }

    public string Problem { get { lock (_lock) return _problem; } }

    public int StatusVersion { get { lock (_lock) return _statusVersion; } }

    public void Start()
    {
        lock (_lock)
        {
            // A second Start is a no-op, so only one loop ever runs per client.
            if (_loop is not null)
                return;

            _loop = Task.Run(() => RunAsync(SessionAsync, Task.Delay, _stop.Token));
        }
    }

    /// <summary>Sets state and problem together, bumping <see cref="StatusVersion"/> only on a change.</summary>
    private void SetState(TwitchChatState state, string? problem)
    {
        lock (_lock)
        {
            if (_state == state && _problem == problem)
                return;
            _state = state;
            _problem = problem ?? string.Empty;
            _statusVersion++;
        }
    }

    /// <summary>
    /// Runs sessions until stopped, waiting between failed attempts with a delay that doubles up to
    /// <see cref="MaxRetryMs"/> and starts over after a session that joined or was asked to reconnect.
    /// </summary>
    internal async Task RunAsync(
        Func<CancellationToken, Task<bool>> session,
        Func<int, CancellationToken, Task> wait,
        CancellationToken ct)
    {
        var delayMs = FirstRetryMs;
        while (!ct.IsCancellationRequested)
        {
            // The last problem text stays visible while the next attempt connects.
            SetState(TwitchChatState.Connecting, Problem);
            var reconnectNow = false;
            var problem = string.Empty;
            _joined = false;
            try
            {
                reconnectNow = await session(ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                return;
            }
            catch (Exception ex)
            {
                problem = ex.Message;
                // Problem still holds the previous text here, so a failure that repeats
                // identically is logged once, not on every retry.
                if (problem != Problem)
                    SdlDiagLog.WriteLine($"Twitch chat: #{_channel}: {problem}");
            }

            if (ct.IsCancellationRequested)
                return;
            // A session that joined or was told to reconnect counts as healthy, so back-off starts
            // over at FirstRetryMs.
            if (reconnectNow || _joined)
                delayMs = FirstRetryMs;

            SetState(TwitchChatState.Retrying, problem);
            // A server-requested reconnect goes straight to a new session without waiting.
            if (!reconnectNow)
            {
                try
                {
                    await wait(delayMs, ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                // The delay runs 1000, 2000, 4000, 8000, 16000 ms, then 30000 ms from the sixth
                // failure on.
                delayMs = Math.Min(delayMs * 2, MaxRetryMs);
            }
        }
    }

    /// <summary>Refused up front when outbound access to <see cref="Host"/> is blocked.</summary>
    private async Task<bool> SessionAsync(CancellationToken ct)
    {
        if (OutboundNetworkGate.RefusesHost(Host))
            throw new InvalidOperationException($"Twitch could not be reached.");

        using var socket = _newSocket();
        return await ReadAsync(socket, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns true if Twitch itself asked for a fresh connection.
    ///
    /// The read races the keep-alive, silence and rejoin timers, so a quiet stream still sends its
    /// PINGs. A receive still in flight when a timer wins is left running and awaited again:
    /// restarting it would tear the WebSocket frame between two reads and corrupt the stream.
    /// </summary>
    internal async Task<bool> ReadAsync(IChatSocket socket, CancellationToken ct)
    {
        using (var connecting = CancellationTokenSource.CreateLinkedTokenSource(ct))
        {
            // The timeout covers only the connect; the outer token alone governs everything after
            // it.
            connecting.CancelAfter(ConnectPeriodMs);
            try
            {
                await socket.ConnectAsync(Endpoint, connecting.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                throw new TimeoutException("Twitch did not answer the connection.");
            }
        }
        // Handle reads the id, display-name, mod and msg-id tags, which Twitch sends only after
        // this capability request.
        await socket.SendAsync("CAP REQ :twitch.tv/tags twitch.tv/commands", ct).ConfigureAwait(false);
        await socket.SendAsync("PASS SCHMOOPIIE", ct).ConfigureAwait(false);
        var nick = "justinfan" + Random.Shared.Next(JoinAnswerMs, 100_000);
        await socket.SendAsync($"NICK {nick}", ct).ConfigureAwait(false);
        await socket.SendAsync($"JOIN #{_channel}", ct).ConfigureAwait(false);

        // TickCount64 is monotonic, so a wall-clock change cannot fire or starve the timers.
        var lastPing = Environment.TickCount64;
        var lastFrame = lastPing;
        // The first re-JOIN comes after JoinAnswerPeriodMs; later ones are spaced
        // KeepAlivePeriodMs apart.
        var askAgainAt = lastPing + JoinAnswerPeriodMs;
        Task<string?>? receiving = null;
        try
        {
            while (!ct.IsCancellationRequested)
            {
                // A receive still pending from an earlier turn is reused, never replaced.
                receiving ??= socket.ReceiveAsync(ct);
                if (!receiving.IsCompleted)
                {
                    var now = Environment.TickCount64;
                    // Any frame at all, including the server's PONG, resets the silence timer.
                    if (now - lastFrame >= SilencePeriodMs)
                        throw new TimeoutException("Twitch stopped answering.");
                    if (now - lastPing >= KeepAlivePeriodMs)
                    {
                        await socket.SendAsync("PING :tmi.twitch.tv", ct).ConfigureAwait(false);
                        lastPing = now;
                    }
                    if (!_joined && now >= askAgainAt)
                    {
                        // An unanswered JOIN shows as no chat, so a misspelled channel is not left looking
                        // like it is about to work, and the JOIN is asked again.
                        SetState(TwitchChatState.NoChat, string.Empty);
                        await socket.SendAsync($"JOIN #{_channel}", ct).ConfigureAwait(false);
                        askAgainAt = now + KeepAlivePeriodMs;
                    }

                    // Sleeps only until the earliest timer falls due; with lastPing 0 and
                    // lastFrame 30000 that is 60000.
                    var wakeAt = Math.Min(lastPing + KeepAlivePeriodMs, lastFrame + SilencePeriodMs);
                    if (!_joined)
                        wakeAt = Math.Min(wakeAt, askAgainAt);
                    using var due = CancellationTokenSource.CreateLinkedTokenSource(ct);
                    // The delay is at least 1 ms, so a timer already overdue cannot make a zero or
                    // negative wait.
                    await Task.WhenAny(receiving, Task.Delay((int)Math.Max(1, wakeAt - now), due.Token)).ConfigureAwait(false);
                    // Cancelling the losing delay stops a timer from piling up on every pass.
                    due.Cancel();
                    if (!receiving.IsCompleted)
                        continue;
                }

                // Awaiting the completed task rethrows a receive failure into the session, which
                // ends it.
                var frame = await receiving.ConfigureAwait(false);
                receiving = null;
                lastFrame = Environment.TickCount64;
                // A null frame means the server closed the socket.
                if (frame is null)
                    throw new InvalidOperationException("Twitch closed the connection.");

                // One frame can carry several CRLF-separated lines.
                foreach (var raw in frame.Split("\r\n", StringSplitOptions.RemoveEmptyEntries))
                {
                    var outcome = Handle(IrcLine.Parse(raw), nick, out var reply);
                    // The PONG reply goes out before the outcome is acted on.
                    if (reply is not null)
                        await socket.SendAsync(reply, ct).ConfigureAwait(false);
                    if (outcome == LineOutcome.Joined)
                        _joined = true;
                    if (outcome == LineOutcome.Left)
                    {
                        // Out of the channel: ask to join again after a while, in case it comes back.
                        _joined = false;
                        askAgainAt = Environment.TickCount64 + KeepAlivePeriodMs;
                    }
                    if (outcome == LineOutcome.Reconnect)
                        return true;
                }
            }
            // Reached only once the token is cancelled.
            return false;
        }
        finally
        {
            // A receive still in flight when the socket is closed under it should not come back as an
            // unobserved exception.
            _ = receiving?.ContinueWith(
                    t => t.Exception,
                    CancellationToken.None,
                    TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled
                        | TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
        }
    }

    /// <summary>What one IRC line means to the read loop.</summary>
    internal enum LineOutcome { None, Joined, Reconnect, Message, Left }

    /// <summary>Notices that say the channel has no chat to read: suspended, gone, or taken down.
    /// Each one arrives where the JOIN acknowledgement would.</summary>
    private static readonly HashSet<string> s_noChatNotices = new(StringComparer.Ordinal)
    {
        "msg_channel_suspended", "msg_room_not_found", "tos_ban",
    };

    internal LineOutcome Handle(IrcLine? line, string nick, out string? reply)
    {
        reply = null;
        if (line is null)
            return LineOutcome.None;

        switch (line.Command)
        {
        case "PING":
            // The PONG echoes the PING's own argument, falling back to the server name when it has
            // none.
            reply = "PONG :" + (line.Trailing ?? (line.Params.Count > 0 ? line.Params[0] : "tmi.twitch.tv"));
            return LineOutcome.None;
        case "RECONNECT":
            return LineOutcome.Reconnect;
        case "JOIN":
            // JOINs by other users are ignored; only our own nick confirms the channel.
            if (string.Equals(line.Nick, nick, StringComparison.OrdinalIgnoreCase))
            {
                SetState(TwitchChatState.Reading, string.Empty);
                return LineOutcome.Joined;
            }
            return LineOutcome.None;
        case "PART":
            // Only our own PART matters: the channel has dropped the bot.
            if (!string.Equals(line.Nick, nick, StringComparison.OrdinalIgnoreCase))
                return LineOutcome.None;
            SetState(TwitchChatState.NoChat, string.Empty);
            return LineOutcome.Left;
        case "NOTICE":
            // Other notices fall through to None.
            if (!s_noChatNotices.Contains(line.Tag("msg-id")))
                break;
            SetState(TwitchChatState.NoChat, string.Empty);
            return LineOutcome.Left;
        case "PRIVMSG":
            if (line.Trailing is null)
                break;
            // Twitch may deliver the same message more than once: kept once here by its id.
            if (!FirstTimeSeen(line.Tag("id")))
                return LineOutcome.None;

            var name = line.Tag("display-name");
            if (name.Length == 0)
                name = line.Nick;
            // The streamer is recognised by a nick equal to the channel name, and always counts as
            // a moderator.
            var streamer = string.Equals(line.Nick, _channel, StringComparison.OrdinalIgnoreCase);
            var mod = streamer || line.Tag("mod") == "1";
            Message?.Invoke(line.Nick, name, mod, streamer, line.Trailing);
            return LineOutcome.Message;
        }
        return LineOutcome.None;
    }

    /// <summary>False when a message with this id has passed through here already.</summary>
    private bool FirstTimeSeen(string id)
    {
        // Lines without an id cannot be deduplicated and are always passed through.
        if (id.Length == 0)
            return true;
        if (!_seenIds.Add(id))
            return false;

        _seenOrder.Enqueue(id);
        // Memory stays at RememberedIds entries, oldest evicted first, so a repeat arriving after
        // 256 newer ids is delivered again.
        if (_seenOrder.Count > RememberedIds)
            _seenIds.Remove(_seenOrder.Dequeue());
        return true;
    }

    public void Dispose()
    {
        // Cancelling first lets the loop leave its waits before Dispose checks on it.
        _stop.Cancel();
        Task? loop;
        lock (_lock) loop = _loop;
        // Waits at most 50 ms and swallows any error; the loop may still be finishing after
        // Dispose returns.
        try { loop?.Wait(50); } catch { /* shutting down */ }
    }
}
