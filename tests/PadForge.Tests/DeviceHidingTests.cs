/*
 * Exercises device hiding through InputService and DeviceService, with every HidHideController
 * delegate replaced by in-memory lists. The blacklist and whitelist each start with one entry
 * standing for another program's, so the tests can check that only PadForge's own entries are
 * added and removed. Instance ids come from a mapping that turns a "path:" prefix into "node:".
 * Touchpad checks, node restarts and give-back registration are injected per test. The constructor
 * saves and replaces the static delegates and Dispose restores them, so other tests in the
 * collection see the real ones again.
 */
using PadForge.Common.Input;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>
/// Device hiding and the touchpads given back, through the input service the main window makes, with
/// HidHide's list, the device tree and the node restarts held in memory.
/// </summary>
[Collection(SettingsCollectionDefinition.Name)]
public sealed class DeviceHidingTests : IDisposable
{
    private readonly SettingsTestFolder _settings = new();
    /// <summary>
    /// The real delegates are kept here so Dispose can put them back.
    /// </summary>
    private readonly Func<List<string>> _read = HidHideController.ReadBlacklist;
    private readonly Func<List<string>, bool> _write = HidHideController.WriteBlacklist;
    private readonly Func<int> _probe = HidHideController.Probe;
    private readonly Func<List<string>> _readAllowed = HidHideController.ReadWhitelist;
    private readonly Func<List<string>, bool> _writeAllowed = HidHideController.WriteWhitelist;
    private readonly Func<bool, bool> _writeActive = HidHideController.WriteActive;
    private readonly MainViewModel _viewModel = new();
    private readonly InputService _service;
    /// <summary>
    /// An entry PadForge never added; it must survive every change below.
    /// </summary>
    private List<string> _hidden = new() { @"HID\VID_0001&PID_0001\hidden by another program" };
    /// <summary>
    /// Counts blacklist writes, so a test can prove that an unchanged list is not written again.
    /// </summary>
    private int _writes;
    private List<string> _allowed = new() { @"\Device\HarddiskVolume2\Tools\other.exe" };
    private bool _active;

    public DeviceHidingTests()
    {
        GiveBackTask.OffLimitsForTest = true;
        // Each read returns a copy and each write replaces the field, so the services never hold
        // the test's own list.
        HidHideController.ReadBlacklist = () => _hidden.ToList();
        HidHideController.WriteBlacklist = list => { _writes++; _hidden = list.ToList(); return true; };
        HidHideController.Probe = () => 0;
        HidHideController.ReadWhitelist = () => _allowed.ToList();
        HidHideController.WriteWhitelist = list => { _allowed = list.ToList(); return true; };
        HidHideController.WriteActive = on => _active = on;
        // Swaps the prefix to get an id: "path:pad" becomes "node:pad".
        _service = new InputService(_viewModel) { InstanceIdOf = path => path.Replace("path:", "node:") };
    }

    public void Dispose()
    {
        HidHideController.ReadBlacklist = _read;
        HidHideController.WriteBlacklist = _write;
        HidHideController.Probe = _probe;
        HidHideController.ReadWhitelist = _readAllowed;
        HidHideController.WriteWhitelist = _writeAllowed;
        HidHideController.WriteActive = _writeActive;
        GiveBackTask.OffLimitsForTest = false;
        _settings.Dispose();
    }

    private static UserDevice Device(string name, bool hidden, SdlDeviceType type = SdlDeviceType.Gamepad)
    {
        // The display name differs from the path, so any lookup by display name instead of by
        // instance id would show up.
        var device = new UserDevice { InstanceGuid = Guid.NewGuid(), InstanceName = "display " + name, DevicePath = "path:" + name, CapType = (int)type, HidHideEnabled = hidden };
        // Added to the shared roster that both services read.
        SettingsManager.UserDevices.Items.Add(device);
        return device;
    }

