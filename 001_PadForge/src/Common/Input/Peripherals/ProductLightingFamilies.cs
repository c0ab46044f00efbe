/*
 * Recognises vendor 0x2F0E HID collections through the OpenRGB registrations and, for the Streak
 * 65 product id only, returns a cached model with one zone light. The model's Begin creates a
 * Session that keeps the product id and picks the report format from it. For the Streak 65 it
 * sends one 64-byte report with a single RGB color. For other ids it packs per-LED colors into a
 * body that Request cuts into 65-byte chunks. KeepAlive sends the short 0x07 request as one chunk.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PadForge.Common.Input.Peripherals.HidFamilies;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Fnatic Streak keyboard lighting.
///
/// <para>The full and Mini boards take per-LED colors as a request split into
/// 65-byte output reports. The Streak 65 is a single zone written in one 64-byte
/// report. A short keep-alive request holds the colors while idle.</para>
/// </summary>
internal sealed class FnaticStreakLighting : IHidLightingFamily
{
    internal const string OpenRgbFamily = "FnaticStreakController";
    internal const ushort VendorId = 0x2F0E;
    internal const ushort MiniStreakPid = 0x0102;
    internal const ushort Streak65Pid = 0x0105;
    internal const int PacketSize = 65;
    internal const int Streak65Size = 64;
    internal const int Payload = 57;
    internal const int FullLeds = 124;
    internal const int MiniLeds = 106;
    internal const int IdleMs = 500;
    internal const int CheckMs = 100;
    internal const int RepaintMs = 50;

    public string Name => "Fnatic";
    public static readonly FnaticStreakLighting Instance = new();
    private readonly KeyboardLedNames.ModelCache _models = new();

    /// <summary>
    /// Returns null for a null collection, another vendor, no registration, any product id other
    /// than the Streak 65, or too short an output report. Otherwise the model comes from _models
    /// under the first registration's name.
    /// </summary>
    public HidLightingModel Match(HidCollectionInfo collection)
    {
        if (collection == null || collection.VendorId != VendorId)
            return null;
        var matches = OpenRgbRegistrations.Match(OpenRgbFamily, collection);
        if (matches.Count == 0)
            return null;
        ushort pid = collection.ProductId;
        // Only the Streak 65's single zone is built: the full and Mini boards wait for
        // KeyboardLedNames' Fnatic tables, which no file shows (README, peripherals).
        if (pid != Streak65Pid)
            return null;
        // Only the Streak 65 gets past the check above, so this is 64 in practice.
        int minimumOutput = pid == Streak65Pid ? Streak65Size : PacketSize;
        if (collection.OutputReportLength < minimumOutput)
            return null;
        return _models.Get(matches[0].Name, () => Model(matches[0].Name, pid));
    }

    internal static List<LightInfo> Lights(ushort pid)
    {
        if (pid == Streak65Pid)
            return new List<LightInfo> { new(0, LightKind.Zone, 0, LightKeySource.None) { Zone = 1 } };
        // (not built yet: the full and Mini boards' LED names; README, peripherals)
        // if (pid == MiniStreakPid)
        //     return KeyboardLedNames.FromNames(KeyboardLedNames.FnaticMiniNames, i => i, MiniLeds);
        // return KeyboardLedNames.FromNames(KeyboardLedNames.FnaticFullNames, i => i, FullLeds);
        return [];
    }

    private HidLightingModel Model(string name, ushort pid) =>
        new()
        {
            Family = this,
            Name = name,
            Map = new LightMap(Lights(pid), "OpenRGB RGBController_FnaticStreak.cpp") { Product = $"fnatic:{VendorId:X4}:{pid:X4}" },
            RepaintMs = RepaintMs,
            KeepAliveMs = CheckMs,
            KeepAliveIdleMs = IdleMs,
            Begin = (_, _) => new Session(pid),
        };

    /// <summary>
    /// Every report leaves byte 0 zero and puts the request code at 1. It writes the total body
    /// length as a 24-bit little-endian value at 2..4 and the chunk offset the same way at 5..7,
    /// with up to 57 body bytes from 8. For example, the full board's 2-byte prefix plus 372 color
    /// bytes gives 374 bytes, sent as 7 reports at offsets 0, 57 … 342, the last carrying 32 bytes.
    /// An empty body yields no reports.
    /// </summary>
    internal static List<byte[]> Request(ReadOnlySpan<byte> prefix, ReadOnlySpan<byte> data)
    {
        int length = prefix.Length + data.Length;
        var body = new byte[length];
        prefix.CopyTo(body);
        data.CopyTo(body.AsSpan(prefix.Length));
        // The body's first byte is repeated as the code in every chunk. Callers pass a non-empty
        // prefix, so this is the prefix's first byte.
        byte code = body[0];
        var reports = new List<byte[]>();

        for (int offset = 0; offset < length; offset += Payload)
        {
            var report = new byte[PacketSize];
            report[1] = code;
            report[2] = (byte)length;
            report[3] = (byte)(length >> 8);
            report[4] = (byte)(length >> 16);
            report[5] = (byte)offset;
            report[6] = (byte)(offset >> 8);
            report[7] = (byte)(offset >> 16);
            body.AsSpan(offset, Math.Min(Payload, length - offset)).CopyTo(report.AsSpan(8));
            reports.Add(report);
        }
        return reports;
    }

    /// <summary>
    /// A one-byte body always makes exactly one report, so taking [0] is safe here. That report
    /// carries code 0x07, length 1, offset 0 and 0x07 again at index 8.
    /// </summary>
    internal static byte[] KeepAlive() => Request(stackalloc byte[1] { 0x07 }, ReadOnlySpan<byte>.Empty)[0];

    /// <summary>
    /// KeyboardLedNames.ByAddress turns the lights and colors into one value per LED address. Each
    /// 0xRRGGBB value is split into R, G, B bytes, so 0x112233 becomes 0x11, 0x22, 0x33. On a Mini
    /// board, 106 LEDs give 318 bytes, plus the prefix makes 320, which is 6 reports.
    /// </summary>
    internal static List<byte[]> Picture(int leds, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
    {
        int[] values = KeyboardLedNames.ByAddress(lights, colors, leds);
        var payload = new byte[leds * 3];
        for (int led = 0; led < leds; led++)
        {
            payload[led * 3] = (byte)(values[led] >> 16);
            payload[led * 3 + 1] = (byte)(values[led] >> 8);
            payload[led * 3 + 2] = (byte)values[led];
        }
        return Request(stackalloc byte[2] { 0x0F, 0x03 }, payload);
    }

    /// <summary>
    /// Fixed header bytes, then 0xFF in bytes 9 to 24, then the color as R, G, B in bytes 25 to 27.
    /// </summary>
    internal static byte[] Streak65Picture(int color)
    {
        var report = new byte[Streak65Size];
        report[0] = 0x0F; report[1] = 0x15; report[7] = 0x0F; report[8] = 0x03;
        for (int i = 9; i < 25; i++) report[i] = 0xFF;
        report[25] = (byte)(color >> 16); report[26] = (byte)(color >> 8); report[27] = (byte)color;
        return report;
    }

    internal sealed class Session : HidLightingSession
    {
        private readonly ushort _pid;
        public Session(ushort pid)
        {
            _pid = pid;
        }

        public override bool Feature => false;
        public override byte[][] CrashFrames => Array.Empty<byte[]>();

        /// <summary>
        /// The Streak 65 reads only address 0 from ByAddress. Multi-report paints stop at the first
        /// failed write, so the reports sent before it stay written.
        /// </summary>
        public override HidLightingPaint Paint(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors)
        {
            if (io == null)
                return HidLightingPaint.Failed;
            if (_pid == Streak65Pid)
            {
                int color = KeyboardLedNames.ByAddress(lights, colors, 1)[0];
                if (!io.WriteOutput(Streak65Picture(color), 1000))
                    return HidLightingPaint.Failed;
            }
            else
            {
                List<byte[]> reports = Picture(_pid == MiniStreakPid ? MiniLeds : FullLeds, lights, colors);
                foreach (byte[] data in reports)
                {
                    if (!io.WriteOutput(data, 1000))
                        return HidLightingPaint.Failed;
                }
            }
            return HidLightingPaint.Sent;
        }

        public override bool KeepAlive(IHidReportChannel io, Action<int> wait, IReadOnlyList<LightInfo> lights, IReadOnlyList<int> colors) =>
            io != null && io.WriteOutput(FnaticStreakLighting.KeepAlive(), 1000);

        /// <summary>
        /// Writes nothing on hand-back and always reports success.
        /// </summary>
        public override bool HandBack(IHidReportChannel io, Action<int> wait) => true;
    }
}

/// <summary>One LED of a GaiZhongGai keyboard: its number, name and matrix position.</summary>
internal readonly record struct GaiZhongGaiLed(int Number, string Name, byte Row, byte Col);
