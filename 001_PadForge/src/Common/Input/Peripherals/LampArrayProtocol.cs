using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The pure half of <see cref="LampArrayDriver"/>: the HID LampArray report layout, the
/// conversions between lamp colours and a lamp's own levels, the bytes of each report, the
/// run packing, and the checks of a device's declared report layout. No handle, no device.
///
/// Usage page 0x59 is the LampArray page, its top-level collection is usage 0x01, and inside
/// it each report is a collection named by its usage: 0x02 for the attributes, 0x20 to ask
/// for one lamp, 0x22 for what comes back, 0x50 for a multi update, 0x60 for a run of lamps,
/// 0x70 for autonomous mode. The fields inside keep one meaning wherever they appear: 0x21 is
/// the lamp identifier, 0x03 the lamp count, 0x23-0x25 the lamp's position, 0x26 its purposes,
/// 0x28-0x2B the four level counts, 0x2C whether the lamp takes a colour, and 0x51-0x54 the
/// channels an update carries.
///
/// The readers below read their fields at fixed offsets.
/// </summary>
internal static partial class LampArrayProtocol
{
    internal const ushort UsagePage = 0x59;
    internal const ushort LampArrayUsage = 0x01;
    internal const ushort AttributesReport = 0x02;
    internal const ushort RequestReport = 0x20;
    internal const ushort ResponseReport = 0x22;
    internal const ushort MultiUpdateReport = 0x50;
    internal const ushort RangeUpdateReport = 0x60;
    internal const ushort ControlReport = 0x70;

    internal const ushort LampCountUsage = 0x03;
    internal const ushort LampArrayKindUsage = 0x07;
    internal const ushort MinUpdateIntervalUsage = 0x08;
    internal const ushort LampIdUsage = 0x21;
    internal const ushort RedLevelCountUsage = 0x28;
    internal const ushort GreenLevelCountUsage = 0x29;
    internal const ushort BlueLevelCountUsage = 0x2A;
    internal const ushort IntensityLevelCountUsage = 0x2B;
    internal const ushort IsProgrammableUsage = 0x2C;
    internal const ushort RedUpdateChannelUsage = 0x51;
    internal const ushort GreenUpdateChannelUsage = 0x52;
    internal const ushort BlueUpdateChannelUsage = 0x53;
    internal const ushort IntensityUpdateChannelUsage = 0x54;
    internal const ushort LampUpdateFlagsUsage = 0x55;
    internal const ushort LampIdStartUsage = 0x61;
    internal const ushort LampIdEndUsage = 0x62;
    internal const ushort AutonomousModeUsage = 0x71;
    internal const ushort PositionXUsage = 0x23;
    internal const ushort PositionYUsage = 0x24;
    internal const ushort PositionZUsage = 0x25;
    internal const ushort LampPurposesUsage = 0x26;
    internal const ushort UpdateLatencyUsage = 0x27;
    internal const ushort InputBindingUsage = 0x2D;

    /// <summary>
    /// Purposes are bit flags, and a lamp may carry several. LightMapOf settles which one wins.
    /// </summary>
    internal const uint PurposeControl = 1;
    internal const uint PurposeAccent = 2;
    internal const uint PurposeBranding = 4;
    internal const uint PurposeStatus = 8;
    internal const int KindKeyboard = 1;
    internal const byte LampUpdateComplete = 1;

    /// <summary>Report ID, lamp count, bounding box, minimum update interval and kind: 23 bytes.</summary>
    internal const int AttributesLength = 23;

    /// <summary>Report ID and one lamp ID.</summary>
    internal const int RequestLength = 3;

    /// <summary>The above, the position, purposes, latency and level counts.</summary>
    internal const int ResponseLength = 29;

    /// <summary>Report ID, flags, first lamp, last lamp, and the four channel values.</summary>
    internal const int RangeUpdateLength = 10;

    /// <summary>Report ID and the autonomous flag.</summary>
    internal const int ControlLength = 2;

    /// <summary>A Lamp Count no real device reports; anything above it is a mangled read.</summary>
    internal const int MaxLamps = 4096;

    /// <summary>The shortest paint interval: no unit is painted faster than 30 Hz.</summary>
    internal const int PaintFloorMs = 33;

    /// <summary>The longest interval a device's stated update interval is held to.</summary>
    internal const int MaxIntervalMs = 1000;

    /// <summary>The most runs a frame is split into; a mapping that splits into more is lit as a whole.</summary>
    internal const int MaxRuns = 8;

    /// <summary>Autonomous, or controlled by this link.</summary>
    public static byte[] Control(byte reportId, bool autonomous) =>
        [reportId, autonomous ? (byte)1 : (byte)0];

    /// <summary>The request for one lamp's attributes.</summary>
    public static byte[] AttributesRequest(byte reportId, int lampId) =>
        [reportId, (byte)lampId, (byte)(lampId >> 8)];

    /// <summary>
    /// Report ID, the Lamp Update Complete flag, the first and last lamp as little-endian
    /// 16-bit values, then red, green, blue and intensity.
    /// </summary>
    public static byte[] RangeUpdate(
        byte reportId, bool complete,
        int start, int end, byte red, byte green, byte blue, byte intensity) =>
        [
            reportId, complete ? LampUpdateComplete : (byte)0,
            (byte)start, (byte)(start >> 8), (byte)end, (byte)(end >> 8),
            red, green, blue, intensity,
        ];

    /// <summary>Every lamp to intensity zero.</summary>
    public static byte[] AllOff(LampArrayUnit unit) =>
        RangeUpdate(unit.RangeId, true, 0, unit.LampCount - 1, 0, 0, 0, 0);

