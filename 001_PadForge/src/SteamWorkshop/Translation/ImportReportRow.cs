using System.Windows.Media;

namespace PadForge.SteamWorkshop.Translation;

/// <summary>
/// One line of an import's report as the list shows it: where the entry sat in the foreign file,
/// what it bound, why it did not come across clean, and the dot of its status.
/// </summary>
public sealed class ImportReportRow
{
    public string Source { get; init; } = "";

    public string Target { get; init; } = "";

    /// <summary>The reason's text; null for an entry without a reason.</summary>
    public string? Reason { get; init; }

    public Brush? DotBrush { get; init; }
}
