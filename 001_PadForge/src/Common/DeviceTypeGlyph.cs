namespace PadForge.Common
{
    /// <summary>
    /// Segoe MDL2 / Fluent glyph per device capability type. Unknown types
    /// fall back to the default controller glyph so every row shows something.
    /// </summary>
    internal static class DeviceTypeGlyph
    {
        /// <summary>
        /// Several types share a glyph, for example 26 and 35, 32 and 33, and 19, 37, 38 and 42.
        /// Type 43 has the same glyph as unknown types.
        /// </summary>
        internal static string For(int capType) => capType switch
        {
            19 => "\uE765",
            18 => "\uE962",
            26 => "\uEFA5",
            35 => "\uEFA5",
            27 => "\uE8D6",
            28 => "\uE9A1",
            29 => "\uEA69",
            30 => "\uE7F6",
            31 => "\uE720",
            32 => "\uE7F8",
            33 => "\uE7F8",
            34 => "\uE77B",
            36 => "\uF119",
            37 => "\uE765",
            38 => "\uE765",
            39 => "\uF0E2",
            40 => "\uE781",
            41 => "\uE877",
            42 => "\uE765",
            43 => "\uE7FC",
            44 => "\uEC4A",
            45 => "\uE8F2",
            _ => "\uE7FC",
        };
    }
}
