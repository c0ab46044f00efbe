/*
 * Drives the two zone lights of Corsair Void Pro headsets through output reports. Match accepts
 * only registered collections whose output report holds at least 20 bytes, and caches one model
 * per name and product id. On the first paint, and again once 1000 ms have passed since the last
 * send, the Session takes control with report 200. It then writes both colours in one report 203.
 * Hand back and the crash frames return control to the firmware, but only after host control was
 * taken.
 */
using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The Corsair Void Pro headsets, after OpenRGB's CorsairVoid controller. Control report 200 (0xC8)
/// gives the lights to the host (owner 1) or back to the firmware (owner 0). Colour report 203
/// (0xCB) is 20 bytes of address and value pairs for the two zones. While painting, the control
/// report is sent again every second.
/// </summary>
internal sealed class CorsairVoidLighting : IHidLightingFamily
{
    internal const string OpenRgbFamily = "CorsairVoidController";
    internal const byte ControlReport = 200;
    internal const byte Firmware = 0;
    internal const byte Host = 1;
    internal const byte ColorReport = 203;
    internal const int ColorReportSize = 20;
    internal const int ControlReportSize = 3;
    internal const int RefreshMs = 1000;

    private readonly KeyboardLedNames.ModelCache _models = new KeyboardLedNames.ModelCache();

    public static readonly CorsairVoidLighting Instance = new CorsairVoidLighting();

    public CorsairVoidLighting()
    {
    }

    public string Name => "Corsair (Void Pro)";

    public HidLightingModel Match(HidCollectionInfo collection)
    {
        OpenRgbRegistration registration = LightReports.Registered(OpenRgbFamily, collection);
        // Collections whose output report is shorter than the 20-byte colour report cannot carry
        // it and are rejected.
        if (registration == null || collection.OutputReportLength < ColorReportSize)
        {
            return null;
        }
        return _models.Get(registration.Name + ":" + registration.ProductId.ToString(),
            () => Model(registration.Name, (ushort)registration.VendorId, (ushort)registration.ProductId));
    }

    /// <summary>
    /// Addresses 0 and 1 are the left and right sides; Paint reads them back by address in that
    /// order.
    /// </summary>
    internal static IReadOnlyList<LightInfo> Lights()
    {
        return new LightInfo[]
        {
            new LightInfo(0, LightKind.Zone, 0, LightKeySource.None) { Zone = 1 },
            new LightInfo(1, LightKind.Zone, 0, LightKeySource.None) { Zone = 2 },
        };
    }

    private static HidLightingModel Model(string name, ushort vendorId, ushort productId)
    {
        return new HidLightingModel
        {
            Family = Instance,
            Name = name,
            Map = new LightMap(Lights(), "OpenRGB RGBController_CorsairVoid.cpp")
            {
                Product = $"corsair:{vendorId:X4}:{productId:X4}",
            },
            Programs = new VendorProgram[] { VendorPrograms.CorsairIcue },
            RepaintMs = 30,
            Begin = (_, _) => new Session(() => Environment.TickCount64),
        };
    }

    internal static byte[] Control(byte owner)
    {
        return new byte[] { ControlReport, owner, 0 };
    }

    /// <summary>
    /// Each of the six channel values, three per side, is preceded by its own address byte, and six
    /// zero bytes pad the report to ColorReportSize.
    /// </summary>
    internal static byte[] Colors(int left, int right)
    {
        return new byte[]
        {
            ColorReport, 6,
            28, LightReports.Red(left), 22, LightReports.Green(left), 23, LightReports.Blue(left),
            29, LightReports.Red(right), 24, LightReports.Green(right), 25, LightReports.Blue(right),
            0, 0, 0, 0, 0, 0,
        };
    }

    internal sealed class Session : HidLightingSession
    {
        private readonly Func<long> _now;
        /// <summary>
        /// Set after the first successful control write and not cleared afterwards; it decides
        /// whether hand back and crash frames write anything.
        /// </summary>
        private bool _taken;
        private long _takenAt;

        public Session(Func<long> now)
        {
            _now = now;
        }

        public override bool Feature => false;

        /// <summary>
        /// Empty until control was taken, so a crash never sends the firmware report to a device
        /// that was not painted.
        /// </summary>
        public override byte[][] CrashFrames
        {
            get
            {
                if (!_taken)
                {
                    return Array.Empty<byte[]>();
                }
                return new[] { Control(Firmware) };
            }
        }

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            if (io == null)
            {
                return HidLightingPaint.Failed;
            }

            long now = _now();
            // Example: taken at 5000 ms, a paint at 5999 skips the control report and one at 6000
            // sends it again.
            if (!_taken || now - _takenAt >= RefreshMs)
            {
                if (!io.WriteOutput(Control(Host), RefreshMs))
                {
                    return HidLightingPaint.Failed;
                }
                _taken = true;
                _takenAt = now;
            }

            // Two slots, indexed by light address, feed the left and right colours.
            int[] byAddress = KeyboardLedNames.ByAddress(lights, colors, 2);
            if (!io.WriteOutput(Colors(byAddress[0], byAddress[1]), RefreshMs))
            {
                return HidLightingPaint.Failed;
            }
            return HidLightingPaint.Sent;
        }

        public override bool HandBack(IHidReportChannel io, Action<int> wait)
        {
            // Returns true without writing when control was never taken.
            return !_taken || io.WriteOutput(Control(Firmware), RefreshMs);
        }
    }
}