    /// <summary>
    /// The attributes report the device hands back: the 16-bit lamp count, the bounding box,
    /// the minimum update interval and the kind, each 32 bits.
    /// </summary>
    public static bool TryParseAttributes(ReadOnlySpan<byte> report, out LampArrayAttributes attributes)
    {
        attributes = default;
        if (report.Length < AttributesLength)
            return false;

        // Byte 0 is the report ID, bytes 1-2 the lamp count, then five 32-bit values from byte 3
        // ending at byte 22, hence 23 bytes. The count is not held to MaxLamps here.
        attributes = new LampArrayAttributes(
            LampCount: BinaryPrimitives.ReadUInt16LittleEndian(report[1..]),
            WidthUm: BinaryPrimitives.ReadUInt32LittleEndian(report[3..]),
            HeightUm: BinaryPrimitives.ReadUInt32LittleEndian(report[7..]),
            DepthUm: BinaryPrimitives.ReadUInt32LittleEndian(report[11..]),
            MinUpdateIntervalUs: BinaryPrimitives.ReadUInt32LittleEndian(report[15..]),
            Kind: BinaryPrimitives.ReadUInt32LittleEndian(report[19..]));
        return true;
    }

    /// <summary>
    /// One lamp's id and level counts from the lamp response report; position, purposes,
    /// latency and input binding belong to the full description.
    /// </summary>
    public static bool TryParseLampResponse(
        ReadOnlySpan<byte> report, out int lampId, out LampLevels levels)
    {
        lampId = 0;
        levels = default;
        if (report.Length < ResponseLength)
            return false;

        // The lamp ID sits at bytes 1-2, and position, purposes and latency fill bytes 3-22. The
        // four level counts sit at 23-26, red first, and the programmable flag at 27.
        lampId = BinaryPrimitives.ReadUInt16LittleEndian(report[1..]);
        levels = new LampLevels(
            report[27] != 0, report[23], report[24], report[25], report[26]);
        return true;
    }

    /// <summary>
    /// One lamp's full description: position, purposes, update latency, level counts and,
    /// when the report declares one, its input binding, read at the width
    /// <paramref name="bindingBits"/> gives (0 for none).
    /// </summary>
    public static bool TryParseLampDescription(
        ReadOnlySpan<byte> report, int bindingBits, out LampDescription lamp)
    {
        lamp = default;
        if (!TryParseLampResponse(report, out var lampId, out var levels))
            return false;

        ushort inputBinding = 0;
        // A 16-bit binding at bytes 28-29 needs a 30-byte report, one past ResponseLength, and a
        // shorter report leaves the binding at 0. An 8-bit binding at byte 28 lies inside the
        // length already checked.
        if (bindingBits == 16 && report.Length >= 30)
            inputBinding = BinaryPrimitives.ReadUInt16LittleEndian(report[28..]);
        else if (bindingBits == 8)
            inputBinding = report[28];

        lamp = new LampDescription(
            lampId,
            X: BinaryPrimitives.ReadUInt32LittleEndian(report[3..]),
            Y: BinaryPrimitives.ReadUInt32LittleEndian(report[7..]),
            Z: BinaryPrimitives.ReadUInt32LittleEndian(report[11..]),
            Purposes: BinaryPrimitives.ReadUInt32LittleEndian(report[15..]),
            LatencyUs: BinaryPrimitives.ReadUInt32LittleEndian(report[19..]),
            Levels: levels,
            InputBinding: inputBinding);
        return true;
    }

    /// <summary>
    /// The described lamps as a light map. On a keyboard a control lamp is a key, bound to
    /// the device's input when it names one; on any other device a control lamp is a
    /// numbered zone. Any other lamp is a logo, a status light, an edge or other, by its
    /// purposes in that order.
    /// </summary>
    public static LightMap LightMapOf(
        IReadOnlyList<LampDescription> lamps, int kind)
    {
        var lights = new List<LightInfo>(lamps?.Count ?? 0);
        // A null list gives an empty map rather than an exception.
        if (lamps == null)
            return new LightMap(lights, "LampArray");

        var nextZone = 0;
        foreach (var lamp in lamps)
        {
            // What a lamp is for decides what it answers to.
            var purposes = lamp.Purposes;
            LightInfo light;
            // The branch order is the precedence of purposes. On a keyboard, a control lamp is a
            // key even if it carries other purpose bits as well.
            if ((purposes & PurposeControl) != 0 && kind == KindKeyboard)
            {
                // An input binding of 0 means none, so the key then has no source.
                var scancode = lamp.InputBinding != 0;
                light = new LightInfo(
                    lamp.LampId, LightKind.Key, lamp.InputBinding,
                    scancode ? LightKeySource.Device : LightKeySource.None);
            }
            else if ((purposes & PurposeControl) != 0)
            {
                // Zones are numbered from 1 in lamp order, counting only control lamps on devices
                // other than keyboards.
                light = new LightInfo(lamp.LampId, LightKind.Zone)
                    { Zone = ++nextZone };
            }
            else if ((purposes & PurposeBranding) != 0)
            {
                light = new LightInfo(lamp.LampId, LightKind.Logo);
            }
            else if ((purposes & PurposeStatus) != 0)
            {
                light = new LightInfo(lamp.LampId, LightKind.Status);
            }
            else if ((purposes & PurposeAccent) != 0)
            {
                light = new LightInfo(lamp.LampId, LightKind.Edge);
            }
            else
            {
                light = new LightInfo(lamp.LampId, LightKind.Other);
            }

            // HasPosition is set for every lamp, whatever its coordinates.
            lights.Add(light with
            {
                X = (float)lamp.X, Y = (float)lamp.Y, HasPosition = true,
            });
        }

        return new LightMap(lights, "LampArray");
    }

    /// <summary>
    /// One of the device's own levels for a 0-255 channel, rounded to the nearest rather
    /// than floored. Shared with the per-lamp report packing, which has to agree with
    /// <see cref="ChannelValues"/> lamp by lamp.
    /// </summary>
    public static int Scale(int value, int levels)
    {
        // A lamp that declares no levels for a channel gets 0 there, whatever the colour.
        if (levels <= 0)
            return 0;
        // At 255 levels or more the channel already fits, so the value passes through unchanged.
        if (levels >= 255)
            return value;

        // Adding 127 before dividing by 255 rounds to the nearest level. For example, 128 on a
        // lamp with 3 levels gives (384 + 127) / 255 = 2, where flooring would give 1. For a 0-255
        // value the result always lies between 0 and levels.
        return (value * levels + 127) / 255;
    }

