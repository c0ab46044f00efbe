// First-commit rows of PluginDeviceLighting.Devices.cs, kept out of the build (PadForge.csproj): the
// ASUS ROG keyboards wait for their boards' key tables (PluginLibraryTables.AsusKeyboard) and
// ClaymoreOwnEffect, which no file gives.
using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

internal sealed partial class PluginDeviceLighting
{
    /// <summary>
    /// Five ROG keyboards share one plugin script, interface, usage and 65-byte output report. Each
    /// row differs only by its name, product id and the board model it looks up.
    /// </summary>
    private static IEnumerable<PluginDevice> AsusKeyboards()
    {
        foreach (var (name, product, model) in new[]
        {
            ("ASUS ROG Strix Scope", (ushort)0x18F6, "ROG Strix Scope"),
            ("ASUS ROG Strix Scope RX", (ushort)0x1A55, "ROG Strix Scope RX"),
            ("ASUS ROG Falchion Ace", (ushort)0x1A64, "ROG Falchion"),
            ("ASUS ROG Falchion RX", (ushort)0x1B04, "ROG Falchion RX"),
            ("ASUS ROG Falchion Ace HFX", (ushort)0x1B7E, "ROG Falchion Ace HFX"),
        })
        {
            // The board is looked up once per row as the iterator advances. The lambdas below
            // capture it, so its table is read only when the lights or the picture are asked for.
            var board = BoardNamed(PluginLibraryTables.AsusKeyboard, model);
            // The session sends HandBack only after its start steps have gone out. A keyboard that
            // was never painted gets nothing.
            yield return new PluginDevice
            {
                Name = name, VendorId = 0x0B05,
                ProductId = product, Plugin = "Asus/ASUS_Keyboard.js",
                Programs = [VendorPrograms.ArmouryCrate],
                Interface = 1, UsagePage = 0xFF00, Usage = 0x1, OutputLength = 65,
                BuildLights = () => board.Table().Lights(),
                Slots = 256,
                Picture = colors => AsusKeyboardPicture(board.Table().Indexes, colors),
                HandBack = [PluginStep.Output(ClaymoreOwnEffect)],
            };
        }
    }

}
