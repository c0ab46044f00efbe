namespace PadForge.Common.ConfigImport;

/// <summary>How one entry of a foreign configuration came across.</summary>
public enum TranslationStatus
{
    /// <summary>Translated as it was meant.</summary>
    Clean,
    /// <summary>Translated, but something about it could not be kept.</summary>
    Partial,
    /// <summary>Left out: nothing in the profile stands for it.</summary>
    Skipped,
    /// <summary>The report view's name for <see cref="Skipped"/>.</summary>
    Unmapped = Skipped,
}
