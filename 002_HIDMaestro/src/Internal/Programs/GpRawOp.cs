/*
 * Immutable program step naming a GpRaw source, a destination and a byte count.
 */
namespace HIDMaestro.Internal.Programs;

internal sealed record GpRawOp(GpRaw Src, int Dst, int Bytes) : Op;
