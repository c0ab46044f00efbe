/*
 * Drives Razer Hanbo lighting over 65-byte output reports instead of feature reports. Match caches
 * one model per registration name, and the model's Begin builds a Session from the device table's
 * zone sizes. The first Paint arms the SpectrumCycle reports as crash frames and exchanges the
 * DirectMode reports. Each Paint then writes one palette per zone, slicing the flat colour list in
 * zone order. HandBack exchanges the crash frames and resets, so the next Paint enters direct mode
 * again.
 */
using System;
using System.Collections.Generic;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Razer Hanbo HID lighting family.
/// </summary>
internal sealed partial class RazerHanboLighting : IHidLightingFamily
{
    internal const string Detector = "DetectRazerHanboControllers";

    /// <summary>
    /// Byte 0 of every report stays zero, and byte 1 carries the command.
    /// </summary>
    internal const int ReportLength = 65;

    internal const int ReadMs = 2;

    /// <summary>
    /// Wait after each zone palette.
    /// </summary>
    internal const int ColorWaitMs = 2;

    internal const byte CommandMode = 0x82;
    internal const byte CommandEffect = 0x80;

    /// <summary>
    /// Zone 0's palette goes out under CommandPump and every later zone's under CommandFan.
    /// </summary>
    internal const byte CommandPump = 0x32;

    internal const byte CommandFan = 0x40;

    internal const int RepaintMs = 50;

    public static readonly RazerHanboLighting Instance = new RazerHanboLighting();

    private readonly Dictionary<string, HidLightingModel> _models = new();

    public string Name => "Razer Hanbo";

    /// <summary>
    /// Unlike the other Razer families, there is no feature report length check.
    /// </summary>
    public HidLightingModel? Match(HidCollectionInfo collection)
    {
        OpenRgbRegistration? entry = RazerHidTable.Match(collection, Detector);
        if (entry == null)
            return null;
        lock (_models)
        {
            if (!_models.TryGetValue(entry.Name, out HidLightingModel? model))
                _models[entry.Name] = model = Model(entry.Name, collection.ProductId);
            return model;
        }
    }

    internal HidLightingModel Model(string name, ushort productId)
    {
        RazerHidDevice? device = RazerHidTable.Device(productId);
        // An unknown product gets no zones, so Paint still enters direct mode but writes no
        // palettes.
        int[] zones = device == null ? [] : Array.ConvertAll(device.Zones, z => z.Count);
        return new HidLightingModel
        {
            Family = this,
            Name = name,
            Programs = VendorPrograms.Razer,
            Map = RazerHidTable.MapOf(productId),
            RepaintMs = RepaintMs,
            Begin = (io, wait) => io == null ? null : new Session(zones),
        };
    }

    /// <summary>A 65-byte output report: the command at byte 1, the arguments from byte 2.</summary>
    internal static unsafe byte[] Report(byte command, ReadOnlySpan<byte> arguments)
    {
        // Arguments get the 63 bytes after the command. A zone of more than 18 LEDs (7 + 3 × 19 =
        // 64 bytes) does not fit and CopyTo throws.
        var report = new byte[ReportLength];
        report[1] = command;
        arguments.CopyTo(report.AsSpan(2));
        return report;
    }

    /// <summary>
    /// Mode select and effect reports that hand the headset back to its spectrum cycle.
    /// </summary>
    internal static unsafe byte[][] SpectrumCycle()
    {
        // A mode select report with 0x01, followed by two effect reports.
        ReadOnlySpan<byte> select = stackalloc byte[] { 0x01 };
        ReadOnlySpan<byte> none = stackalloc byte[] { 0x01 };
        ReadOnlySpan<byte> ps5 = stackalloc byte[] { 0x01, 0x01 };
        return [Report(CommandMode, select), Report(CommandEffect, none), Report(CommandEffect, ps5)];
    }

    /// <summary>
    /// One zone's palette, green, red and blue per LED.
    /// </summary>
    internal static byte[] ZoneReport(int zone, ReadOnlySpan<int> colors)
    {
        // Bytes 2 to 5 stay zero. Example: 0x112233 is written as 0x22, 0x11, 0x33.
        var arguments = new byte[7 + 3 * colors.Length];
        arguments[0] = 0x01;
        arguments[1] = 0x07;
        arguments[6] = (byte)zone;
        for (int i = 0; i < colors.Length; ++i)
        {
            arguments[7 + 3 * i] = (byte)((colors[i] >> 8) & 0xFF);
            arguments[8 + 3 * i] = (byte)((colors[i] >> 16) & 0xFF);
            arguments[9 + 3 * i] = (byte)(colors[i] & 0xFF);
        }
        return Report(zone > 0 ? CommandFan : CommandPump, arguments);
    }

    /// <summary>
    /// Writes each report and reads its reply with a short wait.
    /// </summary>
    internal static bool Exchange(IHidReportChannel io, IEnumerable<byte[]> reports)
    {
        // One buffer is reused for every reply, and replies are not checked. The first failed
        // write stops the loop and returns false.
        var answer = new byte[ReportLength];
        foreach (byte[] report in reports)
        {
            if (!io.WriteOutput(report, 1000))
                return false;
            io.ReadInput(answer, 2);
        }
        return true;
    }

    internal sealed class Session : HidLightingSession
    {
        private readonly int[] _zones;
        private bool _direct;
        private byte[][] _crash = [];

        public Session(int[] zones)
        {
            _zones = zones;
        }

        /// <summary>
        /// False, so reports go out as output reports.
        /// </summary>
        public override bool Feature => false;
        public override byte[][] CrashFrames => _crash;

        public override HidLightingPaint Paint(IHidReportChannel io, Action<int>? wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            if (!_direct)
            {
                // Armed before the direct-mode exchange, so a failed exchange still leaves a
                // hand-back to send.
                _crash = RazerHanboLighting.SpectrumCycle();
                if (!RazerHanboLighting.Exchange(io, RazerHanboLighting.DirectMode()))
                    return HidLightingPaint.Failed;
                _direct = true;
            }
            // at runs across zones. With zones {4, 6}, colours 0–3 fill zone 0 and 4–9 fill zone
            // 1, and missing colours are black.
            int at = 0;
            for (int zone = 0; zone < _zones.Length; ++zone)
            {
                var zoneColors = new int[_zones[zone]];
                for (int i = 0; i < zoneColors.Length; ++i, ++at)
                    zoneColors[i] = colors != null && at < colors.Count ? colors[at] : 0;
                // Palette writes read no reply, and there is no retry path: a failed write fails
                // the paint.
                if (!io.WriteOutput(RazerHanboLighting.ZoneReport(zone, zoneColors), 1000))
                    return HidLightingPaint.Failed;
                wait?.Invoke(RazerHanboLighting.ColorWaitMs);
            }
            return HidLightingPaint.Sent;
        }

        /// <summary>
        /// If any write in the exchange fails, the crash frames stay armed for another attempt.
        /// </summary>
        public override bool HandBack(IHidReportChannel io, Action<int>? wait)
        {
            if (_crash.Length == 0)
                return true;
            if (!RazerHanboLighting.Exchange(io, _crash))
                return false;
            _direct = false;
            _crash = [];
            return true;
        }
    }
}
