/*
 * One LED's id with its red, green, blue and alpha bytes.
 */
using System.Runtime.InteropServices;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// Pack = 1 leaves no padding: four id bytes, then four color bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal readonly record struct IcueLedColor(uint Id, byte R, byte G, byte B, byte A);
