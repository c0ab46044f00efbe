using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using PadForge.Common.Input;
using PadForge.Common.Input.Peripherals;
using PadForge.Common.Input.Twitch;
using PadForge.Engine;
using PadForge.Engine.Common.Mapping;
using PadForge.Engine.Data;
using PadForge.Resources.Strings;
using PadForge.ViewModels;

namespace PadForge.Services;

/// <summary>How the last load of the settings file went.</summary>
public enum SettingsLoadOutcome
{
    /// <summary>The file was read.</summary>
    Loaded,
    /// <summary>There was no file; the defaults are in use.</summary>
    Missing,
    /// <summary>The file could not be read; the defaults are in use and the file was kept aside.</summary>
    Corrupt,
}

/// <summary>
/// Loads and saves the settings file (XML, root <c>PadForgeSettings</c>, see
/// <see cref="SettingsFileData"/>) into and out of <see cref="SettingsManager"/>, and auto-saves a
/// short while after the last change is marked.
/// </summary>
/// <remarks>
/// The view models' share of the file is copied by the partial methods
/// <see cref="ApplyToViewModels"/> (after a load or reset) and <see cref="CollectFromViewModels"/>
/// (before a save). Timer callbacks run on the synchronization context the service was created
/// on, so on the UI thread in the app.
/// </remarks>
public partial class SettingsService : IDisposable
{
    /// <summary>The settings file's name.</summary>
    public const string SettingsFileName = "PadForge.xml";

    /// <summary>An environment variable that, when set, names the settings file to use instead.</summary>
    public const string SettingsFileVariable = "PADFORGE_SETTINGS_FILE";

