namespace PadForge.Common.ConfigImport;

/// <summary>Which other tool's configuration format a file is in.</summary>
public enum ForeignConfigKind
{
    /// <summary>A reWASD profile (`.rewasd`, JSON).</summary>
    Rewasd,
}
