/*
 * Immutable program step that carries an int array of moves; record equality compares the Moves
 * array by reference, not by contents.
 */
namespace HIDMaestro.Internal.Programs;

internal sealed record GpButtonsOp(int[] Moves) : Op;
