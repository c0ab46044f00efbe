namespace HIDMaestro;

/// <summary>
/// Mouse buttons, bit i being button usage i + 1.
/// </summary>
[Flags]
public enum HMMouseButtons : byte
{
    None = 0,
    Left = 0x01,
    Right = 0x02,
    Middle = 0x04,
    Button4 = 0x08,
    Button5 = 0x10,
}
