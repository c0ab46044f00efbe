using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Internal;

/// <summary>
/// A validated program, bound to its catalog kernel where one exists; otherwise the same program through the interpreter.
/// </summary>
internal sealed class BoundProgram
{
    private readonly unsafe delegate*<byte*, byte*, uint*, uint*, void> _kernel;
    private readonly ReportProgram? _interpreted;

    public ValidProgram Program { get; }
    public unsafe BoundProgram(ValidProgram program, delegate*<byte*, byte*, uint*, uint*, void> kernel)
    {
        Program = program;
        _kernel = kernel;
        // Exactly one path is available: the kernel, or an interpreter built only when the kernel
        // is missing.
        _interpreted = kernel == default ? new(program, InterpMutation.None) : null;
    }
    /// <summary>
    /// True only when a catalog kernel was supplied.
    /// </summary>
    public unsafe bool Generated => _kernel != default;

    /// <summary>Builds the program's report from state block s into d, over registers r and counters c.</summary>
    public unsafe void Run(byte* s, byte* d, uint* r, uint* c)
    {
        if (_kernel != default) _kernel(s, d, r, c);
        else _interpreted!.Run(s, d, r, c);
    }
}

/// <summary>
/// State decode, generated where a catalog kernel exists and interpreted otherwise.
/// </summary>
internal sealed partial class StateRunner
{
    private readonly StateProgram? _interpreted;

    public ValidProgram Program { get; }
    public unsafe bool Generated => _kernel != default;
}
