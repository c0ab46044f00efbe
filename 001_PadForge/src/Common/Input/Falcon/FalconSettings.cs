using System;
using PadForge.Engine;
using PadForge.Engine.Data;
using PadForge.Engine.RemoteLink;

namespace PadForge.Common.Input.Falcon;

/// <summary>
/// A Falcon slot's force-feedback tuning, read from the pad's settings row or from the remote link.
/// </summary>
/// <remarks>
/// Strengths are fractions of 0..2 (stored as percents 0..200); the force cap is in newtons, clamped to 1..8;
/// the overall gain is 0..1.
/// </remarks>
internal sealed record class FalconSettings(
    FalconFeel Feel,
    double Spring,
    int KickButton,
    double Kick,
    double Shake,
    int BraceButton,
    int PreloadButton,
    double Gravity,
    double ForceCap,
    double Overall)
{
    /// <summary>The settings used when there is no pad settings row.</summary>
    public static readonly FalconSettings Unassigned = new(FalconFeel.Joystick, 1.0, 1, 1.0, 1.0, 0, 0, 1.0, 8.0, 0.0);

    /// <summary>The knob defaults as they are stored in the settings row.</summary>
    public const string DefaultFeel = "0", DefaultSpring = "100", DefaultKickButton = "1", DefaultKick = "100",
        DefaultShake = "100", DefaultBraceButton = "0", DefaultPreloadButton = "0", DefaultGravity = "100",
        DefaultForceCap = "8";

    /// <summary>The Falcon's rated force in newtons. ForceCap is clamped to this ceiling.</summary>
    public const double RatedForceN = 8.0;

    /// <summary>
    /// Built from the pad settings row; a missing row gives <see cref="Unassigned"/>.
    /// </summary>
    public static FalconSettings From(PadSetting? ps)
    {
        // A missing row gives Unassigned as it is; the per-knob fallbacks below apply only to a
        // row with an absent or unreadable field.
        if (ps == null) return Unassigned;

        // Each percent knob is clamped before scaling, so "150" gives 1.5, "250" gives 2.0 and
        // "abc" gives the default 1.0. Only a feel of 1 selects Condition; any other number falls
        // to Joystick. Buttons are held to 0..4.
        return new FalconSettings(
            Feel: ParseInt(ps.FalconFeel, 0) == 1 ? FalconFeel.Condition : FalconFeel.Joystick,
            Spring: Math.Clamp(ParseInt(ps.FalconSpring, 100), 0, 200) / 100.0,
            KickButton: Math.Clamp(ParseInt(ps.FalconKickButton, Convert.ToInt32(DefaultKickButton)), 0, 4),
            Kick: Math.Clamp(ParseInt(ps.FalconKick, 100), 0, 200) / 100.0,
            Shake: Math.Clamp(ParseInt(ps.FalconShake, 100), 0, 200) / 100.0,
            BraceButton: Math.Clamp(ParseInt(ps.FalconBraceButton, 0), 0, 4),
            PreloadButton: Math.Clamp(ParseInt(ps.FalconPreloadButton, 0), 0, 4),
            Gravity: Math.Clamp(ParseInt(ps.FalconGravity, 100), 0, 200) / 100.0,
            ForceCap: Math.Clamp(ParseDouble(ps.FalconForceCap, 8.0), 1.0, RatedForceN),
            Overall: Math.Clamp(ParseInt(ps.ForceOverall, 100), 0, 100) / 100.0);
    }

    /// <summary>
    /// The knobs as they cross the link: strengths in percent, the force cap in tenths of a newton.
    /// </summary>
    public static OutputEffectCodec.FalconTail ToWire(PadSetting? ps)
    {
        // Rounds to the nearest percent and clamps to 0..200 so the byte cast cannot wrap; 1.234
        // becomes 123, and Overall (at most 1.0) gives 0..100.
        byte Percent(double v) => (byte)Math.Clamp((int)Math.Round(v * 100.0), 0, 200);
        // Going through From means every wire value already lies inside its knob's range, and a
        // null row sends the Unassigned values.
        var s = From(ps);
        // The cap of 1..8 N goes out as 10..80 tenths; Math.Round rounds halves to even, so 6.25 N
        // sends 62.
        return new OutputEffectCodec.FalconTail(
            Profile: true,
            Feel: (byte)s.Feel,
            Spring: Percent(s.Spring),
            KickButton: (byte)s.KickButton,
            Kick: Percent(s.Kick),
            Shake: Percent(s.Shake),
            BraceButton: (byte)s.BraceButton,
            PreloadButton: (byte)s.PreloadButton,
            Gravity: Percent(s.Gravity),
            ForceCapTenths: (ushort)Math.Round(s.ForceCap * 10.0),
            Overall: Percent(s.Overall));
    }

    /// <summary>
    /// The reading side of <see cref="ToWire"/>: clamps each wire value to its knob's own range.
    /// </summary>
    public static FalconSettings FromWire(OutputEffectCodec.FalconTail t) => new(
        Feel: t.Feel == (byte)FalconFeel.Condition ? FalconFeel.Condition : FalconFeel.Joystick,
        Spring: Math.Min(t.Spring, (byte)200) / 100.0,
        KickButton: Math.Min(t.KickButton, (byte)4),
        Kick: Math.Min(t.Kick, (byte)200) / 100.0,
        Shake: Math.Min(t.Shake, (byte)200) / 100.0,
        BraceButton: Math.Min(t.BraceButton, (byte)4),
        PreloadButton: Math.Min(t.PreloadButton, (byte)4),
        Gravity: Math.Min(t.Gravity, (byte)200) / 100.0,
        ForceCap: Math.Clamp(t.ForceCapTenths / 10.0, 1.0, RatedForceN),
        Overall: Math.Min(t.Overall, (byte)100) / 100.0);

    /// <summary>
    /// Invariant culture and integer style, so null, empty or text like "12.5" falls to the
    /// fallback whatever the user's locale.
    /// </summary>
    static int ParseInt(string? s, int fallback) => int.TryParse(s,
        System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : fallback;
    /// <summary>
    /// TryParse accepts "NaN" and "Infinity", and Math.Clamp would pass NaN through, so non-finite
    /// values take the fallback.
    /// </summary>
    static double ParseDouble(string? s, double fallback) => double.TryParse(s,
        System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) && double.IsFinite(v)
        ? v : fallback;
}
