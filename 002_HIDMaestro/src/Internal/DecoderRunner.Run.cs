using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace HIDMaestro.Internal;

internal sealed unsafe partial class DecoderRunner
{
    /// <summary>
    /// The registers and counters a decoder reads: none of its own, so all zero. Programs only
    /// read them, so one pinned block, as many as a program may declare, serves every decoder.
    /// </summary>
    private static readonly uint[] s_zero = GC.AllocateArray<uint>(32, pinned: true);

    /// <summary>Decodes the report at p (its id at p[0]) into d.</summary>
    private void Run(byte* p, byte* d)
    {
        uint* zero = (uint*)Unsafe.AsPointer(ref MemoryMarshal.GetArrayDataReference(s_zero));
        if (_kernel != default) _kernel(p, d, zero, zero);
        else _interpreted!.Run(p, d, zero, zero);
    }
}
