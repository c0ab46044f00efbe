using System;

namespace PadForge.ViewModels;

/// <summary>
/// Option emitted by an integer-keyed combo. Carries the integer value plus a
/// pre-formatted display label and optional description.
/// </summary>
public sealed class MenuIntOption
{
    /// <summary>The integer value the option resolves to.</summary>
    public int Value { get; init; }

    /// <summary>Pre-formatted display label. This is what the ComboBox renders.</summary>
    public string Label { get; init; } = "";

    public string Description { get; init; } = "";

    public override string ToString() => Label;

    /// <summary>
    /// Options with the same Value but a different Label or Description are not equal.
    /// </summary>
    public override bool Equals(object? obj)
        => obj is MenuIntOption other
        && other.Value == Value
        && string.Equals(other.Label, Label, StringComparison.Ordinal)
        && string.Equals(other.Description, Description, StringComparison.Ordinal);

    /// <summary>
    /// Hashing Value alone stays consistent, since equal options always share it.
    /// </summary>
    public override int GetHashCode() => Value;
}
