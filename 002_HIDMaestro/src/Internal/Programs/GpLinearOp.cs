/*
 * Immutable program step holding a GpFloat source, Min and Max bounds, an invert switch, a Rest
 * value, a GpStore and a destination.
 */
namespace HIDMaestro.Internal.Programs;

internal sealed record GpLinearOp(GpFloat Src, int Min, int Max, bool Invert, double Rest, GpStore Store, int Dst) : Op;
