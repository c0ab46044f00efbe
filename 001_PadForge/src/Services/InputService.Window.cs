using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using PadForge.Common.Input;
using PadForge.Common.Input.Falcon;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Engine.Menus;
using PadForge.ViewModels;

namespace PadForge.Services;

// What the main window's pages ask of the engine besides its lifecycle: copying a slot's
// mapping set, rows and settings onto another, the pages' refresh hooks, and the hand-offs to
// the engine's devices.
public sealed partial class InputService
{
    // ----- Slot shapes for copy and paste -----

    /// <summary>
    /// What a slot presents, as a copy between slots compares it: its output type, the
    /// extended (or DS bundle) flag the copy carries, its selected device, its profile and its
    /// mapping set.
    /// </summary>
    public sealed record SlotLayout(VirtualControllerType OutputType, bool IsExtended, Guid DeviceGuid,
        string? ProfileId, MappingSet? Set);

    /// <summary>The layout of a pad's slot now.</summary>
    public static SlotLayout SlotLayoutOf(PadViewModel pad)
    {
        int slot = pad.PadIndex;
        bool inRange = slot >= 0 && slot < SettingsManager.MaxSlots;
        bool extended = pad.OutputType is VirtualControllerType.Extended or VirtualControllerType.Nintendo;
        return new SlotLayout(pad.OutputType, extended, pad.SelectedMappedDevice?.InstanceGuid ?? Guid.Empty,
            inRange ? SettingsManager.SlotProfileIds[slot] : null, inRange ? SettingsManager.SlotMappingSets[slot] : null);
    }

    /// <summary>The layout of the slot a copied setting came from (its type and flag were written with it).</summary>
    public static SlotLayout ClipboardSlotLayout(PadSetting copied, VirtualControllerType outputType, bool isExtended) =>
        new(outputType, isExtended, default, copied?.SlotProfileId, null);

    /// <summary>A copy takes the donor's slot whole when both present the same output type with the same flag.</summary>
    public static bool CopiesWhole(SlotLayout from, SlotLayout to) =>
        from.OutputType == to.OutputType && from.IsExtended == to.IsExtended;

    /// <summary>Whether the copy moves rows onto another device profile of the type (the profiles differ).</summary>
    public static bool WireMoveOf(SlotLayout from, SlotLayout to) =>
        !string.IsNullOrEmpty(from.ProfileId) && !string.IsNullOrEmpty(to.ProfileId)
        && !string.Equals(from.ProfileId, to.ProfileId, StringComparison.OrdinalIgnoreCase);

    private static MappingSet SetOf(int slot)
    {
        var set = SettingsManager.SlotMappingSets[slot];
        if (set == null) SettingsManager.SlotMappingSets[slot] = set = new MappingSet();
        return set;
    }

    private static bool IsSlot(int slot) => slot >= 0 && slot < SettingsManager.MaxSlots;

    /// <summary>Whether a row's target exists on a slot of the type: "Kbm…" targets on keyboard-and-mouse slots only.</summary>
    internal static bool TargetFits(string? target, VirtualControllerType type)
    {
        if (string.IsNullOrEmpty(target)) return false;
        bool kbm = target.StartsWith("Kbm", StringComparison.Ordinal);
        return type == VirtualControllerType.KeyboardMouse ? kbm : !kbm;
    }

    /// <summary>Copies of every row of the slot's mapping set.</summary>
    public static MappingRow[] ExtractAllRowsForSlot(int slot) =>
        IsSlot(slot) && SettingsManager.SlotMappingSets[slot] is { } set
            ? set.Rows.Where(r => r != null).Select(r => r.Clone()).ToArray()
            : Array.Empty<MappingRow>();

    /// <summary>Copies of the slot's rows that read the device, each with only the sources that name it.</summary>
    public static MappingRow[] ExtractDeviceScopedRowsForSlot(int slot, Guid device)
    {
        var rows = new List<MappingRow>();
        foreach (var row in ExtractAllRowsForSlot(slot))
        {
            row.Sources.RemoveAll(s => s == null || !Guid.TryParse(s.DeviceGuid, out var g) || g != device);
            if (row.Sources.Count > 0) rows.Add(row);
        }
        return rows.ToArray();
    }

    /// <summary>Whether the slot's mapping set binds any input.</summary>
    public static bool SlotHasAnyMapping(int slot) =>
        IsSlot(slot) && SettingsManager.SlotMappingSets[slot] is { } set
        && set.Rows.Any(r => r != null && r.Sources.Any(s => s != null && !string.IsNullOrEmpty(s.Descriptor)));

    /// <summary>
    /// The target slot takes the source slot's mapping set whole: its rows, shift layers, menus
    /// and set settings, reading the target's own devices as a paste does. A wire move (another
    /// profile of the type) keeps the target's own menus.
    /// </summary>
    public static void ReplaceSlotMappingSet(int target, int source, bool wireMove)
    {
        if (!IsSlot(target) || !IsSlot(source) || target == source) return;
        var from = SetOf(source);
        var to = SetOf(target);
        var own = OwnDevices(target);
        to.Rows = from.Rows.Where(r => r != null).Select(r => Own(r, own)).ToList();
        ApplyShiftLayerSnapshotJson(target, BuildShiftLayerSnapshotJson(source));
        if (!wireMove) ApplyMenusSnapshotJson(target, BuildMenusSnapshotJson(source));
        CopyExtras(from, to);
    }

    /// <summary>
    /// The target slot takes the source slot's rows that exist on its own output type (see
    /// <see cref="TargetFits"/>), reading its own devices; its shift layers and menus stay its own.
    /// </summary>
    public static void TranslateSlotMappingSet(int target, int source, SlotLayout from, SlotLayout to)
    {
        if (!IsSlot(target) || !IsSlot(source) || target == source) return;
        var own = OwnDevices(target);
        var rows = SetOf(source).Rows.Where(r => r != null && TargetFits(r.Target, to.OutputType)).Select(r => Own(r, own)).ToList();
        var set = SetOf(target);
        set.Rows = rows;
        set.Authoritative = SetOf(source).Authoritative;
    }

