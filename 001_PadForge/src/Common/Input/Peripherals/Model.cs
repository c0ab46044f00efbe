using System;
using System.Collections.Generic;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// A direct unit found on the bus, identified from the device itself.
/// </summary>
internal sealed record DirectUnit(
    OutputFamily Family,
    string Key,
    Guid ContainerId,
    ushort VendorId,
    ushort ProductId)
{
    public string? Name { get; init; }

    public int Kind { get; init; }

    public string? HeldKey { get; init; }

    public bool NoDirectMode { get; init; }

    public bool WindowsLit { get; init; }

    public bool LitBesideWindows { get; init; }

    public bool LiveThroughLampArray { get; init; }

    /// <summary>
    /// Defaults to an empty list so readers can enumerate it without a null check. Record equality
    /// compares this list by reference, so two units built with separate but identical lists are
    /// not equal.
    /// </summary>
    public IReadOnlyList<VendorProgram> Programs { get; init; } = Array.Empty<VendorProgram>();

    public bool BuiltInKeyboard { get; init; }

    public int MaxClaimLevel { get; init; }

    public bool Asleep { get; init; }

    public bool Refused { get; init; }

    public bool WindowsHolds { get; init; }

    public bool HeldByProgram { get; init; }

    public bool StoresPictures { get; init; }

    public bool SteadyColorsOnly { get; init; }

    public bool ReplacesStoredEffects { get; init; }

    /// <summary>
    /// Built on each read from Family and Key, so it has no backing field, takes no part in record
    /// equality, and follows those values after a with-expression.
    /// </summary>
    public OutputPath Path => new(Family, Key);
}

/// <summary>
/// Everything one settlement reads, captured together. The sources are
/// read separately and need not agree, so the link decisions are derived
/// from this once, here, rather than by each source subtracting the other.
/// </summary>
internal sealed record LinkInputs(HidppSnapshot Hidpp, PeripheralPresence Presence)
{
    /// <summary>
    /// The direct units that are present, assembled once for the link.
    /// </summary>
    public IReadOnlyList<DirectUnit> Units { get; init; } = Array.Empty<DirectUnit>();

    /// <summary>
    /// Whether the direct layer has been read this settlement. A blindfolded
    /// link must not release a claim on the strength of an absence it never
    /// looked for.
    /// </summary>
    public bool DirectScanned { get; init; } = true;

    /// <summary>
    /// Whether OpenRGB failed to answer this settlement's scan.
    /// </summary>
    public bool OpenRgbUnanswered { get; init; }

    /// <summary>
    /// The claim level of each device row (<see cref="PeripheralLinker.ClaimLevels"/>); a row not
    /// listed takes colours only.
    /// </summary>
    public IReadOnlyDictionary<Guid, int> ClaimLevels { get; init; } = new Dictionary<Guid, int>();
}
