using System.Xml.Serialization;

namespace PadForge.ViewModels;

public class KbmSlotConfigData
{
    [XmlAttribute]
    public int SlotIndex { get; set; }

    [XmlAttribute]
    public string Surfaces { get; set; } = "Both";

    [XmlAttribute]
    public string SocdMode { get; set; } = "Off";

    /// <summary>
    /// Pairs are split by '|', and each pair is two numbers joined by ':'.
    /// </summary>
    [XmlAttribute]
    public string SocdPairs { get; set; } = "87:83|65:68|38:40|37:39";

    /// <summary>
    /// XmlSerializer finds this method by name; an empty device omits the attribute.
    /// </summary>
    public bool ShouldSerializeKeyboardDevice() => !string.IsNullOrEmpty(KeyboardDevice);

    [XmlAttribute]
    public string KeyboardDevice { get; set; } = "";

    public bool ShouldSerializeMouseDevice() => !string.IsNullOrEmpty(MouseDevice);

    [XmlAttribute]
    public string MouseDevice { get; set; } = "";
}
