using PadForge.Common.Input.Peripherals;

namespace PadForge.ViewModels;

/// <summary>
/// One entry in the per-key background picker's option list.
/// </summary>
public sealed class KeyBackgroundChoice
{
    public KeyBackgroundRule Rule { get; init; }
    /// <summary>
    /// Text shown in the picker's option list for this Rule.
    /// </summary>
    public string Label { get; init; }
}
