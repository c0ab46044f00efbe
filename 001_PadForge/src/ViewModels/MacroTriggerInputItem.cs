using System.Windows.Input;

namespace PadForge.ViewModels;

/// <summary>
/// One input in a macro's trigger inputs, which fire it when all are held together.
/// <see cref="AxisEntry"/> is non-null for an axis trigger — it points at the pair
/// entry holding the axis + direction + dead-zone, which the item renders inline on
/// its row.
/// </summary>
/// <param name="label">Display name (button label or axis target).</param>
/// <param name="removeCommand">Removes this trigger.</param>
/// <param name="axisEntry">The pair entry for an axis trigger; null for a button/POV trigger.</param>
/// <param name="thresholdEntry">The pair entry carrying an axis threshold; null when there is none.</param>
public sealed class MacroTriggerInputItem(
    string label, ICommand removeCommand, MacroItem.TriggerInputEntry? axisEntry = null,
    MacroItem.TriggerInputEntry? thresholdEntry = null)
{
    /// <summary>Display name (button label or axis target).</summary>
    public string Label { get; } = label;

    /// <summary>Removes this trigger.</summary>
    public ICommand RemoveCommand { get; } = removeCommand;

    /// <summary>The pair entry for an axis trigger; <c>null</c> for a button/POV trigger.</summary>
    public MacroItem.TriggerInputEntry? AxisEntry { get; } = axisEntry;

    /// <summary>True for an axis control, whose direction + dead-zone render inline on the row.</summary>
    public bool IsAxis => AxisEntry is not null;

    /// <summary>The pair entry carrying an axis threshold, when this row has one.</summary>
    public MacroItem.TriggerInputEntry? ThresholdEntry { get; } = thresholdEntry;

    /// <summary>True when this trigger owns a saved threshold value.</summary>
    public bool HasThreshold => ThresholdEntry is not null;
}
