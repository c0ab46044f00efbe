namespace PadForge.Common.Input.Twitch;

/// <summary>Who approves a viewer's claim on the controller.</summary>
public enum TwitchClaimApproval
{
    /// <summary>The streamer alone.</summary>
    Streamer,
    /// <summary>The streamer or a moderator.</summary>
    Moderators,
    /// <summary>Other viewers, by <see cref="ChatTurns.RequiredVotes"/> votes.</summary>
    Viewers,
}