    /// <summary>
    /// Pastes a copied setting's rows onto the slot: the copied slot's rows (all of them when the
    /// copy takes the slot whole, else those that exist on this slot's type), or, when only the
    /// copied device's rows came, those rows merged in place of the slot's rows of the same
    /// target and layer. The rows read this slot's own devices: a source that names a device the
    /// slot does not have names each of the slot's devices instead.
    /// </summary>
    public static void ApplySlotRowsFromClipboard(int slot, PadSetting copied, VirtualControllerType sourceType,
        bool sourceFlag, SlotLayout target)
    {
        if (!IsSlot(slot) || copied == null) return;
        var set = SetOf(slot);
        bool whole = CopiesWhole(new SlotLayout(sourceType, sourceFlag, default, copied.SlotProfileId, null), target);
        var own = OwnDevices(slot);
        if (copied.SlotMultiSourceRows != null)
        {
            set.Rows = copied.SlotMultiSourceRows.Where(r => r != null && (whole || TargetFits(r.Target, target.OutputType)))
                .Select(r => Own(r, own)).ToList();
            set.Authoritative = true;
        }
        else if (copied.DeviceScopedMultiSourceRows != null)
        {
            foreach (var row in copied.DeviceScopedMultiSourceRows)
            {
                if (row == null || !(whole || TargetFits(row.Target, target.OutputType))) continue;
                set.Rows.RemoveAll(r => r != null && r.Target == row.Target && r.LayerMask == row.LayerMask);
                set.Rows.Add(Own(row, own));
            }
        }
    }

    /// <summary>A copy of the row whose sources on a device the slot does not have read each of <paramref name="own"/> instead.</summary>
    private static MappingRow Own(MappingRow row, List<string> own)
    {
        var copy = row.Clone();
        if (own.Count > 0)
            copy.Sources = copy.Sources.SelectMany(s => s == null || !Guid.TryParse(s.DeviceGuid, out var g) || own.Contains(g.ToString())
                ? new[] { s } : own.Select(d => { var c = s.Clone(); c.DeviceGuid = d; return c; })).ToList();
        return copy;
    }

    public static string? BuildShiftLayerSnapshotJson(int slot) =>
        IsSlot(slot) && SettingsManager.SlotMappingSets[slot] is { } set ? JsonSerializer.Serialize(set.ShiftActivators) : null;

    public static void ApplyShiftLayerSnapshotJson(int slot, string? json)
    {
        if (!IsSlot(slot) || string.IsNullOrEmpty(json)) return;
        var activators = JsonSerializer.Deserialize<List<ShiftActivator>>(json);
        if (activators == null) return;
        // An input on a device the slot does not have reads each of the slot's devices, as the pasted rows do.
        var own = OwnDevices(slot);
        foreach (var a in activators.Where(a => a != null))
            (a.DeviceGuid, a.ChordSecondDeviceGuid, a.CyclePrevDeviceGuid) =
                (OwnDevice(a.DeviceGuid, own, ""), OwnDevice(a.ChordSecondDeviceGuid, own, ""), OwnDevice(a.CyclePrevDeviceGuid, own, ""));
        SetOf(slot).ShiftActivators = activators;
    }

    public static string? BuildMenusSnapshotJson(int slot) =>
        IsSlot(slot) && SettingsManager.SlotMappingSets[slot] is { } set ? JsonSerializer.Serialize(set.Menus) : null;

    public static void ApplyMenusSnapshotJson(int slot, string? json)
    {
        if (!IsSlot(slot) || string.IsNullOrEmpty(json)) return;
        var menus = JsonSerializer.Deserialize<List<MenuDefinitionEntry>>(json);
        if (menus == null) return;
        // A menu names one device for its inputs: one the slot does not have becomes the slot's first device.
        var own = OwnDevices(slot);
        string first = own.FirstOrDefault() ?? "";
        foreach (var m in menus.Where(m => m != null))
        {
            m.DeviceGuid = OwnDevice(m.DeviceGuid, own, first);
            foreach (var b in (m.KeyboardBindings ?? new()).Prepend(m.KeyboardOpen).OfType<KeyboardBindingData>())
                (b.DeviceGuid, b.AndDeviceGuid) = (OwnDevice(b.DeviceGuid, own, first), OwnDevice(b.AndDeviceGuid, own, first));
        }
        SetOf(slot).Menus = menus;
    }

    /// <summary>The instance guids of the devices assigned to the slot.</summary>
    private static List<string> OwnDevices(int slot)
    {
        lock (SettingsManager.UserSettings.SyncRoot)
            return SettingsManager.UserSettings.Items.Where(u => u != null && u.MapTo == slot).Select(u => u.InstanceGuid.ToString()).ToList();
    }

    /// <summary>A pasted input's device: kept when it is one of <paramref name="own"/> (or names none, or the slot has none), else <paramref name="instead"/>.</summary>
    private static string OwnDevice(string? device, List<string> own, string instead) =>
        own.Count == 0 || !Guid.TryParse(device, out var g) || own.Contains(g.ToString()) ? device ?? "" : instead;

    /// <summary>The set's own settings besides rows, layers and menus (authority and the workshop values).</summary>
    private sealed class SetExtras
    {
        public bool Authoritative { get; set; }
        public string WorkshopCurves { get; set; } = "";
        public string WorkshopBatteryColors { get; set; } = "";
        public string WorkshopGyroDeadZone { get; set; } = "";
        public string WorkshopRumblePercent { get; set; } = "";
        public string WorkshopIdleDisconnectSeconds { get; set; } = "";
        public string WorkshopTouchpadGlide { get; set; } = "";
        public string WorkshopGyroEngageDescriptor { get; set; } = "";
        public bool WorkshopGyroEngageInvert { get; set; }
        public bool WorkshopGyroEngageToggle { get; set; }
    }

    public static string? BuildSlotSetExtrasJson(int slot)
    {
        if (!IsSlot(slot) || SettingsManager.SlotMappingSets[slot] is not { } set) return null;
        var extras = new SetExtras();
        CopyExtras(set, extras);
        return JsonSerializer.Serialize(extras);
    }

