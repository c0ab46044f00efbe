using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

/// <summary>Static light clusters: each zone set to the colour with its own fixed-colour write.
/// Fallback when a device has no usable per-key light engine.</summary>
internal class ClusterPlan : HidppLightPlan
{
    public const int ClusterGapMs = 8;
    public const int ClusterPaintMs = 50;

    private const byte Both = 3;

    protected readonly HidppUnit Unit;
    protected readonly byte Effect;

    /// <summary>
    /// The base gets MaxClaimLevel clamped to 0..2, so Claim, KeepAlive and HandBack only ever see
    /// levels in that range.
    /// </summary>
    public ClusterPlan(HidppUnit unit, byte effectIndex)
        : base(unit, System.Math.Clamp(unit.MaxClaimLevel, 0, 2))
    {
        Unit = unit;
        Effect = effectIndex;
    }

    public override int FrameGapMs => ClusterGapMs;
    public override int PaintMs => ClusterPaintMs;

    /// <summary>
    /// Null when the mode feature id or index is 0; SwitchesMode is then always false.
    /// </summary>
    public override byte[] ModeRead => Unit.ModeFeatureId != 0 && Unit.ModeIndex != 0
        ? HidppUnitProtocol.ModeRead(Unit.ModeFeatureId, Device, Unit.ModeIndex)
        : null;

    public override byte ModeOf(HidppReply reply) => reply.Param(0);

    /// <summary>
    /// The mode changes only at level 2, and only when the device was in its on-board mode, so
    /// HandBack has a mode to restore.
    /// </summary>
    public override bool SwitchesMode(int level, byte savedMode) =>
        level >= 2 && ModeRead != null
        && savedMode == HidppUnitProtocol.OnBoardMode(Unit.ModeFeatureId);

    public override HidppStep[] Claim(int level, byte savedMode)
    {
        var steps = new List<HidppStep>(4);
        if (SwitchesMode(level, savedMode))
        {
            steps.Add(Write(HidppUnitProtocol.ModeWrite(
                Unit.ModeFeatureId, Device, Unit.ModeIndex,
                HidppUnitProtocol.HostMode(Unit.ModeFeatureId))));
        }
        if (level <= 0)
        {
            steps.Add(Write(HidppUnitProtocol.RgbSwControl(Device, Effect, 1, 0)));
        }
        else
        {
            // Level 1 and up send three writes in this order: control with 7, full power, then
            // control with 5. AddHold repeats power and control 5 in the reverse order.
            steps.Add(Write(HidppUnitProtocol.RgbSwControl(Device, Effect, Both, 7)));
            steps.Add(Write(HidppUnitProtocol.RgbPowerFull(Device, Effect)));
            steps.Add(Write(HidppUnitProtocol.RgbSwControl(Device, Effect, Both, 5)));
        }
        return steps.ToArray();
    }

    public override HidppStep[] Paint(int rgb, bool full)
    {
        var steps = new List<HidppStep>(Unit.Zones.Length);
        AddClusters(steps, rgb);
        return steps.ToArray();
    }

    public override HidppStep[] KeepAlive(int level, int rgb, bool painted)
    {
        var steps = new List<HidppStep>(Unit.Zones.Length + 2);
        AddHold(steps, level);
        AddClusters(steps, rgb);
        return steps.ToArray();
    }

    public override HidppStep[] HandBack(int level, byte savedMode)
    {
        // The light is released before the mode is restored, which reverses the order Claim used.
        var steps = new List<HidppStep>(2)
        {
            Write(HidppUnitProtocol.RgbSwControl(Device, Effect, 0, 0))
        };
        if (SwitchesMode(level, savedMode))
        {
            steps.Add(Write(HidppUnitProtocol.ModeWrite(
                Unit.ModeFeatureId, Device, Unit.ModeIndex, savedMode)));
        }
        return steps.ToArray();
    }

