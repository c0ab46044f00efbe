// First-commit rows of PluginDeviceLighting.Devices.cs, kept out of the build (PadForge.csproj): the
// Sinowealth keyboard controller 2 waits for its boards' key tables (PluginLibraryTables.Sinowealth2)
// and its report length (Sinowealth2Length), which no file gives.
using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

internal sealed partial class PluginDeviceLighting
{
    // -------------------------------------------------------------------
    // HID Sinowealth Keyboard Controller 2 (Sinowealth/Sinowealth_Keyboard_Controller2.js)
    // -------------------------------------------------------------------

    private static IEnumerable<PluginDevice> Sinowealth2() => [
        new()
    {
        Name = "Sinowealth keyboard", VendorId = 0x258A,
        ProductId = 0x0049, Plugin = "Sinowealth/Sinowealth_Keyboard_Controller2.js",
        Interface = 1, UsagePage = 0xFF00, Usage = 0x1,
        FeatureLength = Sinowealth2Length,
        BuildLights = FirstBoardLights(PluginLibraryTables.Sinowealth2),
        Slots = 256,
        Siblings = [new HidSibling(1, 0xFF00) { FeatureBelow = Sinowealth2Length }],
        PictureWith = _ => null,
        AskVariant = (_, siblings, wait) =>
        {
            // The board's id, read back over the sibling channel, names its table.
            var channel = siblings[0];
            // The query goes out on report 5 and its answer is read back from report 5 after a
            // short wait.
            if (!channel.SetFeature(Frame(6, 0x05, 0x05, 0x81)))
                return null;
            wait?.Invoke(1);
            var answer = new byte[Math.Max(channel.FeatureReportLength, 8)];
            if (!channel.GetFeature(0x05, answer))
                return null;
            wait?.Invoke(1);
            // The id is byte 6 times 255 plus byte 7, compared as decimal text: bytes 1 and 2 give
            // "257". The buffer is at least 8 bytes, so both bytes exist.
            var board = BoardNamed(PluginLibraryTables.Sinowealth2, ((answer[6] * 255)
                + answer[7]).ToString());
            return board is null ? null
                : VariantOf(board.Table(), colors => Sinowealth2Picture(colors));
        },
    }];

    internal static IEnumerable<PluginStep> Sinowealth2Picture(int[] colors)
    {
        var frame = Frame(Sinowealth2Length, 0x08, 0x0A, 0x7A, 0x01);
        // Colors are written from byte 4 while the bound tests byte 6, the last byte of that same
        // color, so no color runs past the frame. Colors beyond that point are dropped.
        for (var led = 0; led < colors.Length && 6 + (led * 3) < Sinowealth2Length; led++)
            PutRgb(frame, 4 + (led * 3), colors[led]);
        yield return PluginStep.Feature(frame);
        yield return PluginStep.Wait(1);
    }

}
