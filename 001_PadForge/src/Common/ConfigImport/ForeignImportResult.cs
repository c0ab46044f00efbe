using PadForge.Services;

namespace PadForge.Common.ConfigImport;

/// <summary>
/// What translating another tool's configuration gave: the profile (none when the file was refused),
/// the per-entry report, and what the profile reads and runs.
/// </summary>
public sealed class ForeignImportResult
{
    public ForeignConfigKind Kind { get; init; }

    /// <summary>The translated profile; null when the file was refused.</summary>
    public ProfileData? Profile { get; init; }

    public TranslationReport Report { get; init; } = new();

    /// <summary>Whether the profile reads the merged keyboards.</summary>
    public bool ReadsKeyboard { get; init; }

    /// <summary>Whether the profile reads the merged mice.</summary>
    public bool ReadsMouse { get; init; }

    /// <summary>Whether the profile reads a controller (an input that names no device).</summary>
    public bool ReadsController { get; init; }

    /// <summary>Labels of the programs the profile's actions run.</summary>
    public IReadOnlyList<string> Runs { get; init; } = [];

    /// <summary>Labels of the programs run when the profile loads.</summary>
    public IReadOnlyList<string> Starts { get; init; } = [];

    /// <summary>The name of the tool the configuration comes from.</summary>
    public string ToolName => Kind switch
    {
        ForeignConfigKind.Rewasd => "reWASD",
        _ => Kind.ToString(),
    };

    /// <summary>Whether the profile has a slot to import.</summary>
    public bool HasSlots => Profile?.SlotCreated?.Any(c => c) == true;

    /// <summary>A refused file: no profile, and one skipped entry whose reason says why.</summary>
    public static ForeignImportResult Refuse(ForeignConfigKind kind, string reasonKey)
    {
        var report = new TranslationReport();
        report.Add(TranslationStatus.Skipped, reasonKey, "", "", "", []);
        return new ForeignImportResult { Kind = kind, Report = report };
    }
}
