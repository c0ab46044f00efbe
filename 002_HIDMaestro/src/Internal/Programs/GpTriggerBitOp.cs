/*
 * Immutable program step tying a GpFloat source and a Max value to a position At and a Bit.
 */
namespace HIDMaestro.Internal.Programs;

internal sealed record GpTriggerBitOp(GpFloat Src, int Max, int At, int Bit) : Op;
