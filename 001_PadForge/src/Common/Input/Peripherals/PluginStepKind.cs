namespace PadForge.Common.Input.Peripherals;

/// <summary>What one <see cref="PluginStep"/> does with the device.</summary>
internal enum PluginStepKind
{
    /// <summary>Writes an output report.</summary>
    Output,
    /// <summary>Writes a feature report.</summary>
    Feature,
    /// <summary>Reads one input report and discards it.</summary>
    ReadInput,
    /// <summary>Reads one feature report and discards it.</summary>
    ReadFeature,
    /// <summary>Pauses.</summary>
    Wait,
    /// <summary>Asks the device, and writes only when its answer does not already agree.</summary>
    OutputUnlessRead,
}
