/*
 * Keeps one shared, observable list of telemetry channel choices: every TelemetryChannel value
 * except Unset and Variable, followed by one row per entry in GameTelemetryRuntime.Variables. Each
 * row gets its text from TelemetryChannelNames, which reads localized strings. Whenever
 * Strings.Instance reports a property change, the list tells every row to re-raise Display.
 * Refresh brings the list in line with the current variables in place, reusing rows that Find
 * matches, so bound selectors keep the same objects across updates.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

using PadForge.Common.Input.Telemetry;
using PadForge.Resources.Strings;

namespace PadForge.ViewModels;

public sealed class TelemetryChannelOption : INotifyPropertyChanged
{
    public TelemetryChannelOption(TelemetryChannel channel, string? variable)
    {
        Channel = channel;
        // Only Variable rows keep a name, and a null name becomes empty. Every other channel has
        // its name forced to empty, so Matches and DisplayName never see a leftover name on a
        // fixed channel.
        Variable = channel == TelemetryChannel.Variable ? variable ?? string.Empty : string.Empty;
    }

    public TelemetryChannel Channel { get; }
    public string Variable { get; }
    public string Display => TelemetryChannelNames.DisplayName(Channel, Variable);
    /// <summary>
    /// Fixed channels match on the channel alone. Variable rows also compare names ignoring case,
    /// so a lookup for "Boost" finds a row built from "boost".
    /// </summary>
    public bool Matches(TelemetryChannel channel, string? variable) =>
        Channel == channel && (channel != TelemetryChannel.Variable ||
        string.Equals(Variable, variable, StringComparison.OrdinalIgnoreCase));

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Only Display is announced, because Channel and Variable never change after construction and
    /// only the localized text can.
    /// </summary>
    internal void RaiseDisplayChanged() => PropertyChanged?.Invoke(this, new(nameof(Display)));
    public override string ToString() => Display;
}

public static class TelemetryChannelOptions
{
    /// <summary>
    /// Built once when the static class is first used. Refresh and Find both work on this same
    /// instance, so anything bound to it sees every later change.
    /// </summary>
    public static ObservableCollection<TelemetryChannelOption> Items { get; } = Build();

    private static ObservableCollection<TelemetryChannelOption> Build()
    {
        var items = new ObservableCollection<TelemetryChannelOption>();
        Fill(items);
        // The handler walks the live collection at each change, so rows that Refresh inserts later
        // are re-titled too.
        Strings.Instance.PropertyChanged += delegate
        {
            foreach (var option in items)
                option.RaiseDisplayChanged();
        };
        return items;
    }

    private static void Fill(ObservableCollection<TelemetryChannelOption> items)
    {
        // Fixed channels come first, in the order Enum.GetValues returns them. Variable rows
        // follow in runtime order, and Refresh rebuilds this same sequence.
        foreach (TelemetryChannel channel in Enum.GetValues<TelemetryChannel>())
            if (channel != TelemetryChannel.Unset && channel != TelemetryChannel.Variable)
                items.Add(new(channel, null));
        foreach (var variable in GameTelemetryRuntime.Variables)
            items.Add(new(TelemetryChannel.Variable, variable.Name));
    }

    /// <summary>
    /// Diff the list against the current schema in place, keeping the stable
    /// option for unchanged variables so the ComboBox keeps its selection.
    /// </summary>
    public static void Refresh()
    {
        // Build the desired rows and their final order.
        var desired = new List<TelemetryChannelOption>();
        foreach (TelemetryChannel channel in Enum.GetValues<TelemetryChannel>())
            if (channel != TelemetryChannel.Unset && channel != TelemetryChannel.Variable)
                desired.Add(Find(channel, null) ?? new(channel, null));
        foreach (var variable in GameTelemetryRuntime.Variables)
            desired.Add(Find(TelemetryChannel.Variable, variable.Name) ?? new(TelemetryChannel.Variable, variable.Name));

        // Drop rows that are no longer desired (iterate backwards to keep indices valid).
        for (int i = Items.Count - 1; i >= 0; i--)
            if (!desired.Contains(Items[i]))
                Items.RemoveAt(i);

        // Reorder and insert to match the desired sequence.
        for (int i = 0; i < desired.Count; i++)
        {
            // Suppose Items is [A,B,C] and desired is [A,C,D]. The removal pass leaves [A,C]. At
            // i=0 and i=1 the rows already match. At i=2, IndexOf(D) is -1, so D is inserted to
            // give [A,C,D]. For [A,B] against [B,A], i=0 moves B from 1 to 0.
            if (i < Items.Count && ReferenceEquals(Items[i], desired[i]))
                continue;
            int existing = Items.IndexOf(desired[i]);
            if (existing >= 0)
                Items.Move(existing, i);
            else
                Items.Insert(i, desired[i]);
        }
    }

    /// <summary>
    /// Linear scan that returns the first matching row. It returns null when nothing matches, such
    /// as a variable the runtime no longer lists.
    /// </summary>
    public static TelemetryChannelOption? Find(TelemetryChannel channel, string? variable)
    {
        foreach (var option in Items)
            if (option.Matches(channel, variable))
                return option;

        return null;
    }
}

public static class TelemetryChannelNames
{
    /// <summary>
    /// Text is read from Strings.Instance at call time, so calling again after a language change
    /// gives the new wording. Variable rows show their raw name. Unset and any unlisted value fall
    /// back to the not-set text.
    /// </summary>
    public static string DisplayName(TelemetryChannel channel, string? variable) => channel switch
    {
        TelemetryChannel.SpeedKmh => Strings.Instance.Telemetry_Target_Speed,
        TelemetryChannel.SpeedMph => Strings.Instance.Telemetry_Channel_SpeedMph,
        TelemetryChannel.Rpm => Strings.Instance.Telemetry_Target_Rpm,
        TelemetryChannel.MaxRpm => Strings.Instance.Telemetry_Target_MaxRpm,
        TelemetryChannel.RpmPercent => Strings.Instance.Telemetry_Channel_RpmPercent,
        TelemetryChannel.Gear => Strings.Instance.Telemetry_Channel_Gear,
        TelemetryChannel.ThrottlePercent => Strings.Instance.Telemetry_Channel_Throttle,
        TelemetryChannel.BrakePercent => Strings.Instance.Telemetry_Channel_Brake,
        TelemetryChannel.ClutchPercent => Strings.Instance.Telemetry_Channel_Clutch,
        TelemetryChannel.HandbrakePercent => Strings.Instance.Telemetry_Channel_Handbrake,
        TelemetryChannel.SteeringPercent => Strings.Instance.Telemetry_Channel_Steering,
        TelemetryChannel.Driving => Strings.Instance.Telemetry_Channel_Driving,
        TelemetryChannel.Variable => variable ?? string.Empty,
        _ => Strings.Instance.Macro_NotSet,
    };
}
