using System.Xml.Serialization;

namespace PadForge.Engine.Data;

/// <summary>
/// The input that switches a slot to one shift layer, and how it does so.
/// </summary>
public class ShiftActivator
{
    /// <summary>The input, e.g. "Button 4"; empty for a passive layer only macros switch to.</summary>
    [XmlAttribute] public string Descriptor { get; set; } = "";
    [XmlAttribute] public string DeviceGuid { get; set; } = "";

    /// <summary>How the input engages the layer: "Hold", "Toggle", "Passive", …</summary>
    [XmlAttribute] public string Mode { get; set; } = "";

    /// <summary>The kind of input: empty for a button, "Axis" or "Chord".</summary>
    [XmlAttribute] public string Kind { get; set; } = "";

    /// <summary>The layer this activator switches to.</summary>
    [XmlAttribute] public string LayerMask { get; set; } = "";
    /// <summary>The layer's display name.</summary>
    [XmlAttribute] public string LayerName { get; set; } = "";
    /// <summary>The layer the activator must be on to work; empty for any.</summary>
    [XmlAttribute] public string HostLayerMask { get; set; } = "";
    /// <summary>Pipe-separated layers a cycling activator steps through.</summary>
    [XmlAttribute] public string CycleLayers { get; set; } = "";
    /// <summary>The input that steps a cycle backwards.</summary>
    [XmlAttribute] public string CyclePrevDescriptor { get; set; } = "";
    [XmlAttribute] public string CyclePrevDeviceGuid { get; set; } = "";

    /// <summary>Whether targets the layer leaves unmapped fall back to the base layer.</summary>
    [XmlAttribute] public bool InheritUnmapped { get; set; } = true;

    // Gates that must be held with the input.
    [XmlAttribute] public string GateDescriptor { get; set; } = "";
    [XmlAttribute] public string Gate2Descriptor { get; set; } = "";

    // Chord: a second input pressed with the first.
    [XmlAttribute] public string ChordSecondDescriptor { get; set; } = "";
    [XmlAttribute] public string ChordSecondDeviceGuid { get; set; } = "";

    // Axis: the half and threshold past which the axis counts as pressed.
    [XmlAttribute] public bool AxisHalf { get; set; }
    [XmlAttribute] public bool AxisInvert { get; set; }
    [XmlAttribute] public double AxisThreshold { get; set; }

    // Timing.
    [XmlAttribute] public int DelayMs { get; set; }
    [XmlAttribute] public int DoublePressMs { get; set; }
    [XmlAttribute] public bool FireOnRelease { get; set; }
    /// <summary>Hold the activator's own mapping back until it is known whether the layer engages.</summary>
    [XmlAttribute] public bool PostponeMapping { get; set; }

    /// <summary>A copy of this activator.</summary>
    public ShiftActivator Clone() => (ShiftActivator)MemberwiseClone();
}
