/*
 * Defines a per-key LED record with zone, position, value and opcode, plus a sized uint matrix.
 */
namespace PadForge.Common.Input.Peripherals.HidFamilies;

internal readonly record struct KeyboardLed(byte Zone, byte Row, byte Col, uint Value, string Name, string AltName, KeyboardOpcode Opcode)
{
    public ushort PlaceUsage { get; init; }
}

internal sealed record KeyboardMatrix(int Height, int Width, uint[] Map);
