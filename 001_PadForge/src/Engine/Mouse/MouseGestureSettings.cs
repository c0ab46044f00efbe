using System.Xml.Serialization;

namespace PadForge.Engine.Mouse;

/// <summary>
/// Mouse gestures of one device on one layer: which buttons draw a gesture, the input that
/// engages drawing, and the flick and cooldown limits.
/// </summary>
public class MouseGestureSettings
{
    [XmlAttribute] public bool Enabled { get; set; }
    /// <summary>The mouse buttons that draw a gesture, as the pad page names them.</summary>
    [XmlAttribute] public string Buttons { get; set; } = "";
    /// <summary>A custom input that engages drawing; empty for the buttons above.</summary>
    [XmlAttribute] public string CustomEngageButton { get; set; } = "";
    /// <summary>The device of <see cref="CustomEngageButton"/>; empty for the gesture's device.</summary>
    [XmlAttribute] public string CustomEngageDeviceGuid { get; set; } = "";
    [XmlAttribute] public int FlickThreshold { get; set; }
    [XmlAttribute] public int CooldownMs { get; set; }

    public MouseGestureSettings Clone() => (MouseGestureSettings)MemberwiseClone();
}