    /// <summary>The steps that keep the light software-controlled between paints.</summary>
    protected void AddHold(List<HidppStep> steps, int level)
    {
        if (level <= 0)
        {
            steps.Add(Write(HidppUnitProtocol.RgbSwControl(Device, Effect, 1, 0)));
        }
        else
        {
            steps.Add(Write(HidppUnitProtocol.RgbSwControl(Device, Effect, Both, 5)));
            steps.Add(Write(HidppUnitProtocol.RgbPowerFull(Device, Effect)));
        }
    }

    protected void AddClusters(List<HidppStep> steps, int rgb)
    {
        foreach (var zone in Unit.Zones)
        {
            // rgb is packed as 0xRRGGBB: 0x12AB34 gives 0x12, 0xAB and 0x34. Bits above 23 are
            // dropped.
            steps.Add(Write(HidppUnitProtocol.RgbFixedColor(Device, Effect, zone,
                (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb)));
        }
    }

    // Each zone is its own light, matched to the map by its address.
    private LightMap _clusterLights;

    public override LightMap Lights => _clusterLights ??= HidppKeyMap.Zones(Unit);

    public override HidppStep[] PaintLights(LightMap map, int[] colors, int[] shown, bool full)
    {
        if (Lights == null) return null;
        var steps = new List<HidppStep>(Unit.Zones.Length);
        // Static clusters hold until set, so only changed zones travel.
        AddClusterColors(steps, map, colors, full ? null : shown);
        // Nothing changed: send every zone again.
        if (steps.Count == 0) AddClusterColors(steps, map, colors, null);
        return steps.ToArray();
    }

    public override HidppStep[] KeepAliveLights(int level, LightMap map, int[] colors, bool painted)
    {
        if (Lights == null) return null;
        var steps = new List<HidppStep>(Unit.Zones.Length + 2);
        AddHold(steps, level);
        AddClusterColors(steps, map, colors, null);
        return steps.ToArray();
    }

    private void AddClusterColors(List<HidppStep> steps, LightMap map, int[] colors, int[] shown)
    {
        // Only the first min(map, colors) lights are looked at, and shown must be at least that
        // long. A light whose address matches no zone gets no write. Zones that share an address
        // each get one.
        for (int i = 0; i < map.Lights.Count && i < colors.Length; i++)
        {
            if (shown != null && shown[i] == colors[i]) continue;
            foreach (var zone in Unit.Zones)
            {
                if (zone.Zone != map.Lights[i].Address) continue;
                steps.Add(Write(HidppUnitProtocol.RgbFixedColor(Device, Effect, zone,
                    (byte)(colors[i] >> 16), (byte)(colors[i] >> 8), (byte)colors[i])));
            }
        }
    }
}

/// <summary>The per-key light engine the device reports: the zones get their fixed colours,
/// then every key is written through the engine and the frame is committed.</summary>
internal sealed class ClusterStreamPlan : ClusterPlan
{
    private const int NoColor = -1;

    public ClusterStreamPlan(HidppUnit unit, byte effectIndex)
        : base(unit, effectIndex)
    {
    }

    /// <summary>True when the device reports everything the per-key engine needs to run;
    /// otherwise the static plan is used.</summary>
    public static bool Fits(HidppUnit unit) =>
        unit.PerKeyFeatureId == 32897 && unit.PerKeyIndex != 0
        && unit.PerKeyMin != 0 && unit.PerKeyMax >= unit.PerKeyMin;

    private bool OneByOne => !Unit.IsKeyboardKind;

    public override HidppStep[] Paint(int rgb, bool full)
    {
        var steps = new List<HidppStep>(Unit.Zones.Length + 5);
        // A full paint sets the zones, selects host streaming and commits a frame. The frame below
        // is then committed again, so a full paint sends two frames and other paints send one.
        if (full)
        {
            AddClusters(steps, rgb);
            if (Unit.HostStreamingIndex >= 0)
            {
                steps.Add(new HidppStep(HidppUnitProtocol.RgbHostStreaming(
                    Device, Effect, (byte)Unit.HostStreamingIndex), HidppStepKind.Select));
            }
            AddFrame(steps, rgb);
        }
        AddFrame(steps, rgb);
        return steps.ToArray();
    }

