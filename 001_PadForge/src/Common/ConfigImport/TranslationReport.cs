namespace PadForge.Common.ConfigImport;

/// <summary>
/// What a translation of a foreign configuration made of each entry (clean, partial or skipped, with
/// the reason), plus the counts of what the built profile holds.
/// </summary>
public sealed class TranslationReport
{
    private readonly List<TranslationEntry> _entries = [];

    /// <summary>The entries in the order the translation wrote them.</summary>
    public IReadOnlyList<TranslationEntry> Entries => _entries;

    /// <summary>The configuration's own title.</summary>
    public string ConfigTitle { get; set; } = "";

    /// <summary>The major schema version the file was read as.</summary>
    public int SchemaVersion { get; set; }

    /// <summary>Rows on the virtual pads' mapping sets.</summary>
    public int XboxRowCount { get; set; }

    /// <summary>Rows on the keyboard/mouse slot's mapping set.</summary>
    public int KbmRowCount { get; set; }

    public int MacroCount { get; set; }

    public int MenuCount { get; set; }

    public int ShiftActivatorCount { get; set; }

    public int CleanCount => _entries.Count(e => e.Status == TranslationStatus.Clean);

    public int PartialCount => _entries.Count(e => e.Status == TranslationStatus.Partial);

    public int SkippedCount => _entries.Count(e => e.Status == TranslationStatus.Skipped);

    /// <summary>Adds an entry. <paramref name="key"/> is the reason's string key, formatted with
    /// <paramref name="args"/>.</summary>
    public void Add(TranslationStatus status, string key, string path, string binding, string emitted, IReadOnlyList<string> args) =>
        _entries.Add(new TranslationEntry
        {
            Status = status,
            ReasonKey = key ?? "",
            ReasonArgs = args ?? [],
            SourcePath = path ?? "",
            Binding = binding ?? "",
            Emitted = emitted ?? "",
        });
}
