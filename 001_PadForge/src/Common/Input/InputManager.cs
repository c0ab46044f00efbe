using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using HIDMaestro;
using PadForge.Common.Input.Falcon;
using PadForge.Common.Input.KeyboardScreens;
using PadForge.Common.Input.OnScreenKeyboard;
using PadForge.Common.Input.Peripherals;
using PadForge.Common.Input.Telemetry;
using PadForge.Common.Input.Touchpads;
using PadForge.Common.Input.Twitch;
using PadForge.Common.Input.WinUsbKeyboards;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Common.Input;

/// <summary>
/// The engine: finds the input devices (<see cref="DeviceDiscovery"/>: SDL's joysticks and the
/// rows added to it), reads them every poll, maps each created slot's devices through the slot's
/// mapping set, shift layers, macros and pad settings into one <see cref="Gamepad"/>, and submits
/// it to the slot's virtual controller. Rumble the host sends a virtual controller goes back to
/// the devices that feed its slot; a Falcon of a slot gets its slot's pad setting and motor
/// levels every poll, and goes back to its unassigned feel once no slot reads it. Keyboard-and-mouse
/// and MIDI slots drive their own devices instead of a controller.
/// </summary>
public sealed partial class InputManager : IDisposable
{
    /// <summary>The engine that runs now, or null while none does.</summary>
    public static InputManager? Current { get; private set; }

    private readonly DeviceDiscovery _discovery;
    private readonly bool _ownsDiscovery;
    private readonly HMaestroVirtualController?[] _controllers = new HMaestroVirtualController?[SettingsManager.MaxSlots];
    private readonly SlotRuntime[] _slots = new SlotRuntime[SettingsManager.MaxSlots];
    private readonly Dictionary<Guid, CustomInputState> _states = new();
    private readonly object _stateLock = new();
    private Thread? _thread;
    private volatile bool _running;

    /// <summary>An engine over <paramref name="discovery"/>, or a discovery of its own when null.</summary>
    public InputManager(DeviceDiscovery? discovery = null)
    {
        _ownsDiscovery = discovery == null;
        _discovery = discovery ?? new DeviceDiscovery();
        CaptureTouchpad = Touchpads.Capture;
        _latestState = guid => _states.TryGetValue(guid, out var read) ? read : null;
        for (int i = 0; i < _slots.Length; i++)
            _slots[i] = new SlotRuntime();
    }

    /// <summary>The devices the engine reads.</summary>
    public DeviceDiscovery Discovery => _discovery;

    public bool IsRunning => _running;

    /// <summary>The engine's clock in milliseconds (macro timing); tests set their own.</summary>
    internal Func<long> Clock { get; set; } = () => Environment.TickCount64;

    /// <summary>How long the poll thread waits between polls.</summary>
    public int PollIntervalMs { get; set; } = 1;

    /// <summary>The slots' on-screen keyboards, ticked from each slot's pad every poll.</summary>
    public OskHost Osk { get; } = new();

    /// <summary>Raised after each poll, on the poll thread.</summary>
    public event Action<InputManager>? Polled;

    /// <summary>Raised when a slot's devices were sent rumble: slot, low and high motor.</summary>
    public event Action<int, ushort, ushort>? RumbleForwarded;

    // ----- Running -----

    /// <summary>Starts SDL, finds the devices and starts the poll thread; this engine becomes <see cref="Current"/>.</summary>
    public void Start()
    {
        if (_running) return;
        try { SdlEventPump.Initialize(); }
        catch (DllNotFoundException ex) { SdlDiagLog.WriteLine("Engine: SDL not available: " + ex.Message); }
        _discovery.Refresh();
        _running = true;
        Current = this;
        _thread = new Thread(Run) { IsBackground = true, Name = "PadForge engine" };
        _thread.Start();
        SdlDiagLog.WriteLine("Engine: started");
    }

    /// <summary>Stops the poll thread and removes every virtual controller.</summary>
    public void Stop()
    {
        bool wasRunning = _running;
        _running = false;
        if (_thread != null && _thread != Thread.CurrentThread)
            _thread.Join(2000);
        _thread = null;
        for (int i = 0; i < _controllers.Length; i++)
            DestroyController(i);
        Osk.CloseAll();
        CloseDs4Audio();
        ClampCursor(null);
        if (Current == this) Current = null;
        if (wasRunning) SdlDiagLog.WriteLine("Engine: stopped");
    }

    private void Run()
    {
        while (_running)
        {
            try { Poll(); }
            catch (Exception ex) { SdlDiagLog.WriteLine("Engine: poll failed: " + ex.Message); }
            Thread.Sleep(Math.Max(1, PollIntervalMs));
        }
    }

    public void Dispose()
    {
        Stop();
        if (_ownsDiscovery) _discovery.Dispose();
        Touchpads.Dispose();
        RawInput?.Dispose();
    }

    // ----- One poll -----

