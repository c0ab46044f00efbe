namespace HIDMaestro;

/// <summary>Base of every controller layout description.</summary>
public abstract record HMLayout
{
    /// <summary>
    /// Each derived record fixes its kind, so callers can switch on it.
    /// </summary>
    public abstract HMLayoutKind Kind { get; }

    public string? Source { get; init; }
}