    public override HidppStep[] KeepAlive(int level, int rgb, bool painted) =>
        Paint(rgb, full: !painted);

    // The claim is read back: it stands while the control bit is set.
    public override byte[] ClaimRead => HidppUnitProtocol.RgbSwControlRead(Device, Effect);

    /// <summary>
    /// The claim stands while bit 0 of reply byte 1 is set.
    /// </summary>
    public override bool ClaimStands(HidppReply reply) =>
        (reply.Param(1) & 1) != 0;

    /// <summary>The plan to fall back on without the per-key engine: every zone, in its own order.</summary>
    public override HidppLightPlan WithoutPerKey => new ClusterPlan(Unit, Effect);

    // The engine's own lights, one per key.
    private LightMap _keyLights;

    public override LightMap Lights => _keyLights ??= HidppKeyMap.Of(Unit);

    // Keep-alive repaints every key, in full when nothing has been painted yet.
    public override HidppStep[] KeepAliveLights(int level, LightMap map, int[] colors, bool painted) =>
        PaintLights(map, colors, shown: null, full: !painted);

    public override HidppStep[] PaintLights(LightMap map, int[] colors, int[] shown, bool full)
    {
        if (Lights == null) return null;
        var steps = new List<HidppStep>();
        // Taken over every colour, including any past the end of the map.
        var common = MostCommon(colors);
        if (full)
        {
            AddClusters(steps, common);
            if (Unit.HostStreamingIndex >= 0)
            {
                steps.Add(new HidppStep(HidppUnitProtocol.RgbHostStreaming(
                    Device, Effect, (byte)Unit.HostStreamingIndex), HidppStepKind.Select));
            }
            AddFrame(steps, common);
        }
        // Keyboards start from one range in the most common colour and write the rest over it;
        // other devices write every key on its own.
        var keys = new List<HidppStep>();
        var sent = new int[colors.Length];
        // Devices that are not keyboards start from NoColor, so every key is written. Keyboards
        // first get one range in the common colour, so only keys of another colour follow.
        if (OneByOne) System.Array.Fill(sent, NoColor); else { keys.Add(Range(common)); System.Array.Fill(sent, common); }
        AddZones(keys, map, colors, sent);
        if (shown != null && !full)
        {
            // The changes against what is shown, when they take no more writes.
            var set = new List<HidppStep>();
            AddZones(set, map, colors, shown);
            // With full set, or with nothing shown, the writes from the fresh base are always
            // used. On a tie the change-only set wins.
            if (set.Count <= keys.Count) keys = set;
        }
        steps.AddRange(keys);
        // The commit is added even when no key write precedes it.
        steps.Add(new HidppStep(HidppUnitProtocol.PerKeyFrameEnd(Device, Unit.PerKeyIndex), HidppStepKind.Commit));
        return steps.ToArray();
    }

