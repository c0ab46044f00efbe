using System.Xml.Serialization;

namespace PadForge.Engine.Data;

/// <summary>
/// One entry of a pad setting's extra mapping lists (raw, MIDI, keyboard/mouse, VR): the output
/// key and the input descriptor bound to it.
/// </summary>
public class RawMappingEntry
{
    [XmlAttribute] public string Key { get; set; } = "";
    [XmlAttribute] public string Value { get; set; } = "";

    public RawMappingEntry() { }

    public RawMappingEntry(string key, string value)
    {
        Key = key;
        Value = value;
    }
}

/// <summary>
/// A layer's mouse gesture settings within a pad setting.
/// </summary>
public class MouseGestureLayerSettings
{
    /// <summary>The layer; empty for the base layer.</summary>
    [XmlAttribute] public string LayerMask { get; set; } = "";
    public PadForge.Engine.Mouse.MouseGestureSettings Settings { get; set; } = new();
}

/// <summary>
/// A calibration preset of one physical device model, applied to every device of that model:
/// pad-setting names and their values.
/// </summary>
public class DeviceTuning
{
    /// <summary>The device model, as its product GUID.</summary>
    [XmlAttribute] public System.Guid ProductGuid { get; set; }
    [XmlAttribute] public string Name { get; set; } = "";
    [XmlArray("Values"), XmlArrayItem("Value")]
    public RawMappingEntry[] Values { get; set; } = System.Array.Empty<RawMappingEntry>();
}
