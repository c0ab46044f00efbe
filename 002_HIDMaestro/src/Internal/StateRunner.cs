using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Internal;

internal sealed partial class StateRunner
{
    private readonly unsafe delegate*<in HMGamepadState, float*, byte*, uint*, void> _kernel;

    /// <summary>
    /// Binds a state program to its catalog kernel, or with none to the interpreter; exactly one
    /// of the two is set.
    /// </summary>
    public unsafe StateRunner(ValidProgram program, delegate*<in HMGamepadState, float*, byte*, uint*, void> kernel)
    {
        Program = program;
        _kernel = kernel;
        _interpreted = kernel == default ? new StateProgram(program) : null;
    }

    /// <summary>
    /// Binds a state program to the catalog kernel its hash names, or to the interpreter when
    /// the catalog has none or <paramref name="interpretOnly"/> is set.
    /// </summary>
    public unsafe StateRunner(ValidProgram program, bool interpretOnly = false)
        : this(program, !interpretOnly && CatalogKernels.StateByHash.TryGetValue(program.Hash, out nint pointer)
            ? (delegate*<in HMGamepadState, float*, byte*, uint*, void>)pointer : default)
    {
    }

    /// <summary>Writes the state into report d: sl holds the six unit-range slots (sticks then
    /// triggers), c the counter slots.</summary>
    public unsafe void Run(in HMGamepadState st, float* sl, byte* d, uint* c)
    {
        if (_kernel != default) _kernel(in st, sl, d, c);
        else _interpreted!.Run(in st, sl, d, c);
    }
}