    /// <summary>
    /// Applies copied set settings: all of them when the copy takes the slot whole, else only the
    /// authority of its rows; a wire move leaves the target's gyro engage input, which names the
    /// source profile's controls.
    /// </summary>
    public static void ApplySlotSetExtrasJson(int slot, string? json, bool copyWhole, bool wireMove)
    {
        if (!IsSlot(slot) || string.IsNullOrEmpty(json)) return;
        var extras = JsonSerializer.Deserialize<SetExtras>(json);
        if (extras == null) return;
        var set = SetOf(slot);
        if (!copyWhole)
        {
            set.Authoritative = extras.Authoritative;
            return;
        }
        string engage = set.WorkshopGyroEngageDescriptor;
        CopyExtras(extras, set);
        if (wireMove) set.WorkshopGyroEngageDescriptor = engage;
    }

    private static void CopyExtras(object from, object to)
    {
        foreach (var p in typeof(SetExtras).GetProperties())
        {
            var source = from.GetType().GetProperty(p.Name);
            var target = to.GetType().GetProperty(p.Name);
            if (source != null && target != null) target.SetValue(to, source.GetValue(from));
        }
    }

    // ----- Pad settings of a slot's device -----

    /// <summary>The slot's selected device's setting row, else the slot's first one.</summary>
    private UserSetting? CurrentSettingOf(int slot, Guid? device = null)
    {
        Guid selected = device ?? (slot >= 0 && slot < _viewModel.Pads.Count ? _viewModel.Pads[slot].SelectedMappedDevice?.InstanceGuid ?? Guid.Empty : Guid.Empty);
        lock (SettingsManager.UserSettings.SyncRoot)
        {
            var rows = SettingsManager.UserSettings.Items.Where(u => u != null && u.MapTo == slot).ToList();
            return rows.FirstOrDefault(u => u.InstanceGuid == selected) ?? rows.FirstOrDefault();
        }
    }

    /// <summary>The pad setting of the slot's selected device (a fresh one when the slot has no device).</summary>
    public PadSetting GetCurrentPadSetting(int slot)
    {
        var us = CurrentSettingOf(slot);
        var ps = us?.GetPadSetting();
        if (us != null && ps == null) us.SetPadSetting(ps = new PadSetting());
        return ps ?? new PadSetting();
    }

    /// <summary>
    /// Writes a copied pad setting onto the slot's selected device (or the named device): a
    /// copy between slots of the same shape takes it whole; otherwise the legacy mapping
    /// descriptors of targets the slot's type lacks are left as they were. A copy that brought
    /// no rows (a plain device's setting) puts the device's descriptors in the slot's rows.
    /// </summary>
    public void ApplyPadSettingToCurrentDeviceTranslated(int slot, PadSetting source, VirtualControllerType sourceType,
        bool sourceFlag, VirtualControllerType targetType, bool targetFlag, Guid? deviceOverride, SlotLayout? copiedFrom)
    {
        var us = CurrentSettingOf(slot, deviceOverride);
        if (us == null || source == null) return;
        var copy = source.CloneDeep();
        copy.SlotMultiSourceRows = null;
        copy.DeviceScopedMultiSourceRows = null;
        us.SetPadSetting(copy);
        if (source.SlotMultiSourceRows == null && source.DeviceScopedMultiSourceRows == null && copiedFrom?.Set == null)
            SettingsService.RefreshSlotRowsFromDevice(slot, us.InstanceGuid, copy);
        _viewModel.Pads[slot].RefreshCurrentPadSetting();
    }

    /// <summary>Pushes the pads' unsaved editor state into the settings (the copy dialog lists it).</summary>
    public void FlushAllPadViewModels()
    {
        lock (SettingsManager.UserSettings.SyncRoot)
            foreach (var us in SettingsManager.UserSettings.Items)
            {
                var ps = us?.GetPadSetting();
                if (ps == null) continue;
                ps.FlushRawMappings();
                ps.FlushMidiMappings();
                ps.FlushKbmMappings();
                ps.FlushVrMappings();
            }
    }

    // ----- Mapping display -----

    /// <summary>Shows the mapping's source by the device's own name for that input (an axis, button or hat the device lists).</summary>
    public static void ResolveDisplayText(MappingItem mapping, Guid device)
    {
        if (mapping == null) return;
        if (NameOnDevice(device, mapping.SourceDescriptor) is { } name) mapping.SourceDisplayText = name;
    }

    /// <summary>
    /// The negative direction's source: the item shows no text of its own for it (its
    /// descriptor is its text), so nothing changes.
    /// </summary>
    public static void ResolveNegDisplayText(MappingItem mapping, Guid device)
    {
    }

