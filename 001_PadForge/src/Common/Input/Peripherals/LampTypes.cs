/*
 * Immutable value records describe a lamp array: its overall attributes, each lamp's position,
 * purposes, color levels and input binding, per-lamp color values, and runs of lamps that share
 * one set of levels.
 */
namespace PadForge.Common.Input.Peripherals;

internal readonly record struct LampArrayAttributes(
    int  LampCount,
    uint WidthUm,
    uint HeightUm,
    uint DepthUm,
    uint Kind,
    uint MinUpdateIntervalUs);

internal readonly record struct LampLevels(
    bool Programmable,
    byte Red,
    byte Green,
    byte Blue,
    byte Intensity);

internal readonly record struct LampDescription(
    int        LampId,
    uint       X,
    uint       Y,
    uint       Z,
    uint       LatencyUs,
    uint       Purposes,
    LampLevels Levels,
    ushort     InputBinding);

/// <summary>
/// LampId is a ushort here but an int in LampDescription, so any id copied between them must fit
/// the ushort range.
/// </summary>
internal readonly record struct LampValues(ushort LampId, byte Red, byte Green, byte Blue, byte Intensity);

internal readonly record struct LampRun(int Start, int End, LampLevels Levels);
