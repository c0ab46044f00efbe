using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Services;

namespace PadForge.Common.Input;

/// <summary>
/// The loaded settings, shared by the engine and the UI: the device roster, the devices'
/// assignments, the slot topology and mapping sets, and the profiles. The settings service fills
/// it from the settings file and writes it back. Readers of the roster and the assignments lock
/// their <c>SyncRoot</c>.
/// </summary>
public static partial class SettingsManager
{
    /// <summary>The number of slots.</summary>
    public const int MaxSlots = SlotTopology.MaxSlots;

    /// <summary>Every device PadForge has seen.</summary>
    public static DeviceCollection UserDevices { get; } = new();

    /// <summary>Every device-to-slot assignment with its pad setting.</summary>
    public static SettingsCollection UserSettings { get; } = new();

    /// <summary>The app-wide settings of the loaded file.</summary>
    public static AppSettingsData Settings { get; set; } = new();

    /// <summary>Saved profiles.</summary>
    public static List<ProfileData> Profiles { get; set; } = new();

    /// <summary>The loaded profile's id; null while the default settings are in use.</summary>
    public static string? ActiveProfileId { get; set; }

    /// <summary>The default settings as a profile, taken while a profile is loaded so they can be restored.</summary>
    public static ProfileData? PendingDefaultSnapshot { get; set; }

    /// <summary>Per-device-model calibration presets.</summary>
    public static List<DeviceTuning> DeviceTunings { get; set; } = new();

    /// <summary>Macros of the default settings, every slot's together.</summary>
    public static List<MacroData> Macros { get; set; } = new();

    // ----- Slot topology -----

    public static bool[] SlotCreated { get; } = new bool[MaxSlots];
    public static bool[] SlotEnabled { get; } = Enumerable.Repeat(true, MaxSlots).ToArray();
    public static VirtualControllerType[] SlotControllerTypes { get; } = new VirtualControllerType[MaxSlots];
    public static string?[] SlotProfileIds { get; } = new string?[MaxSlots];

    /// <summary>Each slot's mapping set; null for a slot without one.</summary>
    public static MappingSet[] SlotMappingSets { get; set; } = new MappingSet[MaxSlots];

    /// <summary>The order slots are shown and numbered in.</summary>
    public static SlotOrderTable SlotOrders { get; } = new();

    /// <summary>Raised when something a device's profile resolves through changes.</summary>
    public static EventHandler? DeviceProfileChanged;

    // ----- Look-ups -----

    /// <summary>The roster's device with this instance, or null.</summary>
    public static UserDevice? FindDeviceByInstanceGuid(Guid instanceGuid)
    {
        lock (UserDevices.SyncRoot)
            return UserDevices.Items.FirstOrDefault(d => d != null && d.InstanceGuid == instanceGuid);
    }

    /// <summary>The device's assignment to this slot, or null.</summary>
    public static UserSetting? FindSettingByInstanceGuidAndSlot(Guid instanceGuid, int slot)
    {
        lock (UserSettings.SyncRoot)
            return UserSettings.Items.FirstOrDefault(s => s != null && s.InstanceGuid == instanceGuid && s.MapTo == slot);
    }

    /// <summary>Whether the setting assigns its device to a created slot.</summary>
    public static bool OnCreatedSlot([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] UserSetting? setting) =>
        setting is { MapTo: >= 0 } && setting.MapTo < MaxSlots && SlotCreated[setting.MapTo];

    /// <summary>Whether a created slot has this type.</summary>
    public static bool HasCreatedSlotOfType(VirtualControllerType type)
    {
        for (int i = 0; i < MaxSlots; i++)
            if (SlotCreated[i] && SlotControllerTypes[i] == type) return true;
        return false;
    }

    /// <summary>
    /// Whether the slot may take the type. Only one VR controller can exist, so a VR type is
    /// refused when another created slot is VR already; every other type is allowed.
    /// </summary>
    public static bool CanSlotTakeType(VirtualControllerType type, Func<int, VirtualControllerType> typeOf, int padIndex)
    {
        if (type != VirtualControllerType.VR) return true;
        for (int i = 0; i < MaxSlots; i++)
            if (i != padIndex && SlotCreated[i] && typeOf(i) == VirtualControllerType.VR) return false;
        return true;
    }

    /// <summary>How long, in seconds, a gyro calibration measures the resting device.</summary>
    public static double GyroCalibrationPeriod { get; set; } = 4.0;

    /// <summary>
    /// A keyboard-map path in the form the settings store it: relative to the program's folder
    /// when it lies inside it, else the full path.
    /// </summary>
    public static string MakeKeyboardMapStoredPath(string path)
    {
        var full = System.IO.Path.GetFullPath(path);
        var relative = System.IO.Path.GetRelativePath(AppContext.BaseDirectory, full);
        return relative.StartsWith("..", StringComparison.Ordinal) || System.IO.Path.IsPathRooted(relative) ? full : relative;
    }