    [Fact]
    public void The_devices_pages_hide_toggle_hides_the_device_from_games_while_PadForge_and_the_listed_programs_keep_seeing_it()
    {
        var devices = new DeviceService(_viewModel, null);
        devices.WireEvents();
        // As the main window joins them: a change of a device's hiding is applied.
        devices.DeviceHidingStateChanged += (_, _) => _service.ApplyDeviceHiding();
        var pad = Device("pad", hidden: false);
        _viewModel.Settings.EnableInputHiding = true;
        _viewModel.Settings.HidHideWhitelistPaths.Add("/games/mapper.exe");

        // The toggle sets the mark and raises the event wired above. The id goes on the blacklist;
        // PadForge's own executable and the listed path join the whitelist after the existing
        // entry; hiding is switched on.
        devices.SetDeviceHidden(pad.InstanceGuid, true);
        Assert.True(pad.HidHideEnabled);
        Assert.Contains("node:pad", _hidden);
        Assert.Equal(new[] { @"\Device\HarddiskVolume2\Tools\other.exe", Environment.ProcessPath!, "/games/mapper.exe" }, _allowed);
        Assert.True(_active);

        // Input hiding off: the device shows again and PadForge's entries come off; another program's stay.
        _viewModel.Settings.EnableInputHiding = false;
        _service.ApplyDeviceHiding();
        Assert.DoesNotContain("node:pad", _hidden);
        // Only the entry that was there first remains on the whitelist.
        Assert.Equal(new[] { @"\Device\HarddiskVolume2\Tools\other.exe" }, _allowed);
    }

    [Fact]
    public void Turning_input_hiding_off_leaves_the_program_paths_and_ids_HidHide_listed_before_PadForge_put_them_there()
    {
        var devices = new DeviceService(_viewModel, null);
        devices.WireEvents();
        devices.DeviceHidingStateChanged += (_, _) => _service.ApplyDeviceHiding();
        var pad = Device("pad", hidden: false);
        _allowed.Add("/emu/yuzu.exe");
        // Both entries exist before PadForge adds anything, so they must remain after hiding goes
        // off.
        _hidden.Add("node:pad");
        _viewModel.Settings.EnableInputHiding = true;
        _viewModel.Settings.HidHideWhitelistPaths.Add("/emu/yuzu.exe");
        devices.SetDeviceHidden(pad.InstanceGuid, true);
        // The whitelist already held yuzu, so only PadForge's own executable is new.
        Assert.Contains(Environment.ProcessPath!, _allowed);

        _viewModel.Settings.EnableInputHiding = false;
        _service.ApplyDeviceHiding();
        Assert.Equal(new[] { @"\Device\HarddiskVolume2\Tools\other.exe", "/emu/yuzu.exe" }, _allowed);
        Assert.Equal(new[] { @"HID\VID_0001&PID_0001\hidden by another program", "node:pad" }, _hidden);
    }

    [Fact]
    public void MarkedDevicesGoOnHidHidesListByInstanceId_WhileInputHidingIsOn_AndComeOffWhenUnmarked()
    {
        var pad = Device("pad", hidden: true);
        Device("stick", hidden: false);
        _hidden.Add("node:stick");

        // Input hiding off: nothing is hidden; what another program hid stays.
        _service.ApplyDeviceHiding();
        // With hiding off, the apply leaves node:stick, which was listed before, in place.
        Assert.Equal(new[] { @"HID\VID_0001&PID_0001\hidden by another program", "node:stick" }, _hidden);

        _viewModel.Settings.EnableInputHiding = true;
        _service.ApplyDeviceHiding();
        Assert.Contains("node:pad", _hidden);
        int writes = _writes;
        _service.ApplyDeviceHiding();
        // A second apply with nothing changed must not write the blacklist again.
        Assert.Equal(writes, _writes);

        pad.HidHideEnabled = false;
        _service.ApplyDeviceHiding();
        Assert.DoesNotContain("node:pad", _hidden);
        Assert.Contains("node:stick", _hidden);

        // The purge takes every unmarked device of the roster off, by instance id (not display name).
        _service.PurgeStaleHidHideCloaks();
        // node:stick was listed from the start, yet the purge takes it off because stick is on the
        // roster and unmarked.
        Assert.Equal(new[] { @"HID\VID_0001&PID_0001\hidden by another program" }, _hidden);
    }