    /// <summary>
    /// Neighbouring lamps with identical levels as runs. No lamps give no runs; more runs
    /// than <see cref="MaxRuns"/>, or than the chain has slot-sized shares, give one run of
    /// every lamp.
    /// </summary>
    public static LampRun[] BuildRuns(
        IReadOnlyList<LampLevels> lamps, int multiUpdateSlots)
    {
        if (lamps == null || lamps.Count == 0)
            return [];

        // Neighbours whose levels are identical form one run.
        var runs = new List<LampRun>();
        var start = 0;
        // i runs one past the end so the last run is closed too. The bounds test comes first, so
        // lamps[i] is never read out of range.
        for (var i = 1; i <= lamps.Count; i++)
        {
            if (i >= lamps.Count || !(lamps[i] == lamps[start]))
            {
                runs.Add(new LampRun(start, i - 1, lamps[start]));
                start = i;
            }
        }

        // One run per slot-sized share of the chain at most, and one in all without slots.
        var slots = multiUpdateSlots > 0 ? (lamps.Count + multiUpdateSlots - 1) / multiUpdateSlots : 1;
        if (runs.Count <= MaxRuns && runs.Count <= slots)
            return runs.ToArray();

        // Over budget the whole mapping lights as one run at the lowest of its lamps' levels,
        // a level every lamp can show. Colour levels count only where a lamp is programmable.
        var programmable = false;
        // Starting at 255 lets Min find the lowest level. When no lamp is programmable, the colour
        // levels stay at 255 but the run is marked fixed, so ChannelValues never uses them.
        byte red = 255, green = 255, blue = 255, intensity = 255;
        foreach (var lamp in lamps)
        {
            intensity = System.Math.Min(intensity, lamp.Intensity);
            if (!lamp.Programmable)
                continue;

            programmable = true;
            red = System.Math.Min(red, lamp.Red);
            green = System.Math.Min(green, lamp.Green);
            blue = System.Math.Min(blue, lamp.Blue);
        }

        return [new LampRun(0, lamps.Count - 1,
            new LampLevels(programmable, red, green, blue, intensity))];
    }

    /// <summary>
    /// A 0xRRGGBB colour as a lamp's own channel values. A programmable lamp gets each colour
    /// scaled to its level counts and its full intensity while lit; a fixed one gets only an
    /// intensity, from its brightest channel, at least its lowest level while the colour is
    /// not black. One construction, so the per-lamp reports and the runs cannot disagree.
    /// </summary>
    public static (byte Red, byte Green, byte Blue, byte Intensity) ChannelValues(
        LampLevels levels, int rgb)
    {
        // Each cast keeps only the low 8 bits of the shifted value, so bits of rgb above 0xFFFFFF
        // are ignored.
        var red = (byte)(rgb >> 16);
        var green = (byte)(rgb >> 8);
        var blue = (byte)rgb;
        var lit = (red | green | blue) != 0;

        // A lit programmable lamp gets its full intensity level count whenever any channel is
        // nonzero, so its brightness comes from the colour channels alone.
        if (levels.Programmable)
            return (
                (byte)Scale(red, levels.Red),
                (byte)Scale(green, levels.Green),
                (byte)Scale(blue, levels.Blue),
                lit ? levels.Intensity : (byte)0);

        // A fixed-colour lamp has only intensity to show the colour with: its brightest
        // channel sets it, and non-black never rounds down to off.
        var bright = Scale(System.Math.Max(red, System.Math.Max(green, blue)), levels.Intensity);
        // Example: colour 0x000001 on a fixed lamp with 10 intensity levels scales to (10 + 127) /
        // 255 = 0, so it is raised to 1 to stay visible. Black still gives 0.
        if (lit && bright == 0 && levels.Intensity > 0)
            bright = 1;

        return (0, 0, 0, (byte)bright);
    }

    /// <summary>
    /// The reports one whole-unit colour becomes: one Range Update over every lamp at full
    /// intensity when the unit has no runs, otherwise one per run, scaled to that run's
    /// levels, the last one carrying Lamp Update Complete.
    /// </summary>
    public static byte[][] Frames(LampArrayUnit unit, int rgb)
    {
        var red = (byte)(rgb >> 16);
        var green = (byte)(rgb >> 8);
        byte blue = (byte)rgb;
        bool lit = (red | green | blue) != 0;

        var runs = unit.Runs;
        // With no runs, no per-lamp levels are known, so the raw 0-255 channels go out over the
        // whole unit with intensity 255 while lit.
        if (runs == null || runs.Count == 0)
        {
            // Without runs the colour goes out unscaled.
            return [RangeUpdate(
                unit.RangeId, true, 0, unit.LampCount - 1,
                red, green, blue, lit ? (byte)255 : (byte)0)];
        }

        var frames = new byte[runs.Count][];
        for (var i = 0; i < runs.Count; i++)
        {
            var (r, g, b, bright) = ChannelValues(runs[i].Levels, rgb);
            // Only the last report carries Lamp Update Complete; the earlier ones leave the update
            // open.
            frames[i] = RangeUpdate(
                unit.RangeId, i == runs.Count - 1, runs[i].Start, runs[i].End,
                r, g, b, bright);
        }

        return frames;
    }

    /// <summary>
    /// How many Multi Update reports it takes to cover every lamp of the unit; 1 when it
    /// declares no Multi Update report.
    /// </summary>
    public static int BackToBack(LampArrayUnit unit)
    {
        if (unit.MultiUpdateSlots <= 0)
            return 1;

        // This is a ceiling division: 10 lamps in 4 slots take 3 reports. A unit with no lamps
        // still counts as 1.
        return System.Math.Max(
            1, (unit.LampCount + unit.MultiUpdateSlots - 1) / unit.MultiUpdateSlots);
    }

