/*
 * Checks the rules of the mapping model held in SettingsManager: removing sources from a mapping
 * set, keyboard menu bindings stored only where they differ from the defaults, slot numbering
 * across controller groups, the single VR slot, unique profile names and profile topology counts.
 * The static SettingsManager is cleared when each case starts and again when it ends, so one
 * case's slots, orders and profiles never leak into the next.
 */
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Engine.Menus;
using PadForge.Services;

namespace PadForge.Tests;

[Collection(SettingsCollectionDefinition.Name)]
public sealed class MappingModelTests : IDisposable
{
    /// <summary>
    /// Runs before every case, because xUnit builds a new instance for each one.
    /// </summary>
    public MappingModelTests() => SettingsManager.Clear();
    public void Dispose() => SettingsManager.Clear();

    [Fact]
    public void RemoveSources_DropsRowsLeftEmptyButKeepsNoInheritRows()
    {
        var set = new MappingSet();
        set.Rows.Add(new MappingRow { Target = "ButtonA", Sources = { new MappingSource { Descriptor = "Button 5" } } });
        set.Rows.Add(new MappingRow { Target = "ButtonB", NoInherit = true, Sources = { new MappingSource { Descriptor = "Button 5" } } });
        set.Rows.Add(new MappingRow
        {
            Target = "ButtonX",
            Sources = { new MappingSource { Descriptor = "Button 5" }, new MappingSource { Descriptor = "Button 6" } },
        });
        set.Rows.Add(new MappingRow { Target = "ButtonY", NoInherit = true });

        // Removes every source whose descriptor is "Button 5" from all rows and returns how many
        // were removed.
        int removed = SettingsService.RemoveSourcesFromSet(set, s => s.Descriptor == "Button 5");

        // Three were removed, one each from ButtonA, ButtonB and ButtonX. ButtonA is left empty
        // and is dropped, ButtonB is empty but kept for NoInherit, and ButtonY never had sources
        // and is kept for the same reason.
        Assert.Equal(3, removed);
        Assert.Equal(new[] { "ButtonB", "ButtonX", "ButtonY" }, set.Rows.Select(r => r.Target));
        Assert.Equal("Button 6", Assert.Single(set.Rows[1].Sources).Descriptor);
    }

    [Fact]
    public void KeyboardMenu_KeepsOnlyBindingsThatDifferFromTheDefault()
    {
        var menu = new MenuDefinitionEntry { Kind = MenuKind.Keyboard };
        // The Type control has a non-empty built-in default in the Grid layout.
        var fallback = KeyboardMenuDefaults.DefaultInput(KeyboardLayout.Grid, KeyboardControlAction.Type);
        Assert.False(fallback.IsEmpty);

        // Setting None is stored as an override, so the effective binding is empty and does not
        // fall back to the default.
        KeyboardMenuDefaults.Set(menu, KeyboardLayout.Grid, KeyboardControlAction.Type, KeyboardInput.None);
        Assert.True(KeyboardMenuDefaults.Effective(menu, KeyboardLayout.Grid, KeyboardControlAction.Type).IsEmpty);

        // Setting a value equal to the default removes the override, leaving no stored bindings.
        KeyboardMenuDefaults.Set(menu, KeyboardLayout.Grid, KeyboardControlAction.Type, fallback);
        Assert.Empty(menu.KeyboardBindings);

        var tuned = fallback;
        // Only the threshold differs from the default, which is enough for it to be stored;
        // Effective reads it back as ThresholdPercent 80.
        tuned.Threshold = 80;
        KeyboardMenuDefaults.Set(menu, KeyboardLayout.Grid, KeyboardControlAction.Type, tuned);
        Assert.Equal(80, KeyboardMenuDefaults.Effective(menu, KeyboardLayout.Grid, KeyboardControlAction.Type).ThresholdPercent);

        KeyboardMenuDefaults.SetOpenInput(menu, new KeyboardInput("Button 2"));
        Assert.Equal("Button 2", KeyboardMenuDefaults.OpenInput(menu).Descriptor);
        // Setting None as the open input clears it again.
        KeyboardMenuDefaults.SetOpenInput(menu, KeyboardInput.None);
        Assert.True(KeyboardMenuDefaults.OpenInput(menu).IsEmpty);
    }

