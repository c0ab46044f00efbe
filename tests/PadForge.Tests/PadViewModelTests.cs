/*
 * Tests the pad page and main view models against the static SettingsManager. Slot edits write
 * through to the selected device's PadSetting, mouse gestures are kept per layer, Map All asks for
 * each row in order, and assign offers, layer tabs, SOCD config and negative-direction promotion
 * each get a test. The last two tests cover sidebar card ordering and selecting a pad from a
 * navigation tag. Each test registers devices through Assign or writes slot arrays directly, then
 * builds a fresh view model that reads that shared state.
 */
using PadForge.Engine;
using PadForge.Common.Input;
using PadForge.Engine.Data;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>
/// xUnit does not run tests of one collection in parallel, so tests that share the static
/// SettingsManager stay apart.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class PadViewModelTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new class instance per test, so each test gets its own settings folder,
    /// disposed afterward.
    /// </summary>
    private readonly SettingsTestFolder _tmp = new();
    public void Dispose() => _tmp.Dispose();

    private static readonly Guid First = Guid.Parse("aaaaaaaa-0000-0000-0000-000000000001");
    private static readonly Guid Second = Guid.Parse("aaaaaaaa-0000-0000-0000-000000000002");

    /// <summary>
    /// Maps the device to the slot through a UserSetting holding ps, adding it under the list's
    /// SyncRoot lock. It returns the same ps object so the test can see what the page writes into
    /// it.
    /// </summary>
    private static PadSetting Assign(Guid device, int slot, PadSetting ps)
    {
        var us = new UserSetting { InstanceGuid = device, MapTo = slot };
        us.SetPadSetting(ps);
        lock (SettingsManager.UserSettings.SyncRoot) SettingsManager.UserSettings.Items.Add(us);
        return ps;
    }

    [Fact]
    public void SlotEdits_ReachTheSelectedDevicesPadSettingAndLoadBack()
    {
        // Both devices sit on slot 2, and the page shows only the selected device's setting.
        var first = Assign(First, 2, new PadSetting { LeftDeadZoneX = "10", ForceOverall = "80" });
        var second = Assign(Second, 2, new PadSetting { LeftDeadZoneX = "30" });
        var pad = new PadViewModel(2);

        pad.SelectedMappedDevice = new DeviceRowViewModel { InstanceGuid = First };
        Assert.Equal("10", pad.LeftDeadZoneX);
        Assert.Equal("80", pad.ForceOverallGain);

        // Page edits go straight into the selected device's PadSetting object; ForceOverallGain on
        // the page is stored as ForceOverall.
        pad.LeftDeadZoneX = "25";
        pad.ForceOverallGain = "60";
        Assert.Equal("25", first.LeftDeadZoneX);
        Assert.Equal("60", first.ForceOverall);

        // Another device shows its own values, and loading them writes nothing into either setting.
        pad.SelectedMappedDevice = new DeviceRowViewModel { InstanceGuid = Second };
        Assert.Equal("30", pad.LeftDeadZoneX);
        // Second has no ForceOverall, so the page shows null rather than keeping the 60 from the
        // first device.
        Assert.Null(pad.ForceOverallGain);
        Assert.Equal("25", first.LeftDeadZoneX);
        Assert.Null(second.ForceOverall);

        pad.SelectedMappedDevice = new DeviceRowViewModel { InstanceGuid = First };
        Assert.Equal("25", pad.LeftDeadZoneX);
    }

    [Fact]
    public void EditsWithoutASelectedDevice_StayInThePageOnly()
    {
        var ps = Assign(First, 1, new PadSetting { LeftDeadZoneX = "10" });
        var pad = new PadViewModel(0);

        // The device is mapped to slot 1, not to this slot 0.
        pad.SelectedMappedDevice = new DeviceRowViewModel { InstanceGuid = First };
        // With no setting for this slot the page has nothing to write into, so the edit below
        // stays on the page.
        Assert.Null(pad.CurrentPadSetting);
        pad.LeftDeadZoneX = "50";

        Assert.Equal("10", ps.LeftDeadZoneX);
    }

    [Fact]
    public void MouseGestures_AreKeptPerLayerInThePadSetting()
    {
        var ps = Assign(First, 0, new PadSetting());
        var pad = new PadViewModel(0) { SelectedMappedDevice = new DeviceRowViewModel { InstanceGuid = First } };

        // The sync call stores the page's gesture values under the active layer, here the base
        // layer "".
        pad.MouseGesturesEnabled = true;
        pad.MouseGestureCooldownMs = 250;
        pad.SyncMouseGestureSettingsToActiveDevice();

        pad.ActiveLayerMask = "Shift1";
        // Switching to Shift1, which has no stored entry yet, shows gestures disabled.
        Assert.False(pad.MouseGesturesEnabled);
        pad.MouseGestureButtons = "Right";
        pad.SyncMouseGestureSettingsToActiveDevice();

        pad.ActiveLayerMask = "";
        // Back on the base layer, the values synced earlier come back, and the setting now holds
        // two layer entries.
        Assert.True(pad.MouseGesturesEnabled);
        Assert.Equal(250, pad.MouseGestureCooldownMs);
        Assert.Equal(2, ps.MouseGestureSettings!.Length);
        Assert.Equal("Right", ps.MouseGestureSettings.Single(l => l.LayerMask == "Shift1").Settings.Buttons);
    }

    [Fact]
    public void MapAll_AsksForEveryMappingRowInTurnAndEndsAfterTheLast()
    {
        var pad = new PadViewModel(0);
        // With no mapping rows, Map All ends at once and is not left active.
        pad.MapAllCommand.Execute(null);
        Assert.False(pad.IsMapAllActive);

        foreach (var target in new[] { "ButtonA", "ButtonB", "LeftTrigger" })
            pad.Mappings.Add(new MappingItem(target, target));
        var asked = new List<string>();
        pad.MapAllRecordRequested += (_, m) => asked.Add(m.TargetSettingName);

        // Starting asks for the first row at once. Each completion asks for the next, so after two
        // completions the third prompt reads "(3 of 3)".
        pad.MapAllCommand.Execute(null);
        Assert.Equal("ButtonA", pad.CurrentRecordingTarget);
        pad.OnMapAllItemCompleted();
        pad.OnMapAllItemCompleted();
        Assert.True(pad.IsMapAllActive);
        Assert.Contains("(3 of 3)", pad.MapAllPromptText);

        // The last completion ends the run, clears the recording target and empties the prompt.
        // The handler saw each row exactly once, in order.
        pad.OnMapAllItemCompleted();
        Assert.Equal(new[] { "ButtonA", "ButtonB", "LeftTrigger" }, asked);
        Assert.False(pad.IsMapAllActive);
        Assert.Null(pad.CurrentRecordingTarget);
        Assert.Equal("", pad.MapAllPromptText);
    }

    [Fact]
    public void AcceptedAssignOffer_IsRaisedOnceWithTheOfferedDevice()
    {
        var pad = new PadViewModel(0);
        var accepted = new List<Guid>();
        pad.AssignOfferAccepted += (_, g) => accepted.Add(g);

        // With no offered device the command raises nothing. After one accept the offer is
        // cleared, so the third execute raises nothing either.
        pad.AcceptAssignOfferCommand.Execute(null);
        pad.AssignOfferDeviceGuid = First;
        pad.AcceptAssignOfferCommand.Execute(null);
        pad.AcceptAssignOfferCommand.Execute(null);

        Assert.Equal(new[] { First }, accepted);
        Assert.Null(pad.AssignOfferDeviceGuid);
    }

    [Fact]
    public void LayerTabs_FollowTheShiftActivatorsAndDropAVanishedActiveLayer()
    {
        var pad = new PadViewModel(0);
        // Two activators share Shift1, so only one tab is made for it; the Base tab comes first.
        // The tab shows the name "Aim" given on one of them.
        pad.RebuildLayerTabs(new[]
        {
            new ShiftActivator { LayerMask = "Shift1", LayerName = "Aim" },
            new ShiftActivator { LayerMask = "Shift1" },
            new ShiftActivator { LayerMask = "Shift2" },
        });
        Assert.Equal(new[] { "Base", "Shift1", "Shift2" }, pad.LayerTabs.Select(t => t.LayerMask));
        Assert.Equal("Aim", pad.LayerTabs[1].LayerName);

        pad.ActiveLayerMask = "Shift2";
        Assert.True(pad.LayerTabs[2].IsActive);
        Assert.False(pad.LayerTabs[0].IsActive);

        // Shift2 is no longer among the activators, so the active layer falls back to "" and the
        // Base tab becomes active.
        pad.RebuildLayerTabs(new[] { new ShiftActivator { LayerMask = "Shift1" } });
        Assert.Equal("", pad.ActiveLayerMask);
        Assert.True(pad.LayerTabs[0].IsActive);
    }

    [Fact]
    public void SocdEdits_ReachTheSlotsKeyboardConfigAndLoadBack()
    {
        int dirty = 0;
        // Reloading only reads the slot's config, so the dirty callback must not fire.
        var pad = new PadViewModel(3) { ConfigItemDirtyCallback = () => dirty++ };
        pad.ReloadSocd();
        Assert.Equal(0, dirty);

        // Setting SocdMode creates the KbmSlotConfigs entry for slot 3 and marks it dirty once.
        pad.SocdMode = "Neutral";
        var config = Assert.Single(SettingsManager.Settings.KbmSlotConfigs!);
        Assert.Equal(3, config.SlotIndex);
        Assert.Equal("Neutral", config.SocdMode);
        Assert.Equal(1, dirty);

        // A direct change to the config shows on the page after ReloadSocd, still without a dirty
        // call.
        config.SocdPairs = "65:68";
        pad.ReloadSocd();
        Assert.Equal("65:68", pad.SocdPairs);
        Assert.Equal(1, dirty);
    }

    [Fact]
    public void RecordedNegativeDirection_BecomesAnInvertedExtraSourceOfThePrimaryDevice()
    {
        // The third argument names the negative-direction target for this axis row.
        var item = new MappingItem("LeftThumbAxisX", "Left Stick X", "LeftThumbAxisXNeg");
        int changes = 0;
        item.AllSourcesChanged += (_, _) => changes++;

        // "IHAxis 0" loads as "Axis 0" with both the invert and half-axis flags set.
        item.LoadDescriptor("IHAxis 0");
        Assert.Equal("Axis 0", item.SourceDescriptor);
        Assert.True(item.IsInverted);
        Assert.True(item.IsHalfAxis);

        item.PrimarySourceDeviceGuid = First.ToString();
        item.MappingDeadZone = 0.1;
        item.NegSourceDescriptor = "Button 4";
        // Promotion turns NegSourceDescriptor into a single extra source that takes the primary
        // device's guid and the row's dead zone, is inverted, and clears the negative descriptor.
        item.PromoteNegDescriptorToExtraSource();

        var extra = Assert.Single(item.ExtraSources);
        // ExtraSources and AdditionalSources hand out the same object.
        Assert.Same(extra, item.AdditionalSources[0]);
        Assert.Equal("Button 4", extra.Descriptor);
        Assert.Equal(First.ToString(), extra.DeviceGuid);
        Assert.True(extra.Invert);
        Assert.Equal(0.1, extra.DeadZone);
        Assert.Equal("", item.NegSourceDescriptor);

        extra.Sensitivity = 2;
        // The counter counts from subscription, so loading and promoting raised nothing; the one
        // raise comes from the Sensitivity change.
        Assert.Equal(1, changes);
    }

    [Fact]
    public void SidebarCards_FollowTheCreatedSlotsInGroupOrderAndKeepTheirObjects()
    {
        var vm = new MainViewModel();
        int refreshed = 0;
        vm.NavControllerItemsRefreshed += (_, _) => refreshed++;
        // Slots are created in order 5, 1, 9. Slot 5 is a DualSense placed in the PlayStation
        // group, slot 1 is disabled and placed in Xbox, and slot 9 is placed in Xbox.
        SettingsManager.SlotCreated[5] = true;
        SettingsManager.SlotControllerTypes[5] = VirtualControllerType.DualSense;
        SettingsManager.SlotOrders.Place(5, VirtualControllerType.PlayStation);
        SettingsManager.SlotCreated[1] = true;
        SettingsManager.SlotEnabled[1] = false;
        SettingsManager.SlotOrders.Place(1, VirtualControllerType.Xbox);
        SettingsManager.SlotCreated[9] = true;
        SettingsManager.SlotOrders.Place(9, VirtualControllerType.Xbox);

        vm.RefreshNavControllerItems();

        // Cards follow group order, Xbox (1, 9) then PlayStation (5). SlotNumber counts card
        // position, and InstanceLabel counts within a group, so slot 5 is "#1" again.
        Assert.Equal(new[] { 1, 9, 5 }, vm.NavControllerItems.Select(n => n.PadIndex));
        Assert.Equal(new[] { 1, 2, 3 }, vm.NavControllerItems.Select(n => n.SlotNumber));
        Assert.Equal(new[] { "#1", "#2", "#1" }, vm.NavControllerItems.Select(n => n.InstanceLabel));
        // The tag is PadIndex plus one, and the DualSense card in the PlayStation group gets the
        // DS4 icon; the disabled slot's card is not enabled, and the refresh event fired once.
        Assert.Equal("Pad6", vm.NavControllerItems[2].Tag);
        Assert.Equal("DS4ControllerIcon", vm.NavControllerItems[2].IconKey);
        Assert.False(vm.NavControllerItems[0].IsEnabled);
        Assert.True(vm.HasActiveSlots);
        Assert.Equal(1, refreshed);

        // After slot 9 goes away, the refresh keeps slot 5's existing card object and renumbers it
        // from 3 to 2.
        var kept = vm.NavControllerItems[2];
        SettingsManager.SlotCreated[9] = false;
        vm.RefreshNavControllerItems();
        Assert.Equal(new[] { 1, 5 }, vm.NavControllerItems.Select(n => n.PadIndex));
        Assert.Same(kept, vm.NavControllerItems[1]);
        Assert.Equal(2, kept.SlotNumber);
    }

    [Fact]
    public void SelectedPad_FollowsThePadPageTag()
    {
        var vm = new MainViewModel();
        Assert.Null(vm.SelectedPad);

        // "Pad3" selects index 2, "Pad17" gives -1, and a tag that is not a pad page leaves no
        // selected pad.
        vm.SelectedNavTag = "Pad3";
        Assert.Equal(2, vm.SelectedPadIndex);
        Assert.Same(vm.Pads[2], vm.SelectedPad);

        vm.SelectedNavTag = "Pad17";
        Assert.Equal(-1, vm.SelectedPadIndex);
        vm.SelectedNavTag = "Settings";
        Assert.Null(vm.SelectedPad);
    }
}