    /// <summary>
    /// The reports one partial paint becomes. Consecutive due lamps showing the same channel
    /// values go out as one Range Update when the unit has no Multi Update report or the run
    /// is longer than its slots; otherwise due lamps are packed into Multi Update reports of
    /// up to the unit's slots, a later run too long for one report left to its own range.
    /// None of these reports carries Lamp Update Complete.
    /// </summary>
    public static List<LampReport> LampReports(
        LampArrayUnit unit, IReadOnlyList<int> colors,
        IReadOnlyList<int> due)
    {
        var reports = new List<LampReport>();
        var lamps = unit?.LampLevels;
        // Each due entry indexes both lamps and colors, so both must cover every lamp the due list
        // names.
        if (lamps == null || colors == null || due == null)
            return reports;

        var openBank = unit.MultiId != 0 && unit.MultiUpdateSlots > 0;
        var slots = unit.MultiUpdateSlots;

        // at only moves forward, by at least one lamp per pass, so the loop ends once every due
        // lamp is sent.
        for (var at = 0; at < due.Count;)
        {
            var end = RunEnd(lamps, colors, due, at);
            // A run longer than the Multi Update slots goes out as one Range Update. RunEnd
            // guarantees the lamp IDs from due[at] to due[end] are consecutive, so the range
            // covers exactly those lamps.
            if (!openBank || end - at + 1 > slots)
            {
                // One run of consecutive lamps sharing their channel values: one range.
                var lampCh = ChannelValues(lamps[due[at]], colors[due[at]]);
                reports.Add(new LampReport(RangeUpdate(
                    unit.RangeId, false, due[at], due[end],
                    lampCh.Red, lampCh.Green, lampCh.Blue, lampCh.Intensity), end - at + 1));
                at = end + 1;
                continue;
            }

            var ranges = new LampValues[slots];
            int filled = 0;
            // Each lamp takes one slot. A report holds at most slots lamps, and filled counts how
            // many went in.
            while (at + filled < due.Count && filled < slots)
            {
                var chain = at + filled;
                // The first lamp's run was already checked to fit above, so only later runs are
                // tested here. A run that fits may still be split over this report and the next.
                if (filled > 0 &&
                    RunEnd(lamps, colors, due, chain) - chain + 1 > slots)
                {
                    // A later run that can never fit whole waits for its own range.
                    break;
                }

                var (R, G, B, I) = ChannelValues(
                    lamps[due[chain]], colors[due[chain]]);
                ranges[filled++] = new LampValues(
                    (ushort)due[chain], R, G, B, I);
            }

            reports.Add(new LampReport(MultiUpdate(
                unit.MultiId, slots, false,
                ranges.AsSpan(0, filled)), filled));
            at += filled;
        }

        return reports;
    }

    /// <summary>
    /// The end of the run of due lamps consecutive from <paramref name="at"/> whose
    /// channel values match it.
    /// </summary>
    private static int RunEnd(
        IReadOnlyList<LampLevels> levels,
        IReadOnlyList<int> colors,
        IReadOnlyList<int> due, int at)
    {
        var first = ChannelValues(levels[due[at]], colors[due[at]]);
        var end = at;
        // A run needs lamp IDs that follow each other in the due list and identical channel values
        // after scaling. Two different colours that scale to the same levels share a run.
        while (end + 1 < due.Count && due[end + 1] == due[end] + 1 &&
               ChannelValues(levels[due[end + 1]], colors[due[end + 1]]) == first)
        {
            end++;
        }
        return end;
    }

    /// <summary>
    /// Sets Lamp Update Complete on a built report: byte 2 of a Multi Update report,
    /// byte 1 of any other.
    /// </summary>
    public static void MarkComplete(LampArrayUnit unit, byte[] frame)
    {
        // A MultiId of 0 means the unit has no Multi Update report. Every frame then gets the flag
        // at byte 1, where RangeUpdate puts it.
        frame[unit.MultiId != 0 && frame[0] == unit.MultiId ? 2 : 1] = 1;
    }

    /// <summary>
    /// How long one report should be held before the next so the device can settle it:
    /// its stated minimum update interval rounded up to whole milliseconds, at least 1 and
    /// at most <see cref="MaxIntervalMs"/>.
    /// </summary>
    public static int SettleMs(uint minUpdateIntervalUs) =>
        (int)System.Math.Clamp(((long)minUpdateIntervalUs + 999) / 1000, 1, MaxIntervalMs);

    /// <summary>
    /// How often this unit's surface is worth repainting: its stated minimum update interval
    /// rounded up to whole milliseconds, never shorter than <see cref="PaintFloorMs"/> and
    /// never longer than <see cref="MaxIntervalMs"/>.
    /// </summary>
    public static int PaintIntervalMs(uint minUpdateIntervalUs) =>
        (int)System.Math.Clamp(((long)minUpdateIntervalUs + 999) / 1000, PaintFloorMs, MaxIntervalMs);

    #region Accepted shapes

