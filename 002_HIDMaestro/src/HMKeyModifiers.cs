namespace HIDMaestro;

/// <summary>
/// The eight keyboard modifiers, bit i being keyboard usage 0xE0 + i.
/// </summary>
[Flags]
public enum HMKeyModifiers : byte
{
    None = 0,
    LeftControl = 0x01,
    LeftShift = 0x02,
    LeftAlt = 0x04,
    LeftGui = 0x08,
    RightControl = 0x10,
    RightShift = 0x20,
    RightAlt = 0x40,
    RightGui = 0x80,
}
