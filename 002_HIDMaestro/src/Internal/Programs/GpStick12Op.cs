/*
 * Immutable program step naming two GpFloat sources for X and Y, Min and Max bounds, a Y-invert
 * switch and a destination.
 */
namespace HIDMaestro.Internal.Programs;

internal sealed record GpStick12Op(GpFloat SrcX, GpFloat SrcY, int Min, int Max, bool InvertY, int Dst) : Op;
