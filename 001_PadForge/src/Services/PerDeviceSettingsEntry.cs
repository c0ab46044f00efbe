using System;
using PadForge.Engine.Data;

namespace PadForge.Services;

/// <summary>
/// One device's settings on one layer of a slot, as Copy Settings carries them between slots
/// (the clipboard's per-device section is an array of these in JSON).
/// </summary>
public sealed class PerDeviceSettingsEntry
{
    /// <summary>The device's instance GUID.</summary>
    public Guid InstanceGuid { get; set; }

    /// <summary>The layer the settings belong to.</summary>
    public int Layer { get; set; }

    /// <summary>The device's settings on that layer.</summary>
    public PadSetting? PadSetting { get; set; }
}
