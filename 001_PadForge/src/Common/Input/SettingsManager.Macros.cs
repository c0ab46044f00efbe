using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Services;
using PadForge.ViewModels;

namespace PadForge.Common.Input;

// The loaded settings' macros as the sweeps over device inputs see them.
public static partial class SettingsManager
{
    /// <summary>
    /// The loaded settings' macros (<see cref="Macros"/>, every slot's together), each seen through
    /// its device trigger inputs. Writing a macro's <see cref="GlobalMacro.TriggerEntries"/>
    /// rewrites its stored trigger inputs, so the engine and the next save see the change.
    /// </summary>
    public static IReadOnlyList<GlobalMacro> GlobalMacros
    {
        get
        {
            lock (Macros)
                return Macros.Where(m => m != null).Select(m => new GlobalMacro(m)).ToArray();
        }
    }
}

/// <summary>One stored macro's device trigger inputs (<see cref="MacroData.TriggerInputs"/> and the lists kept beside it).</summary>
public sealed class GlobalMacro
{
    private readonly MacroData _data;

    internal GlobalMacro(MacroData data) => _data = data;

    /// <summary>
    /// The trigger inputs, one per stored spec; null when the macro has none. Setting it writes the
    /// specs back with their raw buttons and hat readings, each list only when some entry has a value.
    /// </summary>
    public GlobalMacroTrigger?[]? TriggerEntries
    {
        get
        {
            if (string.IsNullOrEmpty(_data.TriggerInputs)) return null;
            var specs = _data.TriggerInputs.Split('|');
            var raws = _data.TriggerRawButtons?.Split('|');
            var povs = _data.TriggerPovs?.Split('|');
            // The side lists are read only when they line up with the specs.
            return specs.Select((spec, i) => new GlobalMacroTrigger(spec,
                raws != null && raws.Length == specs.Length && int.TryParse(raws[i], out int raw) ? raw : -1,
                povs != null && povs.Length == specs.Length && povs[i].Length > 0 ? povs[i] : null)).ToArray();
        }
        set
        {
            var entries = (value ?? Array.Empty<GlobalMacroTrigger?>()).OfType<GlobalMacroTrigger>().ToArray();
            _data.TriggerInputs = entries.Length > 0 ? string.Join("|", entries.Select(e => e.Spec)) : null;
            _data.TriggerRawButtons = entries.Any(e => e.RawButton >= 0)
                ? string.Join("|", entries.Select(e => e.RawButton >= 0 ? e.RawButton.ToString() : ""))
                : null;
            _data.TriggerPovs = entries.Any(e => e.Pov != null) ? string.Join("|", entries.Select(e => e.Pov ?? "")) : null;
        }
    }
}

/// <summary>One trigger input of a stored macro: the device it is read on and the button it reads.</summary>
public sealed class GlobalMacroTrigger
{
    internal GlobalMacroTrigger(string spec, int rawButton, string? pov)
    {
        Spec = spec;
        RawButton = rawButton;
        Pov = pov;
        var entry = MacroItem.TriggerInputEntry.Parse(spec);
        DeviceInstanceGuid = Guid.TryParse(entry?.DeviceGuid, out var guid) ? guid : Guid.Empty;
        IsAxis = entry?.IsAxis == true;
        // The raw index when one is stored, else the index a "Button N" reading names.
        var parts = (entry?.SourceDescriptor ?? "").Split(' ');
        ButtonIndex = rawButton >= 0 ? rawButton
            : parts.Length == 2 && parts[0] == "Button" && int.TryParse(parts[1], out int n) ? n : -1;
    }

    /// <summary>The stored spec, written back as it was read.</summary>
    internal string Spec { get; }
    internal int RawButton { get; }
    internal string? Pov { get; }

    /// <summary>The device the input is read on; empty for the slot's own devices or an unreadable spec.</summary>
    public Guid DeviceInstanceGuid { get; }

    /// <summary>The device button the input reads; -1 when it reads none.</summary>
    public int ButtonIndex { get; }

    /// <summary>Whether the input is a position (an axis) rather than a press.</summary>
    public bool IsAxis { get; }
}
