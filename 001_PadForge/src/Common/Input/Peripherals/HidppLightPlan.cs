namespace PadForge.Common.Input.Peripherals;

/// <summary>One packet to send, and what kind of step it is.</summary>
internal readonly record struct HidppStep(byte[] Frame, HidppStepKind Kind = HidppStepKind.Write);

/// <summary>
/// How the renderer drives one board's lighting: the frames that take control, paint a colour,
/// keep it shown and hand control back.
/// </summary>
internal abstract class HidppLightPlan
{
    /// <summary>How long a packet waits for its answer.</summary>
    public const int AckTimeoutMs = 60;

    /// <summary>Consecutive paints the board doesn't acknowledge before the renderer stops.</summary>
    public const int FailedPaintLimit = 5;

    protected readonly byte Device;

    protected HidppLightPlan(HidppUnit unit, int maxLevel)
    {
        Device = unit.DeviceIndex;
        MaxLevel = maxLevel;
    }

    /// <summary>The pause between frames, in milliseconds.</summary>
    public abstract int FrameGapMs { get; }

    /// <summary>The time one paint is expected to take, in milliseconds.</summary>
    public abstract int PaintMs { get; }

    public int MaxLevel { get; }

    // --- Lifecycle ----------------------------------------------------------------

    /// <summary>A frame reading the feature's current mode before this plan changes it. Null where the plan never reads it.</summary>
    public virtual byte[]? ModeRead => null;

    public virtual byte ModeOf(HidppReply reply) => 0;

    /// <summary>Whether <see cref="Claim"/> changes the feature's mode.</summary>
    public virtual bool SwitchesMode(int level, byte savedMode) => false;

    /// <summary>The frames to take over with.</summary>
    public abstract HidppStep[] Claim(int level, byte savedMode);

    /// <summary>The frames to show a colour with.</summary>
    public abstract HidppStep[] Paint(int rgb, bool full);

    /// <summary>The frames to re-send to keep control and the colour shown.</summary>
    public abstract HidppStep[] KeepAlive(int level, int rgb, bool painted);

    /// <summary>What to put it back to at exit.</summary>
    public abstract HidppStep[] HandBack(int level, byte savedMode);

    // --- Per-light painting -------------------------------------------------------

    /// <summary>The lights this plan can paint one colour each; null where it can't.</summary>
    public virtual LightMap? Lights => null;

    /// <summary>Whether a colour per light is ever the right shape for this unit at all.</summary>
    public bool PaintsLights => Lights != null;

    /// <summary>
    /// The frames to paint a map's colours with, one per light, or null where the plan paints no lights.
    /// </summary>
    public virtual HidppStep[]? PaintLights(LightMap map, int[] colors, int[]? shown, bool full) => null;

    /// <summary>The frames to re-send a map's colours with.</summary>
    public virtual HidppStep[]? KeepAliveLights(int level, LightMap map, int[] colors, bool painted) => null;

    /// <summary>A frame to read before claiming; null where none is needed.</summary>
    public virtual byte[]? ClaimRead => null;

    /// <summary>Whether the answer to <see cref="ClaimRead"/> lets this plan stand.</summary>
    public virtual bool ClaimStands(HidppReply reply) => true;

    /// <summary>This plan without its per-key lights, or null where there is none to fall back to.</summary>
    public virtual HidppLightPlan? WithoutPerKey => null;

    // --- Outcomes -----------------------------------------------------------------

    /// <summary>Whether a packet of this kind failing means falling back to another plan rather than the board having gone away.</summary>
    public virtual bool FallsBackOn(HidppStepKind kind)
        => kind is HidppStepKind.Write or HidppStepKind.Config;

    /// <summary>The steps' frames, in order.</summary>
    public static byte[][] Frames(HidppStep[] steps)
    {
        var frames = new byte[steps.Length][];
        for (int i = 0; i < steps.Length; i++) frames[i] = steps[i].Frame;
        return frames;
    }

