/*
 * Tests how copy, paste and mapping edits change the slot mapping sets held in SettingsManager's
 * static state, through InputService, DeviceService and InputManager helpers. Because that state
 * is shared, every test clears it before and after and runs in the settings collection. Each test
 * seeds slots or the device roster, calls one service path, then reads back the sets, saved device
 * configs or view-model lists.
 */
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Engine.Menus;
using PadForge.Services;

namespace PadForge.Tests;

/// <summary>
/// What the window's copy, paste and editor ask of the slots' mapping sets through
/// InputService, DeviceService and the engine's settings hooks.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class InputServiceTests : IDisposable
{
    /// <summary>
    /// Two random device ids, fresh each run, so each source can be told apart by the device that
    /// owns it.
    /// </summary>
    private static readonly Guid Pad = Guid.NewGuid(), Other = Guid.NewGuid();

    /// <summary>
    /// xUnit builds a new instance for every test, so this clear gives each test empty slots,
    /// roster and saved configs.
    /// </summary>
    public InputServiceTests() => SettingsManager.Clear();

    public void Dispose() => SettingsManager.Clear();

    /// <summary>
    /// Builds a row with one source whose device id is stored as a string; the layer stays null
    /// unless one is given.
    /// </summary>
    private static MappingRow Row(string target, Guid device, string descriptor, string? layer = null) =>
        new() { Target = target, LayerMask = layer, Sources = { new MappingSource { Descriptor = descriptor, DeviceGuid = device.ToString() } } };

    /// <summary>
    /// Only the controller type, profile and extended flag vary between layouts, so only they can
    /// change how a copy is judged.
    /// </summary>
    private static InputService.SlotLayout Layout(VirtualControllerType type, string profile, bool extended = false) =>
        new(type, extended, Guid.Empty, profile, null);

    [Fact]
    public void A_slot_of_the_same_shape_is_copied_whole_and_another_type_takes_only_the_rows_it_has()
    {
        // The source slot holds a gamepad row, a keyboard-key row, one shift activator and one
        // menu, so each part of the copy can be checked.
        SettingsManager.SlotMappingSets[0] = new MappingSet
        {
            Authoritative = true,
            Rows = { Row(nameof(PadSetting.ButtonA), Pad, "Button 0"), Row("KbmKey65", Pad, "Button 1") },
            ShiftActivators = { new ShiftActivator { LayerMask = "L1", Descriptor = "Button 4" } },
            Menus = { new MenuDefinitionEntry() },
        };
        // Slot 1 starts with two menus, which lets the test show whether the target's own menus
        // survive the copy.
        SettingsManager.SlotMappingSets[1] = new MappingSet { Menus = { new MenuDefinitionEntry(), new MenuDefinitionEntry() } };

        var xbox = Layout(VirtualControllerType.Xbox360, "xbox-360-wired");
        var xboxOne = Layout(VirtualControllerType.Xbox360, "xbox-one-s-bt");
        // The same type with a different profile copies whole; turning on the extended flag is
        // enough to stop a whole copy.
        Assert.True(InputService.CopiesWhole(xbox, xboxOne));
        Assert.False(InputService.CopiesWhole(xbox, Layout(VirtualControllerType.Xbox360, "xbox-360-wired", extended: true)));
        // A wire move needs the profiles to differ, so copying a layout onto itself is not one.
        Assert.True(InputService.WireMoveOf(xbox, xboxOne));
        Assert.False(InputService.WireMoveOf(xbox, xbox));

        // A wire move takes rows and layers but keeps the target's own menus.
        InputService.ReplaceSlotMappingSet(1, 0, wireMove: true);
        var copied = SettingsManager.SlotMappingSets[1]!;
        Assert.Equal(["ButtonA", "KbmKey65"], copied.Rows.Select(r => r.Target));
        // The copied rows are new objects, so later edits to slot 1 cannot reach slot 0's rows.
        Assert.NotSame(SettingsManager.SlotMappingSets[0]!.Rows[0], copied.Rows[0]);
        Assert.Equal("L1", Assert.Single(copied.ShiftActivators).LayerMask);
        // Two menus means slot 1 kept its own pair instead of taking slot 0's single menu.
        Assert.Equal(2, copied.Menus.Count);
        Assert.True(copied.Authoritative);

        // A keyboard-and-mouse slot takes only the key row.
        InputService.TranslateSlotMappingSet(2, 0, xbox, Layout(VirtualControllerType.KeyboardMouse, "keyboard"));
        Assert.Equal("KbmKey65", Assert.Single(SettingsManager.SlotMappingSets[2]!.Rows).Target);
    }

    [Fact]
    public void A_devices_rows_carry_only_its_own_sources_and_set_extras_apply_whole_only_on_a_whole_copy()
    {
        var row = Row(nameof(PadSetting.ButtonA), Pad, "Button 0");
        // The ButtonA row now has sources from both devices, so the extraction below has to split
        // them.
        row.Sources.Add(new MappingSource { Descriptor = "Button 3", DeviceGuid = Other.ToString() });
        SettingsManager.SlotMappingSets[0] = new MappingSet
        {
            Authoritative = true,
            WorkshopRumblePercent = "40",
            Rows = { row, Row(nameof(PadSetting.ButtonB), Other, "Button 1") },
        };

        // Extracting for Pad drops the ButtonB row, which only Other feeds, and strips Other's
        // source from ButtonA.
        var scoped = InputService.ExtractDeviceScopedRowsForSlot(0, Pad);
        Assert.Equal("Button 0", Assert.Single(Assert.Single(scoped).Sources).Descriptor);
        Assert.True(InputService.SlotHasAnyMapping(0));
        // Slot 1 has no set at this point, so it reports no mapping.
        Assert.False(InputService.SlotHasAnyMapping(1));

        string json = InputService.BuildSlotSetExtrasJson(0)!;
        SettingsManager.SlotMappingSets[1] = new MappingSet { WorkshopRumblePercent = "90" };
        // A partial apply carries over the authority flag but leaves the target's rumble percent
        // at 90; only the whole copy below replaces it with 40.
        InputService.ApplySlotSetExtrasJson(1, json, copyWhole: false, wireMove: false);
        Assert.True(SettingsManager.SlotMappingSets[1]!.Authoritative);
        Assert.Equal("90", SettingsManager.SlotMappingSets[1]!.WorkshopRumblePercent);
        InputService.ApplySlotSetExtrasJson(1, json, copyWhole: true, wireMove: false);
        Assert.Equal("40", SettingsManager.SlotMappingSets[1]!.WorkshopRumblePercent);
    }

    [Fact]
    public void An_edited_mapping_keeps_its_own_row_on_the_layer_and_the_set_becomes_the_slots_authority()
    {
        SettingsManager.SlotMappingSets[3] = new MappingSet { Rows = { Row(nameof(PadSetting.LeftThumbAxisX), Pad, "Axis 0") } };

        // Editing on layer L1 keeps the existing base row and adds an L1 row for each of the two
        // target names, in the order asserted.
        Assert.True(DeviceService.KeepAuthoredRow(3, "L1", nameof(PadSetting.LeftThumbAxisX), "LeftThumbAxisXNeg"));
        var set = SettingsManager.SlotMappingSets[3]!;
        Assert.True(set.Authoritative);
        Assert.Equal(["LeftThumbAxisX|", "LeftThumbAxisX|L1", "LeftThumbAxisXNeg|L1"], set.Rows.Select(r => r.Target + "|" + r.LayerMask));
        // The base row is there already; nothing is added twice.
        Assert.True(DeviceService.KeepAuthoredRow(3, "", nameof(PadSetting.LeftThumbAxisX), null));
        Assert.Equal(3, set.Rows.Count);
        // MaxSlots is one past the last slot index, so the call refuses it and returns false.
        Assert.False(DeviceService.KeepAuthoredRow(SettingsManager.MaxSlots, "", nameof(PadSetting.ButtonA), null));
    }

    [Fact]
    public void The_usio_layout_is_tekken_or_taiko_and_a_layer_is_shared_by_a_set_with_rows_on_it()
    {
        // Case is folded, and a null layout falls back to taiko.
        Assert.Equal("tekken", InputManager.NormalizeUsioLayout("Tekken"));
        Assert.Equal("taiko", InputManager.NormalizeUsioLayout("Taiko"));
        Assert.Equal("taiko", InputManager.NormalizeUsioLayout(null));

        var set = new MappingSet { Rows = { Row(nameof(PadSetting.ButtonA), Pad, "Button 0", "L2") } };
        // The set's only row sits on L2, so it shares L2 but neither L3 nor the base layer.
        Assert.True(InputManager.SlotSharesImportDomain(set, "L2"));
        Assert.False(InputManager.SlotSharesImportDomain(set, "L3"));
        Assert.False(InputManager.SlotSharesImportDomain(set, InputManager.BaseLayer));
    }

    [Fact]
    public void The_device_lists_follow_the_roster_and_the_assignments_and_a_pad_selects_its_device()
    {
        // The roster is a shared list, so it is changed only while holding its SyncRoot.
        lock (SettingsManager.UserDevices.SyncRoot)
        {
            SettingsManager.UserDevices.Items.Add(new UserDevice { InstanceGuid = Pad, ProductName = "Pad", CapType = (int)SdlDeviceType.Mouse });
            SettingsManager.UserDevices.Items.Add(new UserDevice { InstanceGuid = Other, InstanceName = "Stick" });
        }
        var vm = new PadForge.ViewModels.MainViewModel();
        var service = new InputService(vm);
        new DeviceService(vm, null).AssignDeviceToSlot(Other, 2);

        service.SyncDeviceRows();

        // Device rows follow roster order, and the name comes from the product name or, failing
        // that, the instance name.
        Assert.Equal(new[] { "Pad", "Stick" }, vm.Devices.Devices.Select(r => r.DeviceName));
        Assert.Equal(new[] { "\uE962", "\uE7FC" }, vm.Devices.Devices.Select(r => r.Glyph));
        var mapped = Assert.Single(vm.Pads[2].MappedDevices);
        Assert.Same(mapped, vm.Pads[2].SelectedMappedDevice);
        Assert.NotNull(vm.Pads[2].CurrentPadSetting);
        Assert.Empty(vm.Pads[0].MappedDevices);

        lock (SettingsManager.UserDevices.SyncRoot)
            SettingsManager.UserDevices.Items.RemoveAll(d => d.InstanceGuid == Pad);
        // Toggling a device already in slot 2 unassigns it, and it is then assigned to slot 3.
        new DeviceService(vm, null).ToggleDeviceAssignment(Other, 2);
        new DeviceService(vm, null).AssignDeviceToSlot(Other, 3);
        service.SyncDeviceRows();

        Assert.Equal("Stick", Assert.Single(vm.Devices.Devices).DeviceName);
        Assert.Empty(vm.Pads[2].MappedDevices);
        Assert.Null(vm.Pads[2].SelectedMappedDevice);
        Assert.Single(vm.Pads[3].MappedDevices);
    }

    [Fact]
    public void A_pads_selected_device_shows_its_saved_config_and_edits_reach_the_settings_the_lighting_reads()
    {
        // A saved config exists only for Pad in slot 1, with a left screen colour of 10.
        SettingsManager.Settings.DeviceSlotConfigs = new[] { new PadForge.ViewModels.DeviceSlotConfigData { SlotIndex = 1, DeviceGuid = Pad, ScreenColorLeft = 10 } };
        var vm = new PadForge.ViewModels.MainViewModel();
        var pad = vm.Pads[1];

        pad.SelectedMappedDevice = new PadForge.ViewModels.DeviceRowViewModel { InstanceGuid = Pad };
        Assert.Equal(10, pad.DeviceConfig!.ScreenColorLeft);
        pad.DeviceConfig.LedStripCounts = "8,8";
        // The view model's DeviceConfig writes edits straight through to the saved entry.
        Assert.Equal("8,8", SettingsManager.Settings.DeviceSlotConfigs![0].LedStripCounts);

        // Other has no saved entry yet, so this edit creates one keyed by Other and slot 1.
        pad.SelectedMappedDevice = new PadForge.ViewModels.DeviceRowViewModel { InstanceGuid = Other };
        pad.DeviceConfig!.ScreenColorTop = 5;
        Assert.Equal(5, Assert.Single(SettingsManager.Settings.DeviceSlotConfigs!, c => c.DeviceGuid == Other && c.SlotIndex == 1).ScreenColorTop);

        // Changing the saved data directly shows up after the device is selected again and
        // ReloadRumbleAudio runs.
        SettingsManager.Settings.DeviceSlotConfigs![0].ScreenColorLeft = 40;
        pad.SelectedMappedDevice = new PadForge.ViewModels.DeviceRowViewModel { InstanceGuid = Pad };
        pad.ReloadRumbleAudio();
        Assert.Equal(40, pad.DeviceConfig!.ScreenColorLeft);
    }
}