    /// <summary>
    /// Resolves a stored keyboard-map path (see <see cref="MakeKeyboardMapStoredPath"/>) to its
    /// folder and the first file in it matching <paramref name="fileFilter"/>; false when the
    /// path is blank, the folder is gone or no file matches.
    /// </summary>
    public static bool TryResolveKeyboardMap(string? storedPath, string fileFilter, out string folder, out string? file)
    {
        folder = string.Empty;
        file = null;
        if (string.IsNullOrWhiteSpace(storedPath)) return false;
        var full = System.IO.Path.GetFullPath(storedPath, AppContext.BaseDirectory);
        var dir = System.IO.Directory.Exists(full) ? full : System.IO.Path.GetDirectoryName(full);
        if (string.IsNullOrEmpty(dir) || !System.IO.Directory.Exists(dir)) return false;
        file = System.IO.File.Exists(full) ? full : System.IO.Directory.EnumerateFiles(dir, fileFilter).FirstOrDefault();
        if (file == null) return false;
        folder = dir;
        return true;
    }

    /// <summary>
    /// The name itself when no profile has it, else the name with the lowest free " (n)" suffix.
    /// A blank name counts as "Profile".
    /// </summary>
    public static string UniqueProfileName(string? name)
    {
        string baseName = string.IsNullOrWhiteSpace(name) ? "Profile" : name.Trim();
        bool Taken(string n) => Profiles.Any(p => p != null && string.Equals(p.Name, n, StringComparison.OrdinalIgnoreCase));
        if (!Taken(baseName)) return baseName;
        for (int i = 2; ; i++)
        {
            string candidate = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", baseName, i);
            if (!Taken(candidate)) return candidate;
        }
    }

    /// <summary>Empties every collection and resets the slots, as before the first load.</summary>
    public static void Clear()
    {
        lock (UserDevices.SyncRoot) UserDevices.Items.Clear();
        lock (UserSettings.SyncRoot) UserSettings.Items.Clear();
        Settings = new AppSettingsData();
        Profiles = new List<ProfileData>();
        ActiveProfileId = null;
        PendingDefaultSnapshot = null;
        DeviceTunings = new List<DeviceTuning>();
        Macros = new List<MacroData>();
        for (int i = 0; i < MaxSlots; i++)
        {
            SlotCreated[i] = false;
            SlotEnabled[i] = true;
            SlotControllerTypes[i] = VirtualControllerType.Xbox;
            SlotProfileIds[i] = null;
        }
        SlotMappingSets = new MappingSet[MaxSlots];
        SlotOrders.Clear();
    }
}

/// <summary>The device roster: lock <see cref="SyncRoot"/> around any use of <see cref="Items"/>.</summary>
public sealed class DeviceCollection
{
    public object SyncRoot { get; } = new();
    public List<UserDevice> Items { get; } = new();
}

/// <summary>The assignments: lock <see cref="SyncRoot"/> around any use of <see cref="Items"/>.</summary>
public sealed class SettingsCollection
{
    public object SyncRoot { get; } = new();
    public List<UserSetting> Items { get; } = new();
}

/// <summary>
/// The order slots are shown and numbered in: per controller type, that type's slots in order.
/// Slots are numbered across the groups in <see cref="VirtualControllerGroups.InOrder"/>.
/// </summary>
public sealed class SlotOrderTable
{
    private readonly Dictionary<VirtualControllerType, List<int>> _orders = new();

    /// <summary>The type's slots in order; the live list, so callers can reorder it.</summary>
    public List<int> GetOrderFor(VirtualControllerType type)
    {
        if (!_orders.TryGetValue(type, out var order))
            _orders[type] = order = new List<int>();
        return order;
    }

    /// <summary>
    /// The slot's 1-based number across every group's created slots, or 0 when the slot is in
    /// no group's order or not created.
    /// </summary>
    public int GetGlobalSlotNumber(int slot)
    {
        int number = 0;
        foreach (var type in VirtualControllerGroups.InOrder)
            foreach (int index in GetOrderFor(type))
            {
                if (index < 0 || index >= SettingsManager.MaxSlots || !SettingsManager.SlotCreated[index]) continue;
                number++;
                if (index == slot) return number;
            }
        return 0;
    }

    /// <summary>Moves the slot to the tail of its type's order, out of any other.</summary>
    public void Place(int slot, VirtualControllerType type)
    {
        Remove(slot);
        GetOrderFor(type).Add(slot);
    }

    /// <summary>Takes the slot out of every order.</summary>
    public void Remove(int slot)
    {
        foreach (var order in _orders.Values) order.Remove(slot);
    }

    public void Clear() => _orders.Clear();

    /// <summary>Places each created slot that no order holds at the tail of its type's order, type by type.</summary>
    public void PlaceUnordered()
    {
        foreach (var type in VirtualControllerGroups.InOrder)
            for (int i = 0; i < SettingsManager.MaxSlots; i++)
                if (SettingsManager.SlotCreated[i] && SettingsManager.SlotControllerTypes[i] == type && !_orders.Values.Any(o => o.Contains(i)))
                    Place(i, type);
    }

    /// <summary>The stored form: one entry per type with slots.</summary>
    public SlotOrderData[] ToData() => _orders
        .Where(p => p.Value.Count > 0)
        .OrderBy(p => (int)p.Key)
        .Select(p => new SlotOrderData { Type = p.Key, Slots = string.Join(",", p.Value) })
        .ToArray();

    /// <summary>Replaces the orders with stored ones; entries that are not numbers are skipped.</summary>
    public void Load(IEnumerable<SlotOrderData>? data)
    {
        _orders.Clear();
        if (data == null) return;
        foreach (var entry in data)
        {
            if (entry == null) continue;
            var order = GetOrderFor(entry.Type);
            foreach (var part in (entry.Slots ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                if (int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out int slot) && !order.Contains(slot))
                    order.Add(slot);
        }
    }
}
