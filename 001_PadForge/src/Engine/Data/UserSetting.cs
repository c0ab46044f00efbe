using System;
using System.Xml.Serialization;

namespace PadForge.Engine.Data;

/// <summary>
/// One device's assignment: the slot it feeds and the pad setting it uses there. The setting
/// itself is stored once among the file's pad settings and found by its checksum.
/// </summary>
public class UserSetting
{
    [XmlAttribute] public Guid InstanceGuid { get; set; }
    [XmlAttribute] public Guid ProductGuid { get; set; }
    /// <summary>The slot (0-based) the device feeds; -1 for none.</summary>
    [XmlAttribute] public int MapTo { get; set; } = -1;
    /// <summary>Checksum of the pad setting this device uses.</summary>
    [XmlAttribute] public Guid PadSettingChecksum { get; set; }

    private PadSetting? _padSetting;

    /// <summary>The pad setting this device uses; null until one is set or loaded.</summary>
    public PadSetting? GetPadSetting() => _padSetting;

    /// <summary>Uses the given setting; the stored checksum follows it.</summary>
    public void SetPadSetting(PadSetting? setting)
    {
        _padSetting = setting;
        if (setting != null) PadSettingChecksum = setting.PadSettingChecksum;
    }
}
