using System.Runtime.CompilerServices;

namespace PadForge.Common.Input.Peripherals;

/// <summary>
/// One keyboard mapping from a custom profile. The uint32 matrix index at position N is what
/// the RGB Config shows as the gradient colour for Size offset N. 0x300 = unmapped. Multiple
/// custom profiles may share the same matrix ("Custom 0..7" in Armoury share matrix[0]), so
/// Region is the identifying key.
/// </summary>
internal sealed record AsusKeyboardLayout(
    int Region,
    uint[] Matrix,
    int Size,
    int Rows,
    int Cols,
    (string Led, byte Index)[] Leds);
