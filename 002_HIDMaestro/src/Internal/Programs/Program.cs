/*
 * Declares data-only records: an abstract Op with six sealed subtypes carrying offsets, lengths,
 * masks or tables, and Src, which names a field by bit offset and width.
 */
namespace HIDMaestro.Internal.Programs;

/// <summary>
/// Omitting BigEndianWord in a constructor call leaves it false.
/// </summary>
internal readonly record struct Src(int BitOffset, int Bits, bool BigEndianWord = false);

/// <summary>base class; sealed subtypes carry the ops.</summary>
internal abstract record Op;

internal sealed record CopyOp(int Src, int Dst, int Len) : Op;

internal sealed record ConstOp(int At, byte[] Bytes) : Op;

internal sealed record BitsOp(int[] Moves) : Op;

internal sealed record XorOp(int Src, int Dst, int Len, byte Mask) : Op;

internal sealed record Swap16Op(int Src, int Dst, int Words) : Op;

internal sealed record LookupOp(int SrcBit, int Bits, int Dst, byte[] Table) : Op;