    /// <summary>The colour-capable plan for a unit reporting a light feature and the feature behind it.</summary>
    public static HidppLightPlan? For(HidppUnit unit)
    {
        if (unit == null || !unit.HasLightPlan) return null;

        // The effect feature wins over the RGB feature where present, and the index comes from the
        // same feature.
        var feature = unit.EffectFeatureId != 0 ? unit.EffectFeatureId : unit.RgbFeatureId;
        byte index = unit.EffectFeatureId != 0 ? unit.EffectIndex : unit.RgbIndex;

        switch (feature)
        {
            case 0x8070:
                // Per-key colours on top of zones need the 0x8080 feature at a nonzero index.
                // Otherwise the plan paints zones only.
                return unit.PerKeyFeatureId == 0x8080 && unit.PerKeyIndex != 0
                    ? new ZonePerKeyPlan(unit, index)
                    : new ZonePlan(unit, index);
            case 0x8071:
                return ClusterStreamPlan.Fits(unit) ? new ClusterStreamPlan(unit, index) : new ClusterPlan(unit, index);
            default:
                return null;
        }
    }

    protected static HidppStep Write(byte[] frame) => new(frame);
}

/// <summary>
/// One packet per lighting zone, each carrying its whole colour.
/// </summary>
internal class ZonePlan : HidppLightPlan
{
    protected readonly byte Effect;
    protected readonly HidppZone[] Zones;
    private readonly HidppUnit _zoneUnit;
    private LightMap? _zoneLights;

    public ZonePlan(HidppUnit unit, byte effectIndex)
        : base(unit, 0)
    {
        Effect = effectIndex;
        Zones = unit.Zones;
        _zoneUnit = unit;
    }

    /// <summary>
    /// Built once and cached. A unit with fewer than two zones gives null, and then no lights are
    /// painted.
    /// </summary>
    public override LightMap? Lights => _zoneLights ??= HidppKeyMap.Zones(_zoneUnit);

    public override HidppStep[]? PaintLights(LightMap map, int[] colors, int[]? shown, bool full)
    {
        if (Lights == null) return null;

        var steps = new List<HidppStep>(Zones.Length);
        // Outside a full paint, only lights whose colour differs from shown are sent. shown must
        // then be at least as long as the shorter of map.Lights and colors.
        AddZoneColors(steps, map, colors, full ? null : shown);

        // Nothing changed: send every colour anyway, so a paint is never empty.
        if (steps.Count == 0) AddZoneColors(steps, map, colors, null);
        return steps.ToArray();
    }

    public override HidppStep[]? KeepAliveLights(int level, LightMap map, int[] colors, bool painted)
    {
        if (Lights == null) return null;

        var steps = new List<HidppStep>(Zones.Length + 1);
        // Control is claimed again ahead of the colours, so a keep-alive alone restores it.
        // savedMode is passed as 0, which the zone claim ignores.
        steps.AddRange(Claim(level, 0));
        AddZoneColors(steps, map, colors, null);
        return steps.ToArray();
    }

    void AddZoneColors(List<HidppStep> steps, LightMap map, int[] colors, int[]? shown)
    {
        // Lights and colours are paired by index, up to the shorter of the two. A light's address
        // is a zone number, and a light matching no zone sends nothing.
        for (int i = 0; i < map.Lights.Count && i < colors.Length; i++)
        {
            if (shown != null && shown[i] == colors[i]) continue;

            // Colours are 0xRRGGBB: 0x336699 gives red 0x33, green 0x66 and blue 0x99.
            foreach (var zone in Zones)
                if (zone.Zone == map.Lights[i].Address)
                    steps.Add(Write(HidppUnitProtocol.SetStaticColor(
                        Device, Effect, zone, (byte)(colors[i] >> 16), (byte)(colors[i] >> 8), (byte)colors[i])));
        }
    }

    public override int FrameGapMs => 0;
    public override int PaintMs => 33;

    public override HidppStep[] Claim(int level, byte savedMode)
        => [Write(HidppUnitProtocol.SetSwControl(Device, Effect, true))];

    public override HidppStep[] Paint(int rgb, bool full)
    {
        var steps = new List<HidppStep>(Zones.Length);
        AddZones(steps, rgb);
        return steps.ToArray();
    }

