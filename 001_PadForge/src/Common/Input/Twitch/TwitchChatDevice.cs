using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using PadForge.Engine;
using PadForge.Engine.Common;

namespace PadForge.Common.Input.Twitch;

/// <summary>
/// The Twitch-chat virtual controller. Its state is button-only:
/// <c>Buttons[0]</c> is "any command", and each chat command word presses the
/// button the command registry maps it to.
///
/// SDL fields are left at defaults (no rumble, no haptics, empty GUIDs).
/// </summary>
internal sealed partial class TwitchChatDevice : ISdlInputDevice, IDisposable
{
    private readonly object _stateLock = new();
    private readonly ChatCommandPlayer _player = new();

    /// <summary>
    /// Identity is an MD5 hash of a fixed string, so every instance and every run gets the same
    /// InstanceGuid.
    /// </summary>
    static TwitchChatDevice() => Identity = Md5Guid("pftwitch:chat");

    /// <summary>Creates the device from the current Twitch chat settings.</summary>
    public static TwitchChatDevice FromCurrentSettings()
    {
        int version = TwitchChatRuntime.Version;
        return new TwitchChatDevice(TwitchChatRuntime.Channel, version);
    }

    /// <summary>
    /// The caller supplies the channel and <paramref name="configVersion"/>
    /// (see <see cref="FromCurrentSettings"/>). <paramref name="newSocket"/>
    /// injects a test double; null connects the real client.
    /// </summary>
    internal TwitchChatDevice(string channel, int configVersion,
        Func<IChatSocket>? newSocket = null, Func<long>? now = null)
    {
        // The channel is normalized before the length check. An empty result leaves _client null,
        // and every later use of it goes through ?. for that reason.
        Channel = TwitchChatClient.NormalizeChannel(channel);
        ConfigVersion = configVersion;
        _turns = new ChatTurns(now);
        // No channel configured, no connection.
        if (Channel.Length > 0)
        {
            _client = new TwitchChatClient(Channel, newSocket);
            _client.Message += OnMessage;
        }

        Name = "Twitch Chat";
        DevicePath = "twitch://chat";
        InstanceGuid = Identity;
        ProductGuid = Md5Guid("pftwitch-product");
        // Derived from the fixed DevicePath, so the SDL instance id is the same for every
        // instance.
        SdlInstanceId = SyntheticInstanceId.From(DevicePath);
    }

    // State width tracks the command registry. Button 0 stays "any command".
    private static int ButtonSpan => 1 + ChatCommandRegistry.MaxButtonInUse;

    // --- Device / state-shape properties ---

    public int NumAxes => 0;
    public int NumButtons => ButtonSpan;
    public int RawButtonCount => ButtonSpan;
    public int NumHats => 0;
    public int[] SupportedButtonIndices
    {
        get
        {
            // Button 0 always comes first. A button shared by two registry words is listed once
            // per word.
            var indices = new List<int> { 0 };
            foreach (var command in ChatCommandRegistry.Words)
                indices.Add(command.Button);
            return indices.ToArray();
        }
    }

    // No real SDL backing: these stay zero / no-controller.
    public nint GamepadHandle => nint.Zero;
    public bool HasRumble => false;
    public bool HasRumbleTriggers => false;   // no adaptive-trigger output on this row
    public bool HasHaptic => false;
    public bool HasGyro => false;
    public bool HasAccel => false;
    public bool HasTouchpad => false;
    public HapticEffectStrategy HapticStrategy => HapticEffectStrategy.None;
    public nint HapticHandle => nint.Zero;
    public uint HapticFeatures => 0;
    public int NumHapticAxes => 0;
    public bool IsAttached => _attached && !_disposed;

    /// <summary>Synthetic ids: "TW" and "CH" in ASCII.</summary>
    public ushort VendorId => 0x5457;
    public ushort ProductId => 0x4348;
    public string SerialNumber => string.Empty;
    public string SdlGuid => string.Empty;              // no SDL GUID

    public int GetInputDeviceType() => 45;

    public bool SetRumble(ushort low, ushort high, uint durationMs = 0xFFFFFFFFu) => false;
    public bool StopRumble() => false;

    /// <summary>Display name of a command's button: the word with its '!'.</summary>
    internal static string ButtonName(string word) => "!" + word;

