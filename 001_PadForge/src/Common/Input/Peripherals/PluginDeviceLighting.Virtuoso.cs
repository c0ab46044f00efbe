// First-commit rows of PluginDeviceLighting.CorsairHyperxMountain.cs (CorsairHeadsetPlugins), kept out of the build
// (PadForge.csproj): the Corsair Virtuoso and HS80 headsets wait for VirtuosoPicture, their colour
// reports, which no file gives.
using System;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

internal sealed partial class PluginDeviceLighting
{
    /// <summary>
    /// Lazily yields one headset device per table row, all on vendor id 6940 with the same plugin
    /// script. Rows differ in name, product id, interface list and whether they are wireless.
    /// </summary>
    private static IEnumerable<PluginDevice> Virtuosos()
    {
        // Rows share these arrays, so rows that use the same one also share its instance.
        // interfaces34 and interfaces43 hold the same numbers in opposite order, and each row
        // keeps the order it is given.
        int[] interface3 = { 3 };
        int[] interface4 = { 4 };
        int[] interfaces34 = { 3, 4 };
        int[] interfaces43 = { 4, 3 };
        // Product ids are decimal. Several names repeat under different ids, and each id still
        // yields its own device.
        var virtuosos = new (string Name, ushort ProductId, bool Wireless, int[] Interfaces)[]
        {
            ("Corsair Virtuoso Wireless", 2624, true, interface4),
            ("Corsair Virtuoso", 2625, false, interfaces34),
            ("Corsair Virtuoso Wireless", 2626, true, interfaces34),
            ("Corsair Virtuoso", 2627, false, interface4),
            ("Corsair Virtuoso Wireless", 2628, true, interface3),
            ("Corsair Virtuoso Wireless", 2635, true, interface4),
            ("Corsair Virtuoso Wireless", 2636, true, interface4),
            ("Corsair Virtuoso", 2650, false, interface4),
            ("Corsair Virtuoso Wireless", 2652, true, interface4),
            ("Corsair Virtuoso SE", 2621, false, interface4),
            ("Corsair Virtuoso SE Wireless", 2622, true, interfaces43),
            ("Corsair Virtuoso XT", 2658, false, interface3),
            ("Corsair Virtuoso XT Wireless", 2660, true, interface3),
            ("Corsair HS80 RGB", 2665, false, interface3),
            ("Corsair HS80 RGB Wireless", 2667, true, interface3),
            ("Corsair HS80 RGB White", 2673, false, interface3),
            ("Corsair HS80 RGB White Wireless", 2675, true, interface3)
        };
        foreach (var (name, productId, wireless, interfaces) in virtuosos)
        {
            // This byte is the second byte of every frame the row sends in Start, Picture and
            // HandBack: 9 when wireless, 8 when wired. So the HS80 RGB Wireless (2667) starts with
            // 2, 9, 1, 3, 0, 2.
            byte device = wireless ? (byte)9 : (byte)8;
            // Start writes two frames 100 ms apart. It then asks with 2, device, 2, 2, 0 and
            // writes 2, device, 1, 2, 0, 232, 3 only if the answer lacks 232 and 3 at bytes 4 and
            // 5. HandBack repeats the first start frame with its last byte set to 1, and only
            // wireless rows get a 5000 ms keep-alive.
            yield return new PluginDevice
            {
                Name = name,
                VendorId = 6940,
                ProductId = productId,
                Plugin = "Corsair/Modern_Corsair/Corsair_Headset_Controller.js",
                Interfaces = interfaces,
                UsagePage = 65346,
                Usage = 1,
                OutputLength = 64,
                Lights = Zones(3),
                Slots = 3,
                Programs = s_icue,
                KeepAliveMs = wireless ? 5000 : 0,
                Start = new[]
                {
                    PluginStep.Output(Frame(64, new byte[] { 2, device, 1, 3, 0, 2 })),
                    PluginStep.Wait(100),
                    PluginStep.Output(Frame(64, new byte[] { 2, device, 13, 0, 1 })),
                    PluginStep.Wait(100),
                    PluginStep.OutputUnlessRead(
                        Frame(64, new byte[] { 2, device, 2, 2, 0 }),
                        100,
                        answer => answer.Length > 5 && answer[4] == 232 && answer[5] == 3,
                        Frame(64, new byte[] { 2, device, 1, 2, 0, 232, 3 }))
                },
                Picture = colors => VirtuosoPicture(device, colors),
                HandBack = new[] { PluginStep.Output(Frame(64, new byte[] { 2, device, 1, 3, 0, 1 })) }
            };
        }
    }
}
