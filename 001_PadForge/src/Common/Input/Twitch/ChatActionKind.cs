namespace PadForge.Common.Input.Twitch;

/// <summary>What one action of a <c>!press</c> step does to its button.</summary>
internal enum ChatActionKind
{
    /// <summary>Down, then up after the given or default time.</summary>
    Press,
    /// <summary>"_" prefix: down, and up only after a given time.</summary>
    Hold,
    /// <summary>"-" prefix: up, and down again after a given time.</summary>
    Release,
}
