/*
 * Declares immutable positional records, each an Op holding the parameters of one gamepad output
 * encoding, plus a StateFeed value type.
 */
using System.Runtime.CompilerServices;
using HIDMaestro.Internal;

namespace HIDMaestro.Internal.Programs;

internal sealed record GpPressureOp(GpPressure Button, int Dst) : Op;

/// <summary>
/// Record equality compares Table by reference, so two ops with identical table contents in
/// different arrays are unequal.
/// </summary>
internal sealed record GpTableOp(GpByte Src, byte[] Table, int Full, int Charging,
    int Dst, int BitLo, int BitHi, bool Whole) : Op;

internal sealed record GpFingerOp(int Finger, int Dst) : Op;

internal sealed record GpPadOp(int Pad, bool IsY, bool OrStick, int Min, int Max,
    bool Invert, int Dst) : Op;

internal sealed record GpPadPressureOp(int Finger, int Min, int Max, int Dst) : Op;

/// <summary>
/// CRC-32 over <c>Prefix</c> followed by the report bytes From..To, written at Dst.
/// </summary>
internal sealed record GpCrc32Op(byte[] Prefix, int From, int To, int Dst) : Op;

/// <summary>
/// As a readonly record struct, StateFeed is copied by value and compares member by member.
/// </summary>
internal readonly record struct StateFeed(
    StateFeedKind Kind, uint Initial, int Stride, uint Divisor);
