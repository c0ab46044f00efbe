using System.Collections.Generic;
using System.Xml.Serialization;
using PadForge.Engine.Menus;

namespace PadForge.Engine.Data;

/// <summary>
/// One slot's mappings: the rows that feed each output target, the shift layers that switch
/// between row sets, and the slot's menus. Stored per slot in the settings file and in profiles.
/// </summary>
public class MappingSet
{
    /// <summary>Output targets and the sources feeding them, on every layer.</summary>
    [XmlArray("Rows"), XmlArrayItem("Row")]
    public List<MappingRow> Rows { get; set; } = new();

    /// <summary>The slot's radial and keyboard menus.</summary>
    [XmlArray("Menus"), XmlArrayItem("Menu")]
    public List<MenuDefinitionEntry> Menus { get; set; } = new();

    /// <summary>The inputs that switch to each shift layer.</summary>
    [XmlArray("ShiftActivators"), XmlArrayItem("ShiftActivator")]
    public List<ShiftActivator> ShiftActivators { get; set; } = new();

    /// <summary>
    /// True when the rows are the whole truth for the slot, so targets without a row stay
    /// unmapped instead of falling back to the devices' own legacy descriptors.
    /// </summary>
    [XmlAttribute] public bool Authoritative { get; set; }

    // Tuning carried over from an imported workshop configuration, applied when the set loads.
    // Empty strings mean "not set".
    [XmlAttribute] public string WorkshopCurves { get; set; } = "";
    [XmlAttribute] public string WorkshopBatteryColors { get; set; } = "";
    [XmlAttribute] public string WorkshopGyroDeadZone { get; set; } = "";
    [XmlAttribute] public string WorkshopRumblePercent { get; set; } = "";
    [XmlAttribute] public string WorkshopIdleDisconnectSeconds { get; set; } = "";
    [XmlAttribute] public string WorkshopTouchpadGlide { get; set; } = "";
    [XmlAttribute] public string WorkshopGyroEngageDescriptor { get; set; } = "";
    [XmlAttribute] public bool WorkshopGyroEngageInvert { get; set; }
    [XmlAttribute] public bool WorkshopGyroEngageToggle { get; set; }
}

/// <summary>
/// One output target on one layer, and the sources that feed it.
/// </summary>
public class MappingRow
{
    /// <summary>The output target's setting name, e.g. ButtonA or LeftThumbAxisX.</summary>
    [XmlAttribute] public string Target { get; set; } = "";

    /// <summary>The layer the row belongs to; null or "Base" is the base layer.</summary>
    [XmlAttribute] public string? LayerMask { get; set; }

    /// <summary>How several sources combine: null or empty takes the strongest, "Sum" adds them,
    /// "Custom" evaluates <see cref="CombineExpression"/>.</summary>
    [XmlAttribute] public string? CombineMode { get; set; }

    /// <summary>The expression a "Custom" row evaluates over its sources.</summary>
    [XmlAttribute] public string? CombineExpression { get; set; }

    /// <summary>On a shift layer: leave the target unmapped rather than inherit the base row.</summary>
    [XmlAttribute] public bool NoInherit { get; set; }

    /// <summary>On a custom axis row: do not author the opposite direction from the second source.</summary>
    [XmlAttribute] public bool SuppressBipolarPair { get; set; }

    [XmlElement("Source")]
    public List<MappingSource> Sources { get; set; } = new();

    /// <summary>A copy with copies of the sources.</summary>
    public MappingRow Clone()
    {
        var copy = (MappingRow)MemberwiseClone();
        copy.Sources = Sources?.ConvertAll(s => s?.Clone()!) ?? new();
        return copy;
    }
}

/// <summary>
/// One input feeding a mapping row: the device and descriptor it reads, how it is read, and the
/// parameters of its kind.
/// </summary>
public class MappingSource
{
    /// <summary>The input, e.g. "Button 3" or "IHAxis 1".</summary>
    [XmlAttribute] public string Descriptor { get; set; } = "";

    /// <summary>The device the input is read on; empty for the slot's own devices.</summary>
    [XmlAttribute] public string DeviceGuid { get; set; } = "";

    /// <summary>The device of <see cref="Descriptor"/> when it differs from <see cref="DeviceGuid"/>.</summary>
    [XmlAttribute] public string? DescriptorDeviceGuid { get; set; }

    /// <summary>How the source is read: null or "Direct", "Incremental", "Ramped", "InvertOnHold", …</summary>
    [XmlAttribute] public string? Kind { get; set; }

    /// <summary>An input that must be held for the source to count.</summary>
    [XmlAttribute] public string GateDescriptor { get; set; } = "";
    /// <summary>A second engage gate.</summary>
    [XmlAttribute] public string Gate2Descriptor { get; set; } = "";

    [XmlAttribute] public bool HalfAxis { get; set; }
    [XmlAttribute] public bool Invert { get; set; }
    [XmlAttribute] public bool InvertOutput { get; set; }
    [XmlAttribute] public bool Bidirectional { get; set; }
    [XmlAttribute] public double DeadZone { get; set; }
    [XmlAttribute] public double Sensitivity { get; set; } = 1;
    /// <summary>The factor of a "Gyro ..." read.</summary>
    [XmlAttribute] public double GyroSensitivity { get; set; } = 1;

    // Parameter rows of the parameterised kinds (Incremental, Ramped, InvertOnHold).
    [XmlAttribute] public string ParamUp { get; set; } = "";
    [XmlAttribute] public string? ParamUpDeviceGuid { get; set; }
    [XmlAttribute] public string ParamDown { get; set; } = "";
    [XmlAttribute] public string? ParamDownDeviceGuid { get; set; }
    [XmlAttribute] public string ParamModifier { get; set; } = "";
    [XmlAttribute] public string? ParamModifierDeviceGuid { get; set; }

    // Read shaping.
    [XmlAttribute] public double ParamAntiDeadzone { get; set; }
    [XmlAttribute] public double ParamCurveExponent { get; set; }
    [XmlAttribute] public double ParamStickDeadZoneInner { get; set; }
    [XmlAttribute] public int ParamStickDeadZoneShape { get; set; }

    /// <summary>A copy of this source.</summary>
    public MappingSource Clone() => (MappingSource)MemberwiseClone();
}
