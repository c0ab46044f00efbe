using PadForge.Common.Input.Peripherals;
using System.Xml.Serialization;

namespace PadForge.Common.Input;

/// <summary>
/// A user-managed serial-controller record as stored in the settings.
/// </summary>
public sealed class SerialControllerEntry
{
    /// <summary>The port this record refers to.</summary>
    [XmlAttribute] public string? Port { get; set; }

    /// <summary>Friendly serial-port name, e.g. "COM4".</summary>
    [XmlAttribute] public string? PortName { get; set; }

    /// <summary>Controller protocol key.</summary>
    [XmlAttribute] public string? Protocol { get; set; }

    // Display-only, not serialized.

    /// <summary>The controller name for the key from
    /// <see cref="SerialControllers.NameOf"/>, or the raw key when it names none.</summary>
    [XmlIgnore] public string? ControllerName => SerialControllers.NameOf(Protocol) ?? Protocol;

    /// <summary>"Controller (COMn)" for the list.</summary>
    [XmlIgnore] public string Display => ControllerName + " (" + PortName + ")";
}
