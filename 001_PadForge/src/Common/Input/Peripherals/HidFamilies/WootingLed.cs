namespace PadForge.Common.Input.Peripherals.HidFamilies;

/// <summary>
/// One addressable key of a Wooting layout: its place on the 21 x 6 grid, its led index
/// (<c>row * 21 + column</c>) and its OpenRGB LED name.
/// </summary>
internal readonly record struct WootingLed(byte Row, byte Column, int Index, string Name);
