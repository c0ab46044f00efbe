using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input;
using PadForge.Common.Input.OnScreenKeyboard;
using PadForge.Common.Input.Peripherals;
using PadForge.Common.Input.Twitch;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Engine.Menus;
using PadForge.Resources.Strings;
using PadForge.ViewModels;

namespace PadForge.Services;

/// <summary>
/// What the main window asks of the engine: starting and stopping it, the slots' order and
/// lifecycle, profiles, test rumble, the device list, and the hotkeys the engine's macros raise.
/// </summary>
public sealed partial class InputService : IDisposable
{
    private readonly MainViewModel _viewModel;
    private InputManager? _engine;

    public InputService(MainViewModel viewModel)
    {
        _viewModel = viewModel;
        foreach (var pad in viewModel.Pads)
            pad.AssignOfferDismissed += OnAssignOfferDismissed;
        viewModel.Dashboard.PropertyChanged += OnDsuSettingChanged;
        viewModel.Settings.TestBatteryNotifyRequested += (_, _) => TestBatteryNotification();
    }

    /// <summary>While set, edits of the pads' mapping items are not pushed into the slots' mapping sets.</summary>
    public static bool SuppressMappingEditPush { get; set; }

    /// <summary>Set while the pads' mapping items no longer show the slots' mapping sets (until they are loaded again).</summary>
    public static bool VmMappingsStale { get; set; }

    /// <summary>
    /// The Visual C++ 2008 runtime installer the Strike 7 library needs: the first "vcredist*.exe"
    /// in the saved Strike 7 root; empty when there is none.
    /// </summary>
    public static string Strike7RuntimePackage =>
        SettingsManager.TryResolveStrike7Root(SettingsManager.Settings.KeyboardMapRoot, out var root)
        && System.IO.Directory.EnumerateFiles(root, "vcredist*.exe").FirstOrDefault() is { } package ? package : string.Empty;

    public SettingsService? SettingsService { get; set; }

    /// <summary>The device assignments and slot lifecycle.</summary>
    public DeviceService? DeviceAssignments { get; set; }

    /// <summary>The running engine, or null while it is stopped.</summary>
    public InputManager? Engine => _engine;

    /// <summary>Shows or hides the main window; a macro's ToggleWindow shortcut calls it.</summary>
    public Action? ToggleMainWindow { get; set; }

    /// <summary>Switches every virtual controller off or back on; a macro's ToggleVCsDisabled shortcut calls it.</summary>
    public Action? ToggleVCsDisabled { get; set; }

    /// <summary>Raised on the engine's thread when a slot's on-screen keyboard opened, changed or closed.</summary>
    public event Action<int>? OnScreenKeyboardChanged;

    // ----- Engine -----

    /// <summary>Whether the engine keeps the chat and telemetry rows in step with their settings (tests switch it off).</summary>
    internal bool SweepsCommonRows { get; set; } = true;

    /// <summary>The peripheral backends the main window runs; the engine lists their units as device rows.</summary>
    internal PeripheralExecutor? Peripherals
    {
        get => _peripherals;
        set
        {
            _peripherals = value;
            if (_engine is { } engine) engine.Peripherals = value;
        }
    }

    private PeripheralExecutor? _peripherals;

    /// <summary>
    /// Starts the engine, with the keyboard row (read through Windows' key state) added to its
    /// devices on Windows, and each keyboard and mouse read on its own through Raw Input.
    /// </summary>
    public void Start()
    {
        if (_engine != null) return;
        var engine = new InputManager { PollIntervalMs = PollIntervalMs, SweepsCommonRows = SweepsCommonRows, Peripherals = _peripherals };
        engine.ProfileShortcutRequested += OnProfileShortcut;
        engine.ScreenOverlayToggleRequested += OnScreenOverlayToggle;
        engine.LightbarModeCycleRequested += OnLightbarModeCycle;
        engine.Polled += CheckProfileShortcuts;
        engine.AudioRumbleWantedChanged += SyncAudioBassDetector;
        engine.InactivityDestroyTimeoutSeconds = Math.Max(0, SettingsManager.Settings.HmInactivityDestroyTimeoutSeconds);
        engine.SlotInactive += OnSlotInactive;
        engine.Osk.Changed += OnOskChanged;
        engine.MidiConfigOf = slot => slot < _viewModel.Pads.Count ? _viewModel.Pads[slot].MidiConfig : null;
        if (OperatingSystem.IsWindows())
        {
            engine.Discovery.AddRow(new SdlKeyboardWrapper());
            engine.RawInput = RawInputReader.Start();
        }
        engine.Start();
        _engine = engine;
        ChatCommandRegistry.ButtonFreed += OnChatButtonFreed;
        UserEffectsDispatcher.SlotBatteryPercentProvider = BatteryPercentOf;
        SyncAudioBassDetector();
        PeripheralLightFeed.Start();
        _textFocus = TextFocusWatcher(() => TextFocusMenus().Any(), OnTextFocus);
        _viewModel.IsEngineRunning = true;
    }

