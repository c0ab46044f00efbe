// The second RamaPicture of the first commit (PluginDeviceLighting.StepsAlienwareAsus.cs): one 65-byte frame of
// twelve colours. The Rama M65-B row, its only caller, sends 64-byte reports of nine colours, which
// the RamaPicture in PluginDeviceLighting.cs writes; this body stays out of the build (PadForge.csproj).
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals
{
    internal sealed partial class PluginDeviceLighting : IHidLightingFamily
    {
        /// <summary>One frame carrying twelve colors, three bytes each from byte 8.</summary>
        private static IEnumerable<PluginStep> RamaPicture(int[] colors)
        {
            // Twelve colors fill bytes 8 to 43, with the last at 8 + 11 * 3 = 41. colors must hold
            // at least twelve entries.
            byte[] frame = Frame(65, 0x00, AnswerMs, 0x2C, 0x00, 0x01, 0x00, 0x4B, 0x00);
            for (int i = 0; i < 12; i++)
                PutRgb(frame, 8 + i * 3, colors[i]);
            return new[] { PluginStep.Output(frame) };
        }
    }
}
