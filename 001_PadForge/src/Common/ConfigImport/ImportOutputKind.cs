namespace PadForge.Common.ConfigImport;

/// <summary>What an imported output drives.</summary>
internal enum ImportOutputKind
{
    Key,
    MouseButton,
    MouseMove,
    MouseWheel,
    PadButton,
    TriggerValue,
    StickX,
    StickY,
}