    /// <summary>
    /// One pass: brings the devices' states up to date, maps every created, enabled slot and
    /// submits the result to its virtual controller, then sends the queued keyboard output.
    /// </summary>
    public void Poll()
    {
        if (_refreshRequested)
        {
            _refreshRequested = false;
            _discovery.Refresh();
        }
        if (SweepsCommonRows) SweepCommonRows();
        LinkPeripherals();
        SdlEventPump.UpdateDevices();
        if (_panicRequested) ApplyPanic();
        var devices = _discovery.Devices;
        lock (_stateLock)
        {
            foreach (var device in devices)
            {
                var state = device.GetCurrentState();
                if (state == null) continue;
                if (!_states.TryGetValue(device.InstanceGuid, out var copy))
                    _states[device.InstanceGuid] = copy = new CustomInputState();
                state.CopyInto(copy);
            }
            foreach (var gone in _states.Keys.Where(g => !devices.Any(d => d.InstanceGuid == g)).ToArray())
                _states.Remove(gone);
        }

        long now = Clock();
        var falconsFed = new HashSet<FalconDevice>();
        bool audioRumble = false;
        for (int slot = 0; slot < SettingsManager.MaxSlots; slot++)
        {
            if (_slots[slot].ResetRequested)
            {
                _slots[slot].ResetRequested = false;
                DestroyController(slot);
            }
            if (!SettingsManager.SlotCreated[slot] || !SettingsManager.SlotEnabled[slot])
            {
                DestroyController(slot);
                continue;
            }
            var slotDevices = SlotDevices(slot);
            UpdateTriggerRoutes(slot, slotDevices);
            audioRumble |= UpdateAudioRumble(slot, slotDevices);
            foreach (var (device, setting) in slotDevices)
                if (device is FalconDevice falcon && falconsFed.Add(falcon))
                    falcon.Publish(setting, null, _slots[slot].RumbleLow, _slots[slot].RumbleHigh);
            Gamepad gp = MapSlot(slot, now);
            _slots[slot].Output = gp;
            PeripheralLightFeed.Buttons(slot, gp.Buttons, now);
            SendModLightbar(slot, slotDevices);
            SendPadLightbar(slot, slotDevices);
            SendPlayerLeds(slot, slotDevices);
            Osk.Tick(slot, SettingsManager.SlotMappingSets[slot]?.Menus, in gp, now,
                _latestState, slotDevices.ConvertAll(d => d.Device.InstanceGuid), _slots[slot].ActiveLayer);
            if (SettingsManager.SlotControllerTypes[slot] == VirtualControllerType.MIDI)
            {
                if (_controllers[slot] != null || _kbm[slot] != null) DestroyController(slot);
                SubmitMidi(slot);
                continue;
            }
            if (SettingsManager.SlotControllerTypes[slot] == VirtualControllerType.KeyboardMouse)
            {
                if (_controllers[slot] != null || _midi[slot] != null) DestroyController(slot);
                SubmitKbm(slot, now);
                continue;
            }
            if (IdleAfterTimeout(slot, in gp, now)) continue;
            var controller = EnsureController(slot);
            controller?.Submit(in gp);
        }
        // A Falcon no slot reads goes back to following its handle without force.
        foreach (var device in devices)
            if (device is FalconDevice falcon && !falconsFed.Contains(falcon) && falcon.Handoff.Assigned)
                falcon.Handoff = FalconHandoff.Unassigned;
        FlushKeyboardOutputs();
        if (audioRumble != AudioRumbleWanted)
        {
            AudioRumbleWanted = audioRumble;
            AudioRumbleWantedChanged?.Invoke();
        }
        Polled?.Invoke(this);
    }

    private volatile bool _refreshRequested;

    /// <summary>A device's latest state as the poll keeps it, for the on-screen keyboards.</summary>
    private readonly Func<Guid, CustomInputState?> _latestState;

    /// <summary>Whether each poll keeps the chat and telemetry rows in step with their settings.</summary>
    public bool SweepsCommonRows { get; set; }

    /// <summary>
    /// The Twitch chat and game telemetry rows follow their settings: a row is opened while its
    /// runtime is enabled, made again when its settings changed (their version moved), and
    /// closed once it is disabled. The keyboards and mice taken over onto WinUSB are looked for
    /// when the takeovers change and after each device refresh. The keyboard screens' key rows
    /// follow the screens the screen host found. The Falcons follow their setting and library
    /// (<see cref="FalconSweep"/>). The touchpads taken for PadForge are looked for after each
    /// device refresh. The peripheral units the lighting backends list follow their reading. The
    /// TouchSense mice bound to WinUSB are looked for after each device refresh. The Bluetooth
    /// DualShock 4s' audio sessions follow their rows and settings.
    /// </summary>
    private void SweepCommonRows()
    {
        _falcons.Run(_discovery, Clock());
        SweepPeripheralUnits(Peripherals?.Snapshot ?? DirectSnapshot.Empty);
        if (_touchSenseStale)
        {
            _touchSenseStale = false;
            if (FindTouchSenseMice() is { } mice) SweepTouchSenseMice(mice);
        }
        if (_touchpadsStale)
        {
            _touchpadsStale = false;
            SweepTouchpads(FindTakenTouchpads());
        }
        ReleaseTouchpadsWithoutRow();
        SweepDs4Audio();
        SweepRawInput();
        if (_midiStale)
        {
            _midiStale = false;
            SweepMidiInputs(FindMidiInputs());
        }
        SweepRow<TwitchChatDevice>(TwitchChatRuntime.Enabled, TwitchChatRuntime.Version, r => r.ConfigVersion, TwitchChatDevice.FromCurrentSettings);
        SweepRow<GameTelemetryDevice>(GameTelemetryRuntime.Enabled, GameTelemetryRuntime.Version, r => r.ConfigVersion, GameTelemetryDevice.FromCurrentSettings);
        SweepKeyboardScreens(KeyboardScreensRuntime.Screens);
        var takeovers = KeyboardTakeovers.Current;
        if (ReferenceEquals(takeovers, _takeoversSeen)) return;
        _takeoversSeen = takeovers;
        foreach (var bound in FindWinUsbKeyboards() ?? [])
            if (_discovery.Find(bound.RowId) == null && OpenWinUsbKeyboard(bound) is { } channel)
                _discovery.AddRow(bound.IsMouse ? new WinUsbMouseDevice(bound, channel) : new WinUsbKeyboardDevice(bound, channel));
    }