    public DeviceObjectItem[] GetDeviceObjects()
    {
        var commands = ChatCommandRegistry.Words;
        // One slot for "any command" plus one per registry word. Two words mapped to the same
        // button give two items with the same InputIndex.
        var items = new DeviceObjectItem[1 + commands.Count];
        items[0] = new DeviceObjectItem
        {
            Name = AnyCommandName,
            ObjectType = DeviceObjectTypeFlags.Button,
            ObjectTypeGuid = ObjectGuid.Button,
            InputIndex = 0,
        };
        for (int i = 0; i < commands.Count; i++)
        {
            items[i + 1] = new DeviceObjectItem
            {
                Name = ButtonName(commands[i].Word),
                ObjectType = DeviceObjectTypeFlags.Button,
                ObjectTypeGuid = ObjectGuid.Button,
                InputIndex = commands[i].Button,
            };
        }
        return items;
    }

    // --- Live status, read by the settings page ---

    internal TwitchChatState? State => _client?.State;
    internal int StatusVersion => _client?.StatusVersion ?? 0;

    /// <summary>
    /// Changes whenever anything shown on the settings page changes: the chat
    /// line, turn state, connection status, pause and claim approval.
    /// </summary>
    internal int ShowVersion =>
        _player.Version + _turns.Version + StatusVersion + TwitchChatRuntime.PauseVersion
        + TwitchChatRuntime.ClaimApprovalVersion;

    /// <summary>Render image for the settings page.</summary>
    internal TwitchChatSnapshot Snapshot()
    {
        (string User, string Text)? current = _player.Current;
        // At most five waiting plays are listed; WaitingCount still gives the full queue length.
        return new TwitchChatSnapshot(
            Channel,
            State,
            TwitchChatRuntime.Paused,
            current?.User,
            current?.Text,
            _player.NextWaiting(5),
            _player.WaitingCount,
            _turns.Owner,
            _turns.RemainingControlMs,
            _turns.PendingRequests,
            _turns.VotesNeeded,
            _turns.Notice);
    }

    // --- ISdlInputDevice lifecycle ---

    public bool Open()
    {
        if (_disposed) return false;
        _attached = true;
        // Publish this device to the runtime while it is open; cleared by Dispose.
        TwitchChatRuntime.SetLive(this);
        // Without a channel there is no client. Open still succeeds and the device reports
        // attached, but only ever shows button 0's released state.
        _client?.Start();
        return true;
    }

