/*
 * Immutable program step holding a GpFloat source, Num and Den values, a negate switch, a
 * destination, a count and a stride.
 */
namespace HIDMaestro.Internal.Programs;

internal sealed record GpScaledOp(GpFloat Src, double Num, double Den, bool Negate, int Dst, int Count, int Stride) : Op;
