namespace PadForge.Common.Input.Peripherals;

/// <summary>One LED's physical position within its device layout (CorsairLedPosition).</summary>
internal readonly record struct IcueLedPosition(uint Id, double X, double Y);
