using System;
using System.Collections.Generic;
using System.Threading;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// The HID report a <see cref="SteelSeriesFrame"/> travels on. The default is the output report;
/// any other goes as a feature report.
/// </summary>
internal enum SteelSeriesReport
{
    /// <summary>An output report, written within the backend's write timeout.</summary>
    Output,

    /// <summary>A feature report.</summary>
    Feature,
}

/// <summary>The kinds of SteelSeries unit the direct backend drives, as its log lines name them.</summary>
internal enum SteelSeriesFamily
{
    /// <summary>
    /// An Apex keyboard: a light per key, laid out by <see cref="SteelSeriesApexLayouts"/> after
    /// the keyboard names its SKU by region or by serial.
    /// </summary>
    ApexKeyboard,

    /// <summary>
    /// A mouse, lit by zones (rivalcfg, OpenRGB SteelSeriesController); one that is off answers a
    /// frame with 40 ff.
    /// </summary>
    Mouse,
}

/// <summary>
/// Which present collection is a SteelSeries lighting interface and how its family is driven, the
/// product names, and the queries the backend asks a unit.
/// </summary>
internal static class SteelSeriesDirectProtocol
{
    /// <summary>No frames: what a family sends at a step it has nothing for.</summary>
    internal static readonly SteelSeriesFrame[] NoFrames = Array.Empty<SteelSeriesFrame>();

    /// <summary>A query's length, report number included; the reply comes in the same 65 bytes.</summary>
    internal const int QueryLength = 65;

    /// <summary>
    /// The families by product. A row needs the frames that claim, colour and hand back its
    /// family, and no source here gives them for any SteelSeries product, so the table holds no
    /// row (README, Peripheral lighting).
    /// </summary>
    private static readonly (ushort ProductId, SteelSeriesFamilyInfo Info)[] Table =
        Array.Empty<(ushort, SteelSeriesFamilyInfo)>();

    private static IReadOnlyList<(ushort ProductId, SteelSeriesFamilyInfo Info)> s_families = Table;

    /// <summary>The rows <see cref="TryPlan"/> reads, in order.</summary>
    internal static IReadOnlyList<(ushort ProductId, SteelSeriesFamilyInfo Info)> Families => Volatile.Read(ref s_families);

    /// <summary>
    /// Plans a collection: a SteelSeries one whose product, interface, usage page and usage match a
    /// row, the first such row winning. Colours go on the row's alternative report where it has one.
    /// </summary>
    internal static bool TryPlan(HidCollectionInfo collection, out SteelSeriesPlan plan)
    {
        plan = default;
        if (collection.VendorId != SwitchDevice.SteelSeriesVid)
            return false;
        foreach (var (productId, info) in Families)
        {
            if (productId != collection.ProductId || info.Interface != collection.InterfaceNumber)
                continue;
            // A null page or usage is not checked.
            if (info.UsagePage is { } page && page != collection.UsagePage)
                continue;
            if (info.Usage is { } usage && usage != collection.Usage)
                continue;
            plan = new SteelSeriesPlan(info, info.AltReport ?? info.Report);
            return true;
        }
        return false;
    }

    /// <summary>The product's name from <see cref="SteelSeriesNames"/>; null for a PID it does not list.</summary>
    internal static string? NameOf(ushort productId)
    {
        foreach (var (pid, name, _) in SteelSeriesNames.All)
            if (pid == productId)
                return name;
        return null;
    }

    /// <summary>
    /// Asks a keyboard which model it is: the command byte after the report number, and the
    /// keyboard answers under the same byte.
    /// </summary>
    internal static SteelSeriesFrame SkuQuery(byte command)
    {
        var buffer = new byte[QueryLength];
        buffer[1] = command;
        return new SteelSeriesFrame(SteelSeriesReport.Feature, buffer);
    }

    /// <summary>
    /// The generation query a gated family is asked. No source here gives its bytes or its
    /// reply, so no row is gated and this is never sent.
    /// </summary>
    internal static SteelSeriesFrame VersionQuery() => throw new NotSupportedException(UnknownGeneration);

    /// <summary>Whether a reply answers <see cref="VersionQuery"/>; its form is not known either.</summary>
    internal static bool IsVersionReply(ReadOnlySpan<byte> reply) => throw new NotSupportedException(UnknownGeneration);

    /// <summary>Whether a version reply names the third generation; its form is not known either.</summary>
    internal static bool IsGen3(ReadOnlySpan<byte> reply) => throw new NotSupportedException(UnknownGeneration);

    private const string UnknownGeneration = "The SteelSeries generation query is not known.";

    /// <summary>Puts <paramref name="rows"/> in place of the table until the scope is disposed.</summary>
    internal static IDisposable FamiliesForTest(params (ushort ProductId, SteelSeriesFamilyInfo Info)[] rows)
    {
        Volatile.Write(ref s_families, rows);
        return new Scope();
    }

    private sealed class Scope : IDisposable
    {
        public void Dispose() => Volatile.Write(ref s_families, Table);
    }
}
