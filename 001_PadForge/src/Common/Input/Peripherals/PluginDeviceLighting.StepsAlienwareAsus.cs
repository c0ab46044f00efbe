/*
 * Builds lighting protocol data and replays it against the device. The nested Session turns strip
 * settings into clamped LED counts and executes PluginStep sequences on an IHidReportChannel.
 * Static factories describe Alienware monitors and ASUS devices as PluginDevice records whose
 * Picture delegates turn a color array into the frames to send. Colors are indexed like each
 * device's Lights, so a Picture reads colors[i] for light i and needs at least as many colors as
 * the lights it paints.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PadForge.Common.Input.Peripherals
{
    internal sealed partial class PluginDeviceLighting : IHidLightingFamily
    {
        internal sealed partial class Session : HidLightingSession
        {
            /// <summary>LED counts per strip, clamped to each strip's maximum; a strip
            /// left with none is passed as the negated default.</summary>
            private int[] LedCounts()
            {
                // One entry per strip the device declares, so the result length follows
                // StripMaxLeds rather than _counts.
                var counts = new int[_device.StripMaxLeds.Count];
                for (int i = 0; i < counts.Length; i++)
                {
                    // Strips are looked up one-based, hence i + 1 for array index i.
                    int wanted = StripCounts.At(_counts, i + 1);
                    int clamped = System.Math.Min(wanted, _device.StripMaxLeds[i]);
                    // Example: with a maximum of 60, a wanted 80 becomes 60, while a wanted 0 or a
                    // negative value yields -StripDefaultLeds, which marks the strip as unset
                    // rather than sized.
                    counts[i] = clamped > 0 ? clamped : -_device.StripDefaultLeds;
                }
                return counts;
            }

            /// <summary>Replays one protocol step against the device.</summary>
            private static bool Run(IHidReportChannel io, System.Action<int> wait,
                PluginStep step)
            {
                // Write kinds return the channel's result. Read and wait kinds always report
                // success, and unknown kinds fall to default and succeed too, so a sequence only
                // stops on a failed write.
                switch (step.Kind)
                {
                    case PluginStepKind.Output:
                        return io.WriteOutput(step.Bytes, 1000);
                    case PluginStepKind.Feature:
                        return io.SetFeature(step.Bytes);
                    case PluginStepKind.ReadInput:
                        // The bytes read are discarded; the buffer is at least one byte, so a
                        // channel reporting a zero input length still gets a usable array. Value
                        // is passed through as the read's second argument.
                        io.ReadInput(new byte[Math.Max(io.InputReportLength, 1)], step.Value);
                        return true;
                    case PluginStepKind.ReadFeature:
                        // Value is truncated to a byte and used as the report ID of the feature to
                        // fetch.
                        io.GetFeature((byte)step.Value, new byte[Math.Max(io.FeatureReportLength, 1)]);
                        return true;
                    case PluginStepKind.Wait:
                        wait?.Invoke(step.Value);
                        return true;
                    case PluginStepKind.OutputUnlessRead:
                        // Drain first or the reply to an EARLIER question is taken
                        // for the agreement to THIS one.
                        var back = new byte[Math.Max(io.InputReportLength, 1)];
                        // Up to eight pending input reports are discarded, read with a zero wait;
                        // the cap keeps a device that keeps sending from stalling the step.
                        for (int i = 0; i < 8 && io.ReadInput(back, 0) > 0; i++) { }
                        if (!io.WriteOutput(step.Ask, 1000)) return false;
                        wait?.Invoke(step.Value);
                        // If the answer arrives within AnswerMs and Settled accepts it, the device
                        // already agrees and Bytes is not sent; otherwise Bytes is written and its
                        // result returned.
                        if (io.ReadInput(back, AnswerMs) > 0 && step.Settled(back)) return true;
                        return io.WriteOutput(step.Bytes, 1000);
                    default:
                        return true;
                }
            }

            /// <summary>Whether a step writes to the device (an output or a feature report).</summary>
            private static bool IsWrite(PluginStep s) =>
                s.Kind is PluginStepKind.Output or PluginStepKind.Feature;

            /// <summary>
            /// Gives the raw payload of a step regardless of its kind.
            /// </summary>
            private static byte[] BytesOf(PluginStep s) => s.Bytes;
        }

        /// <summary>
        /// Labels are one-based: index 0 is shown as macro key 1.
        /// </summary>
        private static LightInfo SocMacro(int i) =>
            new LightInfo(i, LightKind.Other, 0, LightKeySource.None) { Label = LightLabel.MacroKey, LabelNumber = i + 1 };

        /// <summary>A select frame and a config frame, both with the first color, then a short wait.</summary>
        private static IEnumerable<PluginStep> SeasonsPicture(int[] colors)
        {
            // Only colors[0] is used, so the array must hold at least one color.
            byte[] select = Frame(65, 0xEC, 0x3B, 0x00, 0xFF);
            PutRgb(select, 4, colors[0]);
            byte[] config = Frame(65, 0xEC, 0x40, 0x00, 0xEE, 0x01);
            PutRgb(config, 5, colors[0]);
            // A fixed 12-byte tail fills config from offset 8, after the RGB written at offset 5.
            new byte[] { 0x00, 0x00, 0x84, 0xF3, 0x12, 0x03, 0x70, 0x12, 0x3B, 0x75, 0x47, 0xA1 }.CopyTo(config, 8);
            return new[] { PluginStep.Output(select), PluginStep.Output(config), PluginStep.Wait(1) };
        }

        /// <summary>The Alienware laptop and the monitors driven through the Gen2 controller.</summary>
        private static IEnumerable<PluginDevice> AlienwareDevices()
        {
            // Each Bits entry is paired by index with the light at the same position in Edges. For
            // the AW3821DW, light 0 (an edge) is addressed with 0x04, while the AW3423DW uses 0x01
            // for it.
            var monitors = new (string Name, ushort Pid, byte[] Bits, LightInfo[] Edges)[]
            {
                ("Alienware AW3423DW", 0x100B, new byte[] { 0x01, 0x02, 0x04, 0x08 },
                    new[] { Edge(0), Edge(1), Logo(2), Status(3) }),
                ("Alienware AW3821DW", 0x1008, new byte[] { 0x04, 0x02, 0x01, 0x08 },
                    new[] { Edge(0), Edge(1), Logo(2), Status(3) }),
                ("Alienware AW2725DF", 0x1014, new byte[] { 0x01, 0x02, 0x08 },
                    new[] { Logo(0), Edge(1), Status(2) }),
            };

            foreach (var (name, pid, bits, lights) in monitors)
            {
                // Slots follows the number of lights, and the Picture closure captures this
                // monitor's own bits array.
                yield return new PluginDevice
                {
                    Name = name,
                    VendorId = 6268,
                    ProductId = pid,
                    Plugin = "Alienware/Alienware_Monitor_Gen2_Controller.js",
                    Interface = 0,
                    UsagePage = 0xFF00,
                    Usage = 1,
                    OutputLength = 65,
                    Lights = lights,
                    Slots = lights.Length,
                    RepaintMs = AlienwareMonitorRepaintMs,
                    Programs = new[] { VendorPrograms.AlienwareCommandCenter },
                    Start = new[]
                    {
                        PluginStep.Output(Frame(65, 0x00, SonixUsage, 0x37, 0x05, 0x00, RamaLeds,
                            OriosKeyboardSlots, 0xD0, 0xF4, 0x99)),
                    },
                    Picture = colors => AlienwareMonitorPicture(colors, bits),
                };
            }
        }

        /// <summary>One frame per light: the light's bit and color, padded with 0xFF,
        /// with an XOR checksum of bytes 5-13 at byte 14.</summary>
        private static IEnumerable<PluginStep> AlienwareMonitorPicture(int[] colors, byte[] bits)
        {
            for (int i = 0; i < bits.Length; i++)
            {
                var frame = new byte[65];
                // Bytes past the copied payload and the checksum stay 0xFF as padding, and byte 0
                // is reset to 0 as the report ID.
                Array.Fill(frame, (byte)0xFF);
                frame[0] = 0x00;
                new byte[]
                {
                    SonixUsage, 0x37, 0x0A, 0x00, RamaLeds, 0x87, 0xD0, 0x04, bits[i],
                    R(colors[i]), G(colors[i]), B(colors[i]), 0x23,
                }.CopyTo(frame, 1);
                // The XOR runs from byte 5, which holds RamaLeds, through 13, which holds 0x23. It
                // covers the light bit and RGB but not the leading SonixUsage, 0x37, 0x0A, 0x00
                // bytes.
                int check = 0x6E;
                for (int j = 5; j <= 13; j++)
                    check ^= frame[j];
                // The checksum sits right after the payload, so changing the payload length means
                // moving this index and the XOR range together.
                frame[14] = (byte)check;
                yield return PluginStep.Output(frame);
            }
        }

        /// <summary>The ASUS monitor, mouse and keyboards.</summary>
        private static IEnumerable<PluginDevice> AsusDevices()
        {
            // Six feature reports are sent. The first three differ only in the byte after 0x80;
            // the last three carry one channel each, red at 0x00, blue at 0x01 and green at 0x02,
            // so blue is sent before green.
            yield return new PluginDevice
            {
                Name = "ASUS PG43UQ",
                VendorId = 2821,
                ProductId = 6449,
                Plugin = "Asus/ASUS_Monitor_Controller.js",
                Interface = 0,
                FeatureLength = 8,
                Lights = new[] { Logo(0) },
                Slots = 1,
                Programs = new[] { VendorPrograms.ArmouryCrate },
                Picture = colors => new PluginStep[]
                {
                    PluginStep.Feature(Frame(8, 0x03, 0x02, 0xA1, 0x80, 0x20, 0x01)),
                    PluginStep.Feature(Frame(8, 0x03, 0x02, 0xA1, 0x80, 0x30, 0x01)),
                    PluginStep.Feature(Frame(8, 0x03, 0x02, 0xA1, 0x80, 0xA0, 0x01)),
                    PluginStep.Feature(Frame(8, 0x03, 0x02, 0xA1, 0x80, 0x00,
                        R(colors[0]))),
                    PluginStep.Feature(Frame(8, 0x03, 0x02, 0xA1, 0x80, 0x01,
                        B(colors[0]))),
                    PluginStep.Feature(Frame(8, 0x03, 0x02, 0xA1, 0x80, 0x02,
                        G(colors[0]))),
                },
            };

            yield return new PluginDevice
            {
                Name = "ASUS ROG Keris",
                VendorId = 2821,
                ProductId = 6745,
                Plugin = "Asus/Asus_Mouse.js",
                Interface = 0,
                OutputLength = 65,
                Lights = new[] { Logo(0), Wheel(1) },
                Slots = 2,
                Programs = new[] { VendorPrograms.ArmouryCrate },
                // One output per zone, each carrying that zone's color.
                Picture = colors => Enumerable
                    .Range(0, 2)
                    .Select(zone => PluginStep.Output(Frame(65, 0x00, RamaLeds,
                        0x28, (byte)zone, 0x00, 0x00, 0x04,
                        R(colors[zone]), G(colors[zone]), B(colors[zone])))),
            };
        }
    }
}