    /// <summary>
    /// Once the screen listing changed: a row is opened for each listed screen and closed for a
    /// screen no longer listed as it was.
    /// </summary>
    internal void SweepKeyboardScreens(KeyboardScreenInfo[] screens)
    {
        if (ReferenceEquals(screens, _screensSeen)) return;
        _screensSeen = screens;
        foreach (var device in _discovery.Devices)
            if (device is KeyboardScreenDevice row && Array.IndexOf(screens, row.Screen) < 0)
                _discovery.RemoveRow(row.InstanceGuid);
        foreach (var screen in screens)
            if (_discovery.Find(screen.RowGuid) == null)
                _discovery.AddRow(new KeyboardScreenDevice(screen));
    }

    private KeyboardScreenInfo[]? _screensSeen;

    /// <summary>The peripheral backends whose units are rows in the device list; null while none run.</summary>
    internal PeripheralExecutor? Peripherals { get; set; }

    /// <summary>
    /// Once the backends' reading changed: a row is opened for each unit it lists, a row takes up
    /// its unit's new name, and the row of a unit no longer listed is closed.
    /// </summary>
    private void SweepPeripheralUnits(DirectSnapshot units)
    {
        if (ReferenceEquals(units, _unitsSeen)) return;
        _unitsSeen = units;
        var listed = new Dictionary<Guid, DirectUnit>();
        foreach (var unit in units.Units)
            listed.TryAdd(PeripheralUnitRow.IdentityFor(unit.Family, unit.Key ?? string.Empty), unit);
        foreach (var device in _discovery.Devices)
            if (device is PeripheralUnitRow row)
            {
                if (listed.Remove(row.InstanceGuid, out var unit)) row.Rename(unit);
                else _discovery.RemoveRow(row.InstanceGuid);
            }
        foreach (var unit in listed.Values)
            _discovery.AddRow(new PeripheralUnitRow(unit));
    }

    private DirectSnapshot? _unitsSeen;

    /// <summary>The device container of a row's device path (the peripheral links follow it).</summary>
    internal Func<string, Guid> ContainerOf { get; set; } = AudioPassthroughService.DevicePathContainerId;

    /// <summary>
    /// While the peripheral backends run, the link table follows the device list and the backends'
    /// reading: it is built again (<see cref="PeripheralLinker.Build"/>) whenever either, a row's
    /// claim level, the vendor programs present or the HID++ facts changed, once every backend has read its bus (until then the last table stands).
    /// </summary>
    private void LinkPeripherals()
    {
        if (Peripherals is not { } peripherals) return;
        var devices = _discovery.Devices;
        var units = peripherals.Snapshot;
        var claims = PeripheralLinker.ClaimLevels(SettingsManager.Settings?.DeviceSlotConfigs);
        var hidpp = PeripheralOutputs.Hidpp;
        var presence = PeripheralOutputs.Presence;
        if (ReferenceEquals(devices, _linkedDevices) && ReferenceEquals(units, _linkedUnits)
            && ReferenceEquals(hidpp, _linkedHidpp) && ReferenceEquals(presence, _linkedPresence)
            && claims.Count == _linkedClaims.Count && claims.All(c => _linkedClaims.GetValueOrDefault(c.Key, -1) == c.Value)) return;
        var inputs = new LinkInputs(hidpp, presence)
        {
            Units = units.Units, DirectScanned = units.Scanned, ClaimLevels = claims,
            OpenRgbUnanswered = units.Unanswered.Contains(OutputFamily.OpenRgbDevice),
        };
        if (!inputs.DirectScanned) return;
        _linkedDevices = devices;
        _linkedUnits = units;
        _linkedClaims = claims;
        _linkedHidpp = hidpp;
        _linkedPresence = presence;
        PeripheralOutputs.SetLinks(PeripheralLinker.Build(devices, inputs, ContainerOf));
    }

    private IReadOnlyList<ISdlInputDevice>? _linkedDevices;
    private DirectSnapshot? _linkedUnits;
    private Dictionary<Guid, int> _linkedClaims = new();
    private HidppSnapshot? _linkedHidpp;
    private PeripheralPresence? _linkedPresence;

