namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>The lights a plugin key table describes.</summary>
internal static class PluginKeyNames
{
    /// <summary>
    /// One key light per table entry, at its index plus <paramref name="firstAddress"/>, placed at
    /// the table's column and row. The usage is the table's own where it has them, else the one
    /// <paramref name="usages"/> gives at the same position; a key with neither is left unnamed.
    /// </summary>
    internal static IReadOnlyList<LightInfo> Lights(this PluginKeyTable table, int firstAddress = 0,
        IReadOnlyList<ushort>? usages = null)
    {
        var lights = new LightInfo[table.Indexes.Length];
        for (int i = 0; i < lights.Length; i++)
        {
            ushort usage = table.Usages is { } own && i < own.Length ? own[i]
                : usages is not null && i < usages.Count ? usages[i] : (ushort)0;
            LightInfo light = usage != 0
                ? new LightInfo(table.Indexes[i] + firstAddress, LightKind.Key, usage, LightKeySource.Generated)
                : Named(table.Indexes[i] + firstAddress, i < table.Names.Length ? table.Names[i] : null);
            if (i < table.X.Length && i < table.Y.Length)
            {
                light.X = table.X[i];
                light.Y = table.Y[i];
                light.Width = 1f;
                light.Height = 1f;
                light.HasPosition = true;
            }
            lights[i] = light;
        }
        return lights;
    }

    /// <summary>
    /// A light known only by its table name: a logo where the name says so, else a key with no
    /// usage.
    /// </summary>
    internal static LightInfo Named(int address, string? name)
        => name is not null && name.Contains("Logo", StringComparison.OrdinalIgnoreCase)
            ? new LightInfo(address, LightKind.Logo, 0, LightKeySource.None) { Label = LightLabel.Logo }
            : new LightInfo(address, LightKind.Key, 0, LightKeySource.None);
}
