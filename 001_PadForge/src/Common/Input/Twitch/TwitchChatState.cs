namespace PadForge.Common.Input.Twitch;

/// <summary>Where the chat reader stands with the channel.</summary>
public enum TwitchChatState
{
    /// <summary>A connection is being made and the channel joined.</summary>
    Connecting,
    /// <summary>The channel is joined and its chat read.</summary>
    Reading,
    /// <summary>Connected, but the channel has no chat to read (unanswered, suspended or gone).</summary>
    NoChat,
    /// <summary>The last attempt failed; the next waits out its back-off.</summary>
    Retrying,
}