    [Fact]
    public void AtExit_TheIdsPadForgePutOnTheListComeOff_UnlessTheSettingKeepsThem_AndATakenTouchpadIsLeftToItsTask()
    {
        _viewModel.Settings.EnableInputHiding = true;
        Device("pad", hidden: true);
        Device("touchpad", hidden: true, SdlDeviceType.Mouse);
        // Only node:touchpad counts as a touchpad node here.
        _service.IsTouchpadNode = node => node == "node:touchpad";
        _service.ApplyDeviceHiding();
        // Disposing stands for the exit: node:pad comes off, node:touchpad stays for its give-back
        // task, and the whitelist is back to its first entry.
        _service.Dispose();
        Assert.Equal(new[] { @"HID\VID_0001&PID_0001\hidden by another program", "node:touchpad" }, _hidden);
        Assert.Equal(new[] { @"\Device\HarddiskVolume2\Tools\other.exe" }, _allowed);

        // The next start puts the marked ones back; with the setting on they stay at exit.
        var next = new InputService(_viewModel) { InstanceIdOf = _service.InstanceIdOf, IsTouchpadNode = _service.IsTouchpadNode };
        next.ApplyDeviceHiding();
        Assert.Contains("node:pad", _hidden);
        _viewModel.Settings.KeepHidHideCloaksBetweenLaunches = true;
        next.Dispose();
        Assert.Contains("node:pad", _hidden);
    }

    [Fact]
    public void With_cloaks_kept_the_next_launch_on_the_same_settings_takes_a_kept_device_off_when_unmarked_or_when_hiding_goes_off()
    {
        using (var first = new SettingsService(_viewModel, _settings.File))
        {
            first.Initialize();
            Device("pad", hidden: true);
            Device("stick", hidden: true);
            _viewModel.Settings.EnableInputHiding = true;
            _viewModel.Settings.KeepHidHideCloaksBetweenLaunches = true;
            // Called before the save so the touchpad step runs as at a normal start; the two
            // gamepads are left listed.
            _service.GiveBackTouchpadsNobodyKept(engineStarts: true);
            first.Save();
            // With keep on, disposing leaves the pad's id on the blacklist.
            _service.Dispose();
        }
        Assert.Contains("node:pad", _hidden);

        // The next launch, as the main window starts it, on the same file and HidHide's same lists.
        var vm = new MainViewModel();
        using var settings = new SettingsService(vm, _settings.File);
        settings.Initialize();
        // Only the id mapping is copied; this service starts knowing nothing of what the first one
        // added.
        var next = new InputService(vm) { InstanceIdOf = _service.InstanceIdOf };
        var devices = new DeviceService(vm, settings);
        devices.WireEvents();
        devices.DeviceHidingStateChanged += (_, _) => next.ApplyDeviceHiding();
        // Passed the loaded AutoStartEngine, as the main window does.
        next.GiveBackTouchpadsNobodyKept(vm.Settings.AutoStartEngine);
        // Unmarking the kept pad must take it off the list, though this service never added it.
        devices.SetDeviceHidden(SettingsManager.UserDevices.Items.Single(d => d.DevicePath == "path:pad").InstanceGuid, false);
        Assert.DoesNotContain("node:pad", _hidden);
        Assert.Contains("node:stick", _hidden);

        vm.Settings.EnableInputHiding = false;
        next.ApplyDeviceHiding();
        // With hiding off, the kept stick comes off too, leaving only the entry that was there
        // first.
        Assert.Equal(new[] { @"HID\VID_0001&PID_0001\hidden by another program" }, _hidden);
        Assert.Equal(new[] { @"\Device\HarddiskVolume2\Tools\other.exe" }, _allowed);
    }

