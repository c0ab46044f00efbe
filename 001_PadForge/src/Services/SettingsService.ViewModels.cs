using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.ViewModels;

namespace PadForge.Services;

/// <summary>
/// The view models' share of the settings file: the settings page's and the dashboard's values
/// travel with <see cref="AppSettingsData"/>, as do the MIDI slots' configs, the pads' macros with
/// <see cref="MacroData"/>; a load also shows each pad's slot type and profile and reloads its menus,
/// layer tabs and mapping rows from its slot's mapping set, and the slots on the sidebar.
/// </summary>
public partial class SettingsService
{
    private readonly MainViewModel? _viewModel;

    /// <summary>Loads into and saves from <paramref name="viewModel"/> as well as the settings manager.</summary>
    public SettingsService(MainViewModel viewModel, string? settingsFilePath = null)
        : this(settingsFilePath)
    {
        _viewModel = viewModel;
        viewModel.Hid.PropertyChanged += (_, _) => MarkDirty();
    }

    partial void ApplyToViewModels(SettingsFileData data)
    {
        _viewModel?.Settings.LoadFrom(data.AppSettings ?? new AppSettingsData());
        _viewModel?.Dashboard.LoadFrom(data.AppSettings ?? new AppSettingsData());
        if (_viewModel == null) return;
        foreach (var pad in _viewModel.Pads)
        {
            // Each pad shows its slot's type and profile, as a profile load does.
            pad.OutputType = SettingsManager.SlotControllerTypes[pad.PadIndex];
            pad.ProfileId = SettingsManager.SlotProfileIds[pad.PadIndex] ?? InputManager.GetDefaultProfileId(pad.OutputType);
            ShowSlot(pad, data.AppSettings?.MidiSlotConfigs);
        }
        ShowMacros(_viewModel, data.Macros);
        ShowProfiles();
        // The sidebar's cards and the Devices page's slot buttons show the loaded slots.
        _viewModel.RefreshNavControllerItems();
        _viewModel.Devices.RefreshSlotButtons();
    }

    /// <summary>Shows that an asked-for save, reload or reset went well on the status line.</summary>
    private void Announce(string message) => _viewModel?.SetStatus(message);

    partial void CollectFromViewModels(SettingsFileData data)
    {
        if (_viewModel == null) return;
        data.AppSettings ??= new AppSettingsData();
        _viewModel.Settings.SaveTo(data.AppSettings);
        _viewModel.Dashboard.SaveTo(data.AppSettings);
        data.AppSettings.MidiSlotConfigs = CollectMidiConfigs(_viewModel);

        data.Macros = CollectMacros(_viewModel).ToArray();
    }

    /// <summary>Copies of the created MIDI slots' configs (their pads').</summary>
    internal static MidiSlotConfigData[] CollectMidiConfigs(MainViewModel viewModel) => viewModel.Pads
        .Where(pad => SettingsManager.SlotCreated[pad.PadIndex] && SettingsManager.SlotControllerTypes[pad.PadIndex] == VirtualControllerType.MIDI)
        .Select(pad => { var config = Clone(pad.MidiConfig); config.SlotIndex = pad.PadIndex; return config; })
        .ToArray();

    /// <summary>
    /// The pad shows what its slot holds after a load or a profile switch: its MIDI config of
    /// <paramref name="midiConfigs"/> (none: no port picked), and its menus, layer tabs, rumble
    /// audio, SOCD and mapping rows from the slot's mapping set.
    /// </summary>
    internal static void ShowSlot(PadViewModel pad, MidiSlotConfigData[]? midiConfigs)
    {
        CopyValues(midiConfigs?.FirstOrDefault(c => c != null && c.SlotIndex == pad.PadIndex) ?? new MidiSlotConfigData(), pad.MidiConfig);
        pad.ReloadMenus();
        pad.RebuildLayerTabs(SettingsManager.SlotMappingSets[pad.PadIndex]?.ShiftActivators);
        pad.ReloadRumbleAudio();
        pad.ReloadSocd();
        InputService.RefreshMappingsToViewModel(pad);
    }

    /// <summary>Each pad's macros in the editor, from the stored macros of its slot.</summary>
    internal static void ShowMacros(MainViewModel viewModel, IEnumerable<MacroData>? macros)
    {
        foreach (var pad in viewModel.Pads)
        {
            pad.Macros.Clear();
            foreach (var m in (macros ?? Array.Empty<MacroData>()).Where(m => m != null && m.PadIndex == pad.PadIndex))
                pad.Macros.Add(LoadMacroFromData(m, pad.OutputType, pad.ExtendedConfig?.ButtonCount, pad.ProfileId));
            pad.SelectedMacro = pad.Macros.FirstOrDefault();
        }
    }

    /// <summary>
    /// The pads' macros are the slots' macros: their stored form becomes the engine's
    /// <see cref="SettingsManager.Macros"/>, and is returned for the file or a profile.
    /// </summary>
    internal static List<MacroData> CollectMacros(MainViewModel viewModel)
    {
        var macros = viewModel.Pads
            .SelectMany(pad => pad.Macros.Where(m => m != null).Select(m => BuildMacroDataForMacro(m, pad.PadIndex)))
            .ToList();
        SettingsManager.Macros = macros;
        return macros;
    }

