using PadForge.Engine.Common.Mapping;
using PadForge.Engine.Data;

namespace PadForge.Common.ConfigImport;

/// <summary>
/// An input a translated mapping reads: its control key (which bindings and macros share), the
/// descriptor and device it is read on, and how it is read.
/// </summary>
internal sealed partial class ImportInput
{
    /// <summary>The control key, e.g. "kb:32", "ms:1", "gp:40"; bindings on one control replace each other.</summary>
    public string Control { get; set; } = "";

    public string Label { get; set; } = "";

    /// <summary>The input descriptor, e.g. "Button 32" or "Gamepad LeftStickX".</summary>
    public string Descriptor { get; set; } = "";

    /// <summary>The device the input is read on; null for the slot's own controller.</summary>
    public string? DeviceGuid { get; set; }

    public bool IsKeyboard { get; set; }

    public bool IsMouse { get; set; }

    /// <summary>An axis, ring or trigger rather than a button.</summary>
    public bool IsAnalog { get; set; }

    /// <summary>Reads one half of the axis; <see cref="Invert"/> picks the lower half.</summary>
    public bool HalfAxis { get; set; }

    public bool Invert { get; set; }

    /// <summary>The dead zone, in percent of travel.</summary>
    public int DeadZone { get; set; }

    /// <summary>A second input that must be held as well; empty for none.</summary>
    public string Gate { get; set; } = "";

    /// <summary>A bounded read (a sector or zone of the input) that must hold; empty for none. It takes
    /// the place of <see cref="Gate"/> on the source.</summary>
    public string Band { get; set; } = "";

    /// <summary>Reads the input only below <paramref name="limit"/> percent, its dead zone being the
    /// lower edge; 0 leaves it open upward.</summary>
    public ImportInput Below(int limit)
    {
        Band = limit > 0 ? BoundedReads.Below(Descriptor, limit) : "";
        return this;
    }

    /// <summary>The mapping source that reads this input.</summary>
    public MappingSource ToSource() => new()
    {
        Descriptor = Descriptor,
        DeviceGuid = DeviceGuid ?? "",
        HalfAxis = HalfAxis,
        Invert = Invert,
        DeadZone = DeadZone,
        GateDescriptor = Band.Length > 0 ? Band : Gate,
    };
}
