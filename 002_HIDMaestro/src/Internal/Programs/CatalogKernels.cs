/*
 * Wraps static kernel methods of CatalogKernels in field-less readonly structs so each kernel can
 * be passed as an IReportKernel value. It also groups kernels into IReportSet structs that pick
 * one by index. Every wrapper and set forwards its four pointers unchanged to the chosen kernel.
 * Each set reports how many kernels it holds through Count, and the caller supplies the index.
 */
using System.Runtime.CompilerServices;

namespace HIDMaestro.Internal.Programs;

/// <summary>
/// Forwards to CatalogKernels.K037587B55146638B; each SK struct below follows the same pattern,
/// bound to the kernel whose name matches its own after the prefix.
/// </summary>
internal readonly struct SK037587B55146638B : IReportKernel
{
    /// <summary>
    /// Asks the JIT to inline Run, so the wrapper adds no call layer of its own around the kernel.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void Run(byte* s, byte* d, uint* r, uint* c)
    {
        CatalogKernels.K037587B55146638B(s, d, r, c);
    }
}

internal readonly struct SK3D372C535EEDE5B0 : IReportKernel
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void Run(byte* s, byte* d, uint* r, uint* c)
    {
        CatalogKernels.K3D372C535EEDE5B0(s, d, r, c);
    }
}

internal readonly struct SK42A6DE39CD698A0C : IReportKernel
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void Run(byte* s, byte* d, uint* r, uint* c)
    {
        CatalogKernels.K42A6DE39CD698A0C(s, d, r, c);
    }
}

internal readonly struct SK8B834A45750B8620 : IReportKernel
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void Run(byte* s, byte* d, uint* r, uint* c)
    {
        CatalogKernels.K8B834A45750B8620(s, d, r, c);
    }
}

internal readonly struct SK9BFC3F4A35CF7E72 : IReportKernel
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void Run(byte* s, byte* d, uint* r, uint* c)
    {
        CatalogKernels.K9BFC3F4A35CF7E72(s, d, r, c);
    }
}

internal readonly struct SKAF4C870B77370E72 : IReportKernel
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void Run(byte* s, byte* d, uint* r, uint* c)
    {
        CatalogKernels.KAF4C870B77370E72(s, d, r, c);
    }
}

internal readonly struct SKC2141653361A3211 : IReportKernel
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void Run(byte* s, byte* d, uint* r, uint* c)
    {
        CatalogKernels.KC2141653361A3211(s, d, r, c);
    }
}

internal readonly struct SKC2B6A5291238BF02 : IReportKernel
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void Run(byte* s, byte* d, uint* r, uint* c)
    {
        CatalogKernels.KC2B6A5291238BF02(s, d, r, c);
    }
}

internal readonly struct SKDE68B9EF316C3A83 : IReportKernel
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void Run(byte* s, byte* d, uint* r, uint* c)
    {
        CatalogKernels.KDE68B9EF316C3A83(s, d, r, c);
    }
}


/// <summary>
/// Pairs two kernels: index 0 runs K037587B55146638B, and every other index runs KDE68B9EF316C3A83,
/// including values outside 0..Count-1, so an out-of-range index never throws here.
/// </summary>
internal readonly struct SetC6824F3C449A93B3 : IReportSet
{
    public int Count => 2;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void Run(int index, byte* s, byte* d, uint* r, uint* c)
    {
        if (index == 0)
            CatalogKernels.K037587B55146638B(s, d, r, c);
        else
            CatalogKernels.KDE68B9EF316C3A83(s, d, r, c);
    }
}

/// <summary>
/// Same two-way dispatch as the set above: index 0 selects K9BFC3F4A35CF7E72, and any other value
/// selects K8B834A45750B8620.
/// </summary>
internal readonly struct Set4298AAD227739EDC : IReportSet
{
    public int Count => 2;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void Run(int index, byte* s, byte* d, uint* r, uint* c)
    {
        if (index == 0)
            CatalogKernels.K9BFC3F4A35CF7E72(s, d, r, c);
        else
            CatalogKernels.K8B834A45750B8620(s, d, r, c);
    }
}

/// <summary>
/// Holds a single kernel, so index is ignored and every call runs KAF4C870B77370E72 whatever value
/// is passed.
/// </summary>
internal readonly struct Set789CD5007C3CE9CF : IReportSet
{
    public int Count => 1;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void Run(int index, byte* s, byte* d, uint* r, uint* c)
    {
        CatalogKernels.KAF4C870B77370E72(s, d, r, c);
    }
}

/// <summary>
/// Like the single-kernel set above, ignores index and always runs KC2B6A5291238BF02.
/// </summary>
internal readonly struct Set245B076023AEADC4 : IReportSet
{
    public int Count => 1;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void Run(int index, byte* s, byte* d, uint* r, uint* c)
    {
        CatalogKernels.KC2B6A5291238BF02(s, d, r, c);
    }
}
