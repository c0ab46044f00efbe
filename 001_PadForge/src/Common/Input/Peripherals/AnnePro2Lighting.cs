using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The Anne Pro 2's per-key lighting: one colour image of hardware places, cut into output
/// reports.
/// </summary>
/// <remarks>
/// <para>The reports are written as output reports, not feature reports, one after another with
/// a wait after each.</para>
/// <para><c>HandBack</c> sends nothing.</para>
/// </remarks>
sealed class AnnePro2Lighting : IHidLightingFamily
{
    internal const string FamilyName = "AnnePro2Controller";

    /// <summary>
    /// The output report length, and the shortest output report a matching collection may have.
    /// </summary>
    internal const int ReportLength = 64;

    /// <summary>The hardware places in the colour image, three bytes each.</summary>
    internal const int Places = 70;

    /// <summary>Payload bytes in a custom-mode packet.</summary>
    internal const int MessageLength = 51;

    /// <summary>The wait after every packet.</summary>
    internal const int ReportWaitMs = 50;

    public static readonly AnnePro2Lighting Instance = new();

    readonly Dictionary<(ushort, ushort), HidLightingModel> _models = new();

    public string Name => "Anne Pro 2";

    /// <summary>
    /// One model per vendor and product id, for collections that an OpenRGB registration of this
    /// family names.
    /// </summary>
    public HidLightingModel Match(HidCollectionInfo collection)
    {
        // A collection with a shorter output report cannot take the 64-byte reports built in
        // Reports.
        if (collection is null || collection.OutputReportLength < ReportLength)
            return null;

        var regs = HidFamilies.OpenRgbRegistrations.Match(FamilyName, collection);
        if (regs.Count == 0)
            return null;

        var key = (collection.VendorId, collection.ProductId);
        // The lock serialises access to the shared cache, so every match for one vendor and
        // product id returns the same model instance.
        lock (_models)
        {
            if (_models.TryGetValue(key, out var model))
                return model;

            model = new HidLightingModel
            {
                Family = this,
                Name = regs[0].Name,
                Map = new LightMap(Lights(), "OpenRGB RGBController_AnnePro2.cpp")
                {
                    Product = $"annepro2:{collection.VendorId:X4}:{collection.ProductId:X4}",
                },
                RepaintMs = ReportWaitMs,
                Begin = (io, wait) => new Session(),
            };
            _models[key] = model;
            return model;
        }
    }

    /// <summary>
    /// The lamps of the layout table, each at its hardware place, with its matrix column and row
    /// as its position.
    /// </summary>
    internal static IReadOnlyList<LightInfo> Lights()
    {
        var cells = HidFamilies.AnnePro2KeyroxLayouts.AnnePro2;
        var lights = new List<LightInfo>(cells.Length);
        foreach (var c in cells)
        {
            var light = SinowealthLighting.Named(c.Place, c.Name);
            light.X = c.Col;
            light.Y = c.Row;
            light.Width = 1;
            light.Height = 1;
            light.HasPosition = true;
            lights.Add(light);
        }

        return lights;
    }

    /// <summary>
    /// The hardware place of address <paramref name="led"/>.
    /// </summary>
    /// <remarks>
    /// Addresses 40, 41, 52, 53 and 60 are each followed by one unused place, and 55 and 56 by two.
    /// </remarks>
    internal static int PlaceOf(int led)
    {
        // Counting walks every lower address. Example: PlaceOf(42) is 44, because addresses 40 and
        // 41 each add one unused place.
        int place = 0;
        for (int i = 0; i < led; i++)
        {
            bool empty = (i >= 40 && i <= 41) || (i >= 52 && i <= 53) || i == 60;
            if (empty) { place++; }

            // Each of addresses 55 and 56 adds two unused places, so PlaceOf(57) is 57 + 4 + 4 =
            // 65.
            if (i is 55 or 56) place += 2;

            place++;
        }

        return place;
    }

    /// <summary>
    /// The 70-place colour image, red, green and blue per place; addresses outside the layout are
    /// skipped.
    /// </summary>
    internal static byte[] Frame(IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        var frame = new byte[Places * 3];
        // Only pairs up to the shorter list are used. A null list leaves the whole frame black,
        // and it is still sent.
        int n = lights is null ? 0 : colors is null ? 0 : System.Math.Min(lights.Count, colors.Count);
        for (int i = 0; i < n; i++)
        {
            int led = lights[i].Address;
            // Addresses outside the layout are skipped before PlaceOf, so they never write into
            // the image.
            if (led < 0 || led >= HidFamilies.AnnePro2KeyroxLayouts.AnnePro2.Length)
                continue;

            int p = PlaceOf(led) * 3;
            int c = colors[i];
            // The colour is read as 0xRRGGBB. For example, 0x123456 gives the bytes 12 34 56.
            frame[p] = (byte)(c >> 16);
            frame[p + 1] = (byte)(c >> 8);
            frame[p + 2] = (byte)c;
        }

        return frame;
    }

    /// <summary>
    /// The frame cut into packets, each its own 64-byte output report.
    /// </summary>
    internal static List<byte[]> Reports(byte[] frame)
    {
        // The frame is 70 * 3 = 210 bytes. That gives 210 / 51 + 1 = 5 packets, and the last one
        // carries 210 % 51 = 6 bytes.
        int total = frame.Length / MessageLength + 1;
        int last = frame.Length % MessageLength;
        if (last == 0)
            last = MessageLength;

        var reports = new List<byte[]>(total);
        for (int seg = 0; seg < total; seg++)
        {
            var report = new byte[ReportLength];
            report[1] = 0x7B;
            report[2] = 0x10;
            report[3] = 0x41;
            // The packet count goes in the high nibble and the index in the low nibble, so five
            // packets are numbered 0x50 to 0x54. Both must stay below 16.
            report[4] = (byte)((total << 4) + seg);
            // This is the payload length plus 4: 55 for a full packet and 10 for the last of the
            // five.
            report[5] = (byte)((seg == total - 1 ? last : MessageLength) + 4);
            report[8] = 0x7D;
            report[9] = 0x20;
            report[10] = 0x03;
            report[11] = 0xFF;
            report[12] = 0x02;
            // The payload starts at byte 13, so 13 + 51 fills the 64-byte report exactly. Bytes
            // past the end of the frame stay zero.
            for (int i = 0; i < MessageLength; i++)
            {
                int k = seg * MessageLength + i;
                if (k < frame.Length)
                    report[13 + i] = frame[k];
            }

            reports.Add(report);
        }

        return reports;
    }

    internal sealed class Session : HidLightingSession
    {
        public override bool Feature => false;
        public override byte[][] CrashFrames => System.Array.Empty<byte[]>();

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait,
            IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            foreach (var report in Reports(Frame(lights, colors)))
            {
                // The first failed write ends the paint, and the remaining packets are not sent.
                if (!io.WriteOutput(report, 1000))
                    return HidLightingPaint.Failed;

                // The wait also follows the last packet, so a paint of five packets takes at least
                // 250 ms.
                wait(ReportWaitMs);
            }

            return HidLightingPaint.Sent;
        }

        /// <summary>
        /// Nothing is sent when the board is given back.
        /// </summary>
        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }
}
