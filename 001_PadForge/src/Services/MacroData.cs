using System.Linq;
using System.Xml.Serialization;
using PadForge.Engine;
using PadForge.Engine.Data;

namespace PadForge.Services;

/// <summary>
/// One stored macro: what triggers it, how it repeats and the actions it runs.
/// </summary>
public class MacroData
{
    [XmlAttribute] public string Name { get; set; } = "";
    [XmlAttribute] public bool IsEnabled { get; set; } = true;
    /// <summary>The slot the macro belongs to.</summary>
    [XmlAttribute] public int PadIndex { get; set; }
    /// <summary>The layer the macro works on; empty for every layer.</summary>
    [XmlAttribute] public string LayerMask { get; set; } = "";
    /// <summary>Ties a press macro to its release macro; 0 for none.</summary>
    [XmlAttribute] public int PairId { get; set; }

    // Trigger.
    [XmlAttribute] public MacroTriggerSource TriggerSource { get; set; }
    [XmlAttribute] public MacroTriggerMode TriggerMode { get; set; }
    /// <summary>Output-controller buttons that trigger the macro.</summary>
    [XmlAttribute] public ushort TriggerButtons { get; set; }
    /// <summary>Pipe-separated input specs that trigger the macro.</summary>
    public string? TriggerInputs { get; set; }
    /// <summary>Raw button indices of the trigger inputs, kept beside <see cref="TriggerInputs"/>.</summary>
    public string? TriggerRawButtons { get; set; }
    /// <summary>Hat directions of the trigger inputs, kept beside <see cref="TriggerInputs"/>.</summary>
    public string? TriggerPovs { get; set; }
    /// <summary>Pipe-separated axis targets the trigger reads.</summary>
    public string? TriggerAxisTargets { get; set; }
    /// <summary>Pipe-separated variables a trigger expression reads.</summary>
    public string? TriggerExpressionVariables { get; set; }
    [XmlAttribute] public bool ConsumeTriggerButtons { get; set; }
    [XmlAttribute] public int TriggerHoldMs { get; set; } = 500;
    [XmlAttribute] public int TriggerDoublePressMs { get; set; } = 300;

    // Repeat.
    [XmlAttribute] public MacroRepeatMode RepeatMode { get; set; }
    [XmlAttribute] public int RepeatDelayMs { get; set; }

    [XmlArray("Actions"), XmlArrayItem("Action")]
    public ActionData[] Actions { get; set; } = System.Array.Empty<ActionData>();

    /// <summary>A copy with copies of the actions.</summary>
    public MacroData Clone()
    {
        var copy = (MacroData)MemberwiseClone();
        copy.Actions = Actions?.Select(a => a?.Clone()!).ToArray() ?? System.Array.Empty<ActionData>();
        return copy;
    }
}
