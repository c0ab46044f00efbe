using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using PadForge.ViewModels;
using PadForge.Engine;
using PadForge.Engine.Data;

namespace PadForge.Services;

/// <summary>
/// A saved controller profile: the slots it creates and their types, their mapping sets, the
/// devices it assigns and their pad settings, its macros, and the programs that switch to it.
/// </summary>
public class ProfileData
{
    [XmlAttribute] public string Id { get; set; } = Guid.NewGuid().ToString("N");
    [XmlAttribute] public string Name { get; set; } = "";
    /// <summary>Pipe-separated executable names that switch to this profile.</summary>
    [XmlAttribute] public string ExecutableNames { get; set; } = "";
    [XmlAttribute] public bool EnableDsuMotionServer { get; set; }
    /// <summary>The keyboard-screen picture shown while this profile is active.</summary>
    [XmlAttribute] public string KeyboardScreenPicture { get; set; } = "";
    /// <summary>The Dreamcast VMU picture shown while this profile is active.</summary>
    [XmlAttribute] public string DreamcastPicture { get; set; } = "";
    /// <summary>The engine's poll interval in milliseconds while this profile is active; 0 keeps the app's.</summary>
    [XmlAttribute] public int PollingOverrideMs { get; set; }

    // Slot topology, one entry per slot.
    public bool[]? SlotCreated { get; set; }
    public bool[]? SlotEnabled { get; set; }
    /// <summary>Each slot's <see cref="VirtualControllerType"/>, as its number.</summary>
    public int[]? SlotControllerTypes { get; set; }
    public string[]? SlotProfileIds { get; set; }
    public string[]? SlotModel3DAppearances { get; set; }

    [XmlArray("SlotMappingSets"), XmlArrayItem("MappingSet")]
    public MappingSet[]? SlotMappingSets { get; set; }

    [XmlArray("Entries"), XmlArrayItem("Entry")]
    public ProfileEntry[]? Entries { get; set; }

    [XmlArray("PadSettings"), XmlArrayItem("PadSetting")]
    public PadSetting[]? PadSettings { get; set; }

    [XmlArray("Macros"), XmlArrayItem("Macro")]
    public MacroData[]? Macros { get; set; }

    [XmlArray("DeviceSlotConfigs"), XmlArrayItem("DeviceSlotConfig")]
    public DeviceSlotConfigData[]? DeviceSlotConfigs { get; set; }

    [XmlArray("KbmSlotConfigs"), XmlArrayItem("KbmSlotConfig")]
    public KbmSlotConfigData[]? KbmSlotConfigs { get; set; }

    [XmlArray("MidiSlotConfigs"), XmlArrayItem("MidiSlotConfig")]
    public MidiSlotConfigData[]? MidiSlotConfigs { get; set; }

    private static readonly XmlSerializer s_serializer = new(typeof(ProfileData));

    /// <summary>Writes the profile as XML, the way the settings file keeps it (an exported profile).</summary>
    public void WriteFile(string path)
    {
        using var stream = File.Create(path);
        s_serializer.Serialize(stream, this);
    }

    /// <summary>Reads a profile written by <see cref="WriteFile"/>; throws when the file holds none.</summary>
    public static ProfileData ReadFile(string path)
    {
        using var stream = File.OpenRead(path);
        using var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
        return (ProfileData?)s_serializer.Deserialize(reader) ?? throw new InvalidOperationException("The file holds no profile.");
    }

    /// <summary>A copy that shares nothing with this profile, made through the XML it is kept in.</summary>
    public ProfileData Clone()
    {
        using var text = new StringWriter();
        s_serializer.Serialize(text, this);
        using var reader = new StringReader(text.ToString());
        return (ProfileData)s_serializer.Deserialize(reader)!;
    }

    /// <summary>
    /// Brings a profile read from an older file to the current schema: see
    /// <see cref="SlotTopology.Migrate"/>.
    /// </summary>
    public void MigrateLegacySchema()
    {
        var created = SlotCreated;
        var enabled = SlotEnabled;
        var types = SlotControllerTypes;
        var ids = SlotProfileIds;
        SlotTopology.Migrate(ref created, ref enabled, ref types, ref ids);
        SlotCreated = created;
        SlotEnabled = enabled;
        SlotControllerTypes = types;
        SlotProfileIds = ids;
    }
}

/// <summary>
/// One device a profile assigns: to which slot, with which of the profile's pad settings.
/// </summary>
public class ProfileEntry
{
    [XmlAttribute] public Guid InstanceGuid { get; set; }
    [XmlAttribute] public Guid ProductGuid { get; set; }
    [XmlAttribute] public int MapTo { get; set; } = -1;
    [XmlAttribute] public Guid PadSettingChecksum { get; set; }
}

/// <summary>
/// The per-slot arrays the settings file and profiles keep side by side, and how an older file's
/// arrays are brought to the current schema.
/// </summary>
public static class SlotTopology
{
    /// <summary>The number of slots.</summary>
    public const int MaxSlots = 16;

    /// <summary>
    /// Older files kept fewer slots and numbered controller types that no longer exist. Short
    /// arrays are padded to <see cref="MaxSlots"/> (new slots not created, enabled, Xbox, no
    /// profile id), and a type number that names no <see cref="VirtualControllerType"/> is
    /// coerced to Xbox with its profile id cleared, since that id belonged to the old type.
    /// Arrays that are absent stay absent.
    /// </summary>
    public static void Migrate(ref bool[]? created, ref bool[]? enabled, ref int[]? types, ref string[]? profileIds)
    {
        if (created != null && created.Length < MaxSlots) Array.Resize(ref created, MaxSlots);
        if (enabled != null && enabled.Length < MaxSlots)
        {
            int old = enabled.Length;
            Array.Resize(ref enabled, MaxSlots);
            for (int i = old; i < MaxSlots; i++) enabled[i] = true;
        }
        if (profileIds != null && profileIds.Length < MaxSlots) Array.Resize(ref profileIds, MaxSlots);
        if (types == null) return;
        if (types.Length < MaxSlots) Array.Resize(ref types, MaxSlots);
        for (int i = 0; i < types.Length; i++)
        {
            if (Enum.IsDefined(typeof(VirtualControllerType), types[i])) continue;
            types[i] = (int)VirtualControllerType.Xbox;
            if (profileIds != null && i < profileIds.Length) profileIds[i] = null!;
        }
    }
}
