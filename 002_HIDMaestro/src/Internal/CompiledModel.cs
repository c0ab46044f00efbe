using System;
using System.Collections.Generic;
using System.Linq;
using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Internal;

// Boundary records of the compiled model. Immutable, with value equality.
internal sealed record LayoutForm(string Name, int ReportId, int Size, Condition While, SendRule Send, ValidProgram Program);

/// <summary>
/// Record equality compares array members by reference, not by contents.
/// </summary>
internal sealed record DecoderForm(string Name, byte[] Reports, int MinLength, string[] Semantics, ValidProgram Program);

internal sealed record EmitForm(int ReportId, int Size, ValidProgram Program);

/// <summary>
/// Named register tables with their widths and initial values.
/// RegisterTable.Empty is the zero-register table.
/// </summary>
internal sealed class RegisterTable
{
    public string[] Names { get; }
    public int[] Bits { get; }
    public uint[] Initial { get; }
    // Per-register port-reset flag, parallel to Names: true keeps its
    // value across a port reset; false reinitialises.
    public bool[] KeepOnPortReset { get; }

    public RegisterTable(string[] names, int[] bits, uint[] initial,
        bool[]? keepOnPortReset = null)
    {
        Names = names; Bits = bits; Initial = initial;
        // Without flags, every register reinitialises on a port reset, and the flag array is as
        // long as names.
        KeepOnPortReset = keepOnPortReset ?? new bool[names.Length];
    }

    /// <summary>
    /// Returns -1 for an unknown name, and the first index when a name repeats.
    /// </summary>
    public int IndexOf(string name) => Array.IndexOf(Names, name);
    /// <summary>
    /// A shift of 32 on a uint uses only the low five bits of the count, so 1u &lt;&lt; 32 would
    /// give 1 and the mask would be 0. For that reason 32 bits is handled apart. With 12 bits the
    /// mask is 0xFFF, and with 0 bits it is 0.
    /// </summary>
    public uint WidthMask(int index) =>
        Bits[index] == 32 ? uint.MaxValue : (1u << Bits[index]) - 1;

    public static readonly RegisterTable Empty =
        new([], [], []);
}

/// <summary>
/// The normalised device the compiler works over, as a value.
/// </summary>
internal sealed class CompiledModel
{
    public required RegisterTable Registers { get; init; }
    // Counter tables as parallel arrays: names, widths, reset events,
    // fire periods and initial values.
    public required string[] CounterNames { get; init; }
    public required int[] CounterBits { get; init; }
    public required CounterEvent[] CounterOn { get; init; }
    public required double[] CounterPeriodUs { get; init; }
    public required uint[] CounterInitial { get; init; }
    public required int StateSize { get; init; }
    public required LayoutForm[] Layouts { get; init; }
    public required DecoderForm[] Decoders { get; init; }
    // Entries may be null; AllPrograms skips them.
    public required EmitForm[] RuleEmits { get; init; }
    // The live-read handler programs, parallel to LiveFeatureIds.
    public required ValidProgram[] LiveFeatures { get; init; }
    public required int[] LiveFeatureIds { get; init; }
    public ValidProgram? StateProgram { get; init; }
    public string StateCodecReason { get; init; } = "";

    // The layout forms' programs as one set (null iff there are no layouts).
    public ProgramSet? LayoutSet => Layouts.Length == 0 ? null : new ProgramSet(Layouts.Select(l => l.Program).ToArray());

    /// <summary>
    /// Every compiled program form, for the attacher to build the single link-time ProgramSet.
    /// </summary>
    public IEnumerable<ValidProgram> AllPrograms =>
        Layouts.Select(l => l.Program).Concat(Decoders.Select(d => d.Program))
            .Concat(RuleEmits.Where(e => e != null).Select(e => e.Program))
            .Concat(LiveFeatures);

    /// <summary>
    /// Callers must still set every required member in an object initializer.
    /// </summary>
    public CompiledModel()
    {
    }
}
