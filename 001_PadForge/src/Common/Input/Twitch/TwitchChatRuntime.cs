namespace PadForge.Common.Input.Twitch;

using System.Threading;

/// <summary>
/// Process-wide chat settings: whether chat is read, which channel, pause and claim approval, and the
/// chat device currently live.
/// </summary>
static class TwitchChatRuntime
{
    private static volatile bool _enabled;
    private static volatile string _channel = string.Empty;
    private static volatile bool _paused;
    private static volatile TwitchClaimApproval _claimApproval;
    private static volatile int _version;
    private static int _pauseVersion;
    private static int _claimApprovalVersion;

    /// <summary>Whether the chat is read at all.</summary>
    public static bool Enabled
    {
        get => _enabled;
        set
        {
            // Version moves only on a real change, so setting the same value does not make the
            // loop resync.
            if (_enabled != value)
            {
                _enabled = value;
                _version++;
            }
        }
    }

    /// <summary>The channel to read, normalised the way Twitch stores it.</summary>
    public static string Channel
    {
        get => _channel ?? string.Empty;
        set
        {
            var normalised = TwitchChatClient.NormalizeChannel(value);
            if (string.Equals(_channel, normalised, StringComparison.Ordinal))
                return;
            _channel = normalised;
            // While disabled, a channel change bumps nothing; the loop picks up the new channel
            // when Enabled next changes.
            if (_enabled)
                _version++;
        }
    }

    private static volatile Uri _server = TwitchChatClient.DefaultEndpoint;

    /// <summary>The chat server's WebSocket address.</summary>
    public static Uri Server
    {
        get => _server;
        set
        {
            var server = value ?? TwitchChatClient.DefaultEndpoint;
            if (_server == server)
                return;
            _server = server;
            if (_enabled)
                _version++;
        }
    }

    /// <summary>Bumped whenever any of the above changes, so the loop resyncs without polling.</summary>
    public static int Version => _version;

    /// <summary>Holds the chat line; pausing stops what the live device is doing.</summary>
    public static bool Paused
    {
        get => _paused;
        set
        {
            if (_paused == value)
                return;
            _paused = value;
            Interlocked.Increment(ref _pauseVersion);
            // Only pausing acts on the live device; resuming just lifts the flag.
            if (value)
                Live?.StopAll();
        }
    }

    /// <summary>Bumped with every <see cref="Paused"/> change, since the flag alone reads the same across
    /// a pause-and-resume.</summary>
    internal static int PauseVersion => Volatile.Read(ref _pauseVersion);

    /// <summary>Who has to approve a viewer's claim on the controller.</summary>
    public static TwitchClaimApproval ClaimApproval
    {
        get => _claimApproval;
        set
        {
            if (_claimApproval == value)
                return;
            _claimApproval = value;
            Interlocked.Increment(ref _claimApprovalVersion);
        }
    }

    /// <summary>Bumped with every <see cref="ClaimApproval"/> change, for the same reason as
    /// <see cref="PauseVersion"/>.</summary>
    internal static int ClaimApprovalVersion => Volatile.Read(ref _claimApprovalVersion);

    /// <summary>The chat device running right now, if one exists. Handed between threads, so it is
    /// read and written volatilely.</summary>
    private static TwitchChatDevice? _live;
    internal static TwitchChatDevice? Live => Volatile.Read(ref _live);

    /// <summary>
    /// The newest device always replaces whatever was published before.
    /// </summary>
    internal static void SetLive(TwitchChatDevice row) => Volatile.Write(ref _live, row);

    /// <summary>Only the instance that published goes away: two devices can briefly both be running
    /// while a setting changes, and the one losing the reference must not clear the other.</summary>
    internal static void ClearLive(TwitchChatDevice row) => Interlocked.CompareExchange(ref _live, null, row);

    /// <summary>Skips the current viewer, handing the turn to the next.</summary>
    public static bool Skip() => Live?.SkipCurrent() ?? false;

    /// <summary>Clears the live device's line right now.</summary>
    public static void ClearLine() => Live?.ClearLine();

    /// <summary>Ends the current claim on the controller now.</summary>
    public static void EndClaim() => Live?.EndClaim();

    /// <summary>Drops the process-wide state tests set.</summary>
    internal static void ResetForTest()
    {
        _enabled = false;
        _channel = string.Empty;
        _server = TwitchChatClient.DefaultEndpoint;
        _paused = false;
        _claimApproval = TwitchClaimApproval.Streamer;
        Volatile.Write(ref _live, null);
    }
}