    /// <summary>
    /// A row is opened for each TouchSense mouse bound to WinUSB, over a channel published in
    /// <see cref="TouchSenseChannels"/> so the TouchSense backend buzzes through the same channel;
    /// the row of a mouse no longer bound is closed and its channel forgotten.
    /// </summary>
    private void SweepTouchSenseMice(List<TouchSenseMouse> bound)
    {
        foreach (var device in _discovery.Devices)
            if (device is TouchSenseMouseDevice row && !bound.Exists(m => TouchSenseMouseDevice.IdentityFor(m.Path) == row.InstanceGuid))
            {
                if (row.Channel is IWinUsbChannel channel) TouchSenseChannels.Forget(channel);
                _discovery.RemoveRow(row.InstanceGuid);
            }
        foreach (var mouse in bound)
        {
            if (_discovery.Find(TouchSenseMouseDevice.IdentityFor(mouse.Path)) != null || !TouchSenseChannels.TryBeginOpen(mouse.Path)) continue;
            IWinUsbChannel? channel;
            try { channel = OpenTouchSense(mouse.Path); }
            finally { TouchSenseChannels.EndOpen(mouse.Path); }
            if (channel is not ITouchSenseChannel buzz)
            {
                channel?.Dispose();
                continue;
            }
            TouchSenseChannels.Publish(channel);
            _discovery.AddRow(new TouchSenseMouseDevice(mouse, buzz));
        }
    }

    private volatile bool _touchSenseStale = true;

    /// <summary>The open TouchSense channels the backend buzzes through.</summary>
    internal TouchSenseChannels TouchSenseChannels { get; set; } = TouchSenseChannels.Shared;

    /// <summary>The TouchSense mice bound to WinUSB, or null when the bus cannot be read; tests set their own.</summary>
    internal Func<List<TouchSenseMouse>?> FindTouchSenseMice { get; set; } = TouchSenseBinding.FindBound;

    /// <summary>Opens a TouchSense mouse's channel, or null; tests set their own.</summary>
    internal Func<string, IWinUsbChannel?> OpenTouchSense { get; set; } = TouchSenseChannel.Open;

    private readonly FalconSweep _falcons = new();

    /// <summary>
    /// A row is opened for each taken touchpad, its collection captured, and the row of a touchpad
    /// no longer taken is closed.
    /// </summary>
    private void SweepTouchpads(List<TakenTouchpad> taken)
    {
        foreach (var device in _discovery.Devices)
            if (device is TouchpadMouseDevice row && !taken.Exists(t => t.RowId == row.InstanceGuid && t.TouchpadPath == row.TouchpadPath))
                _discovery.RemoveRow(row.InstanceGuid);
        foreach (var pad in taken)
        {
            var open = _discovery.Find(pad.RowId);
            if (open is not (null or RawInputMouseDevice) || !CaptureTouchpad(pad.TouchpadPath)) continue;
            // The touchpad's mouse row read through Raw Input makes way for the touchpad's own row.
            if (open != null) _discovery.RemoveRow(pad.RowId);
            _touchpadsCaptured.Add(pad.TouchpadPath);
            _discovery.AddRow(new TouchpadMouseDevice(pad.TouchpadPath, pad.MousePath, pad.RowId, pad.Name, pad.VendorId, pad.ProductId, Touchpads));
        }
    }

    /// <summary>A touchpad whose row was closed (given back) is no longer read.</summary>
    private void ReleaseTouchpadsWithoutRow()
    {
        if (_touchpadsCaptured.Count == 0) return;
        var devices = _discovery.Devices;
        foreach (var path in _touchpadsCaptured.ToArray())
        {
            if (devices.Any(d => d is TouchpadMouseDevice row && row.TouchpadPath == path)) continue;
            _touchpadsCaptured.Remove(path);
            Touchpads.Release(path);
        }
    }

    private volatile bool _touchpadsStale = true;

    /// <summary>
    /// When Raw Input's list moved (or the device list was refreshed): a row is opened for each
    /// keyboard and mouse it lists (one whose id a touchpad row holds is left to it), the all-mice
    /// row is opened, and the row of a device no longer listed, or listed under a new handle, is closed.
    /// </summary>
    private void SweepRawInput()
    {
        var reader = RawInput;
        if (reader == null || reader.Version == _rawInputSeen) return;
        var listed = FindRawInputDevices();
        if (listed == null) return;
        _rawInputSeen = reader.Version;
        foreach (var device in _discovery.Devices)
            if (device is RawInputRow row && row.DevicePath != RawInputMouseDevice.AllMicePath && !listed.Exists(e => reader.Feeds(e.Handle, row)))
                _discovery.RemoveRow(row.InstanceGuid);
        if (_discovery.Find(SdlKeyboardWrapper.BuildGuid(RawInputMouseDevice.AllMicePath)) == null)
            _discovery.AddRow(reader.Open(new RawInputReader.Entry(0, RawInputMouseDevice.AllMicePath, "Mouse", true)));
        foreach (var entry in listed)
            if (_discovery.Find(SdlKeyboardWrapper.BuildGuid(entry.Path)) == null)
                _discovery.AddRow(reader.Open(entry));
    }

    /// <summary>Windows' Raw Input, whose keyboards and mice are rows one by one; null while none is read.</summary>
    internal RawInputReader? RawInput { get; set; }