    [Fact]
    public void TouchpadsNobodyKeeps_OrWhoseKeepWasNeverConfirmed_AreGivenBackAtTheStart_AKeptOneRegistersItsTask_AndAFailedRestartIsRetriedOffTheCallersThread()
    {
        _viewModel.Settings.EnableInputHiding = true;
        var loose = Device("loose", hidden: true, SdlDeviceType.Mouse);
        var pending = Device("pending", hidden: true, SdlDeviceType.Mouse);
        var kept = Device("kept", hidden: true, SdlDeviceType.Mouse);
        var mouse = Device("mouse", hidden: true, SdlDeviceType.Mouse);
        // pending stands for a keep that was never confirmed.
        pending.TouchpadKeepPending = true;
        foreach (var device in new[] { pending, kept })
            SettingsManager.UserSettings.Items.Add(new UserSetting { InstanceGuid = device.InstanceGuid, MapTo = 0 });
        _hidden.AddRange(new[] { "node:loose", "node:pending", "node:kept", "node:mouse" });
        var restarts = new List<string>();
        var registered = new List<string>();
        // Every node except node:mouse counts as a touchpad, so mouse is never given back.
        _service.IsTouchpadNode = node => node != "node:mouse";
        // node:loose's restart reports failure, which leaves its give-back owed.
        _service.RestartNode = node => { restarts.Add(node); return node != "node:loose"; };
        _service.RegisterGiveBack = node => { registered.Add(node); return true; };

        _service.GiveBackTouchpadsNobodyKept(engineStarts: true);
        // Only the unkept touchpad and the unconfirmed one are restarted; kept registers its task
        // instead.
        Assert.Equal(new[] { "node:loose", "node:pending" }, restarts);
        Assert.Equal(new[] { "node:kept" }, registered);
        // Both given-back touchpads lose their mark, and pending also loses its pending flag.
        Assert.False(loose.HidHideEnabled || pending.HidHideEnabled || pending.TouchpadKeepPending);
        Assert.True(kept.HidHideEnabled && mouse.HidHideEnabled);
        Assert.Equal(new[] { "node:kept", "node:mouse" }, _hidden.Where(id => id.StartsWith("node:")).Order());

        // The loose touchpad's restart did not answer: it is owed, and the retry restarts it off the
        // caller's thread though its hide is already off; a second call while it runs starts no other.
        using var gate = new ManualResetEventSlim();
        // Each restart waits on the gate, so the retry can be seen still running.
        _service.RestartNode = node => { lock (restarts) restarts.Add(node); gate.Wait(5000); return true; };
        var retry = _service.RetryOwedGiveBacks();
        Assert.True(SpinWait.SpinUntil(() => { lock (restarts) return restarts.Count == 3; }, 5000));
        Assert.False(retry.IsCompleted);
        // A call made while the retry runs returns that same task instead of starting another.
        Assert.Same(retry, _service.RetryOwedGiveBacks());
        gate.Set();
        retry.Wait();
        // After the successful restart nothing is owed, so this retry restarts nothing and the
        // list ends with one extra loose entry.
        _service.RetryOwedGiveBacks().Wait();
        Assert.Equal(new[] { "node:loose", "node:pending", "node:loose" }, restarts);

        // When the engine will not start, the kept touchpad is given back for this session alone: its
        // marks stay and hiding leaves it out, until it is given back and taken again.
        _service.GiveBackTouchpadsNobodyKept(engineStarts: false);
        Assert.True(kept.HidHideEnabled && mouse.HidHideEnabled);
        _service.ApplyDeviceHiding();
        // kept is left off the list though still marked, and no second task is registered.
        Assert.Equal(new[] { "node:mouse" }, _hidden.Where(id => id.StartsWith("node:")));
        Assert.Single(registered);
        // Unmarking and then marking again takes kept back, so the next apply puts it on the list
        // again.
        kept.HidHideEnabled = false;
        _service.ApplyDeviceHiding();
        kept.HidHideEnabled = true;
        _service.ApplyDeviceHiding();
        Assert.Contains("node:kept", _hidden);
    }
}