    /// <summary>
    /// The report layout a device declares, read off its value caps, or null with the reason
    /// in <paramref name="rejection"/>. Every report this file writes or reads must be a
    /// Feature report under its own nonzero report ID, each field at the width written here.
    /// Whether the lamp response describes lamps, the input binding's width and any Multi
    /// Update report are read as well.
    /// </summary>
    internal static LampArrayLayout CheckShape(
        IReadOnlyList<LampValueCap> caps, int featureLength, out string rejection)
    {
        rejection = null;
        caps ??= Array.Empty<LampValueCap>();

        // Each mandatory collection must exist and be a Feature report under one report ID and
        // link collection. It must also carry each named field once, at the width the writers and
        // readers above use.
        if (!Group(caps, AttributesReport, "attributes report", true, out var attributes, out rejection) ||
            !Field(attributes, "attributes report", LampCountUsage, 16, ref rejection) ||
            !Field(attributes, "attributes report", LampArrayKindUsage, 32, ref rejection) ||
            !Field(attributes, "attributes report", MinUpdateIntervalUsage, 32, ref rejection))
            return null;

        if (!Group(caps, RequestReport, "lamp request report", true, out var request, out rejection) ||
            !Field(request, "lamp request report", LampIdUsage, 16, ref rejection))
            return null;

        if (!Group(caps, ResponseReport, "lamp response report", true, out var response, out rejection) ||
            !Field(response, "lamp response report", LampIdUsage, 16, ref rejection))
            return null;

        // This relies on usages 0x28 to 0x2C being consecutive: the four level counts and the
        // programmable flag, one byte each.
        for (var usage = RedLevelCountUsage; usage <= IsProgrammableUsage; usage++)
        {
            if (!Field(response, "lamp response report", usage, 8, ref rejection))
                return null;
        }

        if (!Group(caps, RangeUpdateReport, "range update report", true, out var range, out rejection) ||
            !Field(range, "range update report", LampUpdateFlagsUsage, 8, ref rejection) ||
            !Field(range, "range update report", LampIdStartUsage, 16, ref rejection) ||
            !Field(range, "range update report", LampIdEndUsage, 16, ref rejection))
            return null;

        // Usages 0x51 to 0x54 are the four channels, consecutive and one byte each.
        for (var usage = RedUpdateChannelUsage; usage <= IntensityUpdateChannelUsage; usage++)
        {
            if (!Field(range, "range update report", usage, 8, ref rejection))
                return null;
        }

        if (!Group(caps, ControlReport, "control report", false, out var control, out rejection))
            return null;
        // The control report is optional, but when present it must carry the autonomous flag as
        // one byte.
        if (control.Count > 0 && !Field(control, "control report", AutonomousModeUsage, 8, ref rejection))
            return null;

        var ids = new List<byte>
        {
            attributes[0].ReportId, request[0].ReportId, response[0].ReportId, range[0].ReportId,
        };
        if (control.Count > 0)
            ids.Add(control[0].ReportId);

        // Every report built above puts its ID in byte 0, so an ID of 0 cannot be used. Two
        // collections under one ID could not be told apart.
        for (var i = 0; i < ids.Count; i++)
        {
            if (ids[i] == 0)
            {
                rejection = "one of its reports has no report ID";
                return null;
            }

            for (var j = 0; j < i; j++)
            {
                if (ids[j] == ids[i])
                {
                    rejection = $"two of its reports share report ID 0x{ids[i]:X2}";
                    return null;
                }
            }
        }

        // The lamp response is read at fixed offsets through byte 28, so shorter feature reports
        // cannot hold it.
        if (featureLength < ResponseLength)
        {
            rejection = $"its feature reports are {featureLength} bytes, too short for a lamp response of {ResponseLength}";
            return null;
        }

        // The Multi Update report's slots: how many lamp IDs it carries.
        var slots = 0;
        // Slots add up the lamp ID values over every cap of the Multi Update collection. A layout
        // with none gives 0, which MultiShape refuses.
        foreach (var cap in caps)
        {
            if (cap.UsagePage == UsagePage && cap.LinkUsagePage == UsagePage &&
                cap.LinkUsage == MultiUpdateReport &&
                LampIdUsage >= cap.UsageMin && LampIdUsage <= cap.UsageMax)
                slots += ValuesOf(cap, LampIdUsage);
        }

        // The optional fields report failure through a separate string, so their absence never
        // becomes the rejection and never refuses the device.
        string optional = null;
        var describesLamps =
            Field(response, "lamp response report", PositionXUsage, 32, ref optional) &&
            Field(response, "lamp response report", PositionYUsage, 32, ref optional) &&
            Field(response, "lamp response report", PositionZUsage, 32, ref optional) &&
            Field(response, "lamp response report", LampPurposesUsage, 32, ref optional) &&
            Field(response, "lamp response report", UpdateLatencyUsage, 32, ref optional);

        var bindingBits = 0;
        // The 8-bit width is tried first. A binding of any other width leaves bindingBits at 0,
        // and the binding is then not read.
        if (Field(response, "lamp response report", InputBindingUsage, 8, ref optional))
            bindingBits = 8;
        else if (Field(response, "lamp response report", InputBindingUsage, 16, ref optional))
            bindingBits = 16;

        byte multiId = 0;
        ushort multiLink = 0;
        // A Multi Update collection that fails its checks does not refuse the device; MultiId
        // simply stays 0.
        if (MultiShape(caps, slots, ids, out var multi))
        {
            multiId = multi.ReportId;
            multiLink = multi.LinkCollection;
        }

        return new LampArrayLayout(
            attributes[0].ReportId, request[0].ReportId, response[0].ReportId, range[0].ReportId,
            control.Count > 0 ? control[0].ReportId : (byte)0, control.Count > 0, featureLength)
        {
            AttributesLink = attributes[0].LinkCollection,
            RequestLink = request[0].LinkCollection,
            ResponseLink = response[0].LinkCollection,
            RangeLink = range[0].LinkCollection,
            ControlLink = control.Count > 0 ? control[0].LinkCollection : (ushort)0,
            MultiUpdateSlots = slots,
            MultiId = multiId,
            MultiLink = multiLink,
            InputBindingBits = bindingBits,
            DescribesLamps = describesLamps,
        };
    }

