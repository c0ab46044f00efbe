/*
 * Tests profile handling through SettingsService, InputService and MainViewModel working together
 * over a temporary settings folder. The first test saves, disposes the services, clears
 * SettingsManager and builds new services to act as a restart, then switches profiles and imports
 * an export. FillSlot puts recognisable values into a slot, and Shown reduces what the slots use
 * to one string, so a whole profile can be compared in one assertion. The other tests cover the
 * pad page's setting after a paste or a switch, the automatic switch by foreground program,
 * profile shortcuts read from a keyboard row, and macros that act on overlays, lightbar modes and
 * profiles.
 */
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>
/// Profiles through the services the main window joins: the list after a restart, switching
/// there and back, an exported profile imported again, the pad page after a switch or a paste,
/// the automatic switch and the profile shortcuts.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class ProfileSwitchTests : IDisposable
{
    /// <summary>
    /// Every filled slot uses this one device, so its device configs and mapping sources line up in
    /// each profile.
    /// </summary>
    private static readonly Guid Pad = Guid.Parse("22222222-3333-4444-5555-666666666666");
    private readonly SettingsTestFolder _tmp = new();
    /// <summary>
    /// These fields are not readonly because the restart test replaces all three; Dispose then
    /// disposes the replacements.
    /// </summary>
    private MainViewModel _viewModel = new();
    private SettingsService _settings;
    private InputService _input;

    public ProfileSwitchTests() => (_settings, _input) = Services(_viewModel);

    /// <summary>
    /// Disposal runs input, then settings, then the folder.
    /// </summary>
    public void Dispose()
    {
        _input.Dispose();
        _settings.Dispose();
        _tmp.Dispose();
    }

    private (SettingsService, InputService) Services(MainViewModel viewModel)
    {
        var settings = new SettingsService(viewModel, _tmp.File);
        // Both services share one view model, and the input service is given the settings service
        // built over the folder's file.
        return (settings, new InputService(viewModel) { SettingsService = settings, SweepsCommonRows = false });
    }

    /// <summary>
    /// The unusual source "Button 99" lets Shown pick out only the rows the test added.
    /// </summary>
    private static MappingRow Marked(string target) => new() { Target = target, Sources = { new MappingSource { Descriptor = "Button 99" } } };

    /// <summary>A slot of the type with the pad, a marked row on its mapping set, a macro and a device config.</summary>
    private void FillSlot(VirtualControllerType type, string row, string macro, MicLedMode led)
    {
        int slot = _input.CreateSlot(type);
        new DeviceService(_viewModel, _settings).AssignDeviceToSlot(Pad, slot);
        SettingsManager.SlotMappingSets[slot].Rows.Add(Marked(row));
        _viewModel.Pads[slot].Macros.Add(new MacroItem { Name = macro });
        // The macro name doubles as the SOCD mode, so Shown's kbm field tells which profile's
        // keyboard config is live.
        _settings.ApplyDeviceSlotConfigsToSlot(slot, [new DeviceSlotConfigData { DeviceGuid = Pad, MicLedMode = led }]);
        _settings.ApplyKbmConfigToSlot(slot, new KbmSlotConfigData { SocdMode = macro });
    }

    /// <summary>
    /// Joins with ';' the created slot types as ints, the macro names, the targets of marked rows,
    /// the mic led mode of the one device config, the SOCD mode of the one kbm config, and the
    /// non-empty MIDI port names. Single throws unless exactly one config exists. The default
    /// profile here gives Xbox and MIDI ints;Home;ButtonA;Pulse;Home;Synth.
    /// </summary>
    private static string Shown(MainViewModel vm) =>
        string.Join(",", SettingsManager.SlotControllerTypes.Where((_, i) => SettingsManager.SlotCreated[i]).Select(t => (int)t))
        + ";" + string.Join(",", vm.Pads.SelectMany(p => p.Macros).Select(m => m.Name))
        + ";" + string.Join(",", SettingsManager.SlotMappingSets.Where(s => s != null).SelectMany(s => s.Rows)
            .Where(r => r.Sources.Any(s => s.Descriptor == "Button 99")).Select(r => r.Target))
        + ";" + SettingsManager.Settings.DeviceSlotConfigs!.Single().MicLedMode
        + ";" + SettingsManager.Settings.KbmSlotConfigs!.Single().SocdMode
        + ";" + string.Join(",", vm.Pads.Select(p => p.MidiConfig.PortName).Where(n => n != ""));

    [Fact]
    public void Two_profiles_are_listed_after_a_restart_switch_there_and_back_intact_and_an_export_imports_as_a_new_profile()
    {
        FillSlot(VirtualControllerType.Xbox, "ButtonA", "Home", MicLedMode.Pulse);
        _viewModel.Pads[_input.CreateSlot(VirtualControllerType.MIDI)].MidiConfig.PortName = "Synth";
        // Loading the new, empty profile makes the next FillSlot land in Racing; the 4 comes back
        // as PollingOverrideMs after the import.
        var racing = _input.CreateEmptyProfile("Racing", @"C:\Games\race.exe", 4);
        _input.LoadProfile(racing.Id);
        FillSlot(VirtualControllerType.PlayStation, "ButtonB", "Boost", MicLedMode.Solid);
        var flying = _input.CreateEmptyProfile("Flying", "", 0);
        _input.LoadProfile(flying.Id);
        // The save, disposal and Clear below act as a restart, and Initialize reads the saved file
        // back.
        _settings.Save();
        _input.Dispose();
        _settings.Dispose();

        SettingsManager.Clear();
        _viewModel = new MainViewModel();
        (_settings, _input) = Services(_viewModel);
        _settings.Initialize();

        var items = _viewModel.Settings.ProfileItems;
        Assert.Equal([Strings.Instance.Profile_Default, "Racing", "Flying"], items.Select(i => i.Name));
        Assert.True(items[0].IsDefault);
        // Flying is active because it was loaded last before the save.
        Assert.Equal([false, false, true], items.Select(i => i.IsActive));
        Assert.Equal("Flying", _viewModel.Settings.ActiveProfileInfo);
        Assert.Equal(1, items[1].PlayStationCount);

        // A slot made while a profile is active is kept in it at the switch, and its row counts it.
        _input.CreateSlot(VirtualControllerType.Nintendo);
        _input.LoadProfile(racing.Id);
        // Racing has no MIDI slot, so the last field is empty.
        Assert.Equal($"{(int)VirtualControllerType.PlayStation};Boost;ButtonB;Solid;Boost;", Shown(_viewModel));
        Assert.Equal([false, true, false], items.Select(i => i.IsActive));
        // items[2] is Flying, which was active when the Nintendo slot was created.
        Assert.Equal(1, items[2].NintendoCount);
        // What the slots use now is a copy: editing it leaves the saved profile alone until the next switch.
        int saved = SettingsManager.Profiles.Single(p => p.Id == racing.Id).SlotMappingSets![0].Rows.Count;
        SettingsManager.SlotMappingSets[0].Rows.Add(Marked("ButtonX"));
        Assert.Equal(saved, SettingsManager.Profiles.Single(p => p.Id == racing.Id).SlotMappingSets![0].Rows.Count);

        // Returning to the default brings back its Xbox and MIDI slots and its own configs.
        Assert.True(_input.RevertToDefault());
        Assert.Null(SettingsManager.ActiveProfileId);
        Assert.Equal($"{(int)VirtualControllerType.Xbox},{(int)VirtualControllerType.MIDI};Home;ButtonA;Pulse;Home;Synth", Shown(_viewModel));
        Assert.Equal(Strings.Instance.Profile_Default, _viewModel.Settings.ActiveProfileInfo);
        _input.LoadProfile(racing.Id);
        // ButtonX is back, so the edit made while Racing was live was stored when switching away.
        Assert.Equal($"{(int)VirtualControllerType.PlayStation};Boost;ButtonB,ButtonX;Solid;Boost;", Shown(_viewModel));

        string file = Path.Combine(_tmp.Folder, "Racing.xml");
        // Keeping the active profile first makes the stored profile match what the slots now use
        // before it is written out.
        _input.KeepActiveProfile();
        SettingsManager.Profiles.Single(p => p.Id == racing.Id).WriteFile(file);
        // An import whose name is taken gets " (2)" and a new Id, so it is added rather than
        // replacing Racing.
        Assert.Equal("Racing (2)", _settings.ImportProfileFile(file));
        var imported = SettingsManager.Profiles.Last();
        Assert.NotEqual(racing.Id, imported.Id);
        // The list row shows only the executable's file name, not its folder.
        Assert.Equal((4, "race.exe"), (imported.PollingOverrideMs, items.Last().Executables));
        Assert.Equal(("Racing (2)", 1), (items.Last().Name, items.Last().PlayStationCount));
        Assert.Equal(saved + 1, imported.SlotMappingSets![0].Rows.Count);
    }

    [Fact]
    public void After_a_paste_or_a_profile_switch_the_pad_page_edits_the_setting_the_slot_reads()
    {
        int slot = _input.CreateSlot(VirtualControllerType.Xbox);
        new DeviceService(_viewModel, _settings).AssignDeviceToSlot(Pad, slot);
        _input.SyncDeviceRows();
        var pad = _viewModel.Pads[slot];
        PadSetting Read() => SettingsManager.FindSettingByInstanceGuidAndSlot(Pad, slot)!.GetPadSetting()!;
        // The pad page must hold the very object the slot reads, not a copy of it.
        Assert.Same(Read(), pad.CurrentPadSetting);
        InputService.RefreshMappingsToViewModel(pad);   // the pad page is shown

        // Copy From a plain device: its reads become the slot's rows and the page's, so a save keeps them.
        _input.ApplyPadSettingToCurrentDeviceTranslated(slot, new PadSetting { ButtonA = "Button 5" },
            VirtualControllerType.Xbox, false, VirtualControllerType.Xbox, false, null, null);
        // The page is refreshed after the paste, the same way it would be if it were shown.
        InputService.RefreshMappingsToViewModel(pad);
        _settings.Save();
        // Saving must not replace the setting the page holds.
        Assert.Same(Read(), pad.CurrentPadSetting);
        Assert.Equal("Button 5", pad.CurrentPadSetting!.ButtonA);
        var buttonA = Assert.Single(SettingsManager.SlotMappingSets[slot].Rows);
        // The row's source keeps the device as its Guid string.
        Assert.Equal((nameof(PadSetting.ButtonA), "Button 5", Pad.ToString()), (buttonA.Target, buttonA.Sources[0].Descriptor, buttonA.Sources[0].DeviceGuid));

        // A profile with the same device keeps its row selected, and the page takes the profile's setting.
        var twin = _input.Snapshot();
        // The snapshot copies the current state, and the new Id makes it a separate profile that
        // uses the same device.
        twin.Id = "twin";
        _settings.AddProfile(twin);
        _input.LoadProfile("twin");
        Assert.Same(Read(), pad.CurrentPadSetting);
        Assert.Equal("Button 5", pad.CurrentPadSetting!.ButtonA);
    }

    [Fact]
    public void The_automatic_switch_follows_the_foreground_program_but_not_right_after_a_switch_by_hand()
    {
        // Executables are separated by '|'.
        var racing = _input.CreateEmptyProfile("Racing", @"C:\Games\race.exe|D:\kart.exe", 0);
        // This path differs in drive, folder and case, yet it still matches race.exe.
        string program = @"E:\Steam\RACE.EXE";
        int flares = 0;
        _input.ForegroundProgram = () => program;
        _input.AutoProfileSwitchApplied += () => flares++;
        _settings.ShowProfiles();

        // Nothing switches while automatic switching is disabled.
        _input.CheckAutoProfileSwitch();
        Assert.Null(SettingsManager.ActiveProfileId);

        _viewModel.Settings.EnableAutoProfileSwitching = true;
        _input.CheckAutoProfileSwitch();
        // flares counts each automatic switch the service announces.
        Assert.Equal((racing.Id, 1), (SettingsManager.ActiveProfileId, flares));
        Assert.Equal(string.Format(Strings.Instance.Status_ProfileSwitched_Format, "Racing"), _viewModel.StatusText);
        Assert.True(_viewModel.Settings.ProfileItems[1].IsActive);

        program = @"C:\Windows\notepad.exe";
        _input.CheckAutoProfileSwitch();
        // An unmatched program returns to the default profile, which counts as another switch.
        Assert.Equal((null, 2), (SettingsManager.ActiveProfileId, flares));

        // After a switch by hand, even a matching program does not switch right away.
        _input.NoteManualProfileSwitch();
        program = "kart.exe";
        _input.CheckAutoProfileSwitch();
        Assert.Null(SettingsManager.ActiveProfileId);
    }

    [Fact]
    public void Shortcuts_step_through_the_profiles_and_a_page_shortcut_switches_once_a_press()
    {
        var racing = _input.CreateEmptyProfile("Racing", "", 0);
        var flying = _input.CreateEmptyProfile("Flying", "", 0);
        string? Active() => SettingsManager.ActiveProfileId;

        // From the default, Previous wraps to the last profile, and Next from the last wraps back
        // to the default.
        _input.RunProfileShortcut(SwitchProfileMode.Previous, null);
        Assert.Equal(flying.Id, Active());
        _input.RunProfileShortcut(SwitchProfileMode.Next, null);
        Assert.Null(Active());
        _input.RunProfileShortcut(SwitchProfileMode.Specific, racing.Id);
        Assert.Equal(racing.Id, Active());
        // An unknown Id leaves the active profile as it is.
        _input.RunProfileShortcut(SwitchProfileMode.Specific, "no such profile");
        Assert.Equal(racing.Id, Active());
        _input.RunProfileShortcut(SwitchProfileMode.Specific, ProfileListItem.DefaultProfileId);
        Assert.Null(Active());

        var keys = new HashSet<int>();
        SettingsManager.Settings.ProfileShortcuts = [new ProfileShortcut(SwitchProfileMode.Next, "Button 65", Guid.Empty).ToString()];
        Assert.Equal(SwitchProfileMode.Next, ProfileShortcut.Parse(SettingsManager.Settings.ProfileShortcuts[0])!.Mode);
        _input.Start();
        // The key predicate reads the set under the lock because the engine polls from its own
        // thread.
        Assert.True(_input.Engine!.Discovery.AddRow(new SdlKeyboardWrapper(SdlKeyboardWrapper.AllKeyboardsPath, "Keyboard", k => { lock (keys) return keys.Contains(k); })));
        lock (keys) keys.Add(65);
        Assert.True(SpinWait.SpinUntil(() => Active() == racing.Id, 5000));
        Thread.Sleep(100);
        // Holding the key 100 ms longer does not step again: Next fires once for each press.
        Assert.Equal(racing.Id, Active());
        lock (keys) keys.Clear();
        Thread.Sleep(100);
        // A release followed by a new press steps Next again, from Racing to Flying.
        lock (keys) keys.Add(65);
        Assert.True(SpinWait.SpinUntil(() => Active() == flying.Id, 5000));
        _input.Stop();
    }

    [Fact]
    public void A_macro_toggles_a_dashboard_overlay_steps_the_pads_lightbar_mode_and_its_specific_shortcut_switches_to_the_profile_it_names()
    {
        var racing = _input.CreateEmptyProfile("Racing", "", 0);
        _input.CreateEmptyProfile("Flying", "", 0);
        _viewModel.Dashboard.AddScreenOverlayCommand.Execute(null);
        var overlay = Assert.Single(_viewModel.Dashboard.ScreenOverlays);
        var pad = _viewModel.Pads[_input.CreateSlot(VirtualControllerType.Xbox360)];
        // Records a new macro triggered by the key, adds one action to it and returns that action
        // for the caller to set.
        MacroAction OnKey(string key)
        {
            pad.NewMacroCommand.Execute(null);
            pad.ApplyRecordedTriggerInput(pad.SelectedMacro!, null, key);
            pad.AddActionCommand.Execute(null);
            return pad.SelectedMacroAction!;
        }
        var toggle = OnKey("Button 79");
        (toggle.Type, toggle.ScreenOverlayNumber) = (MacroActionType.ToggleScreenOverlay, overlay.Number);
        var shortcut = OnKey("Button 82");
        (shortcut.Type, shortcut.ProfileShortcutMode, shortcut.ProfileShortcutProfileId) = (MacroActionType.ProfileShortcut, SwitchProfileMode.Specific, racing.Id);
        OnKey("Button 76").Type = MacroActionType.LightbarModeCycle;
        // Only Rainbow and Breathing are checked, so the cycle steps between these two.
        foreach (var option in pad.SelectedActionLightbarCycle.Where(o => o.Mode is LightbarMode.Rainbow or LightbarMode.Breathing))
            option.IsChecked = true;
        _settings.Save();

        var keys = new HashSet<int>();
        _input.Start();
        var keyboard = new SdlKeyboardWrapper(SdlKeyboardWrapper.AllKeyboardsPath, "Keyboard", k => { lock (keys) return keys.Contains(k); });
        Assert.True(_input.Engine!.Discovery.AddRow(keyboard));
        new DeviceService(_viewModel, _settings).AssignDeviceToSlot(keyboard.InstanceGuid, pad.PadIndex);
        _settings.ApplyDeviceSlotConfigsToSlot(pad.PadIndex, [new DeviceSlotConfigData { DeviceGuid = keyboard.InstanceGuid }]);
        _input.SyncDeviceRows();   // the pad page shows the keyboard's lighting
        string? shown = null;
        // Captures the lighting mode the pad page shows after each step.
        pad.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(PadViewModel.LightingMode)) shown = pad.LightingMode; };
        // Holds the key until done holds or 5 seconds pass, then releases it and waits 50 ms so
        // the next press starts a new edge.
        void Press(int key, Func<bool> done)
        {
            lock (keys) keys.Add(key);
            Assert.True(SpinWait.SpinUntil(done, 5000));
            lock (keys) keys.Clear();
            Thread.Sleep(50);
        }
        Press(79, () => overlay.Enabled);
        Press(79, () => !overlay.Enabled);
        // Saving here lets IsDirty below reflect only the lightbar steps.
        _settings.Save();
        Press(76, () => shown == nameof(LightbarMode.Breathing));
        Press(76, () => shown == nameof(LightbarMode.Rainbow));
        // The final mode is stored in the slot's device config, and the change marks the settings
        // dirty.
        Assert.Equal(LightbarMode.Rainbow, SettingsManager.Settings.DeviceSlotConfigs!.Single().LightbarMode);
        Assert.True(_settings.IsDirty);
        // The Specific shortcut switches to the profile named in the action.
        Press(82, () => SettingsManager.ActiveProfileId == racing.Id);
        _input.Stop();
    }
}