    /// <summary>The keyboards and mice Raw Input lists, or null when the list cannot be read; tests set their own.</summary>
    internal Func<List<RawInputReader.Entry>?> FindRawInputDevices { get; set; } = RawInputReader.ListDevices;

    private volatile int _rawInputSeen = -1;

    /// <summary>
    /// A row is opened for each MIDI input endpoint on the session, and the row of an endpoint no
    /// longer listed, or open on a session that was replaced, is closed.
    /// </summary>
    private void SweepMidiInputs((IMidiInputSession? Session, List<(string DeviceId, string Name)> Endpoints) midi)
    {
        foreach (var device in _discovery.Devices)
            if (device is MidiInputDevice row && (row.Session != midi.Session || !midi.Endpoints.Exists(e => e.DeviceId == row.DeviceId)))
                _discovery.RemoveRow(row.InstanceGuid);
        if (midi.Session == null) return;
        foreach (var (deviceId, name) in midi.Endpoints)
        {
            var row = new MidiInputDevice(midi.Session, deviceId, name);
            if (_discovery.Find(row.InstanceGuid) == null) _discovery.AddRow(row);
        }
    }

    /// <summary>
    /// The MIDI input session and its endpoints (the classic API is Windows'; elsewhere none); tests
    /// set their own.
    /// </summary>
    internal Func<(IMidiInputSession? Session, List<(string DeviceId, string Name)> Endpoints)> FindMidiInputs { get; set; } =
        () => OperatingSystem.IsWindows() && MidiInputRuntime.EnumerateEndpoints() is { Count: > 0 } endpoints
            ? (MidiInputRuntime.Session, endpoints) : (null, []);

    private volatile bool _midiStale = true;
    private readonly HashSet<string> _touchpadsCaptured = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Reads the captured touchpads for their rows.</summary>
    internal PrecisionTouchpadReader Touchpads { get; } = new();

    /// <summary>The touchpads taken for PadForge that a slot keeps; tests set their own.</summary>
    internal Func<List<TakenTouchpad>> FindTakenTouchpads { get; set; } = TakenTouchpads.Find;

    /// <summary>Captures a touchpad's collection for its row, true when it is read; tests set their own.</summary>
    internal Func<string, bool> CaptureTouchpad { get; set; }

    /// <summary>The takeovers the WinUSB keyboards were last looked for under; null looks again.</summary>
    private volatile IReadOnlyList<KeyboardTakeoverEntry>? _takeoversSeen;

    /// <summary>The keyboards and mice bound to WinUSB with a takeover, or null when the bus cannot be read; tests set their own.</summary>
    internal Func<List<WinUsbKeyboard>?> FindWinUsbKeyboards { get; set; } = WinUsbKeyboardBinding.FindBound;

    /// <summary>Opens a bound keyboard's or mouse's channel, or null; tests set their own.</summary>
    internal Func<WinUsbKeyboard, IKeyboardChannel?> OpenWinUsbKeyboard { get; set; } = k => WinUsbKeyboardChannel.Open(k.Path, k.IsMouse);

    private void SweepRow<T>(bool enabled, int version, Func<T, int> versionOf, Func<T> create) where T : ISdlInputDevice
    {
        T? open = default;
        foreach (var device in _discovery.Devices)
            if (device is T row) { open = row; break; }
        if (open != null && (!enabled || versionOf(open) != version))
        {
            _discovery.RemoveRow(open.InstanceGuid);
            open = default;
        }
        if (open == null && enabled)
            _discovery.AddRow(create());
    }

    /// <summary>
    /// Brings the device list up to date: at the next poll while the engine runs (so no device is
    /// closed while the poll reads it), at once while it does not.
    /// </summary>
    public void RefreshDevices()
    {
        _takeoversSeen = null;
        _falcons.Rescan();
        _touchpadsStale = true;
        _touchSenseStale = true;
        _rawInputSeen = -1;
        _midiStale = true;
        if (_running) _refreshRequested = true;
        else _discovery.Refresh();
    }

    /// <summary>A copy of the device's latest reading, or null when it was not read.</summary>
    public CustomInputState? GetDeviceState(Guid instanceGuid)
    {
        lock (_stateLock)
        {
            if (!_states.TryGetValue(instanceGuid, out var state)) return null;
            var copy = new CustomInputState();
            state.CopyInto(copy);
            return copy;
        }
    }

    /// <summary>The slot's mapped state of the last poll.</summary>
    public Gamepad GetOutputState(int slot) => _slots[slot].Output;

    /// <summary>The slot's layer in effect: "Base" or a shift layer's mask.</summary>
    public string GetActiveLayer(int slot) => _slots[slot].ActiveLayer;

    /// <summary>The slot's virtual controller, or null while it has none.</summary>
    public HMaestroVirtualController? GetController(int slot) => _controllers[slot];