    /// <summary>A removed chat word's button is freed from every binding still naming it.</summary>
    private void OnChatButtonFreed(int button) => FreedButtonCleanup.ForChatWord(button, _viewModel.Pads);

    /// <summary>Stops the engine; its virtual controllers are removed.</summary>
    public void Stop()
    {
        var engine = _engine;
        if (engine == null) return;
        _engine = null;
        ChatCommandRegistry.ButtonFreed -= OnChatButtonFreed;
        engine.ProfileShortcutRequested -= OnProfileShortcut;
        engine.ScreenOverlayToggleRequested -= OnScreenOverlayToggle;
        engine.LightbarModeCycleRequested -= OnLightbarModeCycle;
        engine.Polled -= CheckProfileShortcuts;
        engine.AudioRumbleWantedChanged -= SyncAudioBassDetector;
        engine.SlotInactive -= OnSlotInactive;
        PeripheralLightFeed.Stop();
        _textFocus?.Dispose();
        _textFocus = null;
        SyncAudioBassDetector();
        UserEffectsDispatcher.SlotBatteryPercentProvider = null;
        engine.Dispose();
        engine.Osk.Changed -= OnOskChanged;
        _viewModel.IsEngineRunning = false;
    }

    // ----- The DSU motion server -----

    private DsuMotionServer? _dsu;

