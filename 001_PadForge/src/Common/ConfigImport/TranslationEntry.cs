namespace PadForge.Common.ConfigImport;

/// <summary>One line of a translation report: where the entry sat in the foreign file, what it bound,
/// what the profile emits for it, and why it is not clean.</summary>
public sealed class TranslationEntry
{
    public TranslationStatus Status { get; init; }

    /// <summary>The string key naming the reason; empty for a clean entry.</summary>
    public string ReasonKey { get; init; } = "";

    /// <summary>The arguments formatted into the reason's text.</summary>
    public IReadOnlyList<string> ReasonArgs { get; init; } = [];

    /// <summary>Where the entry sits in the foreign file, e.g. a layer and an input.</summary>
    public string SourcePath { get; init; } = "";

    /// <summary>What the foreign file bound there.</summary>
    public string Binding { get; init; } = "";

    /// <summary>What the profile emits for it; empty when nothing.</summary>
    public string Emitted { get; init; } = "";
}
