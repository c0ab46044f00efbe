namespace PadForge.Engine;

/// <summary>
/// Instance ids for rows that SDL does not enumerate. SDL counts its own ids up from 1, so a synthetic id
/// keeps the top bit set: the two never meet, and a path always gives the same id.
/// </summary>
public static class SyntheticInstanceId
{
    /// <summary>FNV-1a over the path's UTF-16 code units, with the top bit set. A null path counts as empty.</summary>
    public static uint From(string? devicePath)
    {
        uint hash = 2166136261;
        foreach (char c in devicePath ?? string.Empty)
        {
            hash = (hash ^ (byte)c) * 16777619;
            hash = (hash ^ (byte)(c >> 8)) * 16777619;
        }
        return hash | 0x8000_0000u;
    }
}