    /// <summary>The stored form of <paramref name="macro"/>, as a macro of slot <paramref name="padIndex"/>.</summary>
    public static MacroData BuildMacroDataForMacro(MacroItem macro, int padIndex)
    {
        var entries = macro.GetTriggerInputEntries();
        bool anyRaw = entries.Any(e => e.RawButton >= 0);
        bool anyPov = entries.Any(e => !string.IsNullOrEmpty(e.Pov));
        return new MacroData
        {
            Name = macro.Name ?? "",
            IsEnabled = macro.IsEnabled,
            PadIndex = padIndex,
            LayerMask = macro.LayerMask ?? "",
            PairId = macro.PairId,
            TriggerSource = macro.TriggerSource,
            TriggerMode = macro.TriggerMode,
            TriggerButtons = macro.TriggerButtons,
            TriggerInputs = entries.Count > 0 ? string.Join("|", entries.Select(e => e.Spec)) : null,
            // Kept beside TriggerInputs, one value a spec, only when some entry has one.
            TriggerRawButtons = anyRaw ? string.Join("|", entries.Select(e => e.RawButton >= 0 ? e.RawButton.ToString() : "")) : null,
            TriggerPovs = anyPov ? string.Join("|", entries.Select(e => e.Pov ?? "")) : null,
            TriggerAxisTargets = string.IsNullOrEmpty(macro.TriggerAxisTargets) ? null : macro.TriggerAxisTargets,
            TriggerExpressionVariables = string.IsNullOrEmpty(macro.TriggerExpressionSpecs) ? null : macro.TriggerExpressionSpecs,
            ConsumeTriggerButtons = macro.ConsumeTriggerButtons,
            TriggerHoldMs = macro.TriggerHoldMs,
            TriggerDoublePressMs = macro.TriggerDoublePressMs,
            RepeatMode = macro.RepeatMode,
            RepeatDelayMs = macro.RepeatDelayMs,
            Actions = macro.Actions.Where(a => a != null).Select(ToActionData).ToArray(),
        };
    }

    /// <summary>
    /// The editor's macro for stored <paramref name="data"/>. The slot's output type, button count
    /// and profile only change how the editor names buttons, not what is loaded. A trigger spec
    /// that does not parse is left out.
    /// </summary>
    public static MacroItem LoadMacroFromData(MacroData data, VirtualControllerType outputType, int? extendedButtonCount, string? profileId)
    {
        var macro = new MacroItem
        {
            Name = data.Name ?? "",
            IsEnabled = data.IsEnabled,
            PadIndex = data.PadIndex,
            LayerMask = data.LayerMask ?? "",
            PairId = data.PairId,
            TriggerSource = data.TriggerSource,
            TriggerMode = data.TriggerMode,
            TriggerButtons = data.TriggerButtons,
            TriggerAxisTargets = data.TriggerAxisTargets,
            TriggerExpressionSpecs = data.TriggerExpressionVariables,
            ConsumeTriggerButtons = data.ConsumeTriggerButtons,
            TriggerHoldMs = data.TriggerHoldMs,
            TriggerDoublePressMs = data.TriggerDoublePressMs,
            RepeatMode = data.RepeatMode,
            RepeatDelayMs = data.RepeatDelayMs,
        };

        var specs = string.IsNullOrEmpty(data.TriggerInputs) ? Array.Empty<string>() : data.TriggerInputs.Split('|');
        var raws = data.TriggerRawButtons?.Split('|');
        var povs = data.TriggerPovs?.Split('|');
        var entries = new List<MacroItem.TriggerInputEntry>();
        for (int i = 0; i < specs.Length; i++)
        {
            if (MacroItem.TriggerInputEntry.Parse(specs[i]) is not { } entry) continue;
            // The side lists are read only when they line up with the specs.
            if (raws != null && raws.Length == specs.Length && int.TryParse(raws[i], out int raw)) entry.RawButton = raw;
            if (povs != null && povs.Length == specs.Length && povs[i].Length > 0) entry.Pov = povs[i];
            entries.Add(entry);
        }
        macro.SetTriggerInputEntries(entries);

        foreach (var a in data.Actions ?? Array.Empty<ActionData>())
            if (a != null) macro.Actions.Add(FromActionData(a));
        return macro;
    }

    private static ActionData ToActionData(MacroAction a) => CopyActionFields(a, new ActionData());

    private static MacroAction FromActionData(ActionData d) => CopyActionFields(d, new MacroAction());

    /// <summary>
    /// Copies each of <see cref="ActionData"/>'s fields, by name, from one form of an action to the
    /// other; a missing text is copied as "".
    /// </summary>
    private static T CopyActionFields<T>(object from, T to) where T : notnull
    {
        foreach (var p in typeof(ActionData).GetProperties())
            to.GetType().GetProperty(p.Name)!.SetValue(to, from.GetType().GetProperty(p.Name)!.GetValue(from) ?? "");
        return to;
    }
}
