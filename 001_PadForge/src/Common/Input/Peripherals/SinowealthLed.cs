namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// A keyboard LED by name, index and matrix position.
/// </summary>
internal readonly record struct SinowealthLed(string Name, byte Index, byte Row, byte Col);
