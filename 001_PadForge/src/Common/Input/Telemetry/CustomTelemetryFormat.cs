using System.Xml.Serialization;

namespace PadForge.Common.Input.Telemetry;

/// <summary>
/// A user-authored mapping for a game the decoders do not know.
/// </summary>
public sealed class CustomTelemetryFormat
{
    /// <summary>Display name, also written to the frame's CustomName.</summary>
    [XmlAttribute]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Anything other than Json decodes as binary.
    /// </summary>
    [XmlAttribute]
    public CustomTelemetryKind Kind { get; set; }

    /// <summary>Fixed binary byte length. Zero accepts any size; fields past the end are skipped.</summary>
    [XmlAttribute]
    public int Length { get; set; }

    /// <summary>
    /// Binary only. Applies to every field of the format.
    /// </summary>
    [XmlAttribute]
    public bool BigEndian { get; set; }

    /// <summary>JSON only. Dot-separated path that must be present.</summary>
    [XmlAttribute]
    public string Key { get; set; } = string.Empty;

    /// <summary>When true, game-specific Gear semantics below are applied.</summary>
    [XmlAttribute]
    public bool UseGearValues { get; set; }

    /// <summary>Raw value that reads as reverse. Unmapped negatives read as reverse too.</summary>
    [XmlAttribute]
    public int GearReverse { get; set; } = -1;

    /// <summary>Raw value that reads as neutral.</summary>
    [XmlAttribute]
    public int GearNeutral { get; set; }

    /// <summary>
    /// Each field is written as a repeated Field element, with no wrapping list element.
    /// </summary>
    [XmlElement("Field")]
    public List<CustomTelemetryField> Fields { get; set; } = [];

    public CustomTelemetryFormat Clone()
    {
        // Copies the scalars and strings. Fields is then replaced with a new list, so editing the
        // copy never reaches the original.
        var copy = (CustomTelemetryFormat)MemberwiseClone();
        // Null entries in the list become default fields in the copy.
        copy.Fields = Fields.Select(f => f?.Clone() ?? new CustomTelemetryField()).ToList();
        return copy;
    }

    /// <summary>
    /// Blank names are rejected, and so are names containing ':' or '|'. For example, "Rally|2"
    /// fails.
    /// </summary>
    public static bool IsValidName(string name)
        => !string.IsNullOrWhiteSpace(name) && name.IndexOf(':') < 0 && name.IndexOf('|') < 0;
}

/// <summary>A value to read and the slot it lands in.</summary>
public sealed class CustomTelemetryField
{
    [XmlAttribute]
    public CustomTelemetryTarget Target { get; set; }

    /// <summary>Variable name, matched against the installed variables.</summary>
    [XmlAttribute]
    public string Name { get; set; } = string.Empty;

    /// <summary>Positional axis of the variable, or -1 when it has none.</summary>
    [XmlAttribute]
    public int Axis { get; set; } = -1;

    /// <summary>
    /// Picked up by XmlSerializer: Axis is written only for a variable with an axis. Otherwise it
    /// is left out and loads back as -1.
    /// </summary>
    public bool ShouldSerializeAxis() => Target == CustomTelemetryTarget.Variable && Axis >= 0;

    [XmlAttribute]
    public CustomTelemetryType Type { get; set; } = CustomTelemetryType.F32;

    /// <summary>Binary byte offset.</summary>
    [XmlAttribute]
    public int Offset { get; set; }

    /// <summary>JSON dot path.</summary>
    [XmlAttribute]
    public string Key { get; set; } = string.Empty;

    private double _scale = 1.0;

    /// <summary>Binding convention: raw to km/h, raw to rpm, degrees to -1…1, etc.</summary>
    [XmlAttribute]
    public double Scale
    {
        get => _scale;
        set => _scale = Finite(value, _scale);
    }

    private double _min;

    [XmlAttribute]
    public double Min
    {
        get => _min;
        set => _min = Finite(value, _min);
    }

    private double _max = 1.0;

    [XmlAttribute]
    public double Max
    {
        get => _max;
        set => _max = Finite(value, _max);
    }

    /// <summary>
    /// Keeps the current value when a non-finite one is assigned, so NaN from a
    /// loaded file cannot take hold.
    /// </summary>
    private static double Finite(double value, double current)
        => double.IsFinite(value) ? value : current;

    /// <summary>
    /// Shallow copy is enough because every member is a value type or a string.
    /// </summary>
    public CustomTelemetryField Clone() => (CustomTelemetryField)MemberwiseClone();

    /// <summary>
    /// The default branch gives 8 bytes and must stay in step with the default branch of
    /// ReadBinary.
    /// </summary>
    internal static int SizeOf(CustomTelemetryType type) => type switch
    {
        CustomTelemetryType.U8 or CustomTelemetryType.S8 => 1,
        CustomTelemetryType.U16 or CustomTelemetryType.S16 => 2,
        CustomTelemetryType.U32 or CustomTelemetryType.S32 or CustomTelemetryType.F32 => 4,
        _ => 8
    };
}
