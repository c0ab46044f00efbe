/*
 * Exercises the macro and menu editors against a real SettingsService that writes to a per-case
 * temporary file. An edit goes into a view model, Save writes it out and publishes it to the
 * static SettingsManager, and a fresh MainViewModel with a new service reading the same file must
 * show the same values. Each round trip disposes the first service before the second one opens the
 * file. Other cases call the trigger-spec parser, the MacroData load and build helpers and the
 * menu editor's input filters directly, with no file.
 */
using PadForge.Common;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Engine.Menus;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>
/// Shares the xUnit collection with the other classes that touch SettingsManager's static state, so
/// none of them run in parallel with these cases.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class MacroViewModelTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each case, so each case gets its own temporary settings
    /// folder, which Dispose removes.
    /// </summary>
    private readonly SettingsTestFolder _tmp = new();
    public void Dispose() => _tmp.Dispose();

    /// <summary>
    /// A device GUID used wherever a trigger or keyboard input names its device; the spec case
    /// expects it to appear verbatim in the stored form.
    /// </summary>
    private const string Pad = "bbbbbbbb-0000-0000-0000-000000000001";

    /// <summary>
    /// Binds the given view model to the temporary settings file; nothing is read until Initialize
    /// is called.
    /// </summary>
    private SettingsService NewService(MainViewModel vm) => new(vm, _tmp.File);

    [Fact]
    public void MacroEditedInTheViewModel_SavesAsMacroDataAndLoadsBackTheSame()
    {
        var vm = new MainViewModel();
        using (var service = NewService(vm))
        {
            // Initialize runs before any edit, so the pads and their macro lists exist when the
            // macro is added.
            service.Initialize();
            var macro = new MacroItem
            {
                Name = "Copy", LayerMask = "Shift1", PairId = 3, TriggerMode = MacroTriggerMode.DoublePress,
                TriggerHoldMs = 700, TriggerDoublePressMs = 250, ConsumeTriggerButtons = true,
                RepeatMode = MacroRepeatMode.UntilRelease, RepeatDelayMs = 40,
            };
            // The three entries cover the side fields: a raw button with a device, an axis with a
            // threshold and no device, and a hat with a Pov value. Fields left unset come back as
            // -1 for RawButton, 0 for Threshold, null for Pov and "" for DeviceGuid, as the reload
            // asserts below.
            macro.SetTriggerInputEntries(new[]
            {
                new MacroItem.TriggerInputEntry { DeviceGuid = Pad, SourceDescriptor = "Button 4", RawButton = 4 },
                new MacroItem.TriggerInputEntry { SourceDescriptor = "HAxis 1", Threshold = 70 },
                new MacroItem.TriggerInputEntry { DeviceGuid = Pad, SourceDescriptor = "POV 0 Up", Pov = "0:1" },
            });
            macro.Actions.Add(new MacroAction { Type = MacroActionType.KeyPress, KeyCode = (int)VirtualKey.LControlKey, DurationMs = 50 });
            macro.Actions.Add(new MacroAction { Type = MacroActionType.Delay, DurationMs = 100 });
            macro.Actions.Add(new MacroAction { Type = MacroActionType.ToggleVcButton, ButtonFlags = 0x1000, LatchDirection = MacroLatchDirection.On });
            macro.Actions.Add(new MacroAction { Type = MacroActionType.LightbarColor, LightbarR = 255, LightbarG = 128, LightbarB = 1, LightbarHoldMode = MacroLightbarHoldMode.Sticky });
            // Pad index 2 holds the macro, so the saved copy must carry PadIndex 2 and reload onto
            // Pads[2] only.
            vm.Pads[2].Macros.Add(macro);
            // Save writes the file and also hands the macros to SettingsManager.Macros, which the
            // first assertions after the block read.
            service.Save();
        }

        // The engine runs what was saved.
        var running = Assert.Single(SettingsManager.Macros);
        Assert.Equal(2, running.PadIndex);
        Assert.Equal((int)VirtualKey.LControlKey, running.Actions[0].KeyCode);

        // A fresh view model and service read the same file, so everything asserted below came
        // through the file and not through memory.
        var reloaded = new MainViewModel();
        using var again = NewService(reloaded);
        again.Initialize();
        Assert.Empty(reloaded.Pads[0].Macros);
        var back = Assert.Single(reloaded.Pads[2].Macros);
        // After loading, the pad's only macro is also its selected one.
        Assert.Same(back, reloaded.Pads[2].SelectedMacro);
        // The tuple compare checks all ten scalar fields in one assertion; the last one, PadIndex
        // 2, is set by the load and not by the editor.
        Assert.Equal(("Copy", "Shift1", 3, MacroTriggerMode.DoublePress, 700, 250, true, MacroRepeatMode.UntilRelease, 40, 2),
            (back.Name, back.LayerMask, back.PairId, back.TriggerMode, back.TriggerHoldMs, back.TriggerDoublePressMs,
             back.ConsumeTriggerButtons, back.RepeatMode, back.RepeatDelayMs, back.PadIndex));

        var entries = back.GetTriggerInputEntries();
        Assert.Equal(new[] { (Pad, "Button 4", 4, (string?)null, 0), ("", "HAxis 1", -1, null, 70), (Pad, "POV 0 Up", -1, "0:1", 0) },
            entries.Select(e => (e.DeviceGuid, e.SourceDescriptor, e.RawButton, e.Pov, e.Threshold)).ToArray());

        // Actions come back in insertion order, each with its own fields: key code and duration, a
        // plain delay, a button flag with a latch direction, and RGB with a hold mode.
        Assert.Equal(new[] { MacroActionType.KeyPress, MacroActionType.Delay, MacroActionType.ToggleVcButton, MacroActionType.LightbarColor },
            back.Actions.Select(a => a.Type).ToArray());
        Assert.Equal(((int)VirtualKey.LControlKey, 50), (back.Actions[0].KeyCode, back.Actions[0].DurationMs));
        Assert.Equal((100), back.Actions[1].DurationMs);
        Assert.Equal(((ushort)0x1000, MacroLatchDirection.On), (back.Actions[2].ButtonFlags, back.Actions[2].LatchDirection));
        Assert.Equal(((byte)255, (byte)128, (byte)1, MacroLightbarHoldMode.Sticky),
            (back.Actions[3].LightbarR, back.Actions[3].LightbarG, back.Actions[3].LightbarB, back.Actions[3].LightbarHoldMode));
    }

    [Fact]
    public void TriggerSpecs_ParseBackWhatTheyStoreAndRefuseWhatIsNotOne()
    {
        // The descriptor itself contains a colon, yet Parse must return "MIDI 1:CC 7" whole, so
        // splitting stops after the device and number fields.
        var entry = new MacroItem.TriggerInputEntry { DeviceGuid = Pad, SourceDescriptor = "MIDI 1:CC 7", Threshold = 30 };
        var parsed = MacroItem.TriggerInputEntry.Parse(entry.Spec);
        Assert.NotNull(parsed);
        Assert.Equal((Pad, "MIDI 1:CC 7", 30), (parsed!.DeviceGuid, parsed.SourceDescriptor, parsed.Threshold));
        // The stored form names the device, which the import looks for to keep a device's slot.
        Assert.Contains(Pad, entry.Spec);

        // No reading, no spec: an import drops a macro with such an input.
        Assert.Equal("", new MacroItem.TriggerInputEntry { DeviceGuid = Pad }.Spec);

        // Parse refuses, in this order: a device field that is not a GUID, a middle field that is
        // not a number, an empty descriptor, and a bare descriptor with no fields at all.
        Assert.Null(MacroItem.TriggerInputEntry.Parse("not-a-guid:0:Button 1"));
        Assert.Null(MacroItem.TriggerInputEntry.Parse(Pad + ":x:Button 1"));
        Assert.Null(MacroItem.TriggerInputEntry.Parse(Pad + ":0:"));
        Assert.Null(MacroItem.TriggerInputEntry.Parse("Button 1"));
    }

    [Fact]
    public void LoadingMacroData_LeavesOutBadSpecsAndReadsSideListsOnlyWhenTheyLineUp()
    {
        // Three pipe-separated specs: a full one, one that Parse refuses, and one with an empty
        // device field, which is accepted.
        var data = new MacroData
        {
            TriggerInputs = $"{Pad}:0:Button 2|garbage|:0:Button 3",
            TriggerRawButtons = "2|",
            TriggerPovs = "||",
        };
        var macro = SettingsService.LoadMacroFromData(data, VirtualControllerType.Xbox, null, null);
        var entries = macro.GetTriggerInputEntries();
        // Only the two parseable specs survive; "garbage" is dropped and not kept as an empty
        // entry.
        Assert.Equal(new[] { "Button 2", "Button 3" }, entries.Select(e => e.SourceDescriptor).ToArray());
        // The raw-button list has two values for three specs, so none of them is read.
        Assert.All(entries, e => Assert.Equal(-1, e.RawButton));

        // A macro without raw buttons or hats stores neither list.
        var saved = SettingsService.BuildMacroDataForMacro(macro, 5);
        // The pad index passed to BuildMacroDataForMacro is written into the data as given.
        Assert.Equal(5, saved.PadIndex);
        // The rebuilt list holds only the two survivors, so a load followed by a build drops the
        // bad spec from the stored data.
        Assert.Equal($"{Pad}:0:Button 2|:0:Button 3", saved.TriggerInputs);
        Assert.Null(saved.TriggerRawButtons);
        Assert.Null(saved.TriggerPovs);
    }

    [Fact]
    public void MenuEditedInTheEditor_SavesToTheMenuDefinitionAndBack()
    {
        var vm = new MainViewModel();
        using (var service = NewService(vm))
        {
            service.Initialize();
            // The slot's mapping set is replaced after Initialize, and the pad only sees it once
            // ReloadMenus runs.
            SettingsManager.SlotMappingSets[1] = new MappingSet
            {
                Menus = { new MenuDefinitionEntry { MenuId = 4, Name = "Weapons" }, new MenuDefinitionEntry { MenuId = 7, Kind = MenuKind.Keyboard } },
            };
            var pad = vm.Pads[1];
            int dirty = 0;
            // Counts dirty notifications; the assertion below needs at least one from the edits.
            pad.ConfigItemDirtyCallback = () => dirty++;
            pad.ReloadMenus();
            Assert.Equal(new[] { 4, 7 }, pad.Menus.Select(m => m.MenuId).ToArray());

            var radial = pad.Menus[0];
            radial.Name = "Items";
            // 130 is out of range; both the entry and the reload read it back as 100.
            radial.PosXPercent = 130;
            Assert.True(radial.TryApplyRecorded(MenuRecordTarget.Host, "Axis 2"));

            var keyboard = pad.Menus[1];
            keyboard.KeyboardLayout = KeyboardLayout.Grid;
            var type = keyboard.KeyboardControlRows.Single(r => r.Action == KeyboardControlAction.Type);
            Assert.True(keyboard.TryApplyKeyboardPress(type, new KeyboardInput("Button 5", Pad)));
            // A threshold of 0 reads back as 1 after the reload, as the last assertion checks.
            type.ThresholdPercent = 0;
            Assert.True(dirty > 0);

            // Edits are in the slot's menu definitions as they happen.
            var entry = SettingsManager.SlotMappingSets[1].Menus[0];
            // Checked before Save: the editor writes straight into the MenuDefinitionEntry it
            // wraps, and the position there already reads 100.
            Assert.Equal(("Items", 100, "Axis 2"), (entry.Name, entry.PosXPercent, entry.HostDescriptor));
            service.Save();
        }

        var reloaded = new MainViewModel();
        using var again = NewService(reloaded);
        again.Initialize();
        var menus = reloaded.Pads[1].Menus;
        Assert.Equal(("Items", 100, "Axis 2"), (menus[0].Name, menus[0].PosXPercent, menus[0].HostDescriptor));
        var kb = menus[1];
        Assert.True(kb.IsKeyboard);
        Assert.Equal(KeyboardLayout.Grid, kb.KeyboardLayout);
        var input = kb.KeyboardControlRows.Single(r => r.Action == KeyboardControlAction.Type).Input;
        Assert.Equal(("Button 5", Pad, 1), (input.Descriptor, input.DeviceGuid, input.Threshold));
    }

    [Fact]
    public void KeyboardRowsAndMenuInputs_TakeOnlyTheReadingsOfTheirKind()
    {
        // A keyboard menu in Split layout, built directly from an entry with no settings service
        // behind it.
        var menu = new MenuEditorItem(new MenuDefinitionEntry { Kind = MenuKind.Keyboard }) { KeyboardLayout = KeyboardLayout.Split };
        var steer = menu.KeyboardControlRows.Single(r => r.Action == KeyboardControlAction.TypeLeft);
        var backspace = menu.KeyboardControlRows.Single(r => r.Action == KeyboardControlAction.Backspace);

        // A full-travel axis presses nothing: only a steering control takes it.
        Assert.True(menu.TryApplyKeyboardAxis(steer, "Axis 0", Pad));
        // Backspace refuses the same "Axis 0" reading that the steering row accepts, but it takes
        // the "IHAxis 0" form, which also makes the row show its threshold.
        Assert.False(menu.TryApplyKeyboardAxis(backspace, "Axis 0", Pad));
        Assert.True(menu.TryApplyKeyboardAxis(backspace, "IHAxis 0", Pad));
        Assert.True(backspace.ShowsThreshold);

        // Slot events and menu inputs open a menu but bind no control.
        Assert.False(menu.TryApplyKeyboardPress(backspace, new KeyboardInput("Slot Connected")));
        // A control row refuses "Slot Connected" and "Menu 2", but the opens-with row takes "Menu
        // 2" and stores it on the entry's KeyboardOpen.
        Assert.False(menu.TryApplyKeyboardPress(backspace, new KeyboardInput("Menu 2")));
        Assert.True(menu.TryApplyKeyboardPress(menu.KeyboardOpensWithRow, new KeyboardInput("Menu 2")));
        Assert.Equal("Menu 2", menu.Entry.KeyboardOpen?.Descriptor);

        // The pointer axes take positions only.
        Assert.False(menu.TryApplyRecorded(MenuRecordTarget.CustomX, "Button 1"));
        // CustomX refuses a button and accepts a stick axis, and Click refuses a descriptor that
        // is only whitespace.
        Assert.True(menu.TryApplyRecorded(MenuRecordTarget.CustomX, "Gamepad RightStickX"));
        Assert.False(menu.TryApplyRecorded(MenuRecordTarget.Click, " "));
    }

    [Fact]
    public void EditsInsideAMacro_AnnounceTheMacroChanged_UntilThePartIsRemoved()
    {
        var macro = new MacroItem();
        var entry = new MacroItem.TriggerInputEntry { SourceDescriptor = "HAxis 0" };
        var action = new MacroAction();
        macro.SetTriggerInputEntries(new[] { entry });
        macro.Actions.Add(action);
        var changed = new List<string?>();
        // Collects the property names raised by the macro itself, not those raised by the entry or
        // the action.
        macro.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        entry.Threshold = 80;
        action.DurationMs = 20;
        // Distinct is applied because one edit may raise the same name more than once; an entry
        // edit surfaces as TriggerInputs and an action edit as Actions.
        Assert.Equal(new[] { nameof(MacroItem.TriggerInputs), nameof(MacroItem.Actions) }, changed.Distinct().ToArray());

        macro.Actions.Remove(action);
        macro.SetTriggerInputEntries(Array.Empty<MacroItem.TriggerInputEntry>());
        // Cleared after the removals, so only the edits below are counted and not any events the
        // removals raised.
        changed.Clear();
        entry.Threshold = 10;
        action.DurationMs = 30;
        // Edits to the detached parts raise nothing on the macro, so it has stopped listening to
        // them.
        Assert.Empty(changed);
    }
}
