/*
 * Computes reflected CRC-32 from a 16-by-256 lookup table built once at type load; the span
 * overload pins its bytes and passes pointer and length to the pointer-based Update.
 */
using System;
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;

namespace HIDMaestro.Internal.Programs;

/// <summary>
/// Standard CRC-32 calculation.
/// </summary>
internal static partial class Crc32
{
	static readonly uint[] s_table = Build();

	static uint[] Build()
	{
		var t = new uint[16 * 256];
		for (uint i = 0; i < 256; i++)
		{
			// 0xEDB88320 is the reflected CRC-32 polynomial.
			uint c = i;
			for (int k = 0; k < 8; k++)
				c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
			t[i] = c;
		}
		for (int j = 1; j < 16; j++)
		{
			for (int i = 0; i < 256; i++)
			{
				uint prev = t[(j - 1) * 256 + i];
				// Row j is row j-1 advanced by one more zero byte, so each row covers a different
				// byte position within a block.
				t[j * 256 + i] = (prev >> 8) ^ t[(int)prev & 0xFF];
			}
		}
		return t;
	}
	public static unsafe uint Update(uint crc, ReadOnlySpan<byte> bytes)
	{
		fixed (byte* p = &bytes.GetPinnableReference())
		{
			return Update(crc, p, bytes.Length);
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	static unsafe uint Le32(byte* p)
	{
		uint v = Unsafe.ReadUnaligned<uint>(p);
		// Gives the little-endian value of the four bytes on any host.
		return BitConverter.IsLittleEndian ? v : BinaryPrimitives.ReverseEndianness(v);
	}
}