    /// <summary>The name a device gives the input a descriptor reads ("Button N", "Axis N", "POV N …"), or null.</summary>
    internal static string? NameOnDevice(Guid device, string? descriptor)
    {
        if (string.IsNullOrEmpty(descriptor)) return null;
        var found = InputManager.Current?.Discovery.Find(device);
        if (found == null) return null;
        string bare = PadForge.Engine.Common.Mapping.SourceCoercion.StripLegacyPrefix(descriptor.Trim(), out _, out _);
        var parts = bare.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 2 || !int.TryParse(parts[1], out int index)) return null;
        foreach (var o in found.GetDeviceObjects())
        {
            bool kind = parts[0] switch { "Button" => o.IsButton, "Axis" => o.IsAxis, "POV" => o.IsPov, _ => false };
            if (kind && o.InputIndex == index && !string.IsNullOrEmpty(o.Name))
                return parts.Length > 2 ? o.Name + " " + string.Join(' ', parts.Skip(2)) : o.Name;
        }
        return null;
    }

    // ----- Devices -----

    /// <summary>The open Falcon with this instance, or null.</summary>
    internal FalconDevice? FindFalcon(Guid instanceGuid) =>
        _engine?.Discovery.Find(instanceGuid) as FalconDevice;

    /// <summary>A Falcon's reach for the status line: each axis in millimetres.</summary>
    internal static string FalconReachLine(FalconReach reach) =>
        string.Format(PadForge.Resources.Strings.Strings.Instance.Falcon_Reach_Format,
            string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:0} × {1:0} × {2:0} mm", reach.X * 1000, reach.Y * 1000, reach.Z * 1000));

    /// <summary>After devices were assigned or unassigned: the device list, the slots' controllers and the sidebar's cards follow.</summary>
    public void RefreshAfterDeviceAssignmentChange()
    {
        RefreshDeviceList();
        RefreshProfileTopology();
        _viewModel.RefreshNavControllerItems();
    }

    /// <summary>The known devices a macro's disconnect action can name, as last built from the roster.</summary>
    private List<MacroDisconnectDeviceOption> _disconnectChoices = new();

    /// <summary>
    /// Shows the roster in the Devices page's list and each slot's assigned devices in its pad's
    /// list: rows are added and dropped to match, kept rows take the device's current name, and a
    /// pad with devices keeps one selected. The pads' disconnect pickers are built again when the
    /// roster or a name changed.
    /// </summary>
    public void SyncDeviceRows()
    {
        List<UserDevice> devices;
        lock (SettingsManager.UserDevices.SyncRoot)
            devices = SettingsManager.UserDevices.Items.Where(d => d != null).ToList();
        List<UserSetting> settings;
        lock (SettingsManager.UserSettings.SyncRoot)
            settings = SettingsManager.UserSettings.Items.Where(u => u != null).ToList();
        SyncRows(_viewModel.Devices.Devices, devices);
        if (!devices.Select(d => (d.InstanceGuid, d.ResolvedName)).SequenceEqual(_disconnectChoices.Select(c => (c.Guid, c.Name))))
            _disconnectChoices = devices.Select(d => new MacroDisconnectDeviceOption { Guid = d.InstanceGuid, Name = d.ResolvedName }).ToList();
        foreach (var pad in _viewModel.Pads)
        {
            pad.DisconnectDeviceChoices = _disconnectChoices;
            SyncRows(pad.MappedDevices, settings.Where(u => u.MapTo == pad.PadIndex)
                .Select(u => devices.FirstOrDefault(d => d.InstanceGuid == u.InstanceGuid) ?? new UserDevice { InstanceGuid = u.InstanceGuid })
                .ToList());
            if (pad.SelectedMappedDevice == null || !pad.MappedDevices.Contains(pad.SelectedMappedDevice))
                pad.SelectedMappedDevice = pad.MappedDevices.FirstOrDefault();
        }
        NoteNewDevices(devices);
    }

    private static void SyncRows(System.Collections.ObjectModel.ObservableCollection<DeviceRowViewModel> rows, List<UserDevice> devices)
    {
        for (int i = rows.Count - 1; i >= 0; i--)
            if (!devices.Any(d => d.InstanceGuid == rows[i].InstanceGuid))
                rows.RemoveAt(i);
        foreach (var device in devices)
        {
            var row = rows.FirstOrDefault(r => r.InstanceGuid == device.InstanceGuid);
            if (row == null)
                rows.Add(row = new DeviceRowViewModel { InstanceGuid = device.InstanceGuid });
            row.DeviceName = device.ResolvedName;
            row.VendorId = device.VendorId;
            row.ProductId = device.ProdId;
            row.Glyph = PadForge.Common.DeviceTypeGlyph.For(device.CapType);
            row.HidHideEnabled = device.HidHideEnabled;
        }
    }

    /// <summary>Looks for peripherals again (the device list is opened afresh).</summary>
    public void RequestPeripheralRescan() => RefreshDeviceList();

    /// <summary>Looks for Wii controllers again (the device list is opened afresh).</summary>
    public void RescanWiiControllers() => RefreshDeviceList();

    // ----- Pages -----

    /// <summary>Whether the Devices page shows (its rows refresh only then).</summary>
    public bool IsDevicesPageVisible { get; set; }

    /// <summary>Whether a pad page shows (its live inputs refresh only then).</summary>
    public bool IsPadPageVisible { get; set; }

    /// <summary>When a profile was last switched by hand (UTC); automatic switching does not override it right after.</summary>
    public DateTime LastManualProfileSwitchUtc { get; private set; } = DateTime.MinValue;

    /// <summary>Raised when the automatic profile switch loaded a profile or left one.</summary>
    public event Action? AutoProfileSwitchApplied;

    /// <summary>Raised with the slot whose inactivity timeout ran out.</summary>
    public event EventHandler<int>? SlotInactivityTimedOut;

    public void NoteManualProfileSwitch() => LastManualProfileSwitchUtc = DateTime.UtcNow;

    /// <summary>Switches to the profile the automatic switch chose (null: the default settings) and announces it.</summary>
    internal void ApplyAutoProfileSwitch(string? profileId)
    {
        SwitchProfile(profileId);
        AutoProfileSwitchApplied?.Invoke();
    }

    private void OnSlotInactive(int slot) => SlotInactivityTimedOut?.Invoke(this, slot);

    /// <summary>On the window's thread after a slot's controller was removed for resting: the pads and their summaries show it.</summary>
    public void OnSlotInactivityTimedOut(int padIndex)
    {
        _viewModel.RefreshNavControllerItems();
        RefreshSlotSummaryProperties(padIndex);
    }

    /// <summary>The mapping pickers follow the devices (after hiding changed): the pads' mapping items are shown again.</summary>
    public void RefreshMappingDropdowns() => RefreshSlotSummaryProperties(null);

    /// <summary>
    /// Shows the slot's mapping set in the pad's mapping rows: the rows are the targets of the pad's
    /// type (<see cref="GridTargets"/>), each showing its row on the pad's layer. Showing is no edit,
    /// so nothing is pushed back meanwhile; afterwards the rows count as loaded.
    /// </summary>
    public static void RefreshMappingsToViewModel(PadViewModel pad)
    {
        if (pad == null || !IsSlot(pad.PadIndex)) return;
        var set = SettingsManager.SlotMappingSets[pad.PadIndex];
        string layer = pad.ActiveLayerMask;
        bool suppressed = SuppressMappingEditPush;
        SuppressMappingEditPush = true;
        try
        {
            pad.SetMappingTargets(GridTargets(pad.OutputType, set));
            foreach (var item in pad.Mappings)
            {
                item.LoadRow(set?.Rows.FirstOrDefault(r => r != null && r.Target == item.TargetSettingName
                    && (string.IsNullOrEmpty(layer) ? string.IsNullOrEmpty(r.LayerMask) || r.LayerMask == InputManager.BaseLayer : r.LayerMask == layer)));
                if (Guid.TryParse(item.PrimarySourceDeviceGuid, out var device))
                    ResolveDisplayText(item, device);
            }
        }
        finally
        {
            SuppressMappingEditPush = suppressed;
        }
        pad.MappingsViewLoaded = true;
        VmMappingsStale = false;
    }

    /// <summary>
    /// The mapping rows of a slot of the type: the gamepad targets (<see cref="PadSetting.MappingTargets"/>
    /// less their "Neg" halves, which record on their axis's row) where the type has them, a MIDI
    /// slot's <see cref="InputManager.MidiTargets"/>, a DualShock 4 or Switch Pro slot's
    /// <see cref="InputManager.MotionTargets"/>, then the set's other targets that exist on
    /// the type, in the set's order.
    /// </summary>
    internal static List<string> GridTargets(VirtualControllerType type, MappingSet? set)
    {
        var targets = type == VirtualControllerType.MIDI ? InputManager.MidiTargets.ToList()
            : SettingsManager.HasGamepadTargets(type)
            ? PadSetting.MappingTargets.Where(t => !t.EndsWith("Neg", StringComparison.Ordinal)).ToList()
            : new List<string>();
        if (type is VirtualControllerType.DualShock4 or VirtualControllerType.SwitchPro) targets.AddRange(InputManager.MotionTargets);
        foreach (var row in set?.Rows ?? new List<MappingRow>())
        {
            if (row == null || !TargetFits(row.Target, type) || targets.Contains(row.Target)) continue;
            if (row.Target.EndsWith("Neg", StringComparison.Ordinal) && (PadSetting.MappingTargets.Contains(row.Target) || InputManager.MotionTargets.Contains(row.Target[..^3]))) continue;
            targets.Add(row.Target);
        }
        return targets;
    }

    /// <summary>The inputs a pad's pickers offer follow its devices: the mapping items are shown again.</summary>
    public void RefreshAvailableInputsForSlot(PadViewModel pad) => RefreshMappingsToViewModel(pad);

    /// <summary>The pads' summaries (one slot, or every slot with null) follow the settings.</summary>
    public void RefreshSlotSummaryProperties(int? slot)
    {
        foreach (var pad in _viewModel.Pads)
            if (slot == null || pad.PadIndex == slot)
                RefreshMappingsToViewModel(pad);
    }

    // ----- Device hiding, the touchpads given back, and hand-offs whose device side no file shows (the plainest behaviour) -----

    /// <summary>
    /// Devices hidden from games follow their settings: while input hiding is on, PadForge itself and
    /// the programs of <see cref="SettingsViewModel.HidHideWhitelistPaths"/> are put on the list of
    /// programs that still see hidden devices, HidHide's hiding is switched on, and the instance id of
    /// each device marked hidden (less a touchpad given back for this session) is put on HidHide's
    /// list; the paths and ids this program put there (not those already listed) that are no longer
    /// wanted are taken off. Then the device list is opened afresh.
    /// </summary>
    public void ApplyDeviceHiding()
    {
        bool hiding = _viewModel.Settings.EnableInputHiding;
        var allow = hiding ? WhitelistWanted().ToList() : new List<string>();
        var revoke = _allowed.Except(allow, StringComparer.OrdinalIgnoreCase).ToList();
        var listed = HidHideController.ReadWhitelist() ?? new List<string>();
        if (allow.Count + revoke.Count > 0 && HidHideController.EditWhitelist(allow, revoke))
        {
            _allowed.UnionWith(allow.Where(path => !listed.Contains(HidHideController.DeviceNotation(path), StringComparer.OrdinalIgnoreCase)));
            _allowed.ExceptWith(revoke);
        }
        if (hiding) HidHideController.WriteActive(true);
        var hide = new List<string>();
        var unhide = new List<string>();
        foreach (var (device, id) in RosterInstanceIds())
        {
            if (!device.HidHideEnabled) _givenBackForSession.Remove(id);
            if (hiding && device.HidHideEnabled && !_givenBackForSession.Contains(id)) hide.Add(id);
            else if (_cloaked.Contains(id)) unhide.Add(id);
        }
        var hidden = HidHideController.ReadBlacklist() ?? new List<string>();
        if (hide.Count + unhide.Count > 0 && HidHideController.EditBlacklist(hide, unhide, out _))
        {
            _cloaked.UnionWith(hide.Except(hidden, StringComparer.OrdinalIgnoreCase));
            _cloaked.ExceptWith(unhide);
        }
        RefreshDeviceList();
    }

    /// <summary>The program paths input hiding puts on HidHide's whitelist: PadForge and the listed programs.</summary>
    private IEnumerable<string> WhitelistWanted() => _viewModel.Settings.HidHideWhitelistPaths.Prepend(Environment.ProcessPath).OfType<string>();

    /// <summary>The instance ids this program put on HidHide's list.</summary>
    private readonly HashSet<string> _cloaked = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The program paths this program put on HidHide's list of programs that see hidden devices.</summary>
    private readonly HashSet<string> _allowed = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// At exit, unless the settings keep them between launches, the ids and program paths this program
    /// put on HidHide's lists come off them (the next start puts them back); a taken touchpad's id is
    /// left to its give-back task, which restarts the touchpad too.
    /// </summary>
    private void TakeCloaksOffForExit()
    {
        if (_viewModel.Settings.KeepHidHideCloaksBetweenLaunches) return;
        if (_allowed.Count > 0) HidHideController.EditWhitelist(Array.Empty<string>(), _allowed);
        if (_cloaked.Count == 0) return;
        var touchpads = TakenTouchpadNodes().Select(t => t.Node);
        HidHideController.RemoveFromBlacklist(_cloaked.Except(touchpads, StringComparer.OrdinalIgnoreCase).ToList(), out _);
    }

    /// <summary>After a device arrived: hiding follows the settings as in <see cref="ApplyDeviceHiding"/>.</summary>
    public void ApplyAutomaticDeviceHiding(object? arrived = null) => ApplyDeviceHiding();

    /// <summary>Takes the devices the settings no longer hide off HidHide's list, by their instance ids.</summary>
    public void PurgeStaleHidHideCloaks()
    {
        var stale = RosterInstanceIds().Where(d => !d.Device.HidHideEnabled).Select(d => d.Id).ToList();
        if (stale.Count > 0)
            HidHideController.RemoveFromBlacklist(stale, out _);
    }

    /// <summary>The roster's devices with the instance id of their node (read from the device path), those that have one.</summary>
    private List<(UserDevice Device, string Id)> RosterInstanceIds()
    {
        List<UserDevice> devices;
        lock (SettingsManager.UserDevices.SyncRoot)
            devices = SettingsManager.UserDevices.Items.Where(d => d != null && !string.IsNullOrEmpty(d.DevicePath)).ToList();
        var ids = new List<(UserDevice, string)>();
        foreach (var device in devices)
            if (InstanceIdOf(device.DevicePath) is { Length: > 0 } id)
                ids.Add((device, id));
        return ids;
    }

    /// <summary>The instance id of a device path's node, or null; a test stands its own in.</summary>
    internal Func<string, string?> InstanceIdOf { get; set; } = path =>
    {
        if (!OperatingSystem.IsWindows()) return null;
        try { return Nefarius.Utilities.DeviceManagement.PnP.PnPDevice.GetInstanceIdFromInterfaceId(path); }
        catch { return null; }
    };

    /// <summary>Whether the engine's gyro automatic calibration waits after a manual one.</summary>
    public DateTime GyroAutoCalibrationQuietUntilUtc { get; private set; } = DateTime.MinValue;

    private readonly HashSet<(Guid, int)> _gyroAutoCalibrated = new();

    /// <summary>How long automatic calibration waits after a manual one.</summary>
    public const double GyroAutoCalibrationCooldownSeconds = 10;

    /// <summary>A manual calibration succeeded: automatic calibration waits a while.</summary>
    public void ArmGyroAutoCalibrationCooldown() =>
        GyroAutoCalibrationQuietUntilUtc = DateTime.UtcNow.AddSeconds(GyroAutoCalibrationCooldownSeconds);

    /// <summary>The device on the slot may be calibrated automatically again.</summary>
    public void ClearGyroAutoCalibLatch(Guid device, int slot) => _gyroAutoCalibrated.Remove((device, slot));

    /// <summary>Automatic calibration may run at once.</summary>
    public void RequestGyroAutoCalibration() => GyroAutoCalibrationQuietUntilUtc = DateTime.MinValue;

    private readonly Dictionary<(Guid, int), (DateTime Since, GryoCalibration.RestWindow Window)> _gyroRests = new();

    /// <summary>
    /// The automatic calibration, each pump tick once the quiet time after a manual one is over:
    /// each gyro device on a created slot that was not calibrated there automatically yet is
    /// watched; once it has rested (no axis moving by more than the gyro dead zone) for the
    /// calibration period, its resting offset is kept as a manual calibration keeps it, and the
    /// device and slot are latched. A move starts its watch afresh.
    /// </summary>
    internal void StepGyroAutoCalibration()
    {
        var engine = _engine;
        if (engine == null || DateTime.UtcNow < GyroAutoCalibrationQuietUntilUtc) { _gyroRests.Clear(); return; }
        List<UserSetting> settings;
        lock (SettingsManager.UserSettings.SyncRoot)
            settings = SettingsManager.UserSettings.Items.Where(u => SettingsManager.OnCreatedSlot(u)
                && !_gyroAutoCalibrated.Contains((u.InstanceGuid, u.MapTo))).ToList();
        foreach (var u in settings)
        {
            var key = (u.InstanceGuid, u.MapTo);
            if (engine.Discovery.Find(u.InstanceGuid) is not { HasGyro: true } || engine.GetDeviceState(u.InstanceGuid) is not { } state) continue;
            if (!_gyroRests.TryGetValue(key, out var watch)) _gyroRests[key] = watch = (DateTime.UtcNow, new GryoCalibration.RestWindow());
            watch.Window.Add(state.Gyro);
            if (watch.Window.Moved(u.GetPadSetting())) _gyroRests.Remove(key);
            else if ((DateTime.UtcNow - watch.Since).TotalSeconds >= SettingsManager.GyroCalibrationPeriod)
            {
                watch.Window.Keep(u.GetPadSetting());
                _gyroRests.Remove(key);
                _gyroAutoCalibrated.Add(key);
            }
        }
    }

    /// <summary>When each device was last calibrated and how long the measurement took.</summary>
    public Dictionary<Guid, (DateTime AtUtc, double Seconds)> GyroCalibrationMeasurements { get; } = new();

    public void RecordGyroCalibrationMeasurement(Guid device, double seconds) =>
        GyroCalibrationMeasurements[device] = (DateTime.UtcNow, seconds);

    /// <summary>A failed recentre: the device's measurement is dropped and the slot may calibrate automatically again.</summary>
    public void ResetRigCalibrationForFailedReset(int slot, PadSetting setting)
    {
        var device = CurrentSettingOf(slot)?.InstanceGuid ?? Guid.Empty;
        GyroCalibrationMeasurements.Remove(device);
        _gyroAutoCalibrated.Remove((device, slot));
    }

    /// <summary>Whether a change of the motion grip recentres motion: while the slot's selected device is open.</summary>
    public static bool ShouldRecenterOnGripChange(PadViewModel pad) =>
        pad?.SelectedMappedDevice is { } row && row.InstanceGuid != Guid.Empty
        && InputManager.Current?.Discovery.Find(row.InstanceGuid) != null;

    /// <summary>Recentres motion on the pad's selected device: its state is read afresh at the next poll.</summary>
    public void RecenterMotionForSelectedDevice(PadViewModel pad) => RefreshDeviceList();

    // ----- Touchpads given back -----

    /// <summary>The touchpads whose give-back has not answered yet, by their node, with whether its restart is still owed.</summary>
    private readonly Dictionary<string, bool> _owedGiveBacks = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Whether a mouse node sits beside one touchpad node (a taken mouse is then a touchpad); a test stands its own in.</summary>
    internal Func<string, bool> IsTouchpadNode { get; set; } = node => Common.Input.Touchpads.TouchpadNodes.TouchpadOf(node) != null;

    /// <summary>Restarts a node so Windows opens it again; a test stands its own in.</summary>
    internal Func<string, bool> RestartNode { get; set; } =
        node => PadForge.Engine.Touchpads.TouchpadCapture.RestartForWindows(node).GetAwaiter().GetResult();

    /// <summary>Registers a touchpad's give-back task (false when it does not register); a test stands its own in.</summary>
    internal Func<string, bool> RegisterGiveBack { get; set; } =
        node => GiveBackTask.RegisterTouchpad(node, m => PadForge.Engine.SdlDiagLog.WriteLine("Touchpad: " + m));

    /// <summary>The kept touchpads given back for this session alone: their marks stay, and hiding leaves them out.</summary>
    private readonly HashSet<string> _givenBackForSession = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// At the window's start, before the engine: each touchpad taken for PadForge (a mouse marked
    /// hidden whose node sits beside a touchpad) that no slot keeps, or whose keep was never confirmed
    /// (<see cref="UserDevice.TouchpadKeepPending"/>), is given back: unmarked, its hide taken off, its
    /// node restarted and its give-back task deleted. A kept one is taken again once its give-back
    /// task registers; when the engine will not start, or the task does not register, it is given
    /// back for this session alone and keeps its marks. A give-back that does not answer is owed and
    /// tried again. Then hiding follows the marks; a device still marked hidden counts as this
    /// program's own cloak (a previous launch put it there), so unmarking it takes it off, and while
    /// input hiding is on so do the program paths it lists.
    /// </summary>
    public void GiveBackTouchpadsNobodyKept(bool engineStarts)
    {
        bool changed = false;
        foreach (var (device, node) in TakenTouchpadNodes())
        {
            bool kept;
            lock (SettingsManager.UserSettings.SyncRoot)
                kept = SettingsManager.UserSettings.Items.Any(u => u != null && u.InstanceGuid == device.InstanceGuid && u.MapTo >= 0);
            if (kept && !device.TouchpadKeepPending)
            {
                if (engineStarts && RegisterGiveBack(node)) continue;
                _givenBackForSession.Add(node);
            }
            else
            {
                device.HidHideEnabled = false;
                device.TouchpadKeepPending = false;
                changed = true;
            }
            GiveBack(node);
        }
        if (changed) SettingsService?.MarkDirty();
        _cloaked.UnionWith(RosterInstanceIds().Where(d => d.Device.HidHideEnabled).Select(d => d.Id));
        if (_viewModel.Settings.EnableInputHiding) _allowed.UnionWith(WhitelistWanted());
        ApplyDeviceHiding();
    }

    /// <summary>
    /// Gives every taken touchpad back at once, within <paramref name="timeoutMs"/> (the session
    /// ends); the marks stay, so the next start takes the kept ones again.
    /// </summary>
    public void ReleaseTouchpadsNow(int timeoutMs)
    {
        var nodes = TakenTouchpadNodes().Select(t => t.Node).ToList();
        if (nodes.Count > 0)
            System.Threading.Tasks.Task.Run(() => nodes.ForEach(node => GiveBack(node))).Wait(timeoutMs);
    }

    /// <summary>The running retry of the owed give-backs.</summary>
    private System.Threading.Tasks.Task _retry = System.Threading.Tasks.Task.CompletedTask;

    /// <summary>Tries the give-backs still owed again, off the caller's thread and one retry at a time (the one running is returned).</summary>
    public System.Threading.Tasks.Task RetryOwedGiveBacks()
    {
        lock (_owedGiveBacks)
        {
            if (_owedGiveBacks.Count == 0 || !_retry.IsCompleted) return _retry;
            string[] owed = _owedGiveBacks.Keys.ToArray();
            return _retry = System.Threading.Tasks.Task.Run(() => { foreach (string node in owed) GiveBack(node); });
        }
    }

    /// <summary>The roster's taken touchpads: mice marked hidden whose node sits beside a touchpad.</summary>
    private List<(UserDevice Device, string Node)> TakenTouchpadNodes() =>
        RosterInstanceIds().Where(d => d.Device is { HidHideEnabled: true, CapType: (int)SdlDeviceType.Mouse } && IsTouchpadNode(d.Id)).ToList();

    /// <summary>
    /// One give-back try, as the give-back task's run makes it (<see cref="GiveBackRun.TakeHideOffNow"/>):
    /// the touchpad's node comes off HidHide's list and is restarted. Done, it is no longer owed and its
    /// task is deleted; else it stays owed, with the restart it still owes.
    /// </summary>
    private bool GiveBack(string node)
    {
        bool restartOwed;
        lock (_owedGiveBacks) _owedGiveBacks.TryGetValue(node, out restartOwed);
        bool done = GiveBackRun.TakeHideOffNow(node, ref restartOwed, RestartNode) == GiveBackRun.Attempt.Done;
        lock (_owedGiveBacks)
        {
            if (done) _owedGiveBacks.Remove(node);
            else _owedGiveBacks[node] = restartOwed;
        }
        if (done) GiveBackTask.DeleteByName(GiveBackTask.NameFor(node));
        return done;
    }

    /// <summary>Closes the MIDI input session (the MIDI runtime is being released).</summary>
    public void ShutdownMidiInputs() => MidiInputRuntime.Shutdown();

    /// <summary>Opens the MIDI inputs again: the next read makes a new session and the devices are opened afresh.</summary>
    public void ResumeMidiInputs()
    {
        MidiInputRuntime.ResetSession();
        RefreshDeviceList();
    }

    /// <summary>Moves MIDI onto the API the settings now pick: the MIDI session is dropped and the API probed again.</summary>
    public void SwitchMidiApi()
    {
        MidiVirtualController.RestartService("api switch", false);
        ResumeMidiInputs();
    }

    /// <summary>
    /// Shows the MIDI runtime and API on the view models (the Settings page's MIDI card, the
    /// Dashboard, the add and type popups, the pads); a switch an install left pending runs in the
    /// background. Returns whether MIDI is available.
    /// </summary>
    public bool RefreshMidiStatus()
    {
        bool midiAvailable = false;
        try
        {
            bool runtimeInstalled = DriverInstaller.IsMidiRuntimeInstalled();

            // Pending API switch (e.g. after install / uninstall): run it off the UI thread.
            if (MidiRuntimeSwitch.TakePendingSwitch(runtimeInstalled,
                MidiVirtualController.ActiveApi,
                MidiVirtualController.IsHeldForUninstall))
            {
                // The switch runs in the background, so the API values read below may still show
                // the previous API until a later refresh.
                _ = System.Threading.Tasks.Task.Run(() =>
                    SwitchMidiApi());
            }

            var (midiApiKind, apiErrPending) = MidiApiSelection.ForCard(
                MidiApiSelection.PredictForUi(runtimeInstalled),
                MidiVirtualController.ActiveApi,
                MidiVirtualController.ProbeFailed,
                MidiVirtualController.IsSuppressedForUninstall);

            _viewModel.Settings.MidiNotRunningReason = MidiVirtualController.NotRunningReason;
            _viewModel.Settings.MidiInBoxFailure = MidiVirtualController.InBoxActivationFailure;
            _viewModel.Settings.MidiUninstallerRunning = MidiRuntimeSwitch.UninstallerRunning;

            _viewModel.Settings.IsMidiRuntimeInstalled = runtimeInstalled;
            _viewModel.Settings.MidiRuntimeVersion = runtimeInstalled
                ? (DriverInstaller.GetMidiRuntimeVersion() ?? string.Empty)
                : string.Empty;
            _viewModel.Settings.CanInstallMidiRuntime =
                MidiApiSelection.CanOfferRuntimeInstall(runtimeInstalled);

            _viewModel.Settings.MidiApiNotStarted = apiErrPending;
            _viewModel.Settings.ActiveMidiApi = midiApiKind;
            midiAvailable = midiApiKind != MidiApiKind.None;
            _viewModel.Dashboard.IsMidiAvailable = midiAvailable;
            SetPadsLegacyMidi(midiApiKind == MidiApiKind.Legacy);
        }
        catch
        {
            // Only the availability fields are reset here. The runtime-installed flag, version and
            // reasons keep their last values when a probe throws.
            midiAvailable = false;
            _viewModel.Settings.MidiApiNotStarted = false;
            _viewModel.Settings.CanInstallMidiRuntime = false;
            _viewModel.Settings.ActiveMidiApi = MidiApiKind.None;
            _viewModel.Dashboard.IsMidiAvailable = false;
            SetPadsLegacyMidi(false);
        }
        _viewModel.Settings.IsMidiAvailable = midiAvailable;
        return midiAvailable;
    }

    /// <summary>
    /// Turns legacy MIDI mode on (<paramref name="legacy"/> true) or off for
    /// every pad slot.
    /// </summary>
    private void SetPadsLegacyMidi(bool legacy)
    {
        foreach (var vm in _viewModel.Pads)
            vm.IsLegacyMidi = legacy;
    }

    /// <summary>The bass detector runs while the engine does and some slot device's settings turn audio lighting or (as the engine found) audio rumble on.</summary>
    public void SyncAudioBassDetector() =>
        AudioBassDetector.Sync(_engine is { } engine && (engine.AudioRumbleWanted
            || (SettingsManager.Settings.DeviceSlotConfigs ?? []).Any(c => c?.AudioLightbarEnabled == true)));

    /// <summary>The slots' guide-button LEDs follow their settings: no file shows the LED report, so nothing is sent here.</summary>
    public void ApplyGuideLeds()
    {
    }

    // ----- Assign offer -----

    private HashSet<Guid>? _knownDevices;
    private readonly HashSet<Guid> _dismissedOffers = new();
    private Guid? _pendingOffer;

    /// <summary>
    /// A device listed for the first time (not among the saved devices the first sync finds) becomes
    /// the pending offer when the settings offer new devices, and is offered at once if a pad page shows.
    /// </summary>
    private void NoteNewDevices(List<UserDevice> devices)
    {
        if (_knownDevices == null) { _knownDevices = devices.Select(d => d.InstanceGuid).ToHashSet(); return; }
        bool arrived = false;
        foreach (var device in devices)
            if (_knownDevices.Add(device.InstanceGuid) && _viewModel.Settings.AssignOfferNewDevice)
                (_pendingOffer, arrived) = (device.InstanceGuid, true);
        if (arrived) ReEvaluateAssignOffersForNav();
    }

    private void OnAssignOfferDismissed(object? sender, Guid device)
    {
        _dismissedOffers.Add(device);
        if (_pendingOffer == device) _pendingOffer = null;
    }

    /// <summary>
    /// The shown pad page offers a device that is online, on no created slot and not dismissed: the
    /// pending new device, else, when the settings offer an empty slot one and the slot has no device,
    /// the first such device. The other pages offer none; a pending offer waits for the next pad page.
    /// </summary>
    public void ReEvaluateAssignOffersForNav()
    {
        HashSet<Guid> onSlots;
        lock (SettingsManager.UserSettings.SyncRoot)
            onSlots = SettingsManager.UserSettings.Items.Where(SettingsManager.OnCreatedSlot).Select(u => u.InstanceGuid).ToHashSet();
        List<UserDevice> free;
        lock (SettingsManager.UserDevices.SyncRoot)
            free = SettingsManager.UserDevices.Items.Where(d => d is { IsOnline: true } && !onSlots.Contains(d.InstanceGuid)
                && !_dismissedOffers.Contains(d.InstanceGuid)).ToList();
        var pad = _viewModel.SelectedPad;
        var offer = free.FirstOrDefault(d => d.InstanceGuid == _pendingOffer);
        if (offer == null && pad != null && _viewModel.Settings.AssignOfferEmptySlot && pad.MappedDevices.Count == 0)
            offer = free.FirstOrDefault();
        foreach (var other in _viewModel.Pads)
            if (other != pad) other.AssignOfferDeviceGuid = null;
        if (pad == null) return;
        pad.AssignOfferText = offer == null ? null : string.Format(PadForge.Resources.Strings.Strings.Instance.Pad_AssignOffer_Format, offer.ResolvedName);
        pad.AssignOfferDeviceGuid = offer?.InstanceGuid;
    }

    /// <summary>The identity-protection display starts from the settings (nothing to seed here).</summary>
    public void SeedIdentityProtectionDisplay()
    {
    }
}
