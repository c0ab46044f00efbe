// First-commit rows of PluginDeviceLighting.StepsAlienwareAsus.cs (AsusDevices), kept out of the build
// (PadForge.csproj): the ASUS ROG Claymore II waits for its key table
// (PluginKeyTables.ClaymoreIiRight), ClaymoreSlots, ClaymorePictureWith, ClaymoreStartsLeft and
// ClaymoreOwnEffect, which no file gives.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PadForge.Common.Input.Peripherals
{
    internal sealed partial class PluginDeviceLighting : IHidLightingFamily
    {
        /// <summary>
        /// Yields one Claymore II row for each of two product ids, and the rows differ only in
        /// ProductId.
        /// </summary>
        private static IEnumerable<PluginDevice> ClaymoreII()
        {
            foreach (ushort pid in new ushort[] { 0x196B, 0x1934 })
            {
                // The row paints with one sibling collection, listed in Siblings. Without a
                // variant, PictureWith builds the picture from the siblings with false. Here,
                // though, AskVariant always returns a variant: the same lights and ClaymoreSlots,
                // with a picture built using ClaymoreStartsLeft(io). The session prefers that
                // picture over PictureWith whenever it is not null, and takes its slot count from
                // the variant.
                yield return new PluginDevice
                {
                    Name = "ASUS ROG Claymore II",
                    VendorId = 2821,
                    ProductId = pid,
                    Plugin = HidFamilies.PluginKeyTables.ClaymoreIiRight.Plugin,
                    Interface = 1,
                    UsagePage = 0xFF00,
                    Usage = 1,
                    OutputLength = 65,
                    Lights = HidFamilies.PluginKeyNames.Lights(HidFamilies.PluginKeyTables.ClaymoreIiRight,
                        0, null),
                    Slots = ClaymoreSlots,
                    Programs = new[] { VendorPrograms.ArmouryCrate },
                    Siblings = new[]
                    {
                        new HidSibling(2, 0xFFC0),
                    },
                    PictureWith = siblings => ClaymorePictureWith(siblings, false),
                    AskVariant = (io, siblings, _) => new PluginVariant(
                        HidFamilies.PluginKeyNames.Lights(HidFamilies.PluginKeyTables.ClaymoreIiRight,
                            0, null),
                        ClaymoreSlots,
                        ClaymorePictureWith(siblings, ClaymoreStartsLeft(io)),
                        false),
                    HandBack = new[] { PluginStep.Output(ClaymoreOwnEffect) },
                };
            }
        }
    }
}