    /// <summary>
    /// The slot's virtual device as the sidebar shows it: connected once its controller, keyboard
    /// and mouse or MIDI port is made; failed when making it failed at the last try; pending while
    /// the engine runs the created, enabled slot and has not made it yet (not while the slot rests
    /// past the inactivity timeout, nor for a VR slot, which the engine makes nothing for).
    /// </summary>
    public (bool Connected, bool Failed, bool Pending) GetSlotState(int slot)
    {
        bool connected = _controllers[slot]?.IsConnected == true || _kbm[slot] is { Keyboard: not null } or { Mouse: not null }
            || _midi[slot]?.Port != null;
        bool failed = _slots[slot].ConnectFailureLogged;
        bool pending = _running && SettingsManager.SlotCreated[slot] && SettingsManager.SlotEnabled[slot] && !connected && !failed
            && !_slots[slot].Idle && SettingsManager.SlotControllerTypes[slot] != VirtualControllerType.VR;
        return (connected, failed, pending);
    }

    // ----- Virtual controllers -----

    private HMaestroVirtualController? EnsureController(int slot)
    {
        var type = SettingsManager.SlotControllerTypes[slot];
        string profileId = SettingsManager.SlotProfileIds[slot] is { Length: > 0 } id ? id : GetDefaultProfileId(type);
        var current = _controllers[slot];
        if (current != null && current.Type == type && string.Equals(current.Profile.Id, profileId, StringComparison.OrdinalIgnoreCase))
            return current;
        DestroyController(slot);
        // Only gamepad profiles take a mapped gamepad state; keyboard-and-mouse, MIDI and VR
        // slots have no HIDMaestro gamepad.
        var profile = HMaestroProfileCatalog.GetProfileById(profileId);
        if (profile == null || !string.Equals(profile.Type, "gamepad", StringComparison.OrdinalIgnoreCase))
            return null;
        var controller = new HMaestroVirtualController(type, profile, slot);
        try
        {
            controller.Connect();
        }
        catch (Exception ex) when (ex is PlatformNotSupportedException or HMPayloadMissingException or InvalidOperationException)
        {
            if (!_slots[slot].ConnectFailureLogged)
                SdlDiagLog.WriteLine($"Virtual controller {slot + 1}: {ex.Message}");
            _slots[slot].ConnectFailureLogged = true;
            return null;
        }
        _slots[slot].ConnectFailureLogged = false;
        controller.RumbleReceived += OnControllerRumble;
        controller.TriggerRumbleReceived += OnControllerTriggerRumble;
        _controllers[slot] = controller;
        return controller;
    }

    private void DestroyController(int slot)
    {
        DestroyKbm(slot);
        DestroyMidi(slot);
        var controller = _controllers[slot];
        if (controller == null) return;
        _controllers[slot] = null;
        controller.RumbleReceived -= OnControllerRumble;
        controller.TriggerRumbleReceived -= OnControllerTriggerRumble;
        controller.Dispose();
    }

    /// <summary>
    /// Seconds a slot's mapped state may rest before its virtual controller is removed; 0 keeps
    /// it. The controller is made again once the slot's state moves.
    /// </summary>
    public int InactivityDestroyTimeoutSeconds { get; set; }

    /// <summary>Raised on the poll thread with a slot whose controller was removed for resting past the timeout.</summary>
    public event Action<int>? SlotInactive;

    /// <summary>Whether the slot rests past the inactivity timeout (its controller is removed then, once).</summary>
    private bool IdleAfterTimeout(int slot, in Gamepad gp, long now)
    {
        var rt = _slots[slot];
        if (InactivityDestroyTimeoutSeconds <= 0 || !gp.Equals(default(Gamepad)))
        {
            rt.RestingSince = now;
            rt.Idle = false;
            return false;
        }
        if (rt.RestingSince == long.MinValue) rt.RestingSince = now;
        if (!rt.Idle && now - rt.RestingSince >= InactivityDestroyTimeoutSeconds * 1000L)
        {
            rt.Idle = true;
            DestroyController(slot);
            SdlDiagLog.WriteLine($"Virtual controller {slot + 1}: removed after {InactivityDestroyTimeoutSeconds} s at rest");
            SlotInactive?.Invoke(slot);
        }
        return rt.Idle;
    }

    /// <summary>Removes the slot's virtual controller at the next poll, which makes it again for a created slot (after a type or profile change).</summary>
    public void ResetController(int slot)
    {
        if (_running) _slots[slot].ResetRequested = true;
        else DestroyController(slot);
    }

    /// <summary>
    /// A game mod's lightbar colour for the slot goes to each of the slot's SDL devices
    /// (<paramref name="slotDevices"/>, this poll's) that does not show it yet, and is recorded for
    /// the keyboard screens' lightbar mode. Once the mod's colour is gone the screens forget the
    /// recorded colours, and every pad's own colour is sent and recorded again.
    /// </summary>
    private void SendModLightbar(int slot, List<(ISdlInputDevice Device, PadSetting? Setting)> slotDevices)
    {
        var bar = GameModEffects.ForSlotCached(slot)?.Lightbar;
        if (bar == null && _slots[slot].SentLightbar != null)
        {
            LightbarColors.Clear();
            _padLightbars.Clear();
        }
        _slots[slot].SentLightbar = bar;
        if (bar == null) return;
        int rgb = bar[0] << 16 | bar[1] << 8 | bar[2];
        foreach (var (device, _) in slotDevices)
        {
            if (device is not SdlDeviceWrapper sdl || _padLightbars.TryGetValue(sdl.InstanceGuid, out var sent) && sent == rgb) continue;
            _padLightbars[sdl.InstanceGuid] = rgb;
            if (sdl.SetLed(bar[0], bar[1], bar[2]))
                LightbarColors.Record(slot, sdl.InstanceGuid, bar[0], bar[1], bar[2]);
        }
    }