    private void OnDsuSettingChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(DashboardViewModel.EnableDsuMotionServer) or nameof(DashboardViewModel.DsuMotionServerPort))
            ApplyDsuMotionServer();
    }

    /// <summary>
    /// The motion server follows the Dashboard (a profile switch sets it too): it listens on the
    /// Dashboard's port (cemuhook's when none is set) while switched on, moves when the port changes,
    /// and stops when switched off. Its status goes to the status bar, as the game mod receiver's does.
    /// </summary>
    private void ApplyDsuMotionServer()
    {
        var dashboard = _viewModel.Dashboard;
        int port = dashboard.DsuMotionServerPort > 0 ? dashboard.DsuMotionServerPort : DsuMotionServer.DefaultPort;
        if (_dsu != null && (!dashboard.EnableDsuMotionServer || _dsu.Port != port))
            _dsu.Stop();
        if (!dashboard.EnableDsuMotionServer)
            return;
        if (_dsu == null)
        {
            _dsu = new DsuMotionServer(DsuSlot);
            _dsu.StatusChanged += (_, _) => _viewModel.SetStatus(_dsu.FormatStatus(),
                isError: _dsu.State is GameModServer.ServerState.PortInUse or GameModServer.ServerState.Failed);
        }
        _dsu.Start(port);
    }

    /// <summary>
    /// What the motion server shows of a slot while the engine runs it created and switched on: its
    /// mapped state, with the gyro (°/s, less its calibration's offset) and accelerometer (G) of its
    /// first device that reads a gyro; null otherwise.
    /// </summary>
    private Gamepad? DsuSlot(int slot)
    {
        var engine = _engine;
        if (engine == null || !SettingsManager.SlotCreated[slot] || !SettingsManager.SlotEnabled[slot])
            return null;
        var pad = engine.GetOutputState(slot);
        foreach (var (device, setting) in engine.SlotDevices(slot))
        {
            if (!device.HasGyro || engine.GetDeviceState(device.InstanceGuid) is not { } state)
                continue;
            var offset = setting?.GyroRealWorldCalibration?.Split(',') ?? [];
            float Rate(int i) => (float)(state.Gyro[i] * 180 / Math.PI - InputManager.Percent(i < offset.Length ? offset[i] : null, 0));
            float G(int i) => (float)(state.Accel[i] / InputManager.StandardGravity);
            (pad.GyroX, pad.GyroY, pad.GyroZ, pad.AccelX, pad.AccelY, pad.AccelZ) = (Rate(0), Rate(1), Rate(2), G(0), G(1), G(2));
            break;
        }
        return pad;
    }

    /// <summary>A slot device's battery charge, as SDL reads it from the pad; null when it does not say.</summary>
    private int? BatteryPercentOf(int slot, Guid device) => (_engine?.Discovery.Find(device) as SdlDeviceWrapper)?.BatteryPercent;

    private void OnOskChanged(int slot) => OnScreenKeyboardChanged?.Invoke(slot);

    /// <summary>Starts the watch of the desktop's text focus (UI Automation's, on Windows); tests hand in the watcher's seam.</summary>
    internal Func<Func<bool>, Action<bool>, IDisposable?> TextFocusWatcher { get; set; } =
        (wanted, report) => OperatingSystem.IsWindows() ? new OskTextFocusWatcher(wanted, report) : null;

    private IDisposable? _textFocus;

    /// <summary>Each created slot's first keyboard menu that opens on text focus.</summary>
    private static IEnumerable<(int Slot, int MenuId)> TextFocusMenus()
    {
        for (int slot = 0; slot < SettingsManager.MaxSlots; slot++)
            if (SettingsManager.SlotCreated[slot]
                && SettingsManager.SlotMappingSets[slot]?.Menus.FirstOrDefault(m => m is { Kind: MenuKind.Keyboard, OpenOnTextFocus: true }) is { } menu)
                yield return (slot, menu.MenuId);
    }

    /// <summary>A desktop text field took focus: those menus open; focus left it: those of them open close.</summary>
    private void OnTextFocus(bool editable)
    {
        if (_engine?.Osk is not { } osk) return;
        foreach (var (slot, menuId) in TextFocusMenus())
            if (editable) osk.Open(slot, menuId);
            else if (osk.ViewOf(slot, default, 0).Menu?.MenuId == menuId) osk.Post(slot, new OskCommand(OskCommandKind.Close));
    }

    private void OnProfileShortcut(int slot, SwitchProfileMode mode, string profileId) => RunProfileShortcut(mode, profileId);

    /// <summary>
    /// A macro toggles a Dashboard screen overlay (0: every overlay): the overlays it names are
    /// all shown when one of them is hidden, else all hidden.
    /// </summary>
    private void OnScreenOverlayToggle(int slot, int number) => OnWindowThread(() =>
    {
        var overlays = _viewModel.Dashboard.ScreenOverlays.Where(o => number == 0 || o.Number == number).ToList();
        bool show = overlays.Any(o => !o.Enabled);
        foreach (var overlay in overlays) overlay.Enabled = show;
    });

    /// <summary>
    /// A macro's lightbar mode cycle, on the window's thread: each saved device config of the
    /// slot moves to the next of the modes, through the pad's live config where it has one, so
    /// the pad page shows it and the settings are marked for saving.
    /// </summary>
    private void OnLightbarModeCycle(int slot, List<LightbarMode> modes) => OnWindowThread(() =>
    {
        var pad = slot < _viewModel.Pads.Count ? _viewModel.Pads[slot] : null;
        foreach (var cfg in SettingsManager.Settings.DeviceSlotConfigs ?? [])
            if (cfg != null && cfg.SlotIndex == slot)
            {
                var next = modes[(modes.IndexOf(cfg.LightbarMode) + 1) % modes.Count];
                if (pad?.PerDeviceSlotConfigs.TryGetValue(cfg.DeviceGuid, out var live) == true) live.LightbarMode = next;
                else cfg.LightbarMode = next;
            }
        pad?.RefreshLighting();
        SettingsService?.MarkDirty();
    });

    /// <summary>
    /// Pumps SDL's events (the main window's timer calls it); a device that came or went refreshes
    /// the device list. The device rows and the sidebar's slot states follow.
    /// </summary>
    public void PumpSdlEvents()
    {
        if (SdlEventPump.Pump() > 0)
            RefreshDeviceList();
        SyncDeviceRows();
        SyncSlotStates();
        SyncLightingRoutes();
        StepGyroAutoCalibration();
        StepBatteryNotifications(DateTime.UtcNow);
    }

    /// <summary>Each pad page's lighting section lists its slot's lit devices with the route and state of their lights.</summary>
    internal void SyncLightingRoutes()
    {
        var units = _peripherals?.Snapshot ?? DirectSnapshot.Empty;
        foreach (var pad in _viewModel.Pads) pad.ShowLightingRoutes(units);
    }

    /// <summary>
    /// Each sidebar card shows its slot's virtual device as the engine has it; a MIDI slot whose
    /// port failed says why on the status line.
    /// </summary>
    internal void SyncSlotStates()
    {
        foreach (var item in _viewModel.NavControllerItems)
        {
            var (connected, failed, pending) = _engine?.GetSlotState(item.PadIndex) ?? default;
            if (failed && !item.IsCreateFailed && SettingsManager.SlotControllerTypes[item.PadIndex] == VirtualControllerType.MIDI)
                _viewModel.SetStatus(_viewModel.Pads[item.PadIndex].MidiConfig.PortName is { Length: > 0 } port
                    ? string.Format(Strings.Instance.Status_MidiPortDidNotOpen_Format, port)
                    : string.Format(Strings.Instance.Status_MidiPortNotPicked_Format, item.SlotNumber), isError: true);
            item.IsVirtualControllerConnected = connected;
            item.IsCreateFailed = failed;
            item.IsInitializing = pending;
        }
    }

    /// <summary>Opens the devices that came and drops those that went.</summary>
    public void RefreshDeviceList() => _engine?.RefreshDevices();

    /// <summary>Stops rumble, macros and latched outputs and sends every controller its rest state.</summary>
    public void PanicQuiesceOutputs() => _engine?.PanicQuiesce();

    /// <summary>Whether the slot has a HIDMaestro virtual controller connected now.</summary>
    public bool IsHmVcAt(int padIndex) =>
        padIndex >= 0 && padIndex < SettingsManager.MaxSlots && _engine?.GetController(padIndex)?.IsConnected == true;

    /// <summary>
    /// After the slots' types or profiles changed: each virtual controller that no longer
    /// presents its slot's type and profile is made again at the engine's next poll.
    /// </summary>
    public void RefreshProfileTopology()
    {
        var engine = _engine;
        if (engine == null) return;
        for (int i = 0; i < SettingsManager.MaxSlots; i++)
        {
            var controller = engine.GetController(i);
            if (controller == null) continue;
            string profileId = SettingsManager.SlotProfileIds[i] is { Length: > 0 } id ? id : InputManager.GetDefaultProfileId(SettingsManager.SlotControllerTypes[i]);
            if (controller.Type != SettingsManager.SlotControllerTypes[i]
                || !string.Equals(controller.Profile.Id, profileId, StringComparison.OrdinalIgnoreCase))
                engine.ResetController(i);
        }
    }

    // ----- Slots -----

    /// <summary>
    /// Creates a slot of the type in the first free place: enabled, with the type's default
    /// profile and an empty mapping set, at the tail of its group. Returns the slot, or -1 when
    /// no place is free or the type is refused.
    /// </summary>
    public int CreateSlot(VirtualControllerType type)
    {
        int slot = Array.IndexOf(SettingsManager.SlotCreated, false);
        if (slot < 0) return -1;
        if (!SettingsManager.CanSlotTakeType(type, p => SettingsManager.SlotControllerTypes[p], slot)) return -1;
        string profileId = InputManager.GetDefaultProfileId(type);
        SettingsManager.SlotCreated[slot] = true;
        SettingsManager.SlotEnabled[slot] = true;
        SettingsManager.SlotControllerTypes[slot] = type;
        SettingsManager.SlotProfileIds[slot] = profileId.Length > 0 ? profileId : null;
        SettingsManager.SlotMappingSets[slot] = new MappingSet();
        SettingsManager.SlotOrders.Place(slot, type);
        if (slot < _viewModel.Pads.Count)
        {
            _viewModel.Pads[slot].OutputType = type;
            _viewModel.Pads[slot].ProfileId = profileId;
            RefreshMappingsToViewModel(_viewModel.Pads[slot]);
        }
        SettingsService?.MarkDirty();
        _viewModel.RefreshNavControllerItems();
        return slot;
    }

    /// <summary>
    /// Returns a ProfileId valid for "the controller we're about to switch slot
    /// <paramref name="padIndex"/>'s output type to". If the slot already has that
    /// exact type, returns the slot's existing ProfileId. Otherwise returns the
    /// type's default ID.
    /// </summary>
    private string ProfileIdForTypeChange(int padIndex, VirtualControllerType newType)
    {
        // A missing view model or an out-of-range index falls back to the type's default profile
        // instead of throwing.
        var pad = _viewModel?.Pads is { } p && padIndex >= 0 && padIndex < p.Count ? p[padIndex] : null;
        if (pad == null) return InputManager.GetDefaultProfileId(newType);
        return pad.OutputType == newType ? pad.ProfileId : InputManager.GetDefaultProfileId(newType);
    }

    /// <summary>
    /// Changes the slot's controller type (the type popup): its devices' rows are mapped afresh,
    /// the pad shows the type and its profile, and the slot moves to the tail of its new group.
    /// MIDI needs the MIDI service, VR needs SteamVR and a free VR place.
    /// </summary>
    public void ChangeSlotType(int padIndex, VirtualControllerType type)
    {
        // Each guard returns before anything changes, so a refused type change leaves the slot
        // fully untouched.
        if (padIndex < 0 || padIndex >= _viewModel.Pads.Count) return;
        var pad = _viewModel.Pads[padIndex];
        if (pad.OutputType == type) return;
        if (type == VirtualControllerType.MIDI && !_viewModel.Settings.IsMidiAvailable) return;
        if (type == VirtualControllerType.VR && !HMaestroVRController.IsAvailable()) return;
        if (!SettingsManager.CanSlotTakeType(type, p => _viewModel.Pads[p].OutputType, padIndex)) return;

        // Must run before OutputType is assigned. ProfileIdForTypeChange compares against the old
        // OutputType, and once it equals the new type it would hand back the old ProfileId.
        string profileId = ProfileIdForTypeChange(padIndex, type);
        SettingsManager.ReAutoMapSlot(padIndex, type, profileId, pad.ExtendedConfig);
        SettingsService.RefreshMappingSetsFromLegacy();

        pad.OutputType = type;
        pad.ProfileId = profileId;
        // Runs after OutputType changes, so the slot is moved to the end of its new type group.
        MoveSlotToGroupTail(padIndex);
        // Forces the mappings view to rebuild for the new type the next time it is shown.
        pad.MappingsViewLoaded = false;

        SettingsService?.MarkDirty();
        RefreshDeviceList();
        _viewModel.Devices.RefreshSlotButtons();
        RefreshMappingsToViewModel(pad);
    }

    /// <summary>Exchanges two slots' places in their group's order (they number and show in that order).</summary>
    public void SwapSlots(int first, int second)
    {
        var order = OrderHolding(first, second);
        if (order == null) return;
        int a = order.IndexOf(first), b = order.IndexOf(second);
        (order[a], order[b]) = (order[b], order[a]);
        _viewModel.RefreshNavControllerItems();
    }

    /// <summary>Moves the slot into the other slot's place in their group's order; the slots between shift along.</summary>
    public void MoveSlot(int source, int target)
    {
        var order = OrderHolding(source, target);
        if (order == null) return;
        int to = order.IndexOf(target);
        order.Remove(source);
        order.Insert(to, source);
        _viewModel.RefreshNavControllerItems();
    }

    private static List<int>? OrderHolding(int first, int second)
    {
        if (first == second) return null;
        foreach (var type in VirtualControllerGroups.InOrder)
        {
            var order = SettingsManager.SlotOrders.GetOrderFor(type);
            if (order.Contains(first) && order.Contains(second)) return order;
        }
        return null;
    }

    /// <summary>Puts the slot at the tail of its (new) type's group.</summary>
    public void MoveSlotToGroupTail(int padIndex)
    {
        if (padIndex < 0 || padIndex >= _viewModel.Pads.Count) return;
        var type = _viewModel.Pads[padIndex].OutputType;
        SettingsManager.SlotControllerTypes[padIndex] = type;
        SettingsManager.SlotOrders.Place(padIndex, type);
        _engine?.ResetController(padIndex);
        _viewModel.RefreshNavControllerItems();
    }

    /// <summary>After <see cref="DeviceService.DeleteSlot"/>: removes the slot's virtual controller.</summary>
    public void OnSlotDeleted(int padIndex, VirtualControllerType type, int oldGroupPosition, bool wasHmVc)
    {
        _engine?.ResetController(padIndex);
        _viewModel.RefreshNavControllerItems();
    }

    // ----- Test rumble -----

    /// <summary>Rumbles the named device, or every device of the slot, on the chosen motors for a second.</summary>
    public void SendTestRumble(int padIndex, Guid? deviceGuid, bool testLeft = true, bool testRight = true)
    {
        foreach (var device in TestDevices(padIndex, deviceGuid))
            device.SetRumble(testLeft ? ushort.MaxValue : (ushort)0, testRight ? ushort.MaxValue : (ushort)0, TestMs);
    }

    /// <summary>Gives the chosen trigger motors of the named device, or of every device of the slot, an impulse.</summary>
    public void SendTestImpulseTrigger(int padIndex, Guid? deviceGuid, bool testLeft, bool testRight)
    {
        foreach (var device in TestDevices(padIndex, deviceGuid))
            if (device is SdlDeviceWrapper sdl)
                sdl.SetRumbleTriggers(testLeft ? ushort.MaxValue : (ushort)0, testRight ? ushort.MaxValue : (ushort)0, TestMs);
    }

    private const uint TestMs = 1000;

    private IEnumerable<ISdlInputDevice> TestDevices(int padIndex, Guid? deviceGuid)
    {
        var engine = _engine;
        if (engine == null) return Array.Empty<ISdlInputDevice>();
        if (deviceGuid is { } guid && guid != Guid.Empty)
            return engine.Discovery.Find(guid) is { } one ? new[] { one } : Array.Empty<ISdlInputDevice>();
        return engine.SlotDevices(padIndex).Select(d => d.Device).ToArray();
    }

    // ----- Profiles -----

    /// <summary>
    /// Adds a profile with no slots, named uniquely, for the given executables ("|"-separated),
    /// with its own poll interval (0 keeps the app's).
    /// </summary>
    public ProfileData CreateEmptyProfile(string name, string executablePaths, int pollingOverrideMs)
    {
        var profile = new ProfileData
        {
            Name = SettingsManager.UniqueProfileName(name),
            ExecutableNames = executablePaths ?? "",
            PollingOverrideMs = pollingOverrideMs,
            SlotCreated = new bool[SettingsManager.MaxSlots],
            SlotEnabled = Enumerable.Repeat(true, SettingsManager.MaxSlots).ToArray(),
            SlotControllerTypes = new int[SettingsManager.MaxSlots],
            SlotProfileIds = new string[SettingsManager.MaxSlots],
            SlotMappingSets = new MappingSet[SettingsManager.MaxSlots],
            Entries = Array.Empty<ProfileEntry>(),
            PadSettings = Array.Empty<PadSetting>(),
            Macros = Array.Empty<MacroData>(),
        };
        SettingsManager.Profiles.Add(profile);
        SettingsService?.MarkDirty();
        return profile;
    }

    /// <summary>The executables of a "|"-separated path list, by file name, comma-separated.</summary>
    public static string FormatExePaths(string? paths) =>
        string.Join(", ", (paths ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(ExeName));

    /// <summary>The file name of a program's path, whichever separator the path uses.</summary>
    internal static string ExeName(string path) => path[(path.LastIndexOfAny(s_separators) + 1)..];

    private static readonly char[] s_separators = { '\\', '/' };

    /// <summary>
    /// Loads a saved profile's slots, assignments, pad settings, macros and configs, and shows
    /// them on the pads and the Profiles page. Leaving the default settings keeps them as
    /// <see cref="SettingsManager.PendingDefaultSnapshot"/> first; leaving another profile
    /// keeps its edits in it.
    /// </summary>
    public void LoadProfile(string id)
    {
        if (SettingsManager.Profiles.Find(p => p.Id == id) == null) return;
        if (SettingsManager.ActiveProfileId == null)
            SettingsManager.PendingDefaultSnapshot = Snapshot();
        else
            KeepActiveProfile();
        var profile = SettingsManager.Profiles.Find(p => p.Id == id)!;
        SettingsManager.ActiveProfileId = profile.Id;
        ShowProfile(profile);
    }

    /// <summary>
    /// Leaves the loaded profile, its edits kept in it: the default settings kept when it was
    /// loaded come back. Returns whether a profile was left.
    /// </summary>
    public bool RevertToDefault()
    {
        if (SettingsManager.ActiveProfileId == null) return false;
        KeepActiveProfile();
        var snapshot = SettingsManager.PendingDefaultSnapshot;
        SettingsManager.ActiveProfileId = null;
        SettingsManager.PendingDefaultSnapshot = null;
        if (snapshot != null) ShowProfile(snapshot);
        else SettingsService.ShowActiveProfile(_viewModel.Settings);
        return true;
    }

    /// <summary>Writes the settings in use back into the active profile (its name, programs, pictures and poll interval stay) and its list row's slot counts.</summary>
    public void KeepActiveProfile()
    {
        int index = SettingsManager.Profiles.FindIndex(p => p != null && p.Id == SettingsManager.ActiveProfileId);
        if (index < 0) return;
        var active = SettingsManager.Profiles[index];
        var kept = Snapshot();
        kept.Id = active.Id;
        kept.Name = active.Name;
        kept.ExecutableNames = active.ExecutableNames;
        kept.KeyboardScreenPicture = active.KeyboardScreenPicture;
        kept.DreamcastPicture = active.DreamcastPicture;
        kept.PollingOverrideMs = active.PollingOverrideMs;
        SettingsManager.Profiles[index] = kept;
        // Its row on the Profiles page counts the slots it now keeps.
        if (_viewModel.Settings.ProfileItems.FirstOrDefault(i => i.Id == kept.Id) is { } item)
            SettingsService.UpdateTopologyCounts(item, kept.SlotCreated, kept.SlotControllerTypes);
    }

    /// <summary>
    /// Puts a profile in place and shows it: the pads' types, macros, devices, settings, MIDI
    /// ports, menus and layer tabs, the Dashboard's motion server, the sidebar and the Profiles page; each slot's
    /// virtual controller is made again, and the engine polls at the profile's interval.
    /// </summary>
    private void ShowProfile(ProfileData profile)
    {
        ApplyProfile(profile);
        _viewModel.Dashboard.EnableDsuMotionServer = profile.EnableDsuMotionServer;
        if (_engine != null) _engine.PollIntervalMs = PollIntervalMs;
        for (int i = 0; i < SettingsManager.MaxSlots; i++)
        {
            _engine?.ResetController(i);
            if (i < _viewModel.Pads.Count && SettingsManager.SlotCreated[i])
            {
                _viewModel.Pads[i].OutputType = SettingsManager.SlotControllerTypes[i];
                _viewModel.Pads[i].ProfileId = SettingsManager.SlotProfileIds[i] ?? InputManager.GetDefaultProfileId(SettingsManager.SlotControllerTypes[i]);
            }
        }
        SettingsService.ShowMacros(_viewModel, SettingsManager.Macros);
        SyncDeviceRows();
        foreach (var pad in _viewModel.Pads)
        {
            pad.RefreshCurrentPadSetting();
            SettingsService.ShowSlot(pad, profile.MidiSlotConfigs);
        }
        _viewModel.RefreshNavControllerItems();
        _viewModel.Devices.RefreshSlotButtons();
        SettingsService.ShowActiveProfile(_viewModel.Settings);
    }

    /// <summary>The engine's poll interval: the active profile's own, else the app's.</summary>
    private static int PollIntervalMs =>
        Math.Max(1, SettingsManager.Profiles.Find(p => p != null && p.Id == SettingsManager.ActiveProfileId) is { PollingOverrideMs: > 0 } active
            ? active.PollingOverrideMs : SettingsManager.Settings.PollingRateMs);

    /// <summary>Takes the current (default) settings as the snapshot a profile switch returns to.</summary>
    public void RefreshDefaultSnapshot() => SettingsManager.PendingDefaultSnapshot = Snapshot();

    /// <summary>
    /// The slots, assignments, pad settings, macros (as the pads' editors hold them), device,
    /// keyboard-and-mouse and MIDI configs and the motion server switch in use, as a profile that
    /// shares nothing with them.
    /// </summary>
    internal ProfileData Snapshot()
    {
        FlushAllPadViewModels();
        var macros = SettingsService.CollectMacros(_viewModel);
        var pads = new Dictionary<Guid, PadSetting>();
        List<ProfileEntry> entries = new();
        lock (SettingsManager.UserSettings.SyncRoot)
            foreach (var us in SettingsManager.UserSettings.Items)
            {
                if (us == null) continue;
                if (us.GetPadSetting() is { } ps)
                {
                    ps.UpdateChecksum();
                    us.PadSettingChecksum = ps.PadSettingChecksum;
                    pads.TryAdd(ps.PadSettingChecksum, ps);
                }
                entries.Add(new ProfileEntry { InstanceGuid = us.InstanceGuid, ProductGuid = us.ProductGuid, MapTo = us.MapTo, PadSettingChecksum = us.PadSettingChecksum });
            }
        return new ProfileData
        {
            Name = "Default",
            EnableDsuMotionServer = _viewModel.Dashboard.EnableDsuMotionServer,
            SlotCreated = SettingsManager.SlotCreated.ToArray(),
            SlotEnabled = SettingsManager.SlotEnabled.ToArray(),
            SlotControllerTypes = SettingsManager.SlotControllerTypes.Select(t => (int)t).ToArray(),
            SlotProfileIds = SettingsManager.SlotProfileIds.Select(p => p ?? "").ToArray(),
            SlotMappingSets = SettingsManager.SlotMappingSets.ToArray(),
            Entries = entries.ToArray(),
            PadSettings = pads.Values.ToArray(),
            Macros = macros.ToArray(),
            DeviceSlotConfigs = SettingsManager.Settings.DeviceSlotConfigs,
            KbmSlotConfigs = SettingsManager.Settings.KbmSlotConfigs,
            MidiSlotConfigs = SettingsService.CollectMidiConfigs(_viewModel),
        }.Clone();
    }

    /// <summary>
    /// Puts copies of a profile's slots, assignments (with their pad settings), macros and
    /// device and keyboard-and-mouse configs in place, so later edits don't reach the profile.
    /// </summary>
    internal static void ApplyProfile(ProfileData profile)
    {
        profile = profile.Clone();
        for (int i = 0; i < SettingsManager.MaxSlots; i++)
        {
            SettingsManager.SlotCreated[i] = profile.SlotCreated != null && i < profile.SlotCreated.Length && profile.SlotCreated[i];
            SettingsManager.SlotEnabled[i] = profile.SlotEnabled == null || i >= profile.SlotEnabled.Length || profile.SlotEnabled[i];
            SettingsManager.SlotControllerTypes[i] = profile.SlotControllerTypes != null && i < profile.SlotControllerTypes.Length
                ? (VirtualControllerType)profile.SlotControllerTypes[i] : VirtualControllerType.Xbox;
            SettingsManager.SlotProfileIds[i] = profile.SlotProfileIds != null && i < profile.SlotProfileIds.Length
                && !string.IsNullOrEmpty(profile.SlotProfileIds[i]) ? profile.SlotProfileIds[i] : null;
            SettingsManager.SlotMappingSets[i] = profile.SlotMappingSets != null && i < profile.SlotMappingSets.Length
                ? profile.SlotMappingSets[i] : null!;
        }
        SettingsManager.SlotOrders.Clear();
        SettingsManager.SlotOrders.PlaceUnordered();

        var pads = (profile.PadSettings ?? Array.Empty<PadSetting>()).Where(p => p != null)
            .GroupBy(p => p.PadSettingChecksum).ToDictionary(g => g.Key, g => g.First());
        lock (SettingsManager.UserSettings.SyncRoot)
        {
            SettingsManager.UserSettings.Items.Clear();
            foreach (var entry in profile.Entries ?? Array.Empty<ProfileEntry>())
            {
                if (entry == null) continue;
                var us = new UserSetting { InstanceGuid = entry.InstanceGuid, ProductGuid = entry.ProductGuid, MapTo = entry.MapTo, PadSettingChecksum = entry.PadSettingChecksum };
                if (pads.TryGetValue(entry.PadSettingChecksum, out var ps)) us.SetPadSetting(ps.CloneDeep());
                SettingsManager.UserSettings.Items.Add(us);
            }
        }
        lock (SettingsManager.Macros)
        {
            SettingsManager.Macros.Clear();
            SettingsManager.Macros.AddRange((profile.Macros ?? Array.Empty<MacroData>()).Where(m => m != null));
        }
        SettingsManager.Settings.DeviceSlotConfigs = profile.DeviceSlotConfigs;
        SettingsManager.Settings.KbmSlotConfigs = profile.KbmSlotConfigs;
    }

    // ----- Keyboard screens -----

    private KeyboardScreenService? _keyboardScreens;

    /// <summary>The keyboard screens; their rows are kept in the settings, and a change marks them dirty.</summary>
    public KeyboardScreenService KeyboardScreens =>
        _keyboardScreens ??= new KeyboardScreenService(() => SettingsManager.Settings, () => SettingsService?.MarkDirty());

    /// <summary>Starts or stops the keyboard screens as the Settings page's switch says; their key rows follow in a fresh device list.</summary>
    public void KeyboardScreensSwitched(bool enabled)
    {
        if (enabled)
            KeyboardScreens.Start();
        else
            _keyboardScreens?.Stop();
        RefreshDeviceList();
    }

    public void Dispose()
    {
        Stop();
        _viewModel.Dashboard.PropertyChanged -= OnDsuSettingChanged;
        _dsu?.Dispose();
        TakeCloaksOffForExit();
        _keyboardScreens?.Dispose();
    }
}
