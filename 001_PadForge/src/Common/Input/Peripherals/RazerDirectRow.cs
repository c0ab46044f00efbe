using System.Text.Json.Serialization;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// One row of Razer keyboard lighting data: the fields PadForge's
/// backends consume for a single model.
/// </summary>
internal sealed class RazerDirectRow
{
    /// <summary>USB product ID for this specific model.</summary>
    public required ushort ProductId { get; init; }

    /// <summary>Human-readable model name (e.g. "BlackWidow V3 Pro Wired").</summary>
    public required string Name { get; init; }

    /// <summary>Family this row belongs to.</summary>
    public required RazerFamily Family { get; init; }

    /// <summary>Primary transaction ID used by every command in the session.</summary>
    public byte TransactionId { get; init; }

    /// <summary>Alternate transaction IDs.</summary>
    public byte[] OtherTransactionIds { get; init; } = System.Array.Empty<byte>();

    /// <summary>Row count.</summary>
    public byte Rows { get; init; }

    /// <summary>Column count.</summary>
    public byte Columns { get; init; }

    /// <summary>Transaction ID for row writes (matrix cells).</summary>
    public byte RowTransactionId { get; init; }

    /// <summary>Transaction ID for Show (commit to display).</summary>
    public byte ShowTransactionId { get; init; }

    /// <summary>Mouse-style RGB probe used to discover Columns.</summary>
    public RazerProbe Probe { get; init; }

    /// <summary>Probe LED byte.</summary>
    public byte ProbeLed { get; init; }

    /// <summary>Transaction ID for the probe command.</summary>
    public byte ProbeTransactionId { get; init; }

    /// <summary>Per-model behavioral flags. See <see cref="RazerRowFlags"/>.</summary>
    public RazerRowFlags Flags { get; init; }

    /// <summary>Microsecond wait after each command, matching OpenRGB <c>razerwait</c>.</summary>
    public int ReplyWaitUs { get; init; }

    /// <summary>HID report ID used for this model.</summary>
    public byte ReportId { get; init; }

    /// <summary>Explicit per-model LED enumeration.</summary>
    public byte[] Leds { get; init; } = System.Array.Empty<byte>();

    /// <summary>Spectrum-cycle LEDs.</summary>
    public byte[] SpectrumLeds { get; init; } = System.Array.Empty<byte>();

    /// <summary>Fallback chain. Empty = leave off.</summary>
    public RazerFallback[] Fallbacks { get; init; } = System.Array.Empty<RazerFallback>();

    /// <summary>USB HID collections to try opening for this row. Backends iterate in order.</summary>
    public RazerCollection[] Collections { get; init; } = System.Array.Empty<RazerCollection>();

    /// <summary>Does this row carry a colour path? True for
    /// <see cref="RazerFamily.PerKey"/> and every family after it.
    /// </summary>
    public bool HasColorPath => Family >= RazerFamily.PerKey;

    /// <summary>Is the given flag set on this row?</summary>
    public bool Has(RazerRowFlags flag) => (Flags & flag) != 0;

    /// <summary>Should the backend use slow-reply timing for this row?</summary>
    public bool SlowReply => ReplyWaitUs >= 31_000;
}