    [Fact]
    public void SlotNumbers_CountCreatedSlotsAcrossTheGroupsInOrder()
    {
        // Slots 0, 3, 5 and 7 are created; slot 9 gets a place below but is never created.
        foreach (var slot in new[] { 0, 3, 5, 7 }) SettingsManager.SlotCreated[slot] = true;
        SettingsManager.SlotOrders.Place(5, VirtualControllerType.KeyboardMouse);
        SettingsManager.SlotOrders.Place(7, VirtualControllerType.Xbox);
        SettingsManager.SlotOrders.Place(9, VirtualControllerType.Xbox);
        SettingsManager.SlotOrders.Place(3, VirtualControllerType.Xbox);
        SettingsManager.SlotOrders.Place(0, VirtualControllerType.DualShock4);

        // Xbox slots come first in placement order (7, then 3), then the DualShock4 slot 0, then
        // the keyboard-and-mouse slot 5; slot 9 was never created, so it gets 0 and is skipped in
        // the count.
        Assert.Equal(1, SettingsManager.SlotOrders.GetGlobalSlotNumber(7));
        Assert.Equal(2, SettingsManager.SlotOrders.GetGlobalSlotNumber(3));
        Assert.Equal(3, SettingsManager.SlotOrders.GetGlobalSlotNumber(0));
        Assert.Equal(4, SettingsManager.SlotOrders.GetGlobalSlotNumber(5));
        Assert.Equal(0, SettingsManager.SlotOrders.GetGlobalSlotNumber(9));

        // Placing slot 3 under VR moves it out of the Xbox order, leaving [7, 9], and it now
        // numbers 4, after slot 5.
        SettingsManager.SlotOrders.Place(3, VirtualControllerType.VR);
        Assert.Equal(new[] { 7, 9 }, SettingsManager.SlotOrders.GetOrderFor(VirtualControllerType.Xbox));
        Assert.Equal(4, SettingsManager.SlotOrders.GetGlobalSlotNumber(3));
    }

    [Fact]
    public void OnlyOneSlotTakesTheVrType()
    {
        var types = new VirtualControllerType[SettingsManager.MaxSlots];
        SettingsManager.SlotCreated[1] = true;
        SettingsManager.SlotCreated[4] = true;
        // Slot 4 is created and holds a VR controller type, so it owns the VR type.
        types[4] = VirtualControllerType.VrController;

        // Slot 1 cannot take VR while slot 4 has it, slot 4 itself can keep it, and non-VR types
        // are not limited; once slot 4 is no longer created, slot 1 may take VR.
        Assert.False(SettingsManager.CanSlotTakeType(VirtualControllerType.VR, i => types[i], 1));
        Assert.True(SettingsManager.CanSlotTakeType(VirtualControllerType.VR, i => types[i], 4));
        Assert.True(SettingsManager.CanSlotTakeType(VirtualControllerType.MidiGamepad, i => types[i], 1));
        SettingsManager.SlotCreated[4] = false;
        Assert.True(SettingsManager.CanSlotTakeType(VirtualControllerType.VR, i => types[i], 1));
    }

    [Fact]
    public void UniqueProfileName_TakesTheLowestFreeNumber()
    {
        SettingsManager.Profiles.Add(new ProfileData { Name = "Racing" });
        SettingsManager.Profiles.Add(new ProfileData { Name = "racing (2)" });

        // The name is trimmed and compared ignoring case, so both "Racing" and "racing (2)" count
        // as taken and 3 is the lowest free number.
        Assert.Equal("Racing (3)", SettingsManager.UniqueProfileName(" Racing "));
        Assert.Equal("Flying", SettingsManager.UniqueProfileName("Flying"));
        // A blank name falls back to "Profile".
        Assert.Equal("Profile", SettingsManager.UniqueProfileName("  "));
    }

    [Fact]
    public void ProfileTopology_CountsCreatedSlotsByGroup()
    {
        var item = new PadForge.ViewModels.ProfileListItem();
        var created = new[] { true, true, false, true, true, true };
        // Slot 2 is not created, so its type is ignored; the five created slots give the counts
        // asserted below.
        var types = new[] { 1, (int)VirtualControllerType.DualSense, 6, 99, (int)VirtualControllerType.Xbox360, 1 };

        SettingsService.UpdateTopologyCounts(item, created, types);

        Assert.Equal((1, 3, 1, 0), (item.XboxCount, item.PlayStationCount, item.ExtendedCount, item.VrCount));
        Assert.False(item.HasNoSlots);
        // The label lists only the non-zero groups, joined with ", ".
        Assert.Equal("1 Xbox, 3 PlayStation, 1 Extended", item.TopologyLabel);

        // With no slot created and null types, the item reports that it has no slots and shows an
        // empty label.
        SettingsService.UpdateTopologyCounts(item, new bool[16], null);
        Assert.True(item.HasNoSlots);
        Assert.Equal("", item.TopologyLabel);
    }
}
