/*
 * Checks that SettingsService writes the static SettingsManager state to an XML file and loads it
 * back. These tests also cover legacy, missing, corrupt and unwritable files, debounced auto-save,
 * resetting and how the file path is chosen. Each test fills SettingsManager, saves or writes XML
 * by hand, clears or reloads, and then checks the statics or the file. The collection attribute
 * keeps these tests from running at the same time as other tests that share those statics. A new
 * SettingsTestFolder per test clears the statics on both sides of the test.
 */
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Engine.Menus;
using PadForge.Resources.Strings;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>
/// SettingsCollectionDefinition turns off parallel runs, so no other test changes SettingsManager
/// in the middle of this one.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class SettingsRoundTripTests : IDisposable
{
    /// <summary>
    /// Created once per test. Its constructor clears SettingsManager, and Dispose clears it again
    /// and deletes the temporary folder.
    /// </summary>
    private readonly SettingsTestFolder _tmp = new();
    public void Dispose() => _tmp.Dispose();

    /// <summary>
    /// A fixed device GUID that links the device, its user setting, its mapping source and its
    /// profile entry.
    /// </summary>
    private static readonly Guid Pad = Guid.Parse("11111111-2222-3333-4444-555555555555");

    [Fact]
    public void SaveThenLoad_BringsBackDevicesSlotsPadSettingsSetsMacrosProfilesAndAppSettings()
    {
        // The device list is shared, so writes to it are made while holding its SyncRoot.
        lock (SettingsManager.UserDevices.SyncRoot)
            SettingsManager.UserDevices.Items.Add(new UserDevice
            {
                InstanceGuid = Pad, InstanceName = "Left pad", VendorId = 0x054C, ProdId = 0x0CE6, CapType = 21,
                IsOnline = true,
            });
        var ps = new PadSetting { ButtonA = "Button 1", LeftThumbAxisX = "IHAxis 0", FalconSpring = "120" };
        ps.SetRawMapping("Raw 3", "Button 7");
        var us = new UserSetting { InstanceGuid = Pad, MapTo = 2 };
        us.SetPadSetting(ps);
        lock (SettingsManager.UserSettings.SyncRoot) SettingsManager.UserSettings.Items.Add(us);

        // Slot 2 is created but disabled, and it holds the only mapping set. Because the other
        // slots are empty, every check on slot 2 below can only pass if slot 2's data came back.
        SettingsManager.SlotCreated[2] = true;
        SettingsManager.SlotEnabled[2] = false;
        // Set as DualShock4, but the assert below expects it to load as PlayStation, with
        // "dualshock-4-v2" kept as its profile id.
        SettingsManager.SlotControllerTypes[2] = VirtualControllerType.DualShock4;
        SettingsManager.SlotProfileIds[2] = "dualshock-4-v2";
        SettingsManager.SlotOrders.Place(2, VirtualControllerType.PlayStation);
        var set = new MappingSet { Authoritative = true };
        set.Rows.Add(new MappingRow
        {
            Target = "ButtonB", LayerMask = "Shift1", CombineMode = "Sum",
            Sources = { new MappingSource { Descriptor = "Button 2", DeviceGuid = Pad.ToString(), Sensitivity = 0.5, HalfAxis = true } },
        });
        set.ShiftActivators.Add(new ShiftActivator { Descriptor = "Button 4", Mode = "Hold", LayerMask = "Shift1", AxisThreshold = 0.25 });
        var menu = new MenuDefinitionEntry { MenuId = 1, Name = "Wheel", Kind = MenuKind.Keyboard, CellCount = 8 };
        menu.Items.Add(new MenuItemDefinition { Index = 1, Label = "First" });
        // Binds Space on the wheel layout to button 9 at 70%. After the load, Effective must
        // return the same binding.
        KeyboardMenuDefaults.Set(menu, KeyboardLayout.Wheel, KeyboardControlAction.Space, new KeyboardInput("Button 9") { Threshold = 70 });
        set.Menus.Add(menu);
        SettingsManager.SlotMappingSets[2] = set;

        SettingsManager.Macros.Add(new MacroData
        {
            Name = "Turbo A", PadIndex = 2, TriggerMode = MacroTriggerMode.Turbo, TriggerInputs = "a|b",
            Actions = new[] { new ActionData { Type = MacroActionType.RunProgram, ProgramPath = @"C:\x.exe" } },
        });
        SettingsManager.Profiles.Add(new ProfileData
        {
            Id = "p1", Name = "Racing", SlotControllerTypes = new int[16], SlotCreated = new bool[16],
            Entries = new[] { new ProfileEntry { InstanceGuid = Pad, MapTo = 0, PadSettingChecksum = Guid.NewGuid() } },
            DeviceSlotConfigs = new[] { new DeviceSlotConfigData { SlotIndex = 1, MicLedMode = MicLedMode.Pulse, ScreenColorArea = ScreenColorArea.Top } },
        });
        SettingsManager.ActiveProfileId = "p1";
        SettingsManager.Settings.AutoStartEngine = true;
        SettingsManager.Settings.NfcTags = new[] { new NfcTagData { Uid = "04A1", Name = "Card", Button = 3 } };
        SettingsManager.DeviceTunings.Add(new DeviceTuning { Name = "DS", Values = new[] { new RawMappingEntry("LeftDeadZoneX", "12") } });

        var service = new SettingsService(_tmp.File);
        // MarkDirty before Save lets the test check that a save clears the dirty flag.
        service.MarkDirty();
        service.Save();
        Assert.False(service.IsDirty);
        service.Dispose();

        // Clearing first means every value checked below can only have come from the file.
        SettingsManager.Clear();
        var reader = new SettingsService(_tmp.File);
        reader.Initialize();
        reader.Dispose();

        Assert.Equal(SettingsLoadOutcome.Loaded, reader.LastLoadOutcome);
        Assert.Null(reader.LastMessage);
        var device = Assert.Single(SettingsManager.UserDevices.Items);
        Assert.Equal(("Left pad", (ushort)0x0CE6, 21), (device.InstanceName, device.ProdId, device.CapType));
        // The device was saved as online but loads as offline. Online state is not restored from
        // the file.
        Assert.False(device.IsOnline);

        var loaded = SettingsManager.FindSettingByInstanceGuidAndSlot(Pad, 2);
        Assert.NotNull(loaded);
        var lps = loaded!.GetPadSetting();
        Assert.NotNull(lps);
        Assert.Equal(("Button 1", "IHAxis 0", "120"), (lps!.ButtonA, lps.LeftThumbAxisX, lps.FalconSpring));
        Assert.Equal("Button 7", Assert.Single(lps.RawMappingEntries, e => e.Key == "Raw 3").Value);
        // The user setting and its loaded pad setting still share one checksum, which is how the
        // two are linked.
        Assert.Equal(loaded.PadSettingChecksum, lps.PadSettingChecksum);

        Assert.True(SettingsManager.SlotCreated[2]);
        Assert.False(SettingsManager.SlotEnabled[2]);
        Assert.Equal(VirtualControllerType.PlayStation, SettingsManager.SlotControllerTypes[2]);
        Assert.Equal("dualshock-4-v2", SettingsManager.SlotProfileIds[2]);
        // Slot 2 is the only slot placed in an order, so its global number is 1.
        Assert.Equal(1, SettingsManager.SlotOrders.GetGlobalSlotNumber(2));
        Assert.Null(SettingsManager.SlotMappingSets[0]);
        var lset = SettingsManager.SlotMappingSets[2];
        Assert.True(lset.Authoritative);
        var row = Assert.Single(lset.Rows);
        Assert.Equal(("ButtonB", "Shift1", "Sum"), (row.Target, row.LayerMask, row.CombineMode));
        var src = Assert.Single(row.Sources);
        Assert.Equal(("Button 2", 0.5, true), (src.Descriptor, src.Sensitivity, src.HalfAxis));
        Assert.Equal(0.25, Assert.Single(lset.ShiftActivators).AxisThreshold);
        var lmenu = Assert.Single(lset.Menus);
        Assert.Equal("First", Assert.Single(lmenu.Items).Label);
        var bound = KeyboardMenuDefaults.Effective(lmenu, KeyboardLayout.Wheel, KeyboardControlAction.Space);
        Assert.Equal(("Button 9", 70), (bound.Descriptor, bound.ThresholdPercent));

        var macro = Assert.Single(SettingsManager.Macros);
        Assert.Equal((MacroTriggerMode.Turbo, "a|b"), (macro.TriggerMode, macro.TriggerInputs));
        Assert.Equal(@"C:\x.exe", Assert.Single(macro.Actions).ProgramPath);

        var profile = Assert.Single(SettingsManager.Profiles);
        Assert.Equal(("p1", "Racing"), (profile.Id, profile.Name));
        Assert.Equal(Pad, Assert.Single(profile.Entries!).InstanceGuid);
        var cfg = Assert.Single(profile.DeviceSlotConfigs!);
        // LightbarBlue was never set and loads as 0xFF.
        Assert.Equal((MicLedMode.Pulse, ScreenColorArea.Top, (byte)0xFF), (cfg.MicLedMode, cfg.ScreenColorArea, cfg.LightbarBlue));
        Assert.Equal("p1", SettingsManager.ActiveProfileId);

        Assert.True(SettingsManager.Settings.AutoStartEngine);
        Assert.Equal(("04A1", 3), (Assert.Single(SettingsManager.Settings.NfcTags!).Uid, SettingsManager.Settings.NfcTags![0].Button));
        Assert.Equal("12", Assert.Single(Assert.Single(SettingsManager.DeviceTunings).Values).Value);
    }

    [Fact]
    public void A_bliss_box_ports_screen_mode_and_native_arrows_are_saved_and_come_back_after_a_load()
    {
        // The Dreamcast screen settings are kept in the input service's store, apart from
        // SettingsManager, but they are still saved and loaded with the settings file.
        var store = new InputService(new MainViewModel()).DreamcastScreen;
        store.Update(Pad, d => { d.Mode = DreamcastScreenMode.Clock; d.SlideshowIntervalSeconds = 5; });
        store.Update(Pad, d => d.NativeDirectional = true);
        using (var service = new SettingsService(_tmp.File)) service.Save();

        // Removing the entry before the reload means a match afterwards can only come from the
        // file.
        store.Remove(Pad);
        Assert.Null(store.Get(Pad));
        using (var reader = new SettingsService(_tmp.File)) reader.Initialize();

        var back = store.Get(Pad);
        Assert.NotNull(back);
        // Only the mode and the native-directional flag are expected back. The slideshow interval
        // set above reads 0.
        Assert.Equal((DreamcastScreenMode.Clock, true, 0), (back!.Mode, back.NativeDirectional, back.SlideshowIntervalSeconds));
    }

    [Fact]
    public void Save_StoresSettingsWithTheSameContentOnce()
    {
        var a = new UserSetting { InstanceGuid = Guid.NewGuid(), MapTo = 0 };
        a.SetPadSetting(new PadSetting { ButtonA = "Button 1" });
        var b = new UserSetting { InstanceGuid = Guid.NewGuid(), MapTo = 1 };
        b.SetPadSetting(new PadSetting { ButtonA = "Button 1" });
        var c = new UserSetting { InstanceGuid = Guid.NewGuid(), MapTo = 1 };
        c.SetPadSetting(new PadSetting { ButtonA = "Button 2" });
        // a and b have the same pad content, and c has different content.
        SettingsManager.UserSettings.Items.AddRange(new[] { a, b, c });

        new SettingsService(_tmp.File).Save();

        var data = SettingsService.Read(_tmp.File);
        // Three user settings but only two stored pad settings. a and b share one entry, found by
        // checksum.
        Assert.Equal(2, data.PadSettings.Length);
        Assert.Equal(data.Settings[0].PadSettingChecksum, data.Settings[1].PadSettingChecksum);
        Assert.NotEqual(data.Settings[0].PadSettingChecksum, data.Settings[2].PadSettingChecksum);
    }

    [Fact]
    public void LegacyFile_SlotArraysArePaddedAndUnknownTypesBecomeXbox()
    {
        // A file from before slots had 16 entries: four-slot arrays, an unknown controller type
        // (42) and a profile with one-entry arrays.
        System.IO.File.WriteAllText(_tmp.File, """
            <?xml version="1.0" encoding="utf-8"?>
            <PadForgeSettings>
              <AppSettings>
                <SlotCreated><boolean>true</boolean><boolean>true</boolean><boolean>false</boolean><boolean>false</boolean></SlotCreated>
                <SlotEnabled><boolean>true</boolean><boolean>false</boolean><boolean>true</boolean><boolean>true</boolean></SlotEnabled>
                <SlotControllerTypes><int>1</int><int>42</int><int>0</int><int>0</int></SlotControllerTypes>
                <SlotProfileIds><string>dualshock-4-v2</string><string>gone-type</string><string /><string /></SlotProfileIds>
              </AppSettings>
              <Profiles>
                <Profile Id="old" Name="Old">
                  <SlotCreated><boolean>true</boolean></SlotCreated>
                  <SlotControllerTypes><int>-3</int></SlotControllerTypes>
                  <SlotProfileIds><string>gone</string></SlotProfileIds>
                </Profile>
                <Profile Id="new" Name="New" />
              </Profiles>
            </PadForgeSettings>
            """);

        var service = new SettingsService(_tmp.File);
        service.Initialize();

        Assert.Equal(SettingsLoadOutcome.Loaded, service.LastLoadOutcome);
        Assert.True(SettingsManager.SlotCreated[1]);
        Assert.False(SettingsManager.SlotEnabled[1]);
        Assert.Equal(VirtualControllerType.PlayStation, SettingsManager.SlotControllerTypes[0]);
        Assert.Equal("dualshock-4-v2", SettingsManager.SlotProfileIds[0]);
        // Slot 1's type 42 is unknown, so it falls back to Xbox. The asserts show that its profile
        // id "gone-type" is dropped as well.
        Assert.Equal(VirtualControllerType.Xbox, SettingsManager.SlotControllerTypes[1]);
        Assert.Null(SettingsManager.SlotProfileIds[1]);
        Assert.True(SettingsManager.SlotEnabled[15]);
        Assert.Equal(16, SettingsManager.Settings.SlotEnabled!.Length);
        // The padded slots 4 to 15 come back enabled.
        Assert.All(SettingsManager.Settings.SlotEnabled.Skip(4), Assert.True);

        var old = SettingsManager.Profiles.Single(p => p.Id == "old");
        Assert.Equal(16, old.SlotCreated!.Length);
        Assert.Equal(16, old.SlotControllerTypes!.Length);
        // The old profile's arrays are padded to 16 in the same way, and its invalid type -3
        // becomes Xbox.
        Assert.Equal((int)VirtualControllerType.Xbox, old.SlotControllerTypes[0]);
        Assert.Null(old.SlotProfileIds![0]);
        var fresh = SettingsManager.Profiles.Single(p => p.Id == "new");
        // A profile that stored no slot arrays keeps null and is not padded.
        Assert.Null(fresh.SlotControllerTypes);
    }

    [Fact]
    public void A_file_whose_slot_orders_leave_out_its_created_slots_shows_a_numbered_card_for_each_by_type()
    {
        // Slots 0, 1 and 3 are created. Slot 0 has type 1, the others type 0, and the file has no
        // slot orders.
        System.IO.File.WriteAllText(_tmp.File, """
            <?xml version="1.0" encoding="utf-8"?>
            <PadForgeSettings>
              <AppSettings>
                <SlotCreated><boolean>true</boolean><boolean>true</boolean><boolean>false</boolean><boolean>true</boolean></SlotCreated>
                <SlotControllerTypes><int>1</int><int>0</int><int>0</int><int>0</int></SlotControllerTypes>
              </AppSettings>
            </PadForgeSettings>
            """);
        var vm = new MainViewModel();
        using var service = new SettingsService(vm, _tmp.File);
        service.Initialize();

        // The Xbox slots first, then the PlayStation slot, numbered across the groups.
        Assert.Equal(new[] { 1, 3, 0 }, vm.NavControllerItems.Select(n => n.PadIndex));
        // The numbers run across both groups, which gives PlayStation slot 0 the number 3.
        Assert.Equal(new[] { 1, 2, 3 }, vm.NavControllerItems.Select(n => n.SlotNumber));
        Assert.Equal(3, SettingsManager.SlotOrders.GetGlobalSlotNumber(0));
    }

    [Fact]
    public void MissingFile_GivesTheDefaults()
    {
        // A value set before Initialize shows that a missing file resets state, rather than only
        // skipping the load.
        SettingsManager.SlotCreated[3] = true;
        var service = new SettingsService(_tmp.File);
        string? problem = null;
        service.Message += (_, m) => problem = m;

        service.Initialize();

        Assert.Equal(SettingsLoadOutcome.Missing, service.LastLoadOutcome);
        // A missing file is reported through the Message event, not only through LastLoadOutcome.
        Assert.Equal(Strings.Instance.Status_NoSettingsFile, problem);
        Assert.False(SettingsManager.SlotCreated[3]);
        Assert.All(SettingsManager.SlotEnabled, Assert.True);
        Assert.Empty(SettingsManager.UserDevices.Items);
        Assert.Empty(SettingsManager.Profiles);
        // Loading defaults does not by itself mark anything to be saved.
        Assert.False(service.IsDirty);
    }

    [Theory]
    [InlineData("<PadForgeSettings><Devices><Device InstanceGuid=\"not-a-guid\" /></Devices></PadForgeSettings>")]
    [InlineData("<PadForgeSettings><AppSettings>")]
    [InlineData("{ \"json\": true }")]
    [InlineData("<OtherRoot />")]
    public void CorruptFile_GivesTheDefaultsWithAMessageAndKeepsTheFile(string content)
    {
        System.IO.File.WriteAllText(_tmp.File, content);
        SettingsManager.SlotCreated[0] = true;
        var service = new SettingsService(_tmp.File);
        string? problem = null;
        service.Message += (_, m) => problem = m;

        service.Initialize();

        Assert.Equal(SettingsLoadOutcome.Corrupt, service.LastLoadOutcome);
        // The check compares the part of the format text left after removing {0}, because the
        // detail after it depends on the parser.
        Assert.StartsWith(Strings.Instance.Status_ErrorLoadingSettings_Format.Replace("{0}", ""), problem);
        Assert.Equal(problem, service.LastMessage);
        Assert.False(SettingsManager.SlotCreated[0]);
        // The unreadable file is kept beside the settings path with ".unreadable" added to the
        // name, and its content is unchanged.
        Assert.Equal(content, System.IO.File.ReadAllText(_tmp.File + ".unreadable"));
    }

    [Fact]
    public void SaveThatCannotWrite_IsReportedAndStaysDirty()
    {
        // A folder at the file's path makes the write fail.
        Directory.CreateDirectory(_tmp.File);
        var service = new SettingsService(_tmp.File);
        string? problem = null;
        service.Message += (_, m) => problem = m;
        service.MarkDirty();

        service.Save();

        Assert.StartsWith(Strings.Instance.Status_ErrorSavingSettings_Format.Replace("{0}", ""), problem);
        // A failed save leaves the dirty flag set, so the change can still be saved later.
        Assert.True(service.IsDirty);
        service.Dispose();
    }

    [Fact]
    public void TheSettingsPagesSaveReloadAndReset_SaySoOnTheStatusLine()
    {
        var vm = new MainViewModel();
        using var service = new SettingsService(vm, _tmp.File);
        service.Initialize();
        // announce: true is what makes Save write its message to the status line.
        service.Save(announce: true);
        Assert.Equal(string.Format(Strings.Instance.Status_SettingsSaved_Format, _tmp.File), vm.StatusText);
        service.Reload();
        Assert.Equal(Strings.Instance.Status_SettingsReloaded, vm.StatusText);
        service.ResetToDefaults();
        Assert.Equal((Strings.Instance.Status_SettingsResetDefaults, false), (vm.StatusText, vm.IsStatusError));
    }

    [Fact]
    public void MarkDirty_SavesOnceAfterTheLastChangeAndRaisesAutoSaved()
    {
        // The delay is 400 ms. The five marks below come 20 ms apart, about 100 ms in all, so each
        // mark falls inside the delay of the previous one.
        using var service = new SettingsService(_tmp.File) { AutoSaveDelay = TimeSpan.FromMilliseconds(400) };
        int saved = 0;
        using var done = new ManualResetEventSlim();
        service.AutoSaved += (_, _) => { Interlocked.Increment(ref saved); done.Set(); };

        for (int i = 0; i < 5; i++)
        {
            service.MarkDirty();
            Thread.Sleep(20);
        }
        // Nothing has been written before the delay after the last mark has run out.
        Assert.False(System.IO.File.Exists(_tmp.File));

        Assert.True(done.Wait(TimeSpan.FromSeconds(5)));
        // The extra wait gives a second save time to happen, so a count of 1 shows there was only
        // one.
        Thread.Sleep(600);
        Assert.Equal(1, saved);
        Assert.False(service.IsDirty);
        Assert.True(System.IO.File.Exists(_tmp.File));
    }

    [Fact]
    public void ResetToDefaults_ClearsAndSavesTheDefaults()
    {
        SettingsManager.SlotCreated[5] = true;
        SettingsManager.Profiles.Add(new ProfileData { Name = "x" });
        var service = new SettingsService(_tmp.File);

        // No Initialize is called. ResetToDefaults clears the statics itself and writes the
        // defaults to the file.
        service.ResetToDefaults();

        Assert.False(SettingsManager.SlotCreated[5]);
        Assert.Empty(SettingsManager.Profiles);
        var data = SettingsService.Read(_tmp.File);
        Assert.Empty(data.Profiles);
        Assert.DoesNotContain(true, data.AppSettings.SlotCreated!);
    }

    [Fact]
    public void SettingsFile_IsBesideTheProgramUnlessTheVariableNamesAnother()
    {
        // The environment variable is process-wide, so its old value is put back in the finally
        // block.
        var before = Environment.GetEnvironmentVariable(SettingsService.SettingsFileVariable);
        try
        {
            Environment.SetEnvironmentVariable(SettingsService.SettingsFileVariable, null);
            // With the variable unset, the file is PadForge.xml in the program's base folder.
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PadForge.xml"),
                new SettingsService().SettingsFilePath);

            Environment.SetEnvironmentVariable(SettingsService.SettingsFileVariable, _tmp.File);
            var service = new SettingsService();
            Assert.Equal(_tmp.File, service.SettingsFilePath);
            service.Save();
            Assert.True(System.IO.File.Exists(_tmp.File));
        }
        finally
        {
            Environment.SetEnvironmentVariable(SettingsService.SettingsFileVariable, before);
        }
    }
}