    private void AddZones(List<HidppStep> steps, LightMap map, int[] colors, int[] shown)
    {
        // Grouped by the colour they carry; runs of three or more go as ranges, the rest as lists.
        var byColor = new SortedDictionary<int, List<byte>>();
        for (int i = 0; i < map.Lights.Count && i < colors.Length; i++)
        {
            var address = map.Lights[i].Address;
            // Addresses travel as one byte, and 0 and 255 are never sent.
            if (address < 1 || address > 254 || colors[i] == shown[i]) continue;
            if (!byColor.TryGetValue(colors[i], out var addresses)) byColor[colors[i]] = addresses = new List<byte>();
            addresses.Add((byte)address);
        }
        var singles = new List<(byte Zone, int Rgb)>();
        foreach (var (color, addresses) in byColor)
        {
            // A colour held by one key, or any colour on a device that is not a keyboard, goes
            // into the four-per-request individual writes.
            if (addresses.Count == 1 || OneByOne)
            {
                foreach (var address in addresses) singles.Add((address, color));
                continue;
            }
            addresses.Sort();
            var ranges = new List<(byte Min, byte Max, int Rgb)>();
            var loose = new List<byte>();
            int run = 0;
            // Finds runs of consecutive addresses. For 3,4,5,9 the run 3..5 becomes a range and 9
            // is written loose.
            for (int j = 1; j <= addresses.Count; j++)
            {
                if (j < addresses.Count && addresses[j] == addresses[j - 1] + 1) continue;
                if (j - run >= 3) ranges.Add((addresses[run], addresses[j - 1], color));
                else for (int k = run; k < j; k++) loose.Add(addresses[k]);
                run = j;
            }
            // Up to three ranges fit in one request.
            for (int j = 0; j < ranges.Count; j += 3)
            {
                steps.Add(Stream(HidppUnitProtocol.PerKeyRanges(Device, Unit.PerKeyIndex,
                    ranges.GetRange(j, System.Math.Min(3, ranges.Count - j)))));
            }
            // Up to thirteen keys of one colour fit in one request.
            for (int j = 0; j < loose.Count; j += 13)
            {
                steps.Add(Stream(HidppUnitProtocol.PerKeySingleValue(Device, Unit.PerKeyIndex, color,
                    loose.GetRange(j, System.Math.Min(13, loose.Count - j)))));
            }
        }
        // On devices that are not keyboards, keys go out in address order. On keyboards they
        // follow colour order, from the sorted dictionary.
        if (OneByOne) singles.Sort((a, b) => a.Zone.CompareTo(b.Zone));
        for (int j = 0; j < singles.Count; j += 4)
        {
            steps.Add(Stream(HidppUnitProtocol.PerKeyIndividual(Device, Unit.PerKeyIndex,
                singles.GetRange(j, System.Math.Min(4, singles.Count - j)))));
        }
    }

    // The most common colour (ties to the lowest value): the base of a range write, with
    // the exceptions written after it.
    internal static int MostCommon(int[] colors)
    {
        var counts = new Dictionary<int, int>();
        int best = 0, bestCount = 0;
        foreach (var rgb in colors)
        {
            counts.TryGetValue(rgb, out var count);
            counts[rgb] = ++count;
            // For {5, 7, 7, 5}, 7 leads at first, then 5 ties it and wins as the lower value. An
            // empty array gives 0.
            if (count > bestCount || count == bestCount && rgb < best) { best = rgb; bestCount = count; }
        }
        return best;
    }

    private static HidppStep Stream(byte[] frame) => new(frame, HidppStepKind.Stream);

    /// <summary>
    /// Covers PerKeyMin..PerKeyMax, which Fits requires to be non-zero and ordered.
    /// </summary>
    private HidppStep Range(int rgb) =>
        Stream(HidppUnitProtocol.PerKeyRange(Device, Unit.PerKeyIndex, Unit.PerKeyMin, Unit.PerKeyMax,
            (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb));

    private void AddFrame(List<HidppStep> steps, int rgb)
    {
        if (OneByOne)
        {
            // One key at a time, four to a request.
            var addresses = new List<(byte Zone, int Rgb)>(Unit.PerKeyZones.Length);
            foreach (var address in Unit.PerKeyZones) addresses.Add((address, rgb));
            for (int i = 0; i < addresses.Count; i += 4)
            {
                steps.Add(Stream(HidppUnitProtocol.PerKeyIndividual(Device, Unit.PerKeyIndex,
                    addresses.GetRange(i, System.Math.Min(4, addresses.Count - i)))));
            }
        }
        else steps.Add(Range(rgb));
        steps.Add(new HidppStep(HidppUnitProtocol.PerKeyFrameEnd(Device, Unit.PerKeyIndex), HidppStepKind.Commit));
    }
}
