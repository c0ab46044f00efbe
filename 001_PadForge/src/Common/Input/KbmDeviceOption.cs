namespace PadForge.Common.Input;

/// <summary>
/// One entry of the mapping editor's keyboard/mouse device dropdown: the catalog profile id
/// it stores (empty for Windows input) and the name it shows.
/// </summary>
public sealed class KbmDeviceOption
{
    /// <summary>The profile id the mapping stores; empty for Windows input.</summary>
    public string Value { get; init; }

    /// <summary>The name the dropdown shows.</summary>
    public string Name { get; init; }
}