    /// <summary>
    /// With no game mod's colour on the slot, each SDL device of the slot (<paramref name="slotDevices"/>,
    /// this poll's) whose lighting settings turn its own lightbar on shows the colour they resolve to
    /// (<see cref="PeripheralLightFeed.PadLightbarOf"/>), each time it changes.
    /// </summary>
    private void SendPadLightbar(int slot, List<(ISdlInputDevice Device, PadSetting? Setting)> slotDevices)
    {
        if (GameModEffects.ForSlotCached(slot)?.Lightbar != null) return;
        foreach (var (device, _) in slotDevices)
        {
            if (device is not SdlDeviceWrapper sdl) continue;
            if (PeripheralLightFeed.PadLightbarOf(slot, device.InstanceGuid) is not { } rgb)
            {
                _padLightbars.Remove(device.InstanceGuid);
                continue;
            }
            if (_padLightbars.TryGetValue(device.InstanceGuid, out var sent) && sent == rgb) continue;
            _padLightbars[device.InstanceGuid] = rgb;
            if (sdl.SetLed((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb))
                LightbarColors.Record(slot, sdl.InstanceGuid, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        }
    }

    /// <summary>
    /// Each SDL device of the slot (<paramref name="slotDevices"/>, this poll's) shows on its player
    /// LEDs what its lighting settings pick (none: the player number), through SDL's player index,
    /// each time it changes: the slot's number as the sidebar gives it, none, or player 1 to 4's
    /// pattern. All the LEDs at once has no player index, so that choice leaves them as they are.
    /// </summary>
    private void SendPlayerLeds(int slot, List<(ISdlInputDevice Device, PadSetting? Setting)> slotDevices)
    {
        var configs = SettingsManager.Settings?.DeviceSlotConfigs ?? [];
        foreach (var (device, _) in slotDevices)
        {
            if (device is not SdlDeviceWrapper sdl) continue;
            var mode = Array.Find(configs, c => c != null && c.SlotIndex == slot && c.DeviceGuid == device.InstanceGuid)?.PlayerLedMode ?? PlayerLedMode.PlayerNumber;
            if (mode == PlayerLedMode.All) continue;
            int index = mode switch
            {
                PlayerLedMode.PlayerNumber => SettingsManager.SlotOrders.GetGlobalSlotNumber(slot) - 1,
                PlayerLedMode.Off => -1,
                _ => mode - PlayerLedMode.P1,
            };
            if (_playerLeds.TryGetValue(device.InstanceGuid, out var sent) && sent == index) continue;
            _playerLeds[device.InstanceGuid] = index;
            sdl.SetPlayerIndex(index);
        }
    }

    /// <summary>The player index each pad was last given.</summary>
    private readonly Dictionary<Guid, int> _playerLeds = new();

    /// <summary>The colour each pad's lightbar was last sent, its own or a game mod's.</summary>
    private readonly Dictionary<Guid, int> _padLightbars = new();

    /// <summary>The shift layer a slot has engaged ("Base" when none).</summary>
    internal string ActiveLayerOf(int slot) => _slots[slot].ActiveLayer;

    private void OnControllerRumble(HMaestroVirtualController controller, ushort low, ushort high) =>
        SendRumbleToSlot(controller.PadIndex, low, high);

    /// <summary>
    /// Sends rumble to every device that feeds the slot, scaled by each device's pad setting
    /// (ForceOverall, LeftMotorStrength, RightMotorStrength in percent; SwapMotors "1" swaps
    /// them), then the stronger of that and the device's audio rumble; each device's trigger motors
    /// get what <see cref="SendTriggerMotors"/> gives them first. A Falcon of the slot takes the levels with its pad setting at the next poll.
    /// Returns how many devices took it.
    /// </summary>
    public int SendRumbleToSlot(int slot, ushort low, ushort high)
    {
        _slots[slot].RumbleLow = low;
        _slots[slot].RumbleHigh = high;
        int sent = 0;
        foreach (var (device, setting) in SlotDevices(slot))
        {
            ushort l = low, h = high;
            SendTriggerMotors(slot, device, setting, ref l, ref h);
            if (setting != null)
            {
                if (setting.SwapMotors == "1") (l, h) = (h, l);
                double overall = Percent(setting.ForceOverall, 100);
                l = (ushort)Math.Clamp(l * overall / 100 * Percent(setting.LeftMotorStrength, 100) / 100, 0, 65535);
                h = (ushort)Math.Clamp(h * overall / 100 * Percent(setting.RightMotorStrength, 100) / 100, 0, 65535);
                (l, h) = WithAudioRumble(device, setting.AudioRumbleLeftMotor, setting.AudioRumbleRightMotor, false, l, h);
            }
            bool ok = l == 0 && h == 0 ? device.StopRumble() : device.SetRumble(l, h);
            if (ok) sent++;
        }
        RumbleForwarded?.Invoke(slot, low, high);
        return sent;
    }

    /// <summary>The open devices assigned to the slot, with their pad settings, in assignment order.</summary>
    public List<(ISdlInputDevice Device, PadSetting? Setting)> SlotDevices(int slot)
    {
        var list = new List<(ISdlInputDevice, PadSetting?)>();
        lock (SettingsManager.UserSettings.SyncRoot)
        {
            foreach (var us in SettingsManager.UserSettings.Items)
            {
                if (us == null || us.MapTo != slot) continue;
                var device = _discovery.Find(us.InstanceGuid);
                if (device != null) list.Add((device, us.GetPadSetting()));
            }
        }
        return list;
    }

    // ----- Static helpers the app calls -----

    /// <summary>The HIDMaestro profile a new slot of this type presents.</summary>
    public static string GetDefaultProfileId(VirtualControllerType type) => HMaestroProfileCatalog.DefaultProfileId(type);

    /// <summary>Whether the pipe-separated list holds the item (ordinal).</summary>
    public static bool PipeListContains(string? pipeList, string? item)
    {
        if (string.IsNullOrEmpty(pipeList) || string.IsNullOrEmpty(item)) return false;
        foreach (var part in pipeList.Split('|'))
            if (string.Equals(part, item, StringComparison.Ordinal)) return true;
        return false;
    }

    private static readonly object s_keyboardLock = new();
    private static readonly List<(ushort Vk, ushort Scan, uint Flags)> s_keyboardQueue = new();

    /// <summary>
    /// Where queued keyboard events go; by default Windows' SendInput, which sends the mouse
    /// buttons' virtual keys (left, right, middle, X1, X2) as mouse button events. One call per
    /// batch, in the order they were queued.
    /// </summary>
    public static Action<(ushort Vk, ushort Scan, uint Flags)[]> KeyboardOutputSink { get; set; } = SendKeyboardInput;

    /// <summary>
    /// Queues keyboard events (virtual key, scancode, KEYEVENTF_* flags) to be sent together at
    /// the end of the engine's next poll, or at once while no engine runs.
    /// </summary>
    public static void QueueKeyboardOutputs(ReadOnlySpan<(ushort Vk, ushort Scan, uint Flags)> inputs)
    {
        if (inputs.IsEmpty) return;
        lock (s_keyboardLock)
            foreach (var input in inputs)
                s_keyboardQueue.Add(input);
        if (Current is not { IsRunning: true })
            FlushKeyboardOutputs();
    }

    private static void FlushKeyboardOutputs()
    {
        (ushort, ushort, uint)[] batch;
        lock (s_keyboardLock)
        {
            if (s_keyboardQueue.Count == 0) return;
            batch = s_keyboardQueue.ToArray();
            s_keyboardQueue.Clear();
        }
        KeyboardOutputSink(batch);
    }

    private const uint INPUT_KEYBOARD = 1;

    [StructLayout(LayoutKind.Sequential)]
    private struct KEYBDINPUT
    {
        public ushort wVk;
        public ushort wScan;
        public uint dwFlags;
        public uint time;
        public nint dwExtraInfo;
    }

    private const uint INPUT_MOUSE = 0;

    [StructLayout(LayoutKind.Sequential)]
    private struct MOUSEINPUT
    {
        public int dx, dy;
        public uint mouseData;
        public uint dwFlags;
        public uint time;
        public nint dwExtraInfo;
    }

    [StructLayout(LayoutKind.Explicit, Size = 40)]
    private struct INPUT
    {
        [FieldOffset(0)] public uint type;
        [FieldOffset(8)] public KEYBDINPUT ki;
        [FieldOffset(8)] public MOUSEINPUT mi;
    }

    /// <summary>A mouse button event: MOUSEEVENTF_* flags, and for the side buttons which one (1 or 2).</summary>
    private static INPUT MouseButton(uint flags, uint button = 0) =>
        new() { type = INPUT_MOUSE, mi = new MOUSEINPUT { dwFlags = flags, mouseData = button } };

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint SendInput(uint count, INPUT[] inputs, int size);

    private static void SendKeyboardInput((ushort Vk, ushort Scan, uint Flags)[] batch)
    {
        if (!OperatingSystem.IsWindows()) return;
        var inputs = new INPUT[batch.Length];
        for (int i = 0; i < batch.Length; i++)
        {
            bool up = (batch[i].Flags & KEYEVENTF_KEYUP) != 0;
            inputs[i] = batch[i].Vk switch
            {
                0x01 => MouseButton(up ? 0x0004u : 0x0002u),
                0x02 => MouseButton(up ? 0x0010u : 0x0008u),
                0x04 => MouseButton(up ? 0x0040u : 0x0020u),
                0x05 or 0x06 => MouseButton(up ? 0x0100u : 0x0080u, batch[i].Vk == 0x05 ? 1u : 2u),
                _ => new INPUT { type = INPUT_KEYBOARD, ki = new KEYBDINPUT { wVk = batch[i].Vk, wScan = batch[i].Scan, dwFlags = batch[i].Flags } },
            };
        }
        SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<INPUT>());
    }

    internal static double Percent(string? value, double fallback) =>
        double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : fallback;
}