    /// <summary>
    /// Where the settings file lives by default: beside the program, like the program's other
    /// files, unless <see cref="SettingsFileVariable"/> names another file.
    /// </summary>
    public static string DefaultSettingsFilePath
    {
        get
        {
            var overridden = Environment.GetEnvironmentVariable(SettingsFileVariable);
            return !string.IsNullOrWhiteSpace(overridden)
                ? Path.GetFullPath(overridden)
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SettingsFileName);
        }
    }

    private static readonly XmlSerializer s_serializer = new(typeof(SettingsFileData));

    private readonly object _gate = new();
    private readonly SynchronizationContext? _context;
    private Timer? _autoSaveTimer;
    private bool _disposed;

    /// <summary>Uses the settings file at <paramref name="settingsFilePath"/>, or the default one.</summary>
    public SettingsService(string? settingsFilePath = null)
    {
        SettingsFilePath = string.IsNullOrWhiteSpace(settingsFilePath)
            ? DefaultSettingsFilePath
            : Path.GetFullPath(settingsFilePath);
        _context = SynchronizationContext.Current;
    }

    /// <summary>The full path of the settings file.</summary>
    public string SettingsFilePath { get; }

    /// <summary>Whether there are changes not saved yet.</summary>
    public bool IsDirty { get; private set; }

    /// <summary>How long after the last <see cref="MarkDirty"/> the auto-save runs.</summary>
    public TimeSpan AutoSaveDelay { get; set; } = TimeSpan.FromSeconds(2);

    /// <summary>How the last load went.</summary>
    public SettingsLoadOutcome LastLoadOutcome { get; private set; }

    /// <summary>
    /// What the user should know about the last load or save, for the status line: the defaults
    /// in use because the file was missing or unreadable, or a failed save; null when all went well.
    /// </summary>
    public string? LastMessage { get; private set; }

    /// <summary>Raised after an auto-save wrote the file.</summary>
    public event EventHandler? AutoSaved;

    /// <summary>Raised with <see cref="LastMessage"/> when a load falls back to the defaults or a save fails.</summary>
    public event EventHandler<string>? Message;

    // ----- Load -----

    /// <summary>Loads the settings file at start-up.</summary>
    public void Initialize() => Load();

    /// <summary>Loads the settings file again, dropping unsaved changes, and says so on the status line.</summary>
    public void Reload()
    {
        Load();
        if (LastMessage == null) Announce(Strings.Instance.Status_SettingsReloaded);
    }

    private void Load()
    {
        StopAutoSave();
        SettingsFileData? data = null;
        LastMessage = null;
        if (!File.Exists(SettingsFilePath))
        {
            LastLoadOutcome = SettingsLoadOutcome.Missing;
            Report(Strings.Instance.Status_NoSettingsFile);
        }
        else
        {
            try
            {
                data = Read(SettingsFilePath);
                LastLoadOutcome = SettingsLoadOutcome.Loaded;
            }
            catch (Exception ex) when (ex is InvalidOperationException or XmlException or IOException or UnauthorizedAccessException)
            {
                LastLoadOutcome = SettingsLoadOutcome.Corrupt;
                KeepAside(SettingsFilePath);
                Report(string.Format(Strings.Instance.Status_ErrorLoadingSettings_Format, Reason(ex)));
            }
        }

        data ??= new SettingsFileData();
        data.MigrateLegacySchema();
        Apply(data);
        ApplyToViewModels(data);
        IsDirty = false;
    }

    /// <summary>Reads a settings file; throws when it is not one.</summary>
    internal static SettingsFileData Read(string path)
    {
        using var stream = File.OpenRead(path);
        using var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
        return (SettingsFileData?)s_serializer.Deserialize(reader)
               ?? throw new InvalidOperationException("The file holds no settings.");
    }

    /// <summary>Copies an unreadable file beside itself so the next save does not destroy it.</summary>
    private static string? KeepAside(string path)
    {
        try
        {
            var kept = path + ".unreadable";
            File.Copy(path, kept, overwrite: true);
            return kept;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private static string Reason(Exception ex) => ex.InnerException?.Message ?? ex.Message;

    /// <summary>Fills <see cref="SettingsManager"/> from the file's data.</summary>
    private static void Apply(SettingsFileData data)
    {
        SettingsManager.Clear();

        lock (SettingsManager.UserDevices.SyncRoot)
            SettingsManager.UserDevices.Items.AddRange((data.Devices ?? Array.Empty<UserDevice>()).Where(d => d != null));

        // Settings point at their pad setting by checksum; a setting read without one gets it now.
        var padSettings = new Dictionary<Guid, PadSetting>();
        foreach (var ps in data.PadSettings ?? Array.Empty<PadSetting>())
        {
            if (ps == null) continue;
            if (ps.PadSettingChecksum == Guid.Empty) ps.UpdateChecksum();
            padSettings.TryAdd(ps.PadSettingChecksum, ps);
        }
        lock (SettingsManager.UserSettings.SyncRoot)
            foreach (var us in data.Settings ?? Array.Empty<UserSetting>())
            {
                if (us == null) continue;
                if (padSettings.TryGetValue(us.PadSettingChecksum, out var ps))
                    us.SetPadSetting(ps.CloneDeep());
                SettingsManager.UserSettings.Items.Add(us);
            }

        var app = data.AppSettings ?? new AppSettingsData();
        SettingsManager.Settings = app;
        for (int i = 0; i < SettingsManager.MaxSlots; i++)
        {
            SettingsManager.SlotCreated[i] = app.SlotCreated != null && i < app.SlotCreated.Length && app.SlotCreated[i];
            SettingsManager.SlotEnabled[i] = app.SlotEnabled == null || i >= app.SlotEnabled.Length || app.SlotEnabled[i];
            SettingsManager.SlotControllerTypes[i] = app.SlotControllerTypes != null && i < app.SlotControllerTypes.Length
                ? (VirtualControllerType)app.SlotControllerTypes[i] : VirtualControllerType.Xbox;
            SettingsManager.SlotProfileIds[i] = app.SlotProfileIds != null && i < app.SlotProfileIds.Length
                && !string.IsNullOrEmpty(app.SlotProfileIds[i]) ? app.SlotProfileIds[i] : null;
            SettingsManager.SlotMappingSets[i] = data.SlotMappingSets != null && i < data.SlotMappingSets.Length
                ? data.SlotMappingSets[i] : null!;
        }
        SettingsManager.SlotOrders.Load(app.SlotOrders);
        SettingsManager.SlotOrders.PlaceUnordered();
        SettingsManager.ActiveProfileId = string.IsNullOrEmpty(app.ActiveProfileId) ? null : app.ActiveProfileId;
        SettingsManager.PendingDefaultSnapshot = SettingsManager.ActiveProfileId == null ? null : data.PendingDefaultSnapshot;

        SettingsManager.Macros = (data.Macros ?? Array.Empty<MacroData>()).Where(m => m != null).ToList();
        SettingsManager.Profiles = (data.Profiles ?? Array.Empty<ProfileData>()).Where(p => p != null).ToList();
        SettingsManager.DeviceTunings = (data.DeviceTunings ?? Array.Empty<DeviceTuning>()).Where(t => t != null).ToList();
        LearnedKeyMaps.LoadRegistry((app.LearnedKeyMaps ?? []).Where(m => m != null).Select(m => (m.Product, m.Names)));
        KeyboardProfileBackups.LoadRegistry(app.KeyboardProfileBackups?.Where(b => b != null).Select(b => (b.Product, b.Profile, b.Contents)));
        // A file without the list loads the usual chat words.
        ChatCommandRegistry.LoadRegistry(app.ChatCommands?.Where(c => c != null).Select(c => (c.Word, c.Button)));
    }

    // ----- Save -----

    /// <summary>
    /// Writes the settings file. The file is written beside the old one and then replaces it, so
    /// a failed write leaves the old file whole. A failure is reported, not thrown, and the
    /// changes stay marked as unsaved; with <paramref name="announce"/> (the Settings page's Save)
    /// a save that went well is said on the status line.
    /// </summary>
    public void Save(bool announce = false)
    {
        StopAutoSave();
        // The mapping rows as the pad pages edited them go into the slots' sets first.
        PushUiExtraSourcesIntoSlotMappingSets();
        var data = Collect();
        CollectFromViewModels(data);
        // The lighting the devices showed before the program took them over, kept for their
        // hand-back; a device is painted only once its entry is saved.
        data.AppSettings!.KeyboardProfileBackups = KeyboardProfileBackups.SaveRegistry(out int backups)
            .Select(b => new KeyboardProfileBackupData { Product = b.Key, Profile = b.Profile, Contents = b.Contents }).ToArray();
        try
        {
            Write(SettingsFilePath, data);
            IsDirty = false;
            KeyboardProfileBackups.Persisted(backups);
            LastMessage = null;
            if (announce) Announce(string.Format(Strings.Instance.Status_SettingsSaved_Format, SettingsFilePath));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            Report(string.Format(Strings.Instance.Status_ErrorSavingSettings_Format, Reason(ex)));
        }
    }

    /// <summary>Writes a settings file through a temporary file in the same folder.</summary>
    internal static void Write(string path, SettingsFileData data)
    {
        var folder = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
        var temp = path + ".tmp";
        using (var stream = File.Create(temp))
        using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true }))
            s_serializer.Serialize(writer, data);
        File.Move(temp, path, overwrite: true);
    }

    /// <summary>The file's data from <see cref="SettingsManager"/>.</summary>
    private static SettingsFileData Collect()
    {
        var data = new SettingsFileData();

        lock (SettingsManager.UserDevices.SyncRoot)
            data.Devices = SettingsManager.UserDevices.Items.Where(d => d != null).ToArray();

        // Each setting's pending rows are flushed and its checksum brought up to date; settings
        // with the same content are stored once.
        var padSettings = new Dictionary<Guid, PadSetting>();
        lock (SettingsManager.UserSettings.SyncRoot)
        {
            data.Settings = SettingsManager.UserSettings.Items.Where(s => s != null).ToArray();
            foreach (var us in data.Settings)
            {
                var ps = us.GetPadSetting();
                if (ps == null) continue;
                ps.FlushRawMappings();
                ps.FlushMidiMappings();
                ps.FlushKbmMappings();
                ps.FlushVrMappings();
                ps.UpdateChecksum();
                us.PadSettingChecksum = ps.PadSettingChecksum;
                padSettings.TryAdd(ps.PadSettingChecksum, ps);
            }
        }
        data.PadSettings = padSettings.Values.ToArray();

        data.SlotMappingSets = SettingsManager.SlotMappingSets.ToArray();

        var app = SettingsManager.Settings ?? new AppSettingsData();
        app.SlotCreated = SettingsManager.SlotCreated.ToArray();
        app.SlotEnabled = SettingsManager.SlotEnabled.ToArray();
        app.SlotControllerTypes = SettingsManager.SlotControllerTypes.Select(t => (int)t).ToArray();
        app.SlotProfileIds = SettingsManager.SlotProfileIds.Select(id => id ?? "").ToArray();
        app.SlotOrders = SettingsManager.SlotOrders.ToData();
        app.ActiveProfileId = SettingsManager.ActiveProfileId;
        app.LearnedKeyMaps = LearnedKeyMaps.SaveRegistry().Select(m => new LearnedKeyMapData { Product = m.Name, Names = m.Data }).ToArray();
        app.ChatCommands = ChatCommandRegistry.SaveRegistry().Select(c => new ChatCommandData { Word = c.Word, Button = c.Button }).ToArray();
        data.AppSettings = app;

        data.Macros = SettingsManager.Macros.Where(m => m != null).ToArray();
        data.Profiles = SettingsManager.Profiles.Where(p => p != null).ToArray();
        data.PendingDefaultSnapshot = SettingsManager.ActiveProfileId == null ? null : SettingsManager.PendingDefaultSnapshot;
        data.DeviceTunings = SettingsManager.DeviceTunings.Where(t => t != null).ToArray();
        return data;
    }

    // ----- Reset -----

    /// <summary>Replaces every setting with the defaults and saves them, and says so on the status line.</summary>
    public void ResetToDefaults()
    {
        StopAutoSave();
        var data = new SettingsFileData();
        Apply(data);
        ApplyToViewModels(data);
        Save();
        if (LastMessage == null) Announce(Strings.Instance.Status_SettingsResetDefaults);
    }

    // ----- Auto-save -----

    /// <summary>
    /// Marks the settings as changed. The file is saved once <see cref="AutoSaveDelay"/> has
    /// passed without a further change, and then <see cref="AutoSaved"/> is raised.
    /// </summary>
    public void MarkDirty()
    {
        IsDirty = true;
        lock (_gate)
        {
            if (_disposed) return;
            _autoSaveTimer ??= new Timer(_ => OnAutoSaveDue());
            _autoSaveTimer.Change(AutoSaveDelay, Timeout.InfiniteTimeSpan);
        }
    }

    private void OnAutoSaveDue()
    {
        if (_context != null) _context.Post(_ => AutoSave(), null);
        else AutoSave();
    }

    private void AutoSave()
    {
        lock (_gate)
            if (_disposed) return;
        if (!IsDirty) return;
        Save();
        if (!IsDirty) AutoSaved?.Invoke(this, EventArgs.Empty);
    }

    private void StopAutoSave()
    {
        lock (_gate)
            _autoSaveTimer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
    }

    /// <summary>Stops the auto-save timer; unsaved changes stay unsaved.</summary>
    public void Dispose()
    {
        lock (_gate)
        {
            _disposed = true;
            _autoSaveTimer?.Dispose();
            _autoSaveTimer = null;
        }
        GC.SuppressFinalize(this);
    }

    private void Report(string message)
    {
        LastMessage = message;
        Message?.Invoke(this, message);
    }

    // ----- View-model seams -----

    /// <summary>Copies the loaded or reset data into the view models.</summary>
    partial void ApplyToViewModels(SettingsFileData data);

    /// <summary>Copies the view models' state into the data about to be saved.</summary>
    partial void CollectFromViewModels(SettingsFileData data);

    // ----- Helpers the pages call -----

    /// <summary>A descriptor without its legacy read flags (see <see cref="SourceCoercion"/>).</summary>
    public static string StripSourcePrefix(string descriptor)
        => SourceCoercion.StripLegacyPrefix(descriptor ?? "", out _, out _);

    /// <summary>
    /// Sets a pad setting's string property by name; a name that is no such property is ignored.
    /// </summary>
    public static void SetPadSettingProperty(PadSetting setting, string name, string? value)
    {
        if (setting == null || string.IsNullOrEmpty(name)) return;
        var property = typeof(PadSetting).GetProperty(name);
        if (property != null && property.PropertyType == typeof(string) && property.CanWrite)
            property.SetValue(setting, value);
    }

    /// <summary>
    /// Removes every source the predicate picks from the set's rows. A row that loses its last
    /// source goes too, unless it is a NoInherit row, whose emptiness is its meaning. Returns the
    /// number of sources removed.
    /// </summary>
    public static int RemoveSourcesFromSet(MappingSet set, Func<MappingSource, bool> remove)
    {
        if (set?.Rows == null) return 0;
        int removed = 0;
        for (int i = set.Rows.Count - 1; i >= 0; i--)
        {
            var row = set.Rows[i];
            if (row?.Sources == null) continue;
            int count = row.Sources.RemoveAll(s => s != null && remove(s));
            if (count == 0) continue;
            removed += count;
            if (row.Sources.Count == 0 && !row.NoInherit) set.Rows.RemoveAt(i);
        }
        return removed;
    }

    /// <summary>
    /// Sets a profile item's per-type slot counts from a profile's created slots and their types,
    /// then its topology label ("2 Xbox, 1 PlayStation"; empty without slots). A DualSense slot
    /// counts as PlayStation; a type number that names no type counts as Xbox.
    /// </summary>
    public static void UpdateTopologyCounts(ProfileListItem item, bool[]? created, int[]? types)
    {
        var counts = VirtualControllerGroups.InOrder.ToDictionary(t => t, _ => 0);
        for (int i = 0; created != null && i < created.Length; i++)
        {
            if (!created[i]) continue;
            var type = types != null && i < types.Length && Enum.IsDefined(typeof(VirtualControllerType), types[i])
                ? (VirtualControllerType)types[i] : VirtualControllerType.Xbox;
            if (type == VirtualControllerType.DualSense) type = VirtualControllerType.PlayStation;
            counts[type]++;
        }
        item.XboxCount = counts[VirtualControllerType.Xbox];
        item.PlayStationCount = counts[VirtualControllerType.PlayStation];
        item.NintendoCount = counts[VirtualControllerType.Nintendo];
        item.ExtendedCount = counts[VirtualControllerType.Extended];
        item.KbmCount = counts[VirtualControllerType.KeyboardMouse];
        item.MidiCount = counts[VirtualControllerType.MIDI];
        item.VrCount = counts[VirtualControllerType.VR];

        var s = Strings.Instance;
        string Name(VirtualControllerType t) => t switch
        {
            VirtualControllerType.Xbox => s.ControllerType_Xbox,
            VirtualControllerType.PlayStation => s.ControllerType_PlayStation,
            VirtualControllerType.Nintendo => s.ControllerType_Nintendo,
            VirtualControllerType.Extended => s.ControllerType_Extended,
            VirtualControllerType.KeyboardMouse => s.ControllerType_KeyboardMouse,
            VirtualControllerType.MIDI => s.ControllerType_MIDI,
            _ => s.ControllerType_VR,
        };
        item.TopologyLabel = string.Join(", ", VirtualControllerGroups.InOrder
            .Where(t => counts[t] > 0)
            .Select(t => string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}", counts[t], Name(t))));
    }

    /// <summary>The clipboard payload of copied macros.</summary>
    public sealed class MacroClipboardEnvelope
    {
        public string Format { get; set; } = MacroClipboardFormat;
        public MacroData[] Macros { get; set; } = Array.Empty<MacroData>();
    }

    private const string MacroClipboardFormat = "PadForge.Macros";

    /// <summary>The clipboard text of the given macros.</summary>
    public static string SerializeMacrosToClipboard(MacroData[] macros)
        => JsonSerializer.Serialize(new MacroClipboardEnvelope { Macros = macros ?? Array.Empty<MacroData>() });

    /// <summary>The macros of a clipboard text written by <see cref="SerializeMacrosToClipboard"/>, or null.</summary>
    public static MacroClipboardEnvelope? TryParseMacroClipboard(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        try
        {
            var envelope = JsonSerializer.Deserialize<MacroClipboardEnvelope>(text);
            if (envelope?.Format != MacroClipboardFormat || envelope.Macros == null) return null;
            envelope.Macros = envelope.Macros.Where(m => m != null).ToArray();
            return envelope;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
