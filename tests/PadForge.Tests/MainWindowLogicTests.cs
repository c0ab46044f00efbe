/*
 * Checks helpers the main window relies on without creating any WPF window, along with the
 * settings hand-offs from the slot, gyro and keyboard-map screens. Culture-dependent cases switch
 * CurrentUICulture to the invariant culture so resource strings come out in their default text,
 * and they put the old culture back in finally. Cases that change static state, such as
 * DiagnosticsLogControl.LogFolder, SettingsManager.Settings or GyroCalibrationPeriod, restore it
 * in finally or Dispose. The two classes that change SettingsManager share one xUnit collection,
 * so they never run alongside each other.
 */
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using PadForge.Common;
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>The main window's WPF-free helpers: timed statuses, the build's version, the diagnostics log, running programs and the Strike 7 library check.</summary>
public sealed class MainWindowLogicTests
{
    [Fact]
    public void A_failed_calibration_shows_its_message_on_the_label_for_six_seconds()
    {
        var previous = CultureInfo.CurrentUICulture;
        // The invariant culture selects the default resource strings that the expected texts are
        // written in; the previous culture is restored in finally.
        CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        try
        {
            var pad = new PadViewModel(0);
            var now = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            // SetTimed formats the named resource with 2.0 and holds the label until now plus 6 s,
            // using the clock value passed in and not the real clock.
            FormattedStatus.SetTimed(pad, "Status_Calibrating_Seconds_Format", 6, now, 2.0);
            Assert.Equal("Calibrating: hold the controller still for 2.0 s.", pad.GyroCalibrationLabel);
            Assert.Equal(now.AddSeconds(6), pad.GyroCalibrationLabelHoldUntilUtc);

            // CalibrationFailed reads the real clock, so the hold end is checked as a range: six
            // seconds after a time taken before the call up to six seconds after one taken after
            // it.
            var before = DateTime.UtcNow;
            FormattedStatus.CalibrationFailed(pad, new InvalidOperationException("no gyro"));
            Assert.Equal("Calibration failed: no gyro", pad.GyroCalibrationLabel);
            Assert.InRange(pad.GyroCalibrationLabelHoldUntilUtc, before.AddSeconds(6), DateTime.UtcNow.AddSeconds(6));
        }
        finally { CultureInfo.CurrentUICulture = previous; }
    }

    [Fact]
    public void The_shown_version_drops_the_source_hash()
    {
        // A dynamic assembly with only a Version and no informational version attribute, so Read
        // falls back to the four-part version.
        var name = new AssemblyName("VersionProbe") { Version = new Version(1, 2, 3, 4) };
        var builder = System.Reflection.Emit.AssemblyBuilder.DefineDynamicAssembly(name, System.Reflection.Emit.AssemblyBuilderAccess.Run);
        Assert.Equal("1.2.3.4", BuildIdentity.Read(builder));

        // Once an informational version is added, Read prefers it and cuts the "+abc123" build
        // metadata, leaving "2.5.0-beta".
        builder.SetCustomAttribute(new System.Reflection.Emit.CustomAttributeBuilder(
            typeof(AssemblyInformationalVersionAttribute).GetConstructor(new[] { typeof(string) })!,
            new object[] { "2.5.0-beta+abc123" }));
        Assert.Equal("2.5.0-beta", BuildIdentity.Read(builder));
    }

