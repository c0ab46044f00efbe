namespace PadForge.Engine.RemoteLink;

/// <summary>The output effects as they cross the remote link.</summary>
public static partial class OutputEffectCodec
{
    /// <summary>
    /// A Falcon slot's tuning at the end of an effect message. <see cref="Profile"/> says the tail
    /// carries the knobs at all; strengths are percents, the force cap tenths of a newton.
    /// </summary>
    public sealed record FalconTail(
        bool Profile,
        byte Feel,
        byte Spring,
        byte KickButton,
        byte Kick,
        byte Shake,
        byte BraceButton,
        byte PreloadButton,
        byte Gravity,
        ushort ForceCapTenths,
        byte Overall);
}