    public override HidppStep[] KeepAlive(int level, int rgb, bool painted)
    {
        var steps = new List<HidppStep>();
        steps.AddRange(Claim(level, 0));
        steps.AddRange(Paint(rgb, true));
        return steps.ToArray();
    }

    public override HidppStep[] HandBack(int level, byte savedMode)
        => [Write(HidppUnitProtocol.SetSwControl(Device, Effect, false))];

    protected void AddZones(List<HidppStep> steps, int rgb)
    {
        foreach (var zone in Zones)
            steps.Add(Write(HidppUnitProtocol.SetStaticColor(
                Device, Effect, zone, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb)));
    }
}

/// <summary>
/// A keyboard's lighting zones, and on top of those a per-key feature's key types (0x8080): each
/// type filled with one colour, then the keys that differ set in packets of up to fourteen.
/// </summary>
internal sealed class ZonePerKeyPlan : ZonePlan
{
    readonly byte _perKey;
    readonly HidppUnit _unit;
    LightMap? _keyLights;

    public ZonePerKeyPlan(HidppUnit unit, byte effectIndex)
        : base(unit, effectIndex)
    {
        _perKey = unit.PerKeyIndex;
        _unit = unit;
    }

    /// <summary>
    /// Lights exist only while the unit has key types. WithoutPerKey relies on this to drop per-key
    /// painting.
    /// </summary>
    public override LightMap? Lights => _unit.KeyTypes.Length != 0 ? _keyLights ??= HidppKeyMap.Of(_unit) : null;

    /// <summary>
    /// In this plan only a failing Stream step means falling back. Write, Config, Fill and Commit
    /// failures don't.
    /// </summary>
    public override bool FallsBackOn(HidppStepKind kind) => kind == HidppStepKind.Stream;

    public override HidppLightPlan? WithoutPerKey
    {
        get
        {
            if (!PaintsLights) return null;

            // The copy has no key types, so its Lights is null and it paints through Paint alone.
            // Its own WithoutPerKey is then null, which ends the chain.
            return new ZonePerKeyPlan(_unit with { KeyTypes = [] }, Effect);
        }
    }

    /// <summary>
    /// The zones off, each key type filled with its most common colour, then the keys that differ
    /// from it; where sending only the keys changed since the last paint takes no more packets,
    /// that is sent instead. Ends with a commit.
    /// </summary>
    public override HidppStep[]? PaintLights(LightMap map, int[] colors, int[]? shown, bool full)
    {
        if (Lights == null) return null;

        var steps = new List<HidppStep>();
        AddZones(steps, 0);

        // The colour each light gets from its type's fill.
        var keyed = new int[colors.Length];
        foreach (var type in _unit.KeyTypes)
        {
            var members = new List<int>();
            for (int i = 0; i < map.Lights.Count && i < colors.Length; i++)
                if (HidppKeyMap.KeyAt(map.Lights[i].Address).Type == type.Type) members.Add(i);
            if (members.Count == 0) continue;

            var group = new int[members.Count];
            for (int i = 0; i < group.Length; i++) group[i] = colors[members[i]];
            // Filling each type with its most common colour leaves the fewest keys to send one by
            // one.
            int colour = ClusterStreamPlan.MostCommon(group);
            foreach (int i in members) keyed[i] = colour;
            steps.Add(Fill(type.Type, Ready(type.Type, colour)));
        }

        AddKeys(steps, map, colors, keyed);

        // Only the keys changed since the last paint, where that takes no more packets.
        if (shown != null && !full)
        {
            var diff = new List<HidppStep>();
            AddKeys(diff, map, colors, shown);
            if (diff.Count <= steps.Count) steps = diff;
        }

        // Every per-key paint ends with the commit, whichever branch was taken.
        steps.Add(new HidppStep(HidppUnitProtocol.PerKeyCommit(Device, _perKey), HidppStepKind.Commit));
        return steps.ToArray();
    }

