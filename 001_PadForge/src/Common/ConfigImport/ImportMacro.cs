using PadForge.Engine;
using PadForge.Engine.Data;

namespace PadForge.Common.ConfigImport;

/// <summary>A macro as the translation collects it: the inputs that fire it, on which layer and pad,
/// how, and the actions it runs. ImportBuilder turns it into a stored macro.</summary>
internal sealed class ImportMacro
{
    public string Name { get; set; } = "";

    /// <summary>The control key of the inputs (as in bindings); null for a macro no control owns.</summary>
    public string? Control { get; set; }

    /// <summary>The layer mask the macro works on; Base (ImportBuilder.BaseLayer) unless set.</summary>
    public string Layer { get; set; } = "Base";

    public IReadOnlyList<ImportInput> Inputs { get; set; } = [];

    public MacroTriggerMode Mode { get; set; }

    public int HoldMs { get; set; } = 500;

    public int DoublePressMs { get; set; } = 300;

    public MacroRepeatMode Repeat { get; set; }

    public int RepeatDelayMs { get; set; }

    /// <summary>The virtual pad the macro belongs to.</summary>
    public int PadId { get; set; } = 1;

    /// <summary>Ties a press macro to its release macro; 0 when unpaired.</summary>
    public int PairKey { get; set; }

    public IReadOnlyList<ActionData> Actions { get; set; } = [];

    /// <summary>The trigger's buttons are withheld from the game.</summary>
    public bool ConsumesTrigger { get; set; }

    /// <summary>What it latches stays latched after release: no release macro is paired.</summary>
    public bool KeepsWhatItHolds { get; set; }

    /// <summary>A base macro that keeps running beside layers instead of making them render standalone.</summary>
    public bool RunsBesideLayers { get; set; }
}
