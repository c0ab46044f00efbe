/*
 * Immutable program step that pairs a GpFlag array with an int Bits array; equality compares both
 * arrays by reference.
 */
namespace HIDMaestro.Internal.Programs;

internal sealed record GpFlagsOp(GpFlag[] Flags, int[] Bits) : Op;