    private void OnMessage(
        string login, string user, bool moderator, bool broadcaster, string text)
    {
        // The worker thread can still be delivering the previous socket's
        // buffer when the engine disposes this device.
        if (_disposed) return;
        try
        {
            HandleMessage(user, moderator, text, broadcaster, login);
        }
        catch (Exception ex)
        {
            // Never let a failing message kill the reader's receive loop.
            SdlDiagLog.WriteLine($"Twitch chat: a message failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Strips trailing whitespace, non-spacing marks, format characters and
    /// supplementary-plane tag characters, which would otherwise defeat every
    /// word check.
    /// </summary>
    internal static string TrimInvisibleEnd(string text)
    {
        // Walks back from the end. For example, "!jump" followed by a zero-width space (a Format
        // character) and a space becomes "!jump". An emoji or other non-tag surrogate pair stops
        // the walk.
        int i = text.Length;
        while (i > 0)
        {
            char c = text[i - 1];
            if (char.IsWhiteSpace(c) ||
                char.GetUnicodeCategory(c) is UnicodeCategory.NonSpacingMark or UnicodeCategory.Format)
            {
                i--;
                continue;
            }
            // Tag characters (U+E0000..U+E0FFF) are trimmed as a surrogate pair.
            if (i >= 2 && char.IsSurrogatePair(text[i - 2], c))
            {
                int code = char.ConvertToUtf32(text[i - 2], c);
                if (code is >= 0xE0000 and <= 0xE0FFF)
                {
                    i -= 2;
                    continue;
                }
            }
            break;
        }
        // When nothing was trimmed, the same instance comes back unallocated.
        return i == text.Length ? text : text[..i];
    }

    /// <summary>Parses <paramref name="text"/>, which chat sends as one line.</summary>
    internal void HandleMessage(string user, bool moderator, string text,
        bool broadcaster = false, string? login = null)
    {
        if (_disposed || string.IsNullOrEmpty(text)) return;
        // Invisible trailing characters and surrounding whitespace are not part
        // of the command.
        string command = TrimInvisibleEnd(text).Trim();
        if (command.Length > 0 && command[0] == '@')
        {
            // IRCv3 tags block before the text: strip it whole when anything
            // else follows; a message that is only tags is dropped.
            int sp = command.IndexOf(' ');
            if (sp < 0) return;
            command = command[(sp + 1)..].TrimStart();
        }
        // A lone "!" is rejected. The 500-character cap applies after the tags block is gone.
        if (command.Length < 2 || command[0] != '!' || command.Length > 500) return;

        // While chat is paused, commands are ignored.
        if (TwitchChatRuntime.Paused) return;

        string body = command[1..].Trim();
        if (body.Length == 0) return;

        // The command word ends only at a plain space and is lowercased; the rest keeps its case.
        // For example, "Jump  twice x" gives word "jump", rest " twice x" and argument "twice".
        int space = body.IndexOf(' ');
        string word = (space < 0 ? body : body[..space]).ToLowerInvariant();
        string rest = space < 0 ? string.Empty : body[(space + 1)..];
        // A null separator splits on any whitespace. A count of 2 separates only the first token.
        string[] restWords = rest.Split((char[]?)null, 2, StringSplitOptions.RemoveEmptyEntries);
        string argument = restWords.Length != 0 ? restWords[0] : string.Empty;

        // Turn commands are handled first.
        if (_turns.Handle(
            user, moderator, word, argument,
            _player.IsPlaying, all => _player.Skip(all), broadcaster, login))
        {
            // While someone holds the turn, keep only the plays it allows.
            if (_turns.Owner != null)
                _player.KeepOnly(p => _turns.CanPlay(p.User, p.Moderator, p.Login));
            return;
        }

        // Viewers who may not play right now are ignored.
        if (!_turns.CanPlay(user, moderator, login)) return;

        // The word and rest are rejoined with one space, so the parser sees the lowercased word.
        var steps = ChatCommandParser.Parse(
            rest.Length > 0 ? word + " " + rest : word, ChatCommandRegistry.ButtonFor);
        if (steps == null) return;   // no recognized word: ignore outright

        var events = ChatCommandParser.Timeline(steps, out int endMs);
        _player.Enqueue(new ChatPlay
        {
            // Display-sanitized user name.
            User = ChatTurns.Clean(user),
            Login = login,
            Moderator = moderator,
            Text = body,
            Events = events,
            EndMs = endMs,
        });
    }

    /// <summary>Stops the current play and drops the rest.</summary>
    internal void StopAll() => _player.Skip(all: true);

    /// <summary>Skips the current play.</summary>
    internal bool SkipCurrent() => _player.Skip(all: false);

    /// <summary>
    /// Drops every chat play not yet played; the one in progress keeps
    /// playing.
    /// </summary>
    internal void ClearLine() => _player.ClearWaiting();

    /// <summary>Releases the viewer's claim (the row's "End turn" button).</summary>
    internal void EndClaim() => _turns.EndClaim();

    // --- State ---

    public CustomInputState? GetCurrentState(bool forceRaw = false)
    {
        // Null before Open and after Dispose, so the engine reads no buttons then.
        if (_disposed || !_attached) return null;
        // Filling and returning the pooled state happens under one lock, so concurrent readers do
        // not interleave.
        lock (_stateLock)
        {
            CustomInputState outputState = _statePool.Next();
            _player.CopyButtons(outputState.Buttons);
            return outputState;
        }
    }

    // Test hook: attaches without publishing the device to the runtime.
    internal void AttachForTest()
    {
        _attached = true;
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _attached = false;
        // Unsubscribing before disposing the client stops new deliveries. A callback already
        // running is turned away by the _disposed check in OnMessage.
        if (_client != null)
        {
            _client.Message -= OnMessage;
            _client.Dispose();
        }
        _player.Dispose();
        // Passes this instance, so clearing can be limited to the device that published itself in
        // Open.
        TwitchChatRuntime.ClearLive(this);
    }

    private static Guid Md5Guid(string identifier)
    {
        using MD5 md5 = MD5.Create();
        // A 16-byte MD5 digest fills a Guid exactly. The same identifier always gives the same
        // Guid.
        return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(identifier)));
    }
}
