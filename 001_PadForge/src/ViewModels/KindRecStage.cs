namespace PadForge.ViewModels;

/// <summary>
/// The phase of recording a mapping source's kind parameters: the Up input first, then the Down
/// input.
/// </summary>
public enum KindRecStage
{
    /// <summary>No kind recording is running.</summary>
    None,
    /// <summary>Waiting for the Up input.</summary>
    Up,
    /// <summary>Waiting for the Down input.</summary>
    Down,
}
