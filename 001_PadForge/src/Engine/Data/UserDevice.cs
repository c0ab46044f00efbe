using System;
using System.Xml.Serialization;

namespace PadForge.Engine.Data;

/// <summary>
/// One physical input device PadForge has seen: its identity, which is saved, and whether it is
/// attached now, which is not.
/// </summary>
public class UserDevice
{
    /// <summary>This device, stable across reconnects.</summary>
    [XmlAttribute] public Guid InstanceGuid { get; set; }
    [XmlAttribute] public string InstanceName { get; set; } = "";
    /// <summary>The device model.</summary>
    [XmlAttribute] public Guid ProductGuid { get; set; }
    [XmlAttribute] public string ProductName { get; set; } = "";
    [XmlAttribute] public ushort VendorId { get; set; }
    [XmlAttribute] public ushort ProdId { get; set; }
    [XmlAttribute] public string DevicePath { get; set; } = "";
    [XmlAttribute] public string SerialNumber { get; set; } = "";

    /// <summary>The device's resolved capability type (the input layer's device type number).</summary>
    [XmlAttribute] public int CapType { get; set; }
    [XmlAttribute] public bool HasGyro { get; set; }
    /// <summary>Whether the device reads voice phrases as buttons.</summary>
    [XmlAttribute] public bool HasVoicePhrases { get; set; }

    /// <summary>Whether the device is hidden from other programs while PadForge runs.</summary>
    [XmlAttribute] public bool HidHideEnabled { get; set; }
    /// <summary>The Falcon's measured reach, as the Falcon code formats it; empty when not calibrated.</summary>
    [XmlAttribute] public string FalconCalibration { get; set; } = "";
    /// <summary>A touchpad taken over for PadForge whose keep-or-give-back answer is still owed.</summary>
    [XmlAttribute] public bool TouchpadKeepPending { get; set; }

    /// <summary>Whether the device is attached now; never saved.</summary>
    [XmlIgnore] public bool IsOnline { get; set; }

    /// <summary>The attached device's axes, buttons and hats; null while it is not attached.</summary>
    [XmlIgnore] public DeviceObjectItem[]? DeviceObjects { get; set; }

    /// <summary>The attached device's latest reading; null while it is not attached.</summary>
    [XmlIgnore] public CustomInputState? InputState { get; set; }

    /// <summary>The name to show: the instance name, else the product name, else the GUID.</summary>
    [XmlIgnore]
    public string ResolvedName =>
        !string.IsNullOrEmpty(InstanceName) ? InstanceName
        : !string.IsNullOrEmpty(ProductName) ? ProductName
        : InstanceGuid.ToString();
}
