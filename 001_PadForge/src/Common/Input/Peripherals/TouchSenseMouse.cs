namespace PadForge.Common.Input.Peripherals;

/// <summary>A discovered TouchSense mouse: its device path and USB ids.</summary>
internal readonly record struct TouchSenseMouse(string Path, ushort VendorId, ushort ProductId);
