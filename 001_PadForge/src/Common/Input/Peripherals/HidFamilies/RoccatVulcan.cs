/*
 * Immutable records describing a layout table, its grid and source, and the named LEDs it lists.
 */
namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>A Roccat Vulcan layout table.</summary>
internal sealed record RoccatVulcanLayout(string Table, int Region, int Rows, int Cols, short[] Grid, string Source, RoccatVulcanLed[]? Leds);

internal sealed record RoccatVulcanLed(string Name, byte Id)
{
    public string? Under { get; init; }
}
