namespace HIDMaestro.Internal.Programs;

/// <summary>One compiled report program: state block s, report d, registers r, counters c.</summary>
internal interface IReportKernel
{
    unsafe void Run(byte* s, byte* d, uint* r, uint* c);
}

/// <summary>A device's layouts as one type, run by layout index.</summary>
internal interface IReportSet
{
    int Count { get; }
    unsafe void Run(int index, byte* s, byte* d, uint* r, uint* c);
}

/// <summary>Closes generic code over a set type the catalog names.</summary>
internal interface IReportSetBinder
{
    object Bind<TSet>() where TSet : struct, IReportSet;
}

/// <summary>Code run over a layout runner's set as its own type.</summary>
internal interface ILayoutVisitor<TResult>
{
    TResult Visit<TSet>(ref TSet set) where TSet : struct, IReportSet;
}
