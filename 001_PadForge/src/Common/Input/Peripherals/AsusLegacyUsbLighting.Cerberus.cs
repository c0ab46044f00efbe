using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

// What of AsusLegacyUsbLighting waits for AsusAuraTables.CerberusLeds and CerberusMatrix, which no file shows (README, Peripheral lighting).
internal sealed partial class AsusLegacyUsbLighting
{
    private readonly Lazy<HidLightingModel> _cerberus;

    /// <summary>
    /// The Cerberus Mech's cells, placed on a 6x24 matrix.
    /// </summary>
    internal static LightMap CerberusMap()
    {
        (string Name, byte Index)[] leds = AsusAuraTables.CerberusLeds;
        (int Row, int Column)[] cells = AsusAuraTables.Cells(AsusAuraTables.CerberusMatrix, 6, 24, leds.Length);
        var lights = new LightInfo[leds.Length];
        for (int i = 0; i < leds.Length; i++)
        {
            LightInfo info = AsusAuraTables.LightOf(leds[i].Name, leds[i].Index, 0);
            var (row, column) = cells[i];
            // A cell with a negative row has no place on the matrix, and its light stays
            // unpositioned.
            lights[i] = row < 0 ? info
                : info with { X = column, Y = row, Width = 1f, Height = 1f, HasPosition = true };
        }
        return new LightMap(lights, "OpenRGB RGBController_AsusCerberusKeyboard.cpp")
        {
            Product = "asus:195D:2047",
        };
    }
}