    /// <summary>
    /// Whether the Multi Update collection is one Feature report under its own report ID,
    /// carrying one lamp count, one flags byte, and <paramref name="slots"/> lamp IDs and
    /// channel values each.
    /// </summary>
    private static bool MultiShape(
        IReadOnlyList<LampValueCap> caps, int slots, List<byte> otherIds, out LampValueCap first)
    {
        first = default;
        // The report carries its lamp count as one 8-bit value, so more than 255 slots could not
        // be counted.
        if (slots <= 0 || slots > 255)
            return false;

        var multi = new List<LampValueCap>();
        foreach (var cap in caps)
        {
            if (cap.UsagePage == UsagePage && cap.LinkUsagePage == UsagePage &&
                cap.LinkUsage == MultiUpdateReport)
            {
                // Any Output cap in the collection refuses it, since only Feature reports are
                // driven.
                if (cap.Output)
                    return false;
                multi.Add(cap);
            }
        }

        if (multi.Count == 0)
            return false;

        first = multi[0];
        // The Multi Update ID must be nonzero and differ from every other report's ID.
        if (first.ReportId == 0 || otherIds.Contains(first.ReportId))
            return false;

        foreach (var cap in multi)
        {
            if (cap.ReportId != first.ReportId || cap.LinkCollection != first.LinkCollection)
                return false;
        }

        // Values returns -1 on a width mismatch, which never equals 1 or a positive slot count.
        return Values(multi, LampCountUsage, 8) == 1 &&
               Values(multi, LampUpdateFlagsUsage, 8) == 1 &&
               Values(multi, LampIdUsage, 16) == slots &&
               Values(multi, RedUpdateChannelUsage, 8) == slots &&
               Values(multi, GreenUpdateChannelUsage, 8) == slots &&
               Values(multi, BlueUpdateChannelUsage, 8) == slots &&
               Values(multi, IntensityUpdateChannelUsage, 8) == slots;
    }

    /// <summary>How many values of a usage the fields carry, or -1 when one is not <paramref name="bits"/> wide.</summary>
    private static int Values(List<LampValueCap> fields, ushort usage, int bits)
    {
        var count = 0;
        foreach (var cap in fields)
        {
            if (usage >= cap.UsageMin && usage <= cap.UsageMax)
            {
                // One cap of the wrong width spoils the whole count.
                if (cap.BitSize != bits)
                    return -1;
                count += ValuesOf(cap, usage);
            }
        }
        return count;
    }

    /// <summary>
    /// Whether Windows' parser, handed a known set of lamps field by field, builds the same
    /// Multi Update report <see cref="MultiUpdate"/> writes, in either order of the caps.
    /// </summary>
    internal static bool CheckMulti(
        LampArrayLayout layout, IReadOnlyList<LampValueCap> caps, ParserBuildFields build)
    {
        if (layout == null || layout.MultiId == 0 || build == null)
            return false;

        var slots = layout.MultiUpdateSlots;
        var lamps = new LampValues[slots];
        for (var i = 0; i < slots; i++)
        {
            // Every slot gets distinct values, so a field placed in the wrong slot or at the wrong
            // width changes the bytes and fails the comparison.
            lamps[i] = new LampValues(
                (ushort)(0x1100 + i), (byte)(0x10 + i), (byte)(0x40 + i), (byte)(0x70 + i), (byte)(0xA0 + i));
        }

        // The report is built with Lamp Update Complete set, matching the flags value 1 handed to
        // the parser.
        var expected = MultiUpdate(layout.MultiId, slots, true, lamps);
        // The order in which the parser fills caps is not assumed. The slots are tried in
        // data-index order and then reversed, and either match passes.
        foreach (var backward in new[] { false, true })
        {
            var fields = new List<ParserField>
            {
                new(LampCountUsage, (uint)slots),
                new(LampUpdateFlagsUsage, 1),
            };

            if (!AddSlots(fields, caps, layout, LampIdUsage, 2, backward, i => lamps[i].LampId) ||
                !AddSlots(fields, caps, layout, RedUpdateChannelUsage, 1, backward, i => lamps[i].Red) ||
                !AddSlots(fields, caps, layout, GreenUpdateChannelUsage, 1, backward, i => lamps[i].Green) ||
                !AddSlots(fields, caps, layout, BlueUpdateChannelUsage, 1, backward, i => lamps[i].Blue) ||
                !AddSlots(fields, caps, layout, IntensityUpdateChannelUsage, 1, backward, i => lamps[i].Intensity))
                return false;

            var built = build(layout.MultiId, layout.MultiLink, fields);
            // The built report may be longer than the expected bytes, so only its opening is
            // compared.
            if (built != null && built.Length >= expected.Length &&
                built.AsSpan(0, expected.Length).SequenceEqual(expected))
                return true;
        }

        return false;
    }

    /// <summary>
    /// The fields one usage of the Multi Update report takes: one array where a single cap
    /// carries every slot, otherwise one value per cap in data-index order.
    /// </summary>
    private static bool AddSlots(
        List<ParserField> fields, IReadOnlyList<LampValueCap> caps, LampArrayLayout layout,
        ushort usage, int bytes, bool backward, Func<int, int> value)
    {
        var matching = caps
            .Where(cap => !cap.Output && cap.UsagePage == UsagePage &&
                          cap.LinkUsage == MultiUpdateReport && cap.ReportId == layout.MultiId &&
                          usage >= cap.UsageMin && usage <= cap.UsageMax)
            .OrderBy(cap => cap.DataIndex)
            .ToList();
        var slots = layout.MultiUpdateSlots;

        // A single cap naming only this usage and carrying every slot is filled as one array, each
        // value little-endian when 2 bytes wide. A single slot goes through the per-cap path
        // instead.
        if (matching.Count == 1 && matching[0].UsageMin == matching[0].UsageMax &&
            ValuesOf(matching[0], usage) == slots && slots > 1)
        {
            var array = new byte[slots * bytes];
            for (var i = 0; i < slots; i++)
            {
                var v = value(i);
                array[i * bytes] = (byte)v;
                if (bytes == 2)
                    array[i * bytes + 1] = (byte)(v >> 8);
            }

            fields.Add(new ParserField(usage, 0, array));
            return true;
        }

        if (backward)
            matching.Reverse();

        var index = 0;
        foreach (var cap in matching)
        {
            // Otherwise each cap must carry this one usage exactly once; any other shape cannot be
            // filled field by field.
            if (ValuesOf(cap, usage) != 1 || cap.UsageMin != cap.UsageMax)
                return false;
            fields.Add(new ParserField(usage, (uint)value(index++), null, cap.DataIndex));
        }

        // The caps must cover every slot exactly.
        return index == slots;
    }

