using System.Xml.Serialization;

namespace PadForge.ViewModels;

/// <summary>The saved form of one screen overlay (<see cref="ScreenOverlayItem"/>).</summary>
public class ScreenOverlayData
{
    [XmlAttribute] public int Number { get; set; }
    [XmlAttribute] public bool Enabled { get; set; }
    [XmlAttribute] public double Opacity { get; set; } = ScreenOverlayItem.DefaultOpacity;
    [XmlAttribute] public int Monitor { get; set; }
    [XmlAttribute] public double Left { get; set; } = -100000d;
    [XmlAttribute] public double Top { get; set; } = -100000d;
    [XmlAttribute] public double Width { get; set; } = ScreenOverlayItem.DefaultWidth;
    [XmlAttribute] public double Height { get; set; } = ScreenOverlayItem.DefaultHeight;
    /// <summary>The screen-library folder the overlay shows; empty when none was picked.</summary>
    [XmlAttribute] public string ScreenFolder { get; set; } = string.Empty;
}
