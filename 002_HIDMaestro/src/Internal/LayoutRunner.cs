using System;
using System.Linq;
using System.Runtime.CompilerServices;
using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Internal;

/// <summary>
/// Non-generic face over a concrete report set. <see cref="Visit{TResult}"/> is the double dispatch that turns the runtime
/// set back into its type parameter, at the cost of one virtual call per access.
/// </summary>
internal abstract class LayoutRunner
{
    /// <summary>
    /// True for every set except InterpretedSet, meaning the set came from the catalog.
    /// </summary>
    public abstract bool Generated { get; }
    public abstract unsafe void Run(int layout, byte* s, byte* d, uint* r, uint* c);
    public abstract TResult Visit<TResult>(ILayoutVisitor<TResult> visitor);
}

/// <summary>
/// Calls go through the concrete struct type, so each TSet gets its own specialized Run.
/// </summary>
internal sealed class LayoutRunner<TSet> : LayoutRunner where TSet : struct, IReportSet
{
    // An instance field holding the set, so each runner carries its own value.
    private TSet _set;
    public LayoutRunner(TSet set) => _set = set;
    public override bool Generated => typeof(TSet) != typeof(InterpretedSet);

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public override unsafe void Run(int layout, byte* s, byte* d, uint* r, uint* c) => _set.Run(layout, s, d, r, c);
    /// <summary>
    /// The set is passed by ref, so a visitor sees and can change this runner's own copy.
    /// </summary>
    public override TResult Visit<TResult>(ILayoutVisitor<TResult> visitor) => visitor.Visit(ref _set);
}

/// <summary>A report set that runs each layout through the interpreter.</summary>
internal readonly struct InterpretedSet : IReportSet
{
    private readonly ReportProgram[] _programs;
    public InterpretedSet(ReportProgram[] programs) => _programs = programs;
    public int Count => _programs.Length;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void Run(int index, byte* s, byte* d, uint* r, uint* c) => _programs[index].Run(s, d, r, c);
}

/// <summary>
/// Binds compiled layouts, decoders and programs to catalog kernels where one exists, and to the interpreter otherwise.
/// </summary>
internal static class ProgramBinder
{
    /// <summary>
    /// A single shared binder; it holds no state.
    /// </summary>
    private static readonly Binder s_binder = new();

    public static LayoutRunner? BindLayouts(CompiledModel model, bool interpretOnly = false)
    {
        ProgramSet? set = model.LayoutSet;
        // A model with no layout set has no runner.
        if (set is null) return null;
        // A set the catalog knows binds to its generated runner; anything else runs interpreted.
        if (!interpretOnly && CatalogKernels.TryBindSet(set.Key, s_binder, out object? closed) && closed is LayoutRunner bound)
            return bound;
        // One interpreted program per layout, in the same order, so a layout index selects the
        // same program.
        return new LayoutRunner<InterpretedSet>(new InterpretedSet(set.Layouts.Select(l => new ReportProgram(l, InterpMutation.None)).ToArray()));
    }

    /// <summary>
    /// A hash missing from the catalog yields the default pointer, which every caller treats as
    /// "run interpreted".
    /// </summary>
    public static unsafe delegate*<byte*, byte*, uint*, uint*, void> Kernel(string hash)
        => CatalogKernels.ByHash.TryGetValue(hash, out nint pointer) ? (delegate*<byte*, byte*, uint*, uint*, void>)pointer : default;

    /// <summary>
    /// With interpretOnly the kernel is default, so the bound program always builds its
    /// interpreter.
    /// </summary>
    public static unsafe BoundProgram Bind(ValidProgram program, bool interpretOnly = false)
        => new(program, interpretOnly ? default : Kernel(program.Hash));

    /// <summary>
    /// Binds every decoder of the model: to its catalog kernel where one exists, otherwise to an interpreted program.
    /// </summary>
    public static unsafe DecoderRunner[] BindDecoders(CompiledModel model, bool interpretOnly = false)
    {
        var runners = new DecoderRunner[model.Decoders.Length];
        for (int i = 0; i < runners.Length; i++)
        {
            DecoderForm form = model.Decoders[i];
            // An interpret-only runner gets no kernel, so it always runs interpreted.
            var kernel = interpretOnly ? default(delegate*<byte*, byte*, uint*, uint*, void>) : Kernel(form.Program.Hash);
            // An interpreted program is built only when there is no kernel, so exactly one of the
            // two is set.
            runners[i] = new DecoderRunner(form, kernel, kernel == default ? new ReportProgram(form.Program, InterpMutation.None) : null);
        }
        return runners;
    }

    private sealed class Binder : IReportSetBinder
    {
        /// <summary>
        /// Each catalog set is built as default(TSet); its runner holds only that value.
        /// </summary>
        public object Bind<TSet>() where TSet : struct, IReportSet => new LayoutRunner<TSet>(default(TSet));
    }
}