    /// <summary>
    /// Whether Windows' parser, handed a known lamp description, builds a lamp response that
    /// <see cref="TryParseLampDescription"/> reads back unchanged.
    /// </summary>
    internal static bool CheckDescriptions(LampArrayLayout layout, ParserBuild build)
    {
        if (layout == null || !layout.DescribesLamps || build == null)
            return false;

        // Each field gets a distinct value with differing bytes, so a swapped or shifted field
        // reads back different.
        var fields = new List<(ushort Usage, uint Value)>
        {
            (LampIdUsage, 0x1234u),
            (PositionXUsage, 0x11223344u),
            (PositionYUsage, 0x55667788u),
            (PositionZUsage, 0x0A0B0C0Du),
            (UpdateLatencyUsage, 0x01020304u),
            (LampPurposesUsage, 5u),
            (RedLevelCountUsage, 0xA1u),
            (GreenLevelCountUsage, 0xB2u),
            (BlueLevelCountUsage, 0xC3u),
            (IntensityLevelCountUsage, 0xD4u),
            (IsProgrammableUsage, 1u),
        };

        // The binding test value fits the declared width. With no binding the expected value is 0,
        // which is what TryParseLampDescription returns for width 0.
        var binding = layout.InputBindingBits == 16 ? 0xBEEFu : layout.InputBindingBits == 8 ? 0x2Cu : 0u;
        if (layout.InputBindingBits != 0)
            fields.Add((InputBindingUsage, binding));

        var built = build(layout.ResponseId, layout.ResponseLink, fields);
        return built != null && built[0] == layout.ResponseId &&
               TryParseLampDescription(built, layout.InputBindingBits, out var lamp) &&
               lamp == new LampDescription(
                   0x1234, 0x11223344, 0x55667788, 0x0A0B0C0D, 0x01020304, 5,
                   new LampLevels(true, 0xA1, 0xB2, 0xC3, 0xD4), (ushort)binding);
    }

    /// <summary>
    /// The caps of one report collection, refused when it is an Output report, missing while
    /// required, declared twice or spread over several report IDs.
    /// </summary>
    private static bool Group(
        IReadOnlyList<LampValueCap> caps, ushort linkUsage, string name, bool mandatory,
        out List<LampValueCap> group, out string rejection)
    {
        rejection = null;
        group = new List<LampValueCap>();
        var output = false;
        foreach (var cap in caps)
        {
            if (cap.UsagePage == UsagePage && cap.LinkUsagePage == UsagePage && cap.LinkUsage == linkUsage)
            {
                if (cap.Output)
                    output = true;
                else
                    group.Add(cap);
            }
        }

        // An Output cap refuses the collection even when Feature caps of it are present too.
        if (output)
        {
            rejection = $"its {name} (collection 0x{linkUsage:X2}) is an Output report, and only Feature reports are driven";
            return false;
        }

        if (group.Count == 0)
        {
            if (!mandatory)
                return true;
            rejection = $"it has no {name} (collection 0x{linkUsage:X2}) among its feature reports";
            return false;
        }

        foreach (var cap in group)
        {
            // All caps must share the first cap's report ID and link collection. The same ID under
            // another link collection counts as declaring the collection twice.
            if (cap.ReportId == group[0].ReportId && cap.LinkCollection == group[0].LinkCollection)
                continue;

            rejection = cap.ReportId == group[0].ReportId
                ? $"its {name} (collection 0x{linkUsage:X2}) is declared twice"
                : $"its {name} (collection 0x{linkUsage:X2}) is spread over report IDs 0x{group[0].ReportId:X2} and 0x{cap.ReportId:X2}";
            return false;
        }

        return true;
    }

    /// <summary>Whether the collection declares the usage exactly once, as one value of <paramref name="bits"/> bits.</summary>
    private static bool Field(
        List<LampValueCap> group, string name, ushort usage, int bits, ref string rejection)
    {
        var count = 0;
        LampValueCap found = default;
        foreach (var cap in group)
        {
            if (usage >= cap.UsageMin && usage <= cap.UsageMax)
            {
                found = cap;
                count++;
            }
        }

        // rejection is written only on failure, so an earlier message survives a chain of
        // successful calls.
        if (count == 0)
            rejection = $"its {name} has no usage 0x{usage:X2}";
        else if (count > 1)
            rejection = $"its {name} declares usage 0x{usage:X2} {count} times";
        else if (found.BitSize != bits)
            rejection = $"usage 0x{usage:X2} of its {name} is {found.BitSize} bits where {bits} are due";
        else if (ValuesOf(found, usage) != 1)
            rejection = $"usage 0x{usage:X2} of its {name} is an array of {ValuesOf(found, usage)}";
        else
            return true;

        return false;
    }

    /// <summary>
    /// How many values of <paramref name="usage"/> a cap carries: its whole count for a
    /// single usage, otherwise one per usage, the last usage taking any surplus.
    /// </summary>
    internal static int ValuesOf(LampValueCap cap, ushort usage)
    {
        // A ReportCount of 0 counts as 1. For example, a cap over usages 0x51 to 0x54 with
        // ReportCount 6 gives one value each to 0x51-0x53 and 3 to 0x54. A cap with a single usage
        // and ReportCount 8 gives that usage all 8.
        var count = System.Math.Max(1, (int)cap.ReportCount);
        var usages = cap.UsageMax - cap.UsageMin + 1;
        if (usages <= 1)
            return count;
        if (count <= usages)
            return 1;
        if (usage != cap.UsageMax)
            return 1;

        return count - usages + 1;
    }

