using PadForge.Common.Input.Peripherals;

namespace PadForge.Engine;

/// <summary>
/// A device row that has outputs only: it reads no input, so the engine maps its outputs but never polls
/// it for a state worth mapping.
/// </summary>
internal interface IOutputOnlyRow
{
    /// <summary>The output unit the row stands for.</summary>
    OutputPath Unit { get; }
}
