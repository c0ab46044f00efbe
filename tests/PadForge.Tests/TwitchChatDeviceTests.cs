/*
 * Tests run the Twitch chat row end to end over FakeChatSocket, and test its parts directly. Those
 * parts are the device's HandleMessage, ChatTurns with an injected clock and approval mode, and
 * TwitchChatClient.Handle with its line outcomes. The socket queues lines in a channel that
 * ReceiveAsync waits on, and it echoes a JOIN under the nick sent before it. TwitchChatRuntime
 * holds static settings, so each test starts and ends by resetting it.
 */
using System.Diagnostics;
using System.Threading.Channels;
using PadForge.Common.Input.Twitch;

namespace PadForge.Tests;

/// <summary>The Twitch chat row: chat lines through a fake socket become button presses, as the turn rules allow.</summary>
public sealed class TwitchChatDeviceTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so this constructor and Dispose reset the runtime
    /// around every test.
    /// </summary>
    public TwitchChatDeviceTests() => TwitchChatRuntime.ResetForTest();

    public void Dispose() => TwitchChatRuntime.ResetForTest();

    /// <summary>A chat server in memory: answers the JOIN and delivers the lines a test says.</summary>
    private sealed class FakeChatSocket : IChatSocket
    {
        /// <summary>
        /// Unbounded, so Say never blocks. ReceiveAsync waits here until a line is queued or the
        /// token is cancelled.
        /// </summary>
        private readonly Channel<string> _incoming = Channel.CreateUnbounded<string>();
        /// <summary>
        /// Remembered from the NICK line, so the JOIN echo comes back under the same nick.
        /// </summary>
        private string _nick = string.Empty;
        private int _id;
        public readonly List<string> Sent = [];
        public Uri? Connected;

        public Task ConnectAsync(Uri uri, CancellationToken ct) { Connected = uri; return Task.CompletedTask; }

        public Task SendAsync(string line, CancellationToken ct)
        {
            lock (Sent) Sent.Add(line);
            // NICK is stored, and JOIN is answered with the echo the client waits for. Other lines
            // are only recorded.
            if (line.StartsWith("NICK ", StringComparison.Ordinal))
                _nick = line[5..];
            else if (line.StartsWith("JOIN ", StringComparison.Ordinal))
                _incoming.Writer.TryWrite($":{_nick}!{_nick}@{_nick}.tmi.twitch.tv {line}");
            return Task.CompletedTask;
        }

        public async Task<string?> ReceiveAsync(CancellationToken ct) => await _incoming.Reader.ReadAsync(ct);

        /// <summary>
        /// Each message gets a new id from _id, so repeated text is not dropped by the client's id
        /// check. The login is the lowercased user name.
        /// </summary>
        public void Say(string channel, string user, string text, bool mod = false)
            => _incoming.Writer.TryWrite(
                $"@display-name={user};id=m{Interlocked.Increment(ref _id)};mod={(mod ? 1 : 0)} :{user.ToLowerInvariant()}!u@u.tmi.twitch.tv PRIVMSG #{channel} :{text}");

        /// <summary>
        /// Completing the writer lets pending and later reads finish with an error instead of
        /// hanging.
        /// </summary>
        public void Dispose() => _incoming.Writer.TryComplete();
    }

    private static bool WaitFor(Func<bool> done, int ms = 5000) => TouchSenseTests.WaitFor(done, ms);

    [Fact]
    public void AChatCommandThroughTheSocketPressesAndReleasesItsButtonOnItsTimeline()
    {
        var server = new Uri("ws://localhost/chat");
        // The row connects to this server, as the Connected assert shows.
        TwitchChatRuntime.Server = server;
        var socket = new FakeChatSocket();
        using var row = new TwitchChatDevice("#SomeStreamer", 0, () => socket);
        Assert.True(row.Open());

        Assert.True(WaitFor(() => row.State == TwitchChatState.Reading));
        Assert.Equal(server, socket.Connected);
        // The channel "#SomeStreamer" is joined in lower case.
        lock (socket.Sent) Assert.Contains("JOIN #somestreamer", socket.Sent);

        // "a" is button 1 of the usual words; a plain press lasts 200 ms.
        var clock = Stopwatch.StartNew();
        socket.Say("somestreamer", "Viewer", "!a");
        // The loop records when button 1 goes down and when it comes back up, using the stopwatch
        // started just before the chat line was sent.
        long down = -1, up = -1;
        bool anyWhileDown = false;
        Assert.True(WaitFor(() =>
        {
            var state = row.GetCurrentState()!;
            // Buttons[0] is sampled at the moment button 1 is first seen down and is expected to
            // be held too.
            if (down < 0 && state.Buttons[1]) { down = clock.ElapsedMilliseconds; anyWhileDown = state.Buttons[0]; }
            if (down >= 0 && !state.Buttons[1]) up = clock.ElapsedMilliseconds;
            return up >= 0;
        }));
        Assert.True(anyWhileDown);
        // The 100 to 1000 ms range leaves room around the 200 ms press for polling and scheduling.
        Assert.InRange(up - down, 100, 1000);
        Assert.False(row.GetCurrentState()!.Buttons[2]);
    }

    [Fact]
    public void ViewerVotesGrantAClaimAndThenOnlyTheOwnerPlays()
    {
        TwitchChatRuntime.ClaimApproval = TwitchClaimApproval.Viewers;
        // There is no channel and no socket; AttachForTest makes the row accept HandleMessage
        // calls directly.
        using var row = new TwitchChatDevice(string.Empty, 0);
        row.AttachForTest();

        row.HandleMessage("Alice", false, "!claim");
        row.HandleMessage("Alice", false, "!accept @alice");
        // A viewer cannot vote for their own claim.
        Assert.Contains("cannot approve your own", row.Snapshot().Notice);
        row.HandleMessage("Bob", false, "!accept @alice");
        Assert.Null(row.Snapshot().Owner);
        // One vote from Bob is recorded but does not yet grant the claim.
        Assert.Equal(1, row.Snapshot().Requests.Single().Votes);
        row.HandleMessage("Carol", false, "!claim @Alice");
        // Carol's "!claim @Alice" counts as the second vote and makes Alice the owner.
        Assert.Equal("Alice", row.Snapshot().Owner);

        // Dave may not play while Alice holds control; Alice may.
        row.HandleMessage("Dave", false, "!a");
        // The pause gives a wrongly accepted press time to appear before the check.
        Thread.Sleep(100);
        Assert.False(row.GetCurrentState()!.Buttons[1]);
        row.HandleMessage("Alice", false, "!b");
        Assert.True(WaitFor(() => row.GetCurrentState()!.Buttons[2]));

        // Only the owner or a moderator ends the claim.
        row.HandleMessage("Dave", false, "!release");
        Assert.Equal("Alice", row.Snapshot().Owner);
        row.HandleMessage("Alice", false, "!release");
        Assert.Null(row.Snapshot().Owner);
    }

    [Fact]
    public void UnderStreamerApprovalAModeratorCannotGrantButTheStreamerCan()
    {
        // The clock stays at 0 and only the streamer may approve.
        var turns = new ChatTurns(() => 0, () => TwitchClaimApproval.Streamer);
        Assert.True(turns.Handle("Eve", false, "claim", "", false, _ => false));
        Assert.True(turns.Handle("Mod", true, "accept", "@eve", false, _ => false));
        Assert.Null(turns.Owner);
        // Under Streamer approval a moderator's accept is refused with a notice.
        Assert.Contains("only the streamer", turns.Notice);
        // The broadcaster flag is what lets this accept grant control.
        turns.Handle("Streamer", true, "accept", "@eve", false, _ => false, broadcaster: true);
        Assert.Equal("Eve", turns.Owner);
        // With Eve in control, Frank cannot play unless the second argument is true.
        Assert.False(turns.CanPlay("Frank", false));
        Assert.True(turns.CanPlay("Frank", true));
        Assert.False(turns.Handle("Eve", false, "a", "", false, _ => false));
    }

    [Fact]
    public void SkipsNeedTwoViewersWithinTheWindowWhileModeratorsSkipAtOnce()
    {
        long now = 0;
        // The clock is the local now, so the test moves time by hand.
        var turns = new ChatTurns(() => now, () => TwitchClaimApproval.Viewers);
        var skips = new List<bool>();
        // Records whether each skip asked for all, and reports success.
        bool Skip(bool all) { skips.Add(all); return true; }

        turns.Handle("Ann", false, "skip", "", true, Skip);
        // Names are compared without case, so "ann" is the same voter.
        turns.Handle("ann", false, "skip", "", true, Skip);              // the same viewer again
        Assert.Empty(skips);
        Assert.Contains("already voted", turns.Notice);

        // Moving on by the whole window lets Ann's vote expire.
        now += ChatTurns.SkipWindowMs;                                   // the vote runs out
        turns.Handle("Ben", false, "skip", "", true, Skip);
        Assert.Empty(skips);
        turns.Handle("Cid", false, "skip", "", true, Skip);
        // Ben and Cid within one window make a single skip with all false.
        Assert.Equal([false], skips);

        // !skipall votes apart from !skip; a moderator needs no vote; nothing playing skips nothing.
        turns.Handle("Ben", false, "skipall", "", true, Skip);
        // Ben's !skip vote does not count towards !skipall.
        Assert.Single(skips);
        turns.Handle("Mod", true, "skipall", "", true, Skip);
        // A moderator's !skipall fires at once with all true.
        Assert.Equal([false, true], skips);
        turns.Handle("Mod", true, "skip", "", false, Skip);
        Assert.Equal(2, skips.Count);
        // With the playing flag false the callback is not called.
        Assert.Contains("nothing is playing", turns.Notice);
    }

    [Fact]
    public void TheClientAnswersPingsDropsRepeatedMessagesAndSeesAChannelWithoutChat()
    {
        using var client = new TwitchChatClient("somestreamer", () => new FakeChatSocket());
        var said = new List<string>();
        // The handler receives login, display name, moderator flag, streamer flag and text.
        client.Message += (login, user, mod, streamer, text) => said.Add($"{user}:{mod}:{streamer}:{text}");

        Assert.Equal(TwitchChatClient.LineOutcome.None, client.Handle(IrcLine.Parse("PING :tmi.twitch.tv"), "justinfan1", out string? pong));
        // A PING is answered through the out value with the same argument.
        Assert.Equal("PONG :tmi.twitch.tv", pong);

        const string line = "@display-name=Viewer;id=abc;mod=0 :viewer!v@v.tmi.twitch.tv PRIVMSG #somestreamer :!a";
        Assert.Equal(TwitchChatClient.LineOutcome.Message, client.Handle(IrcLine.Parse(line), "justinfan1", out _));
        // The same id seen again is dropped.
        Assert.Equal(TwitchChatClient.LineOutcome.None, client.Handle(IrcLine.Parse(line), "justinfan1", out _));
        // No mod tag and no display-name: the sender is the channel's owner, so it arrives as the
        // login with both moderator and streamer true.
        client.Handle(IrcLine.Parse("@id=def :somestreamer!s@s.tmi.twitch.tv PRIVMSG #somestreamer :!b"), "justinfan1", out _);
        Assert.Equal(["Viewer:False:False:!a", "somestreamer:True:True:!b"], said);

        Assert.Equal(TwitchChatClient.LineOutcome.Left,
            client.Handle(IrcLine.Parse("@msg-id=msg_channel_suspended :tmi.twitch.tv NOTICE #somestreamer :gone"), "justinfan1", out _));
        // The suspension notice ends the session and marks the channel as having no chat.
        Assert.Equal(TwitchChatState.NoChat, client.State);
        // A server RECONNECT asks the caller to connect again.
        Assert.Equal(TwitchChatClient.LineOutcome.Reconnect, client.Handle(IrcLine.Parse(":tmi.twitch.tv RECONNECT"), "justinfan1", out _));
    }
}