    /// <summary>
    /// Null when Windows' parser, handed known values, builds the range update, control,
    /// lamp request and lamp response reports as this file writes and reads them; otherwise
    /// the first difference.
    /// </summary>
    internal static string CrossCheck(LampArrayLayout layout, ParserBuild build)
    {
        // Distinct test values in each byte make a misplaced field show in the hex.
        var range = build(layout.RangeId, layout.RangeLink, new (ushort Usage, uint Value)[]
        {
            (LampUpdateFlagsUsage, 1u),
            (LampIdStartUsage, 0x1234u),
            (LampIdEndUsage, 0x5678u),
            (RedUpdateChannelUsage, 0xA1u),
            (GreenUpdateChannelUsage, 0xB2u),
            (BlueUpdateChannelUsage, 0xC3u),
            (IntensityUpdateChannelUsage, 0xD4u),
        });
        // The expected report is built with complete set, to match the flags value 1.
        var mismatch = Mismatch("range update", range,
            RangeUpdate(layout.RangeId, true, 0x1234, 0x5678, 0xA1, 0xB2, 0xC3, 0xD4));
        if (mismatch != null)
            return mismatch;

        if (layout.HasControl)
        {
            var control = build(layout.ControlId, layout.ControlLink, new (ushort Usage, uint Value)[]
            {
                (AutonomousModeUsage, 1u),
            });
            mismatch = Mismatch("control", control, Control(layout.ControlId, true));
            if (mismatch != null)
                return mismatch;
        }

        var request = build(layout.RequestId, layout.RequestLink, new (ushort Usage, uint Value)[]
        {
            (LampIdUsage, 0x1234u),
        });
        mismatch = Mismatch("lamp request", request, AttributesRequest(layout.RequestId, 0x1234));
        if (mismatch != null)
            return mismatch;

        var response = build(layout.ResponseId, layout.ResponseLink, new (ushort Usage, uint Value)[]
        {
            (LampIdUsage, 0x1234u),
            (RedLevelCountUsage, 0xA1u),
            (GreenLevelCountUsage, 0xB2u),
            (BlueLevelCountUsage, 0xC3u),
            (IntensityLevelCountUsage, 0xD4u),
            (IsProgrammableUsage, 1u),
        });
        if (response == null)
            return "Windows' parser could not build its lamp response report";

        // The response is checked by reading it back rather than byte for byte. Position, purposes
        // and latency are not handed to the parser, so their bytes are left to it.
        if (response.Length < ResponseLength || response[0] != layout.ResponseId ||
            !TryParseLampResponse(response, out var lampId, out var levels) ||
            lampId != 0x1234 || levels != new LampLevels(true, 0xA1, 0xB2, 0xC3, 0xD4))
            return "Windows lays its lamp response report out as " + Hex(response, ResponseLength) +
                   ", with the lamp ID or the level counts away from bytes 1 to 2 and 23 to 27";

        return null;
    }

    /// <summary>Null when the built report opens with the expected bytes; otherwise what differs.</summary>
    private static string Mismatch(string name, byte[] built, byte[] expected)
    {
        if (built == null)
            return "Windows' parser could not build its " + name + " report";

        if (built.Length >= expected.Length && built.AsSpan(0, expected.Length).SequenceEqual(expected))
            return null;

        return $"Windows lays its {name} report out as {Hex(built, expected.Length)} where the LampArray layout is {Hex(expected, expected.Length)}";
    }

    /// <summary>The first <paramref name="count"/> bytes as space-separated hex.</summary>
    internal static string Hex(byte[] bytes, int count)
    {
        if (bytes == null)
            return "(none)";

        var text = new StringBuilder();
        // This stops at the shorter of count and the array, so a short report prints only what it
        // has.
        for (var i = 0; i < count && i < bytes.Length; i++)
        {
            if (i > 0)
                text.Append(' ');
            text.Append(bytes[i].ToString("X2"));
        }
        return text.ToString();
    }

    /// <summary>The runs as text, for the log.</summary>
    internal static string DescribeRuns(IReadOnlyList<LampRun> runs)
    {
        if (runs == null || runs.Count == 0)
            return "no runs";

        var text = new StringBuilder();
        foreach (var run in runs)
        {
            if (text.Length > 0)
                text.Append(", ");
            text.Append($"{run.Start}-{run.End} ");
            text.Append(!run.Levels.Programmable
                ? $"fixed I{run.Levels.Intensity}"
                : $"R{run.Levels.Red}/G{run.Levels.Green}/B{run.Levels.Blue}/I{run.Levels.Intensity}");
        }
        return text.ToString();
    }

    /// <summary>The lighting caps outside the Multi Update collection as text, for the log.</summary>
    internal static string DescribeCaps(IReadOnlyList<LampValueCap> caps)
    {
        var text = new StringBuilder();
        var count = 0;
        foreach (var cap in caps ?? Array.Empty<LampValueCap>())
        {
            // Multi Update caps are left out. Each entry reads report ID/link usage/usage range,
            // then bit size x report count.
            if (cap.UsagePage != UsagePage || cap.LinkUsage == MultiUpdateReport)
                continue;

            if (count++ > 0)
                text.Append(", ");
            text.Append($"{cap.ReportId:X2}/{cap.LinkUsage:X2}/{cap.UsageMin:X2}");
            if (cap.UsageMax != cap.UsageMin)
                text.Append($"-{cap.UsageMax:X2}");
            text.Append($" {cap.BitSize}x{cap.ReportCount}");
            if (cap.Output)
                text.Append(" out");
        }

        return count != 0 ? text.ToString() : "no lighting fields";
    }

    #endregion

    /// <summary>One built report: its bytes and how many lamps they carry.</summary>
    public readonly record struct LampReport(byte[] Frame, int Lamps);

    #region Parsers under test

    /// <summary>
    /// One field as handed to a report builder: a usage with its value, or with the bytes of
    /// a whole array, and the data index of the cap it fills (-1 for none).
    /// </summary>
    internal readonly record struct ParserField(
        ushort Usage, uint Value, byte[]? Array = null, int DataIndex = -1);

    /// <summary>
    /// Builds a report from usages and their values, under the given report ID and link
    /// collection.
    /// </summary>
    internal delegate byte[] ParserBuild(
        byte reportId, ushort linkCollection,
        IReadOnlyList<(ushort Usage, uint Value)> fields);

    /// <summary>
    /// Builds a report from fields that may carry whole arrays and the data index of the cap
    /// they fill.
    /// </summary>
    internal delegate byte[] ParserBuildFields(
        byte reportId, ushort linkCollection, IReadOnlyList<ParserField> fields);

    #endregion
}
