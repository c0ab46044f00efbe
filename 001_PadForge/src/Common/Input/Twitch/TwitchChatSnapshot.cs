namespace PadForge.Common.Input.Twitch;

/// <summary>
/// What the chat line is doing now and who comes next: the controller screen's picture of it at one
/// point in time, kept to plain types in a small immutable record so the UI thread reads no live objects.
/// </summary>
sealed record TwitchChatSnapshot(
    string Channel,
    TwitchChatState? State,
    bool Paused,
    string? PlayingUser,
    string? PlayingText,
    IReadOnlyList<(string User, string Text)> Next,
    int Waiting,
    string? Owner,
    long OwnerRemainingMs,
    IReadOnlyList<(string Names, int Votes, long RemainingMs)> Requests,
    int VotesNeeded,
    string Notice);
