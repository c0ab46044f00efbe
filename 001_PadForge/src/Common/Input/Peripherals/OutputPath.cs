/*
 * Identifies an output target by family and key. As a record struct it compares by value, so it
 * works as a dictionary and set key in LinkTable.
 */
namespace PadForge.Common.Input.Peripherals;

internal readonly record struct OutputPath(OutputFamily Family, string Key)
{
    /// <summary>
    /// A family not listed, such as an undefined enum value, throws rather than defaulting either
    /// way.
    /// </summary>
    public bool Shared => Family switch
    {
        OutputFamily.ChromaCategory
        or OutputFamily.LedSdkType
        or OutputFamily.GameSenseColor
        or OutputFamily.GameSenseTactile
        or OutputFamily.Interhaptics
        or OutputFamily.AuraSdkType
        or OutputFamily.MysticLightType
        or OutputFamily.IcueDevice => true,

        OutputFamily.HidppUnit
        or OutputFamily.RazerUnit
        or OutputFamily.SteelSeriesUnit
        or OutputFamily.LampArrayUnit
        or OutputFamily.TouchSenseUnit
        or OutputFamily.HidLightingUnit
        or OutputFamily.OpenRgbDevice
        or OutputFamily.WootingRgbSdk => false,

        _ => throw new System.ArgumentOutOfRangeException(nameof(Family)),
    };
}
