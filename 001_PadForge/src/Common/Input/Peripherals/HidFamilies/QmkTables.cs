namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>
/// QMK / OpenRGB VIA protocol tables. The constants trace back to OpenRGB
/// commit <see cref="OpenRgbCommit"/>.
/// </summary>
internal static partial class QmkTables
{
    /// <summary>Pinned OpenRGB upstream commit for the VIA handler tables.</summary>
    internal const string OpenRgbCommit = "b9d903b544a40486709c4ca097d0b234b617db9c";
}
