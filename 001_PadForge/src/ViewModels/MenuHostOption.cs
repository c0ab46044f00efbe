using System;

namespace PadForge.ViewModels;

/// <summary>
/// Option for a host-provider combo. Carries the bound descriptor plus a
/// pre-formatted display label.
/// </summary>
public sealed class MenuHostOption
{
    /// <summary>True when this option is a touchpad row.</summary>
    public bool IsTouchpad { get; init; }

    /// <summary>Pre-formatted display label. This is what the ComboBox renders.</summary>
    public string Label { get; init; } = "";

    /// <summary>Descriptor string the option resolves to.</summary>
    public string Descriptor { get; init; } = "";

    public override string ToString() => Label;

    /// <summary>
    /// Equality is by value with ordinal comparison, so a new option instance still matches an
    /// existing one with the same Descriptor and Label.
    /// </summary>
    public override bool Equals(object? obj)
        => obj is MenuHostOption other
        && string.Equals(other.Descriptor, Descriptor, StringComparison.Ordinal)
        && string.Equals(other.Label, Label, StringComparison.Ordinal);

    /// <summary>
    /// Hashing Descriptor alone stays consistent, since equal options always share it.
    /// </summary>
    public override int GetHashCode() => Descriptor.GetHashCode();
}
