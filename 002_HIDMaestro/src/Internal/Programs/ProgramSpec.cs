using System;

namespace HIDMaestro.Internal.Programs;

/// <summary>
/// A program as written: its name, the report size it builds, the state block it reads (0 for a
/// state program, which reads HMGamepadState instead), the widths of the registers its
/// conditions test, its ops, and whether it is a state program.
/// </summary>
internal sealed record ProgramSpec(string Name, int Size, int StateSize, int[] RegisterBits, Op[] Ops, bool Gamepad = false);

/// <summary>
/// A program <see cref="ProgramForm.Validate"/> accepted: the spec, the template its constant
/// bytes make, the unconditional ops, the conditional blocks, and the canonical text and its hash.
/// </summary>
internal sealed record ValidProgram
{
    public required ProgramSpec Spec { get; init; }
    public required byte[] Template { get; init; }
    public required Op[] Unconditional { get; init; }
    public required WhenOp[] Blocks { get; init; }
    public required string Canonical { get; init; }
    public required string Hash { get; init; }

    /// <summary>The catalog kernel's name: "K" and the hash's first 16 hex digits.</summary>
    public string KernelName => "K" + Hash[..16];
}

/// <summary>
/// One register test: the register ANDed with <see cref="Mask"/> equals <see cref="Value"/>, or
/// one of <see cref="In"/> when that is set; <see cref="NotEqual"/> negates the test.
/// </summary>
internal sealed record Term(int Register, uint Mask, uint Value, bool NotEqual, uint[]? In);

/// <summary>
/// A condition in disjunctive form: the terms of a group are ANDed, the groups ORed.
/// </summary>
internal sealed record Condition(Term[][] Groups)
{
    /// <summary>Whether the condition holds over the registers' current values.</summary>
    public bool Holds(uint[] registers)
    {
        foreach (Term[] group in Groups)
        {
            bool all = true;
            foreach (Term t in group)
            {
                uint reg = registers[t.Register] & t.Mask;
                bool b = t.In is null ? reg == t.Value : Array.IndexOf(t.In, reg) >= 0;
                if (b == t.NotEqual) { all = false; break; }
            }
            if (all) return true;
        }
        return false;
    }
}

/// <summary>A conditional block: its ops run when <see cref="Cond"/> holds.</summary>
internal sealed record WhenOp(Condition Cond, Op[] Ops) : Op;

/// <summary>When a layout's report goes out: on every submit, on the clock, or on the clock
/// only when it changed.</summary>
internal enum SendRule
{
    Submit,
    Clock,
    Change,
}

/// <summary>What advances a counter: every build, a build of a layout that writes it, a read
/// of it in a reply, or the clock.</summary>
internal enum CounterEvent : byte
{
    Build = 0,
    Frame,
    Read,
    Clock,
}

/// <summary>How a state program's counter slot is fed between frames.</summary>
internal enum StateFeedKind
{
    Rolling8,
    Rolling32,
    TicksOver,
    AccumulateOver,
}

/// <summary>Deliberate faults the emitter can write into a kernel, so tests can show the
/// comparison against the interpreter catches each.</summary>
internal enum PathMutation
{
    None,
    NotInlined,
    ReadOneBitNarrower,
    MaskedShiftDropped,
    ZeroTemplateSkipped,
    BlocksFirst,
}

/// <summary>Deliberate faults the interpreter can be built with, for the same purpose.</summary>
internal enum InterpMutation
{
    None,
    FieldOffsetPlusOne,
    NotEqualIgnored,
}
