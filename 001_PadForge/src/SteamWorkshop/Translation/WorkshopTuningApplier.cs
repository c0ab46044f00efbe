using System.Collections.Generic;
using System.Linq;
using PadForge.Engine.Data;

namespace PadForge.SteamWorkshop.Translation;

/// <summary>
/// The tuning an imported configuration carries over on its mapping set (the Workshop* fields).
/// </summary>
public static class WorkshopTuningApplier
{
    /// <summary>
    /// The targets whose own rows decide them: a row for the target, on any layer, reads at least
    /// one source. A curve for such a target goes onto its rows' sources; the set's curve table
    /// serves the others.
    /// </summary>
    public static HashSet<string> TargetsKeepingTheirRows(MappingSet set)
        => set.Rows
            .Where(r => r != null && r.Sources.Count > 0)
            .Select(r => r.Target)
            .ToHashSet(StringComparer.Ordinal);
}
