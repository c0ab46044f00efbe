namespace PadForge.Common.Input.Twitch;

internal readonly record struct ChatAction(int Button, ChatActionKind Kind, int DurationMs);

internal sealed class ChatStep
{
    public int DelayMs { get; init; }
    /// <summary>
    /// Defaults to empty, so a step without actions can be iterated.
    /// </summary>
    public ChatAction[] Actions { get; init; } = [];
}
