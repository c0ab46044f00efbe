namespace HIDMaestro;

/// <summary>
/// The keyboard LEDs the host sets, bit i being LED usage i + 1.
/// </summary>
[Flags]
public enum HMKeyboardLeds : byte
{
    None = 0,
    NumLock = 0x01,
    CapsLock = 0x02,
    ScrollLock = 0x04,
    Compose = 0x08,
    Kana = 0x10,
}