    [Fact]
    public void Diagnostics_logging_writes_trace_lines_to_its_file_only_while_on()
    {
        // A unique temporary folder keeps this run's log apart from any other; finally deletes it.
        string folder = Path.Combine(Path.GetTempPath(), "padforge-diag-" + Guid.NewGuid().ToString("N"));
        string old = DiagnosticsLogControl.LogFolder;
        DiagnosticsLogControl.LogFolder = folder;
        try
        {
            DiagnosticsLogControl.Apply(true);
            DiagnosticsLogControl.Apply(true); // a second switch-on adds no second listener
            SdlDiagLog.WriteLine("logged line");
            DiagnosticsLogControl.Apply(false);
            SdlDiagLog.WriteLine("unlogged line");

            string text = File.ReadAllText(DiagnosticsLogControl.LogPath);
            // "unlogged line" also contains "logged line", so the predicate excludes it; exactly
            // one line must match, which also shows that the double switch-on did not write the
            // line twice.
            Assert.Single(text.Split('\n'), l => l.Contains("logged line") && !l.Contains("unlogged"));
            Assert.DoesNotContain("unlogged line", text);
            // After Apply(false) the control reports itself off, and the second line never reached
            // the file.
            Assert.False(DiagnosticsLogControl.IsLogging);
        }
        finally
        {
            // Logging is turned off before the folder is deleted, also when an assertion above
            // failed while it was on.
            DiagnosticsLogControl.Apply(false);
            DiagnosticsLogControl.LogFolder = old;
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void Running_programs_are_found_by_name_and_absent_ones_left_out()
    {
        string self = Process.GetCurrentProcess().ProcessName;
        // The current process is surely running and a random GUID name surely is not, so the
        // result must be exactly the first name.
        var running = ProcessPresence.RunningAmong(self, "no-such-program-" + Guid.NewGuid().ToString("N"));
        Assert.Equal(new[] { self }, running);
    }

    [Fact]
    public void A_strike7_library_whose_hash_differs_is_refused()
    {
        string file = Path.GetTempFileName();
        try
        {
            File.WriteAllText(file, "library");
            // Sixty-four zero characters have the length of a SHA-256 hex digest but do not match
            // the file's digest, so the check throws with the mismatch reason.
            var ex = Assert.Throws<DriverCheckException>(() => DriverInstaller.InstallStrike7Library(file, new string('0', 64)));
            Assert.Equal(DriverCheckFailure.Strike7SdkHashMismatch, ex.Failure);
            // A matching library gets past the check; its install is reported as not available.
            Assert.Throws<PlatformNotSupportedException>(() => DriverInstaller.InstallStrike7Library(file, DriverInstaller.Sha256Hex(file).ToUpperInvariant()));
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void Taken_over_keyboards_and_serial_controllers_survive_the_settings_file()
    {
        var vm = new SettingsViewModel();
        // Kind "Mouse" is read back as IsMouse, as the final assertion checks.
        vm.KeyboardTakeovers.Add(new PadForge.Common.Input.WinUsbKeyboards.KeyboardTakeoverEntry
            { NodeId = "USB\\VID_1234&PID_5678\\1", BindId = "b1", Kind = "Mouse", VendorId = 0x1234, Pending = true });
        vm.SerialControllers.Add(new PadForge.Common.Input.SerialControllerEntry { Port = "p", PortName = "COM4", Protocol = "x" });
        var data = new AppSettingsData();
        vm.SaveTo(data);

        // Serializes and parses with XmlSerializer, so only what AppSettingsData carries through
        // XML reaches LoadFrom.
        var xml = new System.Xml.Serialization.XmlSerializer(typeof(AppSettingsData));
        var text = new StringWriter();
        xml.Serialize(text, data);
        var back = (AppSettingsData)xml.Deserialize(new StringReader(text.ToString()))!;

        var loaded = new SettingsViewModel();
        // A stale entry is added first, and Assert.Single then shows that LoadFrom replaces the
        // list and does not append to it.
        loaded.KeyboardTakeovers.Add(new PadForge.Common.Input.WinUsbKeyboards.KeyboardTakeoverEntry { NodeId = "stale" });
        loaded.LoadFrom(back);
        var entry = Assert.Single(loaded.KeyboardTakeovers);
        Assert.Equal(("USB\\VID_1234&PID_5678\\1", "b1", true, true), (entry.NodeId, entry.BindId, entry.IsMouse, entry.Pending));
        Assert.Equal("COM4", Assert.Single(loaded.SerialControllers).PortName);
    }
}

/// <summary>Copy From between slots: every config of the source slot reaches the target as a copy.</summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class SlotConfigCopyTests : IDisposable
{
    private readonly SettingsTestFolder _tmp = new();
    /// <summary>
    /// Captured when xUnit builds the instance, before the case swaps in its own settings, and
    /// restored in Dispose.
    /// </summary>
    private readonly AppSettingsData _old = SettingsManager.Settings;

    public void Dispose()
    {
        SettingsManager.Settings = _old;
        _tmp.Dispose();
    }

    [Fact]
    public void Copy_from_another_slot_replaces_the_targets_configs_with_copies_of_the_sources()
    {
        // Slot 0 is the source, slot 1 has a config of its own to be overwritten, and slot 2 is a
        // bystander that must not change; only slot 0 has a keyboard-and-mouse config.
        SettingsManager.Settings = new AppSettingsData
        {
            DeviceSlotConfigs = new[]
            {
                new DeviceSlotConfigData { SlotIndex = 0, DeviceGuid = Guid.NewGuid(), AudioMirrorEngageButton = "B1" },
                new DeviceSlotConfigData { SlotIndex = 1, DeviceGuid = Guid.NewGuid(), AudioMirrorEngageButton = "old" },
                new DeviceSlotConfigData { SlotIndex = 2, AudioMirrorEngageButton = "other" },
            },
            KbmSlotConfigs = new[] { new KbmSlotConfigData { SlotIndex = 0, SocdMode = "Last" } },
        };
        var vm = new MainViewModel();
        // Set on the source pad's view model to show that the extended config also reaches the
        // target pad's view model.
        vm.Pads[0].ExtendedConfig.ButtonCount = 24;
        using var service = new SettingsService(vm, _tmp.File);

        service.CopySlotConfigsAcrossSlots(0, 1);

        var app = SettingsManager.Settings;
        var copied = Assert.Single(app.DeviceSlotConfigs!, c => c.SlotIndex == 1);
        Assert.Equal("B1", copied.AudioMirrorEngageButton);
        // The values match but the object differs, so the two slots do not share one config
        // instance.
        Assert.NotSame(app.DeviceSlotConfigs!.Single(c => c.SlotIndex == 0), copied);
        Assert.Equal("other", Assert.Single(app.DeviceSlotConfigs!, c => c.SlotIndex == 2).AudioMirrorEngageButton);
        // Slot 1 had no keyboard-and-mouse config before this; the copy creates one.
        Assert.Equal("Last", Assert.Single(app.KbmSlotConfigs!, c => c.SlotIndex == 1).SocdMode);
        Assert.Equal(24, vm.Pads[1].ExtendedConfig.ButtonCount);

        // A later edit of the source stays on the source.
        app.KbmSlotConfigs!.Single(c => c.SlotIndex == 0).SocdMode = "Off";
        Assert.Equal("Last", app.KbmSlotConfigs!.Single(c => c.SlotIndex == 1).SocdMode);
    }
}

/// <summary>The main window's slot, gyro and Strike 7 hand-offs to the settings.</summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class SlotHandOffTests : IDisposable
{
    private readonly SettingsTestFolder _tmp = new();

    public void Dispose() => _tmp.Dispose();

    /// <summary>
    /// Registers a UserSetting mapped to the slot under a new instance GUID, adds it under the
    /// list's SyncRoot lock, and returns it for later lookups.
    /// </summary>
    private static UserSetting Assign(int slot, PadSetting setting)
    {
        var us = new UserSetting { InstanceGuid = Guid.NewGuid(), MapTo = slot };
        us.SetPadSetting(setting);
        lock (SettingsManager.UserSettings.SyncRoot) SettingsManager.UserSettings.Items.Add(us);
        return us;
    }

    [Fact]
    public void A_type_change_maps_the_slots_devices_afresh_and_the_live_set_reads_them()
    {
        // The slot must be marked created, and the device list entry below gives it a
        // gamepad-typed device for the auto-map.
        SettingsManager.SlotCreated[0] = true;
        var us = Assign(0, new PadSetting { ButtonA = "Button 7", ButtonShare = "Button 9" });
        // A gamepad, as the device list records it.
        lock (SettingsManager.UserDevices.SyncRoot)
            SettingsManager.UserDevices.Items.Add(new UserDevice { InstanceGuid = us.InstanceGuid, CapType = (int)SdlDeviceType.Gamepad });

        // Re-maps slot 0 as a PlayStation slot with profile "ds4"; RefreshMappingSetsFromLegacy
        // then rebuilds SlotMappingSets from the per-device PadSettings, which the row assertions
        // below read.
        SettingsManager.ReAutoMapSlot(0, VirtualControllerType.PlayStation, "ds4", new ExtendedSlotConfigData());
        SettingsService.RefreshMappingSetsFromLegacy();

        var ps = us.GetPadSetting()!;
        Assert.Equal("ds4", SettingsManager.SlotProfileIds[0]);
        // The old "Button 7" binding is replaced and ButtonShare is cleared, so the re-map starts
        // afresh and does not merge with the old bindings.
        Assert.Equal("Gamepad ButtonA", ps.ButtonA);
        Assert.Equal("IGamepad LeftStickY", ps.LeftThumbAxisY);
        Assert.True(string.IsNullOrEmpty(ps.ButtonShare));
        var row = Assert.Single(SettingsManager.SlotMappingSets[0].Rows, r => r.Target == nameof(PadSetting.LeftThumbAxisY));
        // The left stick Y row's source is inverted and names the device's instance GUID as text.
        Assert.True(row.Sources[0].Invert);
        Assert.Equal(us.InstanceGuid.ToString(), row.Sources[0].DeviceGuid);

        // Switching the same slot to keyboard-and-mouse leaves the gamepad device with no mapping
        // at all.
        SettingsManager.ReAutoMapSlot(0, VirtualControllerType.KeyboardMouse, "kbm", new ExtendedSlotConfigData());
        Assert.False(us.GetPadSetting()!.HasAnyMapping);
    }

    [Fact]
    public void Only_a_slots_single_device_stands_for_it_in_calibration()
    {
        var first = Assign(1, new PadSetting());
        // With one device on slot 1, its GUID stands for the slot; a second device makes the
        // answer Guid.Empty, as does slot 2, which has no device.
        Assert.Equal(first.InstanceGuid, SettingsManager.ResolveProxyDeviceGuid(1));
        Assign(1, new PadSetting());
        Assert.Equal(Guid.Empty, SettingsManager.ResolveProxyDeviceGuid(1));
        Assert.Equal(Guid.Empty, SettingsManager.ResolveProxyDeviceGuid(2));
    }

    [Fact]
    public void Calibration_without_a_gyro_reading_fails_with_its_reason()
    {
        // The period is set to zero for this case and put back to 4.0 in finally.
        SettingsManager.GyroCalibrationPeriod = 0;
        try
        {
            // A random GUID matches no device, so no gyro reading can arrive, and the result must
            // not contain the success text, compared ignoring case.
            string result = GryoCalibration.CalibrateRig(Guid.NewGuid(), new PadSetting());
            Assert.DoesNotContain(Resources.Strings.Strings.Instance.Calibration_Success, result, StringComparison.OrdinalIgnoreCase);
        }
        finally { SettingsManager.GyroCalibrationPeriod = 4.0; }
    }

    [Fact]
    public void A_strike7_root_resolves_to_the_library_below_it_and_a_folder_without_one_is_refused()
    {
        // Before the sdk folder exists, nothing is found under the temporary folder, and an empty
        // root string is refused.
        Assert.Null(SettingsManager.FindStrike7Library(_tmp.Folder, out _, out _, out _));
        Assert.False(SettingsManager.TryResolveStrike7Display("", out _, out _, out _, out _, out _));

        // A DLL one folder below the root is enough to resolve; its three bytes only need to be
        // hashed.
        var libDir = Directory.CreateDirectory(Path.Combine(_tmp.Folder, "sdk")).FullName;
        File.WriteAllBytes(Path.Combine(libDir, "screen.dll"), new byte[] { 1, 2, 3 });

        // Resolution reports the given root, the folder and path of the DLL it found, and that
        // DLL's SHA-256 hex as Sha256Hex computes it.
        Assert.True(SettingsManager.TryResolveStrike7Display(_tmp.Folder, out _, out var root, out var dir, out var dll, out var sha));
        Assert.Equal(_tmp.Folder, root);
        Assert.Equal(libDir, dir);
        Assert.Equal(Path.Combine(libDir, "screen.dll"), dll);
        Assert.Equal(DriverInstaller.Sha256Hex(dll!), sha);
    }

    [Fact]
    public void A_committed_keyboard_map_folder_is_saved_as_the_root_and_edits_of_a_kbm_slot_mark_the_settings_dirty()
    {
        var vm = new MainViewModel();
        using var service = new SettingsService(vm, _tmp.File);

        vm.Hid.NavigateScreenExtractorCommand.Execute(_tmp.Folder);
        Assert.True(service.IsDirty);
        // The stored root may be absolute or relative to the application folder; GetFullPath with
        // AppContext.BaseDirectory as its base turns either form back into the full path.
        Assert.Equal(_tmp.Folder, Path.GetFullPath(SettingsManager.Settings.KeyboardMapRoot!, AppContext.BaseDirectory));

        int changes = 0;
        vm.Pads[3].KbmConfig.PropertyChanged += (_, _) => changes++;
        // Setting the pad's SocdMode must raise exactly one change on its KbmConfig.
        vm.Pads[3].SocdMode = "Last";
        Assert.Equal(1, changes);
    }

    [Fact]
    public void Unexpected_errors_show_one_message_at_a_time_and_the_next_one_counts_those_not_shown()
    {
        var previous = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        try
        {
            var reports = new UnexpectedErrorReports();
            // Every Admit and Closed call receives its time explicitly, so the quiet-time
            // arithmetic below involves no real clock.
            var t = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);

            Assert.Equal("Something went wrong: first", reports.Admit(new InvalidOperationException("first"), t));
            // While the message is open, and within the quiet time after it closed, errors are counted.
            Assert.Null(reports.Admit(new InvalidOperationException("second"), t.AddSeconds(1)));
            // The message closes at t plus 5 s, and the quiet time is measured from this point.
            reports.Closed(t.AddSeconds(5));
            // One tick before the quiet time ends still counts as quiet, so this error is held
            // back as well.
            Assert.Null(reports.Admit(new InvalidOperationException("third"), t.AddSeconds(5) + UnexpectedErrorReports.QuietTime - TimeSpan.FromTicks(1)));

            // At exactly close plus QuietTime a message is shown again, and it reports the two
            // errors held back, "second" and "third".
            var next = reports.Admit(new InvalidOperationException("fourth"), t.AddSeconds(5) + UnexpectedErrorReports.QuietTime);
            Assert.Equal("Something went wrong: fourth" + Environment.NewLine + Environment.NewLine
                + "2 more errors since the last message were not shown.", next);
            reports.Closed(t.AddMinutes(1));
            // After that message closed, the next one a minute later carries no count, because
            // nothing was held back in between.
            Assert.Equal("Something went wrong: fifth", reports.Admit(new InvalidOperationException("fifth"), t.AddMinutes(2)));
        }
        finally
        {
            CultureInfo.CurrentUICulture = previous;
        }
    }
}