    public override HidppStep[]? KeepAliveLights(int level, LightMap map, int[] colors, bool painted)
    {
        if (Lights == null) return null;

        var steps = new List<HidppStep>();
        steps.AddRange(Claim(level, 0));
        // A keep-alive always repaints everything: shown is null and full is true. PaintLights
        // can't return null here, since Lights was checked above.
        steps.AddRange(PaintLights(map, colors, null, true)!);
        return steps.ToArray();
    }

    void AddKeys(List<HidppStep> steps, LightMap map, int[] colors, int[] shown)
    {
        var keysOf = new Dictionary<ushort, List<(byte Id, int Rgb)>>();
        for (int i = 0; i < map.Lights.Count && i < colors.Length; i++)
        {
            // Here shown is either the fill colours from PaintLights or the last painted colours.
            // Only lights that differ from it are sent.
            if (colors[i] == shown[i]) continue;
            var (type, id) = HidppKeyMap.KeyAt(map.Lights[i].Address);
            if (!keysOf.TryGetValue(type, out var keys)) keysOf[type] = keys = [];
            keys.Add((id, Ready(type, colors[i])));
        }

        foreach (var type in _unit.KeyTypes)
        {
            if (!keysOf.TryGetValue(type.Type, out var keys)) continue;
            // Keys go at most 14 per packet, grouped by type in KeyTypes order. For example, 30
            // keys of one type give packets of 14, 14 and 2.
            for (int i = 0; i < keys.Count; i += 14)
                steps.Add(new HidppStep(HidppUnitProtocol.PerKeySetKeys(
                    Device, _perKey, type.Type, keys.GetRange(i, Math.Min(14, keys.Count - i))), HidppStepKind.Stream));
        }
    }

    /// <summary>
    /// A colour as a key type takes it: media keys get their red through
    /// <see cref="HidppUnitProtocol.MediaRed"/>, every other type the colour as it is.
    /// </summary>
    static int Ready(ushort type, int rgb)
    {
        if (type != 2) return rgb;

        byte r = (byte)(rgb >> 16), g = (byte)(rgb >> 8), b = (byte)rgb;
        // Fills and key packets both pass through here, so a media key and its type's fill get the
        // same red.
        return HidppUnitProtocol.MediaRed(r, g, b) << 16 | g << 8 | b;
    }

    HidppStep Fill(ushort keyType, int rgb)
        => Fill(keyType, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);

    /// <summary>
    /// The zones, then the indicator and media types; black also clears the keys, G keys and logo.
    /// Ends with a commit.
    /// </summary>
    public override HidppStep[] Paint(int rgb, bool full)
    {
        byte r = (byte)(rgb >> 16), g = (byte)(rgb >> 8), b = (byte)rgb;
        // Room for the zones, up to five fills and the commit.
        var steps = new List<HidppStep>(Zones.Length + 6);

        AddZones(steps, rgb);
        steps.Add(Fill(64, r, g, b));
        steps.Add(Fill(2, HidppUnitProtocol.MediaRed(r, g, b), g, b));
        // Black also blanks the keys, G keys and logo. Any other colour leaves those types as they
        // were.
        if (rgb == 0)
        {
            steps.Add(Fill(1, 0, 0, 0));
            steps.Add(Fill(4, 0, 0, 0));
            steps.Add(Fill(16, 0, 0, 0));
        }
        steps.Add(new HidppStep(HidppUnitProtocol.PerKeyCommit(Device, _perKey), HidppStepKind.Commit));
        return steps.ToArray();
    }

    // Indicator and media lights back to white, then control back to the board.
    public override HidppStep[] HandBack(int level, byte savedMode) =>
    [
        Fill(64, 255, 255, 255),
        Fill(2, 255, 255, 255),
        new HidppStep(HidppUnitProtocol.PerKeyCommit(Device, _perKey), HidppStepKind.Commit),
        Write(HidppUnitProtocol.SetSwControl(Device, Effect, false)),
    ];

    /// <summary>
    /// Fills are tagged Fill, which this plan's FallsBackOn doesn't fall back on.
    /// </summary>
    HidppStep Fill(ushort keyType, byte r, byte g, byte b)
        => new(HidppUnitProtocol.PerKeyFill(Device, _perKey, keyType, r, g, b), HidppStepKind.Fill);
}
