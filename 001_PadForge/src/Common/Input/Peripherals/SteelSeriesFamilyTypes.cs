using System;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// One lighting wire frame: the report it is sent on plus its bytes.
/// </summary>
internal readonly record struct SteelSeriesFrame(SteelSeriesReport Report, byte[] Buffer)
{
    /// <summary>The frame's command byte: Buffer[1].</summary>
    public byte Command => Buffer[1];
}

/// <summary>
/// Describes how one SteelSeries device family is driven: USB identity, report IDs, timing,
/// and the claim / color / hand-back frame sequences.
/// </summary>
internal sealed class SteelSeriesFamilyInfo
{
    /// <summary>The family this entry describes.</summary>
    public required SteelSeriesFamily Family { get; init; }

    /// <summary>The lighting HID interface number.</summary>
    public required int Interface { get; init; }

    /// <summary>
    /// UsagePage the lighting interface advertises - null skips the page check.
    /// </summary>
    public ushort? UsagePage { get; init; } = 0xFFC0;

    /// <summary>Expected Usage on the lighting interface - null = not checked.</summary>
    public ushort? Usage { get; init; } = 1;

    /// <summary>
    /// <see cref="SteelSeriesReport"/> the family's frames are sent on.
    /// </summary>
    public required SteelSeriesReport Report { get; init; }

    /// <summary>
    /// Alternative report for frames that do not follow <see cref="Report"/>.
    /// Null = no override.
    /// </summary>
    public SteelSeriesReport? AltReport { get; init; }

    /// <summary>Inter-frame gap in milliseconds.</summary>
    public required int GapMs { get; init; }

    /// <summary>Color repaint interval in milliseconds.</summary>
    public required int RepaintMs { get; init; }

    /// <summary>Hold between rounds in milliseconds.</summary>
    public required int HoldMs { get; init; }

    /// <summary>Settle time before frames are reasserted, in milliseconds.</summary>
    public required int ReassertMs { get; init; }

    /// <summary>Whether the hardware echoes output reports back.</summary>
    public bool Echoes { get; init; }

    /// <summary>Whether commands are gated by the device.</summary>
    public bool Gated { get; init; }

    /// <summary>Whether the family has per-key lighting.</summary>
    public bool PerKey { get; init; }

    /// <summary>
    /// Builds the frames for one color over the whole device.
    /// Only used when <see cref="Paint"/> is null.
    /// </summary>
    public Func<SteelSeriesReport, bool, byte, byte, byte, SteelSeriesFrame[]>? OneColor { get; init; }

    /// <summary>
    /// Builds the frames that paint each of the given lights with its own color.
    /// </summary>
    public Func<SteelSeriesReport, bool, IReadOnlyList<LightInfo>, IReadOnlyList<int>, int, SteelSeriesFrame[]>? Paint { get; init; }

    /// <summary>The lights <see cref="Paint"/> addresses - null = none.</summary>
    public System.Collections.Generic.IReadOnlyList<LightInfo>? Lights { get; init; }

    /// <summary>
    /// One color over the whole device: through <see cref="OneColor"/> when no
    /// <see cref="Paint"/> is set, otherwise every light painted with the same color.
    /// </summary>
    public SteelSeriesFrame[] Color(SteelSeriesReport report, bool gen3, byte r, byte g, byte b)
    {
        // Paint wins whenever it is set, and OneColor is consulted only without it. A family that
        // sets neither throws here, because OneColor is called through a null-forgiving operator.
        if (Paint == null)
            return OneColor!(report, gen3, r, g, b);

        // Packs the channels as 0xRRGGBB. For example, r=0x12, g=0x34 and b=0x56 give 0x123456.
        // Shifts bind tighter than |, and a byte shifted by 16 tops out at 0xFF0000, so the sign
        // bit is never reached.
        int rgb = r << 16 | g << 8 | b;
        // Without Lights, Paint receives empty lists, and only the trailing rgb argument carries
        // the colour.
        IReadOnlyList<LightInfo> lights = Lights ?? Array.Empty<LightInfo>();
        // The colors list runs parallel to lights: it has the same count, and index i holds the
        // colour for lights[i].
        var colors = new int[lights.Count];
        Array.Fill(colors, rgb);
        // The packed colour is passed both per light and once more as the final argument.
        return Paint(report, gen3, lights, colors, rgb);
    }

    /// <summary>Take over the device's lighting. Defaults to no frames.</summary>
    public System.Func<bool, SteelSeriesFrame[]> Claim { get; init; } = _ => SteelSeriesDirectProtocol.NoFrames;

    /// <summary>End the session and hand lighting back to the device. Defaults to no frames.</summary>
    public System.Func<bool, SteelSeriesFrame[]> HandBack { get; init; } = _ => SteelSeriesDirectProtocol.NoFrames;
}

/// <summary>
/// A planned lighting command for one device in the current target set: the family adapter
/// plus the report colors are sent on.
/// </summary>
internal readonly record struct SteelSeriesPlan(SteelSeriesFamilyInfo Info, SteelSeriesReport ColorReport);
